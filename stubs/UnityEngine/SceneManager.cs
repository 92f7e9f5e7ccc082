// Stand-in for the Unity engine: scene loading. There are no scene files: the scene "X" is the prefab
// <dataPath>/Scenes/X.prefab, whose root object becomes a root of the open scene. An async load reads and
// builds the scene in the next frame (progress 0.9) and activates it in the frame after (progress 1):
// a single load first destroys every object of the open scene that is not kept by DontDestroyOnLoad.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        class Load
        {
            public AsyncOperation op;
            public string file;
            public LoadSceneMode mode;
            public int frame;
            public GameObject root;
        }

        class Loader : MonoBehaviour
        {
            public readonly List<Load> loads = new List<Load>();

            void Update()
            {
                foreach (var l in loads.ToArray())
                {
                    if (l.frame >= Time.frameCount) continue;
                    l.frame = Time.frameCount;
                    if (l.root == null)
                    {
                        l.root = Prefab.Build(File.ReadAllText(l.file));
                        l.op.progress = 0.9f;
                        continue;
                    }
                    loads.Remove(l);
                    if (l.mode == LoadSceneMode.Single)
                        foreach (var go in EngineLoop.Roots())
                            if (!EngineLoop.IsPersistent(go)) EngineLoop.DestroyNow(go);
                    EngineLoop.EnterScene(l.root);
                    l.op.progress = 1f;
                    l.op.isDone = true;
                }
            }
        }

        static Loader s_Loader;

        // Null, with an error logged, when there is no such scene.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            string file = Path.Combine(Application.dataPath, "Scenes", sceneName + ".prefab");
            if (!File.Exists(file))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            if (!s_Loader)
            {
                var go = new GameObject("[SceneManager]");
                Object.DontDestroyOnLoad(go);
                s_Loader = go.AddComponent<Loader>();
            }
            var load = new Load { op = new AsyncOperation(), file = file, mode = mode, frame = Time.frameCount };
            s_Loader.loads.Add(load);
            return load.op;
        }
    }
}

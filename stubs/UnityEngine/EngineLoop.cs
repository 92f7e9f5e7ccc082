// Stand-in for the Unity engine: the headless player loop that the host drives, frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<GameObject> s_Persistent = new HashSet<GameObject>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        // The fixed time step of one frame, so that runs repeat.
        public static float frameStep = 1f / 60f;

        // Resets the engine: an empty scene, frame 0, and the paths the program runs with.
        public static void Setup(string dataPath, string persistentDataPath)
        {
            foreach (var go in s_Roots.ToArray()) DestroyNow(go);
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_Persistent.Clear();
            Time.Reset();
            Application.Setup(dataPath, persistentDataPath);
            Resources.Reset();
            Input.Reset();
            PlayerPrefs.Load();
        }

        // Runs frames until maxFrames frames or maxSeconds seconds have passed (without end when neither is given).
        // Paced runs do not let the frame clock run ahead of the wall clock.
        public static int Run(int maxFrames, double maxSeconds, bool paced)
        {
            var sw = Stopwatch.StartNew();
            int n = 0;
            while ((maxFrames <= 0 || n < maxFrames) && (maxSeconds <= 0 || sw.Elapsed.TotalSeconds < maxSeconds))
            {
                Frame();
                n++;
                if (paced)
                {
                    double ahead = n * frameStep - sw.Elapsed.TotalSeconds;
                    if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
            return n;
        }

        // Runs frames until the condition holds; false when the frame limit came first.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>
        /// This loop calls only Awake, OnEnable, Start, Update, LateUpdate, OnDisable and
        /// OnDestroy. FixedUpdate is never called, and WaitForFixedUpdate resumes once per frame,
        /// before Update. Unity runs FixedUpdate zero or more times per frame on its own fixed
        /// clock.
        /// </summary>
        public static void Frame()
        {
            Time.Advance(frameStep);
            Input.Update(Time.frameCount);
            var list = s_Behaviours.ToArray();
            foreach (var b in list)
                if (!b.m_Destroyed && !b.m_Started && b.isActiveAndEnabled)
                {
                    b.m_Started = true;
                    Call(b, "Start");
                }
            ResumeCoroutines(typeof(WaitForFixedUpdate));
            foreach (var b in list)
                if (!b.m_Destroyed && b.m_Started && b.isActiveAndEnabled) Call(b, "Update");
            ResumeCoroutines(null);
            foreach (var b in list)
                if (!b.m_Destroyed && b.m_Started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            Canvas.SendWillRenderCanvases();
            ResumeCoroutines(typeof(WaitForEndOfFrame));
            // Queued destroys run after the end-of-frame coroutines have resumed. Unity destroys
            // before rendering, so before WaitForEndOfFrame resumes.
            for (int i = 0; i < s_DestroyQueue.Count; i++)
            {
                if (s_DestroyQueue[i].Value > Time.time) continue;
                var o = s_DestroyQueue[i].Key;
                s_DestroyQueue.RemoveAt(i--);
                DestroyNow(o);
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.done);
        }

        internal static void QueueDestroy(Object o, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.m_Components.ToArray()) TearDown(c);
                go.transform.SetParentRaw(null);
                s_Roots.Remove(go);
                s_Persistent.Remove(go);
                go.OnDestroyInternal();
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here. Unity logs an error and keeps
                // the Transform.
                if (c is Transform) return;
                TearDown(c);
                c.m_GameObject.m_Components.Remove(c);
                c.OnDestroyInternal();
            }
            else o.OnDestroyInternal();
        }

        static void TearDown(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null) return;
            if (b.m_OnEnabled)
            {
                b.m_OnEnabled = false;
                Call(b, "OnDisable");
            }
            StopCoroutines(b, null);
            if (b.m_Awoken) Call(b, "OnDestroy");
        }

        internal static void MarkPersistent(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) s_Persistent.Add(go.transform.root.gameObject);
        }

        internal static bool IsPersistent(GameObject go) { return s_Persistent.Contains(go); }

        internal static IEnumerable<GameObject> Roots() { return s_Roots.ToArray(); }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            var stack = new Stack<Transform>();
            for (int i = s_Roots.Count - 1; i >= 0; i--) stack.Push(s_Roots[i].transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }


        internal static void RootChanged(GameObject go)
        {
            if (!go.m_InScene) return;
            if (go.transform.parent == null) { if (!s_Roots.Contains(go)) s_Roots.Add(go); }
            else s_Roots.Remove(go);
        }

        // Brings an object built outside the scene (a clone, a new object) into it, then runs its lifecycle.
        internal static void EnterScene(GameObject go)
        {
            if (!go.m_InScene)
            {
                Mark(go);
                RootChanged(go);
            }
            RefreshActive(go);
        }

        static void Mark(GameObject go)
        {
            go.m_InScene = true;
            foreach (Transform c in go.transform) Mark(c.gameObject);
        }

        // Calls Awake, OnEnable and OnDisable where the active and enabled state of the tree has changed.
        internal static void RefreshActive(GameObject go)
        {
            if (go.m_Destroyed || !go.m_InScene) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.m_Components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b == null || b.m_Destroyed) continue;
                if (active && !b.m_Awoken)
                {
                    b.m_Awoken = true;
                    s_Behaviours.Add(b);
                    Call(b, "Awake");
                }
                bool on = active && b.m_Enabled && !b.m_Destroyed;
                if (on && !b.m_OnEnabled)
                {
                    b.m_OnEnabled = true;
                    Call(b, "OnEnable");
                }
                else if (!on && b.m_OnEnabled)
                {
                    b.m_OnEnabled = false;
                    Call(b, "OnDisable");
                }
                if (!active) StopCoroutines(b, null);
            }
            foreach (Transform child in go.transform) RefreshActive(child.gameObject);
        }

        static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_Methods[key] = m;
            return m;
        }

        static void Call(MonoBehaviour b, string name)
        {
            var m = Find(b.GetType(), name);
            if (m != null) Invoke(b, m, null);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                // Any message that returns an IEnumerator is started as a coroutine here, Awake,
                // OnEnable and Update included. Unity does this only for Start and some event
                // messages, and logs an error for Awake, Update and the like.
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Coroutines)
                if (co.owner == (object)owner && (routine == null || co.root == routine)) co.done = true;
        }

        static void Step(Coroutine co)
        {
            co.wait = null;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds ws) co.waitUntil = Time.time + ws.seconds;
                co.wait = y ?? s_Null;
                co.waitFrame = Time.frameCount;
                return;
            }
        }

        static readonly object s_Null = new object();

        static bool Ready(Coroutine co, Type phase)
        {
            var w = co.wait;
            if (phase == typeof(WaitForEndOfFrame)) return w is WaitForEndOfFrame;
            if (co.waitFrame >= Time.frameCount) return false;
            if (phase != null) return w is WaitForFixedUpdate;
            if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= co.waitUntil - 1e-4f;
            if (w is Coroutine c) return c.done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        static void ResumeCoroutines(Type phase)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.m_Destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (Ready(co, phase)) Step(co);
            }
        }
    }
}

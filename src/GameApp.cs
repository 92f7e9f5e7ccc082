using UnityEngine;

/// <summary>
/// The first object of the scene: it lives for the whole run, hosts the app-wide coroutines
/// and starts the update flow, which hands over to the game.
/// </summary>
public class GameApp : MonoBehaviour
{
    public static GameApp mInstance;

    void Awake()
    {
        mInstance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        GameAppVers.CheckFirstRun();
        // The updater bundle must be loaded before the updater starts.
        GameAppVers.PreloadUpdateBundle();
        GameAppVers.StartUpdate();
    }
}

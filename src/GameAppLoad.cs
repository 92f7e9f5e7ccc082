/// <summary>
/// Loads the game once the updater has finished.
/// </summary>
public static class GameAppLoad
{
    public static void StartLoad()
    {
        FWDebugUtil.LogNote("[GameAppLoad]StartLoad");
        GameGlobal.IsAppStarted = true;
    }
}

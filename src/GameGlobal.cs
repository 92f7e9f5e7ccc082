/// <summary>
/// App-wide flags and settings.
/// </summary>
public static class GameGlobal
{
    // Set once the game has been loaded after the updater.
    public static bool IsAppStarted { get; set; }

    // Lazy atlases are unloaded by draw-call analysis, and queued textures when loading is quiet.
    public static bool IsEnableAtlasAutoUnload { get; set; } = true;

    // The address of the fastest server found by the updater's ping.
    public static string OptIP { get; set; }
}

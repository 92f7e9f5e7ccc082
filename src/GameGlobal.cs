/// <summary>
/// App-wide flags and settings.
/// </summary>
public static class GameGlobal
{
    // Set once the game has been loaded after the updater.
    public static bool IsAppStarted { get; set; }

    // The address of the fastest server found by the updater's ping.
    public static string OptIP { get; set; }
}

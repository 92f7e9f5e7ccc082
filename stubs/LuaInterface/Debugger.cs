// Stand-in for the ulua binding's Debugger (global namespace): log lines through the engine's Debug.
public static class Debugger
{
    public static void LogError(string fmt, params object[] args)
    {
        UnityEngine.Debug.LogError(args.Length == 0 ? fmt : string.Format(fmt, args));
    }
}

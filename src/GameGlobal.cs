using UnityEngine;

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

    // The engine's target frame rate.
    public static int FPS
    {
        get { return Application.targetFrameRate; }
        set { Application.targetFrameRate = value; }
    }

    // Ads are removed (bought) when above 0; test ads are asked for when above 0.
    public static int NoADS { get; set; }
    public static int TestADS { get; set; }

    // Music may start only while this is above 0.
    public static int SwitchMusic { get; set; } = 1;

    // The player's sound and music settings, kept in PlayerPrefs; turning music off mutes the music playing.
    public static void SetSoundEnable(bool enable)
    {
        PlayerPrefs.SetInt("SoundEnable", enable ? 1 : 0);
    }

    public static bool GetSoundEnable()
    {
        return PlayerPrefs.GetInt("SoundEnable", 1) != 0;
    }

    public static void SetMusicEnable(bool enable)
    {
        PlayerPrefs.SetInt("MusicEnable", enable ? 1 : 0);
        AudioSourceMgr.MuteMusic(!enable);
    }

    public static bool GetMusicEnable()
    {
        return PlayerPrefs.GetInt("MusicEnable", 1) != 0;
    }
}

// Stand-in for the Unity engine: Time, Application, Screen, PlayerPrefs and Debug of a headless player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }

        /// <summary>
        /// Time moves only by the step the host passes in, so deltaTime is that fixed step times
        /// timeScale. Unity instead measures the real time each frame took.
        /// </summary>
        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            unscaledTime += step;
            time += deltaTime;
        }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { ReachableViaLocalAreaNetwork = 2 }
    /// <summary>
    /// Assert (1) is not defined in this stub's LogType, unlike Unity, whose LogType has Error,
    /// Assert, Warning, Log and Exception.
    /// </summary>
    public enum LogType { Error, Warning = 2, Log, Exception }
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public static string dataPath { get; private set; } = "";
        public static string persistentDataPath { get; private set; } = "";
        public static string temporaryCachePath { get; private set; } = "";
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        /// <summary>
        /// platform, systemLanguage and internetReachability are fixed, settable fields here. In
        /// Unity they are read-only and report the device the player runs on.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage = SystemLanguage.ChineseSimplified;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version = "1.0.0";
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate = -1;
        public static event LogCallback logMessageReceived;

        internal static void Setup(string data, string persistent)
        {
            dataPath = Path.GetFullPath(data).TrimEnd('/');
            persistentDataPath = Path.GetFullPath(persistent).TrimEnd('/');
            temporaryCachePath = persistentDataPath + "/cache";
            Directory.CreateDirectory(persistentDataPath);
            Directory.CreateDirectory(temporaryCachePath);
        }

        internal static void Log(string msg, string stack, LogType type)
        {
            logMessageReceived?.Invoke(msg, stack, type);
        }

        // There is no browser here: the address is logged.
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// width, height and dpi are fixed values here that anything may overwrite. In Unity they
        /// are read-only and report the actual display.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static float dpi = 160f;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    // Kept in a file under persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values = new Dictionary<string, string>();
        static string FilePath { get { return Application.persistentDataPath + "/PlayerPrefs.json"; } }

        internal static void Load()
        {
            s_Values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        static void Set(string key, string value)
        {
            s_Values[key] = value;
            Save();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values)); }

        public static void SetString(string key, string value) { Set(key, "s:" + value); }
        public static void SetInt(string key, int value) { Set(key, "i:" + value); }

        static string Raw(string key, char type)
        {
            return s_Values.TryGetValue(key, out var v) && v[0] == type ? v.Substring(2) : null;
        }

        public static string GetString(string key, string defaultValue) { return Raw(key, 's') ?? defaultValue; }
        public static int GetInt(string key, int defaultValue) { var r = Raw(key, 'i'); return r != null ? int.Parse(r) : defaultValue; }

        public static void DeleteKey(string key)
        {
            if (s_Values.Remove(key)) Save();
        }
    }

    public static class Debug
    {
        static void Write(LogType type, string msg, string stack)
        {
            var w = type == LogType.Log ? Console.Out : Console.Error;
            w.WriteLine(type == LogType.Log ? msg : type + ": " + msg);
            Application.Log(msg, stack, type);
        }

        public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null", ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null", ""); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null", ""); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? ""); }
    }
}

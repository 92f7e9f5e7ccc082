// The host does the engine's part: it sets the engine's paths, creates the first scene object
// (a GameObject with GameApp) and runs the player loop.
// Usage: Host [content folder] [--persistent DIR] [--frames N] [--seconds S] [--lang LANGUAGE] [--fast] [--input SCRIPT]
using System;
using System.IO;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        string content = "content";
        string persistent = Path.Combine(Path.GetTempPath(), "game-persistent");
        int frames = 0;
        double seconds = 0;
        bool paced = true;
        string input = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--persistent": persistent = args[++i]; break;
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--seconds": seconds = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
                case "--lang": Application.systemLanguage = Enum.Parse<SystemLanguage>(args[++i]); break;
                case "--fast": paced = false; break;
                case "--input": input = args[++i]; break;
                default: content = args[i]; break;
            }
        }
        EngineLoop.Setup(content, persistent);
        if (input != null)
        {
            Input.LoadScript(input);
        }
        new GameObject("GameApp").AddComponent<GameApp>();
        EngineLoop.Run(frames, seconds, paced);
        return 0;
    }
}

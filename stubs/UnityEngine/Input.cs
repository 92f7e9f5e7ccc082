// Stand-in for the Unity engine: Input, served from an input script (format in README.md): touches and the mouse, frame by frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public enum KeyCode { None = 0 }

    public static class Input
    {
        // A line of the script: at frame, pointer (finger id, or -1 for the mouse) goes down, moves or goes up at (x, y),
        // turns the wheel there, or text is typed.
        struct Step { public int frame, id; public string what, text; public Vector2 pos; public float wheel; }

        static readonly List<Step> s_Steps = new List<Step>();
        static int s_Next;
        static readonly List<Touch> s_Touches = new List<Touch>();
        static bool s_MouseDown, s_MouseUp;
        static float s_Wheel;

        public static Vector3 mousePosition { get; private set; }
        // The characters typed in this frame.
        public static string inputString { get; private set; } = "";
        public static Touch[] touches { get { return s_Touches.ToArray(); } }
        public static int touchCount { get { return s_Touches.Count; } }
        public static Touch GetTouch(int i) { return s_Touches[i]; }

        public static bool GetMouseButtonDown(int b) { return b == 0 && s_MouseDown; }
        public static bool GetMouseButtonUp(int b) { return b == 0 && s_MouseUp; }
        public static float GetAxis(string name) { return name == "Mouse ScrollWheel" ? s_Wheel : 0f; }

        // Reads the script of lines "<frame> <down|move|up> <touch id|mouse> <x> <y>" and "<frame> wheel mouse <x> <y> <delta>";
        // "#" starts a comment; and "<frame> text <characters>", the rest of the line typed in that frame.
        public static void LoadScript(string path) { SetScript(File.ReadAllText(path)); }

        public static void SetScript(string text)
        {
            Reset();
            int n = 0;
            foreach (var raw in text.Split('\n'))
            {
                n++;
                var typed = Regex.Match(raw.TrimEnd('\r'), @"^\s*(\d+) text (.+)$");
                if (typed.Success)
                {
                    s_Steps.Add(new Step { frame = int.Parse(typed.Groups[1].Value, CultureInfo.InvariantCulture), what = "text", text = typed.Groups[2].Value });
                    continue;
                }
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length != (f[1] == "wheel" ? 6 : 5) || (f[1] != "down" && f[1] != "move" && f[1] != "up" && f[1] != "wheel"))
                    throw new FormatException("input script line " + n + ": " + raw);
                s_Steps.Add(new Step
                {
                    frame = int.Parse(f[0], CultureInfo.InvariantCulture),
                    what = f[1],
                    id = f[2] == "mouse" ? -1 : int.Parse(f[2], CultureInfo.InvariantCulture),
                    pos = new Vector2(float.Parse(f[3], CultureInfo.InvariantCulture), float.Parse(f[4], CultureInfo.InvariantCulture)),
                    wheel = f.Length > 5 ? float.Parse(f[5], CultureInfo.InvariantCulture) : 0f,
                });
            }
            s_Steps.Sort((a, b) => a.frame.CompareTo(b.frame));
        }

        internal static void Reset()
        {
            s_Steps.Clear();
            s_Touches.Clear();
            s_Next = 0;
            s_MouseDown = s_MouseUp = false;
            s_Wheel = 0f;
            inputString = "";
            mousePosition = Vector3.zero;
        }

        // Called at the start of each frame: ended touches go, the others turn stationary, then the frame's lines apply.
        internal static void Update(int frame)
        {
            s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended);
            for (int i = 0; i < s_Touches.Count; i++)
            {
                var t = s_Touches[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                s_Touches[i] = t;
            }
            s_MouseDown = s_MouseUp = false;
            s_Wheel = 0f;
            inputString = "";
            for (; s_Next < s_Steps.Count && s_Steps[s_Next].frame <= frame; s_Next++)
            {
                var s = s_Steps[s_Next];
                if (s.what == "text")
                {
                    inputString += s.text;
                    continue;
                }
                if (s.id < 0)
                {
                    mousePosition = s.pos;
                    if (s.what == "down") s_MouseDown = true;
                    else if (s.what == "up") s_MouseUp = true;
                    else if (s.what == "wheel") s_Wheel += s.wheel;
                    continue;
                }
                int i = s_Touches.FindIndex(t => t.fingerId == s.id);
                if (s.what == "down" && i < 0)
                {
                    s_Touches.Add(new Touch { fingerId = s.id, position = s.pos, phase = TouchPhase.Began });
                    continue;
                }
                if (i < 0) continue;
                var touch = s_Touches[i];
                touch.deltaPosition += s.pos - touch.position;
                touch.position = s.pos;
                if (s.what == "up") touch.phase = TouchPhase.Ended;
                else if (touch.phase != TouchPhase.Began) touch.phase = TouchPhase.Moved;
                s_Touches[i] = touch;
            }
        }
    }
}

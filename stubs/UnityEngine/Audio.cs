// Stand-in for the Unity engine: audio. There is no sound device: a clip knows its length (from its WAV
// header), a source keeps its playing state by the game clock.
using System;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        // A clip from a RIFF/WAVE file; null when the bytes are not one.
        internal static AudioClip FromWav(byte[] b)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return null;
            int bytesPerSecond = 0;
            for (int p = 12; p + 8 <= b.Length; p += 8 + BitConverter.ToInt32(b, p + 4))
            {
                string id = Encoding.ASCII.GetString(b, p, 4);
                if (id == "fmt ") bytesPerSecond = BitConverter.ToInt32(b, p + 16);
                else if (id == "data" && bytesPerSecond > 0) return new AudioClip { length = (float)BitConverter.ToInt32(b, p + 4) / bytesPerSecond };
            }
            return null;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        float m_Start = -1f;

        public bool isPlaying
        {
            get { return m_Start >= 0 && clip != null && (loop || Time.time - m_Start < clip.length); }
        }

        public void Play() { m_Start = Time.time; }
        public void Stop() { m_Start = -1f; }
    }
}

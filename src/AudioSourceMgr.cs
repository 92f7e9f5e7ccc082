using System.Collections.Generic;
using UnityEngine;
using Waste;

/// <summary>
/// Plays sounds and music on AudioSources of one lasting object, reusing the sources that have
/// stopped. A play gives a handle (never 0) that names the sound while it is the one on its
/// source; 0 means nothing plays (not found, or turned off in the settings).
/// </summary>
public static class AudioSourceMgr
{
    class Slot
    {
        public AudioSource source;
        public uint handle;
    }

    static GameObject mHost;
    static readonly List<Slot> mSounds = new List<Slot>();
    static readonly List<Slot> mMusic = new List<Slot>();
    static uint mLastHandle;

    static uint Play(List<Slot> slots, string path, bool loop)
    {
        var clip = AssetBundleManager.Load<AudioClip>(path);
        if (clip == null)
        {
            FWDebugUtil.LogWarning("sound not found: {0}", path);
            return 0;
        }
        if (!mHost)
        {
            mHost = new GameObject("AudioSourceMgr");
            Object.DontDestroyOnLoad(mHost);
            mSounds.Clear();
            mMusic.Clear();
        }
        Slot slot = slots.Find(s => !s.source.isPlaying);
        if (slot == null)
        {
            slot = new Slot { source = mHost.AddComponent<AudioSource>() };
            slots.Add(slot);
        }
        slot.source.clip = clip;
        slot.source.loop = loop;
        slot.source.mute = false;
        slot.source.Play();
        if (++mLastHandle == 0)
        {
            ++mLastHandle;
        }
        slot.handle = mLastHandle;
        return slot.handle;
    }

    static Slot Find(List<Slot> slots, uint handle)
    {
        return handle == 0 || !mHost ? null : slots.Find(s => s.handle == handle);
    }

    public static uint PlaySound(string path)
    {
        return GameGlobal.GetSoundEnable() ? Play(mSounds, path, false) : 0;
    }

    // The sound of the sound table's row id.
    public static uint PlaySound(int id)
    {
        var row = mb_data_sound_list.Find(id);
        return row != null ? PlaySound(row.path) : 0;
    }

    public static uint PlayMusic(string path, bool loop)
    {
        return GameGlobal.GetMusicEnable() ? Play(mMusic, path, loop) : 0;
    }

    public static AudioSource GetSound(uint handle)
    {
        Slot s = Find(mSounds, handle);
        return s != null ? s.source : null;
    }

    public static AudioSource GetMusic(uint handle)
    {
        Slot s = Find(mMusic, handle);
        return s != null ? s.source : null;
    }

    public static void StopSound(uint handle)
    {
        Stop(Find(mSounds, handle));
    }

    public static void StopMusic(uint handle)
    {
        Stop(Find(mMusic, handle));
    }

    static void Stop(Slot slot)
    {
        if (slot != null)
        {
            slot.source.Stop();
            slot.handle = 0;
        }
    }

    public static void MuteMusic(bool mute)
    {
        if (mHost)
        {
            mMusic.ForEach(s => s.source.mute = mute);
        }
    }
}

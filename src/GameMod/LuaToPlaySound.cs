/*
 * Exposes the game's audio controls to Lua. Each static method is a Lua C function: it reads its
 * arguments from the Lua stack, calls GameGlobal for the global sound and music switches or
 * AudioSourceMgr for individual sources, and returns how many values it pushed back. Individual
 * sources are addressed by the uint id that PlaySound and PlayMusic push. The Stop functions,
 * IsSoundPlaying and SetMuteMusic later take that id as their first argument. These two bindings
 * push 0 when they skip the call entirely.
 */
using UnityEngine;
using System;
using LuaInterface;

namespace GameMod
{
    public class LuaToPlaySound
    {
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetSoundEnable(IntPtr L)
        {
            // Argument 1 is the new switch state; nothing is pushed back, so the function reports
            // 0 results.
            bool enable = LuaRgsHelper.Get<bool>(1);

            GameGlobal.SetSoundEnable(enable);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetMusicEnable(IntPtr L)
        {
            bool enable = LuaRgsHelper.Get<bool>(1);

            GameGlobal.SetMusicEnable(enable);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GetMusicEnable(IntPtr L)
        {
            bool ret = GameGlobal.GetMusicEnable();

            // Pushes exactly one boolean, which matches the return count of 1.
            LuaRgsHelper.Put<bool>(ret);

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GetSoundEnable(IntPtr L)
        {
            bool ret = GameGlobal.GetSoundEnable();

            LuaRgsHelper.Put<bool>(ret);

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int StopSound(IntPtr L)
        {
            uint id = LuaRgsHelper.Get<uint>(1);

            AudioSourceMgr.StopSound(id);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int StopMusic(IntPtr L)
        {
            uint id = LuaRgsHelper.Get<uint>(1);

            AudioSourceMgr.StopMusic(id);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int IsSoundPlaying(IntPtr L)
        {
            uint uid = LuaRgsHelper.Get<uint>(1);

            AudioSource auSrc = AudioSourceMgr.GetSound(uid);

            // An id that AudioSourceMgr does not resolve gives null here, and the function reports
            // false instead of raising an error.
            if (auSrc != null)
            {
                LuaRgsHelper.Put<bool>(auSrc.isPlaying);
            }
            else
            {
                LuaRgsHelper.Put<bool>(false);
            }

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetMuteMusic(IntPtr L)
        {
            uint uid = LuaRgsHelper.Get<uint>(1);

            AudioSource music_src = AudioSourceMgr.GetMusic(uid);

            // Unknown ids are ignored without error. The flag is optional: SetMuteMusic(id) mutes
            // the music, while SetMuteMusic(id, false) unmutes it.
            if (music_src != null)
            {
                if (LuaRgsHelper.IsArg(2))
                {
                    music_src.mute = LuaRgsHelper.Get<bool>(2);
                }
                else
                {
                    music_src.mute = true;
                }
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int PlaySound(IntPtr L)
        {
            // The Lua type of argument 1 picks the lookup: a string is used as a path and a number
            // as an index. Any other type leaves ret at 0, which is still pushed, so Lua always
            // gets one result.
            LuaTypes type = LuaDLL.lua_type(L, 1);
            uint ret = 0;

            switch (type)
            {
                case LuaTypes.LUA_TSTRING:
                    {
                        string path = LuaDLL.lua_tostring(L, 1);

                        ret = AudioSourceMgr.PlaySound(path);
                    }
                    break;

                case LuaTypes.LUA_TNUMBER:
                    {
                        // The Lua number is truncated toward zero by the cast, so 3.7 plays index
                        // 3.
                        int index = (int)LuaDLL.lua_tonumber(L, 1);

                        ret = AudioSourceMgr.PlaySound(index);
                    }
                    break;
                default:
                    break;
            }

            LuaRgsHelper.Put<uint>(ret);

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int PlayMusic(IntPtr L)
        {
            uint ret = 0;
            // Argument 2 is read before the type switch, so loop is taken whatever form argument 1
            // has.
            bool loop = LuaRgsHelper.Get<bool>(2);

            LuaTypes type = LuaDLL.lua_type(L, 1);

            switch (type)
            {
                case LuaTypes.LUA_TSTRING:
                    {
                        string path = LuaDLL.lua_tostring(L, 1);

                        // Music only starts while GameGlobal.SwitchMusic is positive; otherwise
                        // ret stays 0.
                        if (GameGlobal.SwitchMusic > 0)
                        {
                            ret = AudioSourceMgr.PlayMusic(path, loop);
                        }
                    }
                    break;

                case LuaTypes.LUA_TNUMBER:
                    {
                        int index = (int)LuaDLL.lua_tonumber(L, 1);

                        // A numeric argument indexes the mb_data_sound_list table, and the entry's
                        // path is what gets played. If no entry is found, 0 is pushed.
                        var data = Waste.MBDefineInt<mb_data_sound_list>.Find(index);

                        if (data != null)
                        {
                            if (GameGlobal.SwitchMusic > 0)
                            {
                                ret = AudioSourceMgr.PlayMusic(data.path, loop);
                            }
                        }
                    }
                    break;

                default:
                    break;
            }

            LuaRgsHelper.Put<uint>(ret);

            return 1;
        }
    }
}

// Stand-in for the ulua LuaInterface binding: LuaStatic, the traceback error handler.
using System;
using System.Text;

namespace LuaInterface
{
    public static class LuaStatic
    {
        // Error handler for lua_pcall: the message at 1 with debug.traceback appended; anything that is
        // not a string comes back unchanged. Frames start where the error was raised, as in ulua.
        public static int traceback(IntPtr L)
        {
            if (!LuaDLL.lua_isstring(L, 1))
            {
                LuaDLL.lua_settop(L, 1);
                return 1;
            }
            LuaDLL.lua_settop(L, 1);
            LuaDLL.lua_getglobal(L, "debug");
            if (LuaDLL.lua_type(L, -1) != LuaTypes.LUA_TTABLE)
            {
                LuaDLL.lua_settop(L, 1);
                return 1;
            }
            LuaDLL.lua_getfield(L, -1, "traceback");
            if (LuaDLL.lua_type(L, -1) != LuaTypes.LUA_TFUNCTION)
            {
                LuaDLL.lua_settop(L, 1);
                return 1;
            }
            LuaDLL.lua_pushvalue(L, 1);
            // Level 2 skips this function; one more when it runs inside the C# wrapper closure.
            LuaDLL.lua_pushinteger(L, LuaDLL.IsWrapperFrame(L, 1) ? 3 : 2);
            if (LuaDLL.lua_pcall(L, 2, 1, 0) != 0)
            {
                LuaDLL.lua_settop(L, 1);
                return 1;
            }
            string tb = LuaDLL.lua_tostring(L, -1);
            if (tb != null && tb.Contains("\tcs_wrap:"))
            {
                LuaDLL.lua_pop(L, 1);
                LuaDLL.lua_pushstring(L, DropWrapperFrames(tb));
            }
            return 1;
        }

        // Leaves out the frames of the Lua closures around C# functions: the wrapper itself, the
        // tail call it makes, and the error() with which it raises a C# exception.
        static string DropWrapperFrames(string tb)
        {
            string[] lines = tb.Split('\n');
            var sb = new StringBuilder(tb.Length);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.StartsWith("\tcs_wrap:"))
                {
                    continue;
                }
                if (line == "\t(tail call): ?" && i > 0 && lines[i - 1].StartsWith("\tcs_wrap:"))
                {
                    continue;
                }
                if (line == "\t[C]: in function 'error'" && i + 1 < lines.Length && lines[i + 1].StartsWith("\tcs_wrap:"))
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                sb.Append(line);
            }
            return sb.ToString();
        }
    }
}

/*
 * Registers PaintingCanvas with Lua as the Component-derived class "PaintingCanvas" and supplies
 * the wrappers behind it: drawing and erase colors, drawing mode, pencil, soft and stamp textures,
 * loading raw image data, clearing, and saving the current drawing to a file. Most wrappers check
 * that argument 1 is a PaintingCanvas, forward the remaining arguments to the matching canvas
 * member and push nothing. Visibility, position and script functions are reused from
 * LuaToScriptObject and LuaToGameObject rather than defined here. ScreenSnapshot is the one
 * wrapper here that returns a value, a boolean telling whether the image was written.
 */
using System;
using System.IO;
using Waste;

namespace NGUI.ToLua
{
    public class LuaToPaintingCanvas
    {
        public const string TypeOfPaintingCanvas = "PaintingCanvas";

        public LuaToPaintingCanvas()
        {
        }

        public static void Register(IntPtr L)
        {
            // The registrations run inside the using block so they happen while the RgsClass scope
            // for PaintingCanvas is active.
            using (var rgs = LuaRgsHelper.RgsClass<PaintingCanvas, UnityEngine.Component>(TypeOfPaintingCanvas))
            {
                LuaRgsHelper.ClassType<PaintingCanvas>();
                LuaRgsHelper.FunctionX("SetTexture", PaintingCanvas_SetTexture);
                LuaRgsHelper.FunctionX("LoadRawImageData", PaintingCanvas_LoadRawImageData);
                LuaRgsHelper.FunctionX("SetEraseColor", PaintingCanvas_SetEraseColor);
                LuaRgsHelper.FunctionX("SetDrawingColor", PaintingCanvas_SetDrawingColor);
                LuaRgsHelper.FunctionX("SetDrawingMode", PaintingCanvas_SetDrawingMode);
                LuaRgsHelper.FunctionX("SetPencilPattern", PaintingCanvas_SetPencilPattern);
                LuaRgsHelper.FunctionX("SetPencilSoft", PaintingCanvas_SetPencilSoft);
                LuaRgsHelper.FunctionX("SetStampTexture", PaintingCanvas_SetStampTexture);
                LuaRgsHelper.FunctionX("SetVisible", LuaToScriptObject.SetVisible);
                LuaRgsHelper.FunctionX("SetPosition", LuaToGameObject.GO_SetPosition);
                LuaRgsHelper.FunctionX("GetPosition", LuaToGameObject.GO_GetPosition);
                LuaRgsHelper.FunctionX("SetScript", LuaToScriptObject.SetScript);
                LuaRgsHelper.FunctionX("GetScript", LuaToScriptObject.GetScript);
                LuaRgsHelper.FunctionX("RemoveScript", LuaToScriptObject.RemoveScript);
                LuaRgsHelper.FunctionX("Erase", PaintingCanvas_Erase);
                LuaRgsHelper.FunctionX("ScreenSnapshot", PaintingCanvas_ScreenSnapshot);
            }
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_SetDrawingMode(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(PaintingCanvas)))
            {
                PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
                // The mode is read as an int from argument 2 and passed through unchecked; its
                // meaning is left to PaintingCanvas.
                canvas.SetDrawingMode(LuaRgsHelper.Get<int>(2));
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: PaintingCanvas:SetDrawingMode");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_Erase(IntPtr L)
        {
            // This wrapper and the next two check the type through LuaScriptMgr.CheckTypes with
            // the explicit state, the others through LuaRgsHelper.CheckTypes; both test argument
            // 1.
            if (LuaScriptMgr.CheckTypes(L, 1, typeof(PaintingCanvas)))
            {
                PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
                canvas.DOEraseCanvas();
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: PaintingCanvas:Erase");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_SetEraseColor(IntPtr L)
        {
            if (LuaScriptMgr.CheckTypes(L, 1, typeof(PaintingCanvas)))
            {
                PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
                UnityEngine.Color color = LuaScriptMgr.GetColor(L, 2);
                canvas.SetEraseColor(color);
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: PaintingCanvas:SetEraseColor");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_SetTexture(IntPtr L)
        {
            if (LuaScriptMgr.CheckTypes(L, 1, typeof(PaintingCanvas)))
            {
                PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
                System.String texture = LuaRgsHelper.Get<System.String>(2);
                // Only assigns fileUri from the string; whatever loading follows is up to
                // PaintingCanvas, not this wrapper.
                canvas.fileUri = texture;
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: PaintingCanvas:SetTexture");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_LoadRawImageData(IntPtr L)
        {
            // No type check here: a null canvas or an empty path returns silently with nothing
            // done.
            PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
            if (canvas == null)
                return 0;

            System.String texturePath = LuaRgsHelper.Get<System.String>(2);
            if (String.IsNullOrEmpty(texturePath))
                return 0;

            // Width and height come from arguments 3 and 4 and are passed on as given, with no
            // range check.
            int width = LuaRgsHelper.Get<int>(3);
            int height = LuaRgsHelper.Get<int>(4);
            canvas.LoadTextureRawData(texturePath, width, height);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_SetPencilPattern(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(PaintingCanvas)))
            {
                PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
                System.String texture = LuaRgsHelper.Get<System.String>(2);
                // SetPencilPattern, SetPencilSoft and SetStampTexture each pass a texture name
                // string from argument 2 straight to the canvas.
                canvas.SetPatternTexture(texture);
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: PaintingCanvas:SetPencilPattern");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_SetPencilSoft(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(PaintingCanvas)))
            {
                PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
                System.String texture = LuaRgsHelper.Get<System.String>(2);
                canvas.SetSoftTexture(texture);
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: PaintingCanvas:SetPencilSoft");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_SetStampTexture(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(PaintingCanvas)))
            {
                PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
                System.String texture = LuaRgsHelper.Get<System.String>(2);
                canvas.SetStampTexture(texture);
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: PaintingCanvas:SetStampTexture");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_SetDrawingColor(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(PaintingCanvas)))
            {
                PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
                UnityEngine.Color color = LuaScriptMgr.GetColor(L, 2);
                // As with the erase color, LuaScriptMgr.GetColor builds the color from argument 2,
                // so Lua must pass a value it accepts as a Color.
                canvas.SetDrawingColor(color);
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: PaintingCanvas:SetDrawingColor");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int PaintingCanvas_ScreenSnapshot(IntPtr L)
        {
            //check the availability of canvas instance
            PaintingCanvas canvas = LuaRgsHelper.Get<PaintingCanvas>(1);
            // A missing canvas, or a canvas with no drawTexture yet, returns false without
            // touching the file system.
            if (canvas == null)
            {
                LuaInterface.LuaDLL.lua_pushboolean(L, false);
                return 1;
            }

            UnityEngine.Texture2D  drawTexture = canvas.drawTexture;
            if (null == drawTexture)
            {
                LuaInterface.LuaDLL.lua_pushboolean(L, false);
                return 1;
            }

            //check the availability of given file name
            System.String filename = LuaRgsHelper.Get<System.String>(2);
            // The file name is taken as relative to persistentDataPath; e.g. "snap/a.jpg" becomes
            // persistentDataPath + "/snap/a.jpg".
            System.String filePath = AssetBundleUri.persistentDataPath + "/" + filename;

            try
            {
                // When VerifyFileDir reports false nothing is encoded or written and false is
                // returned.
                bool ok = AssetBundleUri.VerifyFileDir(filePath);
                if (ok)
                {
                    byte[] bytes = null;

                    // The test is a case-insensitive suffix match on "jpg" without the dot:
                    // "a.JPG" encodes as JPEG at quality 100, while "a.jpeg" or "a.png" falls to
                    // PNG.
                    bool isJpg = filePath.EndsWith("jpg", true, null);
                    if(isJpg)
                    {
                        bytes = UnityEngine.ImageConversion.EncodeToJPG(drawTexture, 100);
                    }
                    else
                    {
                        bytes = UnityEngine.ImageConversion.EncodeToPNG(drawTexture);
                    }

                    // File.WriteAllBytes replaces any existing file at that path.
                    File.WriteAllBytes(filePath, bytes);
                }

                // ok is the result, true only when the directory check passed and the bytes were
                // written.
                LuaInterface.LuaDLL.lua_pushboolean(L, ok);
                return 1;
            }
            catch (SystemException ex)
            {
                // IO and other SystemException failures raise a Lua error carrying the file name
                // and exception text; false is pushed after it as the result.
                LuaInterface.LuaDLL.luaL_error(L, "fail save file " + filename + " : " + ex.ToString());
                LuaInterface.LuaDLL.lua_pushboolean(L, false);
                return 1;
            }
        }
    }
}

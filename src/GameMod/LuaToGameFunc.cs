using UnityEngine;
using LuaInterface;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Object = UnityEngine.Object;
using Waste;

namespace GameMod
{
		public class LuaToGameFunc
		{
				public const string libName = "Privedex";

				public static void Register(IntPtr L)
				{
						using(LuaRgsHelper.RgsModule libModule = LuaRgsHelper.RgsM(libName))
						{
								LuaRgsHelper.FunctionX("LoadModule", LoadModule);
								LuaRgsHelper.FunctionX("AddonLoadRetry", RetryLoadModule);
								LuaRgsHelper.FunctionX("AddonLoadCallback", AddonLoadCallback);

								LuaRgsHelper.FunctionX("PCallLuaFile", PCallLuaFile);
								LuaRgsHelper.FunctionX("PCall", PCall);
								LuaRgsHelper.FunctionX("Check", Check);

								LuaRgsHelper.FunctionX("LoadXCode", LuaToXCode.LoadXCode);

								LuaRgsHelper.FunctionX("LoadLangFile", LoadLangFile);
								LuaRgsHelper.FunctionX("MakeLangAssetUri", MakeLangAssetUri);

								LuaRgsHelper.FunctionX("LuaGcSet", LuaGcSet);
								LuaRgsHelper.FunctionX("IsDir", IsDir);
								LuaRgsHelper.FunctionX("IsFileExists", IsFileExists);
								LuaRgsHelper.FunctionX("VerifyFileDir", VerifyFileDir);
								LuaRgsHelper.FunctionX("VerifyDir", VerifyDir);
								LuaRgsHelper.FunctionX("SaveDataText", SaveDataText);
								LuaRgsHelper.FunctionX("LoadDataText", LoadDataText);
								LuaRgsHelper.FunctionX("LoadEncryptDataText", LoadEncryptDataText);
								LuaRgsHelper.FunctionX("SaveEncryptDataText", SaveEncryptDataText);
								LuaRgsHelper.FunctionX("DeleteFile", DeleteFile);
								LuaRgsHelper.FunctionX("DeleteFileByType", DeleteFileByType);
								LuaRgsHelper.FunctionX("GetPwdMD5", GetPwdMD5);
								LuaRgsHelper.FunctionX("GetDeviceID", GetDeviceID);
								LuaRgsHelper.FunctionX("IsCN", IsCN);
								LuaRgsHelper.FunctionX("GetLang", GetLang);


								LuaRgsHelper.FunctionX("GetRandomName", GetRandomName);
								LuaRgsHelper.FunctionX("GetTickCount", GetTickCount);
								LuaRgsHelper.FunctionX("GetUpdateTickCount", GetUpdateTickCount);
								LuaRgsHelper.FunctionX("GetPerfTick", GetPerfTick);

								LuaRgsHelper.FunctionX("LoadScene", SceneLoad_Load);
								LuaRgsHelper.FunctionX("SceneLoad_GetProgress", SceneLoad_GetProgress);
								LuaRgsHelper.FunctionX("SceneLoad_IsLoading", SceneLoad_IsLoading);
								LuaRgsHelper.FunctionX("SceneLoad_Preload", SceneLoad_Preload);
								LuaRgsHelper.FunctionX("SceneLoad_PreloadClear", SceneLoad_PreloadClear);


								LuaRgsHelper.FunctionX("CameraFade_StartAlphaFade", CameraFade_StartAlphaFade);

								LuaRgsHelper.FunctionX("AppLoad_PostRequest", GameAppLoad.ToLua_PostRequest);
								LuaRgsHelper.FunctionX("AppLoad_WaitRequest", GameAppLoad.ToLua_WaitRequest);
								LuaRgsHelper.FunctionX("AppLoad_SetTicker", GameAppLoad.ToLua_SetLoadTicker);
								LuaRgsHelper.FunctionX("AppLoad_SetStarted", GameAppLoad.ToLua_SetStarted);
								LuaRgsHelper.FunctionX("AppLoad_GetInstance", GameAppLoad.ToLua_GetInstance);

								LuaRgsHelper.FunctionX("PoolManager_LoadData", GameAppLoad.PoolManager_LoadData);

								LuaRgsHelper.FunctionX("_Internal_CreateTimer", _Internal_CreateTimer);
								LuaRgsHelper.FunctionX("_Internal_GetTimerQueue", _Internal_GetTimerQueue);

								LuaRgsHelper.FunctionX("_Internal_InsertEvent", LuaToNetwork._Internal_InsertEvent);


								LuaRgsHelper.FunctionX("LoadAsset", LuaToLoadAsset.LoadAsset);
								LuaRgsHelper.FunctionX("UnloadAsset", LuaToLoadAsset.UnloadAsset);
								LuaRgsHelper.FunctionX("CacheAsset", LuaToLoadAsset.CacheAsset);
								LuaRgsHelper.FunctionX("GetRequestCount", LuaToLoadAsset.GetRequestCount);
								LuaRgsHelper.FunctionX("GetAssetLoadCount", LuaToLoadAsset.GetAssetLoadCount);

								LuaRgsHelper.FunctionX("Log", LuaToLogger.Log);
								LuaRgsHelper.FunctionX("LogNote", LuaToLogger.LogNote);
								LuaRgsHelper.FunctionX("LogError", LuaToLogger.LogError);
								LuaRgsHelper.FunctionX("LogWarning", LuaToLogger.LogWarning);
								LuaRgsHelper.FunctionX("LogPerf", LuaToLogger.LogPerf);

								LuaRgsHelper.FunctionX("GMReconnect", LuaToGMConfig.GMReconnect);
								LuaRgsHelper.FunctionX("GMLoad", LuaToGMConfig.GMLoad);
								LuaRgsHelper.FunctionX("SetGMConfig", LuaToGMConfig.SetGMConfig);
								LuaRgsHelper.FunctionX("GetGMConfig", LuaToGMConfig.GetGMConfig);
								LuaRgsHelper.FunctionX("GetGMConnected", LuaToGMConfig.GetGMConnected);
								LuaRgsHelper.FunctionX("StrIsIP", LuaToGMConfig.StrIsIP);

								LuaRgsHelper.FunctionX("AdMobInstall", LuaToGoogleMobileAds.GO_AdMobInstall);
								LuaRgsHelper.FunctionX("AdMobReset", LuaToGoogleMobileAds.GO_AdMobReset);
								LuaRgsHelper.FunctionX("AdMobRequestRewardBasedVideo", LuaToGoogleMobileAds.GO_RequestRewardBasedVideo);
								LuaRgsHelper.FunctionX("AdMobRequestInterstitial", LuaToGoogleMobileAds.GO_RequestInterstitial);
								LuaRgsHelper.FunctionX("AdMobShowRewardBasedVideo", LuaToGoogleMobileAds.GO_ShowRewardBasedVideo);
								LuaRgsHelper.FunctionX("AdMobShowInterstitial", LuaToGoogleMobileAds.GO_ShowInterstitial);
								LuaRgsHelper.FunctionX("AdMobSetStatus", LuaToGoogleMobileAds.GO_AdMobSetStatus);
								LuaRgsHelper.FunctionX("AdMobGetInstance", LuaToGoogleMobileAds.GO_AdMobGetInstance);


								LuaRgsHelper.FunctionX("NetWWWRequest", LuaToHttpRequest.NetWWWRequest);
								LuaRgsHelper.FunctionX("NetStopWWWRequest", LuaToHttpRequest.NetStopWWWRequest);
								LuaRgsHelper.FunctionX("NetGetPing", LuaToHttpRequest.NetGetPing);

								LuaRgsHelper.FunctionX("Game_GetGlueScreen", GlueScreen.ToLua_GetGlueScreen);
								LuaRgsHelper.FunctionX("Game_SetGlueScreen", GlueScreen.ToLua_SetGlueScreen);
								LuaRgsHelper.FunctionX("Game_PlaySound", LuaToPlaySound.PlaySound);
								LuaRgsHelper.FunctionX("Game_StopSound", LuaToPlaySound.StopSound);
								LuaRgsHelper.FunctionX("Game_PlayMusic", LuaToPlaySound.PlayMusic);
								LuaRgsHelper.FunctionX("Game_StopMusic", LuaToPlaySound.StopMusic);
								LuaRgsHelper.FunctionX("Game_SetMuteMusic", LuaToPlaySound.SetMuteMusic);
								LuaRgsHelper.FunctionX("Game_IsSoundPlaying", LuaToPlaySound.IsSoundPlaying);
								LuaRgsHelper.FunctionX("Game_SetSoundEnable", LuaToPlaySound.SetSoundEnable);
								LuaRgsHelper.FunctionX("Game_SetMusicEnable", LuaToPlaySound.SetMusicEnable);
								LuaRgsHelper.FunctionX("Game_GetSoundEnable", LuaToPlaySound.GetSoundEnable);
								LuaRgsHelper.FunctionX("Game_GetMusicEnable", LuaToPlaySound.GetMusicEnable);



								LuaRgsHelper.FunctionX("Game_EncryptString", Game_EncryptString);
								LuaRgsHelper.FunctionX("Game_iOSSaveImg2Photo", iOSSaveImg2Photo);

								LuaRgsHelper.FunctionX("BuyItem", BuyItem);
								LuaRgsHelper.FunctionX("Restore", Restore);
								LuaRgsHelper.FunctionX("IsIOS", IsIOS);
								LuaRgsHelper.FunctionX("DeleteBill", DeleteBill);
								LuaRgsHelper.FunctionX("CheckBill", CheckBill);

								LuaRgsHelper.FunctionX("Stat_SetLvlDoodle", LuaToGoogleMobileAds.Stat_SetLvlDoodle);
								LuaRgsHelper.FunctionX("Stat_SetLvlJigsaw", LuaToGoogleMobileAds.Stat_SetLvlJigsaw);
								LuaRgsHelper.FunctionX("Stat_SetLvlTangram", LuaToGoogleMobileAds.Stat_SetLvlTangram);
								LuaRgsHelper.FunctionX("Stat_SetLvlPuzzle", LuaToGoogleMobileAds.Stat_SetLvlPuzzle);
						}
				}



				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int CameraFade_StartAlphaFade(IntPtr L)
				{
						float tFadeInOut = LuaRgsHelper.Get<float>(1);
						float tFadeAlpha = LuaRgsHelper.Get<float>(2);
						DG.Tweening.TweenCallback tTweenCallback = null;

						if(LuaRgsHelper.IsArg(3))
						{
								LuaFunction tLuaFunction = LuaRgsHelper.Get<LuaFunction>(3);

								if(null != tLuaFunction)
								{
										tTweenCallback = LuaRgsHelper.MakeDelegateV(tLuaFunction).Invoke;
								}
						}

						CameraFade.StartAlphaFade(tFadeInOut, tFadeAlpha, 0.3f, tTweenCallback);

						return 0;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int GetTickCount(IntPtr L)
				{
						LuaDLL.lua_pushinteger(L, LuaToAddonMgr.GetTickCount());

						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int GetUnityTickCount(IntPtr L)
				{
						int tm = (int)(Time.time * 1000.0F);
						LuaDLL.lua_pushinteger(L, tm);

						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int GetUpdateTickCount(IntPtr L)
				{
						int ms = GlobalTimer.instance.tickUpdate;
						LuaDLL.lua_pushinteger(L, ms);

						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int AddonLoadCallback(IntPtr L)
				{
						LuaFunction tLuaFunction = LuaRgsHelper.Get<LuaFunction>(1);

						if(tLuaFunction == null)
						{
								LuaToAddonMgr.AddonLoadedCallback = null;
								return 0;
						}

						LuaToAddonMgr.AddonLoadedCallback = LuaRgsHelper.MakeDelegateV<string>(tLuaFunction).InvokeL;

						return 0;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int GetPerfTick(IntPtr L)
				{
						double ns = TinyPerf.GetTick();

						LuaDLL.lua_pushnumber(L, Math.Floor(ns * TinyPerf.cpu_factor));

						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int PCall(IntPtr L)
				{
						LuaScriptMgr.PushTraceBack(L);

						LuaDLL.lua_insert(L, 1);

						int rt = LuaDLL.lua_pcall(L, LuaDLL.lua_gettop(L) - 2, LuaDLL.LUA_MULTRET, 1);

						if(rt != 0)
						{
								string errstr = LuaDLL.lua_tostring(L, -1);
								FWDebugUtil.LogError("[PCall] failed : {0}", errstr ?? string.Empty);
						}

						LuaDLL.lua_pushboolean(L, rt == 0);
						LuaDLL.lua_replace(L, 1);

						return LuaDLL.lua_gettop(L);
				}

				/// <summary>
				/// 通用布尔值判定
				///   数字 = 0 为假
				///   nil 为假
				///   布尔值无转换
				///   light userdata == IntPtr.Zero 为假
				///   弱引用userdata == null 为假
				///   手动分配userdata == null 为假
				///   其他均为真
				/// </summary>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				static int Check(IntPtr L)
				{
						bool r = false;

						switch(LuaDLL.lua_type(L, 1))
						{
						case LuaTypes.LUA_TNUMBER:
								r = LuaDLL.lua_tonumber(L, 1) != 0.0;
								break;

						default:
								r = !LuaDLL.lua_isnil(L, 1);
								break;

						case LuaTypes.LUA_TNONE:
						case LuaTypes.LUA_TNIL:
								r = false;
								break;

						case LuaTypes.LUA_TBOOLEAN:
								{
										LuaDLL.lua_pushvalue(L, 1);
										return 1;
								}

						case LuaTypes.LUA_TLIGHTUSERDATA:
								r = LuaDLL.lua_touserdata(L, 1) != IntPtr.Zero;
								break;

						case LuaTypes.LUA_TUSERDATA:
								r = LuaToAddonMgr.Weak.GetObject(1) != null;
								break;
						}

						LuaDLL.lua_pushboolean(L, r);
						return 1;
				}


				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				public static int GetRandomName(IntPtr L)
				{
						bool isBoy = LuaDLL.lua_toboolean(L, 1);
						string name = TidyAutoNamed.GetRandomName(!isBoy);
						LuaDLL.lua_pushstring(L, name);
						return 1;
				}

				/// <summary>
				/// 加载Lua模块,成功返回true,不成功返回false
				/// </summary>
				/// <param name="L">Lua Stack</param>
				/// <returns>插入压回堆栈(C Stack -> Lua Stack)中的返回值数量</returns>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				public static int LoadModule(IntPtr L)
				{
						string name = LuaDLL.lua_tostring(L, 1);
						LuaToAddonMgr.AddonStruct mAddon = LuaToAddonMgr.GetModule(L, name);
						LuaDLL.lua_pushboolean(L, (mAddon != null));
						return 1;
				}

				/// <summary>
				/// 加载Lua模块缓存,支持重载模块
				/// </summary>
				/// <param name="L">Lua Stack</param>
				/// <returns>插入压回堆栈(C Stack -> Lua Stack)中的返回值数量</returns>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				static int RetryLoadModule(IntPtr L)
				{
						string name = LuaDLL.lua_tostring(L, 1);
						LuaToAddonMgr.AddonStruct mAddon = LuaToAddonMgr.mAddons.TryGetValue(name);

						if(mAddon != null)
						{
								if(mAddon.m_Ref_Module >= 0)
								{
										LuaToAddonMgr.LoadModuleScript(mAddon);
								}
								else
								{
										mAddon = LuaToAddonMgr.GetModule(L, name);
								}
								LuaDLL.lua_pushboolean(L, (mAddon != null));
						}
						else
						{
								LuaDLL.lua_pushboolean(L, false);
						}

						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int SceneLoad_Load(IntPtr L)
				{
						string name = LuaRgsHelper.Get<string>(1);
						bool close_old = LuaRgsHelper.Get<bool>(2);

						SceneLoad.Load(name, close_old);
						return 0;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int SceneLoad_GetProgress(IntPtr L)
				{
						float progress = SceneLoad.progress;
						LuaRgsHelper.Put(progress);
						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int SceneLoad_Preload(IntPtr L)
				{
						string lname = LuaRgsHelper.Get<string>(1);
						SceneLoad.Preload(lname);
						return 0;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int SceneLoad_PreloadClear(IntPtr L)
				{
						SceneLoad.PreloadClear();
						return 0;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int SceneLoad_IsLoading(IntPtr L)
				{
						LuaRgsHelper.Put(SceneLoad.IsLoading);
						return 1;
				}

				/// <summary>
				/// 加载Lua脚本文件并执行它，文件路径为我们内部运行的资源根目录，如果加载成功则执行后的返回值将被压回堆栈然后作为函数返回值一起返回，不成功不返回
				/// </summary>
				/// <param name="L">Lua Stack</param>
				/// <returns>插入压回堆栈(C Stack -> Lua Stack)中的返回值数量</returns>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int PCallLuaFile(IntPtr L)
				{
						bool hasEnv = LuaDLL.lua_istable(L, 3) != 0;
						string luaFile = LuaRgsHelper.Get<string>(1);

						if(!LuaToAddonMgr.LoadRawFile(luaFile))
						{
								return 0;
						}

						if(hasEnv)
						{
								LuaDLL.lua_pushvalue(L, 3);
								LuaDLL.lua_setfenv(L, -2);
						}

						int before = LuaDLL.lua_gettop(L);

						LuaDLL.lua_pushstdcallcfunction(L, LuaToAddonMgr.mBaseState.tracebackFunction, 0);
						LuaDLL.lua_insert(L, -2);

						if(LuaDLL.lua_pcall(L, 0, LuaDLL.LUA_MULTRET, -2) != 0)
						{
								string errstr = LuaDLL.lua_tostring(L, -1);
								FWDebugUtil.LogError("[CallLuaFile] failed call file {0}, err {1}", luaFile, errstr);
								return 0;
						}

						int after = LuaDLL.lua_gettop(L);
						return (after - before);
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int _Internal_CreateTimer(IntPtr L)
				{
						LuaFunction tLuaFunction = LuaRgsHelper.Get<LuaFunction>(1);

						if(tLuaFunction == null)
						{
								LuaDLL.luaL_error(L, "bad timer update function");
						}

						string tObjName = LuaRgsHelper.Get<string>(2);
						int ms = LuaRgsHelper.Get<int>(3);

						GlobalTimer.instance.CreateTimer(tLuaFunction, tObjName, ms);
						return 0;
				}

				static void GO_GetTimerQueue(GameObject obj)
				{
						LuaTimerQueue tQueue = obj.GetComponent<LuaTimerQueue>();

						if(tQueue == null)
						{
								tQueue = obj.AddComponent<LuaTimerQueue>();
						}

						tQueue.table.Push();
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int _Internal_GetTimerQueue(IntPtr L)
				{
						object raw = LuaToAddonMgr.mTranslator.getRawNetObject(L, 1);

						if(raw == null)
						{
								FWDebugUtil.LogError("timer queue self pointer is null");
								return 0;
						}

						Component comp = raw as Component;

						if(comp)
						{
								GO_GetTimerQueue(comp.gameObject);
								return 1;
						}

						GameObject gobj = raw as GameObject;

						if(gobj)
						{
								GO_GetTimerQueue(gobj);
								return 1;
						}

						FWDebugUtil.LogError("timer queue self pointer is bad type : {0} = {1}", raw.GetType(), raw);
						return 0;
				}



				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int LuaGcSet(IntPtr L)
				{
						string method = LuaRgsHelper.Get<string>(1);
						int val = LuaRgsHelper.Get<int>(2);

						if(method != null)
						{
								if(method == "trigger")
								{
										if(val < 100)
										{
												val = 100;
										}
										else if(val > 10000)
										{
												val = 10000;
										}

										GlobalTimer.instance.luaGCTrigger = val;
								}
								else if(method == "step")
								{
										if(val < 2)
										{
												val = 2;
										}
										else if(val > 4096)
										{
												val = 4096;
										}

										GlobalTimer.instance.luaGCStep = val;
							} else if(method == "log") {
								GlobalTimer.instance.luaGCLogEnable = (val != 0);
								}

								LuaRgsHelper.Put(val);
						}
						else
						{
								LuaRgsHelper.PutNil();
						}

						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int iOSSaveImg2Photo(IntPtr L)
				{
						string tFilePath = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tFilePath))
						{
								LuaDLL.luaL_error(L, "bad file name ");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						if(!File.Exists(tFilePath))
						{
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						AssetBundleUri.SaveImg2Gallery(tFilePath);

						LuaDLL.lua_pushboolean(L, true);
						return 1;
				}
				#region 购买与恢复购买
				/// <summary>
				/// 购买商品
				/// </summary>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int BuyItem(IntPtr L)
				{
						string tProductName = LuaRgsHelper.Get<string>(1);
						iap.instance.BuyItem(tProductName);

						return 0;
				}
				/// <summary>
				/// 恢复购买
				/// </summary>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int Restore(IntPtr L)
				{					
						iap.instance.Restore();

						return 0;
				}
				/// <summary>
				/// iOS专用返回TRUE,其他返回FALSE
				/// </summary>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int IsIOS(IntPtr L)
				{		
						int i = 0;
						#if UNITY_IOS
						i = 1;
						#endif
						LuaDLL.lua_pushinteger(L, i);
						return 1;
				}
				#endregion

				#region 清除订单
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int DeleteBill(IntPtr L)
				{
						string ltBill = LuaRgsHelper.Get<string>(1);
						xd_gameware.DeleteBill(ltBill);
						return 0;
				}
				/// <summary>
				/// Checks the bill.
				/// </summary>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int CheckBill(IntPtr L)
				{
						xd_gameware.CheckBill();
						return 0;
				}
				#endregion


				/// <summary>
				/// 加载 内部资源文件
				/// </summary>
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int LoadDataText(IntPtr L)
				{
						string tLuaFileName = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tLuaFileName))
						{
								LuaDLL.luaL_error(L, "bad file name ");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tLuaFilePath = string.Empty;

						if(LuaDLL.lua_toboolean(L, 2))
						{
								tLuaFilePath = tLuaFileName;
						}
						else
						{
								tLuaFilePath = AssetBundleUri.persistentDataPath + "/" + tLuaFileName;
						}

						if(!File.Exists(tLuaFilePath))
						{
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						try
						{
								byte [] tBytes = File.ReadAllBytes(tLuaFilePath);
								LuaDLL.lua_pushlstring(L, tBytes, tBytes.Length);
								return 1;
						}
						catch(Exception ex)
						{
								LuaDLL.luaL_error(L, "fail load file " + tLuaFileName + " : " + ex);
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int SaveDataText(IntPtr L)
				{
						string tDataFileName = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tDataFileName))
						{
								LuaDLL.luaL_error(L, "bad file name");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						if(!LuaDLL.lua_isstring(L, 2))
						{
								LuaDLL.luaL_error(L, "param is not a text");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tDataFilePath = string.Empty;

						if(LuaDLL.lua_toboolean(L, 3))
						{
								tDataFilePath = tDataFileName;
						}
						else
						{
								tDataFilePath = AssetBundleUri.persistentDataPath + "/" + tDataFileName;
						}

						try
						{
								bool hr = AssetBundleUri.VerifyFileDir(tDataFilePath);

								if(hr)
								{
										string tData = LuaDLL.lua_tostring(L, 2);
										using(FileStream fs = File.Open(tDataFilePath, FileMode.Create))
										{
												byte [] tUTF8Bytes = Encoding.UTF8.GetBytes(tData);
												fs.Write(tUTF8Bytes, 0, tUTF8Bytes.Length);
										}
								}

								LuaDLL.lua_pushboolean(L, hr);
								return 1;
						}
						catch(SystemException ex)
						{
								LuaDLL.luaL_error(L, "fail save file " + tDataFilePath + " : " + ex);
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}
				}

				private static byte [] GxDecryptStringByteBuf = new byte [4096];
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int GetPwdMD5(IntPtr L)
				{
						string tOri = LuaRgsHelper.Get<string>(1);
						MD5 md5 = new MD5CryptoServiceProvider();
						byte [] md5Bytes = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(tOri));
						string ltMD5 = null;
						for (int i = 0, iMax = md5Bytes.Length; i < iMax; i++)
						{
								ltMD5 += md5Bytes [i].ToString("x2");
						}

						LuaRgsHelper.Put(ltMD5);

						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int MakeLangAssetUri(IntPtr L)
				{
						string tLangFile = LuaRgsHelper.Get<string>(1);
						string tLangUri = MBLocalization.MakeLangAssetUri(tLangFile);
						LuaRgsHelper.Put<string>(tLangUri);

						return 1;
				}
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int LoadLangFile(IntPtr L)
				{
						string tLangFileUri = LuaRgsHelper.Get<string>(1);

						if(!MBLocalization.LoadLuaTextFile(tLangFileUri))
						{
								return 0;
						}

						return 1;
				}
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int GetDeviceID(IntPtr L)
				{
						string tUniqueDeviceID = xd_gameware.GetDeviceID();
						LuaRgsHelper.Put<string>(tUniqueDeviceID);
						return 1;
				}
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int IsCN(IntPtr L)
				{
						int tIsCN = 0;
						switch(Application.systemLanguage)
						{
						case SystemLanguage.ChineseSimplified:
						case SystemLanguage.ChineseTraditional:
						case SystemLanguage.Chinese:
								tIsCN = 1;
								break;
						}
						LuaDLL.lua_pushboolean(L, tIsCN == 1);
						return 1;
				}
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int GetLang(IntPtr L)
				{
						string lang = xd_gameware.GetCurLang();
						LuaRgsHelper.Put<string>(lang);
						return 1;
				}
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				public static int IsFileExists(IntPtr L)
				{
						string tFileName = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tFileName))
						{
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tFilePath = AssetBundleUri.persistentDataPath + "/" + tFileName;

						bool exists = File.Exists(tFilePath);

						LuaDLL.lua_pushboolean(L, exists);

						return 1;
				}


				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				public static int IsDir(IntPtr L)
				{
						string tFileName = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tFileName))
						{
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tFilePath = AssetBundleUri.persistentDataPath + "/" + tFileName;

						LuaDLL.lua_pushboolean(L, Directory.Exists(tFilePath));

						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				public static int LoadEncryptDataText(IntPtr L)
				{
						string tDataFileName = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tDataFileName))
						{
								LuaDLL.luaL_error(L, "bad file name");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tDataFilePath = string.Empty;

						if(LuaDLL.lua_toboolean(L, 2))
						{
								tDataFilePath = tDataFileName;
						}
						else
						{
								tDataFilePath = AssetBundleUri.persistentDataPath + "/" + tDataFileName;
						}

						if(!File.Exists(tDataFilePath))
						{
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						try
						{
								byte[] tBytes = File.ReadAllBytes(tDataFilePath);
								string tDataString = null;

								Encrypt.DecryptString(ref tBytes, out tDataString);

								if(tDataString.Length > 0)
								{
										if(tBytes.Length - 1 > GxDecryptStringByteBuf.Length)
										{
												GxDecryptStringByteBuf = new byte [tBytes.Length * 2];
										}

										Array.Copy(tBytes, 1, GxDecryptStringByteBuf, 0, tBytes.Length - 1);
										LuaDLL.lua_pushlstring(L, GxDecryptStringByteBuf, tBytes.Length - 1);
								}
								else
								{
										LuaDLL.lua_pushboolean(L, false);
								}

								return 1;
						}
						catch(Exception ex)
						{
								LuaDLL.luaL_error(L, "fail load file " + tDataFilePath + " : " + ex);
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}
				}

				private static byte [] GxEncryptStringByteBuf = new byte [4096];
				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				public static int SaveEncryptDataText(IntPtr L)
				{
						string tDataFileName = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tDataFileName))
						{
								LuaDLL.luaL_error(L, "bad file name");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						if(!LuaDLL.lua_isstring(L, 2))
						{
								LuaDLL.luaL_error(L, "param is not a text");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tDataString = LuaDLL.lua_tostring(L, 2);
						string tDataFilePath = AssetBundleUri.persistentDataPath + "/" + tDataFileName;

						try
						{
								bool hr = AssetBundleUri.VerifyFileDir(tDataFilePath);

								if(hr)
								{
										using(FileStream fs = File.Open(tDataFilePath, FileMode.Create))
										{
												if(fs == null)
												{
														LuaDLL.luaL_error(L, "fail create file " + tDataFilePath);
														LuaDLL.lua_pushboolean(L, false);
														return 1;
												}

												byte [] ltBytes = null;
												byte key = Encrypt.EncryptString(ref tDataString, out ltBytes);

												if(key != 0)
												{
														fs.WriteByte(key);
														fs.Write(ltBytes, 0, ltBytes.Length);
												}
										}
								}

								LuaDLL.lua_pushboolean(L, hr);
								return 1;
						}
						catch(Exception ex)
						{
								LuaDLL.luaL_error(L, "fail save file " + tDataFilePath + " : " + ex);
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}
				}



				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int DeleteFile(IntPtr L)
				{
						string tDataFileName = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tDataFileName))
						{
								LuaDLL.luaL_error(L, "bad file name");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tDataFilePath = string.Empty;

						if(LuaDLL.lua_toboolean(L, 2))
						{
								tDataFilePath = tDataFileName;
						}
						else
						{
								tDataFilePath = AssetBundleUri.persistentDataPath + "/" + tDataFileName;
						}

						if(!File.Exists(tDataFilePath))
						{
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						try
						{
								File.Delete(tDataFilePath);
								LuaDLL.lua_pushboolean(L, true);
								return 1;
						}
						catch(Exception exc)
						{
								FWDebugUtil.Exception(exc);
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int DeleteFileByType(IntPtr L)
				{
						string tDirName = LuaRgsHelper.Get<string>(1);
						if(string.IsNullOrEmpty(tDirName))
						{
								LuaDLL.luaL_error(L, "bad directory name");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tFileType = LuaRgsHelper.Get<string>(2);
						if(string.IsNullOrEmpty(tFileType))
						{
								LuaDLL.luaL_error(L, "bad file type");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}
					
						string tDirPath = string.Empty;
						if(LuaRgsHelper.IsArg(3) && LuaDLL.lua_toboolean(L, 3))
						{
								tDirPath = tDirName;
						}
						else
						{
								tDirPath = AssetBundleUri.persistentDataPath + "/" + tDirName;
						}

						bool bHasDir = AssetBundleUri.VerifyDir(tDirPath);
						if(!bHasDir)
						{
								LuaDLL.luaL_error(L, "bad directory");
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						try
						{
								 
								foreach (string file in Directory.GetFiles(tDirPath))
								{
										if (file.EndsWith(tFileType, StringComparison.OrdinalIgnoreCase)) 
										{
												FWDebugUtil.Log("DeleteFileByType:{0}", file);
												File.Delete(file);
										}
								}
				
								LuaDLL.lua_pushboolean(L, true);
								return 1;
						}
						catch(Exception exc)
						{
								FWDebugUtil.Exception(exc);
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				private static int VerifyFileDir(IntPtr L)
				{
						string tDataFilePath = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tDataFilePath))
						{
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						string tDataDirPath = Path.GetDirectoryName(tDataFilePath);
						bool hr = AssetBundleUri.VerifyDir(tDataDirPath);

						LuaDLL.lua_pushboolean(L, hr);
						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				public static int VerifyDir(IntPtr L)
				{
						string tDataFilePath = LuaDLL.lua_tostring(L, 1);

						if(string.IsNullOrEmpty(tDataFilePath))
						{
								LuaDLL.lua_pushboolean(L, false);
								return 1;
						}

						bool hr = AssetBundleUri.VerifyDir(tDataFilePath);

						LuaDLL.lua_pushboolean(L, hr);
						return 1;
				}

				[MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
				public static int Game_EncryptString(IntPtr L)
				{
						string lt = LuaRgsHelper.Get<string>(1);		
						byte[] dData;
						byte key = Encrypt.EncryptString(ref lt, out dData);

						if(dData != null)
						{
								if(dData.Length + 1 > GxEncryptStringByteBuf.Length)
								{
										GxEncryptStringByteBuf = new byte [dData.Length * 2];
								}

								GxEncryptStringByteBuf[0] = key;
								Array.Copy(dData, 0, GxEncryptStringByteBuf, 1, dData.Length);

								LuaDLL.lua_pushlstring(L, GxEncryptStringByteBuf, dData.Length + 1);
								return 1;
						}

						return 0;
				}
		}
}

/*
 * Sets up the shared 2D UI root when this scene object wakes, then opens one add-on screen chosen
 * by a static configuration value. Lua sets and reads that value through SetGlueScreen and
 * GetGlueScreen. Awake registers this object's canvas and NGUI camera with M5UI2DParent, copies
 * the value into glue_conf and calls Init, which dispatches to a loader. Each loader runs as a
 * coroutine: it loads a prefab from an asset bundle, waits one frame, then places the matching
 * frame at DIALOG strata in front. OnDestroy undoes the M5UI2DParent registration.
 */
using System.Collections;
using LuaInterface;
using UnityEngine;

public class GlueScreen : MonoBehaviour
{
	/// <summary>
	/// Static, so it keeps its value across scene loads. Lua must write it before this object
	/// wakes, because Awake reads it only once. It defaults to the account screen.
	/// </summary>
	public static int glue_conf_s = k_acct_change;
	/// <summary>
	/// Snapshot taken in Awake. Init and the account coroutine read this copy, so Lua writes made
	/// after Awake don't change the screen already opening.
	/// </summary>
	public static int glue_conf = 1;
	public const int k_none = 0;
	/// <summary>
	/// Opens the same account screen as k_acct_change, and also raises SCENE_ACCOUNT_LOGIN once the
	/// frame is in front.
	/// </summary>
	public const int k_acct_app1st = 11000;
	public const int k_l10n_change = 1;
	public const int k_acct_change = 2;
	public const int k_avatar_game = 3;
	public const int k_doodle_game = 4;
	public const int k_jigsaw_game = 5;
	public const int k_tangram_game = 6;
	public const int k_puzzle_game = 7;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	private static Transform STrans;

	/**
* @brief 设置游戏第一次被使用的状态值
* 
*  LuaAPI值      ：SetGlueScreen
*  参数integer number   : 状态值
*  返回值nil      : 
*/
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int ToLua_SetGlueScreen(System.IntPtr L)
	{
		// Reads Lua argument 1 as an int; returning 0 tells Lua that no results are pushed.
		glue_conf_s = LuaRgsHelper.Get<int>(1);
		return 0;
	}
	/**
* @brief 获取游戏第一次被使用的状态值
* 
*  LuaAPI值      ：GetGlueScreen
*  返回值integer   : 状态值
*/
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int ToLua_GetGlueScreen(System.IntPtr L)
	{
		// Pushes the stored value; returning 1 tells Lua that one result is on the stack.
		LuaRgsHelper.Put(glue_conf_s);
		return 1;
	}



	private void Awake()
	{
		STrans = this.gameObject.transform;


		// Resets M5UI2DParent before this object becomes its parent canvas, mirroring the teardown
		// in OnDestroy.
		M5UI2DParent.Clear();
		M5UI2DParent.ParentCanvas = gameObject;

		UIRoot _root = GCOptimize.X_GetComponent<UIRoot>(STrans);
		// Landscape adaptation runs only when a UIRoot sits on this same object.
		if ( _root != null )
		{
			M5UI2DParent.AdaptNGUILandscape( _root );
		}

		// Searches this object and its children; null is stored when no UICamera exists.
		UICamera _nguiCam = STrans.GetComponentInChildren<UICamera>();
		M5UI2DParent.NGUICamera = _nguiCam;

		glue_conf = glue_conf_s;
		Init();
	}

	private void Init()
	{
		// k_none, k_l10n_change and any unlisted value open nothing.
		switch (glue_conf)
		{
		case k_none:
			break;
		case k_l10n_change:
			break;
		case k_acct_change:
		case k_acct_app1st:
			GlueScreenToAccount();
			break;
		case k_avatar_game:
			GlueScreenToAvatar();
			break;
		case k_doodle_game:
			GlueScreenToDoodle();
			break;
		case k_jigsaw_game:
			GlueScreenToJigsaw();
			break;
		case k_tangram_game:
			GlueScreenToTangram();
			break;
		case k_puzzle_game:
			GlueScreenToPuzzle();
			break;
		default:
			break;
		}
	}

	void Update()
	{
		// Frees a background frame left unused for more than 15 seconds.
		M5UI2DParent.gc();
	}

	void OnDestroy()
	{
		glue_conf = k_none;
		STrans = null;
		M5UI2DParent.NGUICamera = null;
		M5UI2DParent.ParentCanvas = null;
		M5UI2DParent.Clear();
	}


	private void GlueScreenToAccount()
	{
		StartCoroutine( GlueScreenStartGame() );
	}


	private IEnumerator GlueScreenStartGame()
	{
        GameObject _prefab = Waste.AssetBundleManager.Load<GameObject>("addons/glue/GlueScreen");
		if ( _prefab == null )
		{
			yield break;
		}
		// Frame creation is deferred by one frame after the prefab loads.
		yield return null;

		if ( _prefab != null )
		{
			var _luaFrame_acct = M5UI2DParent.GetOrCreateFrame("Backstage.glue", _prefab );
			_luaFrame_acct.SetFrameStrata(UI_FRAME_STRATA.DIALOG);
            _luaFrame_acct.BringToFront();

			// Read after the yield, so it still sees the value copied in Awake.
			if ( glue_conf == k_acct_app1st )
			{
				M5UI2DParent.CallOnEvent( "SCENE_ACCOUNT_LOGIN" );
			}
		}
	}



    private void GlueScreenToAvatar()
    {
        StartCoroutine(AvatarGameLoading());
    }

    /// <summary>
    /// Same steps as the account loader, with the avatar prefab and frame name; a missing prefab
    /// ends the coroutine with no frame.
    /// </summary>
    private IEnumerator AvatarGameLoading()
    {
        //* 捆绑assetbudle中的预置资源
        GameObject _prefab = Waste.AssetBundleManager.Load<GameObject>("addons/avatar/AvatarScreen");
        if (_prefab == null)
        {
            yield break;
        }
        yield return null;

        if (_prefab != null)
        {
            var _luaFrame_avatar = M5UI2DParent.GetOrCreateFrame("Backstage.avatar", _prefab);
            _luaFrame_avatar.SetFrameStrata(UI_FRAME_STRATA.DIALOG);
            _luaFrame_avatar.BringToFront();
        }
    }

    private void GlueScreenToDoodle()
    {
        StartCoroutine(DoodleGameLoading());
    }

    /// <summary>
    /// Doodle variant of the same load, wait and front steps.
    /// </summary>
    private IEnumerator DoodleGameLoading()
    {
        //* 捆绑assetbudle中的预置资源
        GameObject _prefab = Waste.AssetBundleManager.Load<GameObject>("addons/doodle/DoodleScreen");
        if (_prefab == null)
        {
            yield break;
        }
        yield return null;

        if (_prefab != null)
        {
            var _luaFrame_doodle = M5UI2DParent.GetOrCreateFrame("Backstage.doodle", _prefab);
            _luaFrame_doodle.SetFrameStrata(UI_FRAME_STRATA.DIALOG);
            _luaFrame_doodle.BringToFront();
        }
    }

    /// <summary>
    /// Public, so it can also be called after Awake; each call starts another loading coroutine.
    /// </summary>
    public void GlueScreenToJigsaw()
    {
        StartCoroutine(JigsawGameLoading());
    }

    /// <summary>
    /// Jigsaw variant of the same load, wait and front steps.
    /// </summary>
    private IEnumerator JigsawGameLoading()
    {
        //* 捆绑assetbudle中的预置资源
        GameObject _prefab = Waste.AssetBundleManager.Load<GameObject>("addons/jigsaw/JigsawScreen");
        if (_prefab == null)
        {
            yield break;
        }
        yield return null;

        if (_prefab != null)
        {
            var _luaFrame_jigsaw = M5UI2DParent.GetOrCreateFrame("Backstage.jigsaw", _prefab);
            _luaFrame_jigsaw.SetFrameStrata(UI_FRAME_STRATA.DIALOG);
            _luaFrame_jigsaw.BringToFront();
        }
    }

    public void GlueScreenToTangram()
    {
        StartCoroutine(TangramGameLoading());
    }

    /// <summary>
    /// Tangram variant of the same load, wait and front steps.
    /// </summary>
    private IEnumerator TangramGameLoading()
    {
        //* 捆绑assetbudle中的预置资源
        GameObject _prefab = Waste.AssetBundleManager.Load<GameObject>("addons/tangram/TangramScreen");
        if (_prefab == null)
        {
            yield break;
        }
        yield return null;

        if (_prefab != null)
        {
            var _luaFrame_tangram = M5UI2DParent.GetOrCreateFrame("Backstage.tangram", _prefab);
            _luaFrame_tangram.SetFrameStrata(UI_FRAME_STRATA.DIALOG);
            _luaFrame_tangram.BringToFront();
        }
    }

    public void GlueScreenToPuzzle()
    {
        StartCoroutine(PuzzleGameLoading());
    }

    /// <summary>
    /// Puzzle variant of the same load, wait and front steps; a null prefab opens nothing.
    /// </summary>
    private IEnumerator PuzzleGameLoading()
    {
        //* 捆绑assetbudle中的预置资源
        GameObject _prefab = Waste.AssetBundleManager.Load<GameObject>("addons/puzzle/PuzzleScreen");
        if (_prefab == null)
        {
            yield break;
        }
        yield return null;

        if (_prefab != null)
        {
            var _luaFrame_puzzle = M5UI2DParent.GetOrCreateFrame("Backstage.puzzle", _prefab);
            _luaFrame_puzzle.SetFrameStrata(UI_FRAME_STRATA.DIALOG);
            _luaFrame_puzzle.BringToFront();
        }
    }
}

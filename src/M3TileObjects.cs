/*
 * Shows a SLICE_MAX by SLICE_MAX grid of logical tiles using a fixed pool of 25 TileSurface pages,
 * laid out 5 by 5 and spacing units apart. ForceAwake routes the parent M3UIScrollView's drags to
 * OnDragScroll, Init creates the pages, and SetCapacity sets the grid size and which pages show.
 * Each drag moves every page. For grids wider than 5, the scroll passes then move the column or
 * row that has gone far off one edge to the opposite edge and update its tile coordinates. The
 * pool works as a ring whose current left column and top row are pagedCarX and pagedCarY.
 */
using UnityEngine;
using System;
using System.Linq;

public class M3TileObjects : MonoBehaviour
{
	/// <summary>
	/// 滚动区域的下标
	/// </summary>
	int SLICE_MAX;
	const int SURFACE_NUM = 25;
	public const int SLICEx1 = 1;
	const int SLICEx3 = 3;
	public const int SLICEx5 = 5;
	/// <summary>
	/// Slot column currently leftmost; the rightmost one is (pagedCarX + 4) % 5. pagedCarY does the
	/// same for the top row.
	/// </summary>
	public int pagedCarX;
	public int pagedCarY;
	public int spacing = 210;

	public GameObject PrefabSurf;

	Transform mTrans;
	M3UIScrollView mScroll;
	TileSurface[] mPagedSlots = new TileSurface[0]; //滚动区域显示的数组
	/// <summary>
	/// Drag not yet turned into whole-page shifts. Each scroll pass keeps only the remainder below
	/// one spacing, or zeroes it when no shift can be made.
	/// </summary>
	Vector3 mBasedOnDelta = Vector3.zero; //滚动的delta值
	Vector3 mBasedOnPos = Vector3.zero; //初始位置信息


	void Awake() {
    }

	/// <summary>
	/// Must run before any drag or SetDragSvGap, because it sets mTrans and mScroll and hooks the
	/// drag callback.
	/// </summary>
	public void ForceAwake()
	{
		mTrans = transform;
		mBasedOnPos = mTrans.localPosition;
		mScroll = NGUITools.FindInParents<M3UIScrollView>(gameObject);
		if (mScroll != null)
		{
			mScroll.ForcePreAwake();
			mScroll.onDragScroll = OnDragScroll;
		}
	}

	public void SetDragSvGap(float svGapVal)
	{
		mScroll.momentumAmount =  svGapVal;
	}

	/// <summary>
	/// Creates the 25 pages, named Scroll-000 to Scroll-024. Slot i is placed at Slice9[i] times
	/// spacing, keeping the prefab's z, and starts with tileX = i % 5 and tileY = i / 5, so tile
	/// rows grow downward. rowSlice takes SLICE_MAX as it stands at this call.
	/// </summary>
	public void Init()
	{
		{
			mTrans = transform;
			mBasedOnPos = mTrans.localPosition;
			mPagedSlots = new TileSurface[SURFACE_NUM];

			for (int i = 0; i < SURFACE_NUM; i++)
			{
				GameObject go = NGUITools.AddChild(gameObject, PrefabSurf);
				go.name = "Scroll-" + (i.ToString("D3"));
				Vector3 usePos = Slice9[i];

				Transform g = go.transform;
				float z = g.localPosition.z;
				g.localPosition = new Vector3(usePos.x * spacing, usePos.y * spacing, z);

				TileSurface py = go.GetComponent<TileSurface>();
				int tilex;
				int tiley = Math.DivRem(i, 5, out tilex);
				py.rowSlice = SLICE_MAX;
				py.tileY = tiley;
				py.tileX = tilex;
				mPagedSlots[i] = py;

				SetTileSurface(py, true);
			}
		}
	}

	/// <summary>
	/// Needs Init first so slot 0 exists. A size of 1 activates the middle slot 12, and a size of 3
	/// activates the nine inner slots listed first in SLICEx5_Spiral. Any other size shows a page
	/// only when its tile coordinates lie inside the grid; with 4, for example, tile column 4 and
	/// tile row 4 are hidden.
	/// </summary>
	public void SetCapacity(int maxCount)
	{
		TileSurface inst = mPagedSlots[0];
		if (inst == null)
			return;
		SLICE_MAX = maxCount;
		if (SLICE_MAX == SLICEx1)
		{
			int spot = (SURFACE_NUM - 1) / 2;
			TileSurface tile = mPagedSlots[spot];
            tile.rowSlice = SLICEx1;
            SetTileSurface(tile, true);
        }
        else if (SLICE_MAX == SLICEx3)
        {
            int Max = Mathf.Min(5, SLICE_MAX);
            for (int x=0;x<9;x++)
            {
                TilePiece p = SLICEx5_Spiral[x];
                int ipx = p.TileY * 5 + p.TileX;
                TileSurface tile = mPagedSlots[ipx];
                SetTileSurface(tile, true);
            }
        }
		else
		{
            for (int i = 0; i < mPagedSlots.Length; i++)
			{
				TileSurface py = mPagedSlots[i];
				py.rowSlice = SLICE_MAX;
				SetTileSurface(py, CheckTileVis(py, SLICE_MAX));
			}
		}
	}
	/// <summary>
	/// Returns every slot to its Slice9 spot and resets the ring and the pending drag, leaving tile
	/// coordinates and visibility unchanged.
	/// </summary>
	public void ResetVisPosition2()
	{
		mBasedOnDelta = Vector3.zero;
		pagedCarX = 0;
		pagedCarY = 0;
		for (int i = 0; i < SURFACE_NUM; i++)
		{
			GameObject go = mPagedSlots[i].gameObject;
			Transform g = go.transform;
			Vector3 usePos = Slice9[i];
			float z = g.localPosition.z;
			g.localPosition = new Vector3(usePos.x * spacing, usePos.y * spacing, z);
		}
	}

	/// <summary>
	/// Also restores each slot's starting tile coordinates and hides every page, so visibility must
	/// be set again afterwards, for example through SetCapacity or SetLocation.
	/// </summary>
	public void ResetPosition()
	{
		mBasedOnDelta = Vector3.zero;
		pagedCarX = 0;
		pagedCarY = 0;
		for (int i = 0; i < SURFACE_NUM; i++)
		{
			GameObject go = mPagedSlots[i].gameObject;
			Transform g = go.transform;
            Vector3 usePos = Slice9[i];
			float z = g.localPosition.z;
			g.localPosition = new Vector3(usePos.x * spacing, usePos.y * spacing, z);

			TileSurface py = mPagedSlots[i];
			int tilex;
			int tiley = Math.DivRem(i, 5, out tilex);
			py.tileY = tiley;
			py.tileX = tilex;

			SetTileSurface(py, false);
		}
	}

	public int Capa
	{
		get
		{
			return SLICE_MAX;
		}
	}
    /// <summary>
    /// 隐藏和显示Surface
    /// </summary>
    /// <param name="s">Surface</param>
    /// <param name="n">last row slice</param>
    /// <returns></returns>
	static bool CheckTileVis(TileSurface s, int n)
	{
		// Both coordinates must lie in 0 to n-1; a negative coordinate or one at n or beyond hides
		// the page.
		return s.tileX >= 0 && s.tileX < n && s.tileY >= 0 && s.tileY < n;
	}


	static void SetTileSurface(TileSurface s, bool inst)
	{
		NGUITools.SetActive(s.gameObject, inst);
	}

	/// <summary>
	/// Indexed row * 5 + column in slot space, not by tile coordinates.
	/// </summary>
	public TileSurface[] GetTab()
	{
		return mPagedSlots;
	}
    /// <summary>
    /// 移动Tile
    /// </summary>
    /// <param name="clipRange"></param>
	public void MoveDrag(Vector4 clipRange)
	{
		// With 5 or fewer tiles per side the pool already covers the grid, so nothing is recycled.
		if (SLICE_MAX > 5)
		{
			HorizontalScroll(clipRange);
			VerticalScroll(clipRange);
		}
	}

    /// <summary>
    /// 投影到当前Tile位置
    /// </summary>
    /// <param name="t1"></param>
    /// <returns></returns>
    Vector3 BasedToPos(Transform t1)
	{
		return mBasedOnPos + t1.localPosition;
	}
	/// <summary>
	/// Turns whole multiples of spacing in the pending x drag into column shifts. Example with
	/// spacing 210: a pending x of -450 gives leftRight -2 and leaves -30. A negative shift moves
	/// the leftmost columns past the rightmost one, raising tileX by one per step. This happens
	/// only while tiles remain to the right and the leftmost column's x plus half the clip width is
	/// below -2 spacing; a positive shift is the mirror case. Only slots in slot row 0 are tested,
	/// and the shift is capped so tileX stays inside the grid.
	/// </summary>
	void HorizontalScroll(Vector4 clipRange)
	{
		//  水平移动
		int leftRight = 0;
		float cut = spacing * 1.0f;
		if (Mathf.Abs(mBasedOnDelta.x) > cut)
		{
			leftRight = (int)(mBasedOnDelta.x / cut);
			mBasedOnDelta.x -= leftRight * cut;
		}

		int capacity = SLICE_MAX;
		int width = 5;

		if (width < 1)
			return;

		Vector3 spacePos = new Vector3(spacing, 0.0f, 0);
		int tempCarX = (width + pagedCarX - 1) % width;
		float clipPartX = clipRange.z*0.5f;
		float clipLimitX = 2.0f*spacing;

		// 左面还有隐藏显示区域？
		if (leftRight < 0)
		{
			int shift = Mathf.Abs(leftRight);
			int temp2X = pagedCarX;
			TileSurface surfLeft = mPagedSlots[pagedCarX];
			TileSurface surfLeftTemp = mPagedSlots[tempCarX];
			Vector3 wldLeft = BasedToPos(surfLeft.transform);
			int intPartX = Mathf.CeilToInt(wldLeft.x + clipPartX);
			if (surfLeftTemp.tileX < capacity-1 && wldLeft.x + clipPartX < -clipLimitX)
			{
				int surfFirstMore = capacity -  surfLeftTemp.tileX - 1;
				if (surfFirstMore < shift)
					shift = surfFirstMore;
				for (int x = 0; x < width; x++)
				{
					surfLeft = mPagedSlots[tempCarX + x * 5];
					for (int i = 0; i < shift; i++)
					{
						temp2X = (width + pagedCarX + i) % width;
						TileSurface surfFirst = mPagedSlots[temp2X + x * 5];
						surfFirst.tileX = surfLeft.tileX + 1;
						surfFirst.transform.localPosition = surfLeft.transform.localPosition + spacePos;
						surfLeft = surfFirst;
					}
				}
				// Example: pagedCarX 0 with a shift of 1 moves column 0 next to column 4, leaves
				// temp2X at 0 and makes pagedCarX 1.
				pagedCarX = (width + temp2X + 1) % width;
			}
			else
			{
				// Either no tiles remain to reveal or the far column is still near view, so the
				// pending x drag is dropped.
				mBasedOnDelta.x = 0.0f;
			}
		}
		else if (leftRight > 0)
		{
			int shift = Mathf.Abs(leftRight);
			int temp2X = tempCarX;
			TileSurface surfLeft = mPagedSlots[tempCarX];
			TileSurface surfLeftTemp = mPagedSlots[pagedCarX];
			Vector3 wldLeft = BasedToPos(surfLeft.transform);
			int intPartX = Mathf.CeilToInt(wldLeft.x - clipPartX);
			if (surfLeftTemp.tileX > 0 && wldLeft.x - clipPartX > clipLimitX)
			{
				if (surfLeftTemp.tileX < shift)
					shift = surfLeftTemp.tileX;
				for (int x = 0; x < width; x++)
				{
					surfLeft = mPagedSlots[pagedCarX + x * 5];
					for (int i = 0; i < shift; i++)
					{
						temp2X = (width + tempCarX - i) % width;
						TileSurface surfFirst = mPagedSlots[temp2X + x * 5];
						surfFirst.tileX = surfLeft.tileX - 1;
						surfFirst.transform.localPosition = surfLeft.transform.localPosition - spacePos;
						surfLeft = surfFirst;
					}
				}
				pagedCarX = temp2X;
			}
			else
			{
				mBasedOnDelta.x = 0.0f;
			}
		}
	}
	/// <summary>
	/// Mirror of HorizontalScroll on y, where tile rows grow downward. A negative shift moves
	/// bottom rows above the top row with tileY minus one, while tiles remain above and the bottom
	/// row's y plus half the clip height is below -2 spacing. A positive shift moves top rows below
	/// the bottom row with tileY plus one. Only slots in slot column 0 are tested.
	/// </summary>
	void VerticalScroll(Vector4 clipRange)
	{
		//  垂直移动
		int verticalShift = 0;
		float cut = spacing * 1.0f;
		if (Mathf.Abs(mBasedOnDelta.y) > cut)
		{
			verticalShift = (int)(mBasedOnDelta.y / cut);
			mBasedOnDelta.y -= verticalShift * cut;
		}

		int capacity = SLICE_MAX;
		int width = 5;

		if (width < 1)
			return;

		Vector3 spacePos = new Vector3(0.0f,  spacing, 0);
		int tempCarY = (width + pagedCarY - 1) % width;
		float clipPartY = clipRange.w * 0.5f;
		float clipLimitY = 2.0f * spacing;
		// 上面还有隐藏显示区域？
		if (verticalShift < 0)
		{
			int shift = Mathf.Abs(verticalShift);
			int temp2Y = tempCarY;
			TileSurface surfUpLeft = mPagedSlots[tempCarY*5];
			TileSurface surfUpLeftTemp = mPagedSlots[pagedCarY*5];
			Vector3 wldLeft = BasedToPos(surfUpLeft.transform);
			if (surfUpLeftTemp.tileY > 0 && wldLeft.y + clipPartY < -clipLimitY)
			{
				if (surfUpLeftTemp.tileY < shift)
					shift = surfUpLeftTemp.tileY;
				for (int x = 0; x < width; x++)
				{
					surfUpLeft = mPagedSlots[pagedCarY * 5+x];
					for (int i = 0; i < shift; i++)
					{
						temp2Y = (width + tempCarY - i) % width;
						TileSurface surfFirst = mPagedSlots[temp2Y * 5+x];
						surfFirst.tileY = surfUpLeft.tileY - 1;
						surfFirst.transform.localPosition = surfUpLeft.transform.localPosition + spacePos;
						surfUpLeft = surfFirst;
					}
				}
				pagedCarY = temp2Y;
			}
			else
			{
				mBasedOnDelta.y = 0.0f;
			}
		}
		else if (verticalShift > 0)
		{
			int shift = Mathf.Abs(verticalShift);
			int temp2Y = pagedCarY;
			TileSurface surfUpLeft = mPagedSlots[pagedCarY*5];
			TileSurface surfUpLeftTemp = mPagedSlots[tempCarY*5];
			Vector3 wldLeft = BasedToPos(surfUpLeft.transform);
			if (surfUpLeftTemp.tileY < capacity - 1 && wldLeft.y - clipPartY > clipLimitY)
			{
				int surfFirstMore = capacity - surfUpLeftTemp.tileY - 1;
				if (surfFirstMore < shift)
					shift = surfFirstMore;
				for (int x = 0; x < width; x++)
				{
					surfUpLeft = mPagedSlots[tempCarY * 5+x];
					for (int i = 0; i < shift; i++)
					{
						temp2Y = (width + pagedCarY + i) % width;
						TileSurface surfFirst = mPagedSlots[temp2Y * 5+x];
						surfFirst.tileY = surfUpLeft.tileY + 1;
						surfFirst.transform.localPosition = surfUpLeft.transform.localPosition - spacePos;
						surfUpLeft = surfFirst;
					}
				}
				pagedCarY = (width + temp2Y + 1) % width;
			}
			else
			{
				mBasedOnDelta.y = 0.0f;
			}
		}
	}


	/// <summary>
	/// Moves every child page directly, adds the delta and lets MoveDrag recycle pages against the
	/// scroll view's clip region. Page positions are read as mBasedOnPos plus local position.
	/// </summary>
	public void OnDragScroll(Vector3 delta)
	{
		mBasedOnDelta += delta;
		foreach (Transform t in mTrans)
		{
			t.localPosition += delta;
		}
		// finalClipRegion carries the clip width in z and the height in w; the scroll passes halve
		// these.
		MoveDrag(mScroll.panel.finalClipRegion);
	}


    /// <summary>
    /// 设置Location位置
    /// </summary>
    /// <param name="X"></param>
    /// <param name="Y"></param>
	public void SetLocation(int X, int Y)
	{
		Vector3 shiftPos = Vector3.zero;

        shiftPos = RestrictVisLocation2(X, Y);
		// Offsets under 0.005 count as already in place, so no move or bounds update happens.
		if (shiftPos.magnitude > 0.005f)
		{
			OnDragScroll(shiftPos);
			mScroll.SetDirtyWithinBounds();
		}
	}

	/// <summary>
	/// Reads spiral entry Y * min(5, SLICE_MAX) + X, sets its rowSlice and returns the offset that
	/// would bring that page to the origin. With size 3, X and Y from 0 to 2 reach entries 0 to 8.
	/// </summary>
	public Vector3 RestrictVisSpiral(int X, int Y)
	{
		int setMax = Mathf.Min(5, SLICE_MAX);
        int ip = Y * setMax + X;
        TilePiece stp = SLICEx5_Spiral[ip];
        TileSurface surfLeft = mPagedSlots[stp.TileY * 5 + stp.TileX];
        surfLeft.rowSlice = setMax;
        Transform t1x = surfLeft.GetComponent<Transform>();
        return Vector3.zero - t1x.localPosition;
    }

	/// <summary>
	/// 限制Tile模块可视
	/// </summary>
	/// <param name="X">设置一个坐标点让指定人物可见</param>
	/// <param name="Y"></param>
	private Vector3 RestrictVisLocation2(int X, int Y)
	{
		// Builds, per axis, a window of consecutive tile indices that contains the target and is
		// clamped to the grid. lwX tiles come before X: normally width / 2, fewer near the start
		// and more near the end. Example with SLICE_MAX 10: X 0 gives 0 to 4, X 5 gives 3 to 7,
		// and X 8 gives lwX 3 and 5 to 9.
		int width = Mathf.Min(5, SLICE_MAX);
		int full = SLICE_MAX;
		int half = SLICE_MAX - 2;
		int haf = width / 2;
		int[] GroupX = new int[width];
		int lwX = haf;
		if (X >= 0 && X < haf)
			lwX = X;
		else if (X >= half && X < full)
			lwX = (width - full + X);
		int lx = 0;
		int tLwX = lwX;
		while (tLwX > 0)
		{
			GroupX[lx] = X - tLwX;
			tLwX--;
			lx++;
		}
		int maxLeft = lx;

		int upx = 0;
		while (lx < width)
		{
			GroupX[lx] = X + upx;
			lx++;
			upx++;
		}

		int[] GroupY = new int[width];

		int lwY = haf;
		if (Y >= 0 && Y < haf)
			lwY = Y;
		else if (Y >= half && Y < full)
			lwY = (width - full + Y);

		lx = 0;
		int tLwY = lwY;
		while (tLwY > 0)
		{
			GroupY[lx] = Y - tLwY;
			tLwY--;
			lx++;
		}
		int maxDown = lx;

		upx = 0;
		while (lx < width)
		{
			GroupY[lx] = Y + upx;
			lx++;
			upx++;
		}

		int pedX = pagedCarX;
		int pedY = pagedCarY;

		// Centers a narrower window in the ring; with width 3 it starts one slot in from pagedCarX
		// and pagedCarY.
		int tofsX = (5 - width) / 2;

		for (int ix = 0; ix < width; ix++)
		{
			// ix walks slot rows and takes GroupY, while iy walks slot columns and takes GroupX,
			// starting from the current top-left slot.
			pedY = (5 + pagedCarY + ix + tofsX) % 5;
			for (int iy = 0; iy < width; iy++)
			{
				pedX = (5 + pagedCarX + iy + tofsX) % 5;
				TileSurface sf = mPagedSlots[pedY * 5 + pedX];
                sf.tileX = GroupX[iy];
				sf.tileY = GroupY[ix];
				sf.rowSlice = SLICE_MAX;
				SetTileSurface(sf, CheckTileVis(sf, SLICE_MAX));
			}
		}
		// maxLeft and maxDown count the tiles placed before X and Y, so this slot holds tile (X,
		// Y). Its negated local position is the scroll that brings it to the origin.
		pedX = (5 + pagedCarX + maxLeft+tofsX) % 5;
		pedY = (5 + pagedCarY + maxDown+tofsX) % 5;

		TileSurface surfLeft = mPagedSlots[pedY * 5 + pedX];
		Transform t1x = surfLeft.GetComponent<Transform>();
		return Vector3.zero - t1x.localPosition;
	}

	/// <summary>
	/// Assigns tiles X-2 to X+2 and Y-2 to Y+2 across the whole ring without clamping, then shows
	/// only pages inside the grid. It changes neither rowSlice nor positions.
	/// </summary>
	public void RestrictVisLocation(int X, int Y)
	{
        int half = 2;
        int[] GroupX = new int[5];
		int tLwX = half;
		int lx = 0;
		while (tLwX > 0)
		{
			GroupX[lx] = -tLwX;
			tLwX--;
			lx++;
		}
		int maxLeft = lx;
		int upx = 0;
		while (lx < 5)
		{
			GroupX[lx] = (upx);
			lx++;
			upx++;
		}

		int[] GroupY = new int[5];

		int tLwY = half;

		lx = 0;
		while (tLwY > 0)
		{
			GroupY[lx] = -tLwY;
			tLwY--;
			lx++;
		}
		int maxDown = lx;
		upx = 0;
		while (lx < 5)
		{
			GroupY[lx] = (upx);
			lx++;
			upx++;
		}

		int pedX = pagedCarX;
		int pedY = pagedCarY;

		for (int ix = 0; ix < 5; ix++)
		{
			pedY = (5 + pagedCarY + ix) % 5;
			for (int iy = 0; iy < 5; iy++)
			{
				pedX = (5 + pagedCarX + iy) % 5;
				TileSurface sf = mPagedSlots[pedY * 5 + pedX];
                sf.tileX = X+GroupX[iy];
				sf.tileY = Y+GroupY[ix];
				SetTileSurface(sf, CheckTileVis(sf, SLICE_MAX));
			}
		}


	}

    /// <summary>
    /// 5x5格子，共25格
    /// </summary>
    static Vector3[] Slice9 = new Vector3[]{
	   new Vector3(-2,  2,  0),
	   new Vector3(-1,  2,  0),
	   new Vector3( 0,  2,  0),
	   new Vector3( 1,  2,  0),
	   new Vector3( 2,  2,  0),
	   new Vector3(-2,  1,  0),
	   new Vector3(-1,  1,  0),
	   new Vector3( 0,  1,  0),
	   new Vector3( 1,  1,  0),
	   new Vector3( 2,  1,  0),
	   new Vector3(-2,  0,  0),
	   new Vector3(-1,  0,  0),
	   new Vector3( 0,  0,  0),
	   new Vector3( 1,  0,  0),
	   new Vector3( 2,  0,  0),
	   new Vector3(-2, -1,  0),
	   new Vector3(-1, -1,  0),
	   new Vector3( 0, -1,  0),
	   new Vector3( 1, -1,  0),
	   new Vector3( 2, -1,  0),
	   new Vector3(-2, -2,  0),
	   new Vector3(-1, -2,  0),
	   new Vector3( 0, -2,  0),
	   new Vector3( 1, -2,  0),
	   new Vector3( 2, -2,  0),
   };
    /// <summary>
    /// A slot column and row in the 5 by 5 pool.
    /// </summary>
    private class TilePiece
    {
        public int TileX;
        public int TileY;
        public TilePiece(int x1, int y1)
        {
            TileX = x1;
            TileY = y1;
        }
    }
    /// <summary>
    /// Slots ordered from the center outward: the center, its ring of 8, then the outer ring of 16.
    /// The first 1, 9 and 25 entries therefore cover square blocks of side 1, 3 and 5.
    /// </summary>
    static TilePiece[] SLICEx5_Spiral = {
		new TilePiece(2, 2),
		new TilePiece(2, 1),
		new TilePiece(3, 1),
		new TilePiece(3, 2),
		new TilePiece(3, 3),
		new TilePiece(2, 3),
		new TilePiece(1, 3),
		new TilePiece(1, 2),
		new TilePiece(1, 1),

		new TilePiece(1, 0),
		new TilePiece(2, 0),
		new TilePiece(3, 0),
		new TilePiece(4, 0),
		new TilePiece(4, 1),
		new TilePiece(4, 2),
		new TilePiece(4, 3),
		new TilePiece(4, 4),
		new TilePiece(3, 4),
		new TilePiece(2, 4),
		new TilePiece(1, 4),
		new TilePiece(0, 4),
		new TilePiece(0, 3),
		new TilePiece(0, 2),
		new TilePiece(0, 1),
		new TilePiece(0, 0),
	};

}

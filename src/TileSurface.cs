using UnityEngine;

/// <summary>
/// A page of M3TileObjects: the cell (tileX, tileY) of the grid it shows, in a grid of rowSlice
/// cells a row (row 0 at the top).
/// </summary>
public class TileSurface : MonoBehaviour
{
    public int tileX;
    public int tileY;
    public int rowSlice;
}

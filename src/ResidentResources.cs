/*
 * Static hooks: LoadToGame always returns true; Unload does nothing.
 */
using DG.Tweening;
using UnityEngine;

public class ResidentResources : MonoBehaviour
{
    public static bool LoadToGame()
    {
        return true;
    }

    public static void Unload()
    {
    }

}

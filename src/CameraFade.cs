using DG.Tweening;
using UnityEngine;

/// <summary>
/// The full-screen overlay that fades the view: its alpha goes from 0 (the scene shows) to 1
/// (the scene is covered). Nothing is drawn here; the overlay keeps its alpha.
/// </summary>
public class CameraFade : MonoBehaviour
{
    static CameraFade mInstance;

    public float alpha;
    Tween mTween;

    // Fades the overlay from the alpha fadeInOut to alpha in seconds, then calls onComplete.
    public static void StartAlphaFade(float fadeInOut, float alpha, float seconds, TweenCallback onComplete)
    {
        if (!mInstance)
        {
            var go = new GameObject("CameraFade");
            DontDestroyOnLoad(go);
            mInstance = go.AddComponent<CameraFade>();
        }
        CameraFade fade = mInstance;
        if (fade.mTween != null)
        {
            fade.mTween.Kill();
        }
        fade.alpha = fadeInOut;
        fade.mTween = DOTween.To(() => fade.alpha, a => fade.alpha = a, alpha, seconds).OnComplete(onComplete);
    }
}

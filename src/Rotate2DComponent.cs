using UnityEngine;

/// <summary>
/// Turns its object around its local z axis at YO_angleSpeed degrees a second while playing;
/// Wait pauses it for a while, Stop ends it.
/// </summary>
public class Rotate2DComponent : MonoBehaviour
{
    public float YO_angleSpeed { get; set; }

    bool mPlaying;
    float mWaitUntil;

    public static Rotate2DComponent CheckArg(GameObject go)
    {
        var comp = GCOptimize.X_GetComponent<Rotate2DComponent>(go);
        if (comp == null)
        {
            comp = go.AddComponent<Rotate2DComponent>();
        }
        return comp;
    }

    public static void Play(Rotate2DComponent comp)
    {
        comp.mPlaying = true;
        comp.mWaitUntil = 0;
    }

    public void Wait(float seconds)
    {
        mWaitUntil = Time.time + seconds;
    }

    public void Stop()
    {
        mPlaying = false;
    }

    void Update()
    {
        if (!mPlaying || Time.time < mWaitUntil)
        {
            return;
        }
        transform.localRotation = transform.localRotation * Quaternion.Euler(0, 0, YO_angleSpeed * Time.deltaTime);
    }
}

/*
 * X_StartBoostCoroutine wraps a routine in SafeCoroutine and starts it on the given host, so Unity
 * drives the wrapper, which advances the inner routine one MoveNext at a time and passes each
 * yielded value on.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Cached yield instructions, and a wrapper that keeps an exception in a coroutine from
/// escaping: it is logged with the coroutine's name and the coroutine ends.
/// </summary>
public static class CoroutineTool
{
    public static readonly WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
    public static readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    public static readonly WaitForSeconds waitForSeconds_0_05 = new WaitForSeconds(0.05f);
    public static readonly WaitForSeconds waitForSeconds_0_2 = new WaitForSeconds(0.2f);
    public static readonly WaitForSeconds waitForSeconds_0_5 = new WaitForSeconds(0.5f);

    public static IEnumerator SafeCoroutine(string name, IEnumerator routine)
    {
        while (true)
        {
            // C# does not allow yield return inside a try that has a catch, so the value is
            // captured inside the try and yielded after it.
            object current;
            try
            {
                if (!routine.MoveNext())
                {
                    yield break;
                }
                current = routine.Current;
            }
            catch (Exception e)
            {
                FWDebugUtil.LogError("coroutine {0} failed", name);
                FWDebugUtil.Exception(e);
                yield break;
            }
            // Handing back the inner value keeps its waits working: yielding waitForSeconds_0_5
            // still pauses the wrapper for half a second.
            yield return current;
        }
    }
}

public static class CoroutineToolX
{
    public static Coroutine X_StartBoostCoroutine(MonoBehaviour host, string name, IEnumerator routine)
    {
        return host.StartCoroutine(CoroutineTool.SafeCoroutine(name, routine));
    }
}

using System.Collections.Generic;
using UnityEngine;

public class M3ScrollPosition {
    List<Transform> mUpTrans = new List<Transform>();
    List<Vector3> fromUp = new List<Vector3>();
    List<Transform> mDownTrans = new List<Transform>();
    List<Vector3> fromDown = new List<Vector3>();
    Vector3 mUpValue = Vector3.zero;
    Vector3 mDownValue = Vector3.zero;

    List<EventDelegate> onFinished = new List<EventDelegate>();

    public Vector3 ToUp { get { return mUpValue; } set {
            mUpValue = value;
            int len = mUpTrans.Count;
            for (int i = 0; i < len; i++)
            {
                Vector3 p = fromUp[i] + value;
                mUpTrans[i].localPosition = p;
            }
        }
    }
    public Vector3 ToDown { get { return mDownValue; } set
        {
            mDownValue = value;
            int len = mDownTrans.Count;
            for (int i = 0; i < len; i++)
            {
                Vector3 p = fromDown[i] + value;
                mDownTrans[i].localPosition = p;
            }
        }
    }

    /// <summary>
    /// Empties only the groups; the last offsets and the finished callbacks stay.
    /// </summary>
    public void Clear()
    {
        mUpTrans.Clear();
        fromUp.Clear();
        mDownTrans.Clear();
        fromDown.Clear();
    }

    public void AddTransToUp(Transform t)
    {
        mUpTrans.Add(t);
        fromUp.Add(t.localPosition);
    }

    public void AddTransToDown(Transform t)
    {
        mDownTrans.Add(t);
        fromDown.Add(t.localPosition);
    }

    public void AddOnFinished(EventDelegate.Callback del, bool oneShot)
    {
        EventDelegate.Add(onFinished, del, oneShot);
    }




}

/*
 * Turns a two-finger pinch into stepwise orthographic zoom of a camera, then refreshes the drag
 * bounds in Gestures and clamps the dragged target into them. The baseline finger positions are
 * kept between frames and compared with the current ones whenever a finger moves.
 */
using UnityEngine;


//触控版本
public class FGTouchInputProvider : MonoBehaviour {

    public Transform ScaleRef;
    public Camera mycamera;

    Vector3 PrePosition;
    private float now_camerasize = 1f;
    private float max_camerasize = 1.15f;
    private float min_camerasize = 0.55f;

    void Update()
    {
        if(Input.touchCount > 1)
        {
            // The baseline is taken while neither finger moves, so the first move is measured from
            // where the pinch started.
            if(Input.GetTouch(0).phase != TouchPhase.Moved
            && Input.GetTouch(1).phase != TouchPhase.Moved)
            {
                oldPosition1 = Input.GetTouch(0).position;
                oldPosition2 = Input.GetTouch(1).position;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved
             || Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                Vector2 nowPosition1 = Input.GetTouch(0).position;
                Vector2 nowPosition2 = Input.GetTouch(1).position;

                int distance = GetDistanceChange(oldPosition1, oldPosition2, nowPosition1, nowPosition2);
                // Changes of 100 pixels or more are ignored and leave the baseline unchanged;
                // below that, 8 pixels is the dead zone. Example: a spread from 200 to 215 gives
                // 15, so ZoomIn lowers the size by 0.15.
                if(Mathf.Abs(distance) < 100)
                {
                    int dis = 8;
                    if(distance > dis)
                        ZoomIn();
                    else if(distance < -1*dis)
                        ZoomOut();
                    CorrectPosition();
                    oldPosition1 = nowPosition1;
                    oldPosition2 = nowPosition2;
                }
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Ended
            || Input.GetTouch(1).phase == TouchPhase.Ended)
            {
                oldPosition1 = Input.GetTouch(0).position;
                oldPosition2 = Input.GetTouch(1).position;
            }
        }
        else if(Input.touchCount == 1)
        {
        }
    }

    private Vector3 oldPosition1;
    private Vector3 oldPosition2;
    private int GetDistanceChange(Vector2 oP1, Vector2 oP2, Vector2 nP1, Vector2 nP2)  
    {
        float leng1 = Mathf.Sqrt((oP1.x-oP2.x)*(oP1.x-oP2.x)+(oP1.y-oP2.y)*(oP1.y-oP2.y));
        float leng2 = Mathf.Sqrt((nP1.x-nP2.x)*(nP1.x-nP2.x)+(nP1.y-nP2.y)*(nP1.y-nP2.y));
        // Positive when the fingers spread apart; the difference of the two spans is truncated
        // toward zero.
        return (int)(leng2-leng1);
    }

    void ZoomIn()
    {
        // A smaller orthographic size shows less, so this zooms in; from 0.6, 0.45 is not above
        // 0.55, so the size stops at 0.55.
        if (now_camerasize - 0.15f > min_camerasize)
            now_camerasize = now_camerasize - 0.15f;
        else
            now_camerasize = min_camerasize;
        mycamera.orthographicSize = now_camerasize;
        Vector3 rootvector = ScaleRef.localScale;
        Gestures.CorrectBounds(mycamera, rootvector);
    }

    void ZoomOut()
    {
        if (now_camerasize + 0.15f < max_camerasize)
            now_camerasize = now_camerasize + 0.15f;
        else
            now_camerasize = max_camerasize;
        mycamera.orthographicSize = now_camerasize;
        Vector3 rootvector = ScaleRef.localScale;
        Gestures.CorrectBounds(mycamera, rootvector);
    }

    /// <summary>
    /// Restores size 1 and recomputes the bounds for it.
    /// </summary>
    public void ResetZoom()
    {
        now_camerasize = 1f;
        mycamera.orthographicSize = now_camerasize;
        Vector3 rootvector = ScaleRef.localScale;
        Gestures.CorrectBounds(mycamera, rootvector);
    }

    void CorrectPosition()
    {
        // A zero offset only clamps the target to the bounds just recomputed.
        Gestures.MoveAndKeepWithinBounds(Vector3.zero);
    }
}

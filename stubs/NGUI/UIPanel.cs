// Stand-in for NGUI: UIPanel; its depth orders the panel among the others (nothing is drawn).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField] int mDepth;

    public int depth { get { return mDepth; } set { mDepth = value; } }
}

// Stand-in for NGUI's UIInput with the project's `interactable` switch: the text value, shown by its label, to which
// the frame's typed text is appended while the input is selected; a non-interactable input's collider is off, so it
// gets no events.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public UILabel label;
    [SerializeField] string mValue = "";
    bool mSelected;

    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value ?? "";
            if (label != null) label.text = mValue;
        }
    }

    public bool interactable
    {
        get
        {
            Collider c = GetComponent<Collider>();
            return c != null && c.enabled;
        }
        set
        {
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
        }
    }

    void OnSelect(bool isSelected) { mSelected = isSelected; }

    void Update()
    {
        if (mSelected && Input.inputString.Length > 0) value += Input.inputString;
    }
}

/*
 * Byte-backed enums name UI script object kinds and input event handlers, and an internal enum
 * ranks frame strata from background to fullscreen.
 */
using UnityEngine;

public enum NGUIScriptObject : byte
{
    None = 0,
    Button = 1,
    InputField = 2,
    Slider = 3,
    FontString = 4,
    CheckButton = 6,
    NGUITexture = 9,
    GameObject = 10,
}
    
    

public enum NGUIScriptHandler : byte
{
    OnClick = 0,
    OnPointerDown = 1,
    OnPointerUp = 2,
    OnSelect = 3,
    OnUpdateSelect = 4,
    OnPointerEnter = 5,
    OnPointerExit = 6,
    OnDragStart = 7,
    OnDrag = 8,
    OnDragStop = 9,
    OnDragDropStart = 10,
    OnDragDropRelease = 11,
    OnPaintingPress = 12,
    OnTooltip = 13,
}

internal enum NGUIFrameStrata
{
    /// <summary>
    /// Strata values rise through the list, so comparing values orders BACKGROUND below FULLSCREEN.
    /// </summary>
    BACKGROUND = 1,
    LOW = 200,
    MEDIUM = 300,
    HIGH = 400,
    DIALOG = 500,
    FULLSCREEN = 600,
}

/// <summary>
/// The frame strata (LuaCSFrame.SetFrameStrata) by name: the values of NGUIFrameStrata.
/// </summary>
public static class UI_FRAME_STRATA
{
    public const int DIALOG = (int)NGUIFrameStrata.DIALOG;
}

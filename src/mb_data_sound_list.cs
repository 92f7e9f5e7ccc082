//第三阶段, 使用MBDEfine

//ATTR 
public class mb_data_sound_list : Waste.MBDefineInt<mb_data_sound_list>
{
    /// <summary>
    /// Only field this type adds to MBDefineInt; null until assigned.
    /// </summary>
    public string path;
    public mb_data_sound_list() { }
}

//ATTR 
public class mb_data_sound_random : Waste.MBDefineInt<mb_data_sound_random>
{
	/// <summary>
	/// Null until assigned; the constructor sets nothing.
	/// </summary>
	public int[] sounds;
	public mb_data_sound_random() { }
}

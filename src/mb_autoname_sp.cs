/*
 * Loads the player_name table from a locale folder, trying the asset bundle raw-bytes loader first
 * and falling back to a plain text load under mb/. init stores the result in the public m_na,
 * which stays null if both loads fail.
 */
using Waste.Excel;

using Waste;
using Waste.VFS;

public static class mb_autoname_sp
{
        
    /// <summary>
    /// Sets the locale to en when it is empty, so getpath("player_name") gives "en/player_name".
    /// </summary>
    static string getpath(string s)
    {
        if (string.IsNullOrEmpty(k_autoname_local))
        {
            k_autoname_local = "en";
        }
        if (string.IsNullOrEmpty(k_autoname_local))
        {
            return s;
        }
        return k_autoname_local + "/" + s;
    }
    static string k_autoname_local = string.Empty;
    public static Waste.Excel.Table m_na = null;
  
    /// <summary>
    /// Prefixes mb/, for example mb/en/player_name, and returns null when LoadText fails.
    /// </summary>
    static public Waste.Excel.Table getstr_noencrypt(string mb_name)
    {
        string strMbName = "mb/" + mb_name;
        Waste.Excel.Table na = new Waste.Excel.Table();
        if (!na.LoadText(strMbName))
        {
            return null;
        }
        return na;
    }
    /// <summary>
    /// Pins the byte array so LoadBytes gets a raw pointer and passes only the first byteCount
    /// bytes. The data is disposed whether or not a table was built, and the method returns null
    /// when nothing was loaded.
    /// </summary>
    static unsafe public Waste.Excel.Table  getstr_encrypt(string uri)
    {
        Waste.Excel.Table na = null ;
        RawData data = AssetBundleManager.ABLoadRaw(uri,".txt");
        int cnt = data.byteCount;
        if (cnt > 0 && data.bytes != null)
        {
            fixed (byte* rp = data.bytes)
            {
                na = new Waste.Excel.Table();
                na.LoadBytes(rp, cnt);
            }   
        }
        data.Dispose();
        return na;
    }   
    /// <summary>
    /// The plain text load runs only when the bundle load returned null.
    /// </summary>
    static public void init()
    {
        string filelname = getpath("player_name");
        Waste.Excel.Table na = getstr_encrypt(filelname);
        if (null == na)
        {
            na = getstr_noencrypt(filelname);
        }
        m_na = na;
    }
    
}

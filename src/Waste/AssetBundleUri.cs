using UnityEngine;

namespace Waste
{
    /// <summary>
    /// The build's identity and the folders the app reads and writes.
    /// </summary>
    public static class AssetBundleUri
    {
        // The build sign selects the route section of the update config; "Noname" is the dev build.
        public static string m_app_sign = "Noname";

        // Logs slow prefab instantiations.
        public static bool m_abnote_enable = false;

        public static string appVersion
        {
            get { return Application.version; }
        }

        // The resource version the updater last stored with m6aux.SetVersion.
        public static string currentVersion
        {
            get { return PlayerPrefs.GetString(GameAppVers.mPrefsClientVer, appVersion); }
        }

        public static string m_app_platform
        {
            get { return Application.platform.ToString().ToLower(); }
        }

        public static string persistentDataPath
        {
            get { return Application.persistentDataPath; }
        }

        // Downloaded update files.
        public static string m_dir_update
        {
            get { return persistentDataPath + "/update/"; }
        }

        // Downloaded resources (addon scripts as <file>.bytes).
        public static string m_dir_res
        {
            get { return persistentDataPath + "/res/"; }
        }

        public static bool m_exists_res
        {
            get { return System.IO.Directory.Exists(m_dir_res); }
        }

        // Version files.
        public static string m_dir_vers
        {
            get { return persistentDataPath + "/vers/"; }
        }

        // Makes sure the folder of the file exists; false when it cannot be made.
        public static bool VerifyFileDir(string filePath)
        {
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}

// Stand-in for the Unity engine's Android bridge. There is no Android here: the one Java object is the
// player activity of a device without a store. It takes the plugin's callback (init_google) and answers
// every purchase (cmd_google "buy") with "buy_err" through UnitySendMessage, so nothing is ever paid;
// its other commands have nothing to do. Any other class, field or method fails as it does off-device.
using System;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject
    {
        protected readonly string m_Class;
        string m_CallbackObject, m_CallbackMethod;

        internal AndroidJavaObject(string className) { m_Class = className; }

        bool IsActivity { get { return m_Class == "android.app.Activity"; } }

        public void Call(string methodName, params object[] args)
        {
            if (!IsActivity || methodName != "init_google") throw NoMethod(methodName);
            m_CallbackObject = (string)args[0];
            m_CallbackMethod = (string)args[1];
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (!IsActivity || methodName != "cmd_google") throw NoMethod(methodName);
            if ((string)args[0] == "buy")
            {
                string item = ((string)args[1]).Split(' ')[0];
                GameObject.Find(m_CallbackObject)?.SendMessage(m_CallbackMethod, "buy_err " + item, SendMessageOptions.DontRequireReceiver);
            }
            return (T)Convert.ChangeType(0, typeof(T));
        }

        public T GetStatic<T>(string fieldName)
        {
            if (m_Class != "com.unity3d.player.UnityPlayer" || fieldName != "currentActivity" || typeof(T) != typeof(AndroidJavaObject))
                throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
            return (T)(object)new AndroidJavaObject("android.app.Activity");
        }

        AndroidJavaException NoMethod(string name)
        {
            return new AndroidJavaException("java.lang.NoSuchMethodError: " + m_Class + "." + name);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
            if (className != "com.unity3d.player.UnityPlayer") throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }
    }
}

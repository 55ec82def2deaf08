// Stand-ins for the Android classes that the test scenes reach through AndroidJavaObject.
using UnityEngine;

namespace Android
{
    /// <summary>com.pelvevel.xiaoxiaole.Unity2Android: shows a toast and answers the scene's
    /// "test" object through UnitySendMessage.</summary>
    public class Unity2Android
    {
        public bool showToast(string content)
        {
            Debug.Log("[toast] " + content);
            Engine.After(0, () => GameObject.Find("test")?.SendMessage("FromAndroid", "Android got: " + content));
            return true;
        }
    }

    /// <summary>com.pelvevel.eliminate.MainActivity.</summary>
    public class MainActivity
    {
        public string showToast() => "MainActivity.showToast on " + System.Environment.OSVersion.Platform;
    }
}

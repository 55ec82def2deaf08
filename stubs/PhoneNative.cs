// Stand-in for the phone's native side behind NativeHelper: plays a video and answers its close,
// and signs in with WeChat, each a moment of game time later, on the frame loop.
using System;
using UnityEngine;

namespace Phone
{
    public static class PhoneNative
    {
        public const float VideoSeconds = 1;
        static int codes;

        /// <summary>Plays video type for scene id, then answers "id,1" (watched to the end).</summary>
        public static void ShowVideo(string id, string type, Action<string> onVideoClose)
        {
            Debug.Log("[phone] video " + type + " playing for " + id);
            Engine.After(VideoSeconds, () => onVideoClose(id + ",1"));
        }

        /// <summary>Asks WeChat to sign in; answers a new one-time code.</summary>
        public static void OpenWeiXinLogin(Action<string> onCode)
        {
            Debug.Log("[phone] WeChat sign-in");
            var code = "wx" + ++codes;
            Engine.After(0.5f, () => onCode(code));
        }
    }
}

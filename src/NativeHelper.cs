using Phone;

/// <summary>
/// Hands calls over to the phone's native side, which answers through IosCallBack.
/// </summary>
public class NativeHelper
{
    public static void showVideo(string id, string type)
    {
        IosCallBack callBack = Singleton<NativeHelperCallBack>.Instance;
        PhoneNative.ShowVideo(id, type, callBack.onVideoCloseCallBack);
    }

    public static void openWeiXinLogin()
    {
        IosCallBack callBack = Singleton<NativeHelperCallBack>.Instance;
        PhoneNative.OpenWeiXinLogin(callBack.onWxCode);
    }
}

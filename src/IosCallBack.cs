/// <summary>
/// What the phone's native side calls back: a video's close and WeChat sign-in's code.
/// </summary>
public interface IosCallBack
{
    void onVideoCloseCallBack(string data);
    void onWxCode(string code);
}

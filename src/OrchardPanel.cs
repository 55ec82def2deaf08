/*
 * Drives an orchard panel where the player waters, waits out a server-given countdown and claims
 * fruit, with each action gated behind an ad. On enable it fetches guoyuan/info to pick the
 * first-claim or watering view and to seed remainTime. Update then ticks remainTime and a short
 * waitTime cooldown to switch between the watering, waiting and claim buttons. Watering, claiming
 * and converting each ask adve/get_state for an ad type, store it in the shared type field and
 * register a close action. Only when the ad closes do they report it and call their guoyuan
 * endpoint.
 */
using BestHTTP;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OrchardPanel : MonoSingleton<OrchardPanel>
{
    public Text countText;
    public Button convertBtn;
    public Button closeBtn;
    public Button ruleBtn;

    /// <summary>
    /// Alternative views: firstObj while is_draw is 1, nofirstObj otherwise and as soon as a claim
    /// ad closes.
    /// </summary>
    public GameObject firstObj;
    public GameObject nofirstObj;
    public Button getRewardBtn;

    public Button wateringBtn;
    public Button waitBtn;
    public Text remainTimeText;
    public Text firstGaintext;
    public Text nofirstGaintext;
    public GameObject showRewardObj;
    public Text rewardCountText;
    public Button ruleCloseBtn;
    public GameObject convertObj;
    public Button rewardBackBtn;
    public GameObject ruleObj;
    public Text waitTimeText;

    public Button convertCloseBtn;

    public Button convBtn;

    private int reducetime;
    private int rewardCount;
    /// <summary>
    /// Seconds until the fruit can be claimed, kept as float so Update can subtract frame time;
    /// zero or below means claimable.
    /// </summary>
    private float remainTime;
    /// <summary>
    /// Cooldown shown on waitBtn instead of wateringBtn; it starts at 5 and is reset to 5 after
    /// each watering that leaves time remaining.
    /// </summary>
    private float waitTime = 5.0f;

    /// <summary>
    /// Ad type from the latest adve/get_state reply, shared by all three ad flows and echoed to
    /// adve/reported; starting a second flow before the first ad closes overwrites it.
    /// </summary>
    private int type;

    /// <summary>
    /// Filled by OnClickConvert's reply; 0, including before any reply arrives, makes OnClickConv
    /// refuse.
    /// </summary>
    private int card;
    // Use this for initialization
    void Start()
    {
        convertBtn.onClick.AddListener(OnClickConvert);
        closeBtn.onClick.AddListener(OnClickClose);
        ruleBtn.onClick.AddListener(OnClickRule);

        getRewardBtn.onClick.AddListener(OnClickGetReward);
        wateringBtn.onClick.AddListener(OnClickWatering);
        ruleCloseBtn.onClick.AddListener(OnClickCloseRule);
        rewardBackBtn.onClick.AddListener(OnClickRewardBack);

        convertCloseBtn.onClick.AddListener(OnClickCloseCon);
        convBtn.onClick.AddListener(OnClickConv);
    }

    // Update is called once per frame
    void Update()
    {
        // When the countdown is over only the claim button shows, and the early return also
        // freezes waitTime until remainTime becomes positive again. remainTime starts at 0, so
        // this branch is what shows the claim button in the first-claim view.
        if (remainTime <= 0)
        {
            wateringBtn.gameObject.SetActive(false);
            getRewardBtn.gameObject.SetActive(true);
            waitBtn.gameObject.SetActive(false);
            return;
        }
        remainTime -= Time.deltaTime;
        // The cast truncates, so 59.9 seconds displays as 00:00:59.
        remainTimeText.text = FormatTime((int)remainTime);
        // Right after watering, waitTime is 5.0, so the text reads 00:04 after the first frame;
        // the watering button returns once waitTime drops to 0 or below.
        if (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            waitBtn.gameObject.SetActive(true);
            wateringBtn.gameObject.SetActive(false);
            getRewardBtn.gameObject.SetActive(false);
            waitTimeText.text = FormatTwoTime((int)waitTime);
        }
        else
        {
            wateringBtn.gameObject.SetActive(true);
            waitBtn.gameObject.SetActive(false);
            getRewardBtn.gameObject.SetActive(false);
        }

    }

    void OnEnable()
    {
        // adjustor is 0 while this panel is open; OnClickClose sets it back to 1 and re-runs
        // Adaptive.
        transform.root.GetComponent<UIAdaptive>().adjustor = 0;
        transform.root.GetComponent<UIAdaptive>().Adaptive();
        // Init runs on every enable, so reopening the panel refetches state from the server.
        Init();
    }

    void Init()
    {
        var dict = new Dictionary<string, string>();
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get, "guoyuan/info", dict, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var n = JSON.Parse(responseText)["data"];
                reducetime = n["water"];
                rewardCount = n["max"];
                // An is_draw of 1 shows the first-claim view with only the claim button; any other
                // value shows the watering view with the fruit count and countdown.
                if (n["is_draw"].AsInt == 1)
                {
                    //show
                    firstObj.SetActive(true);
                    nofirstObj.SetActive(false);
                    waitBtn.gameObject.SetActive(false);
                    wateringBtn.gameObject.SetActive(false);
                    getRewardBtn.gameObject.SetActive(true);
                    firstGaintext.text = n["max"];
                }
                else
                {
                    firstObj.SetActive(false);
                    nofirstObj.SetActive(true);
                    waitBtn.gameObject.SetActive(false);
                    wateringBtn.gameObject.SetActive(true);
                    getRewardBtn.gameObject.SetActive(false);
                    nofirstGaintext.text = n["max"];
                    Singleton<ApplicationData>.Instance.FRUITCOUNT = n["my_award"];
                    countText.text = n["my_award"];
                    // Update counts down from this value on following frames.
                    remainTime = n["out_time"];
                    remainTimeText.text = FormatTime((int)remainTime);
                    // Sets the buttons at once, but Update overrides them on the next frame.
                    // Because waitTime starts at 5, a positive out_time shows the wait button
                    // until that initial cooldown runs out.
                    if ((int)n["out_time"] <= 0)
                    {
                        //可以领取
                        wateringBtn.gameObject.SetActive(false);
                        getRewardBtn.gameObject.SetActive(true);
                        waitBtn.gameObject.SetActive(false);
                    }
                    else
                    {
                        wateringBtn.gameObject.SetActive(true);
                        getRewardBtn.gameObject.SetActive(false);
                        waitBtn.gameObject.SetActive(false);
                    }
                }


            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);
    }

    void OnClickCloseCon()
    {
        convertObj.SetActive(false);
    }

    void OnClickConv()
    {
        // Checked before any ad is shown, so no ad plays when there are no cards to convert.
        if (card == 0)
        {
            convertObj.SetActive(false);
            MonoSingleton<DialogPanel>.Instance.showDialog("果实数量不够！");
            return;
        }
        var dict = new Dictionary<string, string>();
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);

        APIRequest.Create("").Send(HTTPMethods.Get, "adve/get_state", dict, (apiRequest2, isSuccess2, responseText2) =>
        {
            if (isSuccess2)
            {
                var n2 = JSON.Parse(responseText2)["data"];
                type = n2["type"];
                // Types 1, 2 and 3 pick the ad source; any other type sets no close action, so the
                // conversion never proceeds.
                if (type == 1)
                {
                    MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                    MonoSingleton<ADSDKManager>.Instance.OnCloseAction = () =>
                    {
                        OnCloseCall2();
                    };
                }
                else if (type == 2)
                {
                    // The second argument repeats the ad type as a string.
                    NativeHelper.showVideo("5", "2");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                    {
                        OnCloseCall2();
                    };
                }
                else if (type == 3)
                {
                    NativeHelper.showVideo("5", "3");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                    {
                        OnCloseCall2();
                    };
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");

            }
        }, null);

    }

    /// <summary>
    /// Runs after the conversion ad closes. It sends three independent requests whose replies can
    /// arrive in any order; only guoyuan/turn changes the UI, by hiding the convert dialog and
    /// showing its card field as the dialog text.
    /// </summary>
    private void OnCloseCall2()
    {
        // DisposeAds runs for every ad type, including the native video ones.
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        var dict = new Dictionary<string, string>();
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dict.Add("type", "5");
        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dict, (apiRequest, isSuccess, responseText) =>
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        var dict3 = new Dictionary<string, string>();
        dict3.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // type still holds the value from the adve/get_state reply that started this flow, unless
        // another flow has run since.
        dict3.Add("type", type.ToString());
        APIRequest.Create("").Send(HTTPMethods.Get, "adve/reported", dict3, (apiRequest3, isSuccess3, responseText3) =>
        {
            if (!isSuccess3)
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        var dict2 = new Dictionary<string, string>();
        dict2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get, "guoyuan/turn", dict2, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var n = JSON.Parse(responseText)["data"];
                // Assigns rather than adds: the returned award becomes the new fruit total.
                Singleton<ApplicationData>.Instance.FRUITCOUNT = n["award"];
                countText.text = Singleton<ApplicationData>.Instance.FRUITCOUNT.ToString();
                convertObj.SetActive(false);
                MonoSingleton<DialogPanel>.Instance.showDialog(n["card"]);
            }
        }, null);

    }

    /// <summary>
    /// Opens the convert dialog only after the server returns the card count that OnClickConv
    /// checks.
    /// </summary>
    private void OnClickConvert()
    {
        var dict = new Dictionary<string, string>();
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get, "guoyuan/turn_card", dict, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var n = JSON.Parse(responseText)["data"];
                card = n["card"];
                convertObj.SetActive(true);
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);
    }

    private void OnClickClose()
    {
        // Undoes OnEnable's adjustor change before the panel hides.
        transform.root.GetComponent<UIAdaptive>().adjustor = 1;
        transform.root.GetComponent<UIAdaptive>().Adaptive();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Same ad selection as OnClickConv, but the close action continues with OnCloseCall.
    /// </summary>
    private void OnClickWatering()
    {
        //条看广告
        var dict = new Dictionary<string, string>();
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get, "adve/get_state", dict, (apiRequest2, isSuccess2, responseText2) =>
        {
            if (isSuccess2)
            {
                var n2 = JSON.Parse(responseText2)["data"];
                type = n2["type"];
                if (type == 1)
                {
                    MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                    MonoSingleton<ADSDKManager>.Instance.OnCloseAction = () =>
                    {
                        OnCloseCall();
                    };
                }
                else if (type == 2)
                {
                    NativeHelper.showVideo("5", "2");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                    {
                        OnCloseCall();
                    };
                }
                else if (type == 3)
                {
                    NativeHelper.showVideo("5", "3");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                    {
                        OnCloseCall();
                    };
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");

            }
        }, null);
    }
    /// <summary>
    /// Runs after the watering ad closes; guoyuan/put_water replies with the new out_time that
    /// restarts the countdown.
    /// </summary>
    private void OnCloseCall()
    {
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        var dict = new Dictionary<string, string>();
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dict.Add("type", "5");
        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dict, (apiRequest, isSuccess, responseText) =>
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        var dict3 = new Dictionary<string, string>();
        dict3.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dict3.Add("type", type.ToString());
        APIRequest.Create("").Send(HTTPMethods.Get, "adve/reported", dict3, (apiRequest3, isSuccess3, responseText3) =>
        {
            if (!isSuccess3)
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);
        var dict2 = new Dictionary<string, string>();
        dict2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get, "guoyuan/put_water", dict2, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var n = JSON.Parse(responseText)["data"];
                remainTime = n["out_time"];
                remainTimeText.text = FormatTime(n["out_time"]);
                // Zero or less means watering finished the wait, so the claim button shows at
                // once.
                if ((int)n["out_time"] <= 0)
                {
                    //可以领取
                    getRewardBtn.gameObject.SetActive(true);
                    wateringBtn.gameObject.SetActive(false);
                    waitBtn.gameObject.SetActive(false);
                }
                else
                {
                    wateringBtn.gameObject.SetActive(false);
                    getRewardBtn.gameObject.SetActive(false);
                    // Resetting waitTime makes Update show the wait button for about five seconds
                    // before watering is offered again.
                    waitTime = 5.0f;
                    waitBtn.gameObject.SetActive(true);
                }
            }
        }, null);

    }

    private void OnClickRule()
    {
        ruleObj.SetActive(true);
    }

    /// <summary>
    /// Same ad selection as OnClickWatering, but the close action continues with OnCloseCall1.
    /// </summary>
    private void OnClickGetReward()
    {
        //领取  看广告
        var dict = new Dictionary<string, string>();
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get, "adve/get_state", dict, (apiRequest2, isSuccess2, responseText2) =>
        {
            if (isSuccess2)
            {
                var n2 = JSON.Parse(responseText2)["data"];
                type = n2["type"];
                if (type == 1)
                {
                    MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                    MonoSingleton<ADSDKManager>.Instance.OnCloseAction = () =>
                    {
                        OnCloseCall1();
                    };
                }
                else if (type == 2)
                {
                    NativeHelper.showVideo("5", "2");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                    {
                        OnCloseCall1();
                    };
                }
                else if (type == 3)
                {
                    NativeHelper.showVideo("5", "3");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                    {
                        OnCloseCall1();
                    };
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");

            }
        }, null);
    }
    /// <summary>
    /// Switches to the watering view immediately, before any reply arrives. It then reports the ad
    /// and calls guoyuan/draw, the only request in this panel sent as POST.
    /// </summary>
    private void OnCloseCall1()
    {
        firstObj.SetActive(false);
        nofirstObj.SetActive(true);
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        var dict = new Dictionary<string, string>();
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dict.Add("type", "5");
        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dict, (apiRequest, isSuccess, responseText) =>
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        var dict3 = new Dictionary<string, string>();
        dict3.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dict3.Add("type", type.ToString());
        APIRequest.Create("").Send(HTTPMethods.Get, "adve/reported", dict3, (apiRequest3, isSuccess3, responseText3) =>
        {
            if (!isSuccess3)
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);
        var dict2 = new Dictionary<string, string>();
        dict2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Post, "guoyuan/draw", dict2, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var n = JSON.Parse(responseText)["data"];
                showRewardObj.SetActive(true);
                // Adds to the local total, e.g. 10 fruit plus an award of 3 gives 13, unlike
                // OnCloseCall2, which replaces the total.
                Singleton<ApplicationData>.Instance.FRUITCOUNT += (int)n["award"];
                countText.text = Singleton<ApplicationData>.Instance.FRUITCOUNT.ToString();
                // The string cast keeps the server text, so an award of 3 shows as +3.
                rewardCountText.text = "+" + (string)n["award"];
                // The countdown restarts from the server's time field, so Update switches back to
                // watering or waiting.
                remainTime = n["time"];
                // new_award replaces the gain label shown in the watering view.
                nofirstGaintext.text = n["new_award"];

            }
        }, null);

    }

    private void OnClickRewardBack()
    {
        showRewardObj.SetActive(false);
    }

    private void OnClickCloseRule()
    {
        ruleObj.SetActive(false);
    }

    /// <summary>
    /// Splits seconds into zero-padded hours, minutes and seconds. For 3725: hours = 1, minutes =
    /// (3725 - 3600) / 60 = 2 and seconds = 3725 - 3600 - 120 = 5, giving 01:02:05. Hours are not
    /// capped, so 360000 seconds gives 100:00:00.
    /// </summary>
    private string FormatTime(int totalSeconds)
    {
        int hours = totalSeconds / 3600;
        string strHours = hours < 10 ? "0" + hours : hours.ToString();
        int totalMinutes = (totalSeconds - hours * 3600) / 60;
        string strMinutes = totalMinutes < 10 ? "0" + totalMinutes : totalMinutes.ToString();
        int seconds = totalSeconds - hours * 3600 - (totalMinutes) * 60;
        string strSeconds = seconds < 10 ? "0" + seconds : seconds.ToString();
        return string.Format("{0}:{1}:{2}", strHours, strMinutes, strSeconds);
    }
    /// <summary>
    /// Minutes and seconds only: 4 gives 00:04 and 75 gives 01:15. Minutes are not capped, so 3600
    /// gives 60:00.
    /// </summary>
    public string FormatTwoTime(int totalSeconds)
    {
        int totalMinutes = totalSeconds / 60;
        string strMinutes = totalMinutes < 10 ? "0" + totalMinutes : totalMinutes.ToString();
        int seconds =  totalSeconds - totalMinutes * 60;
        string strSeconds = seconds < 10 ? "0" + seconds : seconds.ToString();
        return string.Format("{0}:{1}", strMinutes, strSeconds);
    }
}

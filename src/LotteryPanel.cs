/*
 * Runs a daily draw screen backed by server endpoints. Each time the panel is enabled, Init clears
 * the prize list, rebuilds it from choujiang/info and stores the remaining draw count. A draw and
 * a reward doubling follow the same chain: ask adve/get_state which ad route to use, show that ad,
 * and in its close callback report the view and then call choujiang/draw or choujiang/double_juzi.
 * The fields type, juzi and count carry state between these asynchronous steps: type from
 * get_state to the report, juzi from the draw to the doubling, and count from the server to the
 * click check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LotteryPanel : MonoSingleton<LotteryPanel>
{
    public Button closeBtbn;
    public Button rewardBtn;
    public Button closeRewardBtn;
    public Button doubleBtn;

    public Image rewardImage;
    public Text rewardText;
    public GameObject rewardObj;
    public GameObject rewardPre;
    public RectTransform contentRect;
    /// <summary>
    /// Ad route from the latest adve/get_state response. OnCloseCall and OnCloseCall1 send it back
    /// to adve/reported, so whatever response arrived last is the one reported.
    /// </summary>
    private int type;
    /// <summary>
    /// Read from choujiang/draw as juzi and sent unchanged as num to choujiang/double_juzi. It
    /// stays 0 until a draw succeeds.
    /// </summary>
    private int juzi;
    /// <summary>
    /// Draws left, as last reported by the server: count from choujiang/info, then num from
    /// choujiang/draw. OnClickReward checks only this local copy, and it is 0 until the first info
    /// response arrives, so an early click is refused.
    /// </summary>
    private int count;
    /// <summary>
    /// Listeners are added once here rather than in OnEnable, so enabling the panel repeatedly does
    /// not stack handlers.
    /// </summary>
    void Start()
    {
        closeBtbn.onClick.AddListener(OnClickClose);
        rewardBtn.onClick.AddListener(OnClickReward);
        closeRewardBtn.onClick.AddListener(OnClickCloseReward);
        doubleBtn.onClick.AddListener(OnClickDouble);
        doubleBtn.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        Init();
    }

    /// <summary>
    /// Rebuilds the prize list from choujiang/info. Rows are created only in the response callback,
    /// so on a failed request the list stays empty and count keeps its previous value.
    /// </summary>
    private void Init()
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink during this
        // loop and indexing by i reaches every old row.
        for (int i = 0; i < contentRect.childCount; i++)
        {
            Destroy(contentRect.GetChild(i).gameObject);
        }
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "choujiang/info", dictionary, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                // Expected shape: data.count plus data.list, where each entry has icon, title and
                // desc.
                var json = SimpleJSON.JSON.Parse(responseText)["data"];
                count = json["count"];
                for (int i = 0; i < json["list"].Count; i++)
                {
                    // The prefab must have an Image at child 0 and two Texts at children 1 and 2,
                    // in that order.
                    GameObject go = Instantiate(rewardPre, contentRect);
                    Image image = go.transform.GetChild(0).GetComponent<Image>();
                    Text titleText = go.transform.GetChild(1).GetComponent<Text>();
                    Text descText = go.transform.GetChild(2).GetComponent<Text>();
                    Singleton<ImageLoader>.Instance.LoadImage(json["list"][i]["icon"], image);
                    image.SetNativeSize();
                    titleText.text = json["list"][i]["title"];
                    descText.text = json["list"][i]["desc"];
                }
            }
        });
    }

    /// <summary>
    /// Deactivating means the next activation runs OnEnable again and reloads the list from the
    /// server.
    /// </summary>
    private void OnClickClose()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Starts a draw. It refuses when count is 0 or less; otherwise it asks adve/get_state for the
    /// ad route and hooks OnCloseCall to that route's close callback. A type other than 1, 2 or 3
    /// shows no ad and sets no callback, so no draw happens.
    /// </summary>
    private void OnClickReward()
    {

        if(count<= 0)
        {
            // The dialog tells the player there are no draws left today.
            MonoSingleton<DialogPanel>.Instance.showDialog("今天没有次数了，请明天再来！");
            return;
        }
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "adve/get_state", dictionary, delegate (APIRequest apiRequest2, bool isSuccess2, string responseText2)
        {
            if (isSuccess2)
            {
                var json = SimpleJSON.JSON.Parse(responseText2)["data"];
                type = json["type"];
                if (type == 1)
                {
                    MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                    // Assigned with = after the ad is requested, so it replaces any handler set
                    // earlier elsewhere. The draw only starts when the ad manager invokes it.
                    MonoSingleton<ADSDKManager>.Instance.OnCloseAction = delegate
                    {
                        OnCloseCall();
                    };
                }
                else if (type == 2)
                {
                    // Types 2 and 3 go through NativeHelper instead, with the type as the second
                    // argument, and their close hook lives on NativeHelperCallBack.
                    NativeHelper.showVideo("10", "2");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate
                    {
                        OnCloseCall();
                    };
                }
                else if (type == 3)
                {
                    NativeHelper.showVideo("10", "3");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate
                    {
                        OnCloseCall();
                    };
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }
    /// <summary>
    /// Runs after the ad closes. It fires three independent requests: the video/in view record,
    /// adve/reported with the stored type, and choujiang/draw. None waits for another, so the draw
    /// result may arrive before the reports complete.
    /// </summary>
    void OnCloseCall()
    {
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
        dictionary2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dictionary2.Add("type", "10");
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "video/in", dictionary2, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        });
        Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
        dictionary3.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dictionary3.Add("type", type.ToString());
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "adve/reported", dictionary3, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        });
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "choujiang/draw", dictionary, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                var json = SimpleJSON.JSON.Parse(responseText)["data"];
                // Kept for a later OnClickDouble, which sends this value from the reward popup's
                // double button.
                juzi = json["juzi"];
                rewardObj.SetActive(true);
                Singleton<ImageLoader>.Instance.LoadImage(json["info"]["icon"], rewardImage);
                rewardText.text = json["info"]["title"].ToString() + (string)json["info"]["desc"];
                // The server's num replaces the local count, so the next click check uses the
                // server's figure.
                count = json["num"];
            }
        });
    }
    /// <summary>
    /// Same ad chain as OnClickReward, but with no count check and with OnCloseCall1 as the close
    /// handler, which doubles the last draw instead of drawing again.
    /// </summary>
    void OnClickDouble()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "adve/get_state", dictionary, delegate (APIRequest apiRequest2, bool isSuccess2, string responseText2)
        {
            if (isSuccess2)
            {
                var json = SimpleJSON.JSON.Parse(responseText2)["data"];
                type = json["type"];
                if (type == 1)
                {
                    MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                    MonoSingleton<ADSDKManager>.Instance.OnCloseAction = delegate
                    {
                        OnCloseCall1();
                    };
                }
                else if (type == 2)
                {
                    NativeHelper.showVideo("10", "2");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate
                    {
                        OnCloseCall1();
                    };
                }
                else if (type == 3)
                {
                    NativeHelper.showVideo("10", "3");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate
                    {
                        OnCloseCall1();
                    };
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }
    /// <summary>
    /// Sends the same two ad reports as OnCloseCall, then calls choujiang/double_juzi with the
    /// stored juzi. On success it hides the reward popup and shows the server's message. On failure
    /// nothing is shown and the popup stays open.
    /// </summary>
    void OnCloseCall1()
    {
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
        dictionary2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dictionary2.Add("type", "10");
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "video/in", dictionary2, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        });
        Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
        dictionary3.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dictionary3.Add("type", type.ToString());
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "adve/reported", dictionary3, delegate (APIRequest apiRequest3, bool isSuccess3, string responseText3)
        {
            if (!isSuccess3)
            {
                Debug.LogError("APIRquest Error");
            }
        });
        Dictionary<string, string> dictionary4 = new Dictionary<string, string>();
        dictionary4.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // Example: a draw that returned juzi 50 sends num=50 here. Without a prior successful
        // draw, it sends 0.
        dictionary4.Add("num", juzi.ToString());
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "choujiang/double_juzi", dictionary4, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                var result = SimpleJSON.JSON.Parse(responseText);
                rewardObj.SetActive(false);
                MonoSingleton<DialogPanel>.Instance.showDialog(result["message"]);
            }
        });
       
    }
    /// <summary>
    /// Only hides the reward popup; the panel stays open for another draw.
    /// </summary>
    void OnClickCloseReward()
    {
        rewardObj.SetActive(false);
    }
}

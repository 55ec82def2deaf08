/*
 * Shows a row of day slots from sign/info and runs sign-in and doubling through rewarded ads. Init
 * paints each slot and renames the slot for today to "today", which the later handlers search for;
 * if today is not signed yet, Init calls sign at once. Both sign and OnClickGetReward ask
 * adve/get_state which ad to play, store the answer in type, and hook a close callback. After
 * reporting the view, OnCloseCall1 posts sign/go and OnCloseCall posts sign/double. In every slot,
 * children 2, 3 and 4 are the award text, the doubling text and a marker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using SimpleJSON;

public class SignPanel : MonoBehaviour
{
    /// <summary>
    /// Day slots indexed in step with the sign/info array. The handlers that run after an ad loop
    /// over indices 0 to 6, so at least seven slots are needed.
    /// </summary>
    public GameObject[] daysObj;
    public Button getRewardBtn;
    public Button closeBtn;
    public Button inviteBtn;
    /// <summary>
    /// Index 0 is the background for other days and index 1 the background for today.
    /// </summary>
    public Sprite[] statusSprite;
    /// <summary>
    /// Text colours: entries 0 and 1 are for other days' award and doubling texts, and entries 2
    /// and 3 for today's.
    /// </summary>
    public Color32[] colorList;
    public GameObject rewardObj;
    public Button rewardCloseBtn;
    public Button doubleBtn;
    /// <summary>
    /// Ad type from the last adve/get_state reply. OnCloseCall1 and OnCloseCall report it again,
    /// and the sign and doubling flows share it.
    /// </summary>
    private int type;

    void Start()
    {
        closeBtn.onClick.AddListener(OnClickClose);
        getRewardBtn.onClick.AddListener(OnClickGetReward);
        // The get-reward and double buttons run the same ad-then-double flow.
        doubleBtn.onClick.AddListener(OnClickGetReward);
        inviteBtn.onClick.AddListener(OnClickInvite);
        rewardCloseBtn.onClick.AddListener(OnCloseReward);
    }

    void OnEnable()
    {
        // Each time the panel is shown, the adjustor is set to 0 and the slots are refreshed;
        // OnClickClose sets it back to 1.
        transform.root.GetComponent<UIAdaptive>().adjustor = 0;
        transform.root.GetComponent<UIAdaptive>().Adaptive();
        Init();
    }


    void Init()
    {
        Dictionary<string, string> dic1 = new Dictionary<string, string>();
        dic1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "sign/info", dic1,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode node = JSON.Parse(responseText)["data"];
                    // node.Count must not exceed daysObj.Length, because each entry writes to
                    // daysObj[i].
                    for (int i = 0; i < node.Count; i++)
                    {
                        if (node[i]["is_today"])
                        {
                            daysObj[i].GetComponent<Image>().sprite = statusSprite[1];
                            daysObj[i].transform.GetChild(2).GetComponent<Text>().color = colorList[2];
                            daysObj[i].transform.GetChild(3).GetComponent<Text>().color = colorList[3];
                            // The handlers that run after an ad find today's slot by this name,
                            // not by index.
                            daysObj[i].name = "today";
                            print(node[i]["sign"]);
                            if (node[i]["sign"].AsInt == 1)
                            {
                                daysObj[i].transform.GetChild(2).GetComponent<Text>().text = (string)node[i]["award"] + "元";
                                // If today is already doubled, the get-reward button is hidden and
                                // invite is shown instead; otherwise the double is offered.
                                if (node[i]["double"].AsInt == 1)
                                {
                                    daysObj[i].transform.GetChild(3).GetComponent<Text>().text = "已翻倍";
                                    getRewardBtn.gameObject.SetActive(false);
                                    inviteBtn.gameObject.SetActive(true);
                                }
                                else
                                {
                                    daysObj[i].transform.GetChild(3).GetComponent<Text>().text = "点击翻倍";
                                    getRewardBtn.gameObject.SetActive(true);
                                    inviteBtn.gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                daysObj[i].transform.GetChild(4).gameObject.SetActive(false);
                                daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "未签到";
                                daysObj[i].transform.GetChild(3).GetComponent<Text>().text = "未翻倍";
                                getRewardBtn.gameObject.SetActive(true);
                                inviteBtn.gameObject.SetActive(false);
                                // An unsigned today starts the sign-in ad at once, so opening the
                                // panel on such a day plays an ad without a click.
                                sign();
                            }
                        }
                        else
                        {
                            daysObj[i].GetComponent<Image>().sprite = statusSprite[0];
                            daysObj[i].transform.GetChild(2).GetComponent<Text>().color = colorList[0];
                            daysObj[i].transform.GetChild(3).GetComponent<Text>().color = colorList[1];
                            // Other slots are renamed to their index, which clears a "today" name
                            // left over from an earlier refresh.
                            daysObj[i].name = i.ToString();
                            if (node[i]["sign"].AsInt == 1)
                            {
                                // Child 4 is shown for signed past days; today's slot shows it
                                // only after doubling.
                                daysObj[i].transform.GetChild(4).gameObject.SetActive(true);
                                daysObj[i].transform.GetChild(2).GetComponent<Text>().text = (string)node[i]["award"] + "元";
                                if (node[i]["double"].AsInt == 1)
                                {
                                    daysObj[i].transform.GetChild(3).GetComponent<Text>().text = "已翻倍";
                                }
                                else
                                {
                                    daysObj[i].transform.GetChild(3).GetComponent<Text>().text = "未翻倍";
                                }
                            }
                            else
                            {
                                daysObj[i].transform.GetChild(4).gameObject.SetActive(false);
                                daysObj[i].transform.GetChild(3).GetComponent<Text>().text = "未翻倍";
                                daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "未签到";

                            }
                        }
                    }
                }
            });
    }

    /// <summary>
    /// Asks adve/get_state which ad to play and stores the answer in type. Type 1 uses the SDK
    /// express reward ad, and types 2 and 3 play a native video with "6" and that type; any other
    /// value plays nothing, so no sign-in follows.
    /// </summary>
    void sign()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "adve/get_state", dic,
            (apiRequest2, isSuccess2, responseText2) =>
            {
                if (isSuccess2)
                {
                    JSONNode node = JSON.Parse(responseText2)["data"];
                    type = node["type"];
                    if (type == 1)
                    {
                        MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                        // The close callback is set after the ad starts, and it is what leads to
                        // the sign/go request.
                        MonoSingleton<ADSDKManager>.Instance.OnCloseAction = delegate ()
                          {
                              OnCloseCall1();

                          };
                    }
                    else if (type == 2)
                    {
                        NativeHelper.showVideo("6", "2");
                        Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate ()
                        {
                            OnCloseCall1();

                        };
                    }
                    else if (type == 3)
                    {
                        NativeHelper.showVideo("6", "3");
                        Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate ()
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

    private void OnCloseCall1()
    {
        // Releases ads, reports the view as type 6, reports the stored ad type and posts sign/go.
        // The three requests are independent and may finish in any order.
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic.Add("type", "6");
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "video/in", dic,
            (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess)
                {
                    Debug.LogError("APIRquest Error");

                }
            });
        Dictionary<string, string> dic2 = new Dictionary<string, string>();
        dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic2.Add("type", type.ToString());
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "adve/reported", dic2,
            (apiRequest3, isSuccess3, responseText3) =>
            {
                if (!isSuccess3)
                {
                    Debug.LogError("APIRquest Error");

                }
            });
        Dictionary<string, string> dic1 = new Dictionary<string, string>();
        dic1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("")
            .Send(HTTPMethods.Post, "sign/go", dic1,
            (apiRequest1, isSuccess1, responseText1) =>
            {
                if (isSuccess1)
                {
                    JSONNode node = JSON.Parse(responseText1)["data"];
                    // Scans indices 0 to 6 for the slot named today and fills it with the award
                    // returned by sign/go and the double prompt.
                    for (int i = 0; i < 7; i++)
                    {
                        if (daysObj[i].name == "today")
                        {
                            daysObj[i].transform.GetChild(2).GetComponent<Text>().text = (string)node["award"] + "元";
                            daysObj[i].transform.GetChild(3).GetComponent<Text>().text = "点击翻倍";
                        }
                    }
                }
            });
    }

    void OnCloseReward()
    {
        rewardObj.SetActive(false);
    }

    void OnClickClose()
    {
        // Puts the adjustor back to 1 before hiding the panel, undoing the change made in
        // OnEnable.
        transform.root.GetComponent<UIAdaptive>().adjustor = 1;
        transform.root.GetComponent<UIAdaptive>().Adaptive();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the same ad selection as sign, but the close callback is OnCloseCall, so the reward is
    /// doubled rather than signed.
    /// </summary>
    void OnClickGetReward()
    {
        Dictionary<string, string> dic2 = new Dictionary<string, string>();
        dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "adve/get_state", dic2,
            (apiRequest2, isSuccess2, responseText2) =>
            {
                if (isSuccess2)
                {
                    JSONNode node = JSON.Parse(responseText2)["data"];
                    type = node["type"];
                    if (type == 1)
                    {
                        MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                        MonoSingleton<ADSDKManager>.Instance.OnCloseAction = delegate ()
                        {
                            OnCloseCall();
                           
                        };
                    }
                    else if (type == 2)
                    {
                        NativeHelper.showVideo("6", "2");
                        Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate ()
                        {
                            OnCloseCall();
                           
                        };
                    }
                    else if (type == 3)
                    {
                        NativeHelper.showVideo("6", "3");
                        Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate ()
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

    private void OnCloseCall()
    {
        // Reports the view and ad type the same way OnCloseCall1 does; only the final request
        // differs, and it posts sign/double.
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic.Add("type", "6");
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "video/in", dic,
            (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess)
                {
                    Debug.LogError("APIRquest Error");

                }
            });
        Dictionary<string, string> dic2 = new Dictionary<string, string>();
        dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic2.Add("type", type.ToString());
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "adve/reported", dic2,
            (apiRequest3, isSuccess3, responseText3) =>
            {
                if (!isSuccess3)
                {
                    Debug.LogError("APIRquest Error");

                }
            });
        Dictionary<string, string> dic1 = new Dictionary<string, string>();
        dic1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("")
          .Send(HTTPMethods.Post, "sign/double", dic1,
          (apiRequest, isSuccess, responseText) =>
          {
              if (isSuccess)
              {
                  // Shows the server's message, marks today as doubled, reveals child 4, and swaps
                  // the get-reward button for invite, which matches what Init shows for a doubled
                  // day.
                  JSONNode node = JSON.Parse(responseText);
                  for (int i = 0; i < 7; i++)
                  {
                      if (daysObj[i].name == "today")
                      {
                          MonoSingleton<DialogPanel>.Instance.showDialog(node["message"]);
                          daysObj[i].transform.GetChild(3).GetComponent<Text>().text = "已翻倍";
                          daysObj[i].transform.GetChild(4).gameObject.SetActive(true);
                          getRewardBtn.gameObject.SetActive(false);
                          inviteBtn.gameObject.SetActive(true);
                      }
                  }
              }
          });
    }

    void OnClickInvite()
    {
    }

}

/*
 * Builds a scrollable list of reward pages from the tuixy/page reply, lets the player pick one,
 * and submits the pick, branching on the status code the server returns. Init clears and rebuilds
 * the list, and each toggle's object name holds its tmp_id. OnValueChange parses that name into id
 * and reports it through tuixy/select, and OnClickBtn and OnCloseCall both send id as "tap". A
 * status of 4 fetches an ad type and plays an ad; when it closes, OnCloseCall reports the view,
 * posts tuixy/ssubmit and rebuilds the list through Init. The id and type fields carry state
 * between these asynchronous callbacks, so each callback reads whatever was stored last.
 */
using BestHTTP;
using DG.Tweening;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShowRewardPanel : MonoSingleton<ShowRewardPanel>
{
    /// <summary>
    /// Page prefabs: index 0 is used for numbers 0 and 4, index 1 for 16 and index 2 for 64, so
    /// three entries are needed once all four numbers appear.
    /// </summary>
    public GameObject[] preList;
    private Button closeBtn;
    private Transform contentTrans;
    private GameObject showTrans;
    private Image rewardImg;
    private Transform light;
    private Transform star1;
    private Transform star2;
    private Button showCloseBtn;

    /// <summary>
    /// tmp_id of the page that was last toggled on. It stays 0 until a toggle turns on, and both
    /// submit requests send it as tap.
    /// </summary>
    private int id;
    /// <summary>
    /// ToggleGroup on the content object. Init assigns it to every toggle it creates, so turning
    /// one page on turns the others off.
    /// </summary>
    private ToggleGroup group;
    private Button btn;
    /// <summary>
    /// The page object most recently instantiated in Init's loop; the rest of the loop body
    /// configures whichever object this holds.
    /// </summary>
    private GameObject obj;
    /// <summary>
    /// Ad type from the adve/get_state reply, kept so OnCloseCall can report the same type after
    /// the ad closes.
    /// </summary>
    private int type;

    void Start()
    {
        closeBtn = transform.Find("close").GetComponent<Button>();
        light = transform.Find("show/light");
        star1 = transform.Find("show/star1");
        star2 = transform.Find("show/star2");
        showTrans = transform.Find("show").gameObject;
        rewardImg = transform.Find("show/reward").GetComponent<Image>();
        showCloseBtn = transform.Find("show/close").GetComponent<Button>();
        btn = transform.Find("Button").GetComponent<Button>();
        // contentTrans is only assigned in Init, so Init has to run before Start for this lookup
        // to find the group.
        group = contentTrans.GetComponent<ToggleGroup>();
        // Both stars loop forever. Each fades to full alpha over one second and scales to
        // Vector3.one, and the Yoyo loop then reverses back to the starting value.
        star1.GetComponent<Image>().DOFade(1, 1).SetLoops(-1, LoopType.Yoyo);
        star2.GetComponent<Image>().DOFade(1, 1).SetLoops(-1, LoopType.Yoyo);
        star1.DOScale(Vector3.one, 1).SetLoops(-1, LoopType.Yoyo);
        star2.DOScale(Vector3.one, 1).SetLoops(-1, LoopType.Yoyo);
        closeBtn.onClick.AddListener(OnClickClose);
        showCloseBtn.onClick.AddListener(OnCloseShow);
        btn.onClick.AddListener(OnClickBtn);

    }

    void Update()
    {
        // Spins the light 60 degrees per second in the negative z direction, scaled by deltaTime
        // so it does not depend on frame rate; at 30 fps each frame turns it 2 degrees.
        light.Rotate(new Vector3(0, 0, -60 * Time.deltaTime));
    }
    public void Init()
    {
        // Sets the root UIAdaptive adjustor to 0 while the panel is open; OnClickClose sets it
        // back to 1.
        transform.root.GetComponent<UIAdaptive>().adjustor = 0;
        transform.root.GetComponent<UIAdaptive>().Adaptive();

        contentTrans = transform.Find("Scroll View/Viewport/Content");
        // Moves the content back to its left edge with a zero-duration tween.
        contentTrans.GetComponent<RectTransform>().DOAnchorPosX(0, 0);
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // Destroy only takes effect at the end of the frame, so childCount and the child indices
        // stay stable while this loop removes every old page.
        if (contentTrans.childCount > 0)
        {

            for (int i = 0; i < contentTrans.childCount; i++)
            {
                Destroy(contentTrans.GetChild(i).gameObject);
            }
        }
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "tuixy/page", dic,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode node = JSON.Parse(responseText)["data"]["page"];
                    // Width grows by 648 per page at a fixed height of 900; three pages, for
                    // example, give 1944 by 900.
                    contentTrans.GetComponent<RectTransform>().sizeDelta = new Vector2(node.Count * 648, 900);
                    for (int i = 0; i < node.Count; i++)
                    {
                        int tmp_id = node[i]["tmp_id"];
                        int number = node[i]["number"];
                        // number picks the prefab. Only number 0 shows the third child and writes
                        // card_num into that child's first child's text.
                        switch (number)
                        {
                            case 0:
                                obj = Instantiate(preList[0], contentTrans);
                                obj.transform.GetChild(2).gameObject.SetActive(true);
                                obj.transform.GetChild(2).GetChild(0).GetComponent<Text>().text = node[i]["card_num"];
                                break;
                            case 4:
                                obj = Instantiate(preList[0], contentTrans);
                                break;
                            case 16:
                                obj = Instantiate(preList[1], contentTrans);
                                break;
                            case 64:
                                obj = Instantiate(preList[2], contentTrans);
                                break;
                        }
                        // The object name carries tmp_id. The selection lookup below and the id
                        // parse in OnValueChange both depend on it.
                        obj.name = tmp_id.ToString();
                        Toggle tog = obj.GetComponent<Toggle>();
                        tog.group = group;
                        // The lambda captures this iteration's tog, so each listener reports its
                        // own toggle.
                        tog.onValueChanged.AddListener((isOn) =>
                        {
                            OnValueChange(tog, isOn);
                        });
                        // The second child holds the page background, and its own children are the
                        // slots for child images.
                        Singleton<ImageLoader>.Instance.LoadImage(node[i]["bg"], obj.transform.GetChild(1).GetComponent<Image>());

                        for (int j = 0; j < node[i]["child"].Count; j++)
                        {
                            // Each child entry's number is a 1-based slot index under the second
                            // child: number 1 fills slot 0 and number 3 fills slot 2. Slots whose
                            // entry has no show_img are left as they are.
                            if (node[i]["child"][j]["show_img"] != null)
                            {
                                obj.transform.GetChild(1).GetChild((int)node[i]["child"][j]["number"] - 1).gameObject.SetActive(true);
                                Singleton<ImageLoader>.Instance.LoadImage(node[i]["child"][j]["show_img"], obj.transform.GetChild(1).GetChild((int)node[i]["child"][j]["number"] - 1).GetComponent<Image>());
                            }
                        }
                    }
                    // Turns on the page whose name equals the stored selection. If this changes
                    // the toggle's state, its listener runs OnValueChange, which sets id. The
                    // lookup relies on the reply containing a page with that tmp_id.
                    contentTrans.Find(Singleton<ApplicationData>.Instance.SELECT_REWARDINT.ToString()).GetComponent<Toggle>().isOn = true;
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });

    }

    private void OnValueChange(Toggle tog, bool isOn)
    {
        // Switching within a ToggleGroup fires once for the toggle turning off and once for the
        // toggle turning on; only the toggle turning on is handled.
        if (!isOn) return;
        // id is taken from the object name and is also what OnClickBtn submits. For the default
        // reward it is updated but no select request is sent.
        id = int.Parse(tog.gameObject.name);
        if (id == ApplicationData.DEFAULT_REWARD)
        {
            return;
        }
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic.Add("type", id.ToString());
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "tuixy/select", dic,
            (apiRequest1, isSuccess1, responseText1) =>
            {
                if (isSuccess1)
                {
                    // Reads the type back from the captured dic, so the stored selection matches
                    // what was sent. Init uses this value to preselect the page the next time it
                    // builds the list.
                    Singleton<ApplicationData>.Instance.SELECT_REWARDINT = int.Parse(dic["type"]);
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
    }

    void OnClickBtn()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // Sends whatever id holds at click time, which is set by the last toggle that turned on.
        dic.Add("tap", id.ToString());
        APIRequest.Create("")
            .Send(HTTPMethods.Post, "tuixy/submit", dic,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode result = JSON.Parse(responseText);
                    JSONNode node = result["data"];
                    int status = node["status"];
                    // Status 1 starts native login, 2 shows a fixed dialog, 3 opens the reward
                    // overlay with the image at url, 4 runs the ad flow and 5 shows the server's
                    // message; any other value does nothing.
                    switch (status)
                    {
                        default:
                            break;
                        case 1:
                            //授权
                            NativeHelper.openWeiXinLogin();
                            break;
                        case 2:
                            //显示碎片弹窗
                            MonoSingleton<DialogPanel>.Instance.showDialog("碎片还未集齐哦！");
                            break;
                        case 3:
                            showTrans.SetActive(true);
                            Singleton<ImageLoader>.Instance.LoadImage(node["url"], rewardImg);
                            rewardImg.SetNativeSize();
                            break;
                        case 4:
                            Dictionary<string, string> dic2 = new Dictionary<string, string>();
                            dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
                            APIRequest.Create("")
                                .Send(HTTPMethods.Get, "adve/get_state", dic2,
                                (apiRequest2, isSuccess2, responseText2) =>
                                {
                                    if (isSuccess2)
                                    {
                                        JSONNode node2 = JSON.Parse(responseText2)["data"];
                                        // Stored in the field so OnCloseCall can report it. Type 1
                                        // uses the SDK express reward ad, types 2 and 3 play a
                                        // native video with the type as the second argument, and
                                        // any other value plays nothing.
                                        type = node2["type"];
                                        if (type == 1)
                                        {
                                            MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                                            // The close callback is hooked after the ad starts;
                                            // the next close event then leads to OnCloseCall.
                                            MonoSingleton<ADSDKManager>.Instance.OnCloseAction = delegate ()
                                            {
                                                OnCloseCall();
                                            };
                                        }
                                        else if (type == 2)
                                        {
                                            NativeHelper.showVideo("5", "2");
                                            Singleton<NativeHelperCallBack>.Instance.onCloseAction = OnCloseCall;
                                        }
                                        else if (type == 3)
                                        {
                                            NativeHelper.showVideo("5", "3");
                                            Singleton<NativeHelperCallBack>.Instance.onCloseAction = OnCloseCall;
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogError("APIRquest Error");
                                    }
                                });
                            break;
                        case 5:
                            MonoSingleton<DialogPanel>.Instance.showDialog(result["message"]);
                            break;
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
        // Runs when the ad or video closes. It releases ads and then sends three independent
        // requests whose replies can arrive in any order.
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        Dictionary<string, string> dic1 = new Dictionary<string, string>();
        dic1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // Uses 5, the same value OnClickBtn passes as the first argument to
        // NativeHelper.showVideo.
        dic1.Add("type", "5");
        APIRequest.Create("")
            .Send(HTTPMethods.Get, "video/in", dic1,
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
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic.Add("tap", id.ToString());
        // tuixy/ssubmit gets the same uid and tap as the first submit.
        APIRequest.Create("")
            .Send(HTTPMethods.Post, "tuixy/ssubmit", dic,
            (apiRequest, isSuccess, responseText) =>
            {
                JSONNode node = JSON.Parse(responseText);
                // Success is judged by the code field in the body. Code 200 shows a fixed dialog
                // and rebuilds the list through Init; any other code shows the server's message.
                if (node["code"] == 200)
                {
                    MonoSingleton<DialogPanel>.Instance.showDialog("兑换成功！");
                    Init();
                }
                else
                {
                    MonoSingleton<DialogPanel>.Instance.showDialog(node["message"]);
                    Debug.LogError("APIRquest Error");
                }
            });
    }

    private void OnClickClose()
    {
        // Restores the adjustor to 1, hides the panel, and sends RefreshUI through EventManager
        // for its listeners.
        transform.root.GetComponent<UIAdaptive>().adjustor = 1;
        transform.root.GetComponent<UIAdaptive>().Adaptive();
        gameObject.SetActive(false);
        MonoSingleton<EventManager>.Instance.Send("RefreshUI");
    }
    void OnCloseShow()
    {
        // Closing the overlay also rebuilds the list from a fresh tuixy/page reply.
        showTrans.SetActive(false);
        Init();

    }
}

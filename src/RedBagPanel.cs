/*
 * Runs a red-packet reward panel. Each time the panel is enabled, it asks the server whether
 * today's single packet is done, then shows either that one unopened packet or a row of four
 * packets whose states come from the server. Every open or double action first fetches an ad mode
 * from adve/get_state and plays a reward ad or native video to match. Only when that ad's close
 * callback fires does it log the view, report it and call the claim endpoint. The private field
 * type carries the ad mode from the state request to the later report, and each close handler is
 * assigned, not added, to a single callback slot on the ad managers.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;


public class RedBagPanel : MonoBehaviour
{
    public Button closeBtn;
    public Button close1Btn;
    public Button close2Btn;
    public Button openBtn;
    public Button openFourBtn;
    public GameObject oneunopenObj;
    public GameObject oneopenObj;
    public GameObject fourbagObj;
    /// <summary>
    /// Each entry is one bag. Child 0 holds the unopened Button. Child 1 is the opened panel, whose
    /// child 1 is the award Text and whose child 2 carries both the double Text and its Button. The
    /// handlers below address bags only through this child layout.
    /// </summary>
    public GameObject[] redbagList; //0-3
    /// <summary>
    /// Ad mode from the most recent adve/get_state response. Mode 1 uses the SDK express reward ad,
    /// and modes 2 and 3 use the native video. The OnCloseCall methods read it when reporting, so
    /// the report uses whichever state response arrived last.
    /// </summary>
    private int type;

    void Start()
    {
        // These listeners are attached once here, while the panel content is reloaded in OnEnable,
        // so hiding and reshowing the panel does not stack close handlers.
        closeBtn.onClick.AddListener(OnClickClose);
        close1Btn.onClick.AddListener(OnClickClose);
        close2Btn.onClick.AddListener(OnClickClose);
        openBtn.onClick.AddListener(OnClickOpen);
        openFourBtn.onClick.AddListener(OnClickOpenFour);
    }

    void OnEnable()
    {
        // Because Init runs on every enable, reopening the panel after OnClickClose fetches
        // today's state again.
        Init();
    }

    void Init()
    {
        Dictionary<string, string> setData = new Dictionary<string, string>();
        setData.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get, "red_packet/check_today", setData,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    // True switches to the four-bag view and loads its states, while false shows
                    // only the single unopened packet. If the request fails, no object is toggled,
                    // and the panel keeps whichever view was active before.
                    bool status = SimpleJSON.JSON.Parse(responseText)["data"]["status"];
                    if (status)
                    {
                        fourbagObj.SetActive(true);
                        oneunopenObj.SetActive(false);
                        oneopenObj.SetActive(false);
                        ShowFourBagInfo();
                    }
                    else
                    {
                        oneunopenObj.SetActive(true);
                        oneopenObj.SetActive(false);
                        fourbagObj.SetActive(false);
                    }
                }
            }
        );
    }

    /// <summary>
    /// Fills the four bags from red_packet/info. The response array is matched to redbagList by
    /// position, so data[0] drives redbagList[0]. The array is expected to hold no more entries
    /// than redbagList has.
    /// </summary>
    void ShowFourBagInfo()
    {
        Dictionary<string, string> setData = new Dictionary<string, string>();
        setData.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get,"red_packet/info",setData,
            (apiRequest,isSuccess,responseText)=>
            {
                if (isSuccess)
                {
                    var data = SimpleJSON.JSON.Parse(responseText)["data"];
                    print(data.Count);
                    for (int i = 0; i < data.Count; i++)
                    {
                        // The server's list value becomes the bag's GameObject name. OnCloseCall1
                        // and OnCloseCall2 later send that name back as r_id, so the bag objects
                        // must not be renamed elsewhere.
                        redbagList[i].name = data[i]["list"];
                        switch (data[i]["status"].AsInt) //1未打开，2已打开，3已翻倍
                        {  
                            // For an unopened bag, the opened panel is hidden. Listeners are
                            // cleared before adding because this method runs on every enable and
                            // on OnClickOpenFour, and each run would otherwise add another
                            // handler.
                            case 1:
                                redbagList[i].transform.GetChild(1).gameObject.SetActive(false);
                                Button btn=redbagList[i].transform.GetChild(0).GetComponent<Button>();
                                btn.onClick.RemoveAllListeners();
                                btn.onClick.AddListener(()=>
                                {
                                    Dictionary<string, string> stateData = new Dictionary<string, string>();
                                    stateData.Add("uid", Singleton<ApplicationData>.Instance.UID);
                                    // The close callback gets btn.gameObject, which is child 0 of
                                    // the bag, so OnCloseCall1 reaches the bag with a single
                                    // parent step.
                                    APIRequest.Create("").Send(HTTPMethods.Get,"adve/get_state",stateData,
                                        (apiRequest2,isSuccess2,responseText2)=>
                                        {
                                            if (isSuccess2) 
                                            {
                                                var data2 = SimpleJSON.JSON.Parse(responseText2)["data"];
                                                type = data2["type"];
                                                if (type == 1) 
                                                {
                                                    ADSDKManager.Instance.ShowExpressRewardAd();
                                                    ADSDKManager.Instance.OnCloseAction =()=>
                                                    {
                                                        OnCloseCall1(btn.gameObject);
                                                    };
                                                }
                                                else if(type == 2) 
                                                {
                                                    NativeHelper.showVideo("8","2");
                                                    NativeHelperCallBack.Instance.onCloseAction =()=>
                                                    {
                                                        OnCloseCall1(btn.gameObject);
                                                    };
                                                }
                                                else if(type == 3)
                                                {
                                                    NativeHelper.showVideo("8","3");
                                                    NativeHelperCallBack.Instance.onCloseAction =()=>
                                                    {
                                                        OnCloseCall1(btn.gameObject);
                                                    };
                                                }
                                            }
                                            else
                                            {
                                                Debug.LogError("APIRquest Error");
                                            }
                                        }
                                    );
                                });
                                break;
                            // For an opened bag, the award is shown with the yuan sign (an award
                            // of 0.5 reads "0.5元"). The double Button is re-enabled because an
                            // earlier case-3 pass may have disabled it on the same object.
                            case 2:   //点击翻倍
                                redbagList[i].transform.GetChild(1).gameObject.SetActive(true);
                                redbagList[i].transform.GetChild(1).GetChild(1).GetComponent<Text>().text= data[i]["award"]+"元";
                                redbagList[i].transform.GetChild(1).GetChild(2).GetComponent<Text>().text = "点击翻倍";
                                redbagList[i].transform.GetChild(1).GetChild(2).GetComponent<Text>().color = new Color(255f/255f,245/255f,219f/255f,1f);
                                Button btn1 = redbagList[i].transform.GetChild(1).GetChild(2).GetComponent<Button>();
                                btn1.enabled = true;
                                btn1.onClick.RemoveAllListeners();
                                btn1.onClick.AddListener(()=>
                                {
                                    print(i+"**********");
                                    // Passes the double Button itself, which is child 2 of child
                                    // 1, so OnCloseCall2 climbs two parents to reach the bag and
                                    // its name.
                                    OnClickDouble(btn1.gameObject);
                                });
                                break;
                            // For a doubled bag, the same award layout is shown, but the label is
                            // at half alpha and its Button is disabled, so the bag cannot be
                            // doubled again from this view.
                            case 3:   //已翻倍
                                redbagList[i].transform.GetChild(1).gameObject.SetActive(true);
                                redbagList[i].transform.GetChild(1).GetChild(1).GetComponent<Text>().text = data[i]["award"]+"元";
                                redbagList[i].transform.GetChild(1).GetChild(2).GetComponent<Text>().text = "已翻倍";
                                redbagList[i].transform.GetChild(1).GetChild(2).GetComponent<Text>().color = new Color(255f/255f,245/255f,219f/255f,0.5f);
                                redbagList[i].transform.GetChild(1).GetChild(2).GetComponent<Button>().enabled = false;
                                break;
                            // Any other status leaves that bag's objects exactly as they were.
                            default:
                                break;
                        }
                    }
                }
            }
        );
    }

    /// <summary>
    /// Runs the same state-then-ad sequence as an unopened-bag click, but passes "9" instead of "8"
    /// to the native video and closes into OnCloseCall2. It is reached from the case-2 listener and
    /// from the listener that OnCloseCall1 installs after a claim.
    /// </summary>
    void OnClickDouble(GameObject obj)
    {
        Dictionary<string, string> setData = new Dictionary<string, string>();
        setData.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get,"adve/get_state",setData,
            (apiRequest2,isSuccess2,responseText2)=>
            {
                if (isSuccess2) 
                {
                    var data2 = SimpleJSON.JSON.Parse(responseText2)["data"];
                    type = data2["type"];
                    // A type outside 1 to 3 shows no ad and sets no close callback, so that click
                    // has no further effect.
                    if (type == 1) 
                    {
                        ADSDKManager.Instance.ShowExpressRewardAd();
                        ADSDKManager.Instance.OnCloseAction =()=>
                        {
                            OnCloseCall2(obj);
                        };
                    }
                    else if(type == 2) 
                    {
                        NativeHelper.showVideo("9","2");
                        NativeHelperCallBack.Instance.onCloseAction =()=>
                        {
                            OnCloseCall2(obj);
                        };
                    }
                    else if(type == 3)
                    {
                        NativeHelper.showVideo("9","3");
                        NativeHelperCallBack.Instance.onCloseAction =()=>
                        {
                            OnCloseCall2(obj);
                        };
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            }
        );
    }
    

    /// <summary>
    /// Called when the doubling ad closes. It fires three requests one after another without
    /// waiting on each other: video/in with "9", adve/reported with the current type, and
    /// red_packet/double_four for the bag. Only the last response changes the UI, while the first
    /// two only log an error on failure.
    /// </summary>
    void OnCloseCall2(GameObject obj)
    {
        // This runs for every ad mode, including the native video paths that did not use the SDK
        // ad.
        ADSDKManager.Instance.DisposeAds();   //主动调用一次，否则会一直保留对象的引用（看文档）
        
        //视频入库
        Dictionary<string, string> setData1 = new Dictionary<string, string>();
        setData1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        setData1.Add("type", "9");
        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", setData1,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            }
            );
        
        //视频上报
        Dictionary<string, string> setData = new Dictionary<string, string>();
        setData.Add("uid", Singleton<ApplicationData>.Instance.UID);
        setData.Add("type", type.ToString());
        APIRequest.Create("").Send(HTTPMethods.Get, "adve/reported", setData,
            (apiRequest3, isSuccess3, responseText3) =>
            {
                if (isSuccess3)
                {
                    
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            }
        );
        
        Dictionary<string, string> setData2 = new Dictionary<string, string>();
        setData2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // obj is the double Button, its parent is the opened panel, and parent.parent is the bag
        // whose name holds the server id set in ShowFourBagInfo.
        setData2.Add("r_id", obj.transform.parent.parent.name);
       APIRequest.Create("").Send(HTTPMethods.Get,"red_packet/double_four",setData2,
            (apiRequest2,isSuccess2,responseText2)=>
            {
                if (isSuccess2)
                {
                    var data2 = SimpleJSON.JSON.Parse(responseText2)["data"];
                    // Writes the doubled award from the server and applies the same look as case
                    // 3. If the request fails, nothing is changed, so the button stays clickable.
                    obj.transform.parent.parent.GetChild(1).GetChild(1).GetComponent<Text>().text= data2["award"]+"元";
                    obj.transform.parent.parent.GetChild(1).GetChild(2).GetComponent<Text>().text = "已翻倍";
                    obj.transform.parent.parent.GetChild(1).GetChild(2).GetComponent<Text>().color = new Color(255f/255f,245/255f,219f/255f,0.5f);
                    obj.transform.parent.parent.GetChild(1).GetChild(2).GetComponent<Button>().enabled =false;
                }
                
            }
        ); 
    }

    /// <summary>
    /// Called when the ad for an unopened bag closes. It follows the same log-and-report pattern
    /// with "8", then claims the bag through red_packet/get using the bag's name as r_id.
    /// </summary>
    void OnCloseCall1(GameObject obj)
    {
        ADSDKManager.Instance.DisposeAds();   //主动调用一次，否则会一直保留对象的引用（看文档）
        
        //视频入库
        Dictionary<string, string> setData1 = new Dictionary<string, string>();
        setData1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        setData1.Add("type", "8");
        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", setData1,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            }
        );
        
        //视频上报
        Dictionary<string, string> setData = new Dictionary<string, string>();
        setData.Add("uid", Singleton<ApplicationData>.Instance.UID);
        setData.Add("type", type.ToString());
        APIRequest.Create("").Send(HTTPMethods.Get, "adve/reported", setData,
            (apiRequest3, isSuccess3, responseText3) =>
            {
                if (isSuccess3)
                {
                    
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            }
        );
        Dictionary<string, string> setData2 = new Dictionary<string, string>();
        setData2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        setData2.Add("r_id", obj.transform.parent.name);
       APIRequest.Create("").Send(HTTPMethods.Get,"red_packet/get",setData2,
            (apiRequest2,isSuccess2,responseText2)=>
            {
                if (isSuccess2)
                {
                    var data2 = SimpleJSON.JSON.Parse(responseText2)["data"];
                    // On success the opened panel appears with the award, and its double button is
                    // set to the clickable "点击翻倍" state.
                    obj.transform.parent.GetChild(1).gameObject.SetActive(true);
                    obj.transform.parent.GetChild(1).GetChild(1).GetComponent<Text>().text= data2["award"]+"元";
                    obj.transform.parent.GetChild(1).GetChild(2).GetComponent<Text>().text = "点击翻倍";
                    obj.transform.parent.GetChild(1).GetChild(2).GetComponent<Text>().color = new Color(255f/255f,245/255f,219f/255f,1f);
                    obj.transform.parent.GetChild(1).GetChild(2).GetComponent<Button>().enabled =true;
                    // The listener is rebuilt here because this bag was wired as unopened in
                    // ShowFourBagInfo and has no double handler yet. Clearing first keeps exactly
                    // one handler on it.
                    obj.transform.parent.GetChild(1).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                    obj.transform.parent.GetChild(1).GetChild(2).GetComponent<Button>().onClick.AddListener(()=>
                    {
                        OnClickDouble(obj.transform.parent.GetChild(1).GetChild(2).gameObject);
                    });
                }
            }
        ); 
    }



    /// <summary>
    /// Only hides the panel. The next enable calls Init again, which reloads the state from the
    /// server.
    /// </summary>
    void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The single-packet open path. It passes "7" to the native video and hands the OnCloseCall
    /// method directly to the ad callback slot.
    /// </summary>
    void OnClickOpen()
    {
        Dictionary<string, string> setData = new Dictionary<string, string>();
        setData.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get,"adve/get_state",setData,
            (apiRequest2,isSuccess2,responseText2)=>
            {
                if (isSuccess2) 
                {
                    var data2 = SimpleJSON.JSON.Parse(responseText2)["data"];
                    type = data2["type"];
                    if (type == 1) 
                    {
                        ADSDKManager.Instance.ShowExpressRewardAd();
                        ADSDKManager.Instance.OnCloseAction = OnCloseCall;
                    }
                    else if(type == 2) 
                    {
                        NativeHelper.showVideo("7","2");
                        NativeHelperCallBack.Instance.onCloseAction = OnCloseCall;
                    }
                    else if(type == 3)
                    {
                        NativeHelper.showVideo("7","3");
                        NativeHelperCallBack.Instance.onCloseAction = OnCloseCall;
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            }
        );
    }
    
    /// <summary>
    /// Called when the single-packet ad closes. It logs the view with "7", reports the current
    /// type, then asks red_packet/today for the award. Only on success does it write the award into
    /// oneopenObj and swap the unopened view for the opened one.
    /// </summary>
    void OnCloseCall()
    {
        ADSDKManager.Instance.DisposeAds();   //主动调用一次，否则会一直保留对象的引用（看文档）
        
        //视频入库
        Dictionary<string, string> setData1 = new Dictionary<string, string>();
        setData1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        setData1.Add("type", "7");
        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", setData1,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            }
        );
            
        //视频上报
        Dictionary<string, string> setData = new Dictionary<string, string>();
        setData.Add("uid", Singleton<ApplicationData>.Instance.UID);
        setData.Add("type", type.ToString());
        APIRequest.Create("").Send(HTTPMethods.Get, "adve/reported", setData,
            (apiRequest3, isSuccess3, responseText3) =>
            {
                if (isSuccess3)
                {
                    
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            }
        );
        
        Dictionary<string, string> setData2 = new Dictionary<string, string>();
        setData2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get,"red_packet/today",setData2,
            (apiRequest,isSuccess,responseText)=>
            {
                if (isSuccess)
                {
                    var data2= SimpleJSON.JSON.Parse(responseText)["data"];
                    oneopenObj.transform.GetChild(2).GetChild(2).GetComponent<Text>().text=data2["award"]+"元";
                    oneunopenObj.SetActive(false);
                    oneopenObj.SetActive(true);
                }
            }
        );
    }

    /// <summary>
    /// Switches to the four-bag view without asking check_today first. ShowFourBagInfo then fills
    /// each bag from the server.
    /// </summary>
    void OnClickOpenFour()
    {
        fourbagObj.SetActive(true);
        oneunopenObj.SetActive(false);
        oneopenObj.SetActive(false);
        ShowFourBagInfo();
    }
}

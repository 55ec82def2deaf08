/*
 * Runs a six-card flip screen where three cards open freely and three open only after an ad
 * closes. OnEnable and Init reset every card to its closed pose and rewire click handlers. A free
 * click reports video/in and fills the card from tuixy/go. A video click first asks adve/get_state
 * for the ad route and does that work in OnCloseCall. Closing fetches prizes for the still-closed
 * cards from tuixy/random_card and flips them. Once all six are open, the panel hides and, in game
 * mode, advances the level. The isActive flag blocks input while a flip runs.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LuckyCardPanel : MonoSingleton<LuckyCardPanel>
{
    private Button closeBtn;
    /// <summary>
    /// Both arrays must hold at least three cards, since every loop over them indexes 0 to 2.
    /// </summary>
    public GameObject[] freeCardList;
    public GameObject[] videoCardLiat;

    /// <summary>
    /// True while showReward or showRemindCard is running. Card clicks and closing return early
    /// while it is set.
    /// </summary>
    private bool isActive = false;
    private Transform light;
    private Transform light1;
    private Transform star1;
    private Transform star2;
    private Transform showTrans;
    private Transform showRedTrans;
    private Transform rewardTrans;
    private Transform flowerTrans;
    private Button rewardBtn;
    /// <summary>
    /// Ad route from the latest adve/get_state response, echoed to adve/reported in OnCloseCall.
    /// </summary>
    private int type;
    /// <summary>
    /// Set only through Init's argument. OnEnable calls Init with the default false, so game mode
    /// needs Init(true) to be called after the panel is enabled.
    /// </summary>
    public bool isGame;
    /// <summary>
    /// Number of cards the player has clicked, counted at the click before any request or ad
    /// finishes. OnClickClose asks for 6 - count prizes for the rest.
    /// </summary>
    private int count;

    /// <summary>
    /// Paths are relative to this panel. A renamed child makes Find return null, and the first use
    /// of it throws. The star tweens loop forever (-1) with Yoyo, swinging alpha and scale between
    /// their starting values and 1 every second.
    /// </summary>
    void Start()
    {
        closeBtn = transform.Find("close").GetComponent<Button>();
        flowerTrans = transform.Find("title/flower");
        light = transform.Find("light");
        light1 = transform.Find("show/light");
        showRedTrans = transform.Find("showRed");
        star1 = transform.Find("show/star1");
        star2 = transform.Find("show/star2");
        showTrans = transform.Find("show");
        rewardTrans = transform.Find("reward");
        rewardBtn = transform.Find("reward").GetComponent<Button>();

        star1.GetComponent<Image>().DOFade(1, 1).SetLoops(-1, LoopType.Yoyo);
        star2.GetComponent<Image>().DOFade(1, 1).SetLoops(-1, LoopType.Yoyo);
        star1.DOScale(Vector3.one, 1).SetLoops(-1, LoopType.Yoyo);
        star2.DOScale(Vector3.one, 1).SetLoops(-1, LoopType.Yoyo);

        // Close and reward listeners are added once here, while card listeners are rebuilt in
        // every Init.
        closeBtn.onClick.AddListener(OnClickClose);
        rewardBtn.onClick.AddListener(OnClickReward);
    }

    void Update()
    {
        // Scaled by deltaTime, both lights turn 60 degrees per second clockwise at any frame rate.
        light.Rotate(new Vector3(0, 0, -Time.deltaTime * 60));
        light1.Rotate(new Vector3(0, 0, -Time.deltaTime * 60));
    }

    private void OnEnable()
    {
        // Sets the root UIAdaptive adjustor to 0 while this panel shows. showRemindCard sets it
        // back to 1 when the panel closes itself.
        transform.root.GetComponent<UIAdaptive>().adjustor = 0;
        transform.root.GetComponent<UIAdaptive>().Adaptive();
        Init();
    }
    /// <summary>
    /// Resets all six cards: the face (child 0) turned edge-on at 90 degrees, the back (child 1)
    /// flat, and the state unopen. Listeners are removed before adding, so repeated enables leave
    /// one handler per card. btn is declared inside each loop body, so every closure captures its
    /// own button.
    /// </summary>
    public void Init(bool isgame = false)
    {
        
        isGame = isgame;
        isActive = false;
        count = 0;
        // Started by name; it plays the title flower animation once per Init.
        StartCoroutine("showFlower");
        for (int i = 0; i < 3; i++)
        {
            freeCardList[i].transform.GetChild(0).localEulerAngles = new Vector3(0, 90, 0);
            freeCardList[i].transform.GetChild(1).localEulerAngles = new Vector3(0, 0, 0);
            freeCardList[i].GetComponent<cardState>().state = CardState.unopen;

            Button btn = freeCardList[i].GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(delegate ()
            {
                MonoBehaviour.print(btn.gameObject.name);
                freeCardstartTurn(btn.gameObject);
            });
        }

        for (int i = 0; i < 3; i++)
        {
            videoCardLiat[i].transform.GetChild(0).localEulerAngles = new Vector3(0, 90, 0);
            videoCardLiat[i].transform.GetChild(1).localEulerAngles = new Vector3(0, 0, 0);
            videoCardLiat[i].GetComponent<cardState>().state = CardState.unopen;

            Button btn = videoCardLiat[i].GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(delegate ()
            {
                videoCardstartTurn(btn.gameObject);
            });
        }
    }

    /// <summary>
    /// Video card click. It counts the card, then asks adve/get_state for the ad route and hooks
    /// OnCloseCall(obj) to its close. The card does not flip until that callback runs. With a type
    /// other than 1 to 3, no ad is shown and the card stays closed while count is already
    /// incremented.
    /// </summary>
    void videoCardstartTurn(GameObject obj)
    {
        if (isActive) return;
        count++;
        Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
        dictionary2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "adve/get_state", dictionary2, delegate (APIRequest apiRequest2, bool isSuccess2, string responseText2)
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
                        OnCloseCall(obj);
                    };
                }
                else if (type == 2)
                {
                    // Types 2 and 3 use NativeHelper with the type as the second argument. Their
                    // close hook lives on NativeHelperCallBack and is replaced, not added to.
                    NativeHelper.showVideo("3", "2");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate
                    {
                        OnCloseCall(obj);
                    };
                }
                else if (type == 3)
                {
                    NativeHelper.showVideo("3", "3");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = delegate
                    {
                        OnCloseCall(obj);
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
    /// Free card click. It records video/in with type 4, requests this card's prize from tuixy/go,
    /// and starts the flip at once. The flip does not wait for the response, so the face and the
    /// centre overlay are filled whenever tuixy/go answers.
    /// </summary>
    void freeCardstartTurn(GameObject obj)
    {
        if (isActive) return;
        count++;
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dictionary.Add("type", "4");
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "video/in", dictionary, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        });
        Dictionary<string, string> dictionary1 = new Dictionary<string, string>();
        dictionary1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "tuixy/go", dictionary1, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                var json = SimpleJSON.JSON.Parse(responseText)["data"];
                // The prize goes on the card face (child 0: image, title, desc) and also on the
                // centre overlay that showReward enlarges.
                Transform t = obj.transform.GetChild(0);
                Singleton<ImageLoader>.Instance.LoadImage(json["kill"]["icon"], t.GetChild(0).GetComponent<Image>());
                t.GetChild(1).GetComponent<Text>().text = json["kill"]["title"];
                t.GetChild(2).GetComponent<Text>().text = json["kill"]["desc"];

                Singleton<ImageLoader>.Instance.LoadImage(json["kill"]["icon"], showRedTrans.GetComponent<Image>());
                showTrans.Find("title").GetComponent<Text>().text = json["kill"]["title"];
                showTrans.Find("des").GetComponent<Text>().text = json["kill"]["desc"];
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
        // StartCoroutine runs showReward up to its first yield right away, so isActive is true
        // before this method returns and further clicks are ignored.
        StartCoroutine(showReward(obj));
        // Marked open here so that OnClickClose skips this card when handing out the remaining
        // prizes.
        obj.GetComponent<cardState>().state = CardState.open;
    }

    /// <summary>
    /// Ad close handler for a video card. It disposes the ad, reports video/in with type 3 and
    /// adve/reported with the stored type, then does the same tuixy/go fill and flip as a free
    /// card.
    /// </summary>
    private void OnCloseCall(GameObject obj)
    {
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dictionary.Add("type", "3");
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "video/in", dictionary, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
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
        Dictionary<string, string> dictionary1 = new Dictionary<string, string>();
        dictionary1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "tuixy/go", dictionary1, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                var json = SimpleJSON.JSON.Parse(responseText)["data"];
                Transform t = obj.transform.GetChild(0);
                Singleton<ImageLoader>.Instance.LoadImage(json["kill"]["icon"], t.GetChild(0).GetComponent<Image>());
                t.GetChild(1).GetComponent<Text>().text = json["kill"]["title"];
                t.GetChild(2).GetComponent<Text>().text = json["kill"]["desc"];

                Singleton<ImageLoader>.Instance.LoadImage(json["kill"]["icon"], showRedTrans.GetComponent<Image>());
                showTrans.Find("title").GetComponent<Text>().text = json["kill"]["title"];
                showTrans.Find("des").GetComponent<Text>().text = json["kill"]["desc"];
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
        StartCoroutine(showReward(obj));
        obj.GetComponent<cardState>().state = CardState.open;
    }


    /// <summary>
    /// Closing does not hide the panel directly. It requests prizes for the cards still closed and
    /// flips them, and the showRemindCard that finds all six open hides the panel.
    /// </summary>
    void OnClickClose()
    {
        if (isActive) return;
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid",Singleton<ApplicationData>.Instance.UID);
        // Example: after two cards were clicked, count is 2 and num is 4, one prize for each
        // closed card.
        dictionary.Add("num", (6 - count).ToString());
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "tuixy/random_card", dictionary, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                var json = SimpleJSON.JSON.Parse(responseText)["data"];
                // j walks the response array. Free cards take entries first, then video cards, and
                // each closed card in index order takes the next entry.
                int j = 0;
                for (int i = 0; i < 3; i++)
                {
                    if(freeCardList[i].GetComponent<cardState>().state == CardState.unopen)
                    {
                        Singleton<ImageLoader>.Instance.LoadImage(json[j]["icon"], freeCardList[i].transform.GetChild(0).GetChild(0).GetComponent<Image>());
                        freeCardList[i].transform.GetChild(0).GetChild(1).GetComponent<Text>().text = json[j]["title"];
                        freeCardList[i].transform.GetChild(0).GetChild(2).GetComponent<Text>().text = json[j]["desc"];
                        j++;
                        StartCoroutine(showRemindCard(freeCardList[i]));
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    if (videoCardLiat[i].GetComponent<cardState>().state == CardState.unopen)
                    {
                        Singleton<ImageLoader>.Instance.LoadImage(json[j]["icon"], videoCardLiat[i].transform.GetChild(0).GetChild(0).GetComponent<Image>());
                        videoCardLiat[i].transform.GetChild(0).GetChild(1).GetComponent<Text>().text = json[j]["title"];
                        videoCardLiat[i].transform.GetChild(0).GetChild(2).GetComponent<Text>().text = json[j]["desc"];
                        j++;
                        StartCoroutine(showRemindCard(videoCardLiat[i]));
                    }
                }
                // With all six open there is none left to turn; turning an open one again still
                // ends in showRemindCard's close.
                if (j == 0)
                    StartCoroutine(showRemindCard(freeCardList[0]));
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }); 
    }
    /// <summary>
    /// Opens the sibling showRewardPanel. SetAsLastSibling draws it above this panel, and Init
    /// loads its contents.
    /// </summary>
    void OnClickReward()
    {
        transform.parent.Find("showRewardPanel").gameObject.SetActive(true);
        transform.parent.Find("showRewardPanel").SetAsLastSibling();
        MonoSingleton<ShowRewardPanel>.Instance.Init();
    }
    /// <summary>
    /// Flip for a clicked card, about 2.1 s in all: 0.3 s to turn the back edge-on, 0.3 s to turn
    /// the face flat, then 0.5 s to grow the overlay plus a 1 s hold. After that the overlay
    /// shrinks while its picture slides toward the reward button.
    /// </summary>
    IEnumerator showReward(GameObject obj)
    {
        isActive = true;
        obj.transform.GetChild(1).DORotate(new Vector3(0, 90, 0), 0.3f);
        // Cards named above 3 are video cards with an extra child 2, which turns edge-on with the
        // back. The name must parse as an integer, or int.Parse throws.
        if (int.Parse(obj.name) > 3)
        {
            obj.transform.GetChild(2).DORotate(new Vector3(0, 90, 0), 0.3f);
        }
        yield return new WaitForSeconds(0.3f);
        if (int.Parse(obj.name) > 3)
        {
            // Snapping to 270 first makes the 0.3 s turn to 360 continue in the same direction, so
            // child 2 comes back in from the other edge.
            obj.transform.GetChild(2).DORotate(new Vector3(0, 270, 0), 0);
            obj.transform.GetChild(2).DORotate(new Vector3(0, 360, 0), 0.3f);
        }
        obj.transform.GetChild(0).DORotate(new Vector3(0, 0, 0), 0.3f);
        yield return new WaitForSeconds(0.3f);
        //show中图打开动画
        showTrans.DOScale(Vector3.one, 0.5f);
        showTrans.GetComponent<Image>().DOFade(0.7f, 0.5f);
        showRedTrans.GetComponent<Image>().DOFade(1f, 0.5f);
        showRedTrans.DOScale(Vector3.one, 0.5f);
        yield return new WaitForSeconds(0.5f + 1f);
        showTrans.DOScale(Vector3.zero, 0.2f);
        showRedTrans.DOScale(Vector3.zero, 0.5f);
        // After the slide, both overlay images fade out and the red image jumps back to the
        // centre, ready for the next card.
        showRedTrans.DOLocalMove(rewardTrans.localPosition, 0.5f).OnComplete(delegate
        {
            showTrans.GetComponent<Image>().DOFade(0, 0.5f);
            showRedTrans.GetComponent<Image>().DOFade(0, 0.5f);
            showRedTrans.DOLocalMove(Vector3.zero, 0f);
        });
        // Cleared right after the slide starts rather than in OnComplete, so a new click can come
        // in while the overlay is still fading.
        isActive = false;
    }

    /// <summary>
    /// Flip for a card revealed by closing. It waits 0.5 s, flips as showReward does but without
    /// the overlay, and marks the card open. After another 2 s it counts the open cards among the
    /// children named 1 to 6.
    /// </summary>
    IEnumerator showRemindCard(GameObject obj)
    {
        isActive = true;
        if (int.Parse(obj.name) <= 3)
        {
            yield return new WaitForSeconds(0.5f);
            obj.transform.GetChild(1).DORotate(new Vector3(0, 90, 0), 0.3f);
            yield return new WaitForSeconds(0.3f);
            obj.transform.GetChild(0).DORotate(new Vector3(0, 0, 0), 0.3f);
            obj.GetComponent<cardState>().state = CardState.open;
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            obj.transform.GetChild(1).DORotate(new Vector3(0, 90, 0), 0.3f);
            obj.transform.GetChild(2).DORotate(new Vector3(0, 90, 0), 0.3f);
            yield return new WaitForSeconds(0.3f);
            obj.transform.GetChild(0).DORotate(new Vector3(0, 0, 0), 0.3f);
            obj.transform.GetChild(2).DORotate(new Vector3(0, 360, 0), 0f);
            obj.GetComponent<cardState>().state = CardState.open;
        }
        yield return new WaitForSeconds(2f);

        int openCount = 0;
        // Find looks these names up among direct children, so the six cards must be named 1 to 6,
        // matching the int.Parse checks above.
        for (int i = 1; i < 7; i++)
        {
            if (transform.Find(i.ToString()).GetComponent<cardState>().state == CardState.open)
            {
                openCount++;
            }
        }
        isActive = false;
        // Several showRemindCard runs may reach this point. The first to count six restores
        // adjustor 1 and hides the panel, and deactivating the object stops this component's other
        // running coroutines.
        if (openCount == 6)
        {
            transform.root.GetComponent<UIAdaptive>().adjustor = 1;
            transform.root.GetComponent<UIAdaptive>().Adaptive();
            gameObject.SetActive(false);
            if (isGame)
                MonoSingleton<GameManager>.Instance.NextLevel();
        }
        
    }

    /// <summary>
    /// Grows the title flower to 1.2 over 0.4 s and fades it out over 0.2 s. It then instantly
    /// resets to scale 0 and alpha 1, so the flower is hidden by scale yet opaque for the next run.
    /// </summary>
    IEnumerator showFlower()
    {
        flowerTrans.DOScale(1.2f, 0.4f);
        yield return new WaitForSeconds(0.4f);
        flowerTrans.GetComponent<Image>().DOFade(0, 0.2f).OnComplete(delegate
        {
            flowerTrans.DOScale(0, 0);
            flowerTrans.GetComponent<Image>().DOFade(1, 0);
        });
    }
}

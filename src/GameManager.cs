/*
 * Runs a tap-to-clear tile game on a 10 by 10 grid, plus the reward flow that follows a finished
 * level. A tap flood-fills the same-colored group (GetSelectedList), DeleteDelay scores and
 * destroys it over several frames, adjustMatrix drops stars down and closes empty columns, and
 * GameEnd checks whether any move remains. When none does, DeleteLeaveStar clears the leftovers
 * and either advances the level or shows the tips panel. Score and level are read from
 * ApplicationData, and isBeingDelete blocks taps while a deletion coroutine runs. The red-bag
 * panel chains server calls and ads: get_state picks an ad type, and closing the ad reports it and
 * requests the reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using DG.Tweening;
using SimpleJSON;
using BestHTTP;

/// <summary>
/// Scene controller reached through MonoSingleton; it owns the grid state, the level and score
/// display, and the red-bag panel callbacks.
/// </summary>
public class GameManager : MonoSingleton<GameManager>
{
    /// <summary>
    /// Combo animations played for a group of exactly 5, 6 or 7 stars, or 8 and more; see
    /// DeleteDelay.
    /// </summary>
    public GameObject combo5;
    public GameObject combo6;
    public GameObject combo7;
    public GameObject combo8;

    /// <summary>
    /// Plays its animation the first time the score reaches the level target.
    /// </summary>
    public GameObject arrive;
    public GameObject perfect;

    /// <summary>
    /// Shown at launch when a saved score exists and after a failed level; OnClickRestartBtn and
    /// OnClickResumeBtn hide it again.
    /// </summary>
    public GameObject tipsPanel;

    /// <summary>
    /// One prefab per color; the random prefab index is stored as Star.color and also picks the
    /// entry of starEffectPrefab, so that array needs at least as many entries in the same order.
    /// </summary>
    public GameObject[] starPrefabs;

    /// <summary>
    /// Parent of every star, burst effect, score label and bag, which is why GameStart can clear a
    /// level by destroying all its children.
    /// </summary>
    public RectTransform gridTrans;

    /// <summary>
    /// Floating "+points" label spawned for each removed star; scoreEffect plays its particles each
    /// time one reaches targetRect.
    /// </summary>
    public GameObject scorePre;
    public GameObject scoreEffect;
    public GameObject[] starEffectPrefab;

    public GameObject redBagPanel;
    public GameObject luckyCardPanel;

    /// <summary>
    /// Bag prefab dropped onto the grid once per level when the target is first reached; tapping it
    /// opens the pass reward.
    /// </summary>
    public GameObject bagPre;

    public Button gardenBtn;
    public Button lotteryBtn;
    public Button signBtn;
    public Button redbagBtn;

    public Button restartBtn;
    public Button resumeBtn;
    public Button showRewardBtn;

    public Text levelText;
    public Text tarScoreText;
    public Text curScoreText;

    /// <summary>
    /// Progress toward passNeedScore, tweened to SCORE / passNeedScore after each clear.
    /// </summary>
    public Slider slider;

    /// <summary>
    /// Destination of the flying score labels, set in Start to 150 units above the current-score
    /// label.
    /// </summary>
    public Vector3 targetRect;

    public RectTransform curscoreRect;

    /// <summary>
    /// Grid size; adjustMatrix indexes the first dimension of starsMatrix with colNum and the
    /// second with rowNum, and starArr covers exactly 10 by 10, so both values must stay equal to
    /// 10.
    /// </summary>
    private int rowNum = 10, colNum = 10;

    /// <summary>
    /// Keeps the arrive animation and the bag to once per level; SetLevelInfo clears it.
    /// </summary>
    private bool hasShowSuccess = false;

    /// <summary>
    /// Cumulative SCORE the current level must reach, set by SetLevelInfo.
    /// </summary>
    private int passNeedScore;

    private Vector2 preMidLabelsPos;

    private string deleteTips;


    private bool playMusic = true;

    enum emClickMode
    {
        oneClick,
        twoClick,
    }

    enum emGameState
    {
        GameReady,
        GamePlay,
        GameEnd,
        GameOver,
    }

    /// <summary>
    /// starsMatrix[i, j]: i is the column (x) and j the height (y) with 0 at the bottom, because
    /// stars are placed at getPositionByIndex(j, i); a null or destroyed entry is an empty cell.
    /// </summary>
    private GameObject[,] starsMatrix;
    /// <summary>
    /// True while DeleteDelay is removing a group; taps are ignored and adjustMatrix does nothing
    /// until it is cleared.
    /// </summary>
    private bool isBeingDelete;
    /// <summary>
    /// Set by CheckPass once the level target is reached; DeleteLeaveStar reads it to choose
    /// between the next level and game over.
    /// </summary>
    private bool bIsPass;
    /// <summary>
    /// Filled by IsEnded with every remaining star when no move is left, in column then height
    /// order.
    /// </summary>
    private System.Collections.ArrayList leaveStarList;
    /// <summary>
    /// Group found by the last flood fill, consumed by DeleteDelay.
    /// </summary>
    private Queue<GameObject> selectedList;

    private GameObject bagObj;

    /// <summary>
    /// Every cell (i, j) of the 10 by 10 grid exactly once, ordered by i + j, so stars are spawned
    /// diagonal by diagonal from the bottom-left corner; the same sum also sets each star's drop
    /// delay.
    /// </summary>
    private string[] starArr = {
        "0,0","0,1","1,0","0,2","1,1","2,0","0,3","1,2","2,1","3,0",
        "0,4","1,3","2,2","3,1","4,0","0,5","1,4","2,3","3,2","4,1",
        "5,0","0,6","1,5","2,4","3,3","4,2","5,1","6,0","0,7","1,6",
        "2,5","3,4","4,3","5,2","6,1","7,0","0,8","1,7","2,6","3,5",
        "4,4","5,3","6,2","7,1","8,0","0,9","1,8","2,7","3,6","4,5",
        "5,4","6,3","7,2","8,1","9,0","1,9","2,8","3,7","4,6","5,5",
        "6,4","7,3","8,2","9,1","2,9","3,8","4,7","5,6","6,5","7,4",
        "8,3","9,2","3,9","4,8","5,7","6,6","7,5","8,4","9,3","4,9",
        "5,8","6,7","7,6","8,5","9,4","5,9","6,8","7,7","8,6","9,5",
        "6,9","7,8","8,7","9,6","7,9","8,8","9,7","8,9","9,8","9,9"
    };

    /// <summary>
    /// Red-bag panel: child 0 is the unopened bag with its open button, child 1 the award view with
    /// the amount text and the double button.
    /// </summary>
    public GameObject redbagObj;
    /// <summary>
    /// Reward id and amount returned by red_packet/next and sent back with red_packet/next_double.
    /// </summary>
    private int doubleId;
    private int doubleAward;
    /// <summary>
    /// Preloads the express reward ad, caps the frame rate at 60 and logs in with the stored uid;
    /// on success the server's uid replaces the stored one, on failure only an error is logged.
    /// </summary>
    private void Awake()
    {
        MonoSingleton<ADSDKManager>.Instance.LoadExpressRewardAd();
        Application.targetFrameRate = 60;

        var param = new Dictionary<string, string>();
        param.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create().Send(HTTPMethods.Get, "login/uid", param, (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            if (isSuccess)
            {
                JSONNode json = JSON.Parse(responseText);
                JSONNode data = json["data"];
                Singleton<ApplicationData>.Instance.UID = data["uid"];
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        
    }


    /// <summary>
    /// Repeats InitInfo's state setup and wires all buttons; whether play starts at level 1 or
    /// waits on the tips panel depends on the saved SCORE.
    /// </summary>
    void Start()
    {
        curscoreRect.anchorMax = new Vector2(0.5f, 0.8f);
        curscoreRect.anchorMin = new Vector2(0.5f, 0.8f);
        targetRect = curscoreRect.localPosition + new Vector3(0, 150);

        selectedList = new Queue<GameObject>();
        starsMatrix = new GameObject[rowNum, colNum];
        isBeingDelete = false;
        bIsPass = false;
        leaveStarList = new System.Collections.ArrayList();


        restartBtn.onClick.AddListener(OnClickRestartBtn);
        resumeBtn.onClick.AddListener(OnClickResumeBtn);
        gardenBtn.onClick.AddListener(OnClickGarden);
        lotteryBtn.onClick.AddListener(OnClickLottery);
        signBtn.onClick.AddListener(OnClickSign);
        redbagBtn.onClick.AddListener(OnClickRedBag);
        showRewardBtn.onClick.AddListener(OnClickReward);
        redbagCloseBtn.onClick.AddListener(OnClickCloseRedBag);
        // A nonzero saved score means an unfinished run, so the player chooses restart or resume;
        // a zero score starts level 1 directly.
        if (Singleton<ApplicationData>.Instance.SCORE != 0)
        {
            tipsPanel.SetActive(true);
        }
        else
        {
            OnClickRestartBtn();
        }
    }
    private void OnClickCloseRedBag()
    {
        redbagObj.SetActive(false);
    }
    /// <summary>
    /// Ignores taps while a deletion runs or when the star is already destroyed (Unity's bool check
    /// on the object is false then). A single star is also passed on, and DeleteDelay releases it
    /// again.
    /// </summary>
    private void OnClickItem(GameObject s)
    {
        if (isBeingDelete == true || !s)
        {
            return;
        }
        GetSelectedList(s);
        DeleteSelectedList();
    }

    /// <summary>
    /// Spawns one random-colored star per cell, places it 730 units above its cell and tweens it
    /// down with a delay of 0.025 s per unit of i + j, so cell (9, 9) starts falling 0.45 s after
    /// cell (0, 0).
    /// </summary>
    public void InitStarsMatrix()
    {
        for (var i = 0; i < starArr.Length; i++)
        {
            var itPrefab = UnityEngine.Random.Range(0, starPrefabs.Length);
            var instanceObj = Instantiate(starPrefabs[itPrefab], gridTrans);
            instanceObj.name = i.ToString();
            // color is the prefab index and later picks the matching burst effect.
            instanceObj.GetComponent<Star>().color = itPrefab;

            var tempStr = starArr[i].Split(',');
            var indexI = int.Parse(tempStr[0]);
            var indexJ = int.Parse(tempStr[1]);

            starsMatrix[indexI, indexJ] = instanceObj;
            // getPositionByIndex(j, i) puts x from i and y from j; for i = 2, j = 3 the star
            // starts at (-180, 622) and ends at (-180, -108).
            instanceObj.GetComponent<RectTransform>().localPosition = getPositionByIndex(indexJ, indexI) + new Vector2(0, 730);

            // The .x of getPositionByIndex(i, j) is -324 + 72 * j, the same value as the y of
            // desPosition, so only the vertical coordinate is tweened.
            Tweener dropTween = instanceObj.GetComponent<RectTransform>().DOLocalMoveY(getPositionByIndex(indexI, indexJ).x, 0.2f);
            dropTween.SetDelay(indexJ * 0.025f + indexI * 0.025f);
            dropTween.SetEase(Ease.InOutQuart);
            instanceObj.GetComponent<Star>().desPosition = getPositionByIndex(indexJ, indexI);
            instanceObj.GetComponent<Star>().setIndex_ij(indexI, indexJ);
            // Each star's click is routed back through OnClickItem with its own object.
            LongPressOrClickEventtrigger btn = instanceObj.GetComponent<LongPressOrClickEventtrigger>();
            btn.onClick.AddListener(() =>
            {
                OnClickItem(btn.gameObject);
            });
        }
    }

    /// <summary>
    /// Maps indices to grid-local coordinates with a 72-unit pitch centered on the origin: i
    /// becomes y and j becomes x, so (0, 0) is (-324, -324) and (9, 9) is (324, 324).
    /// </summary>
    public Vector2 getPositionByIndex(int i, int j)
    {
        float x = -324 + 72 * i;
        return new Vector2(-324 + 72 * j, x);
    }

    // ---------------------------------------- 按钮逻辑


    void OnClickRestartBtn()
    {
        // Resets the containers, the saved score and the level, then deals a new level 1 board.
        InitInfo();
        Singleton<ApplicationData>.Instance.SCORE = 0;
        Singleton<ApplicationData>.Instance.CURRENT_LEVEL = 1;
        SetLevelInfo(1);
        GameStart();
        tipsPanel.SetActive(false);
    }

    void OnClickResumeBtn()
    {
        // Keeps the saved SCORE and CURRENT_LEVEL; SetLevelInfo recomputes the target for that
        // level.
        InitInfo();
        SetLevelInfo(Singleton<ApplicationData>.Instance.CURRENT_LEVEL);
        GameStart();
        tipsPanel.SetActive(false);
    }

    void OnClickReward()
    {
        // Panels are looked up by name among this object's siblings; SetAsLastSibling draws the
        // panel above the rest of the canvas.
        transform.parent.Find("showRewardPanel").gameObject.SetActive(true);
        transform.parent.Find("showRewardPanel").SetAsLastSibling();
        MonoSingleton<ShowRewardPanel>.Instance.Init();
    }
    void OnClickGarden()
    {
        transform.parent.Find("orchardPanel").gameObject.SetActive(true);
        transform.parent.Find("orchardPanel").SetAsLastSibling();
    }
    void OnClickLottery()
    {
        transform.parent.Find("lotteryPanel").gameObject.SetActive(true);
        transform.parent.Find("lotteryPanel").SetAsLastSibling();
    }
    void OnClickSign()
    {
        transform.parent.Find("signPanel").gameObject.SetActive(true);
        transform.parent.Find("signPanel").SetAsLastSibling();
    }
    void OnClickRedBag()
    {
        transform.parent.Find("redbagPanel").gameObject.SetActive(true);
        transform.parent.Find("redbagPanel").SetAsLastSibling();
    }

    void GameStart()
    {
        #region 创建星星矩阵

        // Destroy is deferred to the end of the frame, so children keep their indexes during this
        // loop and every one is reached.
        for (var i = 0; i < gridTrans.childCount; i++)
        {
            Destroy(gridTrans.GetChild(i).gameObject);
        }

        gameState = emGameState.GamePlay;
        // InitStarsMatrix writes all 100 cells, so starsMatrix needs no separate clearing here.
        InitStarsMatrix();
        #endregion
    }

    // ---------------------------------------- 方法

    void GetSelectedList(GameObject s)
    {
        // Breadth-first flood fill over the four orthogonal neighbors of the same color. A star is
        // marked selected only when dequeued, so it can be enqueued more than once; the check at
        // the end keeps selectedList free of duplicates. The clicked star is always included, so
        // the group size is at least 1.
        selectedList.Clear();

        Queue<GameObject> neighborQueue = new Queue<GameObject>();
        neighborQueue.Enqueue(s);
        GameObject neighborObject = null;

        while (neighborQueue.Count > 0)
        {
            GameObject targetStar = neighborQueue.Dequeue();
            int currentIndexI = targetStar.GetComponent<Star>().GetIndexI();
            int currentIndexJ = targetStar.GetComponent<Star>().GetIndexJ();

            if (currentIndexI + 1 < rowNum)
            {
                neighborObject = starsMatrix[currentIndexI + 1, currentIndexJ];
                if (neighborObject
                    && neighborObject.GetComponent<Star>().selected == false
                    && neighborObject.GetComponent<Star>().color == targetStar.GetComponent<Star>().color)
                {
                    neighborQueue.Enqueue(starsMatrix[currentIndexI + 1, currentIndexJ]);
                }
            }
            if (currentIndexI - 1 >= 0)
            {
                neighborObject = starsMatrix[currentIndexI - 1, currentIndexJ];
                if (neighborObject
                    && neighborObject.GetComponent<Star>().selected == false
                    && neighborObject.GetComponent<Star>().color == targetStar.GetComponent<Star>().color)
                {
                    neighborQueue.Enqueue(starsMatrix[currentIndexI - 1, currentIndexJ]);
                }
            }
            if (currentIndexJ - 1 >= 0)
            {
                neighborObject = starsMatrix[currentIndexI, currentIndexJ - 1];
                if (neighborObject
                    && neighborObject.GetComponent<Star>().selected == false
                    && neighborObject.GetComponent<Star>().color == targetStar.GetComponent<Star>().color)
                {
                    neighborQueue.Enqueue(starsMatrix[currentIndexI, currentIndexJ - 1]);
                }
            }
            if (currentIndexJ + 1 < colNum)
            {
                neighborObject = starsMatrix[currentIndexI, currentIndexJ + 1];
                if (neighborObject
                    && neighborObject.GetComponent<Star>().selected == false
                    && neighborObject.GetComponent<Star>().color == targetStar.GetComponent<Star>().color)
                {
                    neighborQueue.Enqueue(starsMatrix[currentIndexI, currentIndexJ + 1]);
                }
            }
            if (targetStar.GetComponent<Star>().selected == false)
            {
                targetStar.GetComponent<Star>().selected = true;
                selectedList.Enqueue(targetStar);
            }
        }

    }


    void DeleteSelectedList()
    {
        // Runs as a coroutine so stars disappear one by one without blocking the frame.
        StartCoroutine(DeleteDelay());
    }

    /// <summary>
    /// Latches bIsPass when the cumulative score reaches the target; it stays true until NextLevel
    /// or InitInfo resets it.
    /// </summary>
    void CheckPass()
    {
        if (Singleton<ApplicationData>.Instance.SCORE >= passNeedScore && bIsPass == false)
        {
            bIsPass = true;
        }
    }

    /// <summary>
    /// Applies gravity, then closes empty columns, rewriting each moved star's index and
    /// desPosition and calling updatePosition. It returns at once during a deletion, which is why
    /// DeleteDelay clears isBeingDelete before calling it.
    /// </summary>
    void adjustMatrix()
    {
        if (isBeingDelete)
            return;

        GameObject tempStar;

        //垂直调整
        for (var i = 0; i <= rowNum - 1; i++)
        {
            // Scans column i from the top down; at an empty cell it counts the run of empty cells
            // above it and moves every star higher up down by that count. For a column holding A,
            // empty, B from the bottom, the run at j = 1 is 1, so B moves to j = 1.
            for (var j = colNum - 1; j >= 0; j--)
            {
                // Unity's == null is also true for destroyed objects, which is how removed stars
                // become holes here.
                if (starsMatrix[i, j] == null)
                {
                    int tempBtmIndex = j;
                    int missedOneCount = 0;

                    while (starsMatrix[i, tempBtmIndex] == null)
                    {
                        missedOneCount++;
                        tempBtmIndex++;
                        if (tempBtmIndex > colNum - 1)
                        {
                            break;
                        }
                    }

                    for (int z = j + missedOneCount; z <= colNum - 1; z++)
                    {
                        if (starsMatrix[i, z] != null)
                        {
                            //把顶端的数据赋值给矩阵空位
                            starsMatrix[i, z - missedOneCount] = tempStar = starsMatrix[i, z];
                            //连带设置上浮的数值

                            tempStar.GetComponent<Star>().setIndex_ij(i, z - missedOneCount);
                            tempStar.GetComponent<Star>().desPosition = getPositionByIndex(z - missedOneCount, i);
                            tempStar.GetComponent<Star>().updatePosition();
                            //顶端的数据设置为遗忘
                            starsMatrix[i, z] = null;

                        }
                    }
                }
            }
        }

        //水平调整
        for (int i = 0; i < colNum; i++)
        {
            // After gravity a column is empty exactly when its bottom cell is empty. The run of
            // empty columns starting at i is counted and every later column shifts left by that
            // count; with columns 2 and 3 empty, column 4 moves to 2. An empty column further
            // right is handled when i reaches its new position.
            if (starsMatrix[i, 0] == null)
            {
                int missedOneCount = 0;
                int currentIndex = i;

                while (starsMatrix[currentIndex, 0] == null)
                {
                    missedOneCount++;
                    currentIndex++;

                    if (currentIndex > colNum - 1)
                    {
                        break;
                    }
                }

                for (int j = i + missedOneCount; j < colNum; j++)
                {
                    for (int k = 0; k < rowNum; k++)
                    {
                        if (starsMatrix[j, k] != null)
                        {
                            starsMatrix[j - missedOneCount, k] = tempStar = starsMatrix[j, k];
                            tempStar.GetComponent<Star>().setIndex_ij(j - missedOneCount, k);
                            tempStar.GetComponent<Star>().desPosition = getPositionByIndex(k, j - missedOneCount);
                            tempStar.GetComponent<Star>().updatePosition();

                            starsMatrix[j, k] = null;
                        }
                    }
                }

            }
        }
    }

    IEnumerator DelayTimes(float t)
    {
        yield return new WaitForSeconds(t);
    }

    /// <summary>
    /// Returns false at the first star with a same-colored orthogonal neighbor, leaving
    /// leaveStarList partly filled; only a true result leaves the list holding every remaining
    /// star. An empty board returns true with an empty list.
    /// </summary>
    bool IsEnded()
    {
        leaveStarList.Clear();
        bool isend = true;
        for (int i = 0; i < rowNum; i++)
        {
            for (int j = 0; j < colNum; j++)
            {
                if (starsMatrix[i, j] != null)
                {
                    int currentColor = starsMatrix[i, j].GetComponent<Star>().color;
                    if (i - 1 >= 0
                        && starsMatrix[i - 1, j] != null
                        && starsMatrix[i - 1, j].GetComponent<Star>().color == currentColor)
                    {
                        return false;
                    }
                    if (i + 1 < rowNum
                        && starsMatrix[i + 1, j] != null
                        && starsMatrix[i + 1, j].GetComponent<Star>().color == currentColor)
                    {
                        return false;
                    }
                    if (j - 1 >= 0
                        && starsMatrix[i, j - 1] != null
                        && starsMatrix[i, j - 1].GetComponent<Star>().color == currentColor)
                    {
                        return false;
                    }
                    if (j + 1 < colNum
                        && starsMatrix[i, j + 1] != null
                        && starsMatrix[i, j + 1].GetComponent<Star>().color == currentColor)
                    {
                        return false;
                    }
                    leaveStarList.Add(starsMatrix[i, j]);
                }
            }
        }
        return isend;
    }
    /// <summary>
    /// Scores, animates and removes the selected group, then compacts the grid and checks for the
    /// end of the level. Each of the count stars is worth 10 + 5 * (count - 2), so 2 stars give 20,
    /// 5 give 125 and 10 give 500.
    /// </summary>
    IEnumerator DeleteDelay()
    {
        int count = selectedList.Count;
        Queue<GameObject> scoreItems = new Queue<GameObject>();
        scoreItems.Clear();

        // A lone star cannot be removed; it goes to the else branch.
        if (count > 1)
        {
            Singleton<ApplicationData>.Instance.SCORE += count *( 10 + 5 * (count - 2));

            curScoreText.text = Singleton<ApplicationData>.Instance.SCORE.ToString();
            // SCORE is cumulative across levels, so on a new level the bar jumps from 0 to the
            // whole running total over the new target.
            slider.DOValue((float)Singleton<ApplicationData>.Instance.SCORE / passNeedScore, 0.5f);

            // Blocks taps and adjustMatrix until the removal loop below finishes.
            isBeingDelete = true;

            if (count >= 2)
            {
                // The first time the target is reached on a level, the arrive animation and bag
                // take the place of any combo animation.
                if (Singleton<ApplicationData>.Instance.SCORE >= passNeedScore && !hasShowSuccess)
                {
                    MonoSingleton<AudioManager>.Instance.PlayOtherEffectAudio("show");
                    ShowArrive();
                    hasShowSuccess = true;
                    bagObj = Instantiate(bagPre, gridTrans.transform);
                    bagObj.transform.DOShakeScale(2, 0.3f, 10, 90, true).SetLoops(-1, LoopType.Restart).SetEase(Ease.InQuint);
                    // The bag is placed at the position of a random grid child, which may be a
                    // star, an effect or a score label.
                    bagObj.transform.localPosition = gridTrans.GetChild(UnityEngine.Random.Range(0, gridTrans.childCount)).localPosition;
                    bagObj.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        ShowPassBag();
                        Destroy(bagObj);
                    });
                }
                else if (count >= 5 && count < 6)
                {
                    // Groups of 2 to 4 stars get no combo animation.
                    MonoSingleton<AudioManager>.Instance.PlayOtherEffectAudio("show");
                    ShowCombo5();
                }
                else if (count >= 6 && count < 7)
                {
                    MonoSingleton<AudioManager>.Instance.PlayOtherEffectAudio("show");
                    ShowCombo6();
                }
                else if (count >= 7 && count < 8)
                {
                    MonoSingleton<AudioManager>.Instance.PlayOtherEffectAudio("show");
                    ShowCombo7();
                }
                else if (count >= 8)
                {
                    MonoSingleton<AudioManager>.Instance.PlayOtherEffectAudio("show");
                    ShowCombo8();
                }
            }


            // Stars are destroyed one per 0.07 s, each leaving a color-matched burst and a
            // "+points" label in its place.
            for (int i = 0; i < count; i++)
            {
                GameObject target = selectedList.Dequeue();
                int starId = target.GetComponent<Star>().color;
                GameObject effect = GameObject.Instantiate(starEffectPrefab[starId], gridTrans);
                effect.GetComponent<RectTransform>().localPosition = target.transform.localPosition;
                effect.transform.GetComponent<ParticleSystem>();
                GameObject scoreItem = GameObject.Instantiate(scorePre, gridTrans);
                scoreItem.GetComponent<RectTransform>().localPosition = target.transform.localPosition;
                scoreItem.transform.GetChild(0).GetComponent<Text>().text = "+" + (10 + 5 * (count - 2));
                scoreItems.Enqueue(scoreItem);
                Destroy(target);

                MonoSingleton<AudioManager>.Instance.PlayEffectAudio("eliminate");
                yield return new WaitForSeconds(0.07f);
            }
            // Cleared before adjustMatrix, which does nothing while the flag is set; the last wait
            // lets the final Destroy take effect so its cell reads as null.
            isBeingDelete = false;
            adjustMatrix();

            CheckPass();

            // Labels fly to targetRect 0.05 s apart after a 0.5 s delay; each one hides itself and
            // plays scoreEffect on arrival.
            for (int i = 0; i < count; i++)
            {
                GameObject obj = scoreItems.Dequeue();
                obj.SetActive(true);
                obj.GetComponent<RectTransform>().DOLocalMove(targetRect, 0.7f).SetDelay(0.5f).OnComplete(() =>
                {
                    obj.SetActive(false);
                    scoreEffect.GetComponent<ParticleSystem>().Play();
                });
                yield return new WaitForSeconds(0.05f);
            }
        }
        else
        {
            // Single star: clear its selected flag so later flood fills can include it again.
            for (int i = 0; i < count; i++)
            {
                GameObject target = selectedList.Dequeue();
                target.GetComponent<Star>().selected = false;
            }
            selectedList.Clear();
            isBeingDelete = false;
            adjustMatrix();
            CheckPass();
        }
        // Reached after every click, including a single star.
        GameEnd();
    }

    void ShowCombo5()
    {
        combo5.GetComponent<Animation>().Play();
    }
    void ShowCombo6()
    {
        combo6.GetComponent<Animation>().Play();
    }
    void ShowCombo7()
    {
        combo7.GetComponent<Animation>().Play();
    }
    void ShowCombo8()
    {
        combo8.GetComponent<Animation>().Play();
    }

    void ShowArrive()
    {
        arrive.GetComponent<Animation>().Play();
    }

    /// <summary>
    /// passNeedScore = 800 * level + 50 * (level - 1): 800 for level 1, 1650 for level 2, 2500 for
    /// level 3. Also resets the bar and the once-per-level success flag and shows the current
    /// cumulative score.
    /// </summary>
    void SetLevelInfo(int level)
    {
        slider.value = 0;
        levelText.text = "关卡   " + level;
        passNeedScore = 800 * level + (level - 1) * 50;
        tarScoreText.text = "目标   " + passNeedScore;
        curScoreText.text = Singleton<ApplicationData>.Instance.SCORE.ToString();
        hasShowSuccess = false;
    }

    /// <summary>
    /// StartCoroutine runs DeleteLeaveStar only up to its first wait, so CheckPass has set bIsPass
    /// before the coroutine reads it.
    /// </summary>
    void RewardShow()
    {
        StartCoroutine(DeleteLeaveStar());
        CheckPass();
    }
    /// <summary>
    /// Leftover stars earn no points. After 1 s they pulse (to scale 1.1, four 0.5 s yoyo steps, 2
    /// s in all); 2.5 s later they are destroyed from last to first, 0.08 s apart. The bag is then
    /// removed, and a passed level shows the pass bag and starts the next level, while a failed one
    /// shows the tips panel.
    /// </summary>
    IEnumerator DeleteLeaveStar()
    {
        yield return new WaitForSeconds(1);


        foreach (GameObject star in leaveStarList)
        {
            star.transform.DOScale(1.1f, 0.5f).SetLoops(4, LoopType.Yoyo);
        }

        yield return new WaitForSeconds(2.5f);
        int count = leaveStarList.Count;
        for (int i = count - 1; i >= 0; i--)
        {
            GameObject target = leaveStarList[i] as GameObject;
            int starId = target.GetComponent<Star>().color;
            GameObject effect = GameObject.Instantiate(starEffectPrefab[starId], gridTrans);
            effect.GetComponent<RectTransform>().localPosition = target.transform.localPosition;
            effect.transform.GetComponent<ParticleSystem>();
            Destroy(target);

            yield return new WaitForSeconds(0.08f);
        }

        if (bagObj != null)
        {
            Destroy(bagObj);
        }

        if (bIsPass)
        {
            ShowPassBag();
            NextLevel();
        }
        else
        {
            gameState = emGameState.GameOver;
            tipsPanel.SetActive(true);
        }
    }
    /// <summary>
    /// Ad type from the last adve/get_state response; OnCloseCall and OnCloseCall3 send it to
    /// adve/reported.
    /// </summary>
    int type;

    /// <summary>
    /// Shows the unopened bag view and binds its button to passBag; RemoveAllListeners first keeps
    /// repeated calls from stacking handlers.
    /// </summary>
    void ShowPassBag(bool isgame = false)
    {
        redbagObj.SetActive(true);
        redbagObj.transform.GetChild(0).gameObject.SetActive(true);
        redbagObj.transform.GetChild(1).gameObject.SetActive(false);
        redbagObj.transform.GetChild(0).GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        redbagObj.transform.GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            passBag();
        });
    }
    /// <summary>
    /// Asks the server which ad to show: 1 plays the express reward ad, 2 and 3 play a native video
    /// with that type, and closing it calls OnCloseCall. Any other type or a failed request shows
    /// nothing and leaves the panel as it is.
    /// </summary>
    void passBag(bool isgame = false)
    {
        var param2 = new Dictionary<string, string>();

        param2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create().Send(HTTPMethods.Get, "adve/get_state", param2, (APIRequest apiRequest2, bool isSuccess2, string responseText2) =>
        {
            if (isSuccess2)
            {
                JSONNode json = JSON.Parse(responseText2);
                JSONNode data = json["data"];
                type = data["type"];
                if (type == 1)
                {
                    MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                    // Assigning the close callback replaces any earlier OnCloseAction rather than
                    // adding to it.
                    MonoSingleton<ADSDKManager>.Instance.OnCloseAction = () =>
                    {
                        OnCloseCall();
                    };
                }
                else if (type == 2)
                {
                    NativeHelper.showVideo("2", "2");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                    {
                        OnCloseCall();

                    };
                }
                else if (type == 3)
                {
                    NativeHelper.showVideo("2", "3");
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
    /// Releases ads and sends three requests: video/in, adve/reported with the ad type, and
    /// red_packet/next. None of the callbacks waits on another. Only the last changes the UI: it
    /// switches the panel to the award view, stores award and double_id, and binds the double
    /// button to OnClickDouble.
    /// </summary>
    void OnCloseCall()
    {
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        var param = new Dictionary<string, string>();
        param.Add("uid", Singleton<ApplicationData>.Instance.UID);
        param.Add("type", "2");
        APIRequest.Create().Send(HTTPMethods.Get, "video/in", param, (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            if (isSuccess)
            {
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        var param3 = new Dictionary<string, string>();

        param3.Add("uid", Singleton<ApplicationData>.Instance.UID);
        param3.Add("type", type + "");
        APIRequest.Create().Send(HTTPMethods.Get, "adve/reported", param3, (APIRequest apiRequest3, bool isSuccess3, string responseText3) =>
        {
            if (isSuccess3)
            {

            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        var param1 = new Dictionary<string, string>();

        param1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create().Send(HTTPMethods.Get, "red_packet/next", param1, (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            if (isSuccess)
            {
                JSONNode json = JSON.Parse(responseText);
                JSONNode data = json["data"];

                redbagObj.transform.GetChild(0).gameObject.SetActive(false);
                redbagObj.transform.GetChild(1).gameObject.SetActive(true);
                // The award is shown with a suffix, and the same value is read as an int into
                // doubleAward.
                redbagObj.transform.GetChild(1).GetChild(2).GetChild(2).GetComponent<Text>().text = (string)data["award"] + "元";
                doubleAward = data["award"];
                doubleId = data["double_id"];

                redbagObj.transform.GetChild(1).GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
                redbagObj.transform.GetChild(1).GetChild(3).GetComponent<Button>().onClick.AddListener(() =>
                {
                    OnClickDouble();
                });
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

    }

    /// <summary>
    /// Same ad selection as passBag, but the close callback is OnCloseCall3, which claims the
    /// doubled award.
    /// </summary>
    void OnClickDouble()
    {
        var param2 = new Dictionary<string, string>();

        param2.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create().Send(HTTPMethods.Get, "adve/get_state", param2, (APIRequest apiRequest2, bool isSuccess2, string responseText2) =>
        {
            if (isSuccess2)
            {
                JSONNode json = JSON.Parse(responseText2);
                JSONNode data = json["data"];
                type = data["type"];
                if (type == 1)
                {
                    MonoSingleton<ADSDKManager>.Instance.ShowExpressRewardAd();
                    MonoSingleton<ADSDKManager>.Instance.OnCloseAction = () =>
                    {
                        OnCloseCall3();
                    };
                }
                else if (type == 2)
                {
                    NativeHelper.showVideo("2", "2");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                    {
                        OnCloseCall3();
                    };
                }
                else if (type == 3)
                {
                    NativeHelper.showVideo("2", "3");
                    Singleton<NativeHelperCallBack>.Instance.onCloseAction = () =>
                      {
                          OnCloseCall3();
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
    /// Repeats the two reports, then sends double_id and award to red_packet/next_double; on
    /// success the panel closes and the server's message is shown in a dialog, on failure the panel
    /// stays on the award view.
    /// </summary>
    void OnCloseCall3()
    {
        MonoSingleton<ADSDKManager>.Instance.DisposeAds();
        var param = new Dictionary<string, string>();
        param.Add("uid", Singleton<ApplicationData>.Instance.UID);
        param.Add("type", "2");
        APIRequest.Create().Send(HTTPMethods.Get, "video/in", param, (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            if (isSuccess)
            {
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        var param3 = new Dictionary<string, string>();

        param3.Add("uid", Singleton<ApplicationData>.Instance.UID);
        param3.Add("type", type + "");
        APIRequest.Create().Send(HTTPMethods.Get, "adve/reported", param3, (APIRequest apiRequest3, bool isSuccess3, string responseText3) =>
        {
            if (isSuccess3)
            {

            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

        var param1 = new Dictionary<string, string>();

        param1.Add("uid", Singleton<ApplicationData>.Instance.UID);
        param1.Add("double_id", doubleId + "");
        param1.Add("award", doubleAward + "");
        APIRequest.Create().Send(HTTPMethods.Get, "red_packet/next_double", param1, (APIRequest apiRequest, bool isSuccess, string responseText) =>
        {
            if (isSuccess)
            {
                JSONNode json = JSON.Parse(responseText);
                redbagObj.SetActive(false);
                MonoSingleton<DialogPanel>.Instance.showDialog(json["message"]);
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);
    }
    /// <summary>
    /// Runs after every click; when no same-colored pair remains it starts the end-of-level
    /// sequence.
    /// </summary>
    void GameEnd()
    {
        if (IsEnded())
        {
            RewardShow();
        }
    }

    /// <summary>
    /// SCORE is not reset, so the next target is measured against the running total. InitInfo is
    /// not called here because InitStarsMatrix overwrites every cell.
    /// </summary>
    public void NextLevel()
    {
        Singleton<ApplicationData>.Instance.CURRENT_LEVEL++;
        SetLevelInfo(Singleton<ApplicationData>.Instance.CURRENT_LEVEL);
        bIsPass = false;
        GameStart();
    }

    /// <summary>
    /// Fresh containers and flags for a new run; SCORE and level are left to the caller.
    /// </summary>
    public void InitInfo()
    {
        selectedList = new Queue<GameObject>();
        starsMatrix = new GameObject[rowNum, colNum];
        isBeingDelete = false;
        bIsPass = false;
        leaveStarList = new System.Collections.ArrayList();

    }

    emClickMode clickMode;

    /// <summary>
    /// Set to GamePlay in GameStart and to GameOver when a level fails.
    /// </summary>
    emGameState gameState;

    /// <summary>
    /// Hides redbagObj; its listener is added in Start.
    /// </summary>
    public Button redbagCloseBtn;
}

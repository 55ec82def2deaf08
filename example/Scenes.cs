/*
 * Builds the object trees for the three scenes out of named GameObjects and components. Four small
 * helpers make a named child, optionally inactive, with or without one component. Game assigns
 * GameManager, panel, dialog and audio fields to the objects it makes, builds the prefabs the
 * board uses, and returns the Canvas and the audio object as roots. Each panel is built inactive
 * under the Canvas, and children that no field holds are left findable only by their names. Test
 * wires the test script's fields, and Test111 makes a bare object.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scenes that Unity would load, from what the scripts reference and look up. Art is a
/// blank placeholder; texts are what a player would read before the scripts fill them in.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// A star's color value indexes this array. Board takes the first letters (r, g, b, y, p), and
    /// Game makes one star prefab and one effect prefab per entry, in this order.
    /// </summary>
    public static readonly string[] StarColours = { "red", "green", "blue", "yellow", "purple" };

    /// <summary>
    /// The active state is set before parenting. A null parent leaves the object at the root.
    /// </summary>
    static GameObject Go(Transform parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// Makes the object and its one component in a single step and returns the component, so a
    /// field can take it directly.
    /// </summary>
    static T Add<T>(Transform parent, string name, bool active = true) where T : Component => Go(parent, name, active).AddComponent<T>();

    static Text Label(Transform parent, string name, string text = "")
    {
        var label = Add<Text>(parent, name);
        label.text = text;
        return label;
    }

    /// <summary>
    /// For plain containers that need no component, returns the new child's transform.
    /// </summary>
    static Transform Tr(Transform parent, string name, bool active = true) => Go(parent, name, active).transform;

    /// <summary>The scene by the name the start takes: "test", "test111", or else the game.</summary>
    public static GameObject[] Named(string scene) => scene == "test" ? Test() : scene == "test111" ? Test111() : Game();

    /// <summary>The game: the Canvas with the board and its six panels, and the sound player.</summary>
    public static GameObject[] Game()
    {
        var canvas = Go(null, "Canvas");
        // 1 matches the height. UIAdaptive's adjustor also defaults to 1, so its Adaptive keeps
        // this setting.
        canvas.AddComponent<CanvasScaler>().matchWidthOrHeight = 1;
        canvas.AddComponent<UIAdaptive>();
        var c = canvas.transform;

        var gm = Go(c, "game").AddComponent<GameManager>();
        var g = gm.transform;
        gm.levelText = Label(g, "levelText");
        gm.tarScoreText = Label(g, "tarScoreText");
        gm.curScoreText = Label(g, "curScoreText");
        // The score label's own transform serves as curscoreRect.
        gm.curscoreRect = (RectTransform)gm.curScoreText.transform;
        gm.slider = Add<Slider>(g, "slider");
        gm.gridTrans = (RectTransform)Tr(g, "grid");
        gm.gardenBtn = Add<Button>(g, "gardenBtn");
        gm.lotteryBtn = Add<Button>(g, "lotteryBtn");
        gm.signBtn = Add<Button>(g, "signBtn");
        gm.redbagBtn = Add<Button>(g, "redbagBtn");
        gm.showRewardBtn = Add<Button>(g, "showRewardBtn");
        // The lucky card button is no GameManager field. The listener added after the panels are
        // built opens luckyCardPanel.
        var luckyCardBtn = Add<Button>(g, "luckyCardBtn");
        gm.combo5 = Add<Animation>(g, "combo5").gameObject;
        gm.combo6 = Add<Animation>(g, "combo6").gameObject;
        gm.combo7 = Add<Animation>(g, "combo7").gameObject;
        gm.combo8 = Add<Animation>(g, "combo8").gameObject;
        gm.arrive = Add<Animation>(g, "arrive").gameObject;
        gm.perfect = Add<Animation>(g, "perfect").gameObject;
        gm.scoreEffect = Add<ParticleSystem>(g, "scoreEffect").gameObject;
        // The tips view starts hidden and holds the resume question with its restart and resume
        // buttons.
        gm.tipsPanel = Go(g, "tipsPanel", false);
        Label(gm.tipsPanel.transform, "tips", "继续上次的游戏？");
        gm.restartBtn = Add<Button>(gm.tipsPanel.transform, "restartBtn");
        gm.resumeBtn = Add<Button>(gm.tipsPanel.transform, "resumeBtn");
        // The red bag view starts hidden. Of its children, only closeBtn is held by a field;
        // unopened, opened and their contents are known by name alone.
        gm.redbagObj = Go(g, "redbagObj", false);
        var unopened = Tr(gm.redbagObj.transform, "unopened");
        Add<Button>(unopened, "openBtn");
        var opened = Tr(gm.redbagObj.transform, "opened");
        Label(opened, "title", "恭喜过关");
        Label(opened, "tips", "过关红包");
        var amount = Tr(opened, "amount");
        Tr(amount, "bg");
        Label(amount, "unit", "获得");
        Label(amount, "money");
        Add<Button>(opened, "doubleBtn");
        gm.redbagCloseBtn = Add<Button>(gm.redbagObj.transform, "closeBtn");

        // One prefab per colour, each with an Image, a Star and a click trigger. The tint comes
        // from the bits of the index: Color(i % 2, i / 2 % 2, i / 4 % 2). For example, i = 0 gives
        // (0, 0, 0), i = 3 gives (1, 1, 0) and i = 4 gives (0, 0, 1).
        gm.starPrefabs = StarColours.Select((colour, i) =>
        {
            var star = Go(null, colour + "Star");
            star.AddComponent<Image>().color = new Color(i % 2, i / 2 % 2, i / 4 % 2);
            star.AddComponent<Star>();
            star.AddComponent<LongPressOrClickEventtrigger>();
            return star;
        }).ToArray();
        // One parentless ParticleSystem effect per colour, in the same order as StarColours.
        gm.starEffectPrefab = StarColours.Select(colour => Go(null, colour + "Effect").AddComponent<ParticleSystem>().gameObject).ToArray();
        gm.scorePre = Go(null, "score");
        Label(gm.scorePre.transform, "text");
        gm.bagPre = Go(null, "bag");
        gm.bagPre.AddComponent<Button>();

        // The order is fixed: redBagPanel takes index 4 and luckyCardPanel index 5, so reordering
        // this array rewires them. The other four panels are linked only by sitting under the
        // Canvas.
        var panels = new[] { ShowRewardPanel(c), OrchardPanel(c), LotteryPanel(c), SignPanel(c), RedBagPanel(c), LuckyCardPanel(c) };
        gm.redBagPanel = panels[4];
        gm.luckyCardPanel = panels[5];
        luckyCardBtn.onClick.AddListener(() => gm.luckyCardPanel.SetActive(true));

        // The dialog's box starts inactive and shows when DialogPanel.showDialog turns it on.
        var dialog = Go(c, "dialog").AddComponent<DialogPanel>();
        dialog.dialogObj = Go(dialog.transform, "box", false);
        dialog.messageText = Label(dialog.dialogObj.transform, "message");
        dialog.closeBtn = Add<Button>(dialog.dialogObj.transform, "closeBtn");

        // The audio object is a root outside the Canvas. It holds two separate AudioSources, so
        // PlayEffectAudio and PlayOtherEffectAudio go to different sources.
        var audio = Go(null, "Audio").AddComponent<AudioManager>();
        audio.effectSource = audio.gameObject.AddComponent<AudioSource>();
        audio.otherEffectSource = audio.gameObject.AddComponent<AudioSource>();
        // Each clip is 4410 mono samples at 44100 Hz, that is 0.1 seconds. AudioManager finds
        // clips by these names, "eliminate" and "show".
        audio.clips = new[] { "eliminate", "show" }.Select(clip => AudioClip.Create(clip, 4410, 1, 44100, false)).ToArray();
        return new[] { canvas, audio.gameObject };
    }

    /// <summary>
    /// Only preList is assigned to a field. The close buttons, the Button, the toggle Content and
    /// the hidden "show" view are known by name alone.
    /// </summary>
    static GameObject ShowRewardPanel(Transform canvas)
    {
        var panel = Go(canvas, "showRewardPanel", false).AddComponent<ShowRewardPanel>();
        var p = panel.transform;
        Add<Button>(p, "close");
        Add<Button>(p, "Button");
        // Content, a ToggleGroup, sits at Scroll View/Viewport/Content.
        Add<ToggleGroup>(Tr(Tr(p, "Scroll View"), "Viewport"), "Content");
        var show = Add<Image>(p, "show", false).transform;
        Tr(show, "light");
        Add<Image>(show, "star1");
        Add<Image>(show, "star2");
        Add<Image>(show, "reward");
        Add<Button>(show, "close");
        // Three reward item prefabs. Each holds N inactive pieces named piece1 to pieceN under bg,
        // so reward16 has piece1 to piece16. Each also has a hidden "cards" child with a count
        // label.
        panel.preList = new[] { 4, 16, 64 }.Select(pieces =>
        {
            var item = Go(null, "reward" + pieces);
            item.AddComponent<Toggle>();
            Add<Image>(item.transform, "check");
            var bg = Add<Image>(item.transform, "bg").transform;
            for (int i = 1; i <= pieces; i++) Add<Image>(bg, "piece" + i, false);
            Label(Tr(item.transform, "cards", false), "count");
            return item;
        }).ToArray();
        return panel.gameObject;
    }

    /// <summary>
    /// The sub-views first, nofirst, showReward, convert and rule all start hidden. Their texts and
    /// buttons are held in the panel's fields.
    /// </summary>
    static GameObject OrchardPanel(Transform canvas)
    {
        var panel = Go(canvas, "orchardPanel", false).AddComponent<OrchardPanel>();
        var p = panel.transform;
        panel.countText = Label(p, "countText");
        panel.convertBtn = Add<Button>(p, "convertBtn");
        panel.closeBtn = Add<Button>(p, "closeBtn");
        panel.ruleBtn = Add<Button>(p, "ruleBtn");
        panel.firstObj = Go(p, "first", false);
        Label(panel.firstObj.transform, "tips", "首次收获");
        panel.firstGaintext = Label(panel.firstObj.transform, "firstGaintext");
        panel.nofirstObj = Go(p, "nofirst", false);
        panel.nofirstGaintext = Label(panel.nofirstObj.transform, "nofirstGaintext");
        panel.remainTimeText = Label(panel.nofirstObj.transform, "remainTimeText");
        // The three state buttons (get reward, watering, wait) start hidden, as do the sub-views.
        panel.getRewardBtn = Add<Button>(p, "getRewardBtn", false);
        panel.wateringBtn = Add<Button>(p, "wateringBtn", false);
        panel.waitBtn = Add<Button>(p, "waitBtn", false);
        panel.waitTimeText = Label(panel.waitBtn.transform, "waitTimeText");
        panel.showRewardObj = Go(p, "showReward", false);
        panel.rewardCountText = Label(panel.showRewardObj.transform, "rewardCountText");
        panel.rewardBackBtn = Add<Button>(panel.showRewardObj.transform, "rewardBackBtn");
        panel.convertObj = Go(p, "convert", false);
        Label(panel.convertObj.transform, "tips", "用果实兑换卡片");
        panel.convBtn = Add<Button>(panel.convertObj.transform, "convBtn");
        panel.convertCloseBtn = Add<Button>(panel.convertObj.transform, "convertCloseBtn");
        panel.ruleObj = Go(p, "rule", false);
        Label(panel.ruleObj.transform, "text", "浇水可以缩短果实成熟的时间，成熟后看视频收获果实。");
        panel.ruleCloseBtn = Add<Button>(panel.ruleObj.transform, "ruleCloseBtn");
        return panel.gameObject;
    }

    static GameObject LotteryPanel(Transform canvas)
    {
        var panel = Go(canvas, "lotteryPanel", false).AddComponent<LotteryPanel>();
        var p = panel.transform;
        // closeBtbn is the field name as it stands, holding the "close" button.
        panel.closeBtbn = Add<Button>(p, "close");
        panel.rewardBtn = Add<Button>(p, "rewardBtn");
        panel.contentRect = (RectTransform)Tr(p, "Content");
        panel.rewardObj = Go(p, "reward", false);
        panel.rewardImage = Add<Image>(panel.rewardObj.transform, "rewardImage");
        panel.rewardText = Label(panel.rewardObj.transform, "rewardText");
        panel.doubleBtn = Add<Button>(panel.rewardObj.transform, "doubleBtn");
        panel.closeRewardBtn = Add<Button>(panel.rewardObj.transform, "closeRewardBtn");
        // The prize prefab is a parentless template holding an icon, a title and a desc.
        panel.rewardPre = Go(null, "prize");
        Add<Image>(panel.rewardPre.transform, "icon");
        Label(panel.rewardPre.transform, "title");
        Label(panel.rewardPre.transform, "desc");
        return panel.gameObject;
    }

    static GameObject SignPanel(Transform canvas)
    {
        var panel = Go(canvas, "signPanel", false).AddComponent<SignPanel>();
        var p = panel.transform;
        // Seven day objects named "0" to "6". Their labels count from one, so day "0" reads "第1天"
        // and day "6" reads "第7天".
        panel.daysObj = Enumerable.Range(0, 7).Select(i =>
        {
            var day = Add<Image>(p, i.ToString()).transform;
            Label(day, "day", "第" + (i + 1) + "天");
            Add<Image>(day, "icon");
            Label(day, "award");
            Label(day, "double");
            Label(day, "signed", "已签到");
            return day.gameObject;
        }).ToArray();
        panel.getRewardBtn = Add<Button>(p, "getRewardBtn");
        panel.closeBtn = Add<Button>(p, "closeBtn");
        panel.inviteBtn = Add<Button>(p, "inviteBtn", false);
        panel.rewardObj = Go(p, "reward", false);
        panel.doubleBtn = Add<Button>(panel.rewardObj.transform, "doubleBtn");
        panel.rewardCloseBtn = Add<Button>(panel.rewardObj.transform, "rewardCloseBtn");
        // Two status sprites, named "day" and "today", and four colours for the panel to pick
        // from.
        panel.statusSprite = new[] { new Sprite { name = "day" }, new Sprite { name = "today" } };
        panel.colorList = new[] { new Color32(120, 80, 40, 255), new Color32(160, 120, 80, 255), new Color32(255, 255, 255, 255), new Color32(255, 230, 160, 255) };
        return panel.gameObject;
    }

    /// <summary>
    /// The three views oneunopen, oneopen and fourbag start hidden. Only the buttons and bag
    /// objects are held by fields; the amount labels are known by name.
    /// </summary>
    static GameObject RedBagPanel(Transform canvas)
    {
        var panel = Go(canvas, "redbagPanel", false).AddComponent<RedBagPanel>();
        var p = panel.transform;
        panel.oneunopenObj = Go(p, "oneunopen", false);
        panel.openBtn = Add<Button>(panel.oneunopenObj.transform, "openBtn");
        panel.closeBtn = Add<Button>(panel.oneunopenObj.transform, "closeBtn");
        panel.oneopenObj = Go(p, "oneopen", false);
        Label(panel.oneopenObj.transform, "title", "今日红包");
        panel.close1Btn = Add<Button>(panel.oneopenObj.transform, "close1Btn");
        var amount = Tr(panel.oneopenObj.transform, "amount");
        Tr(amount, "bg");
        Label(amount, "unit", "获得");
        Label(amount, "money");
        panel.openFourBtn = Add<Button>(panel.oneopenObj.transform, "openFourBtn");
        panel.fourbagObj = Go(p, "fourbag", false);
        // Four bags named bag0 to bag3. Each has an open button and a hidden prize holding a tip,
        // a money label and a "double" object.
        panel.redbagList = Enumerable.Range(0, 4).Select(i =>
        {
            var bag = Tr(panel.fourbagObj.transform, "bag" + i);
            Add<Button>(bag, "openBtn");
            var prize = Tr(bag, "prize", false);
            Label(prize, "tips", "获得");
            Label(prize, "money");
            // The "double" object carries both a Button and a Text on the same GameObject.
            Add<Button>(prize, "double").gameObject.AddComponent<Text>();
            return bag.gameObject;
        }).ToArray();
        panel.close2Btn = Add<Button>(panel.fourbagObj.transform, "close2Btn");
        return panel.gameObject;
    }

    /// <summary>
    /// Six cards named "1" to "6", each with a cardState. Cards 4 to 6 also get a "video" image.
    /// </summary>
    static GameObject LuckyCardPanel(Transform canvas)
    {
        var panel = Go(canvas, "luckyCardPanel", false).AddComponent<LuckyCardPanel>();
        var p = panel.transform;
        Add<Button>(p, "close");
        Add<Image>(Tr(p, "title"), "flower");
        Tr(p, "light");
        var show = Add<Image>(p, "show").transform;
        // The show view is active but scaled to zero, so it stays invisible until something scales
        // it up; showRed starts the same way.
        show.localScale = Vector3.zero;
        Tr(show, "light");
        Add<Image>(show, "star1");
        Add<Image>(show, "star2");
        Label(show, "title");
        Label(show, "des");
        Add<Image>(p, "showRed").transform.localScale = Vector3.zero;
        Add<Button>(p, "reward");
        var cards = Enumerable.Range(1, 6).Select(i =>
        {
            var card = Add<Button>(p, i.ToString()).gameObject;
            card.AddComponent<cardState>();
            var face = Tr(card.transform, "face");
            Add<Image>(face, "icon");
            Label(face, "title");
            Label(face, "desc");
            Add<Image>(card.transform, "back");
            if (i > 3) Add<Image>(card.transform, "video");
            return card;
        }).ToArray();
        // Take(3) gives cards "1" to "3" to freeCardList, and Skip(3) gives cards "4" to "6" to
        // videoCardLiat.
        panel.freeCardList = cards.Take(3).ToArray();
        panel.videoCardLiat = cards.Skip(3).ToArray();
        return panel.gameObject;
    }

    /// <summary>The test scene: a row of boxes that the mask walks, the input and the toast button.</summary>
    public static GameObject[] Test()
    {
        // The root must be named "test": the Android toast in the stubs finds this object with
        // GameObject.Find("test") to send it "FromAndroid".
        var t = Go(null, "test").AddComponent<test>();
        t.boxList = Enumerable.Range(0, 5).Select(i =>
        {
            var box = (RectTransform)Tr(t.transform, "box" + i);
            // Box i sits at x = 100 * i, so box0 is at 0 and box4 is at 400.
            box.localPosition = new Vector3(100 * i, 0);
            return box;
        }).ToArray();
        var mask = Add<Image>(t.transform, "mask");
        // The sprite spans the whole 100 by 100 texture, with its pivot in the centre.
        mask.sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
        t.mask = (RectTransform)mask.transform;
        t.btn = Add<Button>(t.transform, "btn");
        t.btn1 = Add<Button>(t.transform, "btn1");
        t.btnn = Add<Button>(t.transform, "btnn");
        t.input = Add<InputField>(t.transform, "input");
        t.text = Label(t.transform, "text");
        return new[] { t.gameObject };
    }

    public static GameObject[] Test111()
    {
        // A single root carrying test111, with no fields wired.
        return new[] { Go(null, "test111").AddComponent<test111>().gameObject };
    }
}

/*
 * xUnit facts that play the orchard, lottery, sign-in, red envelope, reward picker and lucky card
 * panels through a Play. Each fact clicks UI objects by hierarchy path and then checks label text,
 * whether objects are shown, the dialog message and the count of ads taken from the log. Every
 * Play uses its own PlayerPrefs file, so no saved progress carries from one fact to the next.
 * Inside a fact, state carries across closing and reopening a panel, and across Play.Launch, which
 * restarts the scene on the same prefs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 6 to 11, the status branches they rest on, and a failed server answer.</summary>
public class PanelTests
{
    /// <summary>
    /// Prefix of the reward picker's list items, which are named by number, so Content + "9" is
    /// item 9 and Content + "2/bg" is a child of item 2.
    /// </summary>
    const string Content = "Canvas/showRewardPanel/Scroll View/Viewport/Content/";

    [Fact]
    public void Orchard_first_harvest_then_a_wait_then_watering_cuts_the_time()
    {
        // Disposing the Play unhooks its log handler, resets the engine and deletes its prefs
        // file, so every fact starts from an empty save.
        using var play = new Play();
        // The number after a path is how long Engine.Run is given after the click, so a panel that
        // waits on a server answer gets that time before the checks.
        play.Click("Canvas/game/gardenBtn", 1);
        Assert.Equal("100", play.Text("Canvas/orchardPanel/first/firstGaintext"));
        play.Click("Canvas/orchardPanel/getRewardBtn", 2);
        Assert.Equal("+100", play.Text("Canvas/orchardPanel/showReward/rewardCountText"));
        Assert.Equal("100", play.Text("Canvas/orchardPanel/countText"));
        Assert.Equal("120", play.Text("Canvas/orchardPanel/nofirst/nofirstGaintext"));
        // The first harvest starts a wait that reads half an hour minus the few seconds already
        // run, so the pattern accepts anything from 00:29:50 to 00:29:59.
        Assert.Matches("^00:29:5[0-9]$", play.Text("Canvas/orchardPanel/nofirst/remainTimeText"));
        Assert.True(play.Shown("Canvas/orchardPanel/waitBtn"));
        // The wait button's own timer is expected to be within its first five seconds, from 00:00
        // to 00:04.
        Assert.Matches("^00:0[0-4]$", play.Text("Canvas/orchardPanel/waitBtn/waitTimeText"));
        play.Click("Canvas/orchardPanel/showReward/rewardBackBtn", 5);
        play.Click("Canvas/orchardPanel/wateringBtn", 2);
        // Watering is expected to bring the remaining time from about 29 minutes down to 19 or 20,
        // with any seconds.
        Assert.Matches("^00:(19|20):[0-5][0-9]$", play.Text("Canvas/orchardPanel/nofirst/remainTimeText"));
        Assert.True(play.Shown("Canvas/orchardPanel/waitBtn"));
        play.Click("Canvas/orchardPanel/ruleBtn");
        Assert.True(play.Shown("Canvas/orchardPanel/rule"));
        play.Click("Canvas/orchardPanel/rule/ruleCloseBtn");
        play.Click("Canvas/orchardPanel/convertBtn", 0.5f);
        play.Click("Canvas/orchardPanel/convert/convBtn", 2);
        // Converting the 100 harvested fruit brings the count back to 0, which is asserted next.
        Assert.Equal("兑换成功，获得1张卡片", play.Dialog);
        Assert.Equal("0", play.Text("Canvas/orchardPanel/countText"));
        play.Click("Canvas/orchardPanel/closeBtn");
        // Closing the orchard is expected to leave the canvas scaler matching fully on height, a
        // value of 1.
        Assert.Equal(1f, play.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight);
    }

    [Fact]
    public void Lottery_draws_after_an_ad_and_doubles_and_a_reopen_lists_the_prizes_once()
    {
        using var play = new Play();
        play.Click("Canvas/game/lotteryBtn", 1);
        // The six children are the listed prizes; the same count after reopening, asserted below,
        // shows the list is not added a second time.
        Assert.Equal(6, play.Find("Canvas/lotteryPanel/Content").transform.childCount);
        play.Click("Canvas/lotteryPanel/rewardBtn", 2);
        Assert.Equal("橘子10个", play.Text("Canvas/lotteryPanel/reward/rewardText"));
        play.Click("Canvas/lotteryPanel/reward/doubleBtn", 2);
        Assert.Equal("翻倍成功，获得20个橘子", play.Dialog);
        Assert.False(play.Shown("Canvas/lotteryPanel/reward"));
        play.Click("Canvas/lotteryPanel/close");
        play.Click("Canvas/game/lotteryBtn", 1);
        Assert.Equal(6, play.Find("Canvas/lotteryPanel/Content").transform.childCount);
    }

    [Fact]
    public void With_nothing_left_the_lottery_and_the_orchard_convert_say_so_without_an_ad()
    {
        using var play = new Play();
        play.Click("Canvas/game/lotteryBtn", 1);
        // Three draws are used first, so the fourth click meets the no-draws-left branch.
        for (int i = 0; i < 3; i++) play.Click("Canvas/lotteryPanel/rewardBtn", 2);
        // Ads counts matching log lines, so a snapshot taken here lets the last assertion show
        // that neither the refused fourth draw nor the refused convert played an ad.
        int ads = play.Ads;
        play.Click("Canvas/lotteryPanel/rewardBtn", 2);
        Assert.Equal("今天没有次数了，请明天再来！", play.Dialog);

        play.Click("Canvas/game/gardenBtn", 1);
        play.Click("Canvas/orchardPanel/convertBtn", 0.5f);
        play.Click("Canvas/orchardPanel/convert/convBtn", 2);
        // The orchard count is still 0 in this fresh save, so converting is refused.
        Assert.Equal("果实数量不够！", play.Dialog);
        // The convert sub-panel is closed after the refusal instead of being left open.
        Assert.False(play.Shown("Canvas/orchardPanel/convert"));
        Assert.Equal(ads, play.Ads);
    }

    [Fact]
    public void Sign_in_signs_today_after_an_ad_on_opening_then_doubles()
    {
        using var play = new Play();
        // Opening the panel is what signs today in, after an ad, so the today slot already shows
        // its award and the doubling label.
        play.Click("Canvas/game/signBtn", 2);
        Assert.Equal("1元", play.Text("Canvas/signPanel/today/award"));
        Assert.Equal("点击翻倍", play.Text("Canvas/signPanel/today/double"));
        Assert.Equal("未签到", play.Text("Canvas/signPanel/1/award"));
        play.Click("Canvas/signPanel/getRewardBtn", 2);
        Assert.Equal("翻倍成功，获得2元", play.Dialog);
        Assert.Equal("已翻倍", play.Text("Canvas/signPanel/today/double"));
        Assert.False(play.Shown("Canvas/signPanel/getRewardBtn"));
        Assert.True(play.Shown("Canvas/signPanel/inviteBtn"));
    }

    [Fact]
    public void Sign_in_reopened_shows_signed_then_doubled_without_another_ad()
    {
        using var play = new Play();
        play.Click("Canvas/game/signBtn", 2);
        play.Click("Canvas/signPanel/closeBtn");
        int ads = play.Ads;
        play.Click("Canvas/game/signBtn", 2);
        // Reopening after signing today plays no second ad; the equal count shows this.
        Assert.Equal(ads, play.Ads);
        Assert.Equal("点击翻倍", play.Text("Canvas/signPanel/today/double"));
        Assert.True(play.Shown("Canvas/signPanel/getRewardBtn"));
        play.Click("Canvas/signPanel/getRewardBtn", 2);
        play.Click("Canvas/signPanel/closeBtn");
        play.Click("Canvas/game/signBtn", 2);
        // A third opening, after the doubling, shows today as signed and doubled and hides the
        // doubling button.
        Assert.Equal("已翻倍", play.Text("Canvas/signPanel/today/double"));
        Assert.True(play.Shown("Canvas/signPanel/today/signed"));
        Assert.False(play.Shown("Canvas/signPanel/getRewardBtn"));
    }

    [Fact]
    public void Red_envelopes_open_today_then_four_that_open_and_double_once()
    {
        using var play = new Play();
        play.Click("Canvas/game/redbagBtn", 1);
        Assert.True(play.Shown("Canvas/redbagPanel/oneunopen"));
        play.Click("Canvas/redbagPanel/oneunopen/openBtn", 2);
        Assert.Equal("2元", play.Text("Canvas/redbagPanel/oneopen/amount/money"));
        play.Click("Canvas/redbagPanel/oneopen/openFourBtn", 1);
        play.Click("Canvas/redbagPanel/fourbag/1/openBtn", 2);
        Assert.Equal("1元", play.Text("Canvas/redbagPanel/fourbag/1/prize/money"));
        Assert.Equal("点击翻倍", play.Text("Canvas/redbagPanel/fourbag/1/prize/double"));
        play.Click("Canvas/redbagPanel/fourbag/1/prize/double", 2);
        Assert.Equal("2元", play.Text("Canvas/redbagPanel/fourbag/1/prize/money"));
        Assert.Equal("已翻倍", play.Text("Canvas/redbagPanel/fourbag/1/prize/double"));
        // Engine.Click returns false when there is nothing to click, so a slot that was already
        // doubled can't be doubled again.
        Assert.False(Engine.Click(play.Find("Canvas/redbagPanel/fourbag/1/prize/double")));
    }

    [Fact]
    public void Red_envelopes_reopened_show_each_slot_by_its_status()
    {
        using var play = new Play();
        play.Click("Canvas/game/redbagBtn", 1);
        play.Click("Canvas/redbagPanel/oneunopen/openBtn", 2);
        play.Click("Canvas/redbagPanel/oneopen/close1Btn");
        play.Click("Canvas/game/redbagBtn", 1);
        // After today's envelope is open, reopening the panel goes straight to the four envelopes.
        Assert.True(play.Shown("Canvas/redbagPanel/fourbag"));
        Assert.False(play.Shown("Canvas/redbagPanel/oneunopen"));
        play.Click("Canvas/redbagPanel/fourbag/close2Btn");
        play.Click("Canvas/game/redbagBtn", 1);
        int ads = play.Ads;
        play.Click("Canvas/redbagPanel/fourbag/1/openBtn", 2);
        play.Click("Canvas/redbagPanel/fourbag/2/openBtn", 2);
        play.Click("Canvas/redbagPanel/fourbag/1/prize/double", 2);
        // Two opens and one doubling add three to the snapshot, one ad each.
        Assert.Equal(ads + 3, play.Ads);
        play.Click("Canvas/redbagPanel/fourbag/close2Btn");
        play.Click("Canvas/game/redbagBtn", 1);
        Assert.Equal("2元", play.Text("Canvas/redbagPanel/fourbag/2/prize/money"));
        // Screen gives a text rendering of the slot; slot 1 shows its doubled label with a
        // disabled button, while slot 2 was opened but not doubled, so its button still offers
        // doubling.
        Assert.Contains("\"已翻倍\"", play.Screen("Canvas/redbagPanel/fourbag/1"));
        Assert.Contains("[button disabled]", play.Screen("Canvas/redbagPanel/fourbag/1"));
        Assert.Contains("[button] \"点击翻倍\"", play.Screen("Canvas/redbagPanel/fourbag/2"));
        // Slot 3 was never opened, so its prize is hidden.
        Assert.False(play.Shown("Canvas/redbagPanel/fourbag/3/prize"));
        play.Click("Canvas/redbagPanel/fourbag/2/prize/double", 2);
        Assert.Equal(ads + 4, play.Ads);
    }

    [Fact]
    public void Reward_picker_lists_saves_the_choice_and_first_claim_signs_in_with_wechat()
    {
        // The Recorder passes each request on to the shared server and keeps its route and query,
        // so the fact can check exactly what the picker sent.
        using var recorder = new Play.Recorder();
        using var play = new Play(serverUrl: recorder.Url);
        play.Click("Canvas/game/showRewardBtn", 1);
        // With nothing saved, item 9 is the selected toggle.
        Assert.True(play.Find(Content + "9").GetComponent<Toggle>().isOn);
        Assert.True(play.Shown(Content + "9/cards"));
        Assert.Equal(16, play.Find(Content + "2/bg").transform.childCount);
        play.Click(Content + "2", 1);
        // Clicking item 2 sets the selection in ApplicationData and turns item 9's toggle off.
        Assert.Equal(2, Singleton<ApplicationData>.Instance.SELECT_REWARDINT);
        Assert.False(play.Find(Content + "9").GetComponent<Toggle>().isOn);
        // The first claim with the button logs in, shown by the dialog asserted next.
        play.Click("Canvas/showRewardPanel/Button", 2);
        Assert.Equal("登陆成功！", play.Dialog);
        play.Click("Canvas/showRewardPanel/close");
        Assert.False(play.Shown("Canvas/showRewardPanel"));

        // Launch restarts the scene on the same prefs, so item 2 coming back selected shows the
        // choice was saved.
        play.Launch();
        play.Click("Canvas/game/showRewardBtn", 1);
        Assert.True(play.Find(Content + "2").GetComponent<Toggle>().isOn);
        // Only requests made after this count are compared, so requests sent while the panel
        // opened don't count.
        int sent = recorder.Sent("tuixy/select").Length;
        play.Click(Content + "1", 1);
        // Choosing item 1 sends exactly one select request carrying the user's UID and type=1.
        Assert.Equal(new[] { "tuixy/select?uid=" + Singleton<ApplicationData>.Instance.UID + "&type=1" }, recorder.Sent("tuixy/select").Skip(sent));
    }

    [Fact]
    public void Reward_claims_follow_the_status_the_server_gives()
    {
        using var play = new Play();
        play.Click("Canvas/game/showRewardBtn", 1);
        // This first click logs in, and the claims below then go by the status the server returns
        // for each item.
        play.Click("Canvas/showRewardPanel/Button", 2);
        play.Click(Content + "1", 1);
        play.Click("Canvas/showRewardPanel/Button", 1);
        Assert.True(play.Shown("Canvas/showRewardPanel/show"));
        // Item 1 is claimable, so the show view opens with a sprite set on its reward image.
        Assert.NotNull(play.Find("Canvas/showRewardPanel/show/reward").GetComponent<Image>().sprite);
        play.Click("Canvas/showRewardPanel/show/close", 1);
        Assert.False(play.Shown("Canvas/showRewardPanel/show"));
        play.Click(Content + "3", 1);
        play.Click("Canvas/showRewardPanel/Button", 1);
        Assert.Equal("碎片还未集齐哦！", play.Dialog);
        play.Click(Content + "2", 1);
        play.Click("Canvas/showRewardPanel/Button", 3);
        Assert.Equal("兑换成功！", play.Dialog);
        play.Click("Canvas/showRewardPanel/Button", 1);
        // Claiming item 2 a second time gets the already-claimed message instead of another
        // success.
        Assert.Equal("已经兑换过了", play.Dialog);
    }

    [Fact]
    public void Lucky_cards_turn_free_and_after_an_ad_and_closing_turns_the_rest()
    {
        using var play = new Play();
        play.Click("Canvas/game/luckyCardBtn", 1);
        // The first card turns with no ad and little wait; the second needs the longer wait for
        // its ad.
        play.Click("Canvas/luckyCardPanel/1", 0.5f);
        play.Click("Canvas/luckyCardPanel/2", 3);
        Assert.Equal("金卡", play.Text("Canvas/luckyCardPanel/1/face/title"));
        // The show view repeats the title of the card just turned.
        Assert.Equal("金卡", play.Text("Canvas/luckyCardPanel/show/title"));
        play.Click("Canvas/luckyCardPanel/4", 4);
        Assert.Equal("银卡", play.Text("Canvas/luckyCardPanel/4/face/title"));
        // Closing turns every card still face down, so cards 2 and 6 get titles without being
        // clicked.
        play.Click("Canvas/luckyCardPanel/close", 0.5f);
        Assert.Equal("铜卡", play.Text("Canvas/luckyCardPanel/2/face/title"));
        Assert.Equal("寿卡", play.Text("Canvas/luckyCardPanel/6/face/title"));
        play.Wait(3);
        Assert.False(play.Shown("Canvas/luckyCardPanel"));
        // Opened from the game button, the panel hides after closing and the level text stays at
        // 1.
        Assert.Equal("关卡   1", play.Text("Canvas/game/levelText"));

        play.Click("Canvas/game/luckyCardBtn", 1);
        // After the first visit, the reward button leads on to the reward picker.
        play.Click("Canvas/luckyCardPanel/reward", 1);
        Assert.True(play.Shown("Canvas/showRewardPanel"));
    }

    [Fact]
    public void Lucky_cards_opened_from_the_game_go_on_to_the_next_level()
    {
        using var play = new Play();
        play.Click("Canvas/game/luckyCardBtn", 1);
        // Init(true) opens the cards as from a finished level, so closing hides the panel and
        // raises the level text to 2.
        MonoSingleton<LuckyCardPanel>.Instance.Init(true);
        play.Click("Canvas/luckyCardPanel/close", 4);
        Assert.False(play.Shown("Canvas/luckyCardPanel"));
        Assert.Equal("关卡   2", play.Text("Canvas/game/levelText"));

        play.Click("Canvas/game/luckyCardBtn", 1);
        MonoSingleton<LuckyCardPanel>.Instance.Init(true);
        // Turning all six cards before closing still moves on one level, from 2 to 3.
        for (int card = 1; card <= 6; card++) play.Click("Canvas/luckyCardPanel/" + card, 4);
        play.Click("Canvas/luckyCardPanel/close", 4);
        Assert.False(play.Shown("Canvas/luckyCardPanel"));
        Assert.Equal("关卡   3", play.Text("Canvas/game/levelText"));
    }

    [Fact]
    public void A_failed_server_answer_is_logged_and_switches_no_view()
    {
        // The server URL is port 1 on the loopback address; the error is already in the log once
        // the constructor's Launch has run.
        using var play = new Play(serverUrl: "http://127.0.0.1:1/");
        Assert.Contains("APIRquest Error", play.Logs);
        play.Click("Canvas/game/redbagBtn", 1);
        Assert.False(play.Shown("Canvas/redbagPanel/oneunopen"));
        Assert.False(play.Shown("Canvas/redbagPanel/fourbag"));
        play.Click("Canvas/game/lotteryBtn", 1);
        // With no server answer the lottery list gets no prize entries at all.
        Assert.Equal(0, play.Find("Canvas/lotteryPanel/Content").transform.childCount);
    }
}

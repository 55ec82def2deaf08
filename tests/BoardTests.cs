/*
 * Each test builds a `Play` in a `using` block, so it is disposed when the test ends. The test
 * paints every cell with a colour chosen from column and row, taps or clicks by position or object
 * path, and checks the result. Results are read from the scene's texts and animations and from
 * `Play`'s views of the board and logs. Score, level and uid are also read from the shared
 * `ApplicationData` singleton, where a test can set the level directly before a relaunch. From the
 * asserted numbers, popping a group of n stars scores 5·n², so 2 stars give 20 and 5 give 125.
 */
using UnityEngine;
using Xunit;

/// <summary>Jobs 1 to 5 and the board's rules.</summary>
public class BoardTests
{
    /// <summary>
    /// Every test reads and writes this one shared instance, so values left by a previous `Launch`
    /// carry into the next within a test.
    /// </summary>
    static ApplicationData Data => Singleton<ApplicationData>.Instance;

    /// <summary>No two neighbours share a colour.</summary>
    static int Checkered(int column, int row) => 1 + (column + row) % 2;

    [Fact]
    public void Launch_signs_in_and_a_relaunch_keeps_the_uid()
    {
        using var play = new Play();
        var uid = Data.UID;
        // The uid is checked as an all-digit string before the relaunch, and the relaunch must
        // hand back the same string.
        Assert.Matches("^[0-9]+$", uid);
        play.Launch();
        Assert.Equal(uid, Data.UID);
    }

    [Fact]
    public void First_launch_deals_level_one_and_a_relaunch_with_a_score_offers_resume()
    {
        using var play = new Play();
        Assert.False(play.Shown("Canvas/game/tipsPanel"));
        Assert.Equal("关卡   1", play.Text("Canvas/game/levelText"));
        Assert.Equal("目标   800", play.Text("Canvas/game/tarScoreText"));
        Assert.Equal(100, play.Stars.Length);
        // Column 0 holds a colour-0 pair at rows 0–1 and column 9 a colour-3 pair, so tapping
        // (0,0) pops two stars for 5·2² = 20 points.
        play.Paint((i, j) => i == 0 && j < 2 ? 0 : i == 9 && j < 2 ? 3 : Checkered(i, j));
        play.Tap(0, 0);
        // The level is set directly, so the following relaunch resumes at level 2 with the 20
        // points kept, and its target shows 1650.
        Data.CURRENT_LEVEL = 2;

        play.Launch();
        Assert.True(play.Shown("Canvas/game/tipsPanel"));
        play.Click("Canvas/game/tipsPanel/resumeBtn");
        Assert.False(play.Shown("Canvas/game/tipsPanel"));
        Assert.Equal("20", play.Text("Canvas/game/curScoreText"));
        Assert.Equal("目标   1650", play.Text("Canvas/game/tarScoreText"));
        Assert.Equal(100, play.Stars.Length);

        play.Launch();
        play.Click("Canvas/game/tipsPanel/restartBtn");
        // Restart puts score and level back to 0 and 1, whatever the resumed state was.
        Assert.Equal((0, 1), (Data.SCORE, Data.CURRENT_LEVEL));
        Assert.Equal("关卡   1", play.Text("Canvas/game/levelText"));
    }

    [Fact]
    public void Tapping_a_group_pops_it_and_drops_the_stars_above_while_a_lone_star_stays()
    {
        using var play = new Play();
        play.Paint((i, j) => i == 0 && j < 3 ? 0 : i == 9 && j < 2 ? 3 : Checkered(i, j));
        // (5,5) has no same-coloured neighbour, so the tap changes neither score nor star count.
        play.Tap(5, 5);
        Assert.Equal((0, 100), (Data.SCORE, play.Stars.Length));

        play.Tap(0, 1);
        // Rows 0–2 of column 0 are one three-star group: 5·3² = 45 points, and 100 − 3 = 97 stars
        // remain.
        Assert.Equal((45, 97), (Data.SCORE, play.Stars.Length));
        Assert.Equal("45", play.Text("Canvas/game/curScoreText"));
        // The slider shows score over target: 45 / 800 on level 1.
        Assert.Equal(45f / 800, play.Find("Canvas/game/slider").GetComponent<UnityEngine.UI.Slider>().value, 4);
        // Column 0 held red, red, red, then blue and green in turn: the rest fell three rows.
        Assert.Equal("bgbgbgb...", Column(play, 0));
    }

    static string Column(Play play, int column)
    {
        var s = "";
        // Row 0 is read from `Board`'s last line upward, skipping two leading characters; '.'
        // marks an empty cell.
        for (int row = 0; row < 10; row++) s += play.Board[9 - row][2 + column];
        return s;
    }

    [Fact]
    public void Group_size_sets_score_and_combo_until_the_target_shows_arrive_instead()
    {
        using var play = new Play();
        // Columns 0, 2, 4 and 6 get colour-0 groups of 5, 6, 7 and 8 stars, and column 8 gets a
        // colour-3 pair.
        play.Paint((i, j) => i % 2 == 0 && i < 8 && j < 5 + i / 2 ? 0 : i == 8 && j < 2 ? 3 : Checkered(i, j));
        string[] combos = { "combo5", "combo6", "combo7", "combo8", "arrive" };
        string Playing() => string.Join(",", System.Array.FindAll(combos, c => play.Find("Canvas/game/" + c).GetComponent<Animation>().isPlaying));

        play.Tap(8, 0, 0.1f);
        // A pair scores 20 but plays no combo animation; from five stars up, the combo matching
        // the size plays.
        Assert.Equal((20, ""), (Data.SCORE, Playing()));
        play.Wait(3);
        play.Tap(0, 0, 0.1f);
        Assert.Equal((20 + 5 * 25, "combo5"), (Data.SCORE, Playing()));
        play.Wait(3);
        play.Tap(2, 0, 0.1f);
        Assert.Equal((145 + 6 * 30, "combo6"), (Data.SCORE, Playing()));
        play.Wait(3);
        play.Tap(4, 0, 0.1f);
        Assert.Equal((325 + 7 * 35, "combo7"), (Data.SCORE, Playing()));
        play.Wait(3);
        // At 570 the level-1 target of 800 is not reached yet, so no bag is on the grid.
        Assert.Null(play.Find("Canvas/game/grid/bag(Clone)"));
        play.Tap(6, 0, 0.1f);
        // The eight-star group lifts the score to 890, past 800, so "arrive" plays instead of
        // combo8 and the bag appears.
        Assert.Equal((570 + 8 * 40, "arrive"), (Data.SCORE, Playing()));
        Assert.True(play.Shown("Canvas/game/grid/bag(Clone)"));
    }

    [Fact]
    public void An_emptied_column_closes_up_and_eight_or_more_plays_combo8()
    {
        using var play = new Play();
        // All ten stars of column 0 share colour 0, so one tap empties the column for 5·10² = 500
        // points.
        play.Paint((i, j) => i == 0 ? 0 : i == 9 && j < 2 ? 3 : Checkered(i, j));
        var secondColumn = Column(play, 1);
        play.Tap(0, 4, 0.1f);
        Assert.True(play.Find("Canvas/game/combo8").GetComponent<Animation>().isPlaying);
        play.Wait(3);
        Assert.Equal(10 * 50, Data.SCORE);
        // Once column 0 is empty, every column shifts left one place, which leaves column 9 empty.
        Assert.Equal(secondColumn, Column(play, 0));
        Assert.Equal("..........", Column(play, 9));
    }

    [Fact]
    public void Clearing_the_board_past_the_target_gives_the_pass_red_packet_and_the_next_level()
    {
        using var play = new Play();
        // One colour everywhere makes the whole board a single group, enough to pass level 1 at
        // once.
        play.Paint((i, j) => 0);
        play.Tap(0, 0, 20);
        Assert.True(play.Shown("Canvas/game/redbagObj/unopened/openBtn"));
        Assert.Equal("关卡   2", play.Text("Canvas/game/levelText"));
        Assert.Equal("目标   1650", play.Text("Canvas/game/tarScoreText"));
        Assert.Equal(100, play.Stars.Length);
    }

    [Fact]
    public void With_no_pair_left_under_the_target_the_leftovers_clear_and_game_over_offers_a_restart()
    {
        using var play = new Play();
        // After the pair pops, the stars above drop two rows, which keeps the checkerboard parity,
        // so no pair is left.
        play.Paint((i, j) => i == 0 && j < 2 ? 0 : Checkered(i, j));
        play.Tap(0, 0, 15);
        Assert.Empty(play.Stars);
        Assert.False(play.Shown("Canvas/game/redbagObj"));
        Assert.Equal("关卡   1", play.Text("Canvas/game/levelText"));
        play.Click("Canvas/game/tipsPanel/restartBtn");
        Assert.Equal((0, 100), (Data.SCORE, play.Stars.Length));
        Assert.False(play.Shown("Canvas/game/tipsPanel"));
    }

    [Fact]
    public void The_bag_opens_the_pass_red_packet_after_an_ad_and_doubles_it_after_another()
    {
        using var play = new Play();
        // Columns 0–4 form one 50-star group, far past the target, so the bag appears after the
        // tap.
        play.Paint((i, j) => i < 5 ? 0 : i == 9 && j < 2 ? 3 : Checkered(i, j));
        play.Tap(0, 0, 8);
        play.Click("Canvas/game/grid/bag(Clone)");
        Assert.Null(play.Find("Canvas/game/grid/bag(Clone)"));
        play.Click("Canvas/game/redbagObj/unopened/openBtn", 2);
        Assert.Contains("[ad] express reward ad playing", play.Logs);
        Assert.False(play.Shown("Canvas/game/redbagObj/unopened"));
        Assert.Equal("2元", play.Text("Canvas/game/redbagObj/opened/amount/money"));
        play.Click("Canvas/game/redbagObj/opened/doubleBtn", 2);
        Assert.Contains("[phone] video 2 playing for 2", play.Logs);
        Assert.Equal("翻倍成功，共获得4元", play.Dialog);
        Assert.False(play.Shown("Canvas/game/redbagObj"));

        // Each open and each double costs one more ad on the second pass, counted from here.
        int ads = play.Ads;
        play.Tap(4, 0, 20);
        play.Click("Canvas/game/redbagObj/unopened/openBtn", 2);
        Assert.Equal(ads + 1, play.Ads);
        play.Click("Canvas/game/redbagObj/opened/doubleBtn", 2);
        Assert.Equal(ads + 2, play.Ads);
    }
}

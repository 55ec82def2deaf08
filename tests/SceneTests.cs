/*
 * Loads the "test" and "test111" scenes through Play and checks the mask position, the text set
 * through the toast round trip and what the screen shows.
 */
using UnityEngine;
using Xunit;

/// <summary>Jobs 12 and 13: the two test scenes.</summary>
public class SceneTests
{
    [Fact]
    public void Test_scene_walks_the_mask_to_the_typed_box_resets_it_and_round_trips_a_toast()
    {
        using var play = new Play("test");
        // Types 3 into the input box; Program.Command answers with an empty string on success.
        Assert.Equal("", Program.Command(new[] { "type", "test/input", "3" }));
        play.Click("test/btn", 2);
        // The mask is expected to reach x = 200 after the click, and to be back at 0 after btn1.
        Assert.Equal(200f, play.Find("test/mask").transform.localPosition.x, 3);
        play.Click("test/btn1");
        Assert.Equal(0f, play.Find("test/mask").transform.localPosition.x, 3);
        play.Click("test/btnn");
        Assert.Equal("Android got: this is unity", play.Text("test/text"));
    }

    [Fact]
    public void Test111_scene_shows_what_MainActivity_answers()
    {
        using var play = new Play("test111");
        Assert.Contains("label \"MainActivity.showToast on", play.Screen());
    }
}

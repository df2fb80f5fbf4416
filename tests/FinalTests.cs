/*
 * Plays the Final scene with a fixed seed. The first bag dragged to Bear is Giraffe's, and Bear
 * refuses it. Then each child gets its own bag, Bear is gone, and Start loads again after the
 * closing clips.
 */
using Xunit;

public class FinalTests
{
    [Fact]
    public void EachChildTakesItsOwnBagThenTheBusLeavesAndTheDayStartsAgain()
    {
        UnityEngine.Random.InitState(3);
        string output = Play.Run("Final", "wait 4.6", "drag 5.5 -3.8 -2 0");
        Assert.Contains("anim=refuse", Play.Show("Bear"));
        // The refused bag is back at the spot where it was picked up.
        Assert.StartsWith("GiraffeBag: active=True pos=(5.50, -3.80", Play.Show("GiraffeBag"));

        output += Play.More("drag 4 -3.8 -2 0", "wait 12", "drag 5.5 -3.8 0 0", "wait 12", "drag 7 -3.8 2 0");
        Assert.StartsWith("Bear: active=False pos=(-6.00, 0.00", Play.Show("Bear"));
        output += Play.More("wait 15");
        Play.InOrder(output, "scene: Final", "audio: channel 6 clip 0", "audio: channel 6 clip 1", "audio: channel 6 clip 3",
            "audio: channel 6 clip 0", "audio: channel 6 clip 2", "audio: channel 6 clip 0", "audio: channel 6 clip 2",
            "audio: channel 6 clip 4", "scene: Start");
        Assert.DoesNotContain("exception", output);
    }
}

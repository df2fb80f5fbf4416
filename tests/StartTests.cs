using Xunit;

public class StartTests
{
    [Fact]
    public void PlayBringsTheChildrenAndLoadsPlayground()
    {
        string output = Play.Run("Start", "click ButtonDonate", "click ButtonPlay", "wait 4.5", "tap 0 -3.5", "wait 20");
        Play.InOrder(output, "scene: Start", "audio: music", "audio: channel 0 clip 1",
            "audio: channel 0 clip 3", "audio: channel 0 clip 2",
            // Bear waves; the tapped Giraffe walks in at once and doesn't wave: two hellos, not three
            "audio: channel 0 clip 4", "audio: channel 0 clip 6", "audio: channel 0 clip 4", "audio: channel 0 clip 5",
            "scene: Playground");
        Assert.Equal(2, output.Split("audio: channel 0 clip 4").Length - 1);
        Assert.DoesNotContain("exception", output);
    }
}

using Xunit;

public class PlaygroundTests
{
    [Fact]
    public void SixRidesFillTheBarAndLoadKitchen()
    {
        // Three animals onto Balls, Car and Moto, then each taken from its combination onto
        // Swing, Tramp and Slide: six rides, each differing from the last one used.
        string output = Play.Run("Playground", "drag -3 -3.5 -5.5 2", "show BallsBear(Clone)", "show Bear",
            "drag 0 -3.5 0 2", "drag 3 -3.5 5.5 2",
            "drag -5.5 2 -5.5 -1", "drag 0 2 0 -1", "drag 5.5 2 5.5 -1", "show Balls",
            "click ButtonNextLevel", "wait 2.5", "show ProgressBar", "show ButtonNextLevel", "click ButtonNextLevel");
        Play.InOrder(output, "scene: Playground", "audio: channel 1 clip 3",
            "BallsBear(Clone): active=True pos=(-5.50, 2.00, 0.00)", "anim=action", "Bear: active=False pos=(-3.00, -3.50",
            "audio: channel 1 clip 1", "audio: channel 1 clip 1", "audio: channel 1 clip 4",
            "audio: channel 1 clip 2", "audio: channel 1 clip 0", "Balls: active=True",
            "value=6/6", "interactable=True", "scene: Kitchen");
        // The click before the bar was full did nothing.
        Assert.Equal(1, output.Split("scene: Kitchen").Length - 1);
        Assert.DoesNotContain("exception", output);
    }

    [Fact]
    public void RepeatedRideDoesNotCountAndDropsSendAnimalsBack()
    {
        // Bear onto Balls; a tap on BallsBear picks the bear up and drops it on Balls again
        // (a repeat); Giraffe onto Car; Rhino onto nothing; Rhino onto CarGiraffe (Car again).
        string output = Play.Run("Playground", "drag -3 -3.5 -5.5 2", "tap -5.5 2", "drag 0 -3.5 0 2",
            "drag 3 -3.5 7 3.5", "show Rhino", "drag 3 -3.5 0 2", "wait 2.5", "show ProgressBar");
        Play.InOrder(output, "audio: channel 1 clip 3", "audio: channel 1 clip 3", "audio: channel 1 clip 1",
            "Rhino: active=True pos=(3.00, -3.50", "audio: channel 1 clip 1", "value=2/6");
        Assert.StartsWith("Giraffe: active=True pos=(0.00, -3.50", Play.Show("Giraffe"));
        Assert.StartsWith("CarRhino(Clone): active=True", Play.Show("CarRhino(Clone)"));
        Assert.DoesNotContain("exception", output);
    }
}

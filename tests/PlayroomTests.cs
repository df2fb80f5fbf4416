using System.Linq;
using Xunit;

public class PlayroomTests
{
    [Fact]
    public void SixToysFillTheBarAndLoadPool()
    {
        string output = Play.Run("Playroom", "tap -6.5 3", "wait 4.5", "tap -6.5 -3.5", "wait 4.5", "tap 6.5 -3", "wait 3.5",
            "tap 6.5 0", "wait 3.5", "tap -6.5 0", "wait 1.5", "tap 6.5 3", "wait 2.2", "tap -3 0.1",
            "tap -3 -0.25", "tap 0 0.2");
        // airplane, car and robot each with two laughs (6); skipping rope, drawing set, bubble set; bubbles popped
        int[] clips = { 1, 6, 6, 0, 6, 6, 4, 6, 6, 3, 5, 2 };
        Play.InOrder(output, clips.Select(c => $"audio: channel 4 clip {c}\n").ToArray());
        Assert.Matches(@"> tap -3 0.1\s+audio: channel 4 clip (9|10)", output);
        // With Bear's bubbles all popped, Giraffe's can still be popped.
        Assert.Matches(@"> tap 0 0.2\s+audio: channel 4 clip (9|10)", output);
        Assert.Equal("Bear: active=True pos=(-3.00, -2.00, 0.00) scale=(1.00, 1.00, 1.00) anim=m_idle", Play.Show("Bear"));
        Assert.Contains("value=6/6", Play.Show("ProgressBar"));
        Assert.Contains("interactable=True", Play.Show("ButtonNextLevel"));
        Play.InOrder(Play.More("click ButtonNextLevel"), "scene: Pool");
        Assert.DoesNotContain("exception", output);
    }
}

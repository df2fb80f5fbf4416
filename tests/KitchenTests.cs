/*
 * Plays the Kitchen scene by dragging things onto the three children at x -4, 0 and 4: bibs first,
 * then food, then milk, and Bedroom loads once the bar fills. The second test shows a wrong bib
 * and a wrong food being refused with clip 3.
 */
using Xunit;

public class KitchenTests
{
    /// <summary>
    /// Each bib is dragged from y -4 straight up to the child above it. The second test shows that
    /// g_bib, at x 0, is refused by the child at x -4.
    /// </summary>
    static readonly string[] Bibs = { "drag -2 -4 -4 0", "drag 0 -4 0 0", "drag 2 -4 4 0", "wait 0.2" };

    [Fact]
    public void FeedingAllThreeLoadsBedroom()
    {
        UnityEngine.Random.InitState(10);
        string output = Play.Run("Kitchen", Bibs);
        output += Play.More(
            // Bear: berries and two spoons from the pot; Giraffe leaves and carrot; Rhino grass and beet
            "drag -4 -2.5 -4 0", "drag -6.5 -2.5 -4 0", "drag -6.5 -2.5 -4 0",
            "drag -0.5 -2.5 0 0", "drag 0.5 -2.5 0 0", "drag 3.5 -2.5 4 0", "drag 4.5 -2.5 4 0", "wait 1.2");
        Assert.StartsWith("HoneyPot: active=False", Play.Show("HoneyPot"));
        Assert.StartsWith("Plate: active=False", Play.Show("Plate"));
        output += Play.More("drag -2.7 -0.5 -4 0", "drag 1.3 -0.5 0 0", "drag 5.3 -0.5 4 0", "wait 1.2");
        Assert.StartsWith("Milk: active=False pos=(-4.00, -0.38, -4.00)", Play.Show("Milk"));
        output += Play.More("wait 4.8");
        // 3 bibs, 7 foods and 3 milks give 13/13. The audio check below expects clip 0, clip 4 and
        // clip 5 that many times each.
        Assert.Contains("value=13/13", Play.Show("ProgressBar"));
        Assert.Contains("color=RGBA(0.000, 0.000, 0.000, 0.6", Play.Show("Fade"));
        output += Play.More("wait 1");
        Play.InOrder(output, "scene: Kitchen", "channel 2 clip 0", "channel 2 clip 0", "channel 2 clip 0",
            "channel 2 clip 4", "channel 2 clip 4", "channel 2 clip 4", "channel 2 clip 4", "channel 2 clip 4",
            "channel 2 clip 4", "channel 2 clip 4", "channel 2 clip 5", "channel 2 clip 5", "channel 2 clip 5",
            "scene: Bedroom");
        // A run with only correct drops never plays clip 3, the refusal clip.
        Assert.DoesNotContain("clip 3", output);
        Assert.DoesNotContain("exception", output);
    }

    [Fact]
    public void WrongBibAndWrongFoodAreRefused()
    {
        UnityEngine.Random.InitState(10);
        string output = Play.Run("Kitchen", "drag 0 -4 -4 0");
        // The refused bib is back at its start, (0, -4).
        Assert.StartsWith("g_bib: active=True pos=(0.00, -4.00", Play.Show("g_bib"));
        output += Play.More(Bibs);
        output += Play.More("drag -0.5 -2.5 -4 0");
        Assert.StartsWith("leaves: active=True pos=(-0.50, -2.50", Play.Show("leaves"));
        // Bear keeps its bib pose, so the leaves were not eaten.
        Assert.Contains("anim=idle_bib", Play.Show("Bear"));
        Play.InOrder(output, "channel 2 clip 3", "channel 2 clip 0", "channel 2 clip 0", "channel 2 clip 0", "channel 2 clip 3");
        Assert.DoesNotContain("clip 4", output);
        Assert.DoesNotContain("exception", output);
    }
}

/*
 * Plays the Pool scene to the end. The player's child is found after the random shuffle, its ring
 * is dragged to (-6.5, -1.5) and the child is dragged after it, then steady taps on (0, 3) carry
 * the race to its finish before Final loads. Progress is checked through the channel 5 clips,
 * played in order.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PoolTests
{
    [Fact]
    public void RingsWaterCountdownAndATappedRaceReachThePodiumAndFinal()
    {
        string output = Play.Run("Pool", "wait 5.5");
        // The shuffle is random: the player's child is the one in the third spot, drawn on top
        var player = UnityEngine.Object.FindObjectsOfType<SkeletonAnimation>().Single(s => s.transform.position.y < -1);
        Assert.Equal(2, player.GetComponent<MeshRenderer>().sortingOrder);
        string name = player.name;
        // Rings sit 2 apart starting at x = -1, in the order Bear, Giraffe, Rhino, so Giraffe's
        // ring is at -1 + 2 × 1 = 1.
        int ringX = -1 + 2 * Array.IndexOf(new[] { "Bear", "Giraffe", "Rhino" }, name);
        Assert.Contains("anim=happy", Play.Show(name));
        output += Play.More($"drag {ringX} -2 -6.5 -1.5", "wait 1.2", "drag -6.5 -1.5 -4 -1");
        Assert.Contains("pos=(-4.50, -1.50, 0.00) scale=(1.00, 1.00, 1.00) anim=idle_inPool", Play.Show(name));
        output += Play.More("wait 3.5");
        Assert.Contains("active=True", Play.Show("FingerHintTap"));
        // 21 quick taps are enough for the tap hint to be removed from the scene.
        output += Play.More(Enumerable.Repeat("tap 0 3", 21).ToArray());
        Assert.Equal("no FingerHintTap", Play.Show("FingerHintTap"));
        // One tap every 0.9 s, 15 times, gives about 13.5 s of steady tapping per batch.
        string[] steady = Enumerable.Repeat(new[] { "wait 0.9", "tap 0 3" }, 15).SelectMany(c => c).ToArray();
        output += Play.More(steady);
        // The camera follows the player's child, within the pool's edges
        Assert.InRange(Camera.main.transform.position.x, player.transform.position.x, 21.2f);
        output += Play.More(steady.Concat(steady).ToArray());
        // After three batches the child ends at the origin in its happy2 pose.
        Assert.Contains("pos=(0.00, 0.00, 0.00) scale=(1.00, 1.00, 1.00) anim=happy2", Play.Show(name));
        Assert.Contains("interactable=True", Play.Show("ButtonNextLevel"));
        output += Play.More("tap 0 0", "click ButtonNextLevel");
        Play.InOrder(output, "scene: Pool", "audio: channel 5 clip 0", "audio: channel 5 clip 1",
            "audio: channel 5 clip 0", "audio: channel 5 clip 1", "audio: channel 5 clip 0", "audio: channel 5 clip 1",
            "audio: channel 5 clip 2", "audio: channel 5 clip 2", "audio: channel 5 clip 2",
            "audio: channel 5 clip 3", "audio: channel 5 clip 4", "audio: channel 5 clip 5", "audio: channel 5 clip 6",
            "audio: channel 5 clip 7", "audio: channel 5 clip 8", "scene: Final");
        Assert.DoesNotContain("exception", output);
    }
}

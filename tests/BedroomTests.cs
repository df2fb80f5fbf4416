/*
 * Plays the Bedroom scene from scripted taps, drags and waits, then checks the lamp sprite, the
 * rhino's animation and position, the dream slide and the audio log, ending with the Playroom
 * load.
 */
using Xunit;

public class BedroomTests
{
    /// <summary>
    /// The same tap command serves the lamp before and after all three children are covered.
    /// </summary>
    const string Lamp = "tap 2.75 -1.5";

    [Fact]
    public void BedBlanketAndLampForAllThreeLoadPlayroom()
    {
        // The lamp does nothing before any child is in bed, nor with two of three covered.
        string output = Play.Run("Bedroom", Lamp, "drag -2 3.3 -5.5 -2", "drag -5.5 -4 -5.5 -2",
            "drag 0 3.3 0 -2", "drag 0 -4 0 -2", Lamp, "wait 1");
        Assert.Contains("sprite=lampOn", Play.Show("Lamp"));
        Assert.DoesNotContain("clip 5", output);

        // The third child and its blanket complete the set, so this lamp tap turns the lamp off
        // and the rhino sleeps.
        output += Play.More("drag 2 3.3 5.5 -2", "drag 5.5 -4 5.5 -2", Lamp, "wait 5");
        Assert.Contains("sprite=lampOff", Play.Show("Lamp"));
        Assert.Contains("anim=sleep2", Play.Show("RhinoBedroom"));
        // A tap on Bear's shown cloud pops it and hides its slide.
        output += Play.More("tap -5.5 1");
        Assert.Contains("active=False", Play.Show("DreamSlide"));

        // After the dream, the rhino is back at its drag start (2, 3.3), its blanket is hidden and
        // the lamp is on.
        output += Play.More("wait 11.8");
        Assert.Contains("pos=(2.00, 3.30", Play.Show("RhinoBedroom"));
        Assert.Contains("active=False", Play.Show("RhinoBlanket"));
        Assert.Contains("sprite=lampOn", Play.Show("Lamp"));
        output += Play.More("wait 3");

        // Expects three rounds of clips 0, 2 and 1, then 5 and 6 after the lamp, then 3 and 4,
        // before the Playroom loads.
        Play.InOrder(output, "scene: Bedroom",
            "audio: channel 3 clip 0", "audio: channel 3 clip 2", "audio: channel 3 clip 1",
            "audio: channel 3 clip 0", "audio: channel 3 clip 2", "audio: channel 3 clip 1",
            "audio: channel 3 clip 0", "audio: channel 3 clip 2", "audio: channel 3 clip 1",
            "audio: channel 3 clip 5", "audio: channel 3 clip 6",
            "audio: channel 3 clip 3", "audio: channel 3 clip 4", "scene: Playroom");
        Assert.DoesNotContain("exception", output);
    }
}

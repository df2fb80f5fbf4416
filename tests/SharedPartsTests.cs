/*
 * Checks the parts all scenes share: DragController's pickup, overlap and drop events,
 * Progressbar's stars and one-time max event, FingerHint's delay, pause and pulse, GeekyToggle's
 * sprites and stored state, and a single AudioManager across a reload. Input is given as screen
 * positions, and time passes through Play.Frames or Engine.Step.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SharedPartsTests
{
    /// <summary>
    /// Projects a world point at z = 0 to the screen position that Input takes, through the camera
    /// Play.Empty puts at (0, 0, -10).
    /// </summary>
    static Vector2 Screen(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));

    /// <summary>
    /// Only boxes passed true go on the Draggable layer; Target is built without it.
    /// </summary>
    static GameObject Box(string name, float x, float y, float z, bool draggable)
    {
        var box = new GameObject(name);
        box.transform.position = new Vector3(x, y, z);
        box.AddComponent<BoxCollider2D>();
        if (draggable) box.layer = LayerMask.NameToLayer("Draggable");
        return box;
    }

    [Fact]
    public void DragControllerPicksUpFollowsReportsOverlapsAndDrops()
    {
        GameObject box = null, target = null;
        Play.Empty(() =>
        {
            new GameObject("DragController").AddComponent<DragController>();
            box = Box("Box", 0, 0, 2, true);
            target = Box("Target", 3, 0, 0, false);
            Box("Other", -3, 0, 0, true);
        });
        // The handlers are kept in locals so the finally block can remove these same delegates
        // from the static events. Left attached, they would keep filling this list in later tests.
        var events = new List<string>();
        DragController.DragHandler start = o => events.Add("start " + o.name);
        DragController.DragHandlerOverlap overlap = (o, on) => events.Add("overlap " + on.name);
        DragController.DragHandlerOverlap overlapEnd = (o, on) => events.Add("end overlap " + on.name);
        // The target is null when the drop lands on nothing.
        DragController.DragHandlerOverlap end = (o, on) => events.Add("drop on " + (on ? on.name : "nothing"));
        DragController.OnDragStart += start;
        DragController.OnDragOverlap += overlap;
        DragController.OnOverlapEnd += overlapEnd;
        DragController.OnDragEnd += end;
        try
        {
            // Pressing empty space raises nothing. Frames(0.2f) is Math.Round(0.2 * 30) = 6 steps.
            Input.Press(Screen(6, 3));
            Play.Frames(0.2f);
            Input.Release();
            Play.Frames(0.1f);
            Assert.Empty(events);

            Input.Press(Screen(0, 0));
            Play.Frames(0.1f);
            Input.Move(Screen(1, 1));
            Play.Frames(0.1f);
            // The box follows the pointer in x and y but keeps its z of 2.
            Assert.True(new Vector3(1, 1, 2) == box.transform.position);
            // Over Target at (3, 0) the overlap starts. Moving on to (6, -3) ends it, which is the
            // only end-of-overlap event, and the release drops on nothing.
            Input.Move(Screen(3, 0));
            Play.Frames(0.2f);
            Input.Move(Screen(6, -3));
            Play.Frames(0.2f);
            Input.Release();
            Play.Frames(0.1f);
            // The box stayed at (6, -3), so a press there picks it up again. Its drop on Target
            // ends no overlap.
            Input.Press(Screen(6, -3));
            Play.Frames(0.1f);
            Input.Move(Screen(3, 0.2f));
            Play.Frames(0.1f);
            Input.Release();
            Play.Frames(0.1f);
            // A new drag away from any target ends no overlap of the last one.
            Input.Press(Screen(-3, 0));
            Play.Frames(0.1f);
            Input.Move(Screen(-4, 0));
            Play.Frames(0.1f);
            Input.Release();
            Play.Frames(0.1f);
        }
        finally
        {
            DragController.OnDragStart -= start;
            DragController.OnDragOverlap -= overlap;
            DragController.OnOverlapEnd -= overlapEnd;
            DragController.OnDragEnd -= end;
        }
        Assert.Equal("start Box", events[0]);
        Assert.Contains("overlap Target", events);
        Assert.Single(events, e => e == "end overlap Target");
        Assert.Equal(new[] { "drop on nothing", "start Box" }, events.GetRange(events.IndexOf("end overlap Target") + 1, 2));
        // The last three events are the drop on Target, then Other's pickup and its drop on
        // nothing.
        Assert.Equal(new[] { "drop on Target", "start Other", "drop on nothing" }, events.GetRange(events.Count - 3, 3));
    }

    [Fact]
    public void ProgressbarFliesStarsOneByOneStopsAtMaxAndRaisesItOnce()
    {
        Slider slider = null;
        Play.Empty(() => slider = new GameObject("Slider", typeof(Slider)).GetComponent<Slider>());
        var bar = new Progressbar { slider = slider, maxValue = 3 };
        int maxed = 0;
        bar.OnProgressMax += () => maxed++;

        // An amount of 0 adds nothing, and the 2 arrives one star at a time: the slider is at 1
        // after 2.1 s, with a star's SpriteRenderer still present.
        bar.IncreaseProgress(0, Vector3.zero);
        bar.IncreaseProgress(2, Vector3.zero);
        Play.Frames(2.1f);
        Assert.Equal(1, slider.value);
        Assert.NotNull(GameObject.FindObjectOfType<SpriteRenderer>());
        Play.Frames(2.1f);
        Assert.Equal(2, slider.value);
        // Asking for 5 with the slider at 2 stops at the maximum of 3.
        bar.IncreaseProgress(5, Vector3.zero);
        Play.Frames(4.5f);
        Assert.Equal(3, slider.value);
        Assert.True(bar.isMax);
        // Past the maximum, a further call raises the event no second time and leaves no star
        // behind.
        bar.IncreaseProgress(1, Vector3.zero);
        Play.Frames(2.5f);
        Assert.Equal(1, maxed);
        Assert.Null(GameObject.FindObjectOfType<SpriteRenderer>());

        // Two runs that both end at the maximum raise it once.
        var twice = new Progressbar { slider = slider, maxValue = 2 };
        twice.OnProgressMax += () => maxed++;
        twice.IncreaseProgress(2, Vector3.zero);
        twice.IncreaseProgress(2, Vector3.zero);
        Play.Frames(4.5f);
        Assert.Equal(2, maxed);

        // A star's scale grows, shrinks back and ends, duration / 2 + duration seconds in all.
        var scale = (System.Collections.IEnumerator)typeof(Progressbar).GetMethod("PingPong", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(bar, new object[] { (System.Action<Vector3>)(v => { }), Vector3.zero, Vector3.one, 2f });
        int frames = 0;
        while (scale.MoveNext() && frames < 200) frames++;
        Assert.InRange(frames, 89, 92);

        var output = new StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(output);
        // Without a slider, two calls print the error line only once.
        var missing = new Progressbar();
        missing.IncreaseProgress(1, Vector3.zero);
        missing.IncreaseProgress(1, Vector3.zero);
        System.Console.SetOut(console);
        Assert.Equal("error: Progressbar view (slider component) is missing.\n", output.ToString().Replace("\r", ""));
    }

    [Fact]
    public void FingerHintShowsAfterItsDelayPausesAndPulsesAtTheScaleAsked()
    {
        Play.Empty();
        var hint = new FingerHint(Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), Vector2.zero, 100), new Vector3(-2, 0, 0), new Vector3(2, 0, 0), 1f, 0.25f);
        var sr = hint.gameObject.transform.GetComponentsInChildren<SpriteRenderer>()[0];
        // This hint stays hidden through 2.5 s and is visible by 4 s, by then moving from (-2, 0,
        // 0) toward (2, 0, 0).
        Play.Frames(2.5f);
        Assert.Equal(0, sr.color.a);
        Play.Frames(1.5f);
        Assert.True(sr.color.a > 0);
        Assert.True(hint.gameObject.transform.position.x > -2);

        hint.Pause();
        Assert.True(hint.isPaused);
        Assert.Equal(0, sr.color.a);
        // Play(1) resumes after about a second: the hint is still paused at 0.9 s and running at
        // 1.1 s.
        hint.Play(1);
        Play.Frames(0.9f);
        Assert.True(hint.isPaused);
        Play.Frames(0.2f);
        Assert.False(hint.isPaused);

        var tap = new FingerHint(null, new Vector2(3, 1), scaleModifier: 0.6f);
        var scales = new HashSet<float>();
        for (int i = 0; i < 30; i++)
        {
            Engine.Step();
            Assert.True(new Vector3(3, 1, 0) == tap.gameObject.transform.position);
            float s = tap.gameObject.transform.localScale.x;
            // The pulse stays between 80% of the scale asked, 0.6 × 0.8 = 0.48, and 0.6 itself,
            // with 1e-4 of slack for float rounding.
            Assert.InRange(s, 0.48f - 1e-4f, 0.6f + 1e-4f);
            scales.Add((float)System.Math.Round(s, 3));
        }
        // More than five distinct rounded scales over 30 steps show that the hint pulses while
        // staying in place.
        Assert.True(scales.Count > 5);
    }

    [Fact]
    public void GeekyToggleShowsStoresAndFindsItsState()
    {
        PlayerPrefs.DeleteAll();
        var on = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero, 1);
        var off = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero, 1);
        GeekyToggle toggle = null;
        var seen = new List<bool>();
        Play.Empty(() =>
        {
            toggle = new GameObject("Sound").AddComponent<GeekyToggle>();
            // With an empty id the toggle goes by its object name: the state is stored under
            // Sound, and FindToggleById finds it by Sound.
            toggle.toggleID = "";
            toggle.toggleOn = on;
            toggle.toggleOff = off;
            toggle.onToggle = new Button.ButtonClickedEvent();
            toggle.onToggle.AddListener(() => seen.Add(toggle.isOn));
        });
        var image = toggle.GetComponent<Image>();
        Assert.Same(on, image.sprite);

        Engine.Click(toggle.gameObject);
        Assert.Same(off, image.sprite);
        Assert.Equal(0, PlayerPrefs.GetInt("Sound", 1));
        // The listener runs after the flip, so it sees false.
        Assert.Equal(new[] { false }, seen.ToArray());
        Assert.Same(toggle, GeekyToggle.FindToggleById("Sound"));

        var output = new StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(output);
        Assert.Null(GeekyToggle.FindToggleById("Music"));
        new GameObject("Bare").AddComponent<GeekyToggle>();
        System.Console.SetOut(console);
        Assert.Equal("warning: No toggle with id: Music\nerror: Toggle state sprites are missing.\n", output.ToString().Replace("\r", ""));

        // A rebuilt Sound toggle shows off, read back from the 0 stored by the click.
        Play.Empty(() =>
        {
            toggle = new GameObject("Sound").AddComponent<GeekyToggle>();
            toggle.toggleID = "";
            toggle.toggleOn = on;
            toggle.toggleOff = off;
        });
        Assert.Same(off, toggle.GetComponent<Image>().sprite);

        // Without keepState the toggle keeps its state itself: off, on, off.
        toggle.keepState = false;
        toggle.toggleID = "Loose";
        toggle.onToggle = new Button.ButtonClickedEvent();
        Engine.Click(toggle.gameObject);
        Assert.Same(on, toggle.GetComponent<Image>().sprite);
        Engine.Click(toggle.gameObject);
        Assert.Same(off, toggle.GetComponent<Image>().sprite);
        // Without keepState, nothing is written under the toggle's id.
        Assert.Equal(-1, PlayerPrefs.GetInt("Loose", -1));
    }

    [Fact]
    public void OneAudioManagerKeepsItsMusicAcrossLoadsAndStopsOnlyTheEffects()
    {
        Assert.Contains("audio: music", Play.Run("Start"));
        // Reloading scene 0 brings back Start. No new music line is printed, and only one
        // AudioManager remains, with its music still playing.
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        string output = Play.More("wait 1");
        Assert.Contains("scene: Start", output);
        Assert.DoesNotContain("audio: music", output);
        var audio = Object.FindObjectsOfType<AudioManager>();
        Assert.Single(audio);
        Assert.True(audio[0].musicSource.isPlaying);

        AudioManager.PlayAudio(0, 3);
        AudioManager.PlayAudio(0, 4, false, true);
        AudioManager.PlayAudio(0, 5, true, true);
        // After the three calls, the last two with a true fourth argument, the effects source is
        // silent while the overlay source plays.
        Assert.False(audio[0].effectsSource.isPlaying);
        Assert.True(audio[0].overlaySource.isPlaying);
    }
}

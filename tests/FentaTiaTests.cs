/*
 * Exercises the FentaTia helpers against the headless engine: Lerp tweens, delayed actions and
 * unscaled waits, canvas lookup, maths, random enums, the network check, rect offset animation,
 * per-frame tap states and extension methods. Most tests reset with Play.Empty, which can take a
 * builder for the scene, then advance time with Play.Frames or single Engine.Step calls.
 * Time.timeScale is static, so each test that zeroes it sets it back to 1 before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using FentaTia;
using FentaTia.GeekyAnimation;
using FentaTia.GeekyInput;
using FentaTia.GeekyMath;
using FentaTia.GeekyNetwork;
using FentaTia.GeekyUI;
using UnityEngine;
using Xunit;
using static FentaTia.GeekyExtensions;

public class FentaTiaTests
{
    [Fact]
    public void LerpsEaseAndEndExactlyOnBInScaledOrUnscaledTime()
    {
        Play.Empty();
        var floats = new List<float>();
        var ints = new List<int>();
        Color color = Color.black;
        Vector3 vector = Vector3.zero;
        var coserp = new List<float>();
        // At half time, a quadratic ease gives about 0.5 squared = 0.25. The range 0.2 to 0.3
        // leaves room for frame steps.
        Lerp.Float(v => floats.Add(v), 0, 1, 1, Lerp.LerpType.Quadratic);
        // Coserp starts at exactly 0. At half time, 1 - cos(0.5·π/2) ≈ 0.29, inside 0.25 to 0.33.
        Lerp.Float(v => coserp.Add(v), 0, 1, 1, Lerp.LerpType.Coserp);
        Lerp.Int(v => ints.Add(v), 0, 10, 1, Lerp.LerpType.Linear);
        Lerp.Color(c => color = c, Color.black, Color.white, 1);
        // Sinerp at half time gives sin(π/4) ≈ 0.707, so x ≈ 3·0.707 = 2.12, inside 2 to 2.2.
        Lerp.Vector3(v => vector = v, Vector3.zero, new Vector3(3, 0.1f, 7), 1, Lerp.LerpType.Sinerp);
        Play.Frames(0.5f);
        Assert.InRange(floats.Last(), 0.2f, 0.3f);
        Assert.Equal(0f, coserp[0]);
        Assert.InRange(coserp.Last(), 0.25f, 0.33f);
        Assert.InRange(vector.x, 2f, 2.2f);
        // A total of 1.1 seconds passes the 1-second duration, so every tween must land exactly on
        // its end value.
        Play.Frames(0.6f);
        Assert.Equal(1f, floats.Last());
        Assert.Equal(1f, coserp.Last());
        Assert.Equal(10, ints.Last());
        Assert.Equal(Color.white, color);
        // Equals compares exactly, unlike ==, which allows a 1e-5 gap.
        Assert.True(vector.Equals(new Vector3(3, 0.1f, 7)));

        float scaled = 0, unscaled = 0;
        // With timeScale 0, the scaled tween stays at 0, while the one given true as the last
        // argument runs on unscaled time and finishes.
        Time.timeScale = 0;
        Lerp.Float(v => scaled = v, 0, 1, 0.5f, Lerp.LerpType.Linear);
        Lerp.Float(v => unscaled = v, 0, 1, 0.5f, Lerp.LerpType.Linear, true);
        Play.Frames(0.6f);
        // Restored before the asserts so that a failure cannot leave the shared timeScale at 0 for
        // later tests.
        Time.timeScale = 1;
        Assert.Equal(0f, scaled);
        Assert.Equal(1f, unscaled);
    }

    [Fact]
    public void DelaysRunOnTheSingletonInScaledOrUnscaledTime()
    {
        Animator animator = null;
        Play.Empty(() => animator = Scenes.Animator(new GameObject("Plane"), ("Idle", 1), ("Fly", 2)));
        bool ran = false, waited = false;
        // Both delays are 0.5 s: at 0.4 s neither has fired, and after 0.6 s both have.
        DelayedAction(() => ran = true, 0.5f);
        animator.SetTriggerWithDelay("Fly", 0.5f);
        Play.Frames(0.4f);
        Assert.False(ran);
        Assert.Equal("Idle", animator.GetCurrentAnimatorClipInfo(0)[0].clip.name);
        Play.Frames(0.2f);
        Assert.True(ran);
        Assert.Equal("Fly", animator.GetCurrentAnimatorClipInfo(0)[0].clip.name);

        // WaitForUnscaledSeconds must still finish while scaled time is frozen.
        Time.timeScale = 0;
        var wait = WaitForUnscaledSeconds(0.5f);
        GeekyExtensions.Instance.StartCoroutine(Await(wait, () => waited = true));
        Play.Frames(0.4f);
        Assert.False(waited);
        Play.Frames(0.2f);
        Time.timeScale = 1;
        Assert.True(waited);
    }

    /// <summary>
    /// Wraps the wait so that its completion shows up as a flag the test can read.
    /// </summary>
    static System.Collections.IEnumerator Await(Coroutine wait, System.Action then)
    {
        yield return wait;
        then();
    }

    [Fact]
    public void FindCanvasTakesTheTaggedObjectElseAnyCanvasElseANewOne()
    {
        GameObject tagged = null, plain = null;
        // The object tagged "Canvas" wins over one that only has a Canvas component.
        Play.Empty(() => { tagged = new GameObject("Tagged") { tag = "Canvas" }; plain = new GameObject("Plain", typeof(Canvas)); });
        Assert.Same(tagged, FindCanvas());
        Play.Empty(() => plain = new GameObject("Plain", typeof(Canvas)));
        Assert.Same(plain, FindCanvas());
        // With no canvas at all, FindCanvas makes one, tagged "Canvas" and holding a Canvas
        // component.
        Play.Empty();
        var made = FindCanvas();
        Assert.Equal("Canvas", made.tag);
        Assert.NotNull(made.GetComponent<Canvas>());
    }

    [Fact]
    public void MathsRandomEnumNetworkAndUIHelpers()
    {
        // In the range 300..30, which wraps through 0, 350 is kept, 200 goes to 300 and 60 goes to
        // 30.
        Assert.Equal(350f, GeekyMath.ClampAngle(350, 300, 30), 3);
        Assert.Equal(300f, GeekyMath.ClampAngle(200, 300, 30), 3);
        Assert.Equal(30f, GeekyMath.ClampAngle(60, 300, 30), 3);
        // (2,2) = 0.25·(0,0) + 0.5·(2,4) + 0.25·(4,0), so the third argument acts as the end point
        // and the fourth as the control point.
        Assert.True(new Vector3(2, 2, 0) == GeekyMath.CalculateBezierPoint(0.5f, Vector3.zero, new Vector3(4, 0, 0), new Vector3(2, 4, 0)));
        // 2 of 3 is 66.67 percent, expected as 66.
        Assert.Equal(66, GeekyMath.GetPercentage(2, 3));

        // 300 draws are expected to hit all six LerpType values.
        var drawn = Enumerable.Range(0, 300).Select(i => GetRandomEnum<Lerp.LerpType>()).Distinct().Count();
        Assert.Equal(6, drawn);

        // Computes the expected answer independently: online means any non-loopback interface is
        // up.
        bool up = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
            .Any(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);
        Assert.Equal(up, GeekyNetwork.isOnline());

        RectTransform rect = null;
        Play.Empty(() => rect = (RectTransform)new GameObject("Panel", typeof(RectTransform)).transform);
        GeekyUI.SetRectTransOffset(rect, new Vector2(5, 6));
        Assert.True(rect.offsetMin == new Vector2(5, 6) && rect.offsetMax == new Vector2(5, 6));
        // Animates the offsets from (-1400, 0) to zero over 1 second. At 0.25 s, x must still be
        // 87 to 92 percent of the way from zero, so the start is slow, and after 1.25 s it must be
        // within 1 of 0.
        GeekyExtensions.Instance.StartCoroutine(GeekyUI.RectTransLerpAnimation(rect, new Vector2(-1400, 0), Vector2.zero, 1));
        Play.Frames(0.25f);
        Assert.InRange(rect.offsetMin.x, -1400 * 0.92f, -1400 * 0.87f);
        Play.Frames(1f);
        Assert.InRange(rect.offsetMax.x, -1f, 0f);
    }

    [Fact]
    public void TapsAnswerInTheirFrameAndTheExtensionsKeepTheirRules()
    {
        Play.Empty();
        var frames = new List<string>();
        // Steps one frame, then records whether the tap started, is held, or was released in that
        // frame.
        void Record() { Engine.Step(); frames.Add($"{GeekyInput.TapOnce()} {GeekyInput.TapHold()} {GeekyInput.TapReleased()}"); }
        // Pressing at the screen point of world (1, 2) must map back to (1, 2) through
        // GetWorldPosition.
        Input.Press(Camera.main.WorldToScreenPoint(new Vector3(1, 2, 0)));
        Record();
        Assert.True(new Vector2(1, 2) == GeekyInput.GetTouch(0).GetWorldPosition(Camera.main));
        Record();
        Input.Release();
        Record();
        Record();
        // The press frame reports a start and a hold, the next frame only a hold, the release
        // frame only a release, and then nothing.
        Assert.Equal(new[] { "True True False", "False True False", "False False True", "False False False" }, frames);

        var items = Enumerable.Range(0, 20).ToArray();
        // Shuffle works in place: sorting must restore 0..19, and a result identical to the input
        // is treated as a failure.
        items.Shuffle();
        Assert.Equal(Enumerable.Range(0, 20), items.OrderBy(i => i));
        Assert.NotEqual(Enumerable.Range(0, 20), items);
        Assert.Equal("DreamCloud", "DreamCloud(Clone)".UnClone());

        // "1" sits two levels down, under Puff, so FindInAllChildren must search below the direct
        // children. A name that is not there gives null.
        var cloud = new GameObject("DreamCloud");
        var deep = new GameObject("1");
        deep.transform.SetParent(new GameObject("Puff").transform);
        deep.transform.parent.SetParent(cloud.transform);
        Assert.Same(deep, cloud.FindInAllChildren("1"));
        Assert.Null(cloud.FindInAllChildren("2"));
    }
}

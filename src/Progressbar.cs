/*
 * Fills a UI Slider in whole steps, sending one star sprite per step from a given point to the
 * slider before the value rises. IncreaseProgress sets the slider up on first use and runs
 * DoProgress as a coroutine on the Slider component; stars fly one at a time, each scaled by
 * PingPong while it moves. When the value reaches the maximum, isMax is set and OnProgressMax is
 * raised, and later increases are ignored.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Progressbar
{
    public delegate void ProgressEventHandler();
    public event ProgressEventHandler OnProgressMax;

    public Slider slider;
    public Sprite effectSprite;
    public int minValue = 0;
    public int maxValue = 10;
    public bool isMax { get; private set; }
    public bool convertViewPos; // needed if the Progressbar view has canvas as parent

    private bool isInitialized;

    /// <summary>
    /// isInitialized is set before the slider check, so a missing slider is reported only once; a
    /// present one gets whole-number steps with its value reset to minValue.
    /// </summary>
    private void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;

        if (!slider)
        {
            Debug.LogError("Progressbar view (slider component) is missing.");
            return;
        }

        slider.wholeNumbers = true;
        slider.minValue = slider.value = minValue;
        slider.maxValue = maxValue;
    }

    public void IncreaseProgress(int increaseValue, Vector3 effectStartPos)
    {
        Initialize();

        // Increases below 1 are ignored, but a call made while an earlier run is still flying
        // stars starts a second run.
        if (!slider || increaseValue < 1 || isMax)
        {
            return;
        }

        slider.StartCoroutine(DoProgress(increaseValue, effectStartPos));
    }

    private IEnumerator DoProgress(float increaseValue, Vector3 effectStartPos, float duration = 2)
    {
        // Clamps to the room left when the run starts, e.g. value 8, max 10 and an increase of 5
        // give two stars.
        if (slider.value + increaseValue > slider.maxValue)
        {
            increaseValue = slider.maxValue - slider.value;
        }

        for (int i = 0; i < increaseValue; i++)
        {
            GameObject star = new GameObject("ProgressbarStar" + i);
            SpriteRenderer starRenderer = star.AddComponent<SpriteRenderer>();
            starRenderer.sprite = effectSprite;
            starRenderer.sortingLayerName = "Highest";
            starRenderer.sortingOrder = 100;
            star.transform.position = effectStartPos;
            star.transform.localScale = new Vector3(0, 0, 1);

            // The scale animation outlasts the two-second flight, so its callback checks the star
            // for null after the star is destroyed.
            slider.StartCoroutine(PingPong(vec => { if (star != null) star.transform.localScale = vec; },
                                           Vector3.zero, Vector3.one, duration));

            Vector3 posA = effectStartPos;
            // With convertViewPos the slider's position is treated as screen coordinates and
            // converted through the main camera.
            Vector3 posB = convertViewPos ? Camera.main.ScreenToWorldPoint(slider.transform.position) : slider.transform.position;
            yield return FentaTia.GeekyExtensions.Lerp.Vector3(vec => { if (star != null) star.transform.position = vec; }, posA, posB, duration, FentaTia.GeekyExtensions.Lerp.LerpType.Smoothstep);
            UnityEngine.Object.Destroy(star);

            slider.value++;
        }

        // isMax is set only after the last star lands. From then on IncreaseProgress returns
        // early, and a run that lands later raises OnProgressMax no second time.
        if (slider.value == slider.maxValue && !isMax)
        {
            isMax = true;

            if (OnProgressMax != null)
                OnProgressMax();
        }

        yield return null;
    }


    /// <summary>
    /// Vector3.Lerp clamps t to 0..1. With duration 2, the first half reaches B after one second,
    /// then t restarts once and B→A runs for a full duration.
    /// </summary>
    private IEnumerator PingPong(Action<Vector3> result, Vector3 A, Vector3 B, float duration)
    {
        float t = 0.0f;
        bool reachedHalfWay = false;
        while (t < duration)
        {
            if (t >= duration / 2 && !reachedHalfWay)
            {
                t = 0;
                reachedHalfWay = true;
            }

            if (!reachedHalfWay)
            {
                result(Vector3.Lerp(A, B, t));
            }
            else
            {
                result(Vector3.Lerp(B, A, t));
            }

            t += Time.deltaTime;
            yield return null;
        }
        result(B);
    }
}

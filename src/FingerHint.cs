/*
 * Builds an on-screen finger sprite that shows the player a gesture. It is a plain class: it
 * creates a GameObject carrying a private FingerController, which runs all the coroutines, and a
 * child "Pivot" with the SpriteRenderer. The swipe form fades in at A, moves to B, fades out,
 * waits a second and repeats. It starts paused and is released after 3 seconds. The tap form
 * pulses the object's scale for as long as it exists. Pause hides the sprite and stops the current
 * move leg, and Play clears the pause after a delay.
 */
using UnityEngine;
using FentaTia;

public class FingerHint
{
    public GameObject gameObject;
    private Transform pivot;
    private FingerController controller;
    private SpriteRenderer spriteRenderer;
    private Coroutine moveRoutine;
    public bool isPaused { get; private set; }

    /// <summary>
    /// Shared setup for both public constructors. It draws on the "Highest" sorting layer at order
    /// 100.
    /// </summary>
    private FingerHint(string name, Sprite sprite)
    {
        gameObject = new GameObject(name);
        controller = gameObject.AddComponent<FingerController>();

        GameObject clickPoint = new GameObject("Pivot");
        clickPoint.transform.SetParent(gameObject.transform);
        spriteRenderer = clickPoint.AddComponent<SpriteRenderer>();
        pivot = clickPoint.transform;

        spriteRenderer.sprite = sprite;
        spriteRenderer.sortingLayerName = "Highest";
        spriteRenderer.sortingOrder = 100;
    }

    public FingerHint(Sprite sprite, Vector3 posA, Vector3 posB, float moveTime, float fadeTime, bool isLooped = true) : this("FingerHint", sprite) {

        // Pausing before the routines start makes MoveRoutine's first check wait until
        // DelayedPlayback clears the flag.
        Pause();
        controller.StartCoroutine(DelayedPlayback(3));
        controller.StartCoroutine(MoveRoutine(controller, gameObject, posA, posB, moveTime, fadeTime, fadeTime, isLooped));
    }

    public FingerHint(Sprite sprite, Vector2 pos, float tapFrequency = 1f, float scaleModifier = 1f) : this("FingerHintTap", sprite) {

        // The sprite hangs one unit below the parent, and Pulse scales about the parent's
        // position, pos, between 0.8 and 1 times scaleModifier.
        pivot.position = new Vector3(0,-1,0);
        gameObject.transform.position = pos;
        controller.StartCoroutine(Pulse(gameObject.transform, 0.8f * scaleModifier, 1f * scaleModifier, tapFrequency));
    }

    public void Pause() {
        // The flag is mirrored onto the controller component. Only the Move leg is stopped; the
        // fade legs are not tracked.
        controller.isPaused = isPaused = true;
        spriteRenderer.color = new Color(1,1,1,0);
        if (moveRoutine != null)
            controller.StopCoroutine(moveRoutine);
    }

    public void Play(float delayedPlaybackTime = 3) {
        controller.StartCoroutine(DelayedPlayback(delayedPlaybackTime));
    }

    private System.Collections.IEnumerator DelayedPlayback(float delay) {
        
        yield return new WaitForSeconds(delay);
        controller.isPaused = isPaused = false;
    }

    System.Collections.IEnumerator MoveRoutine(MonoBehaviour behaviour, GameObject body, Vector3 posA, Vector3 posB, float moveTime, float fadeInTime, float fadeOutTime, bool isLooped)
    {
        bool loopTrigger = true;

        while (loopTrigger)
        {
            while (isPaused) {
                // The flag is polled every 0.25 s, so resuming can lag by up to that much after
                // the delay ends.
                yield return new WaitForSeconds(0.25f);
            }

            body.transform.position = posA;

            yield return behaviour.StartCoroutine(Fade(spriteRenderer, 0, 1, fadeInTime));
            // Storing the handle lets Pause stop this leg, and the yield waits for the move to
            // finish.
            yield return moveRoutine = behaviour.StartCoroutine(Move(body.transform, posA, posB, moveTime));
            yield return behaviour.StartCoroutine(Fade(spriteRenderer, 1, 0, fadeOutTime));

            yield return new WaitForSeconds(1.0f);

            // Without looping, the routine ends after one fade-move-fade cycle.
            if (!isLooped)
                loopTrigger = false;
        }
    }

    System.Collections.IEnumerator Move(Transform trans, Vector3 posA, Vector3 posB, float duration)
    {
        float time = 0;
        while (time < duration) {
            float t = time / duration;
            // The movement is linear. A duration of zero or less snaps straight to posB.
            trans.position = Vector3.Lerp(posA, posB, t);
            time += Time.deltaTime;
            yield return null;
        }
        trans.position = posB;
    }

    System.Collections.IEnumerator Fade(SpriteRenderer sr, float alphaStart, float alphaEnd, float duration)
    {
        float time = 0;
        sr.color = sr.color.UseWithCustomAlpha(alphaStart);
        while (time < duration)
        {
            float t = time / duration;
            // The RGB is forced to white, so any tint on the sprite is replaced during the fade.
            sr.color = Color.Lerp(new Color(1,1,1,alphaStart), new Color(1,1,1,alphaEnd), t);
            time += Time.deltaTime;
            yield return null;
        }
        sr.color = new Color(1,1,1,alphaEnd);
    }

    System.Collections.IEnumerator Pulse(Transform trans, float sizeA, float sizeB, float frequency) {

        float t = 0;

        while (true) {
            // PingPong climbs from 0 to sizeB - sizeA and back. With scaleModifier 1 the range is
            // 0.2, so one full pulse takes 0.4 × frequency seconds: a larger value pulses more
            // slowly. Abs keeps the scale positive when scaleModifier is negative.
            float sizeVal = Mathf.Abs((Mathf.PingPong(t / frequency, sizeB - sizeA) + sizeA));
            trans.localScale = new Vector3(sizeVal, sizeVal, 1);
            t += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Hosts the coroutines and carries a copy of the pause flag.
    /// </summary>
    private class FingerController : MonoBehaviour { public bool isPaused; }
}

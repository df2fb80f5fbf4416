/*
 * Static helpers that run all their coroutines on the GeekyExtensions singleton instance. They
 * cover a random enum value, waits in real time, finding or creating a canvas, tweens of vectors,
 * colours, floats and ints with optional easing, and delayed actions. Each starter returns its
 * Coroutine, so a caller can yield on it or stop it through Instance.StopCoroutine. The tweens
 * call their callback once per frame and finish with one call that passes exactly b.
 */
using UnityEngine;
using System;
using System.Collections;

namespace FentaTia
{
    public class GeekyExtensions : Singleton<GeekyExtensions>
    {

        public static T GetRandomEnum<T>()
        {
            System.Array values = System.Enum.GetValues(typeof(T));
            // The integer Range excludes its upper bound, so with three enum values the index is
            // 0, 1 or 2.
            return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
        }

        public static Coroutine WaitForUnscaledSeconds(float seconds) {
            return Instance.StartCoroutine(CR_WaitForUnscaledSeconds(seconds));
        }

        static IEnumerator CR_WaitForUnscaledSeconds(float s) {
            float start = Time.realtimeSinceStartup;
            // realtimeSinceStartup ignores Time.timeScale, so the wait still ends while the game
            // is paused.
            while (Time.realtimeSinceStartup < start + s) {
                yield return null;
            }
        }

        public static GameObject FindCanvas() {
            return FindCanvas(string.Empty);
        }

        public static GameObject FindCanvas(string tag)
        {
            Canvas uiCanvas = null;
            // An empty tag is replaced by "Canvas".
            tag = tag == string.Empty ? "Canvas" : tag;
            var mCanvas = GameObject.FindWithTag(tag);

            if (!mCanvas) {

                // When nothing has the tag, any Canvas in the scene is used. Only if there is none
                // is a new one created and given the tag.
                uiCanvas = FindObjectOfType<Canvas>();

                if (!uiCanvas) {
                    var newCanvas = new GameObject("Canvas", typeof(Canvas));
                    uiCanvas = newCanvas.GetComponent<Canvas>();
                    newCanvas.tag = tag;
                }

            }

            // A tagged object is returned even if it has no Canvas component.
            return mCanvas != null ? mCanvas : uiCanvas.gameObject;
        }

        public static class Lerp
        {

            public enum LerpType { 
                Linear, Sinerp, Coserp, Quadratic, Smoothstep, SquaredSmoothstep
            }

            public static Coroutine Vector3(System.Action<Vector3> result, Vector3 a, Vector3 b, float duration, LerpType lerpType = LerpType.Linear) {
                return Instance.StartCoroutine(Vector3Routine(result, a, b, duration, lerpType));
            }
            public static Coroutine Vector3(System.Action<Vector3> result, Vector3 a, Vector3 b, float duration, LerpType lerpType, bool unscaledTime) {
                return Instance.StartCoroutine(Vector3Routine(result, a, b, duration, lerpType, unscaledTime));
            }

            private static IEnumerator Vector3Routine(System.Action<Vector3> result, Vector3 a, Vector3 b, float duration, LerpType lerpType, bool unscaledTime = false) {

                float time = 0.0f;

                // With a duration of zero or less the loop is skipped and the callback only
                // receives b. With a 1 s duration at 60 fps, the last value inside the loop is
                // near t = 0.983, so the call after the loop is what lands exactly on b.
                while (time < duration)
                {
                    float t = time / duration;

                    t = ModifiedLerpTime(t, lerpType);
                    if (result != null)
                        result(UnityEngine.Vector3.Lerp(a, b, t));
                    // Unscaled time keeps the tween moving while Time.timeScale is 0.
                    time += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    yield return null;
                }

                result(b);
            }



            public static Coroutine Color(System.Action<Color> result, Color a, Color b, float duration, LerpType lerpType = LerpType.Linear, bool unscaledTime = false) {
                return Instance.StartCoroutine(ColorRoutine(result, a, b, duration, lerpType, unscaledTime));
            }

            private static IEnumerator ColorRoutine(System.Action<Color> result, Color a, Color b, float duration, LerpType lerpType, bool unscaledTime = false) {

                float time = 0.0f;
                while (time < duration)
                {
                    float t = time / duration;

                    t = ModifiedLerpTime(t, lerpType);
                    if (result != null)
                        result(UnityEngine.Color.Lerp(a, b, t));
                    time += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    yield return null;
                }

                result(b);
            }


            public static Coroutine Float(System.Action<float> value, float a, float b, float duration, LerpType lerpType, bool unscaledTime = false) {
                return Instance.StartCoroutine(FloatRoutine(value, a, b, duration, lerpType, unscaledTime));
            }

            private static IEnumerator FloatRoutine(System.Action<float> value, float a, float b, float duration, LerpType lerpType, bool unscaledTime = false) {
                float time = 0.0f;
                while (time < duration)
                {
                    float t = time / duration;

                    t = ModifiedLerpTime(t, lerpType);
                    if (value != null)
                        value(Mathf.Lerp(a, b, t));
                    time += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    yield return null;
                }

                value(b);
            }


            public static Coroutine Int(System.Action<int> value, int a, int b, float duration, LerpType lerpType, bool unscaledTime = false) {
                return Instance.StartCoroutine(IntRoutine(value, a, b, duration, lerpType, unscaledTime));
            }

            private static IEnumerator IntRoutine(System.Action<int> value, int a, int b, float duration, LerpType lerpType, bool unscaledTime = false) {

                float time = 0.0f;
                while (time < duration)
                {
                    float t = time / duration;

                    t = ModifiedLerpTime(t, lerpType);
                    if (value != null)
                        value((int)Mathf.Lerp(a, b, t));
                    time += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    yield return null;
                }

                value(b);
            }


            /// <summary>
            /// Remaps linear t in [0,1]. Sinerp eases out, Quadratic eases in, and both Smoothsteps
            /// ease at each end, and Coserp eases in. At t = 0.5: Quadratic 0.25, Smoothstep 0.5,
            /// Sinerp about 0.707, Coserp about 0.293.
            /// </summary>
            private static float ModifiedLerpTime(float t, LerpType type) {
                switch (type)
                {
                    case LerpType.Sinerp:
                        return Mathf.Sin(t * Mathf.PI * 0.5f);
                    case LerpType.Coserp:
                        return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                    case LerpType.Quadratic:
                        return t * t;
                    case LerpType.Smoothstep:
                        return t * t * (3f - 2f * t);
                    case LerpType.SquaredSmoothstep:
                        // This is 6t^5 - 15t^4 + 10t^3. Its slope and curvature are zero at both
                        // ends, and t = 0.5 gives 0.125 * 4 = 0.5.
                        return t * t * t * (t * (6f * t - 15f) + 10f);
                    case LerpType.Linear:
                        return t;
                    default:
                        return t;
                }
            }

        }

        public static Coroutine DelayedAction(System.Action action, float delay) {
            return Instance.StartCoroutine(DelayedActionRoutine(action, delay));
        }

        private static IEnumerator DelayedActionRoutine(System.Action action, float delay) {

            // The delay is in scaled time, and the action runs once.
            yield return new WaitForSeconds(delay);
            action();

        }


    }
}

using UnityEngine;
using System.Collections;

namespace FentaTia.GeekyUI {
    
    public static class GeekyUI
    {
        
        /// <summary>
        /// Lerps a rect transform from position A to position B.
        /// Uses Offset Max and Min in offset. Current anchor and pivot will be used.
        /// Code Example: StartCoroutine(RectTransLerpAnimation(rectTransform, new Vector2(-1400,0), new Vector2(0,0), 1));
        /// </summary>
        public static IEnumerator RectTransLerpAnimation(RectTransform rectTrans, Vector2 posA, Vector2 posB, float lerpDuration)
        {
            float time = 0;

            while (time < lerpDuration)
            {
                float t = time / lerpDuration;
                // Smootherstep eases with zero speed at both ends; t = 0.25 gives about 0.10 and t
                // = 0.5 gives 0.5.
                t = t * t * t * (t * (6f * t - 15f) + 10f);
                SetRectTransOffset(rectTrans, Vector2.Lerp(posA, posB, t));

                time += Time.deltaTime;
                yield return null;
            }
            SetRectTransOffset(rectTrans, posB);
        }

        /// <summary>
        /// Setting both offsets to the same value keeps the rect the size of its anchor span and
        /// shifts it by offset.
        /// </summary>
        public static void SetRectTransOffset(RectTransform rectTrans, Vector2 offset)
        {
            rectTrans.offsetMax = offset;
            rectTrans.offsetMin = offset;
        }



    }

}

/*
 * Extension that sets an Animator trigger after a delay, running the wait as a coroutine on the
 * GeekyExtensions singleton, so the caller needs no MonoBehaviour of its own.
 */
using UnityEngine;
using System.Collections;

namespace FentaTia.GeekyAnimation
{
    public static class GeekyAnimationExtensions
    {
        public static Coroutine SetTriggerWithDelay(this Animator animator, string name, float delay)
        {
            return GeekyExtensions.Instance.StartCoroutine(CR_SetTriggerWithDelay(animator, name, delay));

        }

        static IEnumerator CR_SetTriggerWithDelay(Animator animator, string name, float delay)
        {
            yield return new WaitForSeconds(delay);
            animator.SetTrigger(name);
        }
    }
}

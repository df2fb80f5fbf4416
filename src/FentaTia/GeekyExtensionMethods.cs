/*
 * Extension helpers over Unity and Spine types. They cover a colour with another alpha, a name
 * without its clone suffix, a depth-first search for a named descendant, instantiation shortcuts,
 * a random pick and an in-place shuffle of arrays, an orthographic camera's view size, and
 * starting a Spine animation. None keeps state of its own; each forwards to Unity's or Spine's
 * calls.
 */
using UnityEngine;
using Spine;

namespace FentaTia
{
    public static class GeekyExtensionMethods
    {
        public static Color UseWithCustomAlpha(this Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }

        /// <summary>
        /// Drops the "(Clone)" that Unity adds to the name of an instantiated object.
        /// </summary>
        public static string UnClone(this string name)
        {
            // Replace removes every occurrence, so a copy of a copy named "A(Clone)(Clone)" also
            // becomes "A".
            return name.Replace("(Clone)", string.Empty);
        }

        /// <summary>
        /// Searches the whole hierarchy below the object, depth first; null when nothing matches.
        /// </summary>
        public static GameObject FindInAllChildren(this GameObject gameObject, string name)
        {
            // The object's own name is never compared, and each child's whole subtree is searched
            // before its next sibling.
            foreach (Transform child in gameObject.transform)
            {
                if (child.name == name)
                    return child.gameObject;

                GameObject found = child.gameObject.FindInAllChildren(name);
                if (found)
                    return found;
            }
            return null;
        }

        public static GameObject Spawn(this GameObject prefab)
        {
            return Object.Instantiate(prefab);
        }

        public static Object Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return Object.Instantiate(prefab, position, rotation);
        }

        public static GameObject SpawnAndParent(this GameObject prefab, Transform parent, bool worldPositionStays)
        {
            return Object.Instantiate(prefab, parent, worldPositionStays);
        }

        public static T GetRandomValue<T>(this T[] array)
        {
            // The int overload of Random.Range excludes its maximum, so the index runs from 0 to
            // Length-1; an empty array gets index 0 and throws.
            return array[Random.Range(0, array.Length)];
        }

        /// <summary>
        /// Fisher-Yates shuffle in place.
        /// </summary>
        public static void Shuffle<T>(this T[] array)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                // j may equal i, so an element can stay where it is; arrays of zero or one element
                // skip the loop.
                int j = Random.Range(0, i + 1);
                T tmp = array[i];
                array[i] = array[j];
                array[j] = tmp;
            }
        }

        /// <summary>
        /// Width of an orthographic camera's view in world units.
        /// </summary>
        public static float GetWidth(this Camera camera)
        {
            // orthographicSize is half the view height, so size 5 at aspect 16/9 gives 5 × 2 ×
            // 1.78 ≈ 17.8.
            return camera.orthographicSize * 2f * camera.aspect;
        }

        public static float GetHeight(this Camera camera)
        {
            return camera.orthographicSize * 2f;
        }

        public static TrackEntry SetAnimation(this SkeletonAnimation skeletonAnimation, int trackIndex, string animationName, bool loop)
        {
            return skeletonAnimation.state.SetAnimation(trackIndex, animationName, loop);
        }
    }
}

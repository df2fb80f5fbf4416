using UnityEngine;

namespace FentaTia
{
    /// <summary>
    /// Instance is the T in the scene, or a new GameObject with T when there is none. It is looked
    /// up again once a scene load has destroyed the old one.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return instance;
            }
        }
    }
}

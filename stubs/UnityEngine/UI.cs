// Stand-in for Unity's UI, events and scene management (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems, UnityEngine.SceneManagement). Not Unity itself: nothing is drawn, a
// click comes from the host, and a scene is a function the host registers in the build list.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && gameObject.activeInHierarchy && enabled) onClick.Invoke();
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Slider : Selectable
    {
        public float minValue, maxValue = 1;
        public bool wholeNumbers;
        float current;
        public float value
        {
            get => current;
            // Setting value here raises no event. Unity's Slider also invokes onValueChanged when
            // the value changes.
            set { var v = Mathf.Clamp(value, minValue, maxValue); current = wholeNumbers ? (float)Math.Round(v) : v; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static (string name, Action build)[] buildList = new (string, Action)[0];
        static Scene active;
        internal static int? pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings => buildList.Length;
        public static Scene GetActiveScene() => active;

        /// <summary>Carried out at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildList.Length) { Debug.LogError($"Scene {sceneBuildIndex} is not in the build list."); return; }
            pending = sceneBuildIndex;
        }
        public static void LoadScene(string sceneName) => LoadScene(Array.FindIndex(buildList, s => s.name == sceneName));

        /// <summary>The stand-in's build list: each scene is a name and a function that builds it.</summary>
        public static void SetBuildList(params (string name, Action build)[] scenes) => buildList = scenes;

        internal static void Build(int index)
        {
            active = new Scene { buildIndex = index, name = buildList[index].name };
            Engine.Build(buildList[index].build);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

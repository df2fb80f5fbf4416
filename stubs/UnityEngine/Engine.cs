// Stand-in for Unity (UnityEngine): MonoBehaviour, coroutines, time, logging and the frame loop
// that Unity's player runs. Not Unity itself: Engine is the stand-in's own handle for the host,
// which steps frames and feeds the mouse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int lastFrame;
        internal double resumeAt;
        internal Coroutine waitingFor;

        internal bool Ready => waitingFor != null ? waitingFor.done : Time.timeAsDouble >= resumeAt;

        internal void Resume()
        {
            lastFrame = Engine.frameCount;
            waitingFor = null;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e) { done = true; Debug.LogException(e); return; }
            // Other yielded values, such as null or an AsyncOperation, just resume next frame,
            // whereas Unity waits for an AsyncOperation to finish.
            switch (routine.Current)
            {
                case WaitForSeconds wait: resumeAt = Time.timeAsDouble + wait.seconds - 1e-6; break;
                case Coroutine other: waitingFor = other; break;
                case IEnumerator nested: waitingFor = Engine.StartCoroutine(owner, nested); break;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Yielded as an IEnumerator: the coroutine waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 1/30 s before scaling, whereas Unity measures the real time
        /// each frame took.
        /// </summary>
        internal const float frameTime = 1f / 30f;
        internal static double timeAsDouble, unscaledTime;
        public static float timeScale = 1f;
        public static float time => (float)timeAsDouble;
        public static float deltaTime => frameTime * timeScale;
        public static float unscaledDeltaTime => frameTime;
        public static float realtimeSinceStartup => (float)unscaledTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine($"log: {message}");
        public static void LogWarning(object message) => Console.WriteLine($"warning: {message}");
        public static void LogError(object message) => Console.WriteLine($"error: {message}");
        public static void LogException(Exception exception) => Console.WriteLine($"exception: {exception}");
    }

    /// <summary>
    /// The stand-in's frame loop, the part of Unity's player that calls the scripts. Each frame:
    /// Start for behaviours not yet started, Update in the order they were added, coroutines, then
    /// the frame's Destroy calls and a requested scene load.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroyQueue = new List<Object>();
        static List<Component> components = new List<Component>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static HashSet<Component> awoken = new HashSet<Component>(), started = new HashSet<Component>();
        static bool building;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Only these tags exist, so Unity's built-in Respawn, Finish, EditorOnly, Player and
        /// GameController throw here as undefined.
        /// </summary>
        static readonly string[] tags = { "Untagged", "MainCamera", "Child", "Canvas" };

        internal static void CheckTag(string tag)
        {
            if (!tags.Contains(tag)) throw new UnityException($"Tag: {tag} is not defined.");
        }

        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out var found)) messages[(type, name)] = found = FindMessage(type, name);
            return found;
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            for (; type != null && type != typeof(Component); type = type.BaseType)
            {
                var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) return method;
            }
            return null;
        }

        static object Send(Component component, string name)
        {
            var method = Message(component.GetType(), name);
            try { return method?.Invoke(component, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        static bool Enabled(Component c) => !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        internal static void Added(Component component)
        {
            components.Add(component);
            if (!building && component.gameObject.activeInHierarchy) Awake(component);
        }

        static void Awake(Component component)
        {
            if (awoken.Add(component)) Send(component, "Awake");
        }

        internal static void Activated(GameObject go)
        {
            if (building) return;
            // Only Awake is sent on activation; OnEnable and OnDisable are never sent anywhere
            // here, unlike Unity.
            foreach (var c in go.transform.SelfAndBelow().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components).ToList())
                Awake(c);
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (var t in go.transform.SelfAndBelow())
                foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>()) StopCoroutines(mb);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
        }

        /// <summary>Builds a scene: every Awake waits until the build is done, as when Unity loads one.</summary>
        public static void Build(Action build)
        {
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (var c in components.ToList())
                if (!c.destroyed && c.gameObject.activeInHierarchy) Awake(c);
        }

        /// <summary>Runs one frame of deltaTime (1/30 s times Time.timeScale).</summary>
        public static void Step()
        {
            frameCount++;
            Time.timeAsDouble += Time.deltaTime;
            Time.unscaledTime += Time.unscaledDeltaTime;
            Input.NextFrame();

            foreach (var c in components.ToList())
                if (awoken.Contains(c) && Enabled(c) && started.Add(c) && Send(c, "Start") is IEnumerator routine && c is MonoBehaviour mb)
                    StartCoroutine(mb, routine);
            // Update is the only per-frame message; FixedUpdate and LateUpdate, which Unity calls,
            // are never sent.
            foreach (var c in components.ToList())
                if (started.Contains(c) && Enabled(c)) Send(c, "Update");
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (c.lastFrame < frameCount && c.Ready) c.Resume();
            }
            coroutines.RemoveAll(c => c.done);
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                var queue = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var obj in queue) DestroyNow(obj);
            }
            if (SceneManager.pending is int index)
            {
                SceneManager.pending = null;
                foreach (var go in objects.Where(go => go.transform.parent == null && !go.keptOnLoad).ToList()) DestroyNow(go);
                SceneManager.Build(index);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.Where(c => !(c is Transform)).ToList()) DestroyNow(c);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
                go.destroyed = go.transform.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (awoken.Contains(c)) Send(c, "OnDestroy");
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                c.gameObject.components.Remove(c);
                components.Remove(c);
                awoken.Remove(c);
                started.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        /// <summary>Destroys every object, kept ones included, and resets time: a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(go => go.transform.parent == null).ToList()) DestroyNow(go);
            coroutines.Clear();
            destroyQueue.Clear();
            SceneManager.pending = null;
            Time.timeScale = 1;
            Input.Release();
            Input.NextFrame();
        }

        /// <summary>Copies a GameObject (or a component's GameObject) with its children and components.</summary>
        internal static T Clone<T>(T original, Transform parent, bool worldSpace, Vector3? position = null) where T : Object
        {
            var source = (original as Component)?.gameObject ?? original as GameObject;
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject copy;
            try
            {
                copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.Where(p => p.Key is Component)) CopyFields(pair.Key, pair.Value, map);
                copy.transform.SetParent(parent, false);
                // Only the position is carried into world space, whereas Unity's
                // worldPositionStays also keeps world rotation and scale.
                if (worldSpace || position.HasValue) copy.transform.position = position ?? source.transform.position;
            }
            finally { building = wasBuilding; }
            if (!building) Activated(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            foreach (var c in source.components)
                map[c] = c is Transform ? (c.GetType() == copy.transform.GetType() ? copy.transform : copy.AddComponent(c.GetType())) : copy.AddComponent(c.GetType());
            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Copies every field not marked NonSerialized, including private ones without
                    // SerializeField, and shares lists and other non-Object references. Unity
                    // clones only serialized fields and gives the copy its own lists.
                    if ((field.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    var value = field.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) value = mapped;
                    else if (value is Object[] array && array.Any(e => e != null && map.ContainsKey(e)))
                    {
                        var copy = (Object[])array.Clone();
                        for (int i = 0; i < copy.Length; i++) if (copy[i] != null && map.TryGetValue(copy[i], out var m)) copy[i] = m;
                        value = copy;
                    }
                    field.SetValue(to, value);
                }
        }

        /// <summary>Sends a UI click to every IPointerClickHandler on the object.</summary>
        public static void Click(GameObject target)
        {
            foreach (var handler in target.GetComponents<EventSystems.IPointerClickHandler>())
                handler.OnPointerClick(new EventSystems.PointerEventData(null));
        }
    }
}

// Stand-in for Unity (UnityEngine): camera, input, 2D physics queries, renderers, sprites,
// animators, particles, audio and the small services the scripts call. Not Unity itself: nothing
// is drawn or heard; what a person would see is read back by the host's `show` command, and a
// played clip prints `audio: <clip name>`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// Fixed at 1920×1080 unless something assigns them, whereas Unity reports the size of the
        /// screen or target texture; so aspect starts at 16:9.
        /// </summary>
        public int pixelWidth = 1920, pixelHeight = 1080;
        public float aspect => (float)pixelWidth / pixelHeight;
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

        /// <summary>
        /// Assumes an orthographic, unrotated camera, whereas Unity runs the point through the
        /// camera's full view and projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(p.x + (position.x / pixelWidth - 0.5f) * 2 * orthographicSize * aspect,
                               p.y + (position.y / pixelHeight - 0.5f) * 2 * orthographicSize, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(((position.x - p.x) / (2 * orthographicSize * aspect) + 0.5f) * pixelWidth,
                               ((position.y - p.y) / (2 * orthographicSize) + 0.5f) * pixelHeight, position.z - p.z);
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>The mouse, pressed, moved and released by the host. There are no touches.</summary>
    public static class Input
    {
        static bool held, pressed, released, down, up;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetMouseButton(int button) => button == 0 && held;

        public static void Press(Vector2 screenPosition) { mousePosition = screenPosition; held = pressed = true; }
        public static void Move(Vector2 screenPosition) => mousePosition = screenPosition;
        public static void Release() { if (held) released = true; held = false; }
        internal static void NextFrame() { down = pressed; up = released; pressed = released = false; }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only Default and Draggable have names, so built-in layers such as UI or Water give -1
        /// here, whereas Unity returns their indices.
        /// </summary>
        static readonly string[] layers = { "Default", null, null, null, null, null, null, null, "Draggable" };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal void FitSprite() { var sr = GetComponent<SpriteRenderer>(); if (sr && sr.sprite) size = sr.sprite.bounds.size; }
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                // Ignores rotation and has no offset, whereas Unity's box bounds include the
                // collider offset and enclose the rotated box.
                return new Bounds(transform.position, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0));
            }
        }
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0);

        static Collider2D Nearest(IEnumerable<Collider2D> hits) => hits.OrderBy(c => c.transform.position.z).FirstOrDefault();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1) =>
            Nearest(Colliders(layerMask).Where(c =>
            {
                var b = c.bounds;
                return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
            }));

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = -1)
        {
            Vector2 min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
            Vector2 max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
            return Nearest(Colliders(layerMask).Where(c =>
            {
                var b = c.bounds;
                return b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y;
            }));
        }
    }

    public class Texture : Object { }
    public sealed class Texture2D : Texture
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>
        /// Centred on the origin whatever the pivot, since Create ignores it, whereas in Unity the
        /// pivot shifts the bounds.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture.name };
    }

    public class Renderer : Component
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public virtual Bounds bounds => new Bounds(transform.position, new Vector3(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y), 0));
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public override Bounds bounds => sprite == null ? new Bounds(transform.position, Vector3.zero)
            : new Bounds(transform.position, Vector3.Scale(sprite.bounds.size, transform.lossyScale));
    }

    public sealed class Canvas : Behaviour { }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    /// <summary>Plays the controller's clips: the first at the start, then the one a trigger names.</summary>
    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        [NonSerialized] AnimationClip current;
        [NonSerialized] float time;

        AnimationClip Current => current ?? (current = runtimeAnimatorController?.animationClips.FirstOrDefault());

        void Update() => time += Time.deltaTime;

        public void SetTrigger(string name)
        {
            var clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c.name == name);
            if (clip != null) { current = clip; time = 0; }
        }
        /// <summary>
        /// Triggers only switch clips here, so ResetTrigger has nothing to clear and no transition
        /// ever runs, unlike Unity's state machine.
        /// </summary>
        public void ResetTrigger(string name) { }
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            Current == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = Current } };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { normalizedTime = Current == null || Current.length <= 0 ? 0 : time / Current.length };
    }

    /// <summary>While playing, emits particles at its position at a steady rate; they rise and die.</summary>
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public float remainingLifetime { get; set; }
            public float lifetime { get => remainingLifetime; set => remainingLifetime = value; }
            public float startSize { get; set; }
            /// <summary>
            /// Always the start size, whereas Unity applies size over lifetime and the other size
            /// modules.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) => startSize;
        }

        public bool playOnAwake = true;
        public float emissionRate = 2f, startLifetime = 4f, startSpeed = 0.5f, startSize = 0.3f;
        [NonSerialized] List<Particle> particles = new List<Particle>();
        [NonSerialized] float toEmit;
        public bool isPlaying { get; private set; }
        public int particleCount => particles.Count;

        void Awake() { if (playOnAwake) Play(); }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        void Update()
        {
            float dt = Time.deltaTime;
            particles = particles.Select(p => { p.position += Vector3.up * startSpeed * dt; p.remainingLifetime -= dt; return p; })
                                 .Where(p => p.remainingLifetime > 0).ToList();
            if (!isPlaying) return;
            for (toEmit += emissionRate * dt; toEmit >= 1; toEmit--)
                particles.Add(new Particle { position = transform.position, remainingLifetime = startLifetime, startSize = startSize });
        }

        public int GetParticles(Particle[] array)
        {
            int count = Math.Min(array.Length, particles.Count);
            particles.CopyTo(0, array, 0, count);
            return count;
        }

        public void SetParticles(Particle[] array, int size) => particles = array.Take(size).Where(p => p.remainingLifetime > 0).ToList();
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays nothing aloud: each play prints `audio: <clip name>`.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [NonSerialized] float endTime = float.NegativeInfinity;
        /// <summary>
        /// Measured in Time.time, so Time.timeScale stretches or shrinks playback, whereas Unity's
        /// audio keeps real time.
        /// </summary>
        public bool isPlaying => loop ? endTime == float.PositiveInfinity : Time.time < endTime;

        public void Play()
        {
            if (clip == null) return;
            Console.WriteLine($"audio: {clip.name}");
            endTime = loop ? float.PositiveInfinity : Time.time + clip.length;
        }
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            Console.WriteLine($"audio: {clip.name}");
            endTime = Math.Max(endTime, Time.time + clip.length);
        }
        public void Stop() => endTime = float.NegativeInfinity;
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>
    /// internetReachability never returns ReachableViaCarrierDataNetwork, so a mobile connection
    /// and a local one look alike here, unlike Unity.
    /// </summary>
    public static class Application
    {
        /// <summary>Asks the machine's network interfaces whether one besides loopback is up.</summary>
        public static NetworkReachability internetReachability =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
    }

    /// <summary>Kept in memory while the process runs.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue) => ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static void SetInt(string key, int value) => ints[key] = value;
        public static void DeleteAll() => ints.Clear();
    }
}

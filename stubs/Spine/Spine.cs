// Stand-in for the Spine runtime (Spine, Spine.Unity and SkeletonAnimation), written from the
// game's calls. Not Spine itself: skeletons have no bones or meshes, only their animations' names,
// durations and events, which the scene gives as placeholder data. Time advances every frame;
// Complete fires at each whole loop, events fire as time passes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
    public class EventData
    {
        public string Name { get; }
        public EventData(string name) { Name = name; }
    }

    public class Event
    {
        public EventData Data { get; }
        public float Time { get; }
        public Event(float time, EventData data) { Time = time; Data = data; }
    }

    public class Animation
    {
        public string Name { get; }
        public float Duration { get; }
        public List<Event> Events { get; } = new List<Event>();
        public Animation(string name, float duration) { Name = name; Duration = duration; }
    }

    public class SkeletonData
    {
        public List<Animation> Animations { get; } = new List<Animation>();
        public Animation FindAnimation(string animationName) => Animations.FirstOrDefault(a => a.Name == animationName);
    }

    public class AnimationStateData
    {
        public SkeletonData SkeletonData { get; }
        public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }
    }

    public class Skeleton
    {
        public SkeletonData Data { get; }
        public Skeleton(SkeletonData data) { Data = data; }
        /// <summary>The stand-in has no bones, so there is nothing to reset.</summary>
        public void SetToSetupPose() { }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; internal set; }
        public float TrackTime { get; internal set; }
        public event AnimationState.CompleteDelegate Complete;
        internal void OnComplete(AnimationState state, int trackIndex, int loopCount) => Complete?.Invoke(state, trackIndex, loopCount);
    }

    public class AnimationState
    {
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

        public event EventDelegate Event;
        public AnimationStateData Data { get; }
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public AnimationState(AnimationStateData data) { Data = data; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName)
                ?? throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return tracks[trackIndex] = new TrackEntry { Animation = animation, Loop = loop };
        }

        public TrackEntry GetCurrent(int trackIndex) => tracks.TryGetValue(trackIndex, out var entry) ? entry : null;
        /// <summary>
        /// Here the entry is only removed, while Spine's ClearTrack also fires the track's end
        /// events.
        /// </summary>
        public void ClearTrack(int trackIndex) => tracks.Remove(trackIndex);

        /// <summary>Advances every track; a handler may replace the entry it is called for.</summary>
        public void Update(float delta)
        {
            foreach (var index in tracks.Keys.OrderBy(i => i).ToList())
            {
                var entry = GetCurrent(index);
                if (entry == null) continue;
                float before = entry.TrackTime, after = before + delta, duration = entry.Animation.Duration;
                entry.TrackTime = after;
                if (duration <= 0 || !entry.Loop && before >= duration) continue;
                for (int loop = (int)(before / duration); loop * duration < after && (entry.Loop || loop == 0); loop++)
                {
                    foreach (var e in entry.Animation.Events)
                    {
                        float at = loop * duration + e.Time;
                        if (at > before && at <= after) Event?.Invoke(this, index, e);
                        if (GetCurrent(index) != entry) break;
                    }
                    float end = (loop + 1) * duration;
                    if (GetCurrent(index) != entry) break;
                    if (end > before && end <= after) entry.OnComplete(this, index, loop + 1);
                    if (GetCurrent(index) != entry) break;
                }
            }
        }
    }

    /// <summary>Yielded in a coroutine: waits until the entry completes.</summary>
    public class WaitForSpineAnimationComplete : CustomYieldInstruction
    {
        bool completed;
        public WaitForSpineAnimationComplete(TrackEntry trackEntry)
        {
            trackEntry.Complete += (state, trackIndex, loopCount) => completed = true;
        }
        public override bool keepWaiting => !completed;
    }
}

namespace Spine.Unity
{
    /// <summary>
    /// Derives from Object directly, whereas the spine-unity asset is a ScriptableObject.
    /// </summary>
    public class SkeletonDataAsset : UnityEngine.Object
    {
        public SkeletonData skeletonData;
        /// <summary>
        /// quiet is ignored and the field is returned as assigned, whereas the spine-unity asset
        /// reads its skeleton file and caches the result.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet) => skeletonData;
    }
}

/// <summary>A Spine skeleton in the scene: its Update advances the state by deltaTime times timeScale.</summary>
[RequireComponent(typeof(MeshRenderer))]
public class SkeletonAnimation : MonoBehaviour
{
    public Spine.Unity.SkeletonDataAsset skeletonDataAsset;
    public float timeScale = 1f;
    string _animationName;
    [NonSerialized] Spine.AnimationState animationState;
    [NonSerialized] Spine.Skeleton skeletonInstance;

    public bool valid => state != null;
    public Spine.AnimationState state { get { if (animationState == null) Initialize(); return animationState; } }
    public Spine.Skeleton skeleton { get { if (animationState == null) Initialize(); return skeletonInstance; } }

    /// <summary>Read: track 0's animation. Set: starts that animation looping.</summary>
    public string AnimationName
    {
        get => animationState == null ? _animationName : state.GetCurrent(0)?.Animation.Name;
        set
        {
            _animationName = value;
            // Always loops and has no empty-name case, so an empty name throws here; spine-unity's
            // setter uses the component's loop field and clears track 0 for an empty name.
            if (animationState != null) state.SetAnimation(0, value, true);
        }
    }

    void Initialize()
    {
        var data = skeletonDataAsset?.GetSkeletonData(false);
        if (data == null) return;
        skeletonInstance = new Spine.Skeleton(data);
        animationState = new Spine.AnimationState(new Spine.AnimationStateData(data));
        if (!string.IsNullOrEmpty(_animationName)) animationState.SetAnimation(0, _animationName, true);
    }

    void Awake() { if (animationState == null) Initialize(); }

    void Update() { if (valid) state.Update(Time.deltaTime * timeScale); }
}

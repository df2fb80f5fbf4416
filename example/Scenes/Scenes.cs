using System;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The seven scenes of the build list, each a function that builds what its level needs, and the
/// parts they share: the camera (16:9, 10 units high), the DragController, the AudioManager with
/// blank clips, placeholder sprites and Spine skeletons, prefabs and UI.
/// </summary>
public static partial class Scenes
{
    public const string PrefabHolder = "Prefabs";

    public static readonly (string name, Action build)[] BuildList =
    {
        ("Start", BuildStart), ("Playground", BuildPlayground), ("Kitchen", BuildKitchen), ("Bedroom", BuildBedroom),
        ("Playroom", BuildPlayroom), ("Pool", BuildPool), ("Final", BuildFinal)
    };

    /// <summary>The main camera at (0, 0, -10), a DragController and, once, the AudioManager.</summary>
    static Camera Common()
    {
        var camera = Obj("Main Camera", 0, 0, -10).AddComponent<Camera>();
        camera.tag = "MainCamera";
        Obj("DragController", 0, 0).AddComponent<DragController>();
        if (UnityEngine.Object.FindObjectOfType<AudioManager>() == null)
        {
            var audio = Obj("AudioManager", 0, 0).AddComponent<AudioManager>();
            audio.music = Clip("music");
            audio.channels = Enumerable.Range(0, 7).Select(c => new AudioManager.Channel
            {
                clips = Enumerable.Range(0, 16).Select(i => Clip($"channel {c} clip {i}")).ToArray()
            }).ToArray();
            audio.musicSource = audio.gameObject.AddComponent<AudioSource>();
            audio.effectsSource = audio.gameObject.AddComponent<AudioSource>();
            audio.overlaySource = audio.gameObject.AddComponent<AudioSource>();
        }
        return camera;
    }

    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    public static GameObject Obj(string name, float x, float y, float z = 0, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>A blank placeholder sprite of w by h world units.</summary>
    public static Sprite Blank(string name, float w = 1, float h = 1)
    {
        var sprite = Sprite.Create(new Texture2D((int)(w * 100), (int)(h * 100)), new Rect(0, 0, w * 100, h * 100), new Vector2(0.5f, 0.5f), 100);
        sprite.name = name;
        return sprite;
    }

    /// <summary>An object showing a blank sprite; with a collider the size of the sprite, on the Draggable layer if asked.</summary>
    public static GameObject SpriteObj(string name, float x, float y, float w, float h, bool collider = false, bool draggable = false, Transform parent = null, float z = 0)
    {
        var go = Obj(name, x, y, z, parent);
        go.AddComponent<SpriteRenderer>().sprite = Blank(name, w, h);
        if (collider || draggable) go.AddComponent<BoxCollider2D>();
        if (draggable) go.layer = LayerMask.NameToLayer("Draggable");
        return go;
    }

    /// <summary>
    /// A Spine skeleton playing `start` in a loop, with placeholder animations of 1 s each; the
    /// bubble animations carry start_bubble at 0.2 s and end_bubble at 0.8 s.
    /// </summary>
    public static SkeletonAnimation Skeleton(string name, float x, float y, string start, string[] animations, Vector2? colliderSize = null, Transform parent = null, float z = 0)
    {
        var data = new SkeletonData();
        foreach (var animationName in animations)
        {
            var animation = new Spine.Animation(animationName, 1f);
            if (animationName.EndsWith("_bubble"))
            {
                animation.Events.Add(new Spine.Event(0.2f, new EventData("start_bubble")));
                animation.Events.Add(new Spine.Event(0.8f, new EventData("end_bubble")));
            }
            data.Animations.Add(animation);
        }
        var skeleton = Obj(name, x, y, z, parent).AddComponent<SkeletonAnimation>();
        skeleton.skeletonDataAsset = new SkeletonDataAsset { skeletonData = data, name = name };
        skeleton.AnimationName = start;
        if (colliderSize is Vector2 size) skeleton.gameObject.AddComponent<BoxCollider2D>().size = size;
        return skeleton;
    }

    /// <summary>An Animator holding placeholder clips; the first is where it starts.</summary>
    public static Animator Animator(GameObject go, params (string name, float length)[] clips)
    {
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController
        {
            animationClips = clips.Select(c => new AnimationClip { name = c.name, length = c.length }).ToArray()
        };
        return animator;
    }

    /// <summary>The inactive holder that keeps prefabs out of the scene.</summary>
    public static Transform Prefabs()
    {
        var holder = Obj(PrefabHolder, 0, 0);
        holder.SetActive(false);
        return holder.transform;
    }

    public static Transform Canvas()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.tag = "Canvas";
        return canvas.transform;
    }

    public static Button Button(string name, Transform canvas, float x = 0, float y = 0)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(canvas, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go.GetComponent<Button>();
    }

    /// <summary>The progress bar: a slider at the top of the view (0, 4.3) and its Progressbar.</summary>
    public static Progressbar Progress(Transform canvas, int max)
    {
        var slider = new GameObject("ProgressBar", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
        slider.transform.SetParent(canvas, false);
        slider.transform.localPosition = new Vector3(0, 4.3f, 0);
        return new Progressbar { slider = slider, effectSprite = Blank("star", 0.5f, 0.5f), maxValue = max };
    }

    /// <summary>ButtonNextLevel, off until the level allows it, wired to LoadNextLevel.</summary>
    public static void NextLevelButton(BaseLevel level, Transform canvas)
    {
        level.buttonNextLevel = Button("ButtonNextLevel", canvas, 8, -4.3f);
        level.buttonNextLevel.interactable = false;
        level.buttonNextLevel.onClick.AddListener(() => level.LoadNextLevel());
    }
}

using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Playroom: the children Bear, Giraffe and Rhino at (-3 | 0 | 3, -2), each with its bubble
    /// emitter spot 1.3 above it (bubbles rise from there); the toys down the left side, Airplane
    /// (-6.5, 3), DrawingSet (-6.5, 0) and Car (-6.5, -3.5), and down the right, BubbleSet
    /// (6.5, 3), SkippingRope (6.5, 0) and Robot (6.5, -3). Prefabs: the car's Spine (at the car),
    /// the three jump ropes (at the children) and BubblesEmitter. The progress bar (6 toys) at the
    /// top, ButtonNextLevel at (8, -4.3).
    /// </summary>
    static void BuildPlayroom()
    {
        Common();
        var level = Obj("LevelPlayroom", 0, 0).AddComponent<LevelPlayroom>();
        var prefabs = Prefabs();
        level.carSpinePrefab = Skeleton("CarSpine", -6.5f, -3.5f, "car", new[] { "car" }, parent: prefabs).gameObject;
        level.bearJumpRopePrefab = Skeleton("BearJumpRope", -3, -2, "m_jump", new[] { "m_jump" }, parent: prefabs).gameObject;
        level.giraffeJumpRopePrefab = Skeleton("GiraffeJumpRope", 0, -2, "g_jump", new[] { "g_jump" }, parent: prefabs).gameObject;
        level.rhinoJumpRopePrefab = Skeleton("RhinoJumpRope", 3, -2, "n_jump", new[] { "n_jump" }, parent: prefabs).gameObject;
        var emitter = Obj("BubblesEmitter", 0, 0, parent: prefabs);
        emitter.AddComponent<ParticleSystem>();
        level.bubblesEmitterPrefab = emitter;

        level.bearAnim = Child("Bear", -3, "m_idle", "m_laugh");
        level.giraffeAnim = Child("Giraffe", 0, "g_idle", "g_laugh");
        level.rhinoAnim = Child("Rhino", 3, "n_idle", "n_tap_laugh");
        level.bear = level.bearAnim.gameObject;
        level.giraffe = level.giraffeAnim.gameObject;
        level.rhino = level.rhinoAnim.gameObject;
        level.bearEmitterSpot = Obj("BearEmitterSpot", 0, 1.3f, parent: level.bear.transform).transform;
        level.giraffeEmitterSpot = Obj("GiraffeEmitterSpot", 0, 1.3f, parent: level.giraffe.transform).transform;
        level.rhinoEmitterSpot = Obj("RhinoEmitterSpot", 0, 1.3f, parent: level.rhino.transform).transform;

        level.airplane = SpriteObj("Airplane", -6.5f, 3, 2, 1, collider: true);
        level.airplaneAnimation = Animator(level.airplane, ("Idle", 1), ("Fly", 4)).runtimeAnimatorController.animationClips[1];
        level.drawingSet = SpriteObj("DrawingSet", -6.5f, 0, 1.5f, 1, collider: true);
        level.car = SpriteObj("Car", -6.5f, -3.5f, 2, 1, collider: true);
        level.carAnimation = new AnimationClip { name = "car", length = 4 };
        level.bubbleSet = SpriteObj("BubbleSet", 6.5f, 3, 1, 1, collider: true);
        level.skippingRope = SpriteObj("SkippingRope", 6.5f, 0, 1.5f, 1, collider: true);
        var robot = Skeleton("Robot", 6.5f, -3, "robot_idle", new[] { "robot", "robot_idle" }, new Vector2(1.5f, 2));
        level.robot = robot.gameObject;
        level.robotWalkAnimation = Animator(level.robot, ("Idle", 1), ("Walk", 3)).runtimeAnimatorController.animationClips[1];

        var canvas = Canvas();
        level.progressbar = Progress(canvas, 6);
        NextLevelButton(level, canvas);
    }

    /// <summary>A child with the animations the playroom plays on it, tagged Child.</summary>
    static SkeletonAnimation Child(string name, float x, string idle, string laugh)
    {
        string p = idle.Substring(0, 2);
        var child = Skeleton(name, x, -2, idle, new[] { idle, laugh, p + "bubble", p + "drawing", "tap_1", "tap_2" }, new Vector2(1.5f, 2));
        child.tag = "Child";
        return child;
    }
}

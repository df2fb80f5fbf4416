/*
 * Builds the Start scene: the shared camera and audio, a LevelStart holding the bus skeleton as a
 * prefab under the inactive holder, the menu buttons on a canvas, and the teacher and three
 * children.
 */
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Start: the menu (ButtonPlay, ButtonInfo, ButtonDonate), the kindergarten door at (-6, 0),
    /// the teacher at (-4, -2), the children Bear, Giraffe and Rhino at (-1.5 | 0 | 1.5, -3.5),
    /// hidden until the bus (a prefab) brings them.
    /// </summary>
    static void BuildStart()
    {
        Common();
        var level = Obj("LevelStart", 0, 0).AddComponent<LevelStart>();
        var prefabs = Prefabs();
        var bus = Skeleton("Bus", 0, -1, "drive", new[] { "drive", "car_toy" }, parent: prefabs, z: 1);
        // Stretched to 4 by 2 after creation, since Skeleton sets only the position.
        bus.transform.localScale = new Vector3(4, 2, 1);
        level.busPrefab = bus.gameObject;

        var canvas = Canvas();
        var play = Button("ButtonPlay", canvas, 0, 0);
        // Clicking ButtonPlay calls the level's ButtonPlay.
        play.onClick.AddListener(level.ButtonPlay);
        level.buttonPlay = play.gameObject;
        level.mainMenuButtons = new[] { Button("ButtonInfo", canvas, -7, 4).gameObject, Button("ButtonDonate", canvas, 7, 4).gameObject };

        level.kindergartenTrans = Obj("Kindergarten", -6, 0).transform;
        level.teacherSpine = Skeleton("Teacher", -4, -2, "t_idle", new[] { "t_idle", "t_hand", "walk_back" }, new Vector2(1, 2));
        level.teacher = level.teacherSpine.transform;
        string[] names = { "Bear", "Giraffe", "Rhino" };
        // For i = 0, 1 and 2 the x is -1.5, 0 and 1.5. Each child starts on idle_bag and has a 1
        // by 1.5 collider.
        level.childrenSpine = names.Select((n, i) => Skeleton(n, -1.5f + 1.5f * i, -3.5f, "idle_bag", new[] { "idle_bag", "hello", "walk_back" }, new Vector2(1, 1.5f))).ToArray();
        level.children = level.childrenSpine.Select(s => s.transform).ToArray();
        foreach (var child in level.children)
        {
            child.tag = "Child";
            child.gameObject.SetActive(false);
        }
    }
}

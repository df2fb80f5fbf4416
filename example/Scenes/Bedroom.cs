using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Bedroom: the beds BearBed, GiraffeBed and RhinoBed at (-5.5 | 0 | 5.5, -2), 3 x 1.5, each
    /// with its BedCollider child on the same spot; the children BearBedroom, GiraffeBedroom and
    /// RhinoBedroom standing at (-2 | 0 | 2, 3.3); their blankets, hidden until the child is in bed,
    /// at (-5.5 | 0 | 5.5, -4) under each bed; the lamp on a night table at (2.75, -1.5). The
    /// DreamCloud prefab stands at y 5: the level makes its world y its local y under a bed, so a
    /// cloud shows at y 1 over each bed, its puffs "1" and "2" below it. The fade covers the view;
    /// ButtonNextLevel stays off until the level allows it.
    /// </summary>
    static void BuildBedroom()
    {
        Common();
        var level = Obj("LevelBedroom", 0, 0).AddComponent<LevelBedroom>();
        string[] names = { "Bear", "Giraffe", "Rhino" };
        string[] animations = { "idle", "sleepy", "cold", "sleep", "sleep2" };

        level.beds = names.Select((n, i) =>
        {
            var bed = SpriteObj(n + "Bed", -5.5f + 5.5f * i, -2, 3, 1.5f).transform;
            Obj(n + "BedCollider", 0, 0, parent: bed).AddComponent<BoxCollider2D>().size = new Vector2(3, 1.5f);
            return bed;
        }).ToArray();
        level.childrenBodies = names.Select((n, i) =>
        {
            var body = Skeleton(n + "Bedroom", -2 + 2 * i, 3.3f, "idle", animations, new Vector2(1, 1.5f), z: -1).gameObject;
            body.tag = "Child";
            body.layer = LayerMask.NameToLayer("Draggable");
            return body;
        }).ToArray();
        level.blankets = names.Select((n, i) => SpriteObj(n + "Blanket", -5.5f + 5.5f * i, -4, 2, 0.8f, draggable: true, z: -2)).ToArray();

        var lamp = SpriteObj("Lamp", 2.75f, -1.5f, 1, 1.5f, collider: true).AddComponent<Lamp>();
        lamp.lampOn = lamp.GetComponent<SpriteRenderer>().sprite = Blank("lampOn", 1, 1.5f);
        lamp.lampOff = Blank("lampOff", 1, 1.5f);
        level.lamp = lamp;

        var cloud = SpriteObj("DreamCloud", 0, 5, 2.5f, 1.5f, collider: true, parent: Prefabs());
        cloud.GetComponent<Collider2D>().enabled = false;
        Animator(cloud, ("Idle", 1), ("Pop", 0.5f));
        SpriteObj("1", -0.4f, -1.6f, 0.3f, 0.3f, parent: cloud.transform).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        SpriteObj("2", -0.2f, -1.1f, 0.5f, 0.4f, parent: cloud.transform).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        level.dreamCloudPrefab = cloud;

        level.commonDreams = new[] { Blank("dreamStar"), Blank("dreamMoon"), Blank("dreamBall") };
        level.bearDreams = new[] { Blank("dreamHoney"), Blank("dreamFish") };
        level.giraffeDreams = new[] { Blank("dreamLeaves"), Blank("dreamTree") };
        level.rhinoDreams = new[] { Blank("dreamMud"), Blank("dreamGrass") };

        var canvas = Canvas();
        level.fadeTransition = new GameObject("FadeTransition", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        level.fadeTransition.transform.SetParent(canvas, false);
        level.fadeTransition.color = new Color(0, 0, 0, 0);
        NextLevelButton(level, canvas);
    }
}

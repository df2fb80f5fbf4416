using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Final: the open bus at (-6, 1); the children Bear, Giraffe and Rhino at (-2 | 0 | 2, -2.5),
    /// who walk up to y 0 in turn; their bags BearBag, GiraffeBag and RhinoBag under "Bags" at
    /// (4 | 5.5 | 7, -3.8), draggable once a child waits.
    /// </summary>
    static void BuildFinal()
    {
        Common();
        var level = Obj("LevelFinal", 0, 0).AddComponent<LevelFinal>();
        level.bus = SpriteObj("Bus", -6, 1, 5, 3).transform;
        level.busClosedSprite = Blank("BusClosed", 5, 3);
        string[] names = { "Bear", "Giraffe", "Rhino" };
        level.children = names.Select((n, i) =>
        {
            var child = Skeleton(n, -2 + 2 * i, -2.5f, "idle", new[] { "idle", "walk", "idle_bag", "walk_back", "bye", "refuse" }, new Vector2(1, 2));
            child.tag = "Child";
            child.transform.localScale = new Vector3(0.7f, 0.7f, 1);
            return child.transform;
        }).ToArray();
        var bags = Obj("Bags", 0, 0).transform;
        level.bags = names.Select((n, i) =>
        {
            var bag = SpriteObj(n + "Bag", 4 + 1.5f * i, -3.8f, 1, 1, draggable: true, parent: bags);
            bag.GetComponent<Collider2D>().enabled = false;
            return bag.transform;
        }).ToArray();
    }
}

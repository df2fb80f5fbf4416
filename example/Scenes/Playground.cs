using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Playground: the rides Balls, Car and Moto at (-5.5 | 0 | 5.5, 2), Swing, Tramp and Slide at
    /// (-5.5 | 0 | 5.5, -1), each 2 x 2; the animals Bear, Giraffe and Rhino (draggable, 1 x 1.5)
    /// at (-3 | 0 | 3, -3.5); for each ride the prefabs <ride>Bear, <ride>Giraffe and <ride>Rhino,
    /// which stand where the ride stands; the ProgressBar (six stars) at (0, 4.3) and
    /// ButtonNextLevel at (8, -4.3).
    /// </summary>
    static void BuildPlayground()
    {
        Common();
        var level = Obj("LevelPlayground", 0, 0).AddComponent<LevelPlayground>();
        string[] rides = { "Balls", "Car", "Moto", "Swing", "Tramp", "Slide" };
        string[] animals = { "Bear", "Giraffe", "Rhino" };
        var size = new Vector2(2, 2);

        var spines = animals.Select((n, i) => Skeleton(n, -3 + 3 * i, -3.5f, $"{char.ToLower(n[0])}_idle",
            new[] { $"{char.ToLower(n[0])}_idle", "notHappy" }, new Vector2(1, 1.5f))).ToArray();
        foreach (var spine in spines) spine.gameObject.layer = LayerMask.NameToLayer("Draggable");
        level.bear = spines[0].gameObject;
        level.giraffe = spines[1].gameObject;
        level.rhino = spines[2].gameObject;

        var prefabs = Prefabs();
        var sets = new GameObject[rides.Length][];
        for (int i = 0; i < rides.Length; i++)
        {
            float x = -5.5f + 5.5f * (i % 3), y = i < 3 ? 2 : -1;
            level.playgroundItems[i] = SpriteObj(rides[i], x, y, size.x, size.y, collider: true);
            sets[i] = animals.Select(a => Skeleton(rides[i] + a, x, y, "action", new[] { "action" }, size, prefabs).gameObject).ToArray();
        }
        level.ballsPrefabs = sets[0];
        level.carPrefabs = sets[1];
        level.motoPrefabs = sets[2];
        level.swingPrefabs = sets[3];
        level.trampPrefabs = sets[4];
        level.slidePrefabs = sets[5];

        var canvas = Canvas();
        level.progressbar = Progress(canvas, 6);
        NextLevelButton(level, canvas);
    }
}

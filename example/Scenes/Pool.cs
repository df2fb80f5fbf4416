using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Pool: the pool background (poolBg) from x -9 to 30, the race's length; the final background
    /// (poolBgFinal) over the view, hidden. The children Bear, Giraffe and Rhino stand at the pool
    /// side in three lanes at (-6.5, 1.5 | 0 | -1.5); the shuffle puts the player's child in the
    /// third, lowest lane; dropped in the water it lands at (-4.5, -1.5). The level pops the rings
    /// in at (-1 | 1 | 3, -2) (Bear's, Giraffe's, Rhino's), the countdown digits at (0, 0) and the
    /// finger hint at (3, 1). The podium places: first (0, 0), second (-3, -1), third (3, -1.5).
    /// The konfetti (a prefab) rises from (0, 3); ButtonNextLevel at (8, -4.3).
    /// </summary>
    static void BuildPool()
    {
        var camera = Common();
        var level = Obj("LevelPool", 0, 0).AddComponent<LevelPool>();
        level.camTrans = camera.transform;
        level.poolBg = SpriteObj("PoolBg", 10.5f, 0, 39, 10, z: 5);
        level.poolBgFinal = SpriteObj("PoolBgFinal", 0, 0, 17.8f, 10, z: 5);
        level.poolBgFinal.SetActive(false);

        string[] names = { "Bear", "Giraffe", "Rhino" };
        string[] animations = { "idle", "happy", "idle_inPool", "swim", "happy2", "tap" };
        level.children = names.Select((n, i) => Skeleton(n, -6.5f, 1.5f - 1.5f * i, "idle", animations, new Vector2(1.2f, 1.4f)).transform).ToArray();
        foreach (var child in level.children) child.tag = "Child";
        level.competitionPlaces = new[] { Obj("PlaceFirst", 0, 0).transform, Obj("PlaceSecond", -3, -1).transform, Obj("PlaceThird", 3, -1.5f).transform };

        level.ringSprites = names.Select(n => Blank(n + "Ring", 1.2f, 1.2f)).ToArray();
        level.digitSprites = new[] { Blank("digit3", 2, 3), Blank("digit2", 2, 3), Blank("digit1", 2, 3) };
        level.fingerHintSprite = Blank("finger", 0.8f, 1);
        var konfetti = Obj("Konfetti", 0, 3, 0, Prefabs());
        konfetti.AddComponent<ParticleSystem>();
        level.konfettiPrefab = konfetti;

        NextLevelButton(level, Canvas());
    }
}

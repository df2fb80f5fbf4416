using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Kitchen: the children Bear, Giraffe and Rhino at (-4 | 0 | 4, 0), each under its own seat
    /// (BearSeat, GiraffeSeat, RhinoSeat) with its glass Milk beside it at (-2.7 | 1.3 | 5.3, -0.5);
    /// the bibs m_bib, g_bib, n_bib at (-2 | 0 | 2, -4); the plates at (-4 | 0 | 4, -2.5) with
    /// berries at (-4, -2.5), leaves and carrot at (-0.5 | 0.5, -2.5), grass and beet at
    /// (3.5 | 4.5, -2.5); the HoneyPot at (-6.5, -2.5); the progress bar at (0, 4.3) and the
    /// Fade image on the canvas, clear black until the level fades it in.
    /// </summary>
    static void BuildKitchen()
    {
        Common();
        var level = Obj("LevelKitchen", 0, 0).AddComponent<LevelKitchen>();
        level.fingerHintSprite = Blank("finger", 0.6f, 0.8f);

        string[] names = { "Bear", "Giraffe", "Rhino" };
        string[] anims = { "idle", "idle_bib", "refuse", "waiting", "chew", "chew2", "drink", "sleepy" };
        var seats = names.Select((n, i) => Obj(n + "Seat", -4 + 4 * i, 0).transform).ToArray();
        var kids = names.Select((n, i) => Skeleton(n, 0, 0, "idle", anims, new Vector2(1.5f, 2), seats[i])).ToArray();
        foreach (var kid in kids) kid.tag = "Child";
        (level.bearAnim, level.giraffeAnim, level.rhinoAnim) = (kids[0], kids[1], kids[2]);

        level.milkGlasses = seats.Select(seat =>
        {
            var milk = SpriteObj("Milk", 1.3f, -0.5f, 0.5f, 0.8f, draggable: true, parent: seat);
            Animator(milk, ("Idle", 1f), ("drink", 1f));
            return milk;
        }).ToArray();

        level.bibs = new[] { "m_bib", "g_bib", "n_bib" }
            .Select((n, i) => SpriteObj(n, -2 + 2 * i, -4, 0.8f, 0.6f, draggable: true).transform).ToArray();

        string[][] foods = { new[] { "berries" }, new[] { "leaves", "carrot" }, new[] { "grass", "beet" } };
        level.foodPlates = foods.Select((plateFoods, i) =>
        {
            var plate = SpriteObj("Plate", -4 + 4 * i, -2.5f, 2, 0.8f);
            for (int f = 0; f < plateFoods.Length; f++)
                SpriteObj(plateFoods[f], plateFoods.Length == 1 ? 0 : f - 0.5f, 0, 0.6f, 0.6f, draggable: true, parent: plate.transform);
            return plate;
        }).ToArray();

        var pot = SpriteObj("HoneyPot", -6.5f, -2.5f, 0.8f, 0.8f, collider: true);
        var honey = pot.AddComponent<HoneySpotController>();
        honey.withSpoon = pot.GetComponent<SpriteRenderer>().sprite;
        honey.withoutSpoon = Blank("HoneyPotEmpty", 0.8f, 0.8f);
        honey.spoonSprite = Blank("HoneySpoon", 0.3f, 0.6f);
        level.honeyPot = pot;

        var canvas = Canvas();
        level.progressbar = Progress(canvas, 13);
        var fade = new GameObject("Fade", typeof(RectTransform), typeof(Image));
        fade.transform.SetParent(canvas, false);
        level.fadeTransition = fade.GetComponent<Image>();
        level.fadeTransition.color = new Color(0, 0, 0, 0);
    }
}

/*
 * Runs the game's scenes from text commands. Start registers the build list once, resets the
 * engine, finds a scene by number or by name ignoring case, loads it and steps two frames. Run
 * splits a command line on whitespace, echoes it and acts on its first word. tap and drag turn
 * world points into screen points through the main camera and press, move and release with frames
 * between. click and show find objects by name outside the prefab holder, wait steps 30 frames a
 * second, and Describe builds the line show prints.
 */
using System;
using System.Globalization;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part: registers the seven scenes as the build list, loads one, steps the frames
/// and turns typed commands into mouse input, UI clicks and `show` read-outs.
/// </summary>
public static class Host
{
    /// <summary>
    /// Set on the first Start only, so later starts don't add a second sceneLoaded handler that
    /// would print each scene name twice.
    /// </summary>
    static bool registered;

    /// <summary>A fresh start at the scene with this name or build index.</summary>
    public static void Start(string scene)
    {
        if (!registered)
        {
            registered = true;
            SceneManager.SetBuildList(Scenes.BuildList);
            SceneManager.sceneLoaded += (loaded, mode) => Console.WriteLine($"scene: {loaded.name}");
        }
        Engine.Reset();
        // A number is used as a build index as it stands. Otherwise the name is matched, so
        // "kitchen" gives 2. An unknown name gives -1, which the next check rejects, as it does
        // "-1" or "9".
        int index = int.TryParse(scene, out int i) ? i : Array.FindIndex(Scenes.BuildList, s => s.name.Equals(scene, StringComparison.OrdinalIgnoreCase));
        if (index < 0 || index >= Scenes.BuildList.Length) throw new ArgumentException($"No scene '{scene}'.");
        SceneManager.LoadScene(index);
        // Steps two frames, so the loaded scene has run before the first command.
        Frames(2);
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static Vector2 Screen(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }

    /// <summary>Runs one command line: tap, drag, click, wait or show.</summary>
    public static void Run(string line)
    {
        // A null separator array splits on any whitespace, and empty pieces are dropped.
        var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are skipped without being echoed.
        if (w.Length == 0 || w[0].StartsWith("#")) return;
        Console.WriteLine("> " + line.Trim());
        // The name is everything after the command word, so a name with spaces such as "Main
        // Camera" stays whole.
        string name = line.Trim().Substring(w[0].Length).Trim();
        switch (w[0])
        {
            // The press and the release fall in separate frames, both at the same screen point.
            case "tap" when w.Length == 3:
                Input.Press(Screen(F(w[1]), F(w[2])));
                Frames(1);
                Input.Release();
                Frames(1);
                break;
            case "drag" when w.Length == 5:
                Vector2 from = new Vector2(F(w[1]), F(w[2])), to = new Vector2(F(w[3]), F(w[4]));
                Input.Press(Screen(from.x, from.y));
                Frames(1);
                // Ten equal steps: from (0, 0) to (5, 0) the pointer moves 0.5 each frame and
                // reaches the end exactly when i is 10. Five more frames pass before the release.
                for (int i = 1; i <= 10; i++)
                {
                    var p = Vector2.Lerp(from, to, i / 10f);
                    Input.Move(Screen(p.x, p.y));
                    Frames(1);
                }
                Frames(5);
                Input.Release();
                Frames(1);
                break;
            case "click" when w.Length >= 2:
                // Only the first active match is clicked; inactive objects with the name are
                // passed over.
                var target = Find(name).FirstOrDefault(go => go.activeInHierarchy);
                if (target == null) Console.WriteLine($"no active {name}");
                else Engine.Click(target);
                Frames(1);
                break;
            case "wait" when w.Length == 2:
                // Thirty frames a second, rounded: wait 0.5 steps 15 frames, and wait 0.01 steps
                // none.
                Frames((int)Math.Round(F(w[1]) * 30));
                break;
            case "show" when w.Length >= 2:
                var found = Find(name);
                // Unlike click, show lists every match, whether active or not.
                if (found.Length == 0) Console.WriteLine($"no {name}");
                foreach (var go in found) Console.WriteLine(Describe(go));
                break;
            // A known word with the wrong number of arguments fails its when guard and also lands
            // here.
            default:
                Console.WriteLine("commands: tap X Y | drag X1 Y1 X2 Y2 | click NAME | wait SECONDS | show NAME");
                break;
        }
    }

    /// <summary>The scene's objects with this name; prefabs, kept under an inactive holder, are left out.</summary>
    static GameObject[] Find(string name) =>
        UnityEngine.Object.FindObjectsOfType<Transform>(true)
              .Where(t => t.name == name && t.root.name != Scenes.PrefabHolder).Select(t => t.gameObject).ToArray();

    /// <summary>
    /// Name, active state, world position and local scale, then one field for each of these
    /// components the object has.
    /// </summary>
    public static string Describe(GameObject go)
    {
        var s = $"{go.name}: active={go.activeInHierarchy} pos={go.transform.position} scale={go.transform.localScale}";
        var spine = go.GetComponent<SkeletonAnimation>();
        if (spine != null) s += $" anim={spine.AnimationName}";
        var sr = go.GetComponent<SpriteRenderer>();
        if (sr != null) s += $" sprite={sr.sprite?.name ?? "none"} color={sr.color}";
        var image = go.GetComponent<Image>();
        if (image != null) s += $" color={image.color}";
        var slider = go.GetComponent<Slider>();
        if (slider != null) s += $" value={slider.value}/{slider.maxValue}";
        var button = go.GetComponent<Button>();
        if (button != null) s += $" interactable={button.interactable}";
        var particles = go.GetComponent<ParticleSystem>();
        if (particles != null)
        {
            // The array is sized to the live particle count, so each current particle's position
            // is listed.
            var all = new ParticleSystem.Particle[particles.particleCount];
            particles.GetParticles(all);
            s += $" particles=[{string.Join(" ", all.Select(p => p.position.ToString()))}]";
        }
        return s;
    }
}

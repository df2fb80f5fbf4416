using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the host as a person would and returns what it printed.</summary>
public static class Play
{
    public static string Run(string scene, params string[] commands)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Host.Start(scene);
            foreach (var command in commands) Host.Run(command);
        }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>Runs more commands in the scene that is playing.</summary>
    public static string More(params string[] commands)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { foreach (var command in commands) Host.Run(command); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>The line `show NAME` prints.</summary>
    public static string Show(string name) => More("show " + name).Split('\n')[1].Trim();

    /// <summary>A fresh empty scene with the main camera at (0, 0, -10), for the shared parts.</summary>
    public static void Empty(Action build = null)
    {
        UnityEngine.Engine.Reset();
        UnityEngine.Engine.Build(() =>
        {
            var camera = new UnityEngine.GameObject("Main Camera").AddComponent<UnityEngine.Camera>();
            camera.tag = "MainCamera";
            camera.transform.position = new UnityEngine.Vector3(0, 0, -10);
            build?.Invoke();
        });
    }

    public static void Frames(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds * 30); i++) UnityEngine.Engine.Step();
    }

    /// <summary>Asserts that the lines appear in this order in the output.</summary>
    public static void InOrder(string output, params string[] lines)
    {
        int at = 0;
        foreach (var line in lines)
        {
            int found = output.IndexOf(line, at, StringComparison.Ordinal);
            Assert.True(found >= 0, $"'{line}' not found in order in:\n{output}");
            at = found + line.Length;
        }
    }
}

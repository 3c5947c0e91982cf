// Plays Unity's part: builds the maze scene (or, with "wheel", the post-processing wheel), then
// steps frames on the stand-in as commands arrive on standard input, one a line. See README.md.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityStandIn;

public static class Program
{
    public const float Step = 0.02f;
    static readonly string[] Keys = { "e", "w", "a", "s", "d", "up", "down" };

    public static void Main(string[] args)
    {
        var scene = args.FirstOrDefault() == "wheel" ? Scene.Wheel() : Scene.Maze();
        Run(Step);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try { Command(scene, line.Trim()); }
            catch (FormatException) { Console.WriteLine("can't read: " + line); }
        }
        scene.factory?.Dispose();
        Host.Flush();
    }

    /// <summary>Frames for the given seconds, in fixed steps.</summary>
    public static void Run(float seconds)
    {
        for (int i = Math.Max(1, (int)Math.Round(seconds / Step)); i > 0; i--) Host.Step(Step);
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    public static void Command(Scene scene, string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string verb = words.FirstOrDefault();
        if (verb == "wait" && words.Length == 2)
            Run(Number(words[1]));
        else if ((verb == "press" && words.Length == 2 || verb == "hold" && words.Length == 3) && Keys.Contains(words[1]))
        {
            Host.Hold(words[1], true);
            Run(verb == "press" ? Step : Number(words[2]));
            Host.Hold(words[1], false);
        }
        else if (verb == "goto" && words.Length == 4 && scene.player != null)
            scene.player.transform.position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
        else if (verb == "type" && words.Length == 2 && scene.maze != null)
        {
            var gen = scene.Generators.FirstOrDefault(g => g.keyUI.activeSelf);
            if (gen == null) { Console.WriteLine("no keypad is open"); return; }
            gen.keyUI.GetComponentInChildren<UnityEngine.UI.InputField>().text = words[1];
            gen.SetEnteredPassword();
            gen.OnPasswordEntered();
        }
        else if (verb == "look")
        {
            Host.Flush();
            foreach (var l in scene.Look()) Console.WriteLine(l);
        }
        else if (verb != null)
            throw new FormatException();
    }
}

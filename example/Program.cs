// The start: loads the garage, runs the frame loop, reads the player's commands from standard input,
// one a line, and prints the screen after each. The end of the input, or ExitGame, ends it.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        // The prefs file comes from the first command-line argument, else playerprefs.txt in the
        // working directory; the constructor loads it and then the garage scene.
        var game = new Game(args.Length > 0 ? args[0] : "playerprefs.txt");
        Console.Write(game.Screen());
        string line;
        // Running is tested before each read, so a command that quits the game ends the loop at
        // once.
        while (Host.Running && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            var problem = game.Run(line);
            if (problem != null) Console.WriteLine(problem);
            Console.Write(game.Screen());
        }
        // When the input runs out, quitting here writes the prefs file; after an in-game quit it
        // was already written.
        if (Host.Running) Host.Quit();
    }
}

public class Game
{
    public Game(string prefsPath)
    {
        Host.Start(prefsPath, Scenes.BuildOrder);
        // Round(0.1 / 0.02) gives 5 frames, so Awake, Start and the first coroutine steps have run
        // before the first screen is printed.
        Run("wait 0.1");
    }

    // Runs one command, at least one frame; returns what is wrong with the command, or null.
    public string Run(string command)
    {
        var words = command.Trim().Split(' ', 2);
        var argument = words.Length > 1 ? words[1].Trim() : "";
        try
        {
            switch (words[0])
            {
                case "wait":
                    // The frame count is the seconds over Step, rounded, and at least one: "wait
                    // 1" runs 50 frames and "wait 0" still runs one. It stops early once the game
                    // quits.
                    for (int i = Math.Max(1, (int)Math.Round(Number(argument) / Host.Step)); i > 0 && Host.Running; i--) Host.Frame();
                    return null;
                case "touch":
                    var v = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
                    // Two numbers give a touch with no drag, and four add the drag delta. Fewer
                    // than two throw IndexOutOfRangeException, which comes back as "cannot read".
                    // The input lasts one frame, since Frame clears it.
                    Host.SetTouch(new Vector2(v[0], v[1]), v.Length == 4 ? new Vector2(v[2], v[3]) : Vector2.zero);
                    Host.Frame();
                    return null;
                case "key":
                    Host.SetKey(Enum.Parse<KeyCode>(argument));
                    Host.Frame();
                    return null;
            }
            // A button, slider or input field: Class.Method [argument]
            var names = words[0].Split('.');
            // The class is looked up in the assembly that holds main_menu; a name not found gives
            // a null type and so "unknown command".
            var type = names.Length == 2 ? typeof(main_menu).Assembly.GetType(names[0]) : null;
            var method = type?.GetMethod(names[1], BindingFlags.Public | BindingFlags.Instance);
            // Only components on active objects count, and only of exactly that type, so a script
            // on a hidden object gives "no ... in this scene".
            var target = Host.Components.FirstOrDefault(c => c.GetType() == type);
            if (method == null) return "unknown command: " + command;
            if (target == null) return "no " + names[0] + " in this scene";
            var parameters = method.GetParameters();
            // Every parameter gets the same argument text, converted. A method with no parameters
            // ignores it, and an empty argument for a number fails as FormatException.
            var values = parameters.Select(p => Convert.ChangeType(argument, p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            // Guard records the handler's exceptions in Host.Errors, so a failing handler still
            // returns null here.
            Host.Frame(() => method.Invoke(target, values));
            return null;
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidCastException)
        {
            return "cannot read: " + command;
        }
    }

    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    // The scene's name, the active panels (the active children of the Canvas) and each active text.
    public string Screen()
    {
        var screen = new StringBuilder("[" + Host.SceneName + "]\n");
        var canvas = GameObject.Find("Canvas");
        if (canvas != null)
            screen.Append("panels: " + string.Join(", ", Enumerable.Range(0, canvas.transform.childCount)
                .Select(canvas.transform.GetChild).Where(t => t.gameObject.activeSelf).Select(t => t.name)) + "\n");
        foreach (var component in Host.Components)
        {
            if (component is Text text) screen.Append(Path(component.transform) + ": " + text.text + "\n");
            if (component is InputField field) screen.Append(Path(component.transform) + ": " + field.text + "\n");
        }
        return screen.ToString();
    }

    /// <summary>
    /// Paths stop below Canvas, so the Bet label prints as "LocalRaceTab/Bet".
    /// </summary>
    static string Path(Transform t) { return t.parent == null || t.parent.name == "Canvas" ? t.name : Path(t.parent) + "/" + t.name; }
}

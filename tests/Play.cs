// Plays the example's scenes with the example's commands, as a player would.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tests share static state, such as PlayerPrefs, Host and the console, which is why the
/// assembly attribute turns off parallel runs.
/// </summary>
static class Play
{
    public static string PrefsPath;

    // A new game on a new prefs file.
    public static Game NewGame()
    {
        // The temp file is deleted at once, so the game finds no prefs and starts new.
        PrefsPath = Path.GetTempFileName();
        File.Delete(PrefsPath);
        return new Game(PrefsPath);
    }

    // Runs the commands; returns the screen after the last. No command may be refused, and no script may throw.
    public static string Do(this Game game, params string[] commands)
    {
        foreach (var command in commands) Assert.Null(game.Run(command));
        Assert.Empty(Host.Errors);
        return game.Screen();
    }

    public static T Find<T>() where T : Component { return Object.FindObjectOfType<T>(); }

    public static CarController Car() { return Find<main_menu>()?.car?.GetComponent<CarController>() ?? Find<race_hud>().car.GetComponent<CarController>(); }

    public static int Cash { get { return PlayerPrefs.GetInt("Cash"); } }
}

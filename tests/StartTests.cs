/*
 * Runs the program's entry point against a temporary prefs file with redirected console input and
 * output, then checks the printed screen, the music object and the tab-separated lines saved to
 * that file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Captures everything printed and restores standard output even if Main throws, so later
    /// output still reaches the console.
    /// </summary>
    static string Start(string prefs, string input)
    {
        var output = new StringWriter();
        Console.SetIn(new StringReader(input));
        Console.SetOut(output);
        try { Program.Main(new[] { prefs }); }
        finally { Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true }); }
        return output.ToString();
    }

    [Fact]
    public void ANewGameOpensTheGarageAndIsKeptInThePrefsFile()
    {
        var prefs = Path.GetTempFileName();
        // Deleting the just-created temp file means the start finds no prefs file at all.
        File.Delete(prefs);
        var screen = Start(prefs, "");
        Assert.Contains("panels: TopBar, CarInfo, Menu", screen);
        Assert.Contains("CarInfo/car_info: CAR: HATCH - 150HP", screen);
        Assert.Contains("TopBar/Bank: 1000$", screen);
        var music = GameObject.Find("music");
        Assert.Contains(music.GetComponent<AudioSource>().clip, music.GetComponent<random_song>().Songs);
        Assert.True(music.GetComponent<AudioSource>().isPlaying);

        var saved = File.ReadAllText(prefs);
        Assert.Contains("int\tCash\t1000\n", saved);
        Assert.Contains("int\tNewGame\t1\n", saved);
        Assert.Contains("int\tHatch\t1\n", saved);
        Assert.Matches(new Regex("string\tName\tPlayer[0-9]{6}\n"), saved);

        // Editing only the cash line shows the second start loads saved values instead of
        // defaults.
        File.WriteAllText(prefs, saved.Replace("int\tCash\t1000", "int\tCash\t4321"));
        Assert.Contains("TopBar/Bank: 4321$", Start(prefs, ""));
        Assert.Empty(Host.Errors);
    }
}

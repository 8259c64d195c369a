/*
 * Races race_1 against the bot by sending race_hud commands and waits in 0.02 s steps, then checks
 * the timers, the car state and the prefs. ToTheLine seeds Random so the bot's draw and the prize
 * repeat, opens the race from the map and holds the gas. Drive then waits or shifts up until the
 * HUD reports a finish. Cash starts at 1000, so a win is checked as 1000 plus the prize read
 * before the run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
    /// <summary>
    /// Looked up again on every use, so it follows the race_hud of the scene loaded last.
    /// </summary>
    static race_hud Hud { get { return Play.Find<race_hud>(); } }

    // Loads race_1 from the map with the bot's draw fixed, and revs the engine before the start.
    static void ToTheLine(Game game, int seed = 2)
    {
        Random.InitState(seed);
        game.Do("main_menu.OpenMap", "main_menu.Race race_1", "wait 0.1", "race_hud.SetGas true");
    }

    // Drives to the finish; a shifting driver shifts up at the top of each gear.
    static string Drive(Game game, bool shift)
    {
        // At most 2000 steps of 0.02 s, or 40 s of race time, so a car that never finishes ends
        // the loop instead of hanging the test.
        for (int i = 0; i < 2000 && !Hud.Finish; i++)
        {
            var car = Play.Car();
            // Speed is compared with Gears[GearIndex], so each entry serves as that gear's top
            // speed. At 98% of it, and not during a shift, the driver shifts up.
            game.Do(shift && !car.Clutch && car.Speed >= car.Gears[car.GearIndex] * 0.98f ? "race_hud.ShiftUp" : "wait 0.02");
        }
        return game.Do("wait 0.1");
    }

    [Fact]
    public void TheCarComesToTheLineAsTheGarageStoredIt()
    {
        var game = Play.NewGame();
        // 10000$ makes every part and stage below affordable.
        PlayerPrefs.SetInt("Cash", 10000);
        game.Do("main_menu.BodyTuning", "touch 1.3 0.35", "main_menu.NextPart", "main_menu.BuyPart", "main_menu.Back");
        game.Do("main_menu.GoRims", "main_menu.NextRims", "main_menu.BuyRims");
        game.Do("main_menu.GoDecals", "touch 0 0 1 0.5", "main_menu.BuyDecal");
        game.Do("main_menu.GoBodyPaint", "main_menu.SetS 1", "main_menu.SetV 1", "main_menu.SetHUE 120", "main_menu.SaveColor");
        game.Do("main_menu.GoSetup", "main_menu.Set1Gear 3", "main_menu.SetMaxRPM 7500", "main_menu.Back", "main_menu.GoEngine");
        // Tires is bought four times, and at four stages the car is expected to run drag tires
        // with the rear wheel showing child 3.
        foreach (var stage in new[] { "TurboStage", "NitrousStage", "ClutchStage", "TiresStage", "TiresStage", "TiresStage", "TiresStage" })
            game.Do("main_menu.GoStages " + stage, "main_menu.UpStage", "main_menu.Back");

        ToTheLine(game);
        var car = Play.Car();
        Assert.Equal("Hatch", car.name);
        Assert.True(car.hoods[1].activeSelf);
        Assert.True(car.FrontWheel.transform.GetChild(1).gameObject.activeSelf);
        Assert.True(car.DragTires);
        Assert.True(car.RearWheel.transform.GetChild(3).gameObject.activeSelf);
        Assert.Equal(new Vector3(1, 0.5f, 0), car.transform.Find("decals/0").localPosition);
        Assert.Equal(new Color(0, 1, 0), car.GetComponent<SpriteRenderer>().color);
        // Each value follows from the garage setup: 0.39 / 3 * 400 = 52, the 7500 limit, 150 + 45
        // = 195 HP, 20 nitro power, and a shift time of 0.375 against the stock 0.4.
        Assert.Equal(52f, car.Gears[0], 3);
        Assert.Equal(7500, car.MaxRPM);
        Assert.Equal(195f, car.HP);
        Assert.Equal(20, car.nitroPower);
        Assert.Equal(0.375f, car.ShiftTime);

        var bot = Hud.bot.GetComponent<CarController>();
        Assert.True(bot.Bot);
        // The bot's power is expected within 92% to 102% of the player's 195, that is 179.4 to
        // 198.9.
        Assert.InRange(bot.HP, 195 * 0.92f, 195 * 1.02f);
        Assert.Contains("panels: Gauges, Timers, LightFX, GasButton", game.Screen());
        Assert.True(car.EngineSound.pitch > 0.5f);
        // Revving before the start must raise the engine pitch above 0.5 and move the needle off
        // 114.
        Assert.NotEqual(114f, Hud.rpm_pointer.localEulerAngles.z);
        // After 4 s the start has passed: the gas button gives way to the shift and nitro buttons,
        // and the car is moving.
        Assert.Contains("panels: Gauges, Timers, LightFX, ShiftButton, NitroButton", game.Do("wait 4"));
        Assert.False(car.Clutch);
        Assert.True(car.Speed > 0);
    }

    [Fact]
    public void AWellShiftedCarWinsAndIsPaidOnce()
    {
        var game = Play.NewGame();
        ToTheLine(game);
        var prize = PlayerPrefs.GetInt("Prize");
        var screen = Drive(game, shift: true);
        // The prize shown is the one stored when the race was loaded.
        Assert.Contains("FinishTab/Dialog/state: YOU WIN!", screen);
        Assert.Contains("FinishTab/Dialog/prize: " + prize + "$", screen);
        Assert.Contains("FinishTab/Dialog/time: Your Time: " + Hud.timer.ToString("F3") + " sec", screen);
        Assert.InRange(Hud.timer, 5f, 15f);
        Assert.Contains("Timers/Time100: 0-100km: " + Hud.timer100.ToString("F3") + " sec", screen);
        Assert.True(Hud.timer100 < Hud.timer);
        // After a further wait, cash must have risen by exactly one prize, and the garage bank
        // must show the same sum.
        game.Do("wait 1");
        Assert.Equal(1000 + prize, Play.Cash);
        Assert.Contains("TopBar/Bank: " + (1000 + prize) + "$", game.Do("race_hud.BackToGarage", "wait 0.1"));
    }

    [Fact]
    public void ACarThatNeverShiftsLoses()
    {
        var game = Play.NewGame();
        ToTheLine(game);
        var screen = Drive(game, shift: false);
        Assert.Contains("FinishTab/Dialog/state: YOU LOSE.", screen);
        Assert.Contains("FinishTab/Dialog/prize: 0$", screen);
        Assert.Equal(1000, Play.Cash);
        // Only the bot shifts in this race, and it is expected to reach at least index 3, the
        // fourth gear.
        Assert.True(Hud.bot.GetComponent<CarController>().GearIndex >= 3);
    }

    [Fact]
    public void EngineStagesMakeTheCarFaster()
    {
        var game = Play.NewGame();
        ToTheLine(game);
        Drive(game, shift: true);
        var stock = Hud.timer;
        game.Do("race_hud.BackToGarage", "wait 0.1", "main_menu.GoEngine", "main_menu.GoStages TurboStage", "main_menu.UpStage", "main_menu.Back", "main_menu.Back");
        ToTheLine(game);
        Drive(game, shift: true);
        // One turbo stage must cut the time by more than 0.2 s, and the failure message shows both
        // times.
        Assert.True(Hud.timer < stock - 0.2f, Hud.timer + " against " + stock);
    }

    [Fact]
    public void NitrousFiresOnlyWithAStageAndRunsOut()
    {
        var game = Play.NewGame();
        ToTheLine(game);
        game.Do("wait 4", "race_hud.ShotNitrous 1", "wait 1");
        // Without a nitrous stage, firing the nitrous does nothing.
        Assert.Equal(0, Play.Car().nitroActive);

        game.Do("race_hud.BackToGarage", "wait 0.1", "main_menu.GoEngine", "main_menu.GoStages NitrousStage", "main_menu.UpStage", "main_menu.Back", "main_menu.Back");
        ToTheLine(game);
        Assert.Contains("NitroButton", game.Do("wait 4", "race_hud.ShotNitrous 1", "wait 1"));
        var car = Play.Car();
        // After 1 s of use, about 2 units are expected to be left and the gauge to stand about 100
        // high.
        Assert.Equal(1, car.nitroActive);
        Assert.InRange(car.nitroAmount, 1.9f, 2.1f);
        Assert.InRange(Hud.NitroAmount.sizeDelta.y, 95f, 105f);
        // Another 2.1 s runs the nitrous out: power and active flag drop to 0 and the button goes.
        game.Do("wait 2.1");
        Assert.Equal(0, car.nitroPower);
        Assert.Equal(0, car.nitroActive);
        Assert.DoesNotContain("NitroButton", game.Screen());
    }

    [Fact]
    public void ShiftingStaysWithinTheGearbox()
    {
        var game = Play.NewGame();
        ToTheLine(game);
        var car = Play.Car();
        // LeftControl shifts down and stays at index 0 in first gear. LeftShift shifts up and
        // holds the clutch until the 0.4 s shift time ends.
        game.Do("wait 4", "key LeftControl");
        Assert.Equal(0, car.GearIndex);
        game.Do("key LeftShift");
        Assert.Equal(1, car.GearIndex);
        Assert.True(car.Clutch);
        game.Do("wait 0.4");
        Assert.False(car.Clutch);
        game.Do("key LeftControl", "wait 0.4");
        Assert.Equal(0, car.GearIndex);
        // Six more upshifts from first are expected to end on the top gear and stay there.
        for (int i = 0; i < 6; i++) game.Do("race_hud.ShiftUp", "wait 0.4");
        Assert.Equal(car.Gears.Length - 1, car.GearIndex);
    }

    [Fact]
    public void TheBotShiftsItselfAndFiresItsNitrous()
    {
        var game = Play.NewGame();
        game.Do("main_menu.GoEngine", "main_menu.GoStages NitrousStage", "main_menu.UpStage", "main_menu.Back", "main_menu.Back");
        ToTheLine(game);
        var bot = Hud.bot.GetComponent<CarController>();
        // 14 s are sampled every 0.02 s, and Distinct keeps each gear in the order first seen.
        // Equality with 0..n-1 therefore means the bot went up one gear at a time, with no skips,
        // and reached at least index 3.
        var gears = Enumerable.Range(0, 700).Select(i => { game.Do("wait 0.02"); return bot.GearIndex; }).Distinct().ToList();
        Assert.Equal(Enumerable.Range(0, gears.Count), gears);
        Assert.True(gears.Count >= 4);
        // The test takes less than 3 units of nitrous left to mean the bot fired its nitrous.
        Assert.True(bot.nitroAmount < 3f);
    }

    [Fact]
    public void NextRaceSetsANewPrizeAndRunsTheRaceAgain()
    {
        var game = Play.NewGame();
        // Seed 3 is used so that the next draw is expected to give a different prize.
        ToTheLine(game, seed: 3);
        var prize = PlayerPrefs.GetInt("Prize");
        Drive(game, shift: true);
        // NextRace clears the finish tab and restarts at the line, and the second run must also
        // finish.
        var screen = game.Do("race_hud.NextRace", "wait 0.1");
        Assert.NotEqual(prize, PlayerPrefs.GetInt("Prize"));
        Assert.DoesNotContain("FinishTab", screen);
        Assert.Contains("panels: Gauges, Timers, LightFX, GasButton", screen);
        Assert.Contains("FinishTab/Dialog/state: ", Drive(game, shift: true));
    }
}

/*
 * Drives the garage menu with Play.Do command strings and checks three things: the screen text
 * each command returns, the PlayerPrefs keys that purchases write, and which of the car's part
 * objects are active. Each test starts from Play.NewGame on an empty prefs file, and the amounts
 * show a starting bank of 1000$, since a 900$ car leaves 100$. Previews are expected to change the
 * car at once and cost nothing. Only the buying commands (Buy..., SaveColor, UpStage) take cash
 * and write a key, and Back is expected to put back whatever was only previewed.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GarageTests
{
    /// <summary>
    /// Looked up again on every use rather than cached, so it follows whichever main_menu is live
    /// after a scene load.
    /// </summary>
    static main_menu Menu { get { return Play.Find<main_menu>(); } }

    /// <summary>
    /// activeSelf is the variant's own flag, so the result does not depend on whether a parent is
    /// active.
    /// </summary>
    static bool Active(GameObject[] variants, int index) { return variants[index].activeSelf; }

    [Fact]
    public void TheDealerSellsACarAndPutsTheSelectedOneOnTheStand()
    {
        var game = Play.NewGame();
        // NextCar previews the second car, a 190 HP coupe priced 900$, without buying it.
        var screen = game.Do("main_menu.GoGarage", "main_menu.NextCar");
        Assert.Contains("CarInfo/car_info: CAR: COUPE - 190HP", screen);
        Assert.Contains("Garage/car_price/price: 900$", screen);
        Assert.Equal(Menu.tone1, Menu.click_fx.clip);
        // 1000 - 900 leaves the 100$ bank, and buying stores the Coupe flag and selects car index
        // 1.
        screen = game.Do("main_menu.BuyCar");
        Assert.Contains("TopBar/Bank: 100$", screen);
        Assert.Contains("CarInfo/car_info: CAR: COUPE - 190HP", screen);
        Assert.Equal(1, PlayerPrefs.GetInt("Coupe"));
        Assert.Equal(1, PlayerPrefs.GetInt("Car"));

        game.Do("main_menu.GoGarage");
        Assert.Equal(Menu.click1, Menu.click_fx.clip);
        // The stock Hatch is owned, so no price panel is expected.
        screen = game.Do("main_menu.PrevCar");
        Assert.DoesNotContain("car_price", screen);
        // Back keeps the bought Coupe selected, not the Hatch that was only previewed.
        screen = game.Do("main_menu.Back");
        Assert.Contains("panels: TopBar, CarInfo, Menu", screen);
        Assert.Contains("CarInfo/car_info: CAR: COUPE - 190HP", screen);
        Assert.Equal("Coupe", Menu.car.name);
    }

    [Fact]
    public void ABodyPartIsPickedByTouchSwitchedBoughtAndPutBack()
    {
        var game = Play.NewGame();
        Assert.Contains("panels: TopBar, Body", game.Do("main_menu.BodyTuning"));
        Assert.True(Play.Car().transform.Find("parts").gameObject.activeSelf);
        // A touch at x 1.3 is expected to land on the hood and open its selection tab.
        var screen = game.Do("touch 1.3 0.35");
        Assert.Contains("panels: TopBar, SelectTab", screen);
        Assert.Contains("SelectTab/SelectedPartName: HOOD", screen);
        // Hood variant 1 is previewed on the car and priced 100$.
        Assert.Contains("SelectTab/part_price: 100$", game.Do("main_menu.NextPart"));
        Assert.True(Active(Play.Car().hoods, 1));
        // Buying takes 100 of the 1000, and the Hatchhood key holds the chosen index 1.
        Assert.Contains("panels: TopBar, Body", game.Do("main_menu.BuyPart"));
        Assert.Equal(900, Play.Cash);
        Assert.Equal(1, PlayerPrefs.GetInt("Hatchhood"));

        // A touch at x -1.5 is expected to land on the trunk instead.
        screen = game.Do("touch -1.5 0.35", "main_menu.NextPart");
        Assert.Contains("SelectTab/SelectedPartName: TRUNK", screen);
        Assert.True(Active(Play.Car().trunks, 1));
        // Back returns the unbought trunk preview to variant 0 and leaves the bought hood on.
        game.Do("main_menu.Back");
        Assert.True(Active(Play.Car().trunks, 0));
        Assert.False(Active(Play.Car().trunks, 1));
        Assert.True(Active(Play.Car().hoods, 1));
    }

    [Fact]
    public void PaintAndNeonArePreviewedSavedAndPutBack()
    {
        var game = Play.NewGame();
        var body = Play.Car().GetComponent<SpriteRenderer>();
        var shadow = Play.Car().Shadow.GetComponent<SpriteRenderer>();
        // With saturation and value at 1, hue 120 is pure green, and the front bumper takes the
        // body colour too.
        game.Do("main_menu.GoBodyPaint", "main_menu.SetS 1", "main_menu.SetV 1", "main_menu.SetHUE 120");
        Assert.Equal(new Color(0, 1, 0), body.color);
        Assert.Equal(new Color(0, 1, 0), Play.Car().f_bumpers[0].GetComponent<SpriteRenderer>().color);
        // With Neon as the target, hue 240 tints the shadow sprite blue, and the unsaved green
        // body goes back to white.
        game.Do("main_menu.SetPaintPart Neon", "main_menu.SetHUE 240");
        Assert.Equal(new Color(0, 0, 1), shadow.color);
        Assert.Equal(Color.white, body.color);
        // Saving charges 100$ and stores the neon colour one channel per key.
        game.Do("main_menu.SaveColor");
        Assert.Equal(900, Play.Cash);
        Assert.Equal(1f, PlayerPrefs.GetFloat("HatchNeonColorB"));

        // A new preview at hue 0 turns the body red until Back, which restores white and keeps the
        // saved blue neon.
        game.Do("main_menu.GoBodyPaint", "main_menu.SetHUE 0");
        Assert.Equal(new Color(1, 0, 0), body.color);
        game.Do("main_menu.Back");
        Assert.Equal(Color.white, body.color);
        Assert.Equal(new Color(0, 0, 1), shadow.color);
    }

    [Fact]
    public void EngineStagesAreSoldUpToTheFifthAndRaiseThePower()
    {
        var game = Play.NewGame();
        // The first turbo stage is expected to cost 620$ for 45 hp.
        var screen = game.Do("main_menu.GoEngine", "main_menu.GoStages TurboStage");
        Assert.Contains("StagesTab/price/stage_price: 620$", screen);
        Assert.Contains("StagesTab/gain/stage_hp: +45 hp", screen);
        // 150 + 45 gives 195 HP, the next stage costs twice as much (1240$), 1000 - 620 leaves
        // 380, and only the first stage lamp is lit.
        screen = game.Do("main_menu.UpStage");
        Assert.Contains("CarInfo/car_info: CAR: HATCH - 195HP", screen);
        Assert.Contains("StagesTab/price/stage_price: 1240$", screen);
        Assert.True(Menu.stages.GetChild(0).gameObject.activeSelf);
        Assert.False(Menu.stages.GetChild(1).gameObject.activeSelf);
        Assert.Equal(380, Play.Cash);
        // 1240$ is more than the 380 left, so the stage stays at 1.
        game.Do("main_menu.UpStage");
        Assert.Equal(1, PlayerPrefs.GetInt("HatchTurboStage"));
        // Stepping down returns to the stock 150 HP.
        Assert.Contains("CAR: HATCH - 150HP", game.Do("main_menu.DownStage"));

        // The clutch tab of a car with no clutch stage is expected to show a shift time of 0.4 s.
        game.Do("main_menu.Back", "main_menu.GoStages ClutchStage");
        Assert.Contains("Shift Time: 0.400 sec", game.Screen());
    }

    [Fact]
    public void AStageStopsAtTheFifth()
    {
        var game = Play.NewGame();
        game.Do("main_menu.GoEngine", "main_menu.GoStages AirStage");
        // Six presses where there are only five stages: the sixth must be refused.
        for (int i = 0; i < 6; i++) game.Do("main_menu.UpStage");
        Assert.Equal(5, PlayerPrefs.GetInt("HatchAirStage"));
        // 750$ is spent over the five stages, the price panel is gone at the top stage, and the
        // air stages add 10 HP to the stock 150.
        Assert.Equal(250, Play.Cash);
        var screen = game.Screen();
        Assert.DoesNotContain("stage_price", screen);
        Assert.Contains("CAR: HATCH - 160HP", screen);
        Assert.True(Menu.stages.GetChild(4).gameObject.activeSelf);
    }

    [Fact]
    public void NothingIsSoldWithTooLittleCash()
    {
        var game = Play.NewGame();
        // 99$ is one short of the cheapest price seen in these tests (100$), so every purchase
        // below must be refused.
        PlayerPrefs.SetInt("Cash", 99);
        game.Do("main_menu.GoGarage", "main_menu.NextCar", "main_menu.BuyCar", "main_menu.Back");
        game.Do("main_menu.BodyTuning", "touch 1.3 0.35", "main_menu.NextPart", "main_menu.BuyPart", "main_menu.Back", "main_menu.Back");
        game.Do("main_menu.GoBodyPaint", "main_menu.SetHUE 120", "main_menu.SaveColor", "main_menu.Back");
        game.Do("main_menu.GoEngine", "main_menu.GoStages TurboStage", "main_menu.UpStage", "main_menu.Back", "main_menu.Back");
        game.Do("main_menu.GoRims", "main_menu.NextRims", "main_menu.BuyRims", "main_menu.Back");
        game.Do("main_menu.GoDecals", "main_menu.BuyDecal", "main_menu.Back");
        Assert.Equal(99, Play.Cash);
        // No purchase key may be set, and the saved red channel stays at 1, so the unpaid green
        // preview (red 0) was not stored.
        foreach (var key in new[] { "Coupe", "Hatchhood1", "HatchTurboStage", "HatchRims1", "HatchDecal0" }) Assert.Equal(0, PlayerPrefs.GetInt(key));
        Assert.Equal(1f, PlayerPrefs.GetFloat("HatchBodyColorR"));
        // The selected car is still index 0, the Hatch.
        Assert.Equal(0, PlayerPrefs.GetInt("Car"));
    }

    [Fact]
    public void WhatIsOwnedIsNotPaidTwice()
    {
        var game = Play.NewGame();
        // Rims 1 cost 600 and leave 400, and coming back to them later shows no price.
        game.Do("main_menu.GoRims", "main_menu.NextRims", "main_menu.BuyRims", "main_menu.GoRims", "main_menu.PrevRims", "main_menu.NextRims");
        Assert.DoesNotContain("rims_price", game.Screen());
        game.Do("main_menu.BuyRims");
        game.Do("main_menu.BodyTuning", "touch 1.3 0.35", "main_menu.NextPart", "main_menu.BuyPart");
        // The hood costs 100 once, and picking and buying it again is free: 1000 - 600 - 100 =
        // 300.
        game.Do("touch 1.3 0.35", "main_menu.NextPart", "main_menu.BuyPart");
        Assert.Equal(300, Play.Cash);
        // BuyCar on the owned Hatch must leave the cash alone.
        game.Do("main_menu.Back", "main_menu.Back", "main_menu.GoGarage", "main_menu.BuyCar");
        Assert.Equal(300, Play.Cash);
    }

    [Fact]
    public void RimsAreShownOnBothWheelsBoughtAndPutBack()
    {
        var game = Play.NewGame();
        // Rims variant 1 costs 600$ and is shown as child 1 of both wheels.
        Assert.Contains("RimsTab/rims_price: 600$", game.Do("main_menu.GoRims", "main_menu.NextRims"));
        var car = Play.Car();
        Assert.True(car.FrontWheel.transform.GetChild(1).gameObject.activeSelf);
        Assert.True(car.RearWheel.transform.GetChild(1).gameObject.activeSelf);
        game.Do("main_menu.BuyRims");
        Assert.Equal(400, Play.Cash);
        Assert.Equal(1, PlayerPrefs.GetInt("HatchRims"));

        // Pressing NextRims twice previews variant 2, and Back puts the rear wheel back on the
        // bought variant 1.
        game.Do("main_menu.GoRims", "main_menu.NextRims", "main_menu.NextRims", "main_menu.Back");
        Assert.True(car.RearWheel.transform.GetChild(1).gameObject.activeSelf);
        Assert.False(car.RearWheel.transform.GetChild(2).gameObject.activeSelf);
    }

    [Fact]
    public void TheGearboxSetupIsStoredForTheCar()
    {
        var game = Play.NewGame();
        var screen = game.Do("main_menu.GoSetup");
        // Stock values are a first-gear ratio of 2.529 and a 7000 rpm limit, which the slider also
        // holds.
        Assert.Contains("Setup/gearbox/gear 1/value/number: 2.529", screen);
        Assert.Contains("Setup/MaxRPM/value/number: 7000 rpm", screen);
        Assert.Equal(7000, Menu.Setup.transform.Find("MaxRPM").GetComponent<Slider>().value);
        screen = game.Do("main_menu.Set1Gear 3", "main_menu.SetMaxRPM 7500");
        Assert.Contains("Setup/gearbox/gear 1/value/number: 3.000", screen);
        Assert.Contains("Setup/MaxRPM/value/number: 7500 rpm", screen);

        // The race loads the stored setup. The expected first-gear value is 0.39 / ratio * 400, so
        // ratio 3 gives 52, where the stock 2.529 would give about 61.68.
        game.Do("main_menu.Back", "main_menu.Race race_1", "wait 0.1");
        Assert.Equal(0.39f / 3 * 400, Play.Car().Gears[0], 3);
        Assert.Equal(7500, Play.Car().MaxRPM);
    }

    [Fact]
    public void ADecalIsMovedScaledTurnedBoughtAndRemoved()
    {
        var game = Play.NewGame();
        // In the starting mode a touch moves the decal to (1, 0.5). In mode 1 a y drag of 0.3 is
        // expected to give a scale of 1.3.
        game.Do("main_menu.GoDecals", "touch 0 0 1 0.5", "main_menu.SetDecalMode 1", "touch 0 0 0 0.3");
        Assert.Equal(1.3f, PlayerPrefs.GetFloat("HatchDecal0Scale"), 4);
        // Dragged past its top, the decal stops at 1.6, and the saved scale is the one shown.
        game.Do("touch 0 0 0 0.5", "touch 0 0 0 0.5", "main_menu.SetDecalMode 2", "touch 0 0 0 2");
        Assert.Equal(1.6f, PlayerPrefs.GetFloat("HatchDecal0Scale"), 4);
        Assert.Equal(1f, PlayerPrefs.GetFloat("HatchDecal0PosX"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("HatchDecal0PosY"));
        // In mode 2 the y drag of 2 is expected to turn the decal 20 degrees.
        Assert.Equal(20f, PlayerPrefs.GetFloat("HatchDecal0Rotate"), 4);
        // The decal costs 150 (1000 - 150 = 850) and stays on the car as the decals child named by
        // its index.
        Assert.Contains("panels: TopBar, CarInfo, Menu", game.Do("main_menu.BuyDecal"));
        Assert.Equal(850, Play.Cash);
        var decals = Play.Car().transform.Find("decals");
        Assert.NotNull(decals.Find("0"));

        // A second decal is previewed as child 1 with sprite 1, and Back removes it because it was
        // not bought.
        game.Do("main_menu.GoDecals", "main_menu.NextDecal");
        Assert.Equal(Play.Car().decals[1], decals.Find("1").GetComponent<SpriteRenderer>().sprite);
        game.Do("main_menu.Back");
        Assert.Null(decals.Find("1"));
        // RemoveDecal takes the bought decal off the car and clears its key.
        game.Do("main_menu.GoDecals", "main_menu.RemoveDecal");
        Assert.Null(decals.Find("0"));
        Assert.Equal(0, PlayerPrefs.GetInt("HatchDecal0"));
    }

    [Fact]
    public void TheMapStartsARaceAndExitWritesThePrefs()
    {
        var game = Play.NewGame();
        Assert.Contains("panels: TopBar, Map, MapMenu", game.Do("main_menu.OpenMap"));
        Assert.Contains("panels: TopBar, CarInfo, Menu", game.Do("main_menu.Back"));
        // Racing from the map loads the race_1 scene and draws a prize between 50 and 100.
        var screen = game.Do("main_menu.OpenMap", "main_menu.Race race_1");
        Assert.StartsWith("[race_1]", screen);
        Assert.InRange(PlayerPrefs.GetInt("Prize"), 50, 100);

        game = Play.NewGame();
        // Exiting stops the host and writes the prefs file, where the NewGame flag is expected as
        // the tab-separated line int, NewGame, 1.
        game.Do("main_menu.ExitGame");
        Assert.False(Host.Running);
        Assert.Contains("int\tNewGame\t1", File.ReadAllText(Play.PrefsPath));
    }
}

/*
 * Checks the LAN tab and lobby against the networking stub, where no peer ever connects. Connect
 * and InitializeServer only queue their callback with Host.Later, so each test waits 0.1 s before
 * the lobby shows.
 */
using UnityEngine;
using Xunit;

public class LanTests
{
    [Fact]
    public void TheLanTabKeepsTheLastIPAndABetNoBiggerThanTheCash()
    {
        var game = Play.NewGame();
        // A bet of 1001 is above the 1000$ bank, so the earlier 300 is kept.
        var screen = game.Do("main_menu.GoLocalRace", "main_menu.SetBet 300", "main_menu.SetBet 1001", "main_menu.SetIP 127.0.0.1");
        Assert.Contains("panels: TopBar, LocalRaceTab", screen);
        Assert.Contains("LocalRaceTab/Bet: 300$", screen);
        Assert.Equal(300, PlayerPrefs.GetInt("Bet"));
        Assert.Equal("127.0.0.1", PlayerPrefs.GetString("LastIP"));
        Assert.Contains("panels: TopBar, CarInfo, Menu", game.Do("main_menu.Back"));
        game.Do("main_menu.ExitGame");
        // A new Game on the prefs file that ExitGame wrote must bring back both the IP and the
        // bet.
        game = new Game(Play.PrefsPath);
        screen = game.Do("main_menu.GoLocalRace");
        Assert.Contains("LocalRaceTab/ip_connect: 127.0.0.1", screen);
        Assert.Contains("LocalRaceTab/Bet: 300$", screen);
        Assert.Contains("LocalRaceTab/State: Joining...", game.Do("main_menu.JoinLobby"));
        Assert.Contains("Lobby/State: Waiting for Player 1...", game.Do("wait 0.1"));
    }

    [Fact]
    public void JoiningNeedsAnIPOfFiveCharactersAndWaitsForTheHost()
    {
        var game = Play.NewGame();
        // An empty IP and the four-character ::01 must both be refused.
        Assert.Contains("LocalRaceTab/State: IP is invalid!", game.Do("main_menu.GoLocalRace", "main_menu.JoinLobby"));
        Assert.Contains("LocalRaceTab/State: IP is invalid!", game.Do("main_menu.SetIP ::01", "main_menu.JoinLobby"));
        Assert.Contains("LocalRaceTab/State: Joining...", game.Do("main_menu.SetIP 127.0.0.1", "main_menu.JoinLobby"));
        var screen = game.Do("wait 0.1");
        Assert.StartsWith("[race_1]", screen);
        Assert.Contains("Lobby/State: Waiting for Player 1...", screen);
        Assert.Equal(1, PlayerPrefs.GetInt("Network"));
        // A joining client waits for the host and has no Player car of its own.
        Assert.Null(GameObject.FindGameObjectWithTag("Player"));
        Assert.StartsWith("[garage]", game.Do("race_hud.BackToGarage"));
    }

    [Fact]
    public void TheHostWaitsInTheLobbyWithItsOwnTunedCar()
    {
        var game = Play.NewGame();
        game.Do("main_menu.GoRims", "main_menu.NextRims", "main_menu.BuyRims");
        var screen = game.Do("main_menu.GoLocalRace", "main_menu.StartLobby", "wait 0.1");
        // StartLobby makes this game the server, and the lobby shows its address from
        // Network.player.
        Assert.True(Network.isServer);
        Assert.Contains("panels: Lobby", screen);
        Assert.Contains("Lobby/YourIP: Your IP: " + Network.player.ipAddress, screen);
        var car = Play.Car();
        // The stub's Network.Instantiate marks the car's view as this game's own, and the bought
        // rims come with the car.
        Assert.True(car.isMine);
        Assert.True(car.netview.isMine);
        Assert.True(car.RearWheel.transform.GetChild(1).gameObject.activeSelf);

        // Leaving the lobby disconnects and clears the server flag, and the menu is back after the
        // next wait.
        Assert.StartsWith("[garage]", game.Do("race_hud.BackToGarage"));
        Assert.False(Network.isServer);
        Assert.Contains("panels: TopBar, CarInfo, Menu", game.Do("wait 0.1"));
    }
}

using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>One short test a job of ../shared/JOBS.md, through the example's scene and the game's scripts.</summary>
public class JobTests
{
    [Fact]
    public void Job01_StartsConnectedWithTheSavedNameAndTheErrorPanelOnce()
    {
        Play.Start();
        Play.CreateRoom();
        DBGameManager.ConnectionError = true;
        PhotonNetwork.Disconnect();
        Play.Restart();
        var screen = Host.Show();
        Assert.True(PhotonNetwork.IsConnected);
        Assert.Contains("NameField: Ann\n", screen);
        Assert.Contains("PanelError: A player left the game", screen);
        Assert.False(DBGameManager.ConnectionError);
        Play.Restart();
        Assert.DoesNotContain("PanelError", Host.Show());
    }

    [Fact]
    public void Job02_CreateRoomShowsCodeCountTextsAndOneDwarfAtALobbyStart()
    {
        Play.Start();
        Play.Do("type NameField Ann", "click CreateRoom", "wait 2");
        var screen = Host.Show();
        Assert.Matches(@"RoomName: [A-Y]{7}\n", screen);
        Assert.Contains("PlayerNum: 1/10", screen);
        Assert.Contains("ButtonStart: Press Space to start", screen);
        Assert.Contains("CoopText: F1: team game", screen);
        var dwarf = Assert.Single(Play.Named("PlayerCharacter(Clone)")).transform.position;
        var starts = GameObject.Find("LevelLobby").GetComponent<DBLevelController>().startPositions;
        Assert.Contains(starts, s => (s.position - dwarf).magnitude < 0.1f);
        Assert.True((GameObject.Find("Main Camera").transform.position - dwarf - DBCamera.instance.GameViewOffset).magnitude < 0.01f);
        Assert.Equal("Ann", PlayerPrefs.GetString("LocalName"));
    }
}

public class MultiplayerTests
{
    [Fact]
    public void Job03_JoinRandomShowsBothPlayersOnBoth()
    {
        using var bob = Play.Bob();
        var screen = bob.Show();
        Assert.Contains("PlayerNum: 2/10", screen);
        Assert.Equal(2, screen.Split("PlayerCharacter(Clone)").Length - 1);
        Assert.Contains("CoopText:", screen);
        Assert.DoesNotContain("ButtonStart:", screen);
        Assert.Contains("PlayerNum: 2/10", Host.Show());
    }

    [Fact]
    public void Job04_JoinByCodeInAnyCaseAndWrongCodes()
    {
        Play.Start();
        var code = Play.CreateRoom();
        using var bob = new Play.Player("type RoomCode ZZZZZZZ", "click JoinExistingRoom");
        Assert.Contains("RoomCode: Wrong Code", bob.Show());
        bob.Say("type RoomCode", "click JoinExistingRoom");
        Assert.Contains("RoomCode: Wrong Code", bob.Show());
        bob.Say("type RoomCode " + code.ToLowerInvariant(), "click JoinExistingRoom", "wait 1");
        Assert.Contains("PlayerNum: 2/10", bob.Show());
        Assert.Contains("PlayerNum: 2/10", Host.Show());
    }

    [Fact]
    public void Job05_F1TogglesTheTeamMarkerOnAll()
    {
        using var bob = Play.Bob();
        Play.Do("key F1", "wait 0.5");
        Assert.Contains("TeamMarker: X", Host.Show());
        Assert.Contains("TeamMarker: X", bob.Show());
        Play.Do("key F1", "wait 0.5");
        Assert.Contains("TeamMarker: \n", Host.Show());
        Assert.Contains("TeamMarker: \n", bob.Show());
    }

    [Fact]
    public void Job13_APlayerLeavingSendsTheOthersBackToTheMenu()
    {
        using var bob = Play.Bob();
        bob.Say("quit");
        Play.Until(() => GameObject.Find("PanelError") != null);
        Assert.False(PhotonNetwork.IsConnected);
        float left = Time.time;
        Play.Until(() => PhotonNetwork.IsConnected, 7);
        Assert.True(Time.time - left > 5);
        Assert.Contains("PanelError: A player left the game", Host.Show());
        Assert.Equal(DBGameManager.EGameState.Connected, DBGameManager.instance.CurrentGameState);
    }
}

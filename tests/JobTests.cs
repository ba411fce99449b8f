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

public class MatchTests
{
    [Fact]
    public void Job06_StartTheMatchInTeamMode()
    {
        using var bob = Play.Bob();
        Play.Do("key F1", "key Space");
        Assert.DoesNotContain("ButtonStart", Host.Show());
        Play.Until(() => Play.State(DBGameManager.EGameState.MainGame), 12);
        Assert.True(Time.time > 9);
        Assert.True(Play.Playing("Enter"));
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
        var starts = GameObject.Find("Level5PPl").GetComponent<DBLevelController>().startPositions;
        Play.Do("wait 2");
        foreach (var dwarf in Play.Named("PlayerCharacter(Clone)"))
        {
            var start = starts[dwarf.GetComponent<PhotonView>().ViewID / 1000 - 1].position;
            Assert.True((dwarf.transform.position - start).magnitude < 0.1f);
        }
        var screen = bob.Show();
        foreach (var fruit in new[] { "Apple", "Banana", "Cherry" })
        {
            Assert.Equal(3, Play.Count(screen, "[Emblem" + fruit + "]"));
            Assert.Contains(fruit + "TotalCount: 3", screen);
            Assert.Contains(fruit + "PlayerCount: 2", screen);
        }
        Assert.Equal(8, Play.Count(screen, "Crate(Clone)"));
        Assert.Equal(3, Play.Count(screen, "RGBA(1.000, 0.000, 0.000, 1.000)"));
        Assert.Equal(3, Play.Count(screen, "RGBA(0.000, 0.000, 1.000, 1.000)"));
        Assert.Contains("AppleTotalCount: 3", Host.Show());
    }

    [Fact]
    public void Job07_TheOthersSeeTheDwarfMoveAndItsAnimator()
    {
        using var bob = Play.Bob();
        var bobs = Play.Named("PlayerCharacter(Clone)").Single(g => !g.GetComponent<PhotonView>().IsMine);
        var anim = bobs.GetComponent<Animator>();
        var start = bobs.transform.position;
        bob.Say("key LeftShift+W 1");
        Play.Until(() => anim.GetBool("Sprint") && anim.GetFloat("Speed") > 1 && anim.GetBool("Grounded"), 10);
        Play.Until(() => (bobs.transform.position - start).magnitude > 2);
    }

    [Fact]
    public void Movement_WalkSprintTurnJumpAndDoubleJump()
    {
        Play.Start(4);
        Play.CreateRoom();
        var dwarf = DBGameManager.instance.LocalCharacter.transform;
        var from = dwarf.position;
        Play.Do("key W 1", "wait 1");
        float walk = dwarf.position.z - from.z;
        from = dwarf.position;
        Play.Do("key LeftShift+W 1", "wait 1");
        Assert.True(walk > 1 && dwarf.position.z - from.z > 2 * walk);
        Assert.True((DBCamera.instance.transform.position - dwarf.position - DBCamera.instance.GameViewOffset).magnitude < 0.01f);
        from = dwarf.position;
        Play.Do("key S 1", "wait 1");
        Assert.True(dwarf.position.z < from.z - 1);
        Play.Do("key D");
        Assert.True(dwarf.forward.x > 0.1f);
        Play.Do("key A");
        Assert.True(dwarf.forward.z > 0.999f);
        Play.Do("key Space", "wait 0.3");
        Assert.True(dwarf.position.y > 1);
        Assert.False(Play.Playing("Fart"));
        Play.Do("key Space");
        Assert.True(Play.Playing("Fart"));
        Assert.Single(Play.Named("HitParticle(Clone)"));
        Play.Until(() => DBGameManager.instance.LocalCharacter.grounded && dwarf.position.y < 0.01f);
    }
}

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

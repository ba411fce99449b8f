/*
 * Each fact plays the game's own scripts through the example's scene. Play starts or restarts the
 * host, creates or joins rooms and runs scripted input strings such as "key W 1", "click
 * CreateRoom" or "wait 2". Play.Player and Play.Bob add further clients, which take scripts
 * through Say and are disposed at the end of each using block. Results are read from the text
 * dumps that Show returns, from scene objects found by name, or from static state such as
 * PhotonNetwork, DBGameManager.instance and PlayerPrefs. Timed checks poll with Play.Until and
 * compare Time.time before and after.
 */
using System.Globalization;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>One short test a job of ../shared/JOBS.md, through the example's scene and the game's scripts.</summary>
public class JobTests
{
    /// <summary>
    /// The error flag and the disconnect come after a room exists, so the first Restart lands on
    /// the menu with the flag raised. The menu must show the panel, clear the flag and keep the
    /// connection, and a second Restart must then show no panel.
    /// </summary>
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
        // The trailing newline pins the field's whole text, so a longer name or an empty field
        // would fail.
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
        // The code is seven letters from A to Y with nothing after them; Z never occurs in a code,
        // which Job04 relies on for its wrong code.
        Assert.Matches(@"RoomName: [A-Y]{7}\n", screen);
        Assert.Contains("PlayerNum: 1/10", screen);
        Assert.Contains("ButtonStart: Press Space to start", screen);
        Assert.Contains("CoopText: F1: team game", screen);
        // Assert.Single both checks that there is exactly one spawned dwarf and hands back its
        // position.
        var dwarf = Assert.Single(Play.Named("PlayerCharacter(Clone)")).transform.position;
        var starts = GameObject.Find("LevelLobby").GetComponent<DBLevelController>().startPositions;
        Assert.Contains(starts, s => (s.position - dwarf).magnitude < 0.1f);
        // The camera must already sit at the dwarf plus the game-view offset, within 0.01.
        Assert.True((GameObject.Find("Main Camera").transform.position - dwarf - DBCamera.instance.GameViewOffset).magnitude < 0.01f);
        Assert.Equal("Ann", PlayerPrefs.GetString("LocalName"));
    }
}

public class MultiplayerTests
{
    [Fact]
    public void Job03_JoinRandomShowsBothPlayersOnBoth()
    {
        // Bob is already in the host's room here, as both screens show 2/10.
        using var bob = Play.Bob();
        var screen = bob.Show();
        Assert.Contains("PlayerNum: 2/10", screen);
        Assert.Equal(2, Play.Count(screen, "PlayerCharacter(Clone)"));
        Assert.Contains("CoopText:", screen);
        // The joining client sees the team text but no start prompt, unlike the host's screen in
        // Job02.
        Assert.DoesNotContain("ButtonStart:", screen);
        Assert.Contains("PlayerNum: 2/10", Host.Show());
    }

    [Fact]
    public void Job04_JoinByCodeInAnyCaseAndWrongCodes()
    {
        Play.Start();
        var code = Play.CreateRoom();
        // ZZZZZZZ can't be a created code, and the second try sends an empty code; both must leave
        // the field reading Wrong Code.
        using var bob = new Play.Player("type RoomCode ZZZZZZZ", "click JoinExistingRoom");
        Assert.Contains("RoomCode: Wrong Code", bob.Show());
        bob.Say("type RoomCode", "click JoinExistingRoom");
        Assert.Contains("RoomCode: Wrong Code", bob.Show());
        // Carl's own room keeps one player, so when Bob later joins, the host's 2/10 shows that he
        // reached the host's room and not Carl's.
        using var carl = new Play.Player("click CreateRoom", "wait 2");
        Assert.Contains("PlayerNum: 1/10", carl.Show());
        // The code is typed in lower case to check that joining ignores case.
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
        // Carl joins after the toggle and still sees the marker, so the team state must reach late
        // joiners, not just those present when F1 was pressed.
        using var carl = new Play.Player("click JoinRandom", "wait 2");
        Assert.Contains("TeamMarker: X", carl.Show());
        Play.Do("key F1", "wait 0.5");
        // The newline right after the colon checks that the marker text is empty again.
        Assert.Contains("TeamMarker: \n", Host.Show());
        Assert.Contains("TeamMarker: \n", bob.Show());
    }

    [Fact]
    public void Job13_APlayerLeavingSendsTheOthersBackToTheMenu()
    {
        using var bob = Play.Bob();
        bob.Say("quit");
        // Bob's quit must first drop the host to the error panel and a disconnected state.
        Play.Until(() => GameObject.Find("PanelError") != null);
        Assert.False(PhotonNetwork.IsConnected);
        float left = Time.time;
        Play.Until(() => PhotonNetwork.IsConnected, 7);
        // The reconnect must not come sooner than 5 seconds after the panel appeared.
        Assert.True(Time.time - left > 5);
        Assert.Contains("PanelError: A player left the game", Host.Show());
        Assert.Equal(DBGameManager.EGameState.Connected, DBGameManager.instance.CurrentGameState);
    }

    [Fact]
    public void Job11_AfterAWinNobodyShowsTheErrorPanel()
    {
        using var bob = Play.Bob();
        Play.Do("key Space");
        Play.Until(() => Play.State(DBGameManager.EGameState.MainGame), 12);
        // Two spends per fruit, matching the PlayerCount of 2 each dwarf holds in Job06, must
        // bring the host's counts to zero and end the match in a win.
        foreach (var fruit in new[] { EBarrelType.Apple, EBarrelType.Banana, EBarrelType.Cherry, EBarrelType.Apple, EBarrelType.Banana, EBarrelType.Cherry })
        {
            Play.Me.Character.SpendBarrel(fruit);
        }
        Play.Until(() => Play.State(DBGameManager.EGameState.Connected), 12);
        string screen = "";
        // The screen is captured inside the condition, so the asserted text is the same dump that
        // showed Bob back at the menu.
        Play.Until(() => (screen = bob.Show()).Contains("NameField: Bob\n"), 10);
        Assert.DoesNotContain("PanelError", screen);
        Assert.DoesNotContain("PanelError", Host.Show());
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
        // Starting the match must take more than 9 seconds of game time.
        Assert.True(Time.time > 9);
        Assert.True(Play.Playing("Enter"));
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
        var starts = GameObject.Find("Level5PPl").GetComponent<DBLevelController>().startPositions;
        Play.Do("wait 2");
        foreach (var dwarf in Play.Named("PlayerCharacter(Clone)"))
        {
            // In PUN a ViewID divided by 1000 is the owner's actor number, so a ViewID of 2001
            // gives 2 and therefore start index 1 of Level5PPl.
            var start = starts[dwarf.GetComponent<PhotonView>().ViewID / 1000 - 1].position;
            Assert.True((dwarf.transform.position - start).magnitude < 0.1f);
        }
        var screen = bob.Show();
        foreach (var fruit in new[] { "Apple", "Banana", "Cherry" })
        {
            // Bob's dump must hold three emblems and a total of 3 for each fruit, with a count of
            // 2 for the player.
            Assert.Equal(3, Play.Count(screen, "[Emblem" + fruit + "]"));
            Assert.Contains(fruit + "TotalCount: 3", screen);
            Assert.Contains(fruit + "PlayerCount: 2", screen);
        }
        Assert.Equal(8, Play.Count(screen, "Crate(Clone)"));
        // Three objects tinted pure red and three tinted pure blue must appear in Bob's dump.
        Assert.Equal(3, Play.Count(screen, "RGBA(1.000, 0.000, 0.000, 1.000)"));
        Assert.Equal(3, Play.Count(screen, "RGBA(0.000, 0.000, 1.000, 1.000)"));
        Assert.Contains("AppleTotalCount: 3", Host.Show());
    }

    [Fact]
    public void Job07_TheOthersSeeTheDwarfMoveAndItsAnimator()
    {
        using var bob = Play.Bob();
        // The one character whose PhotonView the host doesn't own is Bob's, so its animator and
        // position are what the host sees of Bob.
        var bobs = Play.Named("PlayerCharacter(Clone)").Single(g => !g.GetComponent<PhotonView>().IsMine);
        var anim = bobs.GetComponent<Animator>();
        var start = bobs.transform.position;
        bob.Say("key LeftShift+W 1");
        // Sprint, a speed above 1 and Grounded must all reach the host's copy while Bob holds
        // LeftShift and W.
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
        // Only the change in z is measured, as the dwarf faces +z at the start; the sprint must
        // cover more than twice the walk.
        float walk = dwarf.position.z - from.z;
        from = dwarf.position;
        Play.Do("key LeftShift+W 1", "wait 1");
        Assert.True(walk > 1 && dwarf.position.z - from.z > 2 * walk);
        Assert.True((DBCamera.instance.transform.position - dwarf.position - DBCamera.instance.GameViewOffset).magnitude < 0.01f);
        from = dwarf.position;
        Play.Do("key S 1", "wait 1");
        Assert.True(dwarf.position.z < from.z - 1);
        Play.Do("key D");
        // One D press turns the dwarf only partly toward +x, and one A press must turn it back to
        // face +z within 0.999.
        Assert.True(dwarf.forward.x > 0.1f);
        Play.Do("key A");
        Assert.True(dwarf.forward.z > 0.999f);
        Play.Do("key Space", "wait 0.3");
        Assert.True(dwarf.position.y > 1);
        // The first Space is an ordinary jump with no Fart; the second, in the air, is the double
        // jump and spawns exactly one HitParticle.
        Assert.False(Play.Playing("Fart"));
        Play.Do("key Space");
        Assert.True(Play.Playing("Fart"));
        Assert.Single(Play.Named("HitParticle(Clone)"));
        Play.Until(() => DBGameManager.instance.LocalCharacter.grounded && dwarf.position.y < 0.01f);
    }
}

public class BarrelTests
{
    [Fact]
    public void Job08_GrabAndThrowForward()
    {
        Play.Match(4);
        // Euler(0, 90, 0) turns forward to +x, so the throw is checked on velocity.x.
        Play.Me.transform.rotation = Quaternion.Euler(0, 90, 0);
        var barrel = Play.Barrels(EBarrelType.Apple)[0];
        Play.Grab(barrel);
        Play.Do("wait 0.5");
        // The outline is off while the barrel is held, and the barrel sits within 0.1 of the hand
        // slot.
        Assert.False(barrel.GetComponent<cakeslice.Outline>().enabled);
        Assert.True((barrel.transform.position - Play.Me.Slot.transform.position).magnitude < 0.1f);
        Play.Do("key F 2", "wait 0.05");
        Assert.Null(Play.Me.Slot.ObjectInHand);
        // A forward throw must give the barrel a speed of about 20 along x just after release.
        Assert.InRange(barrel.GetComponent<Rigidbody>().velocity.x, 19.5f, 20.5f);
        Assert.True(Play.Playing("Throw"));
    }

    [Fact]
    public void Holding_HalvesTurningAndBlocksTheDoubleJump()
    {
        Play.Match(4);
        Play.Grab(Play.Barrels(EBarrelType.Cherry)[0]);
        Play.Do("key D");
        // A forward.x of 0.08 to 0.095 is a turn of about 4.6 to 5.5 degrees, less than the unheld
        // turn that Movement checks with forward.x above 0.1.
        Assert.InRange(Play.Me.transform.forward.x, 0.08f, 0.095f);
        // The second Space while holding a barrel must not trigger the double jump.
        Play.Do("key Space", "wait 0.3", "key Space", "wait 0.1");
        Assert.False(Play.Playing("Fart"));
    }

    [Fact]
    public void Job09_AThrownBarrelStunsTheOtherDwarf()
    {
        using var bob = Play.Bob();
        Play.Do("key Space");
        Play.Until(() => Play.State(DBGameManager.EGameState.MainGame), 12);
        var bobs = Play.Named("PlayerCharacter(Clone)").Single(g => !g.GetComponent<PhotonView>().IsMine);
        Play.Do("wait 5");
        var barrel = Play.Barrels(EBarrelType.Apple)[0];
        // The barrel is put 1.5 units in front of Bob's dwarf; the host then grabs it and throws
        // from 6 units behind Bob along z.
        barrel.transform.position = bobs.transform.position + bobs.transform.forward * 1.5f;
        Play.Do("wait 0.5");
        Assert.False(barrel.GetComponent<cakeslice.Outline>().enabled);
        Play.Grab(barrel);
        Play.Place(bobs.transform.position - new Vector3(0, 0, 6));
        Play.Do("wait 0.5", "key F 2");
        var anim = bobs.GetComponent<Animator>();
        Play.Until(() => anim.GetBool("Stun"));
        Assert.True(Play.Playing("Hit"));
        Assert.Single(Play.Named("HitParticle(Clone)"));
        float stunned = Time.time;
        Play.Until(() => anim.GetBool("GetUp"));
        // The stun must last more than 3.5 seconds before GetUp is set.
        Assert.True(Time.time - stunned > 3.5f);
        barrel.transform.position += new Vector3(-3, 0, 0);
        Play.Do("wait 1");
        // The regex captures the first and third coordinates of each barrel in Bob's dump, and y
        // is set to 0 on both sides, so only the horizontal position after the 3-unit move along
        // -x is compared. The invariant culture makes the decimal point parse the same on every
        // machine.
        var seen = System.Text.RegularExpressions.Regex.Matches(bob.Show(), @"Barrel\(Clone\) \((\S+), \S+, (\S+)\)")
            .Select(m => new Vector3(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), 0, float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)));
        Assert.Contains(seen, p => (p - new Vector3(barrel.transform.position.x, 0, barrel.transform.position.z)).magnitude < 0.1f);
    }

    [Fact]
    public void Job10_ACrushedBarrelCountsForItsLastHolder()
    {
        Play.Match(8);
        Play.Deliver(Play.Barrels(EBarrelType.Banana)[0]);
        // Delivering the only banana barrel leaves none, so the fruit's total reads 0. The
        // player's banana count goes from 2 to 1 while apples stay at 2.
        Assert.Empty(Play.Barrels(EBarrelType.Banana));
        Assert.True(Play.Playing("Gain"));
        Assert.True(GameObject.Find("PumpPiston").GetComponent<Animator>().GetBool("PlayAnim"));
        Assert.Single(Play.Named("DestroyParticle(Clone)"));
        var screen = Host.Show();
        Assert.Contains("BananaTotalCount: 0", screen);
        Assert.Contains("BananaPlayerCount: 1", screen);
        Assert.Contains("ApplePlayerCount: 2", screen);
    }

    [Fact]
    public void Job11_TheDwarfWithEveryCountAtZeroWins()
    {
        Play.Match(8, 1);
        foreach (var fruit in new[] { EBarrelType.Apple, EBarrelType.Banana, EBarrelType.Cherry })
        {
            // Each fruit waits for a barrel of its kind to exist before delivering it.
            Play.Until(() => Play.Barrels(fruit).Length > 0, 31);
            Play.Deliver(Play.Barrels(fruit)[0]);
        }
        // Here one delivery per fruit must be enough to win, ending in PostGame with the Win sound
        // and the camera at the close-up offset.
        Assert.True(Play.State(DBGameManager.EGameState.PostGame));
        Assert.True(Play.Playing("Win"));
        Assert.True((DBCamera.instance.transform.position - Play.Me.transform.position - DBCamera.instance.CloseUpOffset).magnitude < 0.01f);
        float won = Time.time;
        Play.Until(() => Play.State(DBGameManager.EGameState.Connected), 12);
        // The return to the menu must take more than 10 seconds after the win.
        Assert.True(Time.time - won > 10);
        Assert.Contains("NameField: Ann\n", Host.Show());
    }

    [Fact]
    public void Job12_AnEmptyFruitIsAnnouncedAndRefilled()
    {
        Play.Match(8);
        var label = GameObject.Find("MoreBarrelsLabel").GetComponent<UnityEngine.UI.Text>();
        Play.Deliver(Play.Barrels(EBarrelType.Cherry)[0]);
        Play.Do("wait 0.1");
        // The label's alpha must be 1 at 0.1 s after the delivery, about 0.5 at 1.5 s and about 0
        // at 2.1 s, so it fades out over roughly two seconds.
        Assert.Equal(1, label.color.a);
        Play.Do("wait 1.4");
        Assert.InRange(label.color.a, 0.4f, 0.6f);
        Play.Do("wait 0.6");
        Assert.InRange(label.color.a, -0.05f, 0.01f);
        // A single cherry barrel must come back, and delivering it again drops the player's cherry
        // count from 1 to 0.
        Play.Until(() => Play.Barrels(EBarrelType.Cherry).Length == 1, 30);
        Assert.Contains("CherryTotalCount: 1", Host.Show());
        Play.Deliver(Play.Barrels(EBarrelType.Cherry)[0]);
        Assert.Contains("CherryPlayerCount: 0", Host.Show());
    }
}

public class HelperTests
{
    [Fact]
    public void Job14_ChannelSelectorsAppIdWarningAndChatSettings()
    {
        Play.Start(4);
        var screen = Host.Show();
        Assert.Contains("ChannelGeneralText: General", screen);
        Assert.Contains("ChannelTeamText: Team", screen);
        // With AppIdChat empty, the chat description carries the red warning.
        Assert.Contains("Description: <Color=Red>WARNING:</Color>", screen);
        Play.Do("click ChannelTeam");
        Assert.Contains("ChatPanel: Team", Host.Show());
        var settings = PhotonNetwork.PhotonServerSettings.AppSettings;
        settings.AppIdChat = "chat";
        try
        {
            Play.Do("wait 0.02");
            Assert.Contains("Description: \n", Host.Show());
        }
        finally
        {
            // AppIdChat is restored to empty even if the assertion fails, so the shared static
            // settings keep the empty id for later tests.
            settings.AppIdChat = "";
        }
        // 70000 doesn't fit a ushort and is expected back as 4464, which is 70000 minus 65536; an
        // empty Server is expected back as null.
        var chat = new Photon.Realtime.AppSettings { AppIdChat = "chat", FixedRegion = "eu", Server = "", Port = 70000 }.GetChatSettings();
        Assert.Equal(("chat", "eu", null, (ushort)4464), (chat.AppIdChat, chat.FixedRegion, chat.Server, chat.Port));
        chat = new Photon.Realtime.AppSettings { FixedRegion = "", Server = "host", Port = 5055 }.GetChatSettings();
        // An empty FixedRegion becomes null, while a set Server and an in-range port pass through
        // unchanged.
        Assert.Equal((null, "host", (ushort)5055), (chat.FixedRegion, chat.Server, chat.Port));
    }

    [Fact]
    public void Job15_SpinnerAndBarrelFacePulse()
    {
        Play.Start(4);
        var spinner = GameObject.Find("LoadingImage").transform;
        var up = spinner.rotation * Vector3.up;
        Play.Do("wait 1");
        // The angle between the spinner's up vector before and after one second must be 99 to 101
        // degrees.
        Assert.InRange(System.MathF.Acos(Vector3.Dot(up, spinner.rotation * Vector3.up)) * Mathf.Rad2Deg, 99f, 101f);
        Play.CreateRoom();
        var face = PhotonNetwork.Instantiate("Barrel", Vector3.zero, Quaternion.identity).GetComponentInChildren<DBBarrelDwarfFaceAnim>();
        face.Animate = true;
        float eyes = 1, mouth = 1, end = Time.time + 1;
        Play.Until(() =>
        {
            eyes = Mathf.Max(eyes, face.BoneEyes.localScale.x);
            mouth = Mathf.Max(mouth, face.BoneMouth.localScale.y);
            // While animating, each sampled bone scale must stay at or below 1.5, and the peaks
            // must pass 1.35.
            Assert.True(face.BoneEyes.localScale.x <= 1.5f && face.BoneMouth.localScale.z <= 1.5f);
            return Time.time > end;
        });
        Assert.True(eyes > 1.35f && mouth > 1.35f);
        face.Animate = false;
        Play.Do("wait 1");
        // After Animate is switched off, a second must be enough for both bones to settle back
        // between 1 and 1.01.
        Assert.InRange(face.BoneEyes.localScale.x, 1, 1.01f);
        Assert.InRange(face.BoneMouth.localScale.y, 1, 1.01f);
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Photon.Pun;
using PhotonServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game in this process as the example host does, against a server stand-in started
/// here on a free port. Other players are the example program, run as child processes.
/// </summary>
public static class Play
{
    static readonly Server server = new Server(0);

    /// <summary>How many times faster than real time this process runs its frames.</summary>
    public static float Speed = 1;

    static Play()
    {
        Directory.SetCurrentDirectory(Folder());
        Host.Build();
    }

    /// <summary>A new working folder (its own PlayerPrefs) whose settings point at this server.</summary>
    static string Folder()
    {
        var folder = Directory.CreateTempSubdirectory("player").FullName;
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PhotonServerSettings.json")));
        settings["Port"] = server.Port;
        File.WriteAllText(Path.Combine(folder, "PhotonServerSettings.json"), settings.ToJsonString());
        return folder;
    }

    /// <summary>Scene 0 afresh, connected, with new PlayerPrefs.</summary>
    public static void Start(float speed = 1)
    {
        Speed = speed;
        PhotonNetwork.Disconnect();
        Directory.SetCurrentDirectory(Folder());
        Restart();
    }

    /// <summary>Scene 0 again, as the game loads it, keeping PlayerPrefs.</summary>
    public static void Restart()
    {
        Engine.LoadScene(0);
        Until(() => State(DBGameManager.EGameState.Connected));
    }

    public static void Do(params string[] commands)
    {
        foreach (var command in commands) Host.Enqueue(command);
        do Tick(); while (!Host.Idle);
    }

    /// <summary>Runs frames until the condition holds; fails after that many seconds of game time.</summary>
    public static void Until(Func<bool> condition, float seconds = 5, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        for (float end = Time.time + seconds; !condition(); Tick()) Assert.True(Time.time < end, "timed out at line " + line + "\n" + Host.Show());
    }

    static void Tick()
    {
        Host.Tick();
        Thread.Sleep((int)(1000 * Engine.FrameTime / Speed));
    }

    public static GameObject[] Named(string name) => Engine.Scene.Where(g => g.name == name).ToArray();

    public static int Count(string screen, string part) => screen.Split(part).Length - 1;

    /// <summary>Whether a sound of that clip is playing here.</summary>
    public static bool Playing(string clip) => Named("Sound").Any(s => s.GetComponent<AudioSource>().clip.name == clip);

    public static bool State(DBGameManager.EGameState state) => DBGameManager.instance.CurrentGameState == state;

    /// <summary>Creates a room as Ann and returns its code.</summary>
    public static string CreateRoom()
    {
        Do("type NameField Ann", "click CreateRoom");
        Until(() => State(DBGameManager.EGameState.Lobby) && DBGameManager.instance.LocalCharacter);
        return PhotonNetwork.CurrentRoom.Name;
    }

    /// <summary>Ann creates a room here and Bob, a child process, joins it at random.</summary>
    public static Player Bob()
    {
        Start();
        CreateRoom();
        var bob = new Player("type NameField Bob", "click JoinRandom");
        Until(() => PhotonNetwork.CurrentRoom.PlayerCount == 2 && Named("PlayerCharacter(Clone)").Length == 2, 20);
        return bob;
    }

    /// <summary>Starts a match alone: Ann creates a room and presses Space.</summary>
    public static void Match(float speed, int barrelsPerFruit = 2)
    {
        Start(speed);
        DBGameManager.instance.BarrelsPerFruit = barrelsPerFruit;
        CreateRoom();
        Do("key Space");
        Until(() => State(DBGameManager.EGameState.MainGame), 12);
        Until(() => Named("Barrel(Clone)").All(b => b.GetComponentInChildren<MeshRenderer>()));
    }

    public static DBPlayerControler Me => DBGameManager.instance.LocalCharacter;

    public static GameObject[] Barrels(EBarrelType fruit) =>
        Named("Barrel(Clone)").Where(b => b.GetComponentInChildren<MeshRenderer>() && b.GetComponent<DBBarrel>().CurrentBarrelType == fruit).ToArray();

    /// <summary>Puts the dwarf there at rest, facing forward.</summary>
    public static void Place(Vector3 position)
    {
        Me.transform.position = position;
        Me.transform.rotation = Quaternion.identity;
        Me.GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    /// <summary>The object is put down in front of the dwarf, which grabs it with F.</summary>
    public static void Grab(GameObject target)
    {
        target.transform.position = Me.transform.position + Me.transform.forward * 1.5f;
        Until(() => target.GetComponent<cakeslice.Outline>().enabled);
        Do("key F");
        Until(() => Me.Slot.ObjectInHand == target.GetComponent<DBInteractiveObject>());
    }

    /// <summary>
    /// The dwarf carries the barrel into the machine's slot, then jumps on the pump until it is
    /// crushed, turning after each landing so that it swings about the pump's middle.
    /// </summary>
    public static void Deliver(GameObject barrel)
    {
        Place(new Vector3(0, 0, -12));
        Grab(barrel);
        Place(new Vector3(0, 0, 13.5f));
        Until(() => barrel.GetComponent<DBInteractiveObject>().Locked);
        Place(new Vector3(4, 2.5f, 14.3f));
        for (int jumps = 0; barrel && jumps < 10; jumps++)
        {
            Do("key Space");
            float landed = Time.time + 2;
            Until(() => !barrel || Time.time > landed);
            if (barrel) Do("key D 0.3");
        }
        Assert.False(barrel);
    }

    /// <summary>The example program run by a player, with commands on its standard input.</summary>
    public class Player : IDisposable
    {
        readonly Process process;
        readonly List<string> lines = new List<string>();

        public Player(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory.Replace("/tests/bin/", "/example/bin/"), "Example.dll"))
            {
                WorkingDirectory = Folder(),
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) =>
            {
                lock (lines) lines.Add(e.Data ?? "");
            };
            process.BeginOutputReadLine();
            Say(commands);
        }

        public void Say(params string[] commands)
        {
            foreach (var command in commands) process.StandardInput.WriteLine(command);
        }

        /// <summary>The next screen it shows, while this process goes on with its frames.</summary>
        public string Show(float seconds = 20)
        {
            int from;
            lock (lines) from = lines.Count;
            Say("show");
            int end = -1;
            Until(() =>
            {
                lock (lines) end = lines.FindIndex(from, l => l == "");
                return end >= 0;
            }, seconds);
            lock (lines) return string.Join("\n", lines.GetRange(from, end - from));
        }

        public bool HasQuit(int milliseconds) => process.WaitForExit(milliseconds);

        public void Dispose()
        {
            if (!process.HasExited) Say("quit");
            if (!process.WaitForExit(5000)) process.Kill();
        }
    }
}

/*
 * Builds the game's world in code and drives it from typed commands. Build gives PhotonNetwork a
 * pool that copies prefabs from the prefabs dictionary by name, makes the particle assets, and
 * registers Scene as the builder of scene 0 before loading it, so Build must run before the first
 * Tick. Tick drains the command queue, which another thread may fill through Enqueue, until a key
 * or wait command sets busyFrames, and then steps one frame. When that count runs out, the held
 * keys are released. Make, Add and Fill create objects and set their serialized fields by
 * reflection from anonymous objects; Scene, Level, Machine and the prefab builders all share them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part for the game's scripts: builds scene 0 and the prefabs in code, with the
/// serialized fields set as Unity's loader would, runs the commands a player types and prints the
/// screen. Art and sounds are blank placeholders.
/// </summary>
public static class Host
{
    /// <summary>
    /// Concurrent because Program's reader thread enqueues lines while the main loop dequeues them
    /// in Tick.
    /// </summary>
    static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
    /// <summary>
    /// Keyed by the prefab name that PhotonNetwork.Instantiate passes on; a name missing here makes
    /// Pool.Instantiate throw KeyNotFoundException.
    /// </summary>
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    static GameObject hitParticle, destroyParticle;
    /// <summary>
    /// Frames left for the running key or wait command; while it is above zero, Tick starts no
    /// further command.
    /// </summary>
    static int busyFrames;

    public static bool Quit { get; private set; }

    /// <summary>No command is waiting or running.</summary>
    public static bool Idle => busyFrames == 0 && commands.IsEmpty;

    /// <summary>
    /// Copies the inactive prefab, so each copy starts inactive until PhotonNetwork has given its
    /// views ids and activates it.
    /// </summary>
    class Pool : IPunPrefabPool
    {
        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation) =>
            UnityEngine.Object.Instantiate(prefabs[prefabId], position, rotation);
    }

    public static void Build()
    {
        // Set first, so that any Instantiate made while the scene loads already finds the pool.
        PhotonNetwork.PrefabPool = new Pool();
        prefabs["PlayerCharacter"] = PlayerCharacter();
        prefabs["Barrel"] = Barrel();
        prefabs["Crate"] = Interactive("Crate");
        // Made before LoadScene, because Scene hands both to DBParticleContener.
        hitParticle = Engine.Asset(new GameObject("HitParticle"));
        destroyParticle = Engine.Asset(new GameObject("DestroyParticle"));
        Engine.RegisterScene(0, Scene);
        Engine.LoadScene(0);
    }

    public static void Enqueue(string line) => commands.Enqueue(line);

    /// <summary>
    /// Runs the waiting commands up to one that takes frames, then one frame. At the start they wait
    /// until the game has connected, for at most 3 s, as a player waits for the menu.
    /// </summary>
    public static void Tick()
    {
        while (busyFrames == 0 && !Quit && (PhotonNetwork.IsConnected || Time.time > 3) && commands.TryDequeue(out var line)) Engine.Run(() => Run(line.Trim()));
        Engine.Step();
        // Only a command with a duration is counted down. For example, "key Space" gives
        // Frames("0") = 1, so Space is held for exactly one step and then cleared.
        if (busyFrames > 0 && --busyFrames == 0) Engine.Keys.Clear();
    }

    static void Run(string line)
    {
        // At most three parts, so the third keeps its spaces: "type NameField Big Bob" types "Big
        // Bob".
        var words = line.Split(' ', 3);
        // GameObject.Find only finds active objects. For key and wait, words[1] is not an object
        // name, and the null it gives is only checked for type and click.
        var target = words.Length > 1 ? GameObject.Find(words[1]) : null;
        if (target == null && (words[0] == "type" || words[0] == "click"))
        {
            Console.WriteLine("no active object " + line.Substring(words[0].Length).Trim());
            return;
        }
        switch (words[0])
        {
            // A blank line trims to "" and does nothing.
            case "":
                break;
            case "type":
                // Sets the text directly; with no third word the field is cleared.
                target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                break;
            case "click":
                // Both routes are tried, because an object may have a Button, pointer click
                // handlers, or both.
                if (target.GetComponent<Button>() is Button button) button.onClick.Invoke();
                foreach (var handler in target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData());
                break;
            case "key":
                // Keys joined by '+', such as "key W+LeftShift 2", are all held together;
                // Enum.Parse is case-sensitive and throws on an unknown name.
                Engine.Keys.UnionWith(words[1].Split('+').Select(Enum.Parse<KeyCode>));
                // The optional third word is the hold time in seconds; without it the keys are
                // held for one frame.
                busyFrames = Frames(words.Length > 2 ? words[2] : "0");
                break;
            case "wait":
                busyFrames = Frames(words[1]);
                break;
            case "show":
                Console.Write(Show());
                break;
            case "quit":
                // Disconnects before setting Quit, which stops both Tick's loop and Program's
                // frame loop.
                PhotonNetwork.Disconnect();
                Quit = true;
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    /// <summary>
    /// Seconds divided by the frame time, rounded, and at least one frame. With a frame time of
    /// 1/60 s, "0.5" gives 30 frames and "0" gives 1. The invariant culture makes "0.5" parse the
    /// same on any locale.
    /// </summary>
    static int Frames(string seconds) => Math.Max(1, (int)Math.Round(double.Parse(seconds, CultureInfo.InvariantCulture) / Engine.FrameTime));

    /// <summary>
    /// A line for every active Text and InputField, and one for every other active root object: its
    /// position, its renderers (with their colour where it is not white), its outline and its sounds.
    /// </summary>
    public static string Show()
    {
        var screen = new StringBuilder();
        foreach (var g in Engine.Scene)
        {
            foreach (var text in g.GetComponents<Text>())
            {
                screen.AppendLine(g.name + ": " + text.text + (text.color.a < 1 ? FormattableString.Invariant($" (alpha {text.color.a:F2})") : ""));
            }
            foreach (var field in g.GetComponents<InputField>()) screen.AppendLine(g.name + ": " + field.text);
            // Children and UI objects get only their text lines; a root object's line sums up the
            // renderers, outlines and sounds of its whole hierarchy.
            if (g.transform.parent != null || g.GetComponent<Text>() || g.GetComponent<InputField>()) continue;
            // The colour is printed only when it differs from exact white, so tinted parts stand
            // out.
            var parts = g.GetComponentsInChildren<Renderer>().Select(r => r.gameObject.name + (r.material.color.Equals(Color.white) ? "" : " " + r.material.color)).ToList();
            screen.AppendLine(g.name + " " + g.transform.position
                + (parts.Count > 0 ? " [" + string.Join(", ", parts) + "]" : "")
                + (g.GetComponentsInChildren<cakeslice.Outline>().Any(o => o.enabled) ? " outlined" : "")
                + string.Concat(g.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying).Select(a => " playing " + a.clip.name)));
        }
        // The blank line separates one screen from the next.
        return screen.AppendLine().ToString();
    }

    /// <summary>
    /// The position is local, so it is relative to the parent; a null parent makes a root object.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    /// <summary>An inactive prefab: PhotonNetwork activates its copies once their views have ids.</summary>
    static GameObject Prefab(string name)
    {
        var g = Engine.Asset(new GameObject(name));
        g.SetActive(false);
        return g;
    }

    /// <summary>
    /// Adds the component and then sets the given fields on it, so the fields are in place before
    /// the caller uses it.
    /// </summary>
    static T Add<T>(GameObject g, object fields = null) where T : Component, new() => Fill(g.AddComponent<T>(), fields);

    /// <summary>Sets the fields, private [SerializeField] ones too, named as the properties of fields.</summary>
    static T Fill<T>(T component, object fields)
    {
        // Each property of the anonymous object names one field; a null fields object sets
        // nothing.
        foreach (var p in fields?.GetType().GetProperties() ?? new PropertyInfo[0])
        {
            Type type = component.GetType();
            FieldInfo field;
            while ((field = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) == null) type = type.BaseType;
            // The property's value type must be assignable to the field, or SetValue throws.
            field.SetValue(component, p.GetValue(fields));
        }
        return component;
    }

    static BoxCollider Box(GameObject g, Vector3 size, Vector3 center = default, bool trigger = false) =>
        Add<BoxCollider>(g, new { size, center, isTrigger = trigger });

    static Text Label(string name, Transform parent, string text = "", bool active = true)
    {
        var label = Add<Text>(Make(name, parent), new { text });
        label.gameObject.SetActive(active);
        return label;
    }

    /// <summary>
    /// One second of mono audio at 44100 Hz, named so that Show can print it.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    static void Scene()
    {
        var canvas = Make("Canvas", null).transform;
        var nameField = Add<InputField>(Make("NameField", canvas));
        var roomCode = Add<InputField>(Make("RoomCode", canvas));
        var panelError = Label("PanelError", canvas, "A player left the game", false).gameObject;
        var buttonStart = Label("ButtonStart", canvas, "Press Space to start", false).gameObject;
        var lobbyUI = Add<DBLobbyUI>(Make("LobbyUI", canvas), new
        {
            PlayerNum = Label("PlayerNum", canvas),
            RoomName = Label("RoomName", canvas),
            ButtonStart = buttonStart,
            CoopText = Label("CoopText", canvas, "F1: team game", false),
            TeamMarker = Label("TeamMarker", canvas)
        });
        // The start label also gets a Button, so "click ButtonStart" calls OnPlayStarted like the
        // real start button.
        Add<Button>(buttonStart).onClick.AddListener(lobbyUI.OnPlayStarted);
        Add<DBImageRotator>(Make("LoadingImage", canvas)).gameObject.AddComponent<Image>();

        var ui = Make("MainGameUI", canvas).transform;
        var banner = Make("MoreBarrels", ui);
        var gameUI = Add<DBMainGameUI>(ui.gameObject, new
        {
            ApplePlayerCount = Label("ApplePlayerCount", ui),
            BananaPlayerCount = Label("BananaPlayerCount", ui),
            CherryPlayerCount = Label("CherryPlayerCount", ui),
            AppleTotalCount = Label("AppleTotalCount", ui),
            BananaTotalCount = Label("BananaTotalCount", ui),
            CherryTotalCount = Label("CherryTotalCount", ui),
            MoreBarrelAnnoucer = Add<DBMainGameUIMoreBarrels>(banner, new { Label = Label("MoreBarrelsLabel", banner.transform, "More barrels!"), Panel = Add<Image>(banner) })
        });

        var chat = Make("ChatPanel", canvas);
        Add<ChatGui>(chat, new { CurrentChannelText = Add<Text>(chat) });
        foreach (var channel in new[] { "General", "Team" })
        {
            var selector = Add<ChannelSelector>(Make("Channel" + channel, chat.transform));
            Label("Channel" + channel + "Text", selector.transform);
            // Each selector is given its channel name while the scene is built.
            selector.SetChannel(channel);
        }
        Add<ChatAppIdCheckerUI>(Make("ChatAppIdChecker", canvas), new { Description = Label("Description", canvas) });

        // The lobby is placed 50 units off to the side, with 4 start positions; the main level
        // sits at the origin with 10.
        var lobby = Level("LevelLobby", -50, 4);
        var level = Level("Level5PPl", 0, 10);
        // The scene's views use fixed ids 1 to 3, below the actor x 1000 ids that
        // PhotonNetwork.Instantiate gives from actor 1 on, so the two kinds never clash.
        Add<PhotonView>(level.gameObject, new { ViewID = 2 });
        Fill(level, new
        {
            BarrelSpawnPositions = new[] { -6, 6 }.SelectMany(x => new[] { 2, 8 }.Select(z =>
            {
                var area = Make("SpawnArea", level.transform, x, 0.5f, z).transform;
                area.localScale = new Vector3(6, 1, 6);
                return area;
            })).ToArray(),
            ObstacleCountPerSpawnPoint = 2,
            ObstacleNames = new[] { "Crate" },
            MainGameUI = gameUI
        });
        // Built after Fill, so it is not part of the spawn areas listed above.
        Machine(level.transform);

        var managers = Make("GameManager", null);
        Add<PhotonView>(managers, new { ViewID = 1 });
        Add<DBAudioManager>(managers, new
        {
            DeathSounds = new[] { Clip("Death") },
            ThrowSounds = new[] { Clip("Throw") },
            FartSounds = new[] { Clip("Fart") },
            GainSounds = new[] { Clip("Gain") },
            EnterSound = Clip("Enter"),
            WinSound = Clip("Win"),
            HitSound = Clip("Hit"),
            MachineSound = Clip("Machine")
        });
        Add<DBParticleContener>(managers, new { PrefabHitParticle = hitParticle, PrefabDestroyBarrel = destroyParticle });
        var game = Add<DBGameManager>(managers, new
        {
            RoomCode = roomCode,
            NameField = nameField,
            LevelLobby = lobby,
            Level5PPl = level,
            PanelError = panelError,
            GameUI = gameUI,
            LobbyUI = lobbyUI
        });
        Add<DBGameplayManager>(managers, new { GameManager = game });
        Add<Button>(Make("CreateRoom", canvas)).onClick.AddListener(game.CreateRoom);
        Add<Button>(Make("JoinRandom", canvas)).onClick.AddListener(game.JoinRandom);
        Add<Button>(Make("JoinExistingRoom", canvas)).onClick.AddListener(game.JoinExistingRoom);
        // Starts at the same offset as DBCamera's default GameViewOffset from a target at the
        // origin.
        Add<DBCamera>(Make("Main Camera", null, 0, 10, -8));
    }

    /// <summary>A walled floor 40 x 40 with its start positions in a row.</summary>
    static DBLevelController Level(string name, float x, int starts)
    {
        var root = Make(name, null, x);
        // The top of the ground lies at y = 0, where the start positions and the walls stand.
        Box(Make("Ground", root.transform, 0, -0.5f), new Vector3(40, 1, 40));
        foreach (var side in new[] { -20.5f, 20.5f })
        {
            // Walls centred at ±20.5 and 1 thick put their inner faces at ±20; a length of 42
            // closes the corners.
            Box(Make("Wall", root.transform, side, 2.5f), new Vector3(1, 5, 42));
            Box(Make("Wall", root.transform, 0, 2.5f, side), new Vector3(42, 5, 1));
        }
        return Add<DBLevelController>(root, new
        {
            startPositions = Enumerable.Range(0, starts).Select(i => Make("Start" + i, root.transform, -9 + 2 * i, 0, -5).transform).ToArray(),
            BarrelSpawnPositions = new Transform[0],
            ObstacleNames = new string[0]
        });
    }

    /// <summary>
    /// Clear of the spawn areas. The slot takes barrels through its trigger; the pump, a platform
    /// 2.5 high that a dwarf can jump onto, travels down onto its base one unit below.
    /// </summary>
    static void Machine(Transform level)
    {
        // At z = 15, inside the wall at 20 and behind the spawn areas, which end at z = 11.
        var machine = Make("BarrelMachine", level, 0, 0, 15);
        Add<DBBarrelPipe>(machine);
        var pump = Make("Pump", machine.transform, 4, 2);
        Box(pump, new Vector3(3, 1, 3));
        // X and Z are frozen, so the pump can only move up and down.
        Add<Rigidbody>(pump, new { constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ });
        // The base's top is at 0.5, and the pump's bottom is at 1.5, which gives the one unit it
        // falls.
        Box(Make("PumpBase", machine.transform, 4, 0.25f), new Vector3(3, 0.5f, 3));
        var slot = Make("Slot", machine.transform, 0, 1);
        // A trigger 2 x 2 x 2 centred at y = 1 spans the height from 0 to 2.
        Box(slot, new Vector3(2, 2, 2), default, true);
        Add<PhotonView>(slot, new { ViewID = 3 });
        Add<DBBarrelPipeSlot>(slot, new
        {
            Pump = Add<DBBarrelPipePump>(pump, new { PumpForce = 4f, AS = Add<AudioSource>(pump, new { clip = Clip("Pump") }) }),
            PumpAnim = Add<Animator>(Make("PumpPiston", machine.transform, 4, 3))
        });
    }

    static GameObject PlayerCharacter()
    {
        var root = Prefab("PlayerCharacter");
        var anim = Add<Animator>(root);
        var body = Add<Rigidbody>(root);
        Box(root, new Vector3(1, 2, 1), new Vector3(0, 1, 0));
        // The root's view comes first in the hierarchy and the hand's second, so an instance takes
        // ids firstId and firstId + 1.
        Add<PhotonView>(root);
        var character = Add<DBPlayerCharacter>(root);
        var hand = Make("Hand", root.transform, 0, 1, 0.8f);
        Add<PhotonView>(hand);
        var slot = Add<DBPlayerCharacterSlot>(hand, new { Character = character });
        var area = Make("GrabArea", root.transform);
        // A trigger shifted one unit forward, in front of the body.
        Box(area, new Vector3(1.5f, 2, 1.5f), new Vector3(0, 1, 1), true);
        Fill(character, new
        {
            Anim = anim,
            RB = body,
            Slot = slot,
            Hair = Add<SkinnedMeshRenderer>(Make("Hair", root.transform)),
            Beard = Add<SkinnedMeshRenderer>(Make("Beard", root.transform)),
            Brows = Add<SkinnedMeshRenderer>(Make("Brows", root.transform))
        });
        Add<DBPlayerControler>(root, new { RB = body, Character = character, Slot = slot, GrabArea = Add<DBPlayerCharacterGrabArea>(area, new { Slot = slot }), DampingVal = 5f });
        Add<DBNetworkAnimator>(root);
        Add<PhotonTransformView>(root);
        Add<DBSyncTransform>(root);
        return root;
    }

    /// <summary>A grabbable box of 1 x 1 x 1 with mass 2, synced by the master.</summary>
    static GameObject Interactive(string name)
    {
        var root = Prefab(name);
        Add<PhotonView>(root);
        var body = Add<Rigidbody>(root, new { mass = 2f });
        Add<DBInteractiveObject>(root, new
        {
            Outline = Add<cakeslice.Outline>(root),
            RB = body,
            Coll = Box(root, Vector3.one, new Vector3(0, 0.5f, 0)),
            SyncTransform = Add<PhotonTransformView>(root),
            SyncRBTransform = Add<PhotonRigidbodyView>(root)
        });
        return root;
    }

    static GameObject Barrel()
    {
        // A barrel is an interactive object with DBBarrel and a face added, so it keeps the
        // crate's outline, body and sync components.
        var root = Interactive("Barrel");
        GameObject Emblem(string fruit)
        {
            var emblem = Make("Emblem" + fruit, root.transform, 0, 0.5f, -0.5f);
            Add<MeshRenderer>(emblem);
            // All three emblems start hidden.
            emblem.SetActive(false);
            return emblem;
        }
        Add<DBBarrel>(root, new { EmblemBanana = Emblem("Banana"), EmblemApple = Emblem("Apple"), EmblemCherry = Emblem("Cherry") });
        var face = Make("Face", root.transform, 0, 0.5f, 0.5f);
        Add<DBBarrelDwarfFaceAnim>(face, new { BoneEyes = Make("Eyes", face.transform).transform, BoneMouth = Make("Mouth", face.transform).transform });
        return root;
    }
}

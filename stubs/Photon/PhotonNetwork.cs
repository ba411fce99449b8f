// Stand-in for PUN 2's PhotonNetwork (Photon.Pun): a TCP client of the server stand-in at the
// settings' Server and Port. What arrives is handled once a frame on the main thread, after
// LateUpdate. Not Photon's code: only the members that the game and the example host call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Photon.Realtime;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        const int RpcEvent = 0, InstantiateEvent = 1, DestroyEvent = 2, SerializeEvent = 3;

        /// <summary>
        /// This stub never reads SendRate; in PUN it sets how many times a second messages are
        /// sent.
        /// </summary>
        public static int SendRate = 30;
        public static int SerializationRate = 10;
        /// <summary>
        /// Null until set, and Spawn then fails. PUN instead falls back to a default pool that
        /// loads prefabs from Resources.
        /// </summary>
        public static IPunPrefabPool PrefabPool;
        public static TypedLobby CurrentLobby { get; } = new TypedLobby();
        public static Room CurrentRoom { get; private set; }
        public static Player LocalPlayer { get; private set; } = new Player(-1);
        public static Player[] PlayerList => CurrentRoom?.Players.OrderBy(p => p.ActorNumber).ToArray() ?? new Player[0];
        public static bool IsConnected { get; private set; }
        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;

        internal static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Connection connection;
        static ServerSettings settings;
        static int ping, nextViewId;
        static long lastPing = -10000;
        static float lastSerialize;

        static PhotonNetwork() => Engine.LateFrame += Service;

        /// <summary>PhotonServerSettings.json from the working folder, else the one shipped with the game.</summary>
        public static ServerSettings PhotonServerSettings => settings ?? (settings = new ServerSettings
        {
            AppSettings = JsonSerializer.Deserialize<AppSettings>(
                File.ReadAllText(File.Exists("PhotonServerSettings.json") ? "PhotonServerSettings.json" : Path.Combine(AppContext.BaseDirectory, "PhotonServerSettings.json")),
                new JsonSerializerOptions { IncludeFields = true })
        });

        /// <summary>The last measured round trip to the server, in milliseconds.</summary>
        public static int GetPing() => ping;

        /// <summary>
        /// Always drops any connection and returns true; PUN returns false while it is already
        /// connecting or connected.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            connection?.Close();
            CurrentRoom = null;
            connection = new Connection(PhotonServerSettings.AppSettings.Server, PhotonServerSettings.AppSettings.Port);
            return true;
        }

        /// <summary>The room stays until the next frame's network turn, as the real client leaves it later.</summary>
        public static void Disconnect()
        {
            // No OnDisconnected callback is raised, neither here nor when the connection fails;
            // PUN calls OnDisconnected on its callback targets.
            connection?.Close();
            connection = null;
            IsConnected = false;
        }

        /// <summary>
        /// The typed lobby is ignored; PUN creates the room in that lobby.
        /// </summary>
        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => Join(0, roomName, roomOptions.MaxPlayers);

        public static bool JoinRoom(string roomName) => Join(1, roomName, 0);

        public static bool JoinRandomRoom() => Join(2, "", 0);

        static bool Join(byte mode, string roomName, int maxPlayers)
        {
            if (!IsConnected || CurrentRoom != null) return false;
            Send(Op.Join, w =>
            {
                w.Write(mode);
                w.Write(roomName);
                w.Write(maxPlayers);
            });
            return true;
        }

        internal static void SendOpen(bool open) => Send(Op.Open, w => w.Write(open));

        public static PhotonView GetPhotonView(int viewID) => Views.TryGetValue(viewID, out var view) && view ? view : null;

        /// <summary>Ids are actor x 1000 + n, in hierarchy order; the server keeps it for later joiners.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            if (CurrentRoom == null)
            {
                Debug.LogWarning("Instantiate needs a room: " + prefabName);
                return null;
            }
            int firstId = LocalPlayer.ActorNumber * 1000 + nextViewId;
            var go = Spawn(prefabName, position, rotation, LocalPlayer.ActorNumber, firstId);
            nextViewId += go.GetComponentsInChildren<PhotonView>(true).Length;
            // The group argument is neither used nor sent; in PUN it puts the object into that
            // interest group.
            SendEvent(Target.Others, true, firstId, InstantiateEvent, prefabName, position, rotation, LocalPlayer.ActorNumber, firstId);
            return go;
        }

        static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner, int firstId)
        {
            var go = PrefabPool.Instantiate(prefabName, position, rotation);
            foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.ViewID = firstId++;
                view.OwnerActorNr = owner;
            }
            go.SetActive(true);
            return go;
        }

        /// <summary>Removes it on all, and from what the server keeps for later joiners.</summary>
        public static void Destroy(GameObject targetGo)
        {
            // There is no ownership check here. PUN refuses to destroy an object unless the caller
            // owns it or is the master client.
            var ids = targetGo.GetComponentsInChildren<PhotonView>(true).Select(v => v.ViewID).ToList();
            Send(Op.Drop, w =>
            {
                w.Write(ids.Count);
                ids.ForEach(w.Write);
            });
            SendEvent(Target.Others, false, 0, DestroyEvent, ids[0]);
            Object.Destroy(targetGo);
        }

        internal static void Rpc(PhotonView view, string method, RpcTarget target, object[] args)
        {
            if (CurrentRoom == null)
            {
                Debug.LogWarning("RPC " + method + " needs a room.");
                return;
            }
            var data = new object[] { RpcEvent, view.ViewID, method, args };
            // Only All, Others, MasterClient, AllBufferedViaServer and OthersBuffered do anything.
            // AllBuffered and AllViaServer, which PUN runs, are neither run locally nor sent.
            if (target == RpcTarget.All || target == RpcTarget.MasterClient && IsMasterClient) Invoke(view, method, args);
            if (target == RpcTarget.All || target == RpcTarget.Others) SendEvent(Target.Others, false, 0, data);
            if (target == RpcTarget.MasterClient && !IsMasterClient) SendEvent(Target.Master, false, 0, data);
            if (target == RpcTarget.AllBufferedViaServer) SendEvent(Target.All, true, view.ViewID, data);
            if (target == RpcTarget.OthersBuffered) SendEvent(Target.Others, true, view.ViewID, data);
        }

        static void Invoke(PhotonView view, string method, object[] args)
        {
            foreach (var script in view.GetComponents<MonoBehaviour>())
            {
                var m = script.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (m != null && m.IsDefined(typeof(PunRPC), true)) Engine.Run(() => m.Invoke(script, args));
            }
        }

        static void Service()
        {
            if (connection == null && CurrentRoom != null) CurrentRoom = null;
            while (connection != null && connection.Inbox.TryDequeue(out var action)) Engine.Run(action);
            if (!IsConnected) return;
            if (clock.ElapsedMilliseconds - lastPing > 2000)
            {
                lastPing = clock.ElapsedMilliseconds;
                Send(Op.Ping, w => w.Write(lastPing));
            }
            if (CurrentRoom != null && Time.time - lastSerialize >= 1f / SerializationRate)
            {
                lastSerialize = Time.time;
                Serialize();
            }
        }

        /// <summary>Each owned view's observed components write their values, one list a component; a disabled one writes none.</summary>
        static void Serialize()
        {
            var data = new List<object> { SerializeEvent };
            foreach (var view in Views.Values.Where(v => v && v.IsMine && v.gameObject.activeInHierarchy).ToList())
            {
                var observed = view.GetComponents<IPunObservable>();
                if (observed.Length == 0) continue;
                data.Add(view.ViewID);
                data.Add(observed.Select(o =>
                {
                    var stream = new PhotonStream(true);
                    if (!(o is Behaviour b) || b.enabled) Engine.Run(() => o.OnPhotonSerializeView(stream, default));
                    return (object)stream.ToArray();
                }).ToArray());
            }
            if (data.Count > 1) SendEvent(Target.Others, false, 0, data.ToArray());
        }

        /// <summary>A disabled component applies nothing, nor does an empty list.</summary>
        static void Deserialize(PhotonView view, object[] values)
        {
            var observed = view.GetComponents<IPunObservable>();
            for (int i = 0; i < observed.Length && i < values.Length; i++)
            {
                var list = (object[])values[i];
                var stream = new PhotonStream(false, list);
                var o = observed[i];
                if ((!(o is Behaviour b) || b.enabled) && list.Length > 0) Engine.Run(() => o.OnPhotonSerializeView(stream, default));
            }
        }

        static void OnEvent(object[] data)
        {
            switch ((int)data[0])
            {
                case RpcEvent:
                    var view = GetPhotonView((int)data[1]);
                    if (view) Invoke(view, (string)data[2], (object[])data[3]);
                    else Debug.LogWarning("RPC " + data[2] + " for a missing view " + data[1]);
                    break;
                case InstantiateEvent:
                    Spawn((string)data[1], (Vector3)data[2], (Quaternion)data[3], (int)data[4], (int)data[5]);
                    break;
                case DestroyEvent:
                    var gone = GetPhotonView((int)data[1]);
                    if (gone) Object.Destroy(gone.gameObject);
                    break;
                case SerializeEvent:
                    for (int i = 1; i < data.Length; i += 2)
                    {
                        var observed = GetPhotonView((int)data[i]);
                        if (observed) Deserialize(observed, (object[])data[i + 1]);
                    }
                    break;
            }
        }

        static void Callbacks(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (var c in Object.FindObjectsOfType<MonoBehaviourPunCallbacks>()) if (c.enabled) Engine.Run(() => call(c));
        }

        static void Send(Op op, Action<BinaryWriter> body) => connection?.Send(w =>
        {
            w.Write((byte)op);
            body(w);
        });

        static void SendEvent(byte target, bool buffered, int key, params object[] data) => Send(Op.Event, w =>
        {
            var stream = new MemoryStream();
            Write(new BinaryWriter(stream), data);
            w.Write(target);
            w.Write(buffered);
            w.Write(key);
            w.Write((int)stream.Length);
            w.Write(stream.ToArray());
        });

        static void Write(BinaryWriter w, object o)
        {
            switch (o)
            {
                case int i: w.Write((byte)1); w.Write(i); break;
                case float f: w.Write((byte)2); w.Write(f); break;
                case bool b: w.Write((byte)3); w.Write(b); break;
                case string s: w.Write((byte)4); w.Write(s); break;
                case Vector3 v: w.Write((byte)5); w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
                case Quaternion q: w.Write((byte)6); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
                case object[] a: w.Write((byte)7); w.Write(a.Length); foreach (var e in a) Write(w, e); break;
                default: w.Write((byte)0); break;
            }
        }

        static object Read(BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 1: return r.ReadInt32();
                case 2: return r.ReadSingle();
                case 3: return r.ReadBoolean();
                case 4: return r.ReadString();
                case 5: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 6: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 7: return Enumerable.Range(0, r.ReadInt32()).Select(_ => Read(r)).ToArray();
                default: return null;
            }
        }

        /// <summary>Reads one message from the server, on the reading thread, into what the main thread does with it.</summary>
        static Action ReadMessage(BinaryReader r)
        {
            switch ((Op)r.ReadByte())
            {
                case Op.RoomList:
                    var rooms = Enumerable.Range(0, r.ReadInt32()).Select(_ => new RoomInfo(r.ReadString(), r.ReadInt32(), r.ReadInt32(), r.ReadBoolean())).ToList();
                    return () => Callbacks(c => c.OnRoomListUpdate(rooms));
                case Op.Joined:
                    var room = new Room(r.ReadString(), r.ReadInt32(), r.ReadBoolean());
                    int me = r.ReadInt32();
                    room.MasterClientId = r.ReadInt32();
                    room.Players.AddRange(Enumerable.Range(0, r.ReadInt32()).Select(_ => new Player(r.ReadInt32())));
                    return () =>
                    {
                        CurrentRoom = room;
                        LocalPlayer = room.Players.First(p => p.ActorNumber == me);
                        nextViewId = 1;
                        Callbacks(c => c.OnJoinedRoom());
                    };
                case Op.JoinFailed:
                    var reason = r.ReadString();
                    // Only logs the failure; PUN calls OnJoinRoomFailed or OnJoinRandomFailed on
                    // its callback targets.
                    return () => Debug.Log("Join failed: " + reason);
                case Op.Entered:
                    var entered = new Player(r.ReadInt32());
                    return () =>
                    {
                        CurrentRoom.Players.Add(entered);
                        Callbacks(c => c.OnPlayerEnteredRoom(entered));
                    };
                case Op.Left:
                    int actor = r.ReadInt32(), master = r.ReadInt32();
                    return () =>
                    {
                        var left = CurrentRoom.Players.First(p => p.ActorNumber == actor);
                        CurrentRoom.Players.Remove(left);
                        CurrentRoom.MasterClientId = master;
                        Callbacks(c => c.OnPlayerLeftRoom(left));
                    };
                case Op.Event:
                    r.ReadInt32();
                    r.ReadInt32();
                    var data = (object[])Read(r);
                    return () => OnEvent(data);
                case Op.Ping:
                    long sent = r.ReadInt64();
                    return () => ping = (int)(clock.ElapsedMilliseconds - sent);
                default:
                    throw new InvalidDataException("unknown message");
            }
        }

        class Connection
        {
            readonly TcpClient tcp = new TcpClient { NoDelay = true };
            internal readonly ConcurrentQueue<Action> Inbox = new ConcurrentQueue<Action>();
            Stream stream;

            internal Connection(string server, int port) => new Thread(() => Run(server, port)) { IsBackground = true }.Start();

            void Run(string server, int port)
            {
                try
                {
                    tcp.Connect(server, port);
                    stream = tcp.GetStream();
                    Inbox.Enqueue(() =>
                    {
                        IsConnected = true;
                        Callbacks(c => c.OnConnected());
                    });
                    var reader = new BinaryReader(stream);
                    while (true) Inbox.Enqueue(ReadMessage(reader));
                }
                catch (Exception e)
                {
                    Inbox.Enqueue(() =>
                    {
                        Debug.Log("Disconnected: " + e.Message);
                        Disconnect();
                    });
                }
            }

            internal void Send(Action<BinaryWriter> write)
            {
                var message = new MemoryStream();
                write(new BinaryWriter(message));
                try
                {
                    stream?.Write(message.ToArray());
                }
                catch (IOException)
                {
                }
            }

            internal void Close() => tcp.Close();
        }
    }
}

// Stand-in for Photon's cloud server, for the PUN stand-in in stubs/Photon: rooms by exact name on
// one loopback port. It relays events to all, to the others or to the master, keeps buffered ones
// for later joiners, and tells the others when a player leaves or its connection drops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Photon;

namespace PhotonServer
{
    public class Server
    {
        class Client
        {
            public TcpClient Tcp;
            public Room Room;
            public int Actor;
        }

        class Room
        {
            public string Name;
            public int Max, NextActor = 1;
            public bool Open = true;
            public readonly List<Client> Players = new List<Client>();
            public readonly List<(int Key, int Sender, byte[] Body)> Buffer = new List<(int, int, byte[])>();
            public int Master => Players.Min(p => p.Actor);
        }

        readonly object gate = new object();
        readonly List<Client> clients = new List<Client>();
        readonly List<Room> rooms = new List<Room>();
        public int Port { get; }

        /// <summary>The port is the first argument, 5055 (as in src/PhotonServerSettings.json) when none is given.</summary>
        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 5055);
            Console.WriteLine("Server stand-in listening on port " + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Port 0 takes a free one.</summary>
        public Server(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (true)
                {
                    var tcp = listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient tcp)
        {
            tcp.NoDelay = true;
            var c = new Client { Tcp = tcp };
            lock (gate)
            {
                clients.Add(c);
                SendList(c, rooms);
            }
            try
            {
                var r = new BinaryReader(tcp.GetStream());
                while (true)
                {
                    switch ((Op)r.ReadByte())
                    {
                        case Op.Join:
                            byte mode = r.ReadByte();
                            string name = r.ReadString();
                            int max = r.ReadInt32();
                            lock (gate) Join(c, mode, name, max);
                            break;
                        case Op.Open:
                            bool open = r.ReadBoolean();
                            lock (gate)
                            {
                                if (c.Room != null)
                                {
                                    c.Room.Open = open;
                                    ListChanged(c.Room);
                                }
                            }
                            break;
                        case Op.Event:
                            byte target = r.ReadByte();
                            bool buffered = r.ReadBoolean();
                            int key = r.ReadInt32();
                            var body = r.ReadBytes(r.ReadInt32());
                            lock (gate) Relay(c, target, buffered, key, body);
                            break;
                        case Op.Drop:
                            var keys = Enumerable.Range(0, r.ReadInt32()).Select(_ => r.ReadInt32()).ToList();
                            lock (gate) c.Room?.Buffer.RemoveAll(e => keys.Contains(e.Key));
                            break;
                        case Op.Ping:
                            long sent = r.ReadInt64();
                            lock (gate) Send(c, Op.Ping, w => w.Write(sent));
                            break;
                        default:
                            throw new InvalidDataException();
                    }
                }
            }
            catch (Exception)
            {
                lock (gate) Leave(c);
            }
        }

        /// <summary>Mode 0 joins or creates the named room, 1 joins it, 2 joins the first open room with space.</summary>
        void Join(Client c, byte mode, string name, int max)
        {
            var room = mode == 2 ? rooms.FirstOrDefault(r => r.Open && r.Players.Count < r.Max) : rooms.FirstOrDefault(r => r.Name == name);
            if (room == null && mode == 0) rooms.Add(room = new Room { Name = name, Max = max });
            // A max of 0 makes every join fail as full here, unlike Photon, where a MaxPlayers of
            // 0 means no limit.
            if (c.Room != null || room == null || !room.Open || room.Players.Count >= room.Max)
            {
                Send(c, Op.JoinFailed, w => w.Write(room == null ? "no such room" : "room closed or full"));
                return;
            }
            c.Room = room;
            c.Actor = room.NextActor++;
            foreach (var p in room.Players) Send(p, Op.Entered, w => w.Write(c.Actor));
            room.Players.Add(c);
            Send(c, Op.Joined, w =>
            {
                w.Write(room.Name);
                w.Write(room.Max);
                w.Write(room.Open);
                w.Write(c.Actor);
                w.Write(room.Master);
                w.Write(room.Players.Count);
                room.Players.ForEach(p => w.Write(p.Actor));
            });
            foreach (var e in room.Buffer) SendEvent(c, e.Sender, e.Body);
            ListChanged(room);
        }

        void Relay(Client c, byte target, bool buffered, int key, byte[] body)
        {
            var room = c.Room;
            if (room == null) return;
            foreach (var p in room.Players.ToList())
            {
                if (target == Target.All || (target == Target.Others ? p != c : p.Actor == room.Master)) SendEvent(p, c.Actor, body);
            }
            if (buffered) room.Buffer.Add((key, c.Actor, body));
        }

        /// <summary>What the leaver sent for later joiners goes with it.</summary>
        void Leave(Client c)
        {
            clients.Remove(c);
            c.Tcp.Close();
            var room = c.Room;
            if (room == null) return;
            c.Room = null;
            room.Players.Remove(c);
            room.Buffer.RemoveAll(e => e.Sender == c.Actor);
            if (room.Players.Count == 0) rooms.Remove(room);
            foreach (var p in room.Players.ToList())
            {
                Send(p, Op.Left, w =>
                {
                    w.Write(c.Actor);
                    w.Write(room.Master);
                });
            }
            ListChanged(room);
        }

        /// <summary>As Photon's lobby does, those outside a room hear of the one room that changed.</summary>
        void ListChanged(Room room)
        {
            foreach (var c in clients.Where(c => c.Room == null).ToList()) SendList(c, new List<Room> { room });
        }

        /// <summary>A room no longer in the list goes out marked as removed.</summary>
        void SendList(Client c, List<Room> list) => Send(c, Op.RoomList, w =>
        {
            w.Write(list.Count);
            foreach (var r in list)
            {
                w.Write(r.Name);
                w.Write(r.Players.Count);
                w.Write(r.Max);
                w.Write(!rooms.Contains(r));
            }
        });

        void SendEvent(Client to, int sender, byte[] body) => Send(to, Op.Event, w =>
        {
            w.Write(sender);
            w.Write(body.Length);
            w.Write(body);
        });

        /// <summary>A client that can't be written to is closed, so its reader counts it as gone.</summary>
        void Send(Client c, Op op, Action<BinaryWriter> body)
        {
            var message = new MemoryStream();
            var w = new BinaryWriter(message);
            w.Write((byte)op);
            body(w);
            try
            {
                c.Tcp.GetStream().Write(message.ToArray());
            }
            catch (Exception)
            {
                c.Tcp.Close();
            }
        }
    }
}

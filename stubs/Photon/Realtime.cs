// Stand-in for Photon Realtime's and Photon Chat's settings and room types (Photon.Realtime,
// Photon.Chat, and the two ExitGames.Client.Photon enums that AppSettings uses). Not Photon's code:
// only the members that the game and the PUN stand-in call.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public enum DebugLevel { OFF, ERROR, WARNING, INFO, ALL }

    public enum ConnectionProtocol { Udp, Tcp }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    /// <summary>Read from PhotonServerSettings.json; Server and Port point at the server stand-in.</summary>
    public class AppSettings
    {
        public string AppIdChat = "";
        public string AppVersion = "";
        public string FixedRegion = "";
        public string Server = "";
        public int Port;
        public ConnectionProtocol Protocol;
        public bool EnableProtocolFallback = true;
        public DebugLevel NetworkLogging = DebugLevel.ERROR;

        public bool IsBestRegion => string.IsNullOrEmpty(FixedRegion);
        public bool IsDefaultNameServer => string.IsNullOrEmpty(Server);
    }

    public class TypedLobby { }

    public class RoomOptions
    {
        public int MaxPlayers;
    }

    public class Player
    {
        public int ActorNumber { get; }
        internal Player(int actorNumber) => ActorNumber = actorNumber;
    }

    public class RoomInfo
    {
        public string Name { get; }
        public virtual int PlayerCount { get; }
        public int MaxPlayers { get; }
        public bool RemovedFromList { get; }

        internal RoomInfo(string name, int playerCount, int maxPlayers, bool removedFromList = false)
        {
            Name = name;
            PlayerCount = playerCount;
            MaxPlayers = maxPlayers;
            RemovedFromList = removedFromList;
        }
    }

    public class Room : RoomInfo
    {
        internal readonly List<Player> Players = new List<Player>();
        internal int MasterClientId;
        bool open;

        internal Room(string name, int maxPlayers, bool open) : base(name, 0, maxPlayers) => this.open = open;

        public override int PlayerCount => Players.Count;

        /// <summary>Sent to the server, which lets no one join a closed room.</summary>
        public bool IsOpen
        {
            get => open;
            set
            {
                open = value;
                Pun.PhotonNetwork.SendOpen(value);
            }
        }
    }
}

namespace Photon.Chat
{
    using ExitGames.Client.Photon;

    public class ChatAppSettings
    {
        public string AppIdChat;
        public string AppVersion;
        public string FixedRegion;
        public DebugLevel NetworkLogging;
        public ConnectionProtocol Protocol;
        public bool EnableProtocolFallback;
        public string Server;
        public ushort Port;
    }
}

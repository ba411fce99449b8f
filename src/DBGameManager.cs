/*
 * Runs a networked party-game session over Photon PUN. It connects and creates or joins rooms,
 * spawns the local character in the lobby level, runs a countdown shared by all clients into the
 * main match, and returns to the first scene after a win or a departure. Only one static instance
 * is kept, and Awake destroys any earlier one. State changes go through SetGameState, which raises
 * the static OnChangeGameState event that UI listens to. The master client collects joined
 * characters in Players and, in team games, splits them into red and blue teams when the countdown
 * ends.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DBGameManager : MonoBehaviourPunCallbacks
{
    [SerializeField]
    InputField RoomCode;

    [SerializeField]
    InputField NameField;
    /// <summary>
    /// Cached room list that OnRoomListUpdate builds up; it stays null until the first update
    /// arrives, and JoinExistingRoom checks for that.
    /// </summary>
    List<RoomInfo> Rooms;

    /// <summary>
    /// Static so it survives the scene reload: OnPlayerLeftRoom sets it, and the next Start shows
    /// PanelError once and clears it.
    /// </summary>
    public static bool ConnectionError = false;
    [SerializeField]
    DBLevelController LevelLobby;
    
    [SerializeField]
    DBLevelController Level5PPl;

    [SerializeField]
    DBLevelController Level10PPl;
    /// <summary>
    /// True while the prematch countdown runs; it also stops StartPreMatch from sending the RPC
    /// twice.
    /// </summary>
    bool RunCountDown = false;

    public string CurrentRoomName = "";
    [SerializeField]
    GameObject PanelError;

    public DBMainGameUI GameUI;

    public bool IsTeamGame   { get; private set; }

    /// <summary>
    /// Barrels of each fruit a player must deliver in a solo game; SyncTeam multiplies it by team
    /// size for team games.
    /// </summary>
    public int BarrelsPerFruit = 2;
    /// <summary>
    /// Negative during the countdown and started when it passes 0; in PostGame it counts up from 0
    /// toward the 10 s disconnect.
    /// </summary>
    public float CurrentGameTime { get; private set; }

    public string PlayerName { get; private set; }

    public DBPlayerControler LocalCharacter { get; private set; }

    //////////////   Singleton   //////////////  
    public static DBGameManager instance;

    //////////////   Main Controller Section   //////////////

    //Game States
    public enum EGameState
    {
        NotConnected,
        Connected,
        Lobby,
        MainGame,
        PostGame
    };

    /// <summary>
    /// UI 
    /// </summary>
    public DBLobbyUI LobbyUI;

    public EGameState CurrentGameState { get; private set; }

    /// <summary>
    /// Filled only on the master client, because the CharacterJoined RPC targets it; the arrival
    /// order decides the team split in Update.
    /// </summary>
    List<DBPlayerCharacter> Players;

    public List<DBPlayerCharacter> RedTeam { get; private set; }
    public List<DBPlayerCharacter> BlueTeam { get; private set; }

    /// <summary>
    /// A character already in the list is ignored, so repeated registrations don't create
    /// duplicates.
    /// </summary>
    internal void OnCharacterJoined(DBPlayerCharacter dBPlayerCharacter)
    {
        if (!Players.Contains(dBPlayerCharacter))
        {
            Players.Add(dBPlayerCharacter);
        }
    }

    void Awake()
    {
        // Up to 40 outgoing packets per second, with OnPhotonSerializeView observers written 20
        // times per second.
        PhotonNetwork.SendRate = 40;
        PhotonNetwork.SerializationRate = 20;
        IsTeamGame = false;
        // Start value before any countdown; SyncPrematch overwrites it.
        CurrentGameTime = -12;
        // The newest manager wins: the GameObject of an existing instance is destroyed before this
        // one takes the static slot.
        if (instance != null)
        {
            Destroy(instance.gameObject);
        }

        instance = this;
        CurrentGameState = EGameState.NotConnected;
        Players = new List<DBPlayerCharacter>();
        RedTeam = new List<DBPlayerCharacter>();
        BlueTeam = new List<DBPlayerCharacter>();
    }

    void Start()
    {
        // The connection is asynchronous; OnConnected runs once it succeeds.
        PhotonNetwork.ConnectUsingSettings();

        if (ConnectionError)
        {
            PanelError.SetActive(true);
        }
        ConnectionError = false;
    }

    public override void OnConnected()
    {
        base.OnConnected();
        SetGameState(EGameState.Connected);

        // Restores the name that OnJoinedRoom saved on an earlier join.
        if(PlayerPrefs.HasKey("LocalName"))
        {
            NameField.text = PlayerPrefs.GetString("LocalName");
        }
    }

    public void CreateRoom()
    {
        // If a room with this random name already exists, JoinOrCreateRoom joins it instead of
        // failing.
        string RoomName = CreateRoomName();
        RoomOptions options = new RoomOptions() { MaxPlayers = 10 };
        // Create Room
        PhotonNetwork.JoinOrCreateRoom(RoomName, options, PhotonNetwork.CurrentLobby);
        Debug.Log("Room Created");
    }
    /// <summary>
    /// Runs on every client through SyncPlayerWin; resetting the time to 0 starts the PostGame
    /// timer in Update.
    /// </summary>
    internal void PlayerWin(DBPlayerCharacter dBPlayerCharacter)
    {
        DBAudioManager.CreateSound(DBAudioManager.ESoundType.WinSound, transform.position, 0.3f);
        DBCamera.instance.SetTarget(dBPlayerCharacter.transform, false);
        SetGameState(EGameState.PostGame);
        CurrentGameTime = 0;
    }

    internal void StartPreMatch()
    {
        if(!RunCountDown)
        {
            LobbyUI.DisableStartText();
            // Sent via the server to everyone, the sender included, and buffered so clients who
            // join during the countdown also start it.
            this.photonView.RPC("SyncPrematch", RpcTarget.AllBufferedViaServer);
            RunCountDown = true;
        }
    }

    [PunRPC]
    void SyncPrematch()
    {
        // GetPing returns whole milliseconds, so the division is an integer one: a ping of 250
        // gives 2 and a countdown from -8, while any ping under 100 leaves the full 10 s.
        CurrentGameTime = -10 + PhotonNetwork.GetPing() / 100;
        RunCountDown = true;
    }

    public void JoinRandom()
    {
        //Join Random Room
        PhotonNetwork.JoinRandomRoom();
    }

    /// <summary>
    /// Matches the typed code against the cached list ignoring case, then joins using the room's
    /// own name.
    /// </summary>
    public void JoinExistingRoom()
    {
        string RoomName = RoomCode.text;
        bool RoomFound = false;
        if(Rooms != null)
        {
            foreach (RoomInfo r in Rooms)
            {
                if (r.Name.Equals(RoomName, System.StringComparison.OrdinalIgnoreCase))
                {
                    RoomFound = true;
                    PhotonNetwork.JoinRoom(r.Name);
                }
            }
        }

        //Wrong    Room Code
        if (!RoomFound)
        {
            // The error shows inside the input field and replaces what was typed.
            RoomCode.text = "Wrong Code";
        }
        
    }
    
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        PlayerName = NameField.text;
        PlayerPrefs.SetString("LocalName", PlayerName);
        SetGameState(EGameState.Lobby);
        if(PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.CurrentRoom.IsOpen = true;
        }
        Debug.Log("Join Random "+ PhotonNetwork.CurrentRoom.Name + "  max players = "+PhotonNetwork.CurrentRoom.MaxPlayers);

        // Random.Range with ints excludes the upper bound, so any index into startPositions can be
        // picked.
        int ItemIndex = Random.Range(0, LevelLobby.startPositions.Length);

        // Creates the character on every client; its DBPlayerControler registers itself as
        // LocalCharacter only on this, the owning client.
        PhotonNetwork.Instantiate("PlayerCharacter", LevelLobby.startPositions[ItemIndex].position, Quaternion.identity, 0);
        LevelLobby.gameObject.SetActive(true);
        WriteMessage("Player joined " + PlayerName + "Player actor number" + PhotonNetwork.LocalPlayer.ActorNumber);
    }

    void Update()
    {
        // The countdown ticks only in the Lobby state; clearing RunCountDown once it passes 0
        // makes the match start only once.
        if(RunCountDown && CurrentGameState == EGameState.Lobby)
        {
            CurrentGameTime += Time.deltaTime;
            if (CurrentGameTime > 0)
            {
                RunCountDown = false;
                CurrentGameTime = 0;
                SetGameState(EGameState.MainGame);
                if (PhotonNetwork.IsMasterClient)
                {
                    DBAudioManager.CreateSound(DBAudioManager.ESoundType.Enter, transform.position, 0.3f);
                    // Closing the room stops new players from joining a match in progress.
                    PhotonNetwork.CurrentRoom.IsOpen = false;
                }

                Level5PPl.gameObject.SetActive(true);

                if (PhotonNetwork.IsMasterClient)
                {
                    // Only the master client calls SpawnBarrels and SpawnObstacle.
                    Level5PPl.SpawnBarrels();
                    Level5PPl.SpawnObstacle();
                }
                    

                // Start slot by actor number: actor 1 uses index 0. Level5PPl.startPositions needs
                // at least as many entries as the highest actor number.
                LocalCharacter.transform.position = Level5PPl.startPositions[PhotonNetwork.LocalPlayer.ActorNumber - 1].position;

                // Anything held in the lobby is dropped with force 0 before the match.
                if (LocalCharacter.Slot.ObjectInHand != null)
                {
                    LocalCharacter.Slot.ObjectInHand.Release(0);
                }
                if (!IsTeamGame)
                {
                    LocalCharacter.Character.SetBarrelsToDeliver(BarrelsPerFruit);
                    Level5PPl.MainGameUI.SetResourceValue(EBarrelType.Apple, BarrelsPerFruit, true);
                    Level5PPl.MainGameUI.SetResourceValue(EBarrelType.Banana, BarrelsPerFruit, true);
                    Level5PPl.MainGameUI.SetResourceValue(EBarrelType.Cherry, BarrelsPerFruit, true);
                }
                else
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        // Alternating split by join order: indices 0, 2 and 4 go red and 1 and 3
                        // go blue, so 5 players make teams of 3 and 2.
                        for (int i = 0; i < Players.Count; i++)
                        {
                            if (i % 2 == 0)
                            {
                                RedTeam.Add(Players[i]);
                            }
                            else
                            {
                                BlueTeam.Add(Players[i]);
                            }
                        }

                        for (int i = 0; i < RedTeam.Count; i++)
                        {
                            // SetTeam sends an RPC to all clients, so each one colours the
                            // character, and the team size scales the owner's barrel target.
                            RedTeam[i].SetTeam(0, RedTeam.Count);
                        }
                        for (int i = 0; i < BlueTeam.Count; i++)
                        {
                            BlueTeam[i].SetTeam(1, BlueTeam.Count);
                        }
                    }
                }
            }
        }
        // After a win: disconnect after 10 s, then reload scene 0 at 10.5 s. The IsConnected check
        // stops Disconnect from being called again on the frames in between.
        if(CurrentGameState == EGameState.PostGame)
        {
            CurrentGameTime += Time.deltaTime;
            if(CurrentGameTime > 10)
            {
                if(PhotonNetwork.IsConnected)
                {
                    PhotonNetwork.Disconnect();
                }
            }
            if (CurrentGameTime > 10.5f)
            {
                SceneManager.LoadScene(0);
            }
        }
    }
    
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        base.OnRoomListUpdate(roomList);
        // Cached for JoinExistingRoom. Each update holds only the rooms that changed.
        if (Rooms == null)
        {
            Rooms = new List<RoomInfo>();
        }
        foreach (RoomInfo r in roomList)
        {
            // An entry with the same name is always dropped first, and a room marked as removed is
            // not added back.
            Rooms.RemoveAll(x => x.Name == r.Name);
            if (!r.RemovedFromList)
            {
                Rooms.Add(r);
            }
        }
    }

    public delegate void ChangeGameState(EGameState state);
    /// <summary>
    /// Static, so subscribers such as DBLobbyUI must unsubscribe when destroyed.
    /// </summary>
    public static event ChangeGameState OnChangeGameState;

    /// <summary>
    /// The event fires even when the state does not change.
    /// </summary>
    public void SetGameState(EGameState state)
    {
        CurrentGameState = state;
        if (OnChangeGameState != null)
            OnChangeGameState(CurrentGameState);
    }

    #region Tools

    //Generatng room names
    string CreateRoomName()
    {
        int NameLength = 7;

        StringBuilder builder = new StringBuilder();
        System.Random rnd = new System.Random();
        char ch;

        for (int i = 0; i < NameLength; i++)
        {
            double flt = rnd.NextDouble();
            // NextDouble is in [0,1), so Floor(25*flt) is 0 to 24, and adding 65 gives the letters
            // 'A' to 'Y'; for example, 0.5 gives 12, which is 'M'.
            int shift = System.Convert.ToInt32(System.Math.Floor(25 * flt));
            ch = System.Convert.ToChar(shift + 65);
            builder.Append(ch);
        }
        return builder.ToString();
    }

    #endregion

   

    /// <summary>
    /// Only the master calls this. It flips the flag locally and sends the new value to the other
    /// clients, buffered so that players who join later also receive it.
    /// </summary>
    internal void ToggleTeamGame()
    {
        IsTeamGame = !IsTeamGame;

        LobbyUI.TeamMarker.text = IsTeamGame ? "X" : "";

        this.photonView.RPC("SyncTeamGame", RpcTarget.OthersBuffered, new object[] { IsTeamGame });
    }

    /// <summary>
    /// Called from DBPlayerControler.Start, which runs only on the owning client.
    /// </summary>
    public void SetLocalCharacter(DBPlayerControler _Char)
    {
        LocalCharacter = _Char;
    }

    /// <summary>
    /// Sent to all clients, so every client logs the same message.
    /// </summary>
    public void WriteMessage(string message)
    {
        this.photonView.RPC("SyncWriteMessage", RpcTarget.All, new object[] { message });
    }
    [PunRPC]
    void SyncWriteMessage(string message)
    {
        Debug.Log(message);
    }
    /// <summary>
    /// The receiving side of ToggleTeamGame on the other clients.
    /// </summary>
    [PunRPC]
    void SyncTeamGame(bool teamgame)
    {
        IsTeamGame = teamgame;
        LobbyUI.TeamMarker.text = IsTeamGame ? "X" : "";
    }
    /// <summary>
    /// Any departure before a win ends the session for everyone left. They disconnect, flag the
    /// error and go back to the menu after 5 seconds. After a win each client leaves on its own.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (CurrentGameState == EGameState.PostGame)
        {
            return;
        }
        WriteMessage("Player Left T_____T");
        ConnectionError = true;
        PhotonNetwork.Disconnect();
        PanelError.SetActive(true);
        StartCoroutine(Restart());
    }

    IEnumerator Restart()
    {
        // Realtime wait, so Time.timeScale does not stretch the 5 s.
        yield return new WaitForSecondsRealtime(5);

        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Index 0 spawns the hit particle and 1 the barrel-destroy particle; SyncParticle spawns
    /// nothing for any other index.
    /// </summary>
    public void CreateParticleByIndex(int ParticleIndex, Vector3 Position)
    {
        this.photonView.RPC("SyncParticle", RpcTarget.All, new object[] { ParticleIndex ,Position});
    }

    [PunRPC]
    public void SyncParticle(int index, Vector3 Position)
    {
        if(index == 0)
        {
            Instantiate(DBParticleContener.Instance.PrefabHitParticle, Position, Quaternion.identity);
        }
        if (index == 1)
        {
            Instantiate(DBParticleContener.Instance.PrefabDestroyBarrel, Position, Quaternion.identity);
        }
    }
}

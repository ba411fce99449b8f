/*
 * Spawns the level's fruit barrels and obstacle crates over Photon and keeps the per-type barrel
 * counts in step on all clients. SpawnBarrels creates Apple, Banana and Cherry barrels, subscribes
 * the master to their destruction, broadcasts the totals and starts a 30-second loop. That loop
 * respawns any fruit type whose count has reached zero. When the master handles a destroyed
 * barrel, it first sends SyncBarrelCount with player view IDs, which credits those players. It
 * then decrements the total and broadcasts it with -1, which updates the shared totals in
 * DBMainGameUI. Start must run before SpawnBarrels, since it creates the lists.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DBLevelController : MonoBehaviourPun
{
    public Transform[]  startPositions;

    /// <summary>
    /// Boxes whose position and local x/z scale define the areas SpawnObjectInArea picks points
    /// from.
    /// </summary>
    public Transform[] BarrelSpawnPositions;

    /// <summary>
    /// With 4 areas, the default 50 gives 200 obstacles from SpawnObstacle.
    /// </summary>
    public int ObstacleCountPerSpawnPoint = 50;

    /// <summary>
    /// Remaining barrels per fruit. The master changes them, and SyncBarrelCount overwrites them on
    /// every client.
    /// </summary>
    public int AppleBarrelLeft = 0;
    public int BananaBarrelLeft = 0;
    public int CherryBarrelLeft = 0;

    public int RAppleBarrelLeft = 0;
    public int RBananaBarrelLeft = 0;
    public int RCherryBarrelLeft = 0;

    public int BAppleBarrelLeft = 0;
    public int BBananaBarrelLeft = 0;
    public int BCherryBarrelLeft = 0;

    /// <summary>
    /// Filled by SpawnBarrels and CheckLeftBarrels; this class never removes entries.
    /// </summary>
    private List<DBBarrel> CurrentBarrels;
    private List<GameObject> CurrentCrates;

    [SerializeField]
    private string[] ObstacleNames;

    public DBMainGameUI MainGameUI;
    // Start is called before the first frame update
    void Start()
    {
        CurrentBarrels= new List<DBBarrel>();
        CurrentCrates = new List<GameObject>();
    }
    public void SpawnBarrels()
    {
        // BarrelsPerFruit is held as a float, so the loop bound below can be fractional.
        float BarrelsPerFruits = DBGameManager.instance.BarrelsPerFruit;

        var PlayerCountLocal = PhotonNetwork.PlayerList.Length;
        // The loop runs while i < players * BarrelsPerFruit - 1. With 4 players and 2 per fruit
        // the bound is 7, giving 7 barrels of each fruit; with 1 player and 1 per fruit the bound
        // is 0 and nothing spawns. A bound of 7.5 gives 8 iterations.
        for (int i = 0; i < (PlayerCountLocal * BarrelsPerFruits) - 1; i++)
        {
            // All three barrels of one iteration share one random area, each at its own random
            // point inside it.
            Transform s = BarrelSpawnPositions[Random.Range(0, BarrelSpawnPositions.Length)];

            var e = SpawnObjectInArea(s, "Barrel");
            e.GetComponent<DBBarrel>().SetBarrelType(EBarrelType.Apple);
            CurrentBarrels.Add(e.GetComponent<DBBarrel>());
            AppleBarrelLeft++;

            e = SpawnObjectInArea(s, "Barrel");
            e.GetComponent<DBBarrel>().SetBarrelType(EBarrelType.Banana);
            CurrentBarrels.Add(e.GetComponent<DBBarrel>());
            BananaBarrelLeft++;

            e = SpawnObjectInArea(s, "Barrel");
            e.GetComponent<DBBarrel>().SetBarrelType(EBarrelType.Cherry);
            CurrentBarrels.Add(e.GetComponent<DBBarrel>());
            CherryBarrelLeft++;
        }
        // Only the master subscribes to barrel destruction, so only it decrements counts and sends
        // the follow-up RPCs.
        if (PhotonNetwork.IsMasterClient)
        {
            for (int i = 0; i < CurrentBarrels.Count; i++)
            {
                CurrentBarrels[i].OnBarrelDestroyed += DBLevelController_OnBarrelDestroyed;
            }
        }

        // A player view ID of -1 tells SyncBarrelCount that this is a total-count update and not a
        // player credit.
        photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Apple, AppleBarrelLeft, -1);
        photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Banana, BananaBarrelLeft, -1);
        photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Cherry, CherryBarrelLeft, -1);
        // Each call of SpawnBarrels starts its own respawn loop.
        StartCoroutine(CheckBarrelsCorr());
    }

    private void DBLevelController_OnBarrelDestroyed(DBBarrel barrel)
    {
        // The last character that grabbed the barrel; the value stays -1 if nobody ever grabbed
        // it.
        var PlayerThatDestroyed = barrel.GetComponent<DBInteractiveObject>().LastPlayerViewID;
        if (DBGameManager.instance.IsTeamGame)
        {
            var CharacterInfo = PhotonView.Find(PlayerThatDestroyed).GetComponent<DBPlayerCharacter>();
            // This is the count before the decrement below. Every credit RPC carries it unchanged,
            // so the totals on clients stay as they were until the second switch.
            int BarrelLeft = CherryBarrelLeft;
            if (barrel.CurrentBarrelType == EBarrelType.Banana) BarrelLeft = BananaBarrelLeft;
            else if (barrel.CurrentBarrelType == EBarrelType.Apple) BarrelLeft = AppleBarrelLeft;
            // Team 0 credits every Red Team member and any other team credits every Blue Team
            // member, with one RPC for each member.
            if (CharacterInfo.TeamNumber == 0)
            {
                for (int i = 0; i < DBGameManager.instance.RedTeam.Count; i++)
                {
                    var PlayerSyncTeam = DBGameManager.instance.RedTeam[i];
                    photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)barrel.CurrentBarrelType, BarrelLeft, PlayerSyncTeam.photonView.ViewID);
                }
            }
            else
            {
                for (int i = 0; i < DBGameManager.instance.BlueTeam.Count; i++)
                {
                    var PlayerSyncTeam = DBGameManager.instance.BlueTeam[i];
                    photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)barrel.CurrentBarrelType, BarrelLeft, PlayerSyncTeam.photonView.ViewID);
                }
            }
        }
        else
        {
            // Without teams, only the destroying player is credited, again with the count before
            // the decrement.
            switch (barrel.CurrentBarrelType)
            {
                case EBarrelType.Banana:
                    photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Banana, BananaBarrelLeft, PlayerThatDestroyed);
                    break;
                case EBarrelType.Apple:
                    photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Apple, AppleBarrelLeft, PlayerThatDestroyed);
                    break;
                case EBarrelType.Cherry:
                    photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Cherry, CherryBarrelLeft, PlayerThatDestroyed);
                    break;
            }
        }

        // With 3 apples left, the credit RPCs above carry 3. The count then drops to 2 and 2 is
        // broadcast with -1; when a count reaches 0, every client also announces more barrels.
        switch (barrel.CurrentBarrelType)
        {
            case EBarrelType.Banana:
                BananaBarrelLeft--;
                photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Banana, BananaBarrelLeft, -1);
                break;
            case EBarrelType.Apple:
                AppleBarrelLeft--;
                photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Apple, AppleBarrelLeft, -1);
                break;
            case EBarrelType.Cherry:
                CherryBarrelLeft--;
                photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Cherry, CherryBarrelLeft, -1);
                break;
        }
    }

    /// <summary>
    /// Called every 30 s by CheckBarrelsCorr. Each fruit type whose count is exactly 0 gets one new
    /// barrel in a random area, subscribed to the destroy handler, and its count of 1 is broadcast.
    /// </summary>
    private void CheckLeftBarrels()
    {
        if (BananaBarrelLeft == 0)
        {
            Transform s = BarrelSpawnPositions[Random.Range(0, BarrelSpawnPositions.Length)];
            var e = SpawnObjectInArea(s, "Barrel");
            e.GetComponent<DBBarrel>().SetBarrelType(EBarrelType.Banana);
            CurrentBarrels.Add(e.GetComponent<DBBarrel>());
            e.GetComponent<DBBarrel>().OnBarrelDestroyed += DBLevelController_OnBarrelDestroyed;
            BananaBarrelLeft++;

            photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Banana, BananaBarrelLeft, -1);
        }
        if (AppleBarrelLeft == 0)
        {
            Transform s = BarrelSpawnPositions[Random.Range(0, BarrelSpawnPositions.Length)];
            var e = SpawnObjectInArea(s, "Barrel");
            e.GetComponent<DBBarrel>().SetBarrelType(EBarrelType.Apple);
            CurrentBarrels.Add(e.GetComponent<DBBarrel>());
            e.GetComponent<DBBarrel>().OnBarrelDestroyed += DBLevelController_OnBarrelDestroyed;
            AppleBarrelLeft++;

            photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Apple, AppleBarrelLeft, -1);
        }
        if (CherryBarrelLeft == 0)
        {
            Transform s = BarrelSpawnPositions[Random.Range(0, BarrelSpawnPositions.Length)];
            var e = SpawnObjectInArea(s, "Barrel");
            e.GetComponent<DBBarrel>().SetBarrelType(EBarrelType.Cherry);
            CurrentBarrels.Add(e.GetComponent<DBBarrel>());
            e.GetComponent<DBBarrel>().OnBarrelDestroyed += DBLevelController_OnBarrelDestroyed;
            CherryBarrelLeft++;

            photonView.RPC("SyncBarrelCount", RpcTarget.All, (int)EBarrelType.Cherry, CherryBarrelLeft, -1);
        }
    }

    /// <summary>
    /// Runs on every client. Value always overwrites the local count for its type, and PlayerViewID
    /// chooses between crediting a player and updating the totals.
    /// </summary>
    [PunRPC]
    private void SyncBarrelCount(int BarrelType, int Value, int PlayerViewID)
    {
        EBarrelType TBarrelType = (EBarrelType)BarrelType;

        switch (TBarrelType)
        {
            case EBarrelType.Banana:
                BananaBarrelLeft = Value;
                break;
            case EBarrelType.Apple:
                AppleBarrelLeft = Value;
                break;
            case EBarrelType.Cherry:
                CherryBarrelLeft = Value;
                break;
            default:
                break;
        }

        // A view ID above -1 credits that player through SpendBarrel. Only the client whose local
        // character it is refreshes its own counters, and the totals text is left untouched.
        if (PlayerViewID > -1)
        {
            var Player = PhotonView.Find(PlayerViewID).GetComponent<DBPlayerCharacter>();
            
            Player.SpendBarrel(TBarrelType);
            if (Player == DBGameManager.instance.LocalCharacter.Character)
            {
                // The 3 is kept only when the type is none of the three fruits.
                int BarrelCount = 3;
                switch (TBarrelType)
                {
                    case EBarrelType.Banana:
                        BarrelCount = Player.BananaBarrels;
                        break;
                    case EBarrelType.Apple:
                        BarrelCount = Player.AppleBarrels;
                        break;
                    case EBarrelType.Cherry:
                        BarrelCount = Player.CherryBarrels;
                        break;
                }
                MainGameUI.SetResourceValue(TBarrelType, BarrelCount, true);
            }
        }
        else
        {
            // Total counts update the shared UI text, and a count of 0 also triggers the
            // more-barrels announcement.
            MainGameUI.SetResourceValue(TBarrelType, Value, false);
            if (Value == 0)
            {
                MainGameUI.AnnounceMoreBarrels();
            }
        }
    }

    /// <summary>
    /// Each obstacle's prefab name is drawn at random from ObstacleNames, which must not be empty,
    /// or the index throws.
    /// </summary>
    public void SpawnObstacle()
    {
        for (int i = 0; i < BarrelSpawnPositions.Length; i++)
        {
            Transform s = BarrelSpawnPositions[i];
            for (int j = 0; j < ObstacleCountPerSpawnPoint; j++)
            {
                var RandName = Random.Range(0, ObstacleNames.Length);
                var e = SpawnObjectInArea(s, ObstacleNames[RandName]);
                CurrentCrates.Add(e);
            }
        }
    }

    private GameObject SpawnObjectInArea(Transform Area, string Name)
    {
        // Float Random.Range includes both ends, and halving keeps the point inside the box: a
        // local scale x of 10 gives offsets from -5 to 5.
        var width = Random.Range(-Area.localScale.x, Area.localScale.x);
        var depth  = Random.Range(-Area.localScale.z, Area.localScale.z);
        
        width *= 0.5f;
        depth *= 0.5f;
        
        // Offsets run along world X and Z, so the area's rotation is ignored and y stays at the
        // area's height.
        Vector3 spawnPosition = Area.position;
        spawnPosition += new Vector3(width, 0, depth);

        // PhotonNetwork.Instantiate loads the prefab by name from a Resources folder and creates
        // it on all clients, in interest group 0.
        var o = PhotonNetwork.Instantiate(Name, spawnPosition, Quaternion.identity,0);
        return o;
    }

    private void OnDestroy()
    {
        // Stop Coroutines
        StopAllCoroutines();
    }

    /// <summary>
    /// Repeats every 30 real-time seconds by starting a new copy of itself; OnDestroy stops the
    /// chain.
    /// </summary>
    private IEnumerator CheckBarrelsCorr()
    {
        yield return new WaitForSecondsRealtime(30);
        CheckLeftBarrels();
        StartCoroutine(CheckBarrelsCorr());

    }
}

/*
 * Holds a player character's networked state: barrels left to deliver per fruit, team colour and
 * stun. On Start it asks the master client by RPC to register it in DBGameManager's Players list.
 * When SpendBarrel brings all three counts to zero, SyncPlayerWin runs on every client. Stuns and
 * team assignment likewise run on every client through RPCs on this photonView, while the stun
 * coroutine and the barrel targets are handled only by the owning client.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DBPlayerCharacter : MonoBehaviourPun
{
    public Animator Anim;

    [SerializeField]
    Rigidbody RB;


    [SerializeField]
    DBPlayerCharacterSlot Slot;

    [SerializeField]
    SkinnedMeshRenderer Hair;
    [SerializeField]
    SkinnedMeshRenderer Beard;
    [SerializeField]
    SkinnedMeshRenderer Brows;

    [SerializeField]
    DBMainGameUI GameUI;

    /// <summary>
    /// DBPlayerControler sets this to 0.5 while turning and to 0 otherwise; Update passes it to the
    /// Animator.
    /// </summary>
    float AngularSpeed = 0;

    public int AppleBarrels { get; private set; }
    public int BananaBarrels { get; private set; }
    public int CherryBarrels { get; private set; }

    Coroutine CurrentStun = null;

    public int TeamNumber { get; private set; }//  0 - red , 1 - blue
    private void Start()
    {
        // Defaults of 3 each; the match start replaces them through SetBarrelsToDeliver.
        AppleBarrels = 3;
        BananaBarrels = 3;
        CherryBarrels = 3;
        TeamNumber = 0;
        // An RPC to MasterClient runs only on the master's copy of this object, so only there does
        // Players fill up.
        this.photonView.RPC("CharacterJoined", RpcTarget.MasterClient);
    }

    [PunRPC]
    void CharacterJoined()
    {
        DBGameManager.instance.OnCharacterJoined(this);
    }

    private void Update()
    {
        Anim.SetFloat("Speed", RB.velocity.magnitude);
        Anim.SetFloat("AngularSpeed", AngularSpeed);
    }

    public void SetAngularSpeed(float _Speed)
    {
        AngularSpeed = _Speed;
    }

    public void SetBarrelsToDeliver(int Value)
    {
        AppleBarrels = Value;
        BananaBarrels = Value;
        CherryBarrels = Value;
    }

    /// <summary>
    /// Counts never drop below zero; once all three are zero, the win is sent to every client.
    /// </summary>
    public void SpendBarrel(EBarrelType eBarrel)
    {
        switch (eBarrel)
        {
            case EBarrelType.Banana:
                if (BananaBarrels > 0)
                    BananaBarrels--;
                break;
            case EBarrelType.Apple:
                if (AppleBarrels > 0)
                    AppleBarrels--;
                break;
            case EBarrelType.Cherry:
                if (CherryBarrels > 0)
                    CherryBarrels--;
                break;
        }
        if (CherryBarrels == 0 && AppleBarrels == 0 && BananaBarrels == 0)
        {
            this.photonView.RPC("SyncPlayerWin", RpcTarget.All);
        }
    }

    [PunRPC]
    void SyncPlayerWin()
    {
        DBGameManager.instance.PlayerWin(this);
        Anim.SetBool("Win", true);
    }

    /// <summary>
    /// Only the owner starts a stun; a second stun during one is ignored because CurrentStun stays
    /// set until the coroutine ends.
    /// </summary>
    internal void TryStun()
    {
        if(this.photonView.IsMine)
        {
            if (CurrentStun == null)
            {
                CurrentStun = StartCoroutine(StunCorr());
            }
        }
    }

    /// <summary>
    /// Timeline: controls off, Stun animation and sound on all clients, held object dropped with
    /// force -5, GetUp after 4 s, controls back 2 s later, 6 s in all.
    /// </summary>
    IEnumerator StunCorr()
    {
        GetComponent<DBPlayerControler>().enabled = false;
        this.photonView.RPC("SyncStun", RpcTarget.All, new object[] { "Stun" });
        if(Slot.ObjectInHand != null)
            Slot.ObjectInHand.Release(-5);
        yield return new WaitForSeconds(4);
        this.photonView.RPC("SyncStun", RpcTarget.All, new object[] { "GetUp" });
        yield return new WaitForSeconds(2);
        CurrentStun = null;
        GetComponent<DBPlayerControler>().enabled = true;
    }

    [PunRPC]
    void SyncStun(string Trigger)
    {
        Anim.SetTrigger(Trigger);
        if(Trigger == "Stun")
        {
            DBAudioManager.CreateSound(DBAudioManager.ESoundType.Death, this.transform.position, 0.5f);
        }
        
    }

    public void SetTeam(int TeamNumber, int TeamSize)
    {
        this.photonView.RPC("SyncTeam", RpcTarget.All, new object[] { TeamNumber, TeamSize });
    }
    [PunRPC]
    void SyncTeam(int _TeamNumber, int TeamSize)
    {
        this.TeamNumber = _TeamNumber;

        // Team 0 is coloured red and team 1 blue.
        if (TeamNumber%2 == 0)
        {
            Hair.material.color = Color.red;
            Beard.material.color = Color.red;
            Brows.material.color = Color.red;
        }
        else
        {
            Hair.material.color = Color.blue;
            Beard.material.color = Color.blue;
            Brows.material.color = Color.blue;
        }
        // Only the owner sets its barrel targets and UI: for example, BarrelsPerFruit 2 on a team
        // of 3 gives 6 of each fruit.
        if(photonView.IsMine)
        {
            SetBarrelsToDeliver(DBGameManager.instance.BarrelsPerFruit * TeamSize);
            DBGameManager.instance.GameUI.SetResourceValue(EBarrelType.Apple, AppleBarrels, true);
            DBGameManager.instance.GameUI.SetResourceValue(EBarrelType.Banana, BananaBarrels, true);
            DBGameManager.instance.GameUI.SetResourceValue(EBarrelType.Cherry, CherryBarrels, true);
        }
    }

    private void OnDestroy()
    {

    }
}

/*
 * On the master client only, catches a barrel that enters the trigger and drains its hit points as
 * the pump moves. When the points run out, it destroys the barrel with animation, particles and
 * sound. CurrentBarrel and IsOccupy are set through SetObject.
 */
using UnityEngine;
using Photon.Pun;

internal class DBBarrelPipeSlot : DBPlayerCharacterSlot
{
    public DBInteractiveObject CurrentBarrel;
    public DBBarrelPipePump Pump;
    public Animator PumpAnim;
    public bool IsOccupy = false;
    /// <summary>
    /// Reset to 10 whenever a barrel enters a free slot.
    /// </summary>
    private float BarrelHP = 0;

    void Start()
    {
       
    }

    public void OnTriggerEnter(Collider other)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if (IsOccupy == false)
            {
                DBBarrel barrel = other.GetComponent<DBBarrel>();
                if (barrel)
                {
                    barrel.GetComponent<DBInteractiveObject>().Grab(this);
                    BarrelHP = 10f;
                }
            }
        }
    }

    void Update()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if (CurrentBarrel != null)
            {
                // The drain equals the distance pumped: at a vertical speed of 2 units per second,
                // the 10 points last 5 seconds.
                BarrelHP -= Mathf.Abs(Pump.RB.velocity.y * Time.deltaTime);
                Debug.Log($"BarrelHP ={BarrelHP} Vel ={Pump.RB.velocity.y}");
                if (BarrelHP < 0)
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
				        DestroyBarrel();
				        PumpAnim.SetTrigger("PlayAnim");
				        DBGameManager.instance.CreateParticleByIndex(1, transform.position);
				        DBAudioManager.CreateSound(DBAudioManager.ESoundType.Gain, transform.position, 0.2f);
                    }

                }
            }
        }
    }

    /// <summary>
    /// A non-null object fills and locks the slot, and null empties it.
    /// </summary>
    internal override void SetObject(DBInteractiveObject dBInteractiveObject)
    {
        if (dBInteractiveObject != null)
        {
            CurrentBarrel = dBInteractiveObject;
            IsOccupy = true;
            CurrentBarrel.LockObject();
        }
        else
        {
            IsOccupy = false;
            CurrentBarrel = null;
        }
    }

    public void DestroyBarrel()
    {
        // The event is raised before the network destroy, while the barrel object still exists.
        CurrentBarrel.GetComponent<DBBarrel>().BarrelDestroy();
        PhotonNetwork.Destroy(CurrentBarrel.gameObject);
        SetObject(null);
        CurrentBarrel = null;
        IsOccupy = false;

    }
}

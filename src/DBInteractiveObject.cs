/*
 * Makes a networked object that players can highlight, carry, throw and lock. Grab sends SyncGrab
 * to every client, and SyncGrab hands the object to a DBPlayerCharacterSlot; while a slot owns it,
 * Update eases it toward that slot. Release runs ItemRelease locally and sends SyncRelease to the
 * others, so each client throws the object once. While the object is held, only the master keeps
 * the Photon transform and rigidbody views on. Non-master clients turn them back on after a
 * collision of the free object, or at once when released from a slot without a character.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DBInteractiveObject : MonoBehaviourPun
{
    /// <summary>
    /// View ID of the character whose slot last grabbed this object; -1 until then.
    /// DBLevelController reads it to credit a destroyed barrel.
    /// </summary>
    public int LastPlayerViewID { get; private set; }
    /// <summary>
    /// Set to true by SyncLock on every client and never cleared in this class;
    /// DBPlayerCharacterGrabArea ignores locked objects.
    /// </summary>
    public bool Locked { get; private set; }
    [SerializeField] private cakeslice.Outline Outline;
    [SerializeField] private Rigidbody RB;
    [SerializeField] private Collider Coll;
    /// <summary>
    /// Slot holding the object, or null while it lies free; Update, ItemRelease and
    /// OnCollisionEnter all branch on it.
    /// </summary>
    [SerializeField] private DBPlayerCharacterSlot Owner;
    /// <summary>
    /// These two Photon views are switched off and on to hand the object between network sync and
    /// local physics.
    /// </summary>
    [SerializeField] private PhotonTransformView SyncTransform;
    [SerializeField] private PhotonRigidbodyView SyncRBTransform;
    // Start is called before the first frame update
    void Start()
    {
        Locked = false;
        LastPlayerViewID = -1;
        Outline.enabled = false;

        // Non-master clients start with rotation frozen on all three axes. EnableSync clears the
        // constraints on a throw, and OnCollisionEnter sets them again.
        if (PhotonNetwork.IsConnected == true)
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                RB.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
            }
        }
        // StopParticle stays true for 5 real-time seconds, so collisions in that time spawn no hit
        // particles or sounds.
        StartCoroutine(StopParticleCorr());
    }

    // Update is called once per frame
    public void Update()
    {
        if (Owner != null)
        {
            // The factor 10 * deltaTime is about 0.167 at 60 fps, so each frame covers about a
            // sixth of the remaining gap. Lerp clamps factors above 1, so at 10 fps or slower the
            // object snaps to the slot.
            transform.position = Vector3.Lerp(transform.position, Owner.transform.position, 10 * Time.deltaTime);
            transform.rotation = Quaternion.Lerp(transform.rotation, Owner.transform.rotation, 10 * Time.deltaTime);
        }
    }

    internal void Highlight(bool v)
    {
        Outline.enabled = v;
    }
    internal void Grab(DBPlayerCharacterSlot slot)
    {
        Outline.enabled = false;
        // The RPC target is All, including the sender, so the grab runs through SyncGrab on every
        // client.
        photonView.RPC("SyncGrab", RpcTarget.All, slot.photonView.ViewID);
    }


    [PunRPC]
    private void SyncGrab(int ViewID)
    {
        // A slot that already holds the object is emptied first, so it no longer points at the
        // object.
        if (Owner != null)
        {
            Owner.SetObject(null);
        }

        // The view ID from Grab must exist on this client and carry a DBPlayerCharacterSlot.
        DBPlayerCharacterSlot Slot = PhotonNetwork.GetPhotonView(ViewID).GetComponent<DBPlayerCharacterSlot>();

        // With a kinematic body and a trigger collider, the object follows the slot through Update
        // and pushes nothing.
        RB.isKinematic = true;
        Coll.isTrigger = true;
        Owner = Slot;
        // If i dont have control over the barrel stop syncing
        if (PhotonNetwork.IsMasterClient == false)
        {
            SyncTransform.enabled = false;
            SyncRBTransform.enabled = false;
        }

        // A slot without a character leaves LastPlayerViewID unchanged.
        if (Slot.Character)
        {
            LastPlayerViewID = Slot.Character.photonView.ViewID;
        }
        Slot.SetObject(this);
    }

    internal void Release(float Force)
    {
        // Applied here first and sent only to Others, because a target of All would run
        // ItemRelease twice on this client.
        ItemRelease(Force);
        photonView.RPC("SyncRelease", RpcTarget.Others, Force);   
    }

    [PunRPC]
    private void SyncRelease(float Force)
    {
        ItemRelease(Force);
    }

    private void ItemRelease(float Force)
    {
        RB.isKinematic = false;
        // FixCollision makes the collider solid again only after 0.2 real-time seconds. Stunnable
        // is consumed by the next OnCollisionEnter, so only the first hit after a release can
        // stun.
        StartCoroutine(FixCollision());
        Stunnable = true;
        if (Owner != null)
        {
            if (Owner.Character)
            {
                RB.AddForce(Owner.Character.transform.forward * Force, ForceMode.Impulse);
                // The object is placed exactly at the slot; the impulse added above acts on the
                // next physics step.
                transform.position = Owner.transform.position;
                StartCoroutine(EnableSync());
            }
            else
            {
                // Without a character no force is applied, so both Photon views come back on right
                // away.
                SyncTransform.enabled = true;
                SyncRBTransform.enabled = true;
            }
            Owner.SetObject(null);
        }
        Owner = null; 
    }

    private IEnumerator FixCollision()
    {
        yield return new WaitForSecondsRealtime(0.2f);
        Coll.isTrigger = false;
    }
    /// <summary>
    /// The master turns sync back on after 0.2 s. On non-master clients only the next collision
    /// turns it back on.
    /// </summary>
    private IEnumerator EnableSync()
    {
        SyncTransform.enabled = false;
        SyncRBTransform.enabled = false;
        // Constraints are cleared so the thrown object can rotate freely; on non-master clients
        // OnCollisionEnter brings back the rotation freeze.
        RB.constraints = RigidbodyConstraints.None;
        // Stop Control to avoid conflicts
        yield return new WaitForSecondsRealtime(0.2f);
        if (PhotonNetwork.IsMasterClient)
        {
            SyncTransform.enabled = true;
            SyncRBTransform.enabled = true;
        }
    }
    public void OnCollisionEnter(Collision collision)
    {
        if (Owner == null)
        {
            Debug.Log(collision.impulse.magnitude);
            // On non-master clients, any collision of a free object freezes rotation again and
            // resumes syncing, which ends the pause started by SyncGrab or EnableSync.
            if (PhotonNetwork.IsMasterClient == false)
            {
                RB.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
                SyncTransform.enabled = true;
                SyncRBTransform.enabled = true;
                // Effects need a relative speed above 15.5. Here the scale factor is impulse/2
                // clamped to 4..10, so an impulse of 12 gives 6 and an impulse of 30 gives 10.
                if (collision.relativeVelocity.magnitude > 15.5f)
                {
                    if (StopParticle == false)
                    {
                        Debug.Log(collision.relativeVelocity.magnitude);
                        GameObject Hit = Instantiate(DBParticleContener.Instance.PrefabHitParticle, collision.contacts[0].point, Quaternion.identity);
                        Hit.transform.localScale *= Mathf.Min(10, Mathf.Max(4, collision.impulse.magnitude / 2));
                        DBAudioManager.CreateSound(DBAudioManager.ESoundType.Hit, transform.position, 0.7f);
                    }
                }
            }
            else
            {
                if (collision.relativeVelocity.magnitude > 15.5f && StopParticle == false)
                {
                    Debug.Log(collision.relativeVelocity.magnitude);
                    GameObject Hit = Instantiate(DBParticleContener.Instance.PrefabHitParticle, collision.contacts[0].point, Quaternion.identity);
                    DBAudioManager.CreateSound(DBAudioManager.ESoundType.Hit, transform.position, 0.7f);
                    // The master scales by impulse/2 capped at 5 with no lower bound, so an
                    // impulse of 4 gives 2.
                    Hit.transform.localScale *= Mathf.Min(5, collision.impulse.magnitude / 2);
                }
            }
            var Character = collision.gameObject.GetComponent<DBPlayerCharacter>();
            // A stun needs a pending throw, a DBPlayerCharacter on the other body and an impulse
            // magnitude above 5.
            if (Stunnable)
            {
                if (Character)
                {
                    if (collision.impulse.magnitude > 5)
                    {
                        Character.TryStun();
                    }
                }
            }
        }
        // Cleared on every collision, held or free, so a later bounce cannot stun.
        Stunnable = false;
    }
    bool StopParticle = true;
    bool Stunnable = false;

    private IEnumerator StopParticleCorr()
    {
        yield return new WaitForSecondsRealtime(5);
        StopParticle = false;
    }

    public void LockObject()
    {
        // The target is All, so Locked becomes true on every client, including the caller.
        photonView.RPC("SyncLock", RpcTarget.All);
    }

    [PunRPC]
    private void SyncLock()
    {
        Locked = true;
    }
}

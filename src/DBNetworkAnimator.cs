/*
 * Mirrors the owner's Animator parameters to other clients. The owning client writes six values on
 * each serialization tick, and the other clients read them back in the same order and apply them.
 * The Stun and Win animations are not sent here; DBPlayerCharacter triggers them through RPCs.
 */
using Photon.Pun;
using UnityEngine;

// https://doc.photonengine.com/en-us/pun/current/demos-and-tutorials/package-demos/shared-animator-view-tutorial

public class DBNetworkAnimator : MonoBehaviourPun, IPunObservable
{
    private Animator Anim;
    public bool UseIK = true;

    public void Awake()
    {
        Anim = GetComponent<Animator>();
    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Both branches must keep the same order and types; adding a parameter means changing
        // both.
        if (this.photonView.IsMine)
        {
            stream.SendNext(Anim.GetFloat("Speed"));
            stream.SendNext(Anim.GetFloat("AngularSpeed"));
            stream.SendNext(Anim.GetFloat("DeltaY"));
            stream.SendNext(Anim.GetBool("Grounded"));
            stream.SendNext(Anim.GetBool("Sprint"));
            stream.SendNext(Anim.GetBool("HoldObject"));
        }
        else
        {
            float SpeedVal = (float)stream.ReceiveNext();
            float AngVal = (float)stream.ReceiveNext();
            float delY = (float)stream.ReceiveNext();
            bool grounded = (bool)stream.ReceiveNext();
            bool sprint = (bool)stream.ReceiveNext();
            bool hold = (bool)stream.ReceiveNext();
            // All six values are read before this check, so the stream is consumed even without an
            // Animator.
            if (Anim)
            {
                Anim.SetFloat("Speed", SpeedVal);
                Anim.SetFloat("AngularSpeed", AngVal);
                Anim.SetFloat("DeltaY", delY);
                Anim.SetBool("Grounded", grounded);
                Anim.SetBool("Sprint", sprint);
                Anim.SetBool("HoldObject", hold);
            }
        }
    }

    private void Update()
    {
    }

}

/*
 * Holds what a character carries. SetObject stores the object and sets the Animator bool
 * HoldObject to whether it is non-null, so Character and its Anim must be assigned.
 */
using UnityEngine;
using Photon.Pun;

public class DBPlayerCharacterSlot : MonoBehaviourPun
{
    public DBInteractiveObject ObjectInHand;

    public DBPlayerCharacter Character;
    internal virtual void SetObject(DBInteractiveObject dBInteractiveObject)
    {
        ObjectInHand = dBInteractiveObject;
        if (ObjectInHand != null)
        {
            Character.Anim.SetBool("HoldObject", true);
        }
        else
        {
            Character.Anim.SetBool("HoldObject", false);
        }
    }
}

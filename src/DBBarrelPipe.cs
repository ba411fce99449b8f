/*
 * Declares a networked component with no members of its own.
 */
using UnityEngine;
using Photon.Pun;

public class DBBarrelPipe : MonoBehaviourPun
{

}

/*
 * Implements IPunObservable, so a PhotonView can list it as an observed component and call
 * OnPhotonSerializeView.
 */
using Photon.Pun;
using UnityEngine;

public class DBSyncTransform : MonoBehaviour, IPunObservable
{
    private Vector3 NVector;
    private Vector3 NRot;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {   
    }
}

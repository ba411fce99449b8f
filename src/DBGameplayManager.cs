/*
 * Holds a DBGameManager reference and overrides OnJoinedRoom only to call the base handler.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DBGameplayManager : MonoBehaviourPunCallbacks
{
    [SerializeField]
    private DBGameManager GameManager;
    void Start()
    {

    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
    }
}

/*
 * Keeps the lobby screen in step with the room. It shows the room name, a player count out of 10,
 * and the start button only to the master client. It subscribes to the static
 * DBGameManager.OnChangeGameState in Awake, unsubscribes in OnDestroy, and refreshes the count
 * from Photon room callbacks.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DBLobbyUI : MonoBehaviourPunCallbacks
{
    [SerializeField]
    Text PlayerNum;
    [SerializeField]
    Text RoomName;
    [SerializeField]
    GameObject ButtonStart;

    [SerializeField]
    Text CoopText;
    public Text TeamMarker;

    void Awake()
    {
        DBGameManager.OnChangeGameState += Instance_OnChangeGameState;
        // Placeholder until OnJoinedRoom writes the real count.
        PlayerNum.text = 1 + "/10";
    }

    void Instance_OnChangeGameState(DBGameManager.EGameState state)
    {
        if(state == DBGameManager.EGameState.Lobby)
        {
            // CurrentRoom is set here, since DBGameManager enters the Lobby state from
            // OnJoinedRoom.
            RoomName.text = PhotonNetwork.CurrentRoom.Name; 

            if (PhotonNetwork.IsMasterClient)
            {
                ButtonStart.SetActive(true);
                CoopText.gameObject.SetActive(true);
            }
            else
            {
                ButtonStart.SetActive(false);
                CoopText.gameObject.SetActive(true);
            }
        }
    }

    public void OnPlayStarted()
    {
        Debug.Log("GameStarted");
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        PlayerNum.text = PhotonNetwork.CurrentRoom.PlayerCount + "/10";
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        PlayerNum.text = PhotonNetwork.CurrentRoom.PlayerCount + "/10";
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        PlayerNum.text = PhotonNetwork.CurrentRoom.PlayerCount + "/10";
    }

    /// <summary>
    /// Called by StartPreMatch, so the button disappears once the countdown starts.
    /// </summary>
    internal void DisableStartText()
    {
        ButtonStart.SetActive(false);
    }

    void OnDestroy()
    {
        DBGameManager.OnChangeGameState -= Instance_OnChangeGameState;
    }
}

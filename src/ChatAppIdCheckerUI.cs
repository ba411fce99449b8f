/*
 * Runs every frame, also in the editor. While the Chat AppId in the Photon server settings is
 * empty, it writes a red warning into Description. Once the AppId is set it clears the text. A
 * null Description is skipped.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;


[ExecuteInEditMode]
public class ChatAppIdCheckerUI : MonoBehaviour
{
    public Text Description;

    public void Update()
    {
        if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat))
        {
            if (Description != null)
            {
                Description.text = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
            }
        }
        else
        {
            if (Description != null)
            {
                Description.text = string.Empty;
            }
        }
    }
}

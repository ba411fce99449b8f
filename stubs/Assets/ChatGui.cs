// Stand-in for the Photon Chat demo's ChatGui: ShowChannel shows that channel, by putting its name
// into the panel's Text. No chat client runs.
using UnityEngine;
using UnityEngine.UI;

public class ChatGui : MonoBehaviour
{
    public Text CurrentChannelText;

    public void ShowChannel(string channelName)
    {
        CurrentChannelText.text = channelName;
    }
}

/*
 * Holds a chat channel name and shows it in the first Text on this object or its children. A click
 * asks the first ChatGui found in the scene to show that channel.
 */
using Photon.Chat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ChannelSelector : MonoBehaviour, IPointerClickHandler {

    public string Channel;


    public void SetChannel(string channel)
    {
        this.Channel = channel;

        var t = this.GetComponentInChildren<Text>();
        t.text = this.Channel;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ChatGui gui = FindObjectOfType<ChatGui>();
        gui.ShowChannel(Channel);
    }
}

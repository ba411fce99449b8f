/*
 * A networked barrel that shows one of three emblems for its type and tells listeners when it is
 * destroyed. SetBarrelType relays the type to all clients, and each client updates its emblem and
 * CurrentBarrelType.
 */
using UnityEngine;
using Photon.Pun;

public class DBBarrel : MonoBehaviourPun
{
    public delegate void BarrelDestroyed(DBBarrel barrel);
    public event BarrelDestroyed OnBarrelDestroyed;

    [SerializeField]
    private GameObject EmblemBanana;
    [SerializeField]
    private GameObject EmblemApple;
    [SerializeField]
    private GameObject EmblemCherry;

    public EBarrelType CurrentBarrelType { get; private set; }

    public void SetBarrelType(EBarrelType _BarrelType)
    {
        // Buffered via the server, so players who join later also receive the type.
        photonView.RPC("SyncBarrelType", RpcTarget.AllBufferedViaServer, (int)_BarrelType);
    }

    [PunRPC]
    void SyncBarrelType(int BarrelType)
    {
        // All emblems are hidden first, so a type outside the three cases leaves none shown.
        EmblemApple.SetActive(false);
        EmblemBanana.SetActive(false);
        EmblemCherry.SetActive(false);

        CurrentBarrelType = (EBarrelType)BarrelType;
        switch (CurrentBarrelType)
        {
            case EBarrelType.Banana:
                EmblemBanana.SetActive(true);
                break;
            case EBarrelType.Apple:
                EmblemApple.SetActive(true);
                break;
            case EBarrelType.Cherry:
                EmblemCherry.SetActive(true);
                break;


        }
    }
    public void BarrelDestroy()
    {
        if(OnBarrelDestroyed != null)
        {

			OnBarrelDestroyed(this);
        }

    }
}

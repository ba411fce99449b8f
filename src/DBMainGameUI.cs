/*
 * Shows barrel counts per fruit in two sets of Text fields: the local player's own counts and the
 * counts left in the level. It also passes the more-barrels announcement on to
 * DBMainGameUIMoreBarrels. DBLevelController.SyncBarrelCount calls it with IsPlayer true for the
 * player's counters and false for the level totals.
 */
using UnityEngine;
using UnityEngine.UI;

public class DBMainGameUI : MonoBehaviour
{
    [SerializeField]
    private Text ApplePlayerCount;
    [SerializeField]
    private Text BananaPlayerCount;
    [SerializeField]
    private Text CherryPlayerCount;

    [SerializeField]
    private Text AppleTotalCount;
    [SerializeField]
    private Text BananaTotalCount;
    [SerializeField]
    private Text CherryTotalCount;
    
    [SerializeField]
    private DBMainGameUIMoreBarrels MoreBarrelAnnoucer;

    /// <summary>
    /// The value is written as plain decimal text, and a type other than the three fruits changes
    /// nothing.
    /// </summary>
    public void SetResourceValue(EBarrelType BarrelType, int value, bool IsPlayer)
    {
        if(IsPlayer)
        {
            switch (BarrelType)
            {
                case EBarrelType.Banana:
                    BananaPlayerCount.text = value.ToString();
                    break;
                case EBarrelType.Apple:
                    ApplePlayerCount.text = value.ToString();
                    break;
                case EBarrelType.Cherry:
                    CherryPlayerCount.text = value.ToString();
                    break;
            }
        }
        else
        {
            switch (BarrelType)
            {
                case EBarrelType.Banana:
                    BananaTotalCount.text = value.ToString();
                    break;
                case EBarrelType.Apple:
                    AppleTotalCount.text = value.ToString();
                    break;
                case EBarrelType.Cherry:
                    CherryTotalCount.text = value.ToString();
                    break;
            }
        }
    }

    /// <summary>
    /// Announce sets a two-second timer, and DBMainGameUIMoreBarrels fades its label and panel out
    /// over the last second of it.
    /// </summary>
    internal void AnnounceMoreBarrels()
    {
        MoreBarrelAnnoucer.Announce();
    }
}

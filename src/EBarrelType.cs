/// <summary>
/// The fruit of a barrel. The values are the type codes that DBLevelController sends.
/// </summary>
public enum EBarrelType
{
    Banana = 0,
    Apple = 1,
    Cherry = 2
}

/*
 * Plays one-shot sounds on every client in the room. The static CreateSound sends an RPC through
 * the scene instance. Each receiver builds a temporary object with an AudioSource, picks a clip by
 * type, and destroys the object once the clip ends. Awake must have run before CreateSound is
 * called, because the call goes through the static instance.
 */
using Photon.Pun;
using UnityEngine;

public class DBAudioManager : MonoBehaviourPun
{

    public enum ESoundType
    {
        Death,
        Throw,
        Fart,
        Enter,
        WinSound,
        Hit,
        Gain,
        MachineSound
    }

    [SerializeField]
    private AudioClip[] DeathSounds;
    [SerializeField]
    private AudioClip[] ThrowSounds;
    [SerializeField]
    private AudioClip[] FartSounds;
    [SerializeField]
    private AudioClip[] GainSounds;
    [SerializeField]
    private AudioClip EnterSound;
    [SerializeField]
    private AudioClip WinSound;
    [SerializeField]
    private AudioClip HitSound;
    [SerializeField]
    private AudioClip MachineSound;

    /// <summary>
    /// Set by Awake, so if there are several managers, the last one to wake is used.
    /// </summary>
    public static DBAudioManager instance;

    void Awake()
    {
        instance = this;
    }

    public static void CreateSound(ESoundType soundType, Vector3 Position, float volume)
    {
        // RpcTarget.All also runs the RPC on the sender, so the caller hears the sound too.
        instance.photonView.RPC("SyncSoundCreation", RpcTarget.All, new object[] { (int)soundType, Position, volume });
    }

    [PunRPC]
    void SyncSoundCreation(int Soundtype,Vector3 Position, float volume)
    {
        GameObject go = new GameObject("Sound");
        AudioSource AS = go.AddComponent<AudioSource>();
        AudioClip clip;

        // Array-backed types pick a random clip. Random.Range with ints excludes its maximum, so
        // three clips give an index from 0 to 2. Each array must hold at least one clip, or the
        // indexing throws.
        switch ((ESoundType)Soundtype)
        {
            case ESoundType.Death:
                clip = instance.DeathSounds[Random.Range(0, instance.DeathSounds.Length)];
                break;
            case ESoundType.Throw:
                clip = instance.ThrowSounds[Random.Range(0, instance.ThrowSounds.Length)];
             break;
            case ESoundType.Fart:
                clip = instance.FartSounds[Random.Range(0, instance.FartSounds.Length)];
                break;
            case ESoundType.Enter:
                clip = instance.EnterSound;
                break;
            case ESoundType.Hit:
                clip = instance.HitSound;
                break;
            case ESoundType.WinSound:
                clip = instance.WinSound;
                break;
            case ESoundType.MachineSound:
                clip = instance.MachineSound;
                break;
            case ESoundType.Gain:
                clip = instance.GainSounds[Random.Range(0, instance.GainSounds.Length)];
                break;
            default:
                clip = instance.DeathSounds[Random.Range(0, instance.DeathSounds.Length)];
                break;
        }
        AS.clip = clip;
        AS.volume = volume;
        AS.Play();
        // The object lives exactly as long as the clip.
        Destroy(go, clip.length);
    }
}

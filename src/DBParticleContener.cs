/*
 * Holds effect prefabs; Awake stores the most recently awakened instance in the static Instance.
 */
using UnityEngine;

public class DBParticleContener : MonoBehaviour
{
    public static DBParticleContener Instance;
    public GameObject PrefabHitParticle;
    public GameObject PrefabDestroyBarrel;
    private void Awake()
    {
        Instance = this;
    }
}

/*
 * Drives a pump piston that a constant upward force pushes back to its rest height. The piston is
 * held between that height and about one unit below it, and a sound plays on each downward stroke.
 */
using UnityEngine;
using Photon.Pun;

public class DBBarrelPipePump : MonoBehaviour
{

    public Rigidbody RB { get; private set; }
    float StartY;
    [SerializeField]
    float PumpForce;

    bool BlockAS = true;
    [SerializeField]
    AudioSource AS;


    void Start()
    {
        StartY = transform.localPosition.y;
        RB = GetComponent<Rigidbody>();
        RB.useGravity = false;
    }

    void Update()
    {
        Vector3 iPos = transform.localPosition;
        // Hitting the top stops the piston and arms the sound, so the sound plays once per stroke.
        if (iPos.y > StartY)
        {
            iPos.y = StartY;
            transform.localPosition = iPos;
            RB.velocity = new Vector3(0, 0, 0);
            BlockAS = false;
        }
        if (iPos.y < StartY - 1.01f)
        {
            iPos.y = StartY - 0.99f;
            transform.localPosition = iPos;

        }

        RB.AddForce(new Vector3(0, PumpForce, 0));
        if (RB.velocity.y < 0 && BlockAS == false)
        { 
            AS.Play();
            BlockAS = true;
        }
            
        


    }
}

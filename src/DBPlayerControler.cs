/*
 * Turns keyboard input for the local player into Rigidbody motion. It covers a raycast ground
 * check, a jump plus one mid-air double jump, a stamina-limited sprint, turning, grabbing, and
 * charged throws. On clients that don't own the character, Start destroys the grab area and this
 * component; the owner registers with DBGameManager and the camera instead. On the master client
 * in the lobby, Space also starts the countdown and F1 toggles team mode.
 */
using UnityEngine;

public class DBPlayerControler : MonoBehaviour
{
    [SerializeField]
    Rigidbody RB;

    public DBPlayerCharacter Character;
    public DBPlayerCharacterSlot Slot;

    [SerializeField]
    DBPlayerCharacterGrabArea GrabArea;

    /// <summary>
    /// Drains at 0.5 per second while sprinting and refills at 1 per second, so a full bar of 1
    /// lasts 2 s of sprint.
    /// </summary>
    public float Stamina { get; private set; }

    public float MoveSpeed = 1000;
    public float RotSpeed = 600;

    /// <summary>
    /// Share of horizontal velocity removed per second while grounded; 0 disables damping.
    /// </summary>
    public float DampingVal = 0;

    public bool grounded { get; private set; }

    bool ThrowStarted = false;
    public float ThrowForce { get; private set; }

    /// <summary>
    /// Reset whenever grounded; cleared by the double jump or by grabbing an object.
    /// </summary>
    bool CanDoubleJump = true;

    void Start()
    {
        ThrowForce = 0;
        grounded = true;
        Stamina = 1;
        if (!Character.photonView.IsMine)
        {
            //If its other cone (not yours) delete self and grab aria
            Destroy(GrabArea);
            Destroy(this);
        }
        else
        {
            DBGameManager.instance.SetLocalCharacter(this);
            DBCamera.instance.SetTarget(this.transform, true);
        }

    }

    void Update()
    {
        bool StaminaUsed = false;

        float deltaVal = 0.4f;
        // Nine downward rays: four corners at ±0.4, four at ±0.2 and the centre. They start 0.15
        // above the pivot (the centre one 0.1) and are 0.2 long, so a corner ray finds ground up
        // to 0.05 below the pivot.
        Ray[] rays = new Ray[9]
        {
            new Ray(transform.position + new Vector3(deltaVal,0.15f,deltaVal),Vector3.down),
            new Ray(transform.position + new Vector3(deltaVal,0.15f,-deltaVal),Vector3.down),
            new Ray(transform.position + new Vector3(-deltaVal,0.15f,deltaVal),Vector3.down),
            new Ray(transform.position + new Vector3(-deltaVal,0.15f,-deltaVal),Vector3.down),

            new Ray(transform.position + new Vector3(0.2f,0.15f,0.2f),Vector3.down),
            new Ray(transform.position + new Vector3(0.2f,0.15f,-0.2f),Vector3.down),
            new Ray(transform.position + new Vector3(-0.2f,0.15f,0.2f),Vector3.down),
            new Ray(transform.position + new Vector3(-0.2f,0.15f,-0.2f),Vector3.down),

            new Ray(transform.position + new Vector3(0,0.1f,0),Vector3.down)
        };
        float dist = 0.2f;
        int layer = LayerMask.NameToLayer("Default");
        layer = ~layer;
        // Recomputed every frame: any single ray hit counts as grounded.
        grounded = false;
        for (int i = 0; i < rays.Length; i++)
        {
            RaycastHit hit;
            Physics.Raycast(rays[i].origin, rays[i].direction, out hit, dist, layer);
            if (hit.collider)
            {
                grounded = true;
            }
            Debug.DrawRay(rays[i].origin, rays[i].direction * dist, hit.collider ? Color.green : Color.red, 0.1f);
        }
        Character.Anim.SetFloat("DeltaY", Mathf.Abs(RB.velocity.y));
        Character.Anim.SetBool("Grounded", grounded);

        if (grounded)
        {
            CanDoubleJump = true;
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Impulse of 8 upward plus 1 along the facing direction.
                Vector3 JumpForce = new Vector3(0, 8, 0);
                JumpForce += transform.forward * 1;
                RB.AddForce(JumpForce, ForceMode.Impulse);
            }
        }
        else
        {
            if (CanDoubleJump)
            {
                // A mid-air jump is blocked only while holding a DBBarrel; other held objects
                // still allow it.
                bool CanJump = true;
                if (Slot.ObjectInHand == null)
                {
                    CanJump = true;
                }
                else
                {
                    DBBarrel item = Slot.ObjectInHand.GetComponent<DBBarrel>();
                    if (item)
                        CanJump = false;
                }
                if (CanJump)
                {
                    if (Input.GetKeyDown(KeyCode.Space))
                    {
                        Vector3 JumpForce = new Vector3(0, 8, 0);
                        JumpForce += transform.forward * 1;
                        RB.AddForce(JumpForce, ForceMode.Impulse);
                        CanDoubleJump = false;


                        // The particle goes to all clients by RPC, while the sound is played by
                        // this call.
                        DBGameManager.instance.CreateParticleByIndex(0,transform.position);
                        DBAudioManager.CreateSound(DBAudioManager.ESoundType.Fart,transform.position,0.7f);
                    }
                }

            }
        }

        // Sprint, movement and turning work only on the ground; in the air stamina neither drains
        // nor refills.
        if (grounded)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                if (Stamina > 0)
                {
                    StaminaUsed = true;
                    Stamina -= Time.deltaTime * 0.5f;
                    Character.Anim.SetBool("Sprint", true);
                }
                else
                {
                    Character.Anim.SetBool("Sprint", false);
                }
            }
            else
            {
                Character.Anim.SetBool("Sprint", false);
                if (Stamina < 1)
                {
                    Stamina += Time.deltaTime;
                }
            }

            if (Input.GetKey(KeyCode.W))
            {
                if (!StaminaUsed)
                {
                    // Force scales with frame time: MoveSpeed 1000 at 60 fps adds about 16.7 per
                    // frame, and sprinting triples it.
                    RB.AddForce(transform.forward * MoveSpeed * Time.deltaTime);
                }
                else
                {
                    RB.AddForce(transform.forward * 3 * MoveSpeed * Time.deltaTime);
                }
            }
            if (Input.GetKey(KeyCode.S))
            {
                RB.AddForce(transform.forward * -MoveSpeed * Time.deltaTime);
            }

            bool Turning = false;

            // Turning is halved while holding something: a RotSpeed of 600 becomes 300 degrees per
            // second.
            if (Input.GetKey(KeyCode.A))
            {
                if (Slot.ObjectInHand == null)
                {
                    transform.Rotate(0, -RotSpeed * Time.deltaTime, 0);
                }
                else
                {
                    transform.Rotate(0, -RotSpeed * 0.5f * Time.deltaTime, 0);
                }

                Turning = true;
            }

            if (Input.GetKey(KeyCode.D))
            {
                if (Slot.ObjectInHand == null)
                {
                    transform.Rotate(0, RotSpeed * Time.deltaTime, 0);
                }
                else
                {
                    transform.Rotate(0, RotSpeed * 0.5f * Time.deltaTime, 0);
                }

                Turning = true;
            }

            Character.SetAngularSpeed(Turning ? 0.5f : 0);

            // Removes DampingVal × deltaTime of the horizontal velocity each frame: DampingVal 5
            // at 60 fps takes off about 8%.
            Vector3 NoYVelocity = new Vector3(RB.velocity.x, 0, RB.velocity.z);
            RB.velocity -= NoYVelocity * Time.deltaTime * DampingVal;
        }

        // The throw charge grows by 20 per second and caps at 60 after 3 s of holding F.
        if(ThrowStarted)
        {
            ThrowForce += Time.deltaTime * 20;
            ThrowForce = Mathf.Min(ThrowForce, 60);
        }


        // Pressing F grabs what is in range when the hands are empty, and otherwise starts
        // charging a throw.
        if (Input.GetKeyDown(KeyCode.F))
        {
            if (Slot.ObjectInHand == null)
            {

                if (GrabArea.ObjectInRange != null)
                {
                    GrabArea.ObjectInRange.Grab(Slot);
                    Character.Anim.SetBool("HoldObject", true);
                    CanDoubleJump = false;
                }
            }
            else
            {
                ThrowStarted = true;
                ThrowForce = 0;
                Character.Anim.SetBool("ThrowLoop", true);
            }
        }
        // Releasing F throws with the built-up force and resets the hold and throw animations even
        // if nothing is held anymore.
        if(Input.GetKeyUp(KeyCode.F))
        {
            if(ThrowStarted)
            {
                ThrowStarted = false;
                if(Slot.ObjectInHand)
                {
                    Slot.ObjectInHand.Release(ThrowForce);
                    Debug.LogWarning("Brutal latka impoosiburu state");
                }
                Character.Anim.SetBool("HoldObject", false);
                Character.Anim.SetBool("ThrowLoop", false);

                DBAudioManager.CreateSound(DBAudioManager.ESoundType.Throw,transform.position, 0.3f);

                ThrowForce = 0;
            }
        }

        // Space here also triggers the jump handled above, so the master jumps while starting the
        // countdown.
        if(Photon.Pun.PhotonNetwork.IsMasterClient)
        {
            if (DBGameManager.instance.CurrentGameState == DBGameManager.EGameState.Lobby)
            {
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    DBGameManager.instance.StartPreMatch();
                }
                if (Input.GetKeyDown(KeyCode.F1))
                {
                    DBGameManager.instance.ToggleTeamGame();
                }                    
            }
        }        
    }
}

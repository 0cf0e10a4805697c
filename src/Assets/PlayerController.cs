/*
 * Reads keyboard input each frame into a player state, then applies movement, jump impulses, extra
 * gravity and crouch collider changes in FixedUpdate. Update checks inputs in a fixed order, so
 * later checks (crouch, attack) overwrite the state earlier ones set. The jumps counter (0, 1 or
 * 2) gates the first and second jump and is reset to 0 when landing is detected in FixedUpdate.
 * The public crouch and faceRight flags are read by FlyingSword, and Grounded sets isGrounded from
 * collisions tagged "Ground". Collisions with objects tagged "Enemy" and "Platform" adjust hp and
 * the running flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{

    private enum State
    {
        Idle,
        Run,
        Crouch,
        Attack,
        Jump,
        DoubleJump,
    }

    private State state;

    public Animator ani;
    public Rigidbody2D rb;
    public BoxCollider2D bc;
    public Transform sword;
    public float speed;
    public float crouchSpeed;
    public float jumpSpeed;
    public float swordJumpSpeed;
    public float fallSpeed;
    public float hp;
    public int swordSpawns;
    
    
    private float horizontalMove;
    /// <summary>
    /// Jumps taken since the last landing: 0 on the ground, 1 after the first jump, 2 after the
    /// double jump.
    /// </summary>
    private int jumps;
    public bool isGrounded = false;
    private bool attack = false;

    private bool swordSpawned;
    public bool crouch = false;
    public bool canRun = true;
    private bool canJump = true;
    private bool jump = false;
    private bool jumped = false;
    private bool swordJump = false;
    public bool faceRight = true;

    // Start is called before the first frame update
    void Start()
    {
        jumps = 0;
        state = State.Idle;
        swordSpawned = false;
    }

    // Update is called once per frame
    void Update()
    {
        Debug.Log(state);
        // Raw axis input gives -1, 0 or 1 with no smoothing, and it scales horizontal movement
        // directly.
        horizontalMove = Input.GetAxisRaw("Horizontal");
    
        if (state == State.Idle)
        {
            
        }
        // Ground-only transitions: holding Up requests a jump, holding Left or Right runs, and
        // releasing the arrows turns Run back into Idle.
        if (jumps == 0)
        {
            if(Input.GetKey(KeyCode.UpArrow)) {
                state = State.Jump;
            } 
            else 
            {
                if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow)) {
                    state = State.Run;
                } 
                else if (state == State.Run) 
                {
                    state = State.Idle;
                }
            }
        }

        // The second jump needs a fresh key press, not a held key, and only after exactly one
        // jump.
        if (Input.GetKeyDown(KeyCode.UpArrow) && jumps == 1)
        {
            state = State.DoubleJump;
        }

        // Crouch is allowed when vertical velocity is exactly zero or the player is grounded; it
        // overrides Run or Jump set above.
        if (Input.GetKey(KeyCode.LeftControl) && (rb.velocity.y == 0 || isGrounded)) { //crouch as long as you arent in the air
            state = State.Crouch;
        }
        else if (state == State.Crouch) 
        {
            state = State.Idle;
        }

        // Attack is only possible before jumping, and it overrides crouch because it is checked
        // later.
        if (Input.GetKey(KeyCode.Z) && jumps < 1) { //attack
            state = State.Attack;
        } else if (state == State.Attack) {
            state = State.Idle;
        }

        // Swords spawn only once per scene load; swordSpawns copies appear at the player's
        // position.
        if (Input.GetKeyDown(KeyCode.X) && !swordSpawned)
        {
            swordSpawned = true;
            for(int i = 0; i < swordSpawns; i++)
            Instantiate(sword, transform.position, Quaternion.identity); //different from transform.position = 
        }

        // Reloading the active scene resets every object, including swordSpawned.
        if (Input.GetKeyDown(KeyCode.R))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        Animations();
    }

    void FixedUpdate()
    {
        Controls();
        // Adds extra downward acceleration whenever the player moves vertically, e.g. fallSpeed 20
        // with a 0.02 s step subtracts 0.4 per step.
        if (rb.velocity.y > 0 || rb.velocity.y < 0)
        {
            Vector3 tmp = rb.velocity;
            tmp.y -= fallSpeed * Time.deltaTime;
            rb.velocity = tmp;
        }
        // && binds tighter than ||, so landing means vy == 0, or grounded with vy below 0.0001.
        // Either condition resets jumps and the state.
        if ((rb.velocity.y == 0 || isGrounded && rb.velocity.y < .0001) && jumps > 0)
        {
            state = State.Idle;
            jumps = 0;
        }
    }

    void Animations() 
    {
        if (state == State.Run)
        {
            ani.SetFloat("Speed", 1);
        } else {
            ani.SetFloat("Speed", 0); 
        }

        if (state == State.Attack)
        {
            ani.SetBool("Attacking", true);
        }else
        {
            ani.SetBool("Attacking", false); 
        }

        if (state == State.Crouch)
        {
            ani.SetBool("Crouch", true);
        }else
        {
            ani.SetBool("Crouch", false); 
        }

        if (jumps == 0)
        {
            ani.SetBool("Jump", false);
            ani.SetBool("Sword Jump", false);
        }

        if (jumps == 1)
        {
            ani.SetBool("Jump", true);
        }

        // During the double jump, the sword-jump animation shows while rising, and it falls back
        // to the normal jump animation once descending.
        if (jumps == 2)
        {
            if (rb.velocity.y < 0)
            {
                ani.SetBool("Jump", true);
                ani.SetBool("Sword Jump", false);
            } else 
            ani.SetBool("Sword Jump", true);
        }
    }

    void Controls()
    {
        // Platform contact clears canRun, which blocks horizontal movement only in Run; both jump
        // states still move sideways.
        if ((state == State.Run && canRun) || state == State.Jump || state == State.DoubleJump)
        {
            Vector3 difference = new Vector3(horizontalMove * speed * Time.deltaTime, 0f, 0f);
            transform.Translate(difference);
        }

        if (state == State.Jump)
        {
            // State stays Jump across several steps, so the jumps guard applies the impulse only
            // once.
            if (jumps == 0)
            {
                rb.AddForce(new Vector2(0, jumpSpeed), ForceMode2D.Impulse);
                jumps++;
            }
        }
        if (state == State.DoubleJump)
        {
            if (jumps == 1)
            {
                // Rising gets swordJumpSpeed and falling gets 3.5 times as much, e.g. 4 becomes
                // 14, to counter downward velocity.
                if (rb.velocity.y > 0)
                {
                     rb.AddForce(new Vector2(0, swordJumpSpeed), ForceMode2D.Impulse);
                }
                else 
                {
                     rb.AddForce(new Vector2(0, swordJumpSpeed * 3.5f), ForceMode2D.Impulse);
                }
                
                jumps++;
            }
        }
        // Facing is frozen during Attack; zero input keeps the last facing.
        if (state != State.Attack)
        {
            if (horizontalMove != 0)
            {
                if (horizontalMove > 0)
                {
                    faceRight = true;
                }
                else
                {
                    faceRight = false;
                }
            }
            Flip();
        }

        // Crouching sets the sprite alpha to 0.4 and shrinks the box collider; the other branch
        // restores full alpha and the standing size every step.
        crouch = state == State.Crouch;
        if (state == State.Crouch)
        {
            Color crouchTmp = GetComponent<SpriteRenderer>().color;
            crouchTmp.a = 0.4f;
            GetComponent<SpriteRenderer>().color = crouchTmp;
            Vector2 crouchSize = new Vector2(0.170f, 0.1500f);
            bc.size = crouchSize;
            Vector2 crouchOffset = new Vector2(0.0100f, -0.0800f);
            bc.offset = crouchOffset;
        }
        else {
            Color crouchTmp = GetComponent<SpriteRenderer>().color;
            crouchTmp.a = 1;
            GetComponent<SpriteRenderer>().color = crouchTmp;
            Vector2 crouchSize = new Vector2(0.129f, 0.2461f);
            bc.size = crouchSize;
            Vector2 crouchOffset = new Vector2(-0.01029f, -0.0322f);
            bc.offset = crouchOffset;
        }
    }

    
    void Flip()
    {
        Vector3 scaler = transform.localScale;

        if (faceRight && scaler.x < 0 || !faceRight && scaler.x > 0)
        {
            scaler.x *= -1;
        }
        transform.localScale = scaler;
    }

    void OnCollisionEnter2D(Collision2D col) 
    {
        if (col.gameObject.tag == "Enemy")
        {
            // Each new contact with an enemy costs 3 hp; staying in contact costs nothing more.
            hp -= 3;
            
            canJump = false;
        }

        if (col.gameObject.tag == "Platform")
        {
            canRun = false;
        }
    }

    void OnCollisionExit2D(Collision2D col) 
    {
        if (col.gameObject.tag == "Enemy")
        {
            canJump = true;
        }
        if (col.gameObject.tag == "Platform")
        {
            canRun = true;
        }
    }
}

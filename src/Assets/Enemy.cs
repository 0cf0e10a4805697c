/*
 * Drives a patrolling melee enemy through a small state machine. In Idle it casts a horizontal
 * line in its facing direction to spot the player, then switches to Chase or Attack. FixedUpdate
 * moves it sideways while chasing and drops it back to Idle when sight is lost. TakeDamage puts it
 * in Daze, which freezes movement for dazeTime seconds, and kills it at zero hp, shaking the
 * camera found by the "MainCamera" tag. Flip and Animation run at the end of every Update to sync
 * scale and animator bools with the current state.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    private enum State
    {
        Idle,
        Attack,
        Chase,
        Hit,
        Death,
        Daze,
    }

    private State state;
    public Animator ani;
    public Rigidbody2D rb;
    public Transform castPoint;

    public ParticleSystem bloodSplat; 
    public Transform damagePopUp;
    private Transform player;
    private CameraController cameraController;
    public GameObject hpCanv;
    

    public HPBar healthBar;
    public float speed;
    /// <summary>
    /// Current movement speed: equals speed except while dazed, when it is held at 0.
    /// </summary>
    private float movespeed;
    public float aggroRange;
    public float stopRange;
    public float hp;
    public float dazeTime;
    public float timeSinceDaze;

    public bool faceRight = false;

    /// <summary>
    /// Seconds spent in Idle without seeing the player; every 3 seconds the enemy turns around.
    /// </summary>
    private float patrolTurnDelay = 0f;

    // Start is called before the first frame update
    void Start()
    {
        // Sets the slider's range to the starting hp, so later SetHealth values map onto that
        // maximum.
        healthBar.SetMaxHealth(hp);
        hpCanv.SetActive(false);
        movespeed = speed;
        timeSinceDaze = 0f;
        state = State.Idle;
        cameraController = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraController>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
        rb = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if (state == State.Idle)
        {
            float distance = Vector2.Distance (transform.position, player.position);
            // Sight depends on facing, so a player behind the enemy is not detected until a patrol
            // turn faces it that way.
            if (CanSeePlayer(aggroRange))
            {
                if (distance < stopRange)
                {
                    state = State.Attack;
                }
                else 
                {
                    state = State.Chase;
                }
                if (player.position.x > transform.position.x)
                {
                    faceRight = true;
                }
                else
                {
                    faceRight = false;
                }

            } 
            else 
            {
                // Patrol turning: the timer accumulates frame time and flips facing once it passes
                // 3 seconds, then restarts from zero.
                patrolTurnDelay += Time.deltaTime;
                if (patrolTurnDelay > 3f)
                {
                    patrolTurnDelay = 0f;
                    faceRight = !faceRight;
                }
                state = State.Idle;
            }
        }

        if (state == State.Daze)
        {
            // The daze ends only after timeSinceDaze exceeds dazeTime; until then the enemy keeps
            // turning toward the player with zero speed.
            if (timeSinceDaze > dazeTime)
            {
                movespeed = speed;
                timeSinceDaze = 0f;
                state = State.Idle;
            }
            else
            {
                facePlayer();
                movespeed = 0f;
                timeSinceDaze += Time.deltaTime;
            }
           
        }

        if (state == State.Attack)
        {
        }

        Flip();
        Animation();
    }

    void FixedUpdate()
    {
        // Chase is re-evaluated every physics step: lost sight returns to Idle, closeness below
        // stopRange switches to Attack, otherwise it steps horizontally.
        if (state == State.Chase)
        {
            if (!CanSeePlayer(aggroRange))
            {
                state = State.Idle;
            }
            else if (Vector2.Distance(transform.position, player.position) < stopRange)
            {
                state = State.Attack;
            }
            else
            {
                if (faceRight)
                {
                    // Time.deltaTime here is the fixed timestep, so each step moves movespeed ×
                    // step, e.g. 2 × 0.02 = 0.04 units.
                    Vector3 difference = new Vector3(movespeed * Time.deltaTime, 0f, 0f);
                    transform.Translate(difference);
                }
                else
                {
                    Vector3 difference = new Vector3(-movespeed * Time.deltaTime, 0f, 0f);
                    transform.Translate(difference);
                    
                }
            }
        }
    }

    void Animation()
    {
        if (state == State.Chase)
        {
            ani.SetBool("Chase", true);
        }
        else
        {
            ani.SetBool("Chase", false);
        }

        if (state == State.Attack)
        {
            ani.SetBool("Attack", true);
        }
        else
        {
            ani.SetBool("Attack", false);
        }

    }

    public void facePlayer()
    {
        if (player.transform.position.x < transform.position.x)
        {
            faceRight = false;
        }
        else
        {
            faceRight = true;
        }
    }

    private bool CanSeePlayer(float distance)
    {
        float castDist;

        if (faceRight)
            castDist = distance;
        else   
            castDist = -distance;

        // The line runs from castPoint along world x: with distance 5 facing left, it ends 5 units
        // to its left.
        Vector2 endPos = castPoint.position + Vector3.right * castDist;
        // Only colliders on the layer named "Player" can be hit, and the first one hit must also
        // carry the "Player" tag.
        RaycastHit2D hit = Physics2D.Linecast(castPoint.position, endPos, 1 << LayerMask.NameToLayer("Player"));

        if(hit.collider != null)
        {
            if(hit.collider.gameObject.CompareTag("Player"))
                return true;
        }

        return false;   
    }

    void Flip()
    {
        Vector3 scaler = transform.localScale;

        // Negates x scale only when facing and the sign of x disagree, so repeated calls leave the
        // scale unchanged.
        if (faceRight && scaler.x < 0 || !faceRight && scaler.x > 0)
        {
            scaler.x *= -1;
        }

        transform.localScale = scaler;
        // The health bar receives the new scale so it can choose its own orientation from the sign
        // of x.
        healthBar.SetLocalScale(scaler);
    }

    public void TakeDamage(float damage)
    {
        // The health canvas stays hidden until the first hit.
        if (!hpCanv.activeSelf)
        {
            hpCanv.SetActive(true);
        }
        hp -= damage;
        // Resetting the timer on every hit restarts the full daze, so repeated hits keep the enemy
        // frozen.
        timeSinceDaze = 0f;

        state = State.Daze;
        ani.SetTrigger("Hit");
        healthBar.SetHealth(hp);
        // Example: hp 10 with damage 4 leaves 6; a further hit of 6 or more reaches zero and
        // destroys the enemy.
        if (hp <= 0)
            DestroyThis();

        Debug.Log("Damage taken: " + damage);
    }

    public void DestroyThis()
    {
        // The camera shake is requested before the object is destroyed.
        cameraController.shake();
        Destroy(gameObject);
    }
}

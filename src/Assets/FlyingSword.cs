using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sword summoned by the player. It cycles Spawn, Idle, Shoot, Stop, Turn and back to Idle. A C
/// recall forces Gather, then Spin, then Turn. coroutineAllowed guards the coroutine states so each
/// coroutine starts once per entry.
/// </summary>
public class FlyingSword : MonoBehaviour
{
    private enum State
    {
        Idle, 
        Spawn,
        Shoot,
        Stop,
        Turn,
        Gather,
        Spin,
    }

    private State state;

    public Rigidbody2D rb;
    private GameObject player;
    private PlayerController playerController;

    public TrailRenderer tr;
    public ParticleSystem burstPS;
    public ParticleSystem spinPS;
    private GameObject[] enemies;
    public LayerMask enemyLayer; //define raycasting layer

    // attack
    // -----
    public float shootDamage;
    public float spinDamage;
    public float swordSpeed;
    public float floatSpeed;
    public float amplitude;

    public float aggroRange;
    private float timeElapsed; //to start at 0 everytime init

    //shoot attack
    public float shootAttackRange;
    private bool shootAttackActive;

    //spin attack
    public float spinAttackRange;
    public float maxSpinAttack;
    private int spinAttackCnt;
    private float spinAttackDelay;
    private float timeBtwAttack;

    private GameObject enemy;
    private Vector3 enemyPos;
    private Vector3 startPos;
    private float startDistToTarg;
    private float distTrav;

    private float rotationZ;
    private List<Collider2D> enemiesHit;

    public float turnSpeed;
    private float turnDist;
    private bool clockwise;

    public Transform route; //empty object using this for turnsword route
    private bool coroutineAllowed; //to run the BezierPath coroutine
    private float t;
    public float spinTime;

    // Start is called before the first frame update
    void Start()
    {
        enemiesHit = new List<Collider2D>();
        enemies = GameObject.FindGameObjectsWithTag("Enemy");

        t = 0f;
        timeElapsed = 0f;
        // Spin damage ticks are spread evenly over spinTime. With spinTime 1.5 and maxSpinAttack 3
        // there is a tick every 0.5 seconds. With a positive spinTime and maxSpinAttack 0 the
        // delay is infinite, so no tick fires.
        spinAttackDelay = spinTime/maxSpinAttack;
        coroutineAllowed = true;
        player = GameObject.FindGameObjectWithTag("Player");
        playerController = player.GetComponent<PlayerController>();

        //initial start is spawn-in
        state = State.Spawn;
    }

    // Update is called once per frame
    void Update()
    {
        //track the time btw spawns
        timeElapsed += Time.deltaTime;
        ToggleCrouchInvis();
        //transitions
        // ----------
        //spawn
        if (state == State.Spawn)
        {
            // The coroutine clears coroutineAllowed on its first step, so the next frame does not
            // start a second copy.
            if (coroutineAllowed)
            {
                StartCoroutine(SpawnIn());
            }
        }

        else
        {
            // idle
            if (state == State.Idle)
            {
                // While idle, the sword searches for a target every frame. The sine term is added
                // to the current position each frame rather than to a stored base height.
                if (enemy == null) //if enemy doesnt exist, sword idle above player and search for closest enemy
                {
                    rb.velocity = new Vector3(0,0,0);
                    transform.rotation = Quaternion.Euler(0f, 0f, 0f); //c# syntax for using euler
                    transform.position = new Vector2(transform.position.x, transform.position.y + amplitude * Mathf.Sin(floatSpeed * Time.time));
                    enemy = FindClosestEnemy();
                    // Re-arms the coroutines. TurnSword's early exit to Idle leaves
                    // coroutineAllowed false.
                    coroutineAllowed = true;
                }
                else
                {
                    state = State.Shoot; //enemy exists, go shooting
                }
            }

            //shoot
            if (state == State.Shoot)
            {
                // Shoot lasts one frame because ShootSword switches to Stop. enemyPos is a
                // snapshot, and Stop measures against it, not against the moving enemy.
                enemyPos = enemy.transform.position;
                shootAttackActive = true;
                ShootSword(enemyPos);
            }

            // stop (update)
            if (state == State.Stop)
            {
                CheckStopSword(enemyPos);
                if (shootAttackActive)
                {
                    // Each collider takes shot damage at most once per flight. enemiesHit is
                    // cleared in CheckStopSword when the flight ends.
                    Collider2D[] enemiesToDamage = Physics2D.OverlapCircleAll(transform.position, shootAttackRange, enemyLayer);
                    for(int i = 0; i < enemiesToDamage.Length;i++)
                    {
                        if (!enemiesHit.Contains(enemiesToDamage[i]))
                        {
                            enemiesToDamage[i].GetComponent<Enemy>().TakeDamage(shootDamage);
                            enemiesHit.Add(enemiesToDamage[i]);
                        }

                    }
                }
            }

            //turn
            if (state == State.Turn)
            {
                if (coroutineAllowed)
                {
                    StartCoroutine(TurnSword());
                }

            }

            //gather
            if (state == State.Gather)
            {

                if (coroutineAllowed)
                {
                    StartCoroutine(Gather());
                }
                // Primed to spinAttackDelay so the first spin tick fires on the second Spin frame
                // rather than after a full delay.
                timeBtwAttack = spinAttackDelay;
                spinAttackCnt = 0;
            }

            //spin
            if (state == State.Spin)
            {
                if (coroutineAllowed)
                {
                    StartCoroutine(PerformSpin(spinTime));
                }
                
                // Unlike the shot, every tick hits every enemy in range again, up to maxSpinAttack
                // ticks per spin.
                if (timeBtwAttack > spinAttackDelay)
                {
                    if (spinAttackCnt < maxSpinAttack)
                    {
                        Collider2D[] enemiesToDamage = Physics2D.OverlapCircleAll(transform.position, spinAttackRange, enemyLayer);
                        for (int i = 0; i < enemiesToDamage.Length; i++)
                        {
                            enemiesToDamage[i].GetComponent<Enemy>().TakeDamage(spinDamage);
                        }
                        spinAttackCnt++;
                        timeBtwAttack = 0f;
                    }
                }
                timeBtwAttack += Time.deltaTime;
                
            }

            // sword recall
            if (Input.GetKeyDown(KeyCode.C) && state != State.Gather && state != State.Spin && state != State.Spawn)
            {
                state = State.Gather;
            }
        } 
    }

    void FixedUpdate()
    {
    }

    /// <summary>
    /// Random.Range on ints excludes the maximum, so the x offset is -6..5 and the y offset is
    /// 4..9. The sword moves for about 0.1 s of shared t, which Start sets to 0, then pauses 0.2 s
    /// before Idle.
    /// </summary>
    IEnumerator SpawnIn()
    {
        // create random pos proj from player
        coroutineAllowed = false;
        Vector3 randomPos = new Vector3(player.transform.position.x + Random.Range(-6, 6), player.transform.position.y + Random.Range(4, 10), player.transform.position.z); 
        Vector3 difference = randomPos - transform.position; 
        // Atan2 measures from +x, and subtracting 90 points the sprite's up axis at the target. A
        // target straight above gives 90, so the rotation is 0.
        rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg; //z is depth 
        //transform angle to rdirection
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ - 90f); //offset the rotation so up is forward
        
        while (t < .1)
        {
            t += Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, randomPos, swordSpeed * Time.deltaTime);
            yield return new WaitForFixedUpdate();
        }

        transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        yield return new WaitForSeconds(0.2f);
        state = State.Idle; //spawned in, go back to idle to float and search for an enemy
        coroutineAllowed = true;
    }

    /// <summary>
    /// Flies to 4 units from the player on the player's facing side: 0.2 s aiming pause, 0.5 s of
    /// movement, then Spin.
    /// </summary>
    IEnumerator Gather()
    {
        coroutineAllowed = false;
        rb.velocity = new Vector3(0, 0, 0);
        Vector3 targetPos;

        // Different target positions based on face direction
        if (playerController.faceRight)
        {
            targetPos = player.transform.position + new Vector3(4f, 0f, 0f);
        }
        else
        {
            targetPos = player.transform.position + new Vector3(-4f, 0f, 0f);
        }
        Vector3 difference = targetPos - transform.position;

        // Compute z axis difference and offset the rotation
        float rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ - 90f); //offset the rotation so up is forward
        
        yield return new WaitForSeconds(0.2f);
        burstPS.Play();

        t = 0f;
        while (t < .5f)
        {
            t += Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, targetPos, swordSpeed * Time.deltaTime);
            yield return new WaitForFixedUpdate();
        }
        state = State.Spin; //set to spin
        coroutineAllowed = true;
    }

    IEnumerator PerformSpin(float spinTime)
    {
        coroutineAllowed = false;
        // This local shadows the field. TurnSword uses the clockwise chosen in ShootSword.
        bool clockwise = Random.value > .5f;

        t = 0f;
        while (t < spinTime)
        {
            t += Time.deltaTime;
            spinPS.Play();
            //rotate the sword
            if (clockwise)
            {
                // About 2000 degrees per second either way.
                transform.rotation = Quaternion.Euler(0, 0, transform.eulerAngles.z - 2000 * Time.deltaTime);
            }
            else
            {
                transform.rotation = Quaternion.Euler(0, 0, transform.eulerAngles.z + 2000 * Time.deltaTime);
            }
            yield return new WaitForFixedUpdate();
        }

        t = 0f;
        burstPS.Play();
        // The integer range gives an offset of -10..9 on each axis.
        Vector3 randomPos = new Vector3(transform.position.x + Random.Range(-10,  10), transform.position.y + Random.Range(-10, 10), transform.position.z); 
        Vector3 difference = randomPos - transform.position; 
        rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg; //z is depth 
        //transform angle to rdirection
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ - 90f); 

        while (t < .3)
        {
            t += Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, randomPos, swordSpeed * Time.deltaTime);
            yield return new WaitForFixedUpdate();
        }

        // Retargets before Turn so TurnSword's no-enemy check sees the current nearest enemy.
        enemy = FindClosestEnemy();
        state = State.Turn; //after spinning, turn back
        coroutineAllowed = true;
    }

    private void ShootSword(Vector3 targetPos)
    {
        Vector3 difference = targetPos - transform.position; //enemy's pos - sword pos
        Vector2 direction = difference / difference.magnitude;
        direction.Normalize();

        //compute z axis difference and offset the rotation
        rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg; //z is depth 
        transform.rotation = Quaternion.Euler(0f, 0f, rotationZ - 90f); //transform angle to rdirection

        // The integer range excludes 7, so turnDist is 5 or 6.
        turnDist = Random.Range(5, 7);
        clockwise = Random.value > .5f;
        // play particle
        burstPS.Play();
        
        rb.velocity = direction * swordSpeed; //velocity factored by speed
        state = State.Stop;
        startDistToTarg = difference.magnitude; //initial start pos
        startPos = transform.position; //store start pos as "start"

    }

    /// <summary>
    /// Ends the flight once the sword has passed the original distance and is more than turnDist
    /// beyond the target. Starting 8 units away with turnDist 5, it stops after about 13 units.
    /// </summary>
    private void CheckStopSword(Vector3 targetPos)
    {
        distTrav = (startPos - transform.position).magnitude;
        float distToTarg = (transform.position - targetPos).magnitude;
        if (distTrav > startDistToTarg && distToTarg > turnDist)
        {
            enemiesHit.Clear();
            rb.velocity = new Vector3(0, 0, 0);
            shootAttackActive = false;
            state = State.Turn;
        }
    }

    /// <summary>
    /// Cubic Bezier with endpoints p0 and p3, with p1 and p2 weighting the curve. t grows by
    /// deltaTime*turnSpeed, so the arc takes about 1/turnSpeed seconds.
    /// </summary>
    IEnumerator TurnSword()
    {
        coroutineAllowed = false;
        UpdateRoute();

        // convert Transform points to vectors
        Vector2 p0 = route.GetChild(0).position; //vertice
        Vector2 p1 = route.GetChild(1).position; //vertice
        Vector2 p2 = route.GetChild(2).position; //control vertice
        Vector2 p3 = route.GetChild(3).position; //control vertice

        t = 0f;
        while (t < 1)
        {
            if (state == State.Gather) //if player wants to recall, exit coroutine
            {
                coroutineAllowed = true;
                yield break;
            }
            if (enemy == null && FindClosestEnemy() == null) //if enemy dies as sword turns, and no other enemy is present, stop turnsword coroutine and go back to idle
            {
                yield return new WaitForSeconds(0.2f);
                state = State.Idle;
                yield break;
            }
            t += Time.deltaTime*turnSpeed;
            Vector3 swordPos = Mathf.Pow((1 - t), 3) * p0 + 3 * Mathf.Pow((1 - t), 2) * t * p1 + 3 * (1 - t) * Mathf.Pow(t, 2) * p2 + Mathf.Pow(t, 3) * p3;
            transform.position = swordPos;

            if (clockwise)
            {
                // 3.8 degrees per physics step, because each loop waits for the fixed update.
                transform.rotation = Quaternion.Euler(0, 0, transform.eulerAngles.z - 3.8f);
            }
            else
            {
                transform.rotation = Quaternion.Euler(0, 0, transform.eulerAngles.z + 3.8f);
            }

            yield return new WaitForFixedUpdate();
            
        }
        state = State.Idle; //turning done, goes back to idle to search for an enemy
        coroutineAllowed = true;
    }    

    /// <summary>
    /// Moves route onto the sword and sets children 2 and 3 by direction. Children 0 and 1 keep
    /// their local positions from the scene.
    /// </summary>
    private void UpdateRoute()
    {
        float currentZ = transform.rotation.z; //quaternion z component, not eulerAngles
        route.position = transform.position;  //use current sword's pos as origin for the empty object's pos so I can calc the dif all at once
        //the z axis makes the control vertices inverted, so I make sure if sword is on the right, the control vertice is on the left, and the same on the up/down case
        if (clockwise)
        {
            route.GetChild(2).localPosition = new Vector3(-3.86f, -2.53f, 0); //left down
            route.GetChild(3).localPosition = new Vector3(-2.17f, .99f, 0); //left up
        }
        else
        {
            route.GetChild(2).localPosition = new Vector3(1.44f, -3.84f, 0); //right down
            route.GetChild(3).localPosition = new Vector3(2.57f, -.39f, 0); //right up
        }

        // For a pure z rotation the quaternion z is sin(angle/2). |z| < 0.7 means the sword is
        // within about 89 degrees of upright.
        if (currentZ < .7 && currentZ > -.7)
        {   
            route.rotation = Quaternion.Euler(0f, 0f, rotationZ - 250f);
        }
        else
        {
            route.rotation = Quaternion.Euler(0f, 0f, rotationZ + 110f);
        }
        
    }

    /// <summary>
    /// Returns the nearest "Enemy"-tagged object. It returns null when none exist, since distance
    /// stays Infinity, or when the nearest is more than 20 units away.
    /// </summary>
    private GameObject FindClosestEnemy()
    {
        enemies = GameObject.FindGameObjectsWithTag("Enemy");
        float distance = Mathf.Infinity; //infinity for dist init
        GameObject closest = null;
        for (int i = 0; i < enemies.Length; i++)
        {
            Vector3 difference = enemies[i].transform.position - transform.position;
            if (difference.magnitude < distance)
            {
                distance = difference.magnitude;
                closest = enemies[i];
            }
        }
        if (distance > 20f) //only if enemy is "on screen"
            return null;
        return closest; //returns closest enemy
    }

    private void ToggleCrouchInvis()
    {
        // Matches the player's crouch transparency of 0.4 alpha.
        Color tmp = GetComponent<SpriteRenderer>().color;
        if (playerController.crouch)
        {
            tmp.a = 0.4f;
            GetComponent<SpriteRenderer>().color = tmp;
        } else {
            tmp.a = 1f;
            GetComponent<SpriteRenderer>().color = tmp;
        }

    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        if (state == State.Spin)
        {
            Gizmos.DrawWireSphere(transform.position, spinAttackRange);
        } 
        else 
        {
            Gizmos.DrawWireSphere(transform.position, shootAttackRange);
        }
        
    }
}

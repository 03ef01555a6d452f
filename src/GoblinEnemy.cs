/*
 * A goblin enemy that chases and strikes the player while alive, and can be turned into an ally
 * after it dies. Each frame, Update turns the sprite toward the player. Within range it attacks on
 * a timer; otherwise it follows the player with the NavMeshAgent, but only while its room is the
 * current room. A second timer damages nearby allies. DamageEnemy lowers health and starts
 * MoveBack, whose beingAttacked flag stops Update from overwriting the knockback destination. Once
 * health reaches zero, Update marks the goblin dead, and pressing E with enough mana swaps it for
 * the ally prefab.
 */
using Sound;
using UnityEngine;
using UnityEngine.AI;

namespace Enemy
{
    public class GoblinEnemy : MonoBehaviour
    {
        [SerializeField] private int attack;
        [SerializeField] private int allyAttacking;
        [SerializeField] private float attackSpeed;
        [SerializeField] private float range;
        [SerializeField] private LayerMask mask;
        [SerializeField] private float speed;
        /// <summary>
        /// Death is checked at the end of Update, not here or in DamageEnemy, so a hit that drops
        /// health to zero takes effect on the next Update.
        /// </summary>
        [SerializeField] public float health;
        [SerializeField] private bool dead;
        [SerializeField] private GameObject ally;
        [SerializeField] private int manaPoints;
        [SerializeField] private int room;
        [SerializeField] private float allyRange;
        
        private bool beingAttacked;
        private RoomManager roomManager;
        private ManaManager manaManager;
        private NavMeshAgent agent;
        private GameObject[] allAllies;
        private Animator animator;
        private static readonly int Run = Animator.StringToHash("Run");
        private static readonly int Attack = Animator.StringToHash("Attack");
        private static readonly int Die = Animator.StringToHash("Die");
        private GameObject player;
        private PlayerController playerController;
        private Vector3 directionToPlayer;
        private bool attacking = false;
        private bool movingBack = false;
        private float timer;
        private float allyTimer;

        private void Start()
        {
            // Start needs objects named "GameManager" and "Player" to exist; if either is missing,
            // Find returns null and the following GetComponent call throws.
            roomManager = GameObject.Find("GameManager").GetComponent<RoomManager>();
            manaManager = GameObject.Find("GameManager").GetComponent<ManaManager>();
            animator = GetComponent<Animator>();
            player = GameObject.Find("Player");
            playerController = player.GetComponent<PlayerController>();
            agent = GetComponent<NavMeshAgent>();
            // These two settings stop the agent from rotating the transform for 2D use; facing is
            // handled through localScale in Update instead.
            agent.updateRotation = false;
            agent.updateUpAxis = false;
        }

        private void Update()
        {
            directionToPlayer = player.transform.position - transform.position;
            if (dead)
            {
                    // The conversion is possible only when the ray hits a collider on mask within
                    // 2 units toward the player.
                    if (!Physics2D.Raycast(transform.position, directionToPlayer, 2, mask)) return;
                    // The extra > 0 test means at least 1 mana is needed even when manaPoints is
                    // 0.
                    if (Input.GetKeyDown(KeyCode.E) && manaManager.GetManaPoints() > 0 && manaManager.GetManaPoints() >= manaPoints)
                    {
                        Instantiate(ally, transform.position, Quaternion.identity);
                        gameObject.SetActive(false);
                        manaManager.DecreaseManaPoints(manaPoints);
                    }
            }
            else
            {
                var isFacingLeft = directionToPlayer.x < 0;
                    // The sign of x flips the sprite; the fixed 1.5 magnitude replaces whatever
                    // scale the object had.
                    transform.localScale = new Vector3(isFacingLeft ? -1.5f: 1.5f, 1.5f, 1.5f);
                    if (directionToPlayer.magnitude < range)
                    {
                        timer += Time.deltaTime;
                        // Because timer is set to attackSpeed while out of range, the first
                        // in-range frame with a positive deltaTime pushes it past attackSpeed. So
                        // the goblin strikes at once on entering range, then every attackSpeed
                        // seconds, e.g. every 1 s when attackSpeed is 1.
                        if (timer > attackSpeed)
                        {
                            timer = 0f;
                            playerController.DamagePlayer(attack);
                            animator.SetTrigger(Attack);
                        }

                        // Disabling the agent halts movement while the goblin stands and attacks.
                        agent.enabled = false;
                        animator.SetBool(Run, false);
                    }
                    else
                    {
                        timer = attackSpeed;
                        if (room == roomManager.GetCurrentRoom().GetId())
                        {
                            agent.enabled = true;
                            // During knockback the destination set by MoveBack is kept instead of
                            // being replaced by the player's position.
                            if (!beingAttacked)
                            {
                                agent.SetDestination(player.transform.position);
                            }
                            animator.SetBool(Run, true);
                        }
                        else
                        {
                            agent.enabled = false;
                            animator.SetBool(Run, false);
                        }
                    }

                    // This timer runs whether or not the player is in range and is never reset
                    // elsewhere, so nearby allies are scanned every attackSpeed seconds while the
                    // goblin lives.
                    allyTimer += Time.deltaTime;
                    if (allyTimer > attackSpeed)
                    {
                        allyTimer = 0f;
                        allAllies = GameObject.FindGameObjectsWithTag("Ally");
                        var allyHit = false;
                        foreach (var currentAlly in allAllies)
                        {
                            // Allies at exactly allyRange or farther are skipped.
                            if (Vector3.Distance(currentAlly.transform.position, transform.position) >= allyRange) continue;
                            var goblinAlly = currentAlly.GetComponent<GoblinAlly>();
                            var skeletonAlly = currentAlly.GetComponent<SkeletonAlly>();
                            if (goblinAlly != null)
                            {
                                if (!goblinAlly.IsDead())
                                {
                                    goblinAlly.DamageEnemy(allyAttacking, transform);
                                    allyHit = true;
                                }
                            }
                            else if (skeletonAlly != null)
                            {
                                if (!skeletonAlly.IsDead())
                                {
                                    skeletonAlly.DamageEnemy(allyAttacking, transform);
                                    allyHit = true;
                                }
                            }
                        }
                        // One Attack trigger fires however many allies were hit.
                        if (allyHit) animator.SetTrigger(Attack);
                    }
                }
            if (health <= 0 && !dead)
            {
                dead = true;
                agent.enabled = false;
                animator.SetTrigger(Die);
                FindObjectOfType<AudioManager>().Play("Blood");
            }
        }


        public void DamageEnemy(int damage, Transform attacker)
        {
            FindObjectOfType<AudioManager>().Play("Goblin Damage");
            StartCoroutine(MoveBack(attacker));
            health = health - damage;
        }

        private System.Collections.IEnumerator MoveBack(Transform attackTransform)
        {
            beingAttacked = true;
            // The normalized direction pushes the goblin one unit away from the attacker; if both
            // positions are equal, the direction is zero and the destination is its own position.
            var direction = transform.position - attackTransform.position;
            agent.enabled = true;
            agent.SetDestination(transform.position + direction.normalized);
            yield return new WaitForSeconds(.5f);
            // Each coroutine clears the flag after its own half second, so an earlier hit can
            // clear it while a later knockback is still running.
            beingAttacked = false;
        }

        public bool IsDead()
        {
            return dead;
        }
    }
}

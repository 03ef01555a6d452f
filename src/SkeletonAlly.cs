/*
 * Drives a raised skeleton that fights for the player. While alive, each frame it picks the
 * nearest living Enemy-tagged object inside enemyDetectionRange, or else the player. It walks to
 * that target on the NavMesh and stops within attackRange, firing an arrow every attackSpeed
 * seconds if the target is an enemy. Health drops only through DamageEnemy and is checked at the
 * end of every Update. When dead, a nearby player can press E to spend manaPoints and swap this
 * body for a fresh ally prefab.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

namespace Enemy
{
    public class SkeletonAlly : MonoBehaviour
    {
        /// <summary>
        /// These Animator parameter hashes are computed once, so the per-frame SetBool and
        /// SetTrigger calls skip string lookups.
        /// </summary>
        private static readonly int Run = Animator.StringToHash("Run");
        private static readonly int Attack = Animator.StringToHash("Attack");
        private static readonly int Die = Animator.StringToHash("Die");

        [SerializeField] private float attackSpeed;
        [SerializeField] private float speed;
        /// <summary>
        /// DamageEnemy lowers this, and Update marks the skeleton dead once it reaches zero or
        /// below.
        /// </summary>
        [SerializeField] public float health;
        [SerializeField] private bool dead;
        [SerializeField] private GameObject arrow;
        [SerializeField] private int manaPoints;
        [SerializeField] private float attackRange;
        [SerializeField] private float enemyDetectionRange;
        [SerializeField]
        private GameObject ally;
        [SerializeField]
        private LayerMask mask;

        private NavMeshAgent agent;
        private ManaManager manaManager;
        private Animator animator;

        private GameObject player;
        private Vector3 directionToTarget;
        private GameObject[] allEnemies;
        private GameObject targetObject;
        private Vector3 directionToPlayer;
        private float timer;
        public float magnitude;
        private void Start()
        {
            animator = GetComponent<Animator>();
            player = GameObject.Find("Player");
            manaManager = GameObject.Find("GameManager").GetComponent<ManaManager>();
            agent = GetComponent<NavMeshAgent>();
            // The agent must not rotate the sprite or turn it onto the XZ plane in this 2D game.
            // Facing is done by flipping localScale instead.
            agent.updateRotation = false;
            agent.updateUpAxis = false;
        }

        private void Update()
        {
            // This is needed even while dead, because the raise check casts along it.
            directionToPlayer = player.transform.position - transform.position;
            
            if (dead)
            {
                // A hit means something on the mask layers lies within two units along the line
                // toward the player, so the raise works only for a nearby player.
                if (Physics2D.Raycast(transform.position, directionToPlayer, 2f, mask))
                {
                    // The raise needs mana above zero and at least the full manaPoints cost it
                    // deducts.
                    if (Input.GetKeyDown(KeyCode.E) && manaManager.GetManaPoints() > 0 && manaManager.GetManaPoints() >= manaPoints)
                    {
                        Instantiate(ally, transform.position, Quaternion.identity);
                        // Destroy takes effect at the end of the frame, so the mana deduction
                        // below still runs.
                        Destroy(gameObject);
                        manaManager.DecreaseManaPoints(manaPoints);
                    }
                }
            }
            else
            {
                // Enemy-tagged objects are re-read every living frame, so new or removed enemies
                // count at once.
                allEnemies = GameObject.FindGameObjectsWithTag("Enemy");
                GameObject closestEnemy = null;
                var distanceToClosestEnemy = Mathf.Infinity;
                
                foreach (GameObject currentEnemy in allEnemies)
                {
                    float distanceToEnemy = Vector3.Distance(currentEnemy.transform.position, transform.position);

                    // Only enemies nearer than the best so far are checked for death and range.
                    // Example with range 10 and enemies at 3 (dead) then 5 (alive): the dead one
                    // is skipped without lowering the bound, so the one at 5 is chosen.
                    if (distanceToEnemy < distanceToClosestEnemy)
                    {
                        bool isDead = false;
                        // An object with neither GoblinEnemy nor SkeletonEnemy counts as alive.
                        if (currentEnemy.TryGetComponent(out GoblinEnemy goblinEnemy))
                        {
                            if (goblinEnemy.IsDead())
                            {
                                isDead = true;
                            }
                        }
                        else if (currentEnemy.TryGetComponent(out SkeletonEnemy skeletonEnemy))
                        {
                            if (skeletonEnemy.IsDead())
                            {
                                isDead = true;
                            }
                        }
                        
                        if (distanceToEnemy < enemyDetectionRange && !isDead)
                        {
                            distanceToClosestEnemy = distanceToEnemy;
                            closestEnemy = currentEnemy;
                        }
                    }
                }

                // With no living enemy in range, the ally follows the player and stops once it is
                // inside attackRange of them.
                if (closestEnemy == null)
                {
                    targetObject = player;
                }
                else
                {
                    targetObject = closestEnemy;
                }

                directionToTarget = targetObject.transform.position - transform.position;
                magnitude = directionToTarget.magnitude;
                bool isFacingLeft = directionToTarget.x < 0;
                // This mirrors on x to face the target, and it sets the overall scale to 1.5
                // whatever the prefab had.
                transform.localScale = new Vector3(isFacingLeft ? -1.5f : 1.5f, 1.5f, 1.5f);
                
                if (directionToTarget.magnitude < attackRange)
                {
                    // The player can be the target but is never shot at.
                    if (!targetObject.CompareTag("Player"))
                    {
                        timer += Time.deltaTime;
                        // The timer advances only while an enemy is in range and keeps its count
                        // when the target leaves. The first shot comes attackSpeed seconds after
                        // reaching one.
                        if (timer > attackSpeed)
                        {
                            timer = 0;
                            var goblinEnemy = targetObject.GetComponent<GoblinEnemy>();
                            var skeletonEnemy = targetObject.GetComponent<SkeletonEnemy>();
                            if(goblinEnemy != null)
                            {
                                if (!goblinEnemy.IsDead())
                                {
                                    var newArrow = Instantiate(arrow, new Vector3(transform.position.x, transform.position.y, 0),
                                        Quaternion.identity);
                                    // This points the arrow's up axis along the flat target
                                    // direction; z is dropped to keep it in the 2D plane.
                                    newArrow.transform.up = new Vector3(directionToTarget.x, directionToTarget.y, 0);
                                    animator.SetTrigger(Attack);
                                }
                            }
                            else if (skeletonEnemy != null)
                            {
                                if (!skeletonEnemy.IsDead())
                                {
                                    var newArrow = Instantiate(arrow, new Vector3(transform.position.x, transform.position.y, 0),
                                        Quaternion.identity);
                                    newArrow.transform.up = new Vector3(directionToTarget.x, directionToTarget.y, 0);
                                    animator.SetTrigger(Attack);
                                }
                            }
                            
                        }
                    }

                    // Disabling the agent stops pathing while in range. It is enabled again once
                    // the target is beyond attackRange.
                    agent.enabled = false;
                    animator.SetBool(Run, false);
                }
                else
                {
                    agent.enabled = true;
                    agent.SetDestination(targetObject.transform.position);
                    animator.SetBool(Run, true);
                }
            }

            // This runs after the behaviour above, so the frame that brings health to zero still
            // acts in full. The dead flag makes the Die trigger fire once.
            if (health <= 0 && !dead)
            {
                dead = true;
                agent.enabled = false;
                animator.SetTrigger(Die);
            }
        }

        /// <summary>
        /// The attacker is ignored here. Damage is subtracted with no floor at zero.
        /// </summary>
        public void DamageEnemy(int damage, Transform attacker)
        {
            health -= damage;
        }

        public bool IsDead()
        {
            return dead;
        }
    }
}

/*
 * Drives a hostile skeleton that shoots at the player and can be raised as an ally after death.
 * While alive it faces the player and fires an arrow every attackSpeed seconds within range. It
 * chases on the NavMesh only while its room matches RoomManager's current room, and on a separate
 * timer it damages every living ally within allyRange. DamageEnemy plays a sound, lowers health
 * and starts MoveBack, whose beingAttacked flag keeps Update from overwriting the knockback
 * destination for half a second. When dead, pressing E near the player with enough mana spawns the
 * ally prefab and deactivates this object.
 */
using System.Collections;
using Game;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

namespace Enemy
{
    public class SkeletonEnemy : MonoBehaviour
    {
        private static readonly int Die = Animator.StringToHash("Die");
        private static readonly int Run = Animator.StringToHash("Run");
        private static readonly int Attack = Animator.StringToHash("Attack");

        [SerializeField]
        private float attackSpeed;
        /// <summary>
        /// This is the damage dealt to each ally on every ally tick.
        /// </summary>
        [SerializeField]
        private int allyAttacking;
        [SerializeField] private float range;
        [SerializeField]
        private LayerMask mask;
        [SerializeField] private float speed;
        [SerializeField] public float health;
        [SerializeField] private bool dead;
        [SerializeField] private GameObject ally;
        [SerializeField] private GameObject arrow;
        [SerializeField] private int manaPoints;
        /// <summary>
        /// This is the room id the skeleton belongs to; it chases only while that room is current.
        /// </summary>
        [SerializeField] private int room;
        [SerializeField] private float allyRange;

        /// <summary>
        /// MoveBack sets this for 0.5 s. While it is true, Update leaves the agent's knockback
        /// destination alone.
        /// </summary>
        private bool beingAttacked;
        private Animator animator;
        private RoomManager roomManager;
        private ManaManager manaManager;
        private NavMeshAgent agent;
        private GameObject player;
        private Vector3 directionToPlayer;
        private float timer;
        private float allyTimer;
        private GameObject[] allAllies;

        private void Start()
        {
            animator = GetComponent<Animator>();
            roomManager = GameObject.Find("GameManager").GetComponent<RoomManager>();
            manaManager = GameObject.Find("GameManager").GetComponent<ManaManager>();
            player = GameObject.Find("Player");
            agent = GetComponent<NavMeshAgent>();
            agent.updateRotation = false;
            agent.updateUpAxis = false;
        }

        private void Update()
        {
            directionToPlayer = player.transform.position - transform.position;
            
            if (dead)
            {
                if (Physics2D.Raycast(transform.position, directionToPlayer, 2f, mask))
                {
                    if (Input.GetKeyDown(KeyCode.E) && manaManager.GetManaPoints() > 0 && manaManager.GetManaPoints() >= manaPoints)
                    {
                        Instantiate(ally, transform.position, Quaternion.identity);
                        // The object is deactivated rather than destroyed, so its Update stops
                        // running.
                        gameObject.SetActive(false);
                        manaManager.DecreaseManaPoints(manaPoints);
                    }
                }
            }
            else
            {
                bool isFacingLeft = directionToPlayer.x < 0;
                transform.localScale = new Vector3(isFacingLeft ? -1.5f : 1.5f, 1.5f, 1.5f);
                // Inside range the skeleton stands still and shoots, even if its room is not
                // current.
                if (directionToPlayer.magnitude < range)
                {
                    // The shot timer keeps its count when the player leaves range, so re-entering
                    // resumes from that count.
                    timer += Time.deltaTime;
                    if (timer > attackSpeed)
                    {
                        timer = 0;
                        
                        var newArrow = Instantiate(arrow, new Vector3(transform.position.x, transform.position.y, 0),
                            Quaternion.identity);
                        newArrow.transform.up = new Vector3(directionToPlayer.x, directionToPlayer.y, 0);
                        
                        animator.SetTrigger(Attack);
                    }

                    agent.enabled = false;
                    animator.SetBool(Run, false);
                }
                else if(room == roomManager.GetCurrentRoom().GetId()) 
                {
                    agent.enabled = true;
                    // During knockback the agent stays enabled but keeps the MoveBack destination.
                    if (!beingAttacked)
                    {
                        agent.SetDestination(player.transform.position);
                    }
                    animator.SetBool(Run, true);
                }
                else
                {
                    // Out of range and outside its room, the skeleton idles.
                    agent.enabled = false;
                    animator.SetBool(Run, false);
                }

                // This is a separate timer on the same attackSpeed period. Allies in range are hit
                // without line of sight, and Attack triggers only when one is hit.
                allyTimer += Time.deltaTime;
                if (allyTimer > attackSpeed)
                {
                    allyTimer = 0;

                    allAllies = GameObject.FindGameObjectsWithTag("Ally");
                    var allyHit = false;
                    foreach (var currentAlly in allAllies)
                    {
                        if (Vector3.Distance(currentAlly.transform.position, transform.position) < allyRange)
                        {
                            // Each living ally in range is hit once per tick. Example: attackSpeed
                            // 1 and allyAttacking 2 remove 2 health per second from every nearby
                            // ally.
                            GoblinAlly goblinAlly = currentAlly.GetComponent<GoblinAlly>();
                            SkeletonAlly skeletonAlly = currentAlly.GetComponent<SkeletonAlly>();
                            if (goblinAlly != null)
                            {
                                if(!goblinAlly.IsDead())
                                {
                                    goblinAlly.DamageEnemy(allyAttacking, transform);
                                    allyHit = true;
                                }
                            }
                            else if (skeletonAlly != null)
                            {
                                if(!skeletonAlly.IsDead())
                                {
                                    skeletonAlly.DamageEnemy(allyAttacking, transform);
                                    allyHit = true;
                                }
                            }
                        }
                    }
                    
                    if (allyHit) animator.SetTrigger(Attack);
                }
            }

            if (health <= 0 && !dead)
            {
                dead = true;
                agent.enabled = false;
                animator.SetTrigger(Die);
                // The AudioManager is looked up on each death rather than cached.
                FindObjectOfType<Sound.AudioManager>().Play("Blood");
            }
        }

        public void DamageEnemy(int damage, Transform attacker)
        {
            FindObjectOfType<Sound.AudioManager>().Play("Skeleton Damage");
            // Knockback starts even for a lethal hit; the death check in Update then disables the
            // agent.
            StartCoroutine(MoveBack(attacker));
            health -= damage;
        }

        IEnumerator MoveBack(Transform attackTransform)
        {
            beingAttacked = true;
            
            // This points from the attacker to the skeleton, and normalizing it puts the
            // destination one unit further away. If the two positions coincide, the direction is
            // zero and the agent targets its own spot.
            var direction = transform.position - attackTransform.position;
            agent.enabled = true;
            agent.SetDestination(transform.position + direction.normalized);

            // After half a second Update resumes chasing the player, unless the player is in range
            // or the room is not current.
            yield return new WaitForSeconds(.5f);
            beingAttacked = false;
        }
        
        public bool IsDead()
        {
            return dead;
        }
    }
}

using UnityEngine;

namespace Enemy
{
    /// <summary>
    /// Ally raised from a fallen goblin. Enemies within their allyRange hit it until it dies.
    /// </summary>
    public class GoblinAlly : MonoBehaviour
    {
        private static readonly int Die = Animator.StringToHash("Die");

        [SerializeField] public float health;
        [SerializeField] private bool dead;

        private Animator animator;

        private void Start()
        {
            animator = GetComponent<Animator>();
        }

        private void Update()
        {
            if (health <= 0 && !dead)
            {
                dead = true;
                animator.SetTrigger(Die);
            }
        }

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

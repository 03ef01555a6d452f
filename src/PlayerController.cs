using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [SerializeField] public float health;

    public void DamagePlayer(int damage)
    {
        health -= damage;
    }
}

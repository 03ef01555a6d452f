using UnityEngine;

/// <summary>
/// The player's health, which the goblins' hits lower.
/// </summary>
public class PlayerController : MonoBehaviour
{
    [SerializeField] public float health;

    public void DamagePlayer(int damage)
    {
        health -= damage;
    }
}

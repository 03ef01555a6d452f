using UnityEngine;

/// <summary>
/// The player's mana, spent to raise corpses as allies.
/// </summary>
public class ManaManager : MonoBehaviour
{
    [SerializeField] private int manaPoints;

    public int GetManaPoints()
    {
        return manaPoints;
    }

    public void DecreaseManaPoints(int points)
    {
        manaPoints -= points;
    }
}

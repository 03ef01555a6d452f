using Game;
using UnityEngine;

/// <summary>
/// Holds the room the player is in. Enemies chase only while it is their own.
/// </summary>
public class RoomManager : MonoBehaviour
{
    [SerializeField] private Room currentRoom;

    public Room GetCurrentRoom()
    {
        return currentRoom;
    }
}

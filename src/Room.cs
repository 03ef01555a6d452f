/*
 * Holds a room's id, filled through Host.Set and read back by GetId.
 */
using UnityEngine;

namespace Game
{
    public class Room : MonoBehaviour
    {
        [SerializeField] private int id;

        public int GetId()
        {
            return id;
        }
    }
}

// A plain stand-in for the Unity engine: time, input, 2D ray casts, animation, sound and navigation,
// each only as far as the game's scripts call it. Nothing is drawn, heard or moved.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        E
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Host.pressed.Contains(key);
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// True when an active object on a layer in the mask lies on the ray within distance. Each
        /// object counts as a circle of radius 0.5 round its position.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, LayerMask layerMask)
        {
            var along = new Vector3(direction.x, direction.y, 0).normalized;
            return Host.Active().Any(go =>
            {
                var toCentre = go.transform.position - origin;
                toCentre.z = 0;
                var reach = System.Math.Clamp(Vector3.Dot(toCentre, along), 0, distance);
                return (layerMask.value & (1 << go.layer)) != 0 && (toCentre - along * reach).magnitude <= 0.5f;
            });
        }
    }

    /// <summary>Keeps the parameters that were set, so that they can be read back.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public List<int> triggers { get; } = new List<int>();

        public static int StringToHash(string name)
        {
            return name.GetHashCode();
        }

        public void SetTrigger(int id)
        {
            triggers.Add(id);
        }

        public void SetBool(int id, bool value)
        {
            bools[id] = value;
        }

        public bool GetBool(int id)
        {
            return bools.TryGetValue(id, out var value) && value;
        }
    }

    /// <summary>A sound asset; the stand-in holds no sound data.</summary>
    public class AudioClip : Object
    {
    }

    /// <summary>Keeps the clips it was given to play, in order; it plays nothing.</summary>
    public class AudioSource : Behaviour
    {
        public List<AudioClip> played { get; } = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip)
        {
            played.Add(clip);
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Keeps its destination; it moves nothing.</summary>
    public class NavMeshAgent : Behaviour
    {
        public bool updateRotation = true;
        public bool updateUpAxis = true;
        public Vector3 destination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }
    }
}

namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

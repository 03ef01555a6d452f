/*
 * Builds the example's and the tests' scene objects in code. Each factory makes a GameObject, adds
 * the components a prefab would carry and fills their private serialized fields by reflection
 * through Host.Set. Enemy and ally bodies pass through Body for their tag, place, Animator and
 * NavMeshAgent before their script is added. Ally and arrow prefabs come from Host.Prefab, so they
 * stay outside the scene until Object.Instantiate clones them into it.
 */
using Enemy;
using Game;
using Sound;
using UnityEngine;
using UnityEngine.AI;

namespace Example
{
    /// <summary>
    /// Builds in code what Unity's scene and prefabs would hold, with the values an editor would set.
    /// </summary>
    public static class Scene
    {
        private const int PlayerLayer = 6;
        /// <summary>
        /// Bit 6 alone, value 64, so ray casts given this mask find only objects on the player's
        /// layer.
        /// </summary>
        private static readonly LayerMask PlayerMask = new LayerMask { value = 1 << PlayerLayer };

        public static GameObject GameManager(Room currentRoom, int manaPoints)
        {
            var manager = new GameObject("GameManager");
            // Each name given to Host.Set must match a field of the script exactly; for a wrong
            // name GetField gives null and the set throws.
            Host.Set(manager.AddComponent<RoomManager>(), ("currentRoom", currentRoom));
            Host.Set(manager.AddComponent<ManaManager>(), ("manaPoints", manaPoints));
            manager.AddComponent<AudioSource>();
            // Placeholder clips with no sound data.
            var clips = new[] { "Blood", "Goblin Damage", "Skeleton Damage" };
            // These names are what AudioManager.Play looks up; a sound asked for by any other name
            // finds no clip and plays nothing.
            Host.Set(manager.AddComponent<AudioManager>(),
                ("clips", System.Array.ConvertAll(clips, clip => new AudioClip { name = clip })));
            return manager;
        }

        public static Room Room(int id)
        {
            var room = new GameObject("Room " + id).AddComponent<Room>();
            Host.Set(room, ("id", id));
            return room;
        }

        public static PlayerController Player(Vector3 position)
        {
            var player = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
            player.transform.position = position;
            var controller = player.AddComponent<PlayerController>();
            Host.Set(controller, ("health", 20f));
            return controller;
        }

        public static GameObject GoblinAllyPrefab()
        {
            // A prefab's own position goes unused: Instantiate places each clone where it is asked
            // to.
            var ally = Body(Host.Prefab("Goblin Ally"), "Ally", new Vector3());
            Host.Set(ally.AddComponent<GoblinAlly>(), ("health", 10f));
            return ally;
        }

        public static GameObject SkeletonAllyPrefab()
        {
            var ally = Body(Host.Prefab("Skeleton Ally"), "Ally", new Vector3());
            // The ally's own ally field is the prefab itself: a fallen ally is raised again as new.
            Host.Set(ally.AddComponent<SkeletonAlly>(), ("attackSpeed", 1f), ("health", 10f), ("arrow", Arrow()),
                ("manaPoints", 5), ("attackRange", 4f), ("enemyDetectionRange", 8f), ("ally", ally),
                ("mask", PlayerMask));
            return ally;
        }

        public static GoblinEnemy Goblin(Vector3 position, int room)
        {
            var goblin = Body(new GameObject("Goblin"), "Enemy", position).AddComponent<GoblinEnemy>();
            // Each goblin gets its own ally prefab, built anew by GoblinAllyPrefab.
            Host.Set(goblin, ("attack", 2), ("allyAttacking", 1), ("attackSpeed", 1f), ("range", 1f),
                ("mask", PlayerMask), ("health", 10f), ("ally", GoblinAllyPrefab()), ("manaPoints", 5),
                ("room", room), ("allyRange", 1.5f));
            return goblin;
        }

        public static SkeletonEnemy Skeleton(Vector3 position, int room)
        {
            var skeleton = Body(new GameObject("Skeleton"), "Enemy", position).AddComponent<SkeletonEnemy>();
            Host.Set(skeleton, ("attackSpeed", 1f), ("allyAttacking", 1), ("range", 2.5f), ("mask", PlayerMask),
                ("health", 10f), ("ally", SkeletonAllyPrefab()), ("arrow", Arrow()), ("manaPoints", 5),
                ("room", room), ("allyRange", 1.5f));
            return skeleton;
        }

        private static GameObject Arrow()
        {
            // The tag is copied to every clone, which is how fired arrows are found; the prefab
            // itself is out of the scene and never counted.
            var arrow = Host.Prefab("Arrow");
            arrow.tag = "Arrow";
            return arrow;
        }

        /// <summary>
        /// Adds the Animator and the NavMeshAgent before the caller adds the script, so the script
        /// is the object's first MonoBehaviour.
        /// </summary>
        private static GameObject Body(GameObject body, string tag, Vector3 position)
        {
            body.tag = tag;
            body.transform.position = position;
            body.AddComponent<Animator>();
            body.AddComponent<NavMeshAgent>();
            return body;
        }
    }
}

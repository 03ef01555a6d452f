// The start: does the engine's part for the game's scripts. It sets one small scene up, runs its
// frames, moves the player and presses E where a player would, and prints what the scripts did.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace Example
{
    /// <summary>
    /// Stands in for the engine's game loop: Main steps a fixed scenario in frames and, after each
    /// frame, prints only what changed since the last print.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Seconds a frame; Run turns each duration into whole frames of this length.
        /// </summary>
        private const float FrameTime = 0.1f;

        /// <summary>
        /// The last state printed for each key, so Show stays quiet while nothing changes.
        /// </summary>
        private static readonly Dictionary<string, string> shown = new Dictionary<string, string>();
        /// <summary>
        /// Arrows already announced; an arrow is printed only by the first report that finds it.
        /// </summary>
        private static readonly HashSet<GameObject> arrowsSeen = new HashSet<GameObject>();
        private static PlayerController player;
        private static ManaManager mana;
        private static AudioSource sound;
        /// <summary>
        /// How many of the AudioSource's played clips have been printed already.
        /// </summary>
        private static int soundsHeard;
        /// <summary>
        /// Advances only in Run's frames, so a strike's heading shows the time of the frame before
        /// it.
        /// </summary>
        private static float time;

        public static void Main()
        {
            var roomOne = Scene.Room(1);
            var roomTwo = Scene.Room(2);
            var manager = Scene.GameManager(roomOne, 10);
            mana = manager.GetComponent<ManaManager>();
            sound = manager.GetComponent<AudioSource>();
            player = Scene.Player(new Vector3(0, 0, 0));
            var skeleton = Scene.Skeleton(new Vector3(3, 0, 0), 1);
            var goblin = Scene.Goblin(new Vector3(0, 6, 0), 2);

            Run(1, "The player is in room 1: the skeleton there chases him, the goblin in room 2 stands.");
            Run(2.5f, "The player steps up to the skeleton.", new Vector3(1, 0, 0));
            Hit(skeleton);
            Hit(skeleton);
            Run(0.5f, "The player raises the skeleton's corpse with E.", press: true);
            // Moves the player into room 2 by overwriting the RoomManager's private field, as a
            // loaded scene would fill it.
            Host.Set(manager.GetComponent<RoomManager>(), ("currentRoom", roomTwo));
            Run(0.5f, "The player goes on into room 2.");
            goblin.transform.position = new Vector3(1.8f, 0, 0);
            Run(2.5f, "The goblin has caught up with the player, beside the skeleton ally.");
            Hit(goblin);
            Hit(goblin);
            Run(0.5f, "The player raises the goblin's corpse with E.", press: true);
            Run(0.5f, "The player walks on.", new Vector3(10, 0, 0));
        }

        /// <summary>Where the player's weapon would strike.</summary>
        private static void Hit(dynamic enemy)
        {
            // A zero-second Run prints the heading and runs no frame.
            Run(0, $"The player strikes the {enemy.gameObject.name} for 5.");
            enemy.DamageEnemy(5, player.transform);
            Say($"{enemy.gameObject.name} knocked back towards {enemy.GetComponent<NavMeshAgent>().destination}");
            Report();
            // One frame with no heading, so the scripts react to the blow.
            Run(FrameTime, null);
        }

        private static void Run(float seconds, string what, Vector3? playerAt = null, bool press = false)
        {
            if (what != null) System.Console.WriteLine($"[{time:0.0}s] {what}");
            if (playerAt != null) player.transform.position = playerAt.Value;
            // Pressed once before the loop: Host clears its keys at the end of each frame, so E is
            // down only in the first frame.
            if (press) Host.Press(KeyCode.E);
            // Whole frames: 2.5 seconds gives Round(25) = 25 frames, and 0 seconds gives none.
            for (var frame = 0; frame < System.Math.Round(seconds / FrameTime); frame++)
            {
                Host.Frame(FrameTime);
                time += FrameTime;
                Report();
            }
        }

        private static void Report()
        {
            Show("player", $"health {player.health}, mana {mana.GetManaPoints()}");
            var creatures = GameObject.FindGameObjectsWithTag("Enemy").Concat(GameObject.FindGameObjectsWithTag("Ally"));
            foreach (var creature in creatures)
            {
                // Body adds only an Animator and a NavMeshAgent, which are not MonoBehaviours, so
                // this finds the creature's script; dynamic reads health and IsDead by name
                // whatever its class.
                dynamic script = creature.GetComponent<MonoBehaviour>();
                var running = creature.GetComponent<Animator>().GetBool(Animator.StringToHash("Run"));
                var destination = creature.GetComponent<NavMeshAgent>().destination;
                // A dead creature shows as dead whatever its Run flag says.
                var state = script.IsDead() ? "dead" : running ? $"runs for {destination}" : "stands";
                Show($"{creature.name} at {creature.transform.position}", $"{state}, health {script.health}");
            }
            foreach (var arrow in GameObject.FindGameObjectsWithTag("Arrow").Where(arrowsSeen.Add))
            {
                Say($"an arrow flies from {arrow.transform.position} along {arrow.transform.up}");
            }
            foreach (var clip in sound.played.Skip(soundsHeard))
            {
                Say($"sound \"{clip.name}\"");
            }
            soundsHeard = sound.played.Count;
        }

        private static void Show(string who, string state)
        {
            // The key holds the position, so a creature that moves is printed afresh under a new
            // key.
            if (shown.TryGetValue(who, out var last) && last == state) return;
            shown[who] = state;
            Say($"{who}: {state}");
        }

        private static void Say(string line)
        {
            System.Console.WriteLine($"[{time:0.0}s]   {line}");
        }
    }
}

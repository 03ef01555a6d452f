// Each test sets its scene up through the engine stand-in, as the example does, and runs frames on
// it, so that the game's scripts and the classes they call run as the program joins them.
using System.Linq;
using Enemy;
using Example;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class GameTests
{
    private readonly GameObject manager;
    private readonly ManaManager mana;
    private readonly PlayerController player;

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test: Host.Clear drops
    /// the static scene the last test left, then a manager with room 1 current and 10 mana and a
    /// player at the origin are built.
    /// </summary>
    public GameTests()
    {
        Host.Clear();
        manager = Scene.GameManager(Scene.Room(1), 10);
        mana = manager.GetComponent<ManaManager>();
        player = Scene.Player(new Vector3(0, 0, 0));
    }

    [Fact]
    public void EnemiesChaseOnlyInTheCurrentRoom()
    {
        // 6 from the goblin and about 5.1 from the skeleton, beyond both their ranges, so only
        // chasing is seen.
        player.transform.position = new Vector3(-1, 0, 0);
        var goblin = Scene.Goblin(new Vector3(5, 0, 0), 1);
        var skeleton = Scene.Skeleton(new Vector3(0, 5, 0), 2);
        Frames(1);
        Assert.True(Agent(goblin).enabled && Running(goblin));
        Near(player.transform.position, Agent(goblin).destination);
        Assert.False(Agent(skeleton).enabled || Running(skeleton));

        // This new Room shares only the id 2 with the skeleton's room number, so the switch rests
        // on ids alone.
        Host.Set(manager.GetComponent<RoomManager>(), ("currentRoom", Scene.Room(2)));
        Frames(1);
        Assert.False(Agent(goblin).enabled || Running(goblin));
        Assert.True(Agent(skeleton).enabled && Running(skeleton));
        Near(player.transform.position, Agent(skeleton).destination);
    }

    [Fact]
    public void GoblinHitsThePlayerOnItsFirstFrameInRangeThenEveryAttackSpeed()
    {
        // Goblin range 1: the player at the origin is 2 away, then at 1.5 only 0.5 away, so one
        // hit of attack 2 lands, 20 to 18.
        var goblin = Scene.Goblin(new Vector3(2, 0, 0), 1);
        Frames(1);
        player.transform.position = new Vector3(1.5f, 0, 0);
        Frames(1);
        Assert.Equal(18, player.health);
        Assert.False(Agent(goblin).enabled || Running(goblin));
        // Four more frames make one second with no hit; the fifth brings the second hit, 18 to 16.
        Frames(4);
        Assert.Equal(18, player.health);
        Frames(1);
        Assert.Equal(16, player.health);
    }

    [Fact]
    public void SkeletonShootsAtThePlayerInRangeEvenFromAnotherRoom()
    {
        // The skeleton is 2 from the player, within range 2.5, though its room 2 is not the
        // current room 1.
        var skeleton = Scene.Skeleton(new Vector3(0, 2, 0), 2);
        Frames(4);
        Assert.Empty(Arrows());
        Frames(1);
        var arrow = Assert.Single(Arrows());
        Near(skeleton.transform.position, arrow.transform.position);
        // The arrow's up axis points from the skeleton at (0, 2) down to the player at the origin.
        Near(new Vector3(0, -1, 0), arrow.transform.up);
        Frames(5);
        Assert.Equal(2, Arrows().Length);
    }

    [Fact]
    public void EnemiesHitLivingAlliesWithinAllyRangeEveryAttackSpeed()
    {
        // Both enemies sit in room 2, not the current room, and 5 from the player, beyond both
        // their ranges, so only the allies draw their attacks.
        Scene.Goblin(new Vector3(0, 5, 0), 2);
        Scene.Skeleton(new Vector3(0, 5, 0), 2);
        var goblinAlly = Spawn<GoblinAlly>(Scene.GoblinAllyPrefab(), new Vector3(1, 5, 0));
        var skeletonAlly = Spawn<SkeletonAlly>(Scene.SkeletonAllyPrefab(), new Vector3(0, 6, 0));
        // The dead allies are 1 from the enemies like the living ones; the far one is 2 away,
        // beyond allyRange 1.5.
        var deadAlly = Spawn<GoblinAlly>(Scene.GoblinAllyPrefab(), new Vector3(-1, 5, 0));
        var deadSkeletonAlly = Spawn<SkeletonAlly>(Scene.SkeletonAllyPrefab(), new Vector3(0, 4, 0));
        var farAlly = Spawn<GoblinAlly>(Scene.GoblinAllyPrefab(), new Vector3(0, 7, 0));
        deadAlly.health = 0;
        deadSkeletonAlly.health = 0;
        // Four frames let the dead allies die in their Update and leave the first strike to the
        // fifth frame.
        Frames(4);
        Assert.True(deadAlly.IsDead());
        Assert.Equal(10, goblinAlly.health);
        Frames(1);
        // The goblin and the skeleton hit once each.
        Assert.Equal(8, goblinAlly.health);
        Assert.Equal(8, skeletonAlly.health);
        Assert.Equal(0, deadAlly.health);
        Assert.Equal(0, deadSkeletonAlly.health);
        Assert.Equal(10, farAlly.health);
    }

    [Theory]
    [InlineData("Goblin")]
    [InlineData("Skeleton")]
    public void DamageKnocksAnEnemyBackAndItDiesOnTheNextUpdate(string kind)
    {
        // (3, 4) is 5 from the player, so the unit push away from the player is (0.6, 0.8) and the
        // knockback target is (3.6, 4.8).
        var enemy = Enemy(kind, new Vector3(3, 4, 0), 1);
        Frames(1);
        enemy.DamageEnemy(4, player.transform);
        Assert.Equal(6f, enemy.health);
        Assert.Equal(1, Played(kind + " Damage"));
        Near(new Vector3(3.6f, 4.8f, 0), Agent(enemy).destination);
        // The chase leaves the knockback's destination alone until half a second has passed.
        Frames(1);
        Near(new Vector3(3.6f, 4.8f, 0), Agent(enemy).destination);
        Frames(2);
        Near(player.transform.position, Agent(enemy).destination);

        // The last 6 points bring health to 0, yet IsDead stays false until the next Update.
        enemy.DamageEnemy(6, player.transform);
        Assert.False(enemy.IsDead());
        Frames(1);
        // It fell while chasing: the corpse's agent stops.
        Assert.True(enemy.IsDead() && !Agent(enemy).enabled);
        // With the player within reach of the corpse, a dead goblin's Update goes on to the death check.
        player.transform.position = new Vector3(2, 3, 0);
        Frames(1);
        Assert.Equal(1, Triggered(enemy, "Die"));
        Assert.Equal(1, Played("Blood"));
    }

    [Theory]
    [InlineData("Goblin")]
    [InlineData("Skeleton")]
    public void ECostsManaToRaiseACorpseWithinReach(string kind)
    {
        // The corpse is 3 from the player; E is pressed from there, then from 1.8 away with only 3
        // mana, and the assert after shows neither raised an ally.
        var enemy = Enemy(kind, new Vector3(3, 0, 0), 2);
        enemy.health = 0f;
        Frames(1);
        Host.Press(KeyCode.E);
        Frames(1);
        player.transform.position = new Vector3(1.2f, 0, 0);
        Frames(1);
        Host.Set(mana, ("manaPoints", 3));
        Host.Press(KeyCode.E);
        Frames(1);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Ally"));

        // The whole cost is needed, and taken.
        Host.Set(mana, ("manaPoints", 5));
        Host.Press(KeyCode.E);
        Frames(1);
        var ally = Assert.Single(GameObject.FindGameObjectsWithTag("Ally"));
        // Instantiate names a clone after its prefab with (Clone) added; the ally takes the
        // corpse's place and all 5 mana.
        Assert.Equal(kind + " Ally(Clone)", ally.name);
        Near(new Vector3(3, 0, 0), ally.transform.position);
        Assert.False(enemy.gameObject.activeSelf);
        Assert.Equal(0, mana.GetManaPoints());
    }

    [Fact]
    public void SkeletonAllyShootsTheNearestLivingEnemyElseFollowsThePlayer()
    {
        // From the ally at the origin the dead goblin is 1 away, the skeleton 2, the goblin 3; the
        // player at (0, -6) is out of both enemies' ranges.
        player.transform.position = new Vector3(0, -6, 0);
        var deadGoblin = Scene.Goblin(new Vector3(-1, 0, 0), 2);
        var skeleton = Scene.Skeleton(new Vector3(2, 0, 0), 2);
        var goblin = Scene.Goblin(new Vector3(0, 3, 0), 2);
        var ally = Spawn<SkeletonAlly>(Scene.SkeletonAllyPrefab(), new Vector3(0, 0, 0));
        deadGoblin.health = 0;
        Frames(4);
        Assert.Empty(Arrows());
        Frames(1);
        // The arrow points at the skeleton, the nearest living enemy, past the nearer corpse.
        Near(new Vector3(1, 0, 0), Assert.Single(Arrows()).transform.up);

        // With no living enemy within enemyDetectionRange it follows the player and holds its fire.
        skeleton.health = 0;
        // 9 away, beyond enemyDetectionRange 8.
        goblin.transform.position = new Vector3(9, 0, 0);
        Frames(1);
        Assert.True(Agent(ally).enabled && Running(ally));
        Near(player.transform.position, Agent(ally).destination);
        // With the player 2 away, the ally stops within eight frames and fires no second arrow.
        player.transform.position = new Vector3(0, -2, 0);
        Frames(8);
        Assert.False(Agent(ally).enabled);
        Assert.Single(Arrows());
    }

    [Fact]
    public void AFallenSkeletonAllyIsRaisedAgainAsANewOne()
    {
        var fallen = Spawn<SkeletonAlly>(Scene.SkeletonAllyPrefab(), new Vector3(5, 0, 0));
        fallen.health = 0;
        Frames(2);
        // It fell while walking to the player: its agent stops.
        Assert.True(fallen.IsDead() && !Agent(fallen).enabled);
        Assert.Equal(1, Triggered(fallen, "Die"));
        // 1 away from the corpse, so E raises it, spending 5 of the 10 mana.
        player.transform.position = new Vector3(4, 0, 0);
        Host.Press(KeyCode.E);
        Frames(1);
        // Single also shows that the fallen ally no longer counts among the active Ally objects.
        var raised = Assert.Single(GameObject.FindGameObjectsWithTag("Ally")).GetComponent<SkeletonAlly>();
        Assert.NotSame(fallen, raised);
        Assert.False(raised.IsDead());
        Assert.Equal(5, mana.GetManaPoints());
    }

    /// <summary>
    /// dynamic, so each test reaches health, DamageEnemy and IsDead on either enemy class by name.
    /// </summary>
    private static dynamic Enemy(string kind, Vector3 position, int room)
    {
        return kind == "Goblin" ? Scene.Goblin(position, room) : Scene.Skeleton(position, room);
    }

    /// <summary>
    /// The prefab stays outside the scene; only the clone runs its scripts.
    /// </summary>
    private static T Spawn<T>(GameObject prefab, Vector3 position)
    {
        return Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<T>();
    }

    // A quarter second a frame: attackSpeed 1 passes on the fifth frame.
    private static void Frames(int count)
    {
        for (var i = 0; i < count; i++) Host.Frame(0.25f);
    }

    private static NavMeshAgent Agent(Component creature) => creature.GetComponent<NavMeshAgent>();

    private static bool Running(Component creature) =>
        creature.GetComponent<Animator>().GetBool(Animator.StringToHash("Run"));

    private static int Triggered(Component creature, string trigger) =>
        creature.GetComponent<Animator>().triggers.Count(id => id == Animator.StringToHash(trigger));

    private int Played(string clip) => manager.GetComponent<AudioSource>().played.Count(c => c.name == clip);

    private static GameObject[] Arrows() => GameObject.FindGameObjectsWithTag("Arrow");

    /// <summary>
    /// Within 1e-4, to absorb float error in sums such as 3 + 0.6.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"{actual} is not {expected}");
}

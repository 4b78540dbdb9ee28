using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The creatures' state machines in a running game: setup only places them by what they need,
/// then their own graphs and the game's code do the job.
/// </summary>
[Collection("engine")]
public class CreatureTests
{
    static GameController Game => Controllers.gameController;
    static TerrainController Terrain => Controllers.terrainController;
    static InventoryController Inventory => Controllers.inventoryController;
    static Transform Me => Game.player.transform;

    /// <summary>Stands the thing on the ground at x.</summary>
    static void Put(Transform thing, float x) =>
        thing.position = new Vector2(x, Terrain.PoiCloseToX(x).transform.position.y + 0.6f);

    static bool RunUntil(Runner runner, Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += 0.1f) runner.RunFor(0.1f);
        return done();
    }

    /// <summary>The player frees Arnold at the cave the game points to, then walks off from it.</summary>
    static Sturdy FreeArnold(Runner runner, float walkOff)
    {
        var cave = Object.FindObjectsOfType<Cave>().Single(c => c.wns.activeSelf);
        Put(Me, cave.transform.position.x - 3);
        Assert.True(RunUntil(runner, () => Game.arnold != null, 3));
        Put(Me, cave.transform.position.x - walkOff);
        return Game.arnold.GetComponent<Sturdy>();
    }

    [Fact]
    public void ACavemanPicksFoodAndKindlesTorchesAtACampfire()
    {
        var runner = Play.Game(3);
        // A tired caveman stood on food, then given wood and a campfire close by
        var caveman = Game.cavemenContainer.GetComponentInChildren<Caveman>();
        var food = Terrain.PoiCloseToX(caveman.transform.position.x, PoiType.Food);
        caveman.stamina = caveman.staminaPick - 10;
        Put(caveman.transform, food.transform.position.x);
        Assert.True(RunUntil(runner, () => food.type == PoiType.Empty, 3));
        Assert.True(caveman.stamina > caveman.staminaPick - 10);

        caveman.woods = 2;
        Terrain.CampfireAsk(food);
        Terrain.Campfire(food);
        Assert.True(RunUntil(runner, () => caveman.torches > 0, 8));
        Assert.Equal(2, caveman.torches);
        Assert.Equal(0, caveman.woods);
    }

    [Fact]
    public void ArnoldBuildsARequestedCampfireFromTheInventory()
    {
        var runner = Play.Game(8);
        // The player frees Arnold, walks off from what spilt out, holds a campfire's materials and
        // asks for one on an empty spot
        FreeArnold(runner, 20);
        runner.RunFor(2);
        while (Inventory.Rocks() < Inventory.campfireRocks) Inventory.AddRock();
        while (Inventory.Woods() < Inventory.campfireWoods) Inventory.AddWood();
        int rocks = Inventory.Rocks(), woods = Inventory.Woods();
        var spot = Terrain.PoiCloseToX(Me.position.x - 3, PoiType.Empty);
        Terrain.CampfireAsk(spot);

        Assert.True(RunUntil(runner, () => spot.type == PoiType.Campfire, 15));
        runner.RunFor(1);
        Assert.NotNull(spot.element.GetComponent<Campfire>());
        Assert.Equal(rocks - Inventory.campfireRocks, Inventory.Rocks());
        Assert.Equal(woods - Inventory.campfireWoods, Inventory.Woods());
        var side = Terrain.campfireSafeSide - 1;
        Assert.All(new[] { -side, 0, side }, dx => Assert.Same(spot, Terrain.PoiCloseToX(spot.transform.position.x + dx).safe));
    }

    [Fact]
    public void ADinosaurFollowsAndAttacksThePlayer()
    {
        var runner = Play.Game(3);
        Put(Me, Me.position.x + 6); // off the rest station, which heals
        runner.RunFor(0.5f);
        var dinosaur = Game.enemiesContainer.GetComponentInChildren<Dinosaur>();
        var player = Game.player.GetComponent<Player>();
        Put(dinosaur.transform, Me.position.x + 3.5f);
        runner.RunFor(2);
        Assert.True(Mathf.Abs(dinosaur.transform.position.x - Me.position.x) < dinosaur.attackRange + dinosaur.size);
        Assert.True(player.stamina <= player.staminaMax - dinosaur.strengthAttack);
    }

    [Fact]
    public void FreedArnoldKillsACompyThatAttacksHim()
    {
        // Seed 4: with no time between the Compy's blows, Arnold never strikes back and dies
        var runner = Play.Game(4);
        var arnold = FreeArnold(runner, 30);
        runner.RunFor(3);
        var compy = Object.Instantiate(Object.FindObjectOfType<Lair>().enemies[0], Game.enemiesContainer.transform).GetComponent<Dinosaur>();
        Put(compy.transform, arnold.transform.position.x + 1.5f);
        Assert.True(RunUntil(runner, () => compy.stamina < 0, 10));
        Assert.True(arnold.stamina > arnold.staminaMax / 2);
    }

    [Fact]
    public void ArnoldChoosesNoEnemyThatHasLeftHisReach()
    {
        var runner = Play.Game(4);
        var arnold = FreeArnold(runner, 30);
        runner.RunFor(3);
        var template = Object.FindObjectOfType<Lair>().enemies[0];
        var near = Object.Instantiate(template, Game.enemiesContainer.transform);
        var gone = Object.Instantiate(template, Game.enemiesContainer.transform);
        Put(near.transform, arnold.transform.position.x - 1.2f);
        Put(gone.transform, arnold.transform.position.x + 0.4f);
        runner.Frame();
        // One leaps far above him; the other stays within reach
        gone.transform.position += new Vector3(0, 30);
        runner.Frame();
        var closest = typeof(Sturdy).GetField("closestEnemy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.Same(near, closest.GetValue(arnold));
    }

    [Fact]
    public void ThePetAsksForFruitAndGrowsAfterEnough()
    {
        // Seed 7: the rooster is far away and drops nothing here. Each time the player walks off,
        // the pet goes hungry; the player brings the fruit by walking to it holding UP.
        var runner = Play.Game(7);
        Put(Me, Me.position.x + 6);
        var pet = Game.DeployPet(Me.position + new Vector3(8, 0.5f)).GetComponent<Pet>();
        int toPet() => pet.transform.position.x > Me.position.x ? 1 : -1;
        for (int fruit = 0; fruit < pet.foodGrow; fruit++)
        {
            Inventory.AddFruit();
            runner.Command("axis Horizontal " + -toPet());
            runner.RunFor(2);
            runner.Command("axis Horizontal 0");
            pet.stamina = pet.staminaAskFruit / 2;
            runner.RunFor(0.1f);
            Assert.True(pet.askFruitImage.activeSelf);

            runner.Command("axis Vertical 1");
            runner.Command("axis Horizontal " + toPet());
            Assert.True(RunUntil(runner, () => !pet.askFruitImage.activeSelf, 5));
            runner.Command("axis Horizontal 0");
            runner.Command("axis Vertical 0");
            Assert.Equal(pet.staminaMax, pet.stamina);
        }
        runner.RunFor(1);
        Assert.Equal(2, Game.petSize);
        Assert.Equal(Game.pets[1].name + "(Clone)", Game.pet.name);
    }

    [Fact]
    public void AChickenRunsFromThePlayer()
    {
        var runner = Play.Game(8);
        var chicken = Game.animalsContainer.GetComponentsInChildren<Pterochicken>()
            .OrderBy(c => Mathf.Abs(c.transform.position.x - Me.position.x)).First();
        float from = chicken.transform.position.x;
        Put(Me, from - 1.5f);
        runner.RunFor(2);
        Assert.True(chicken.transform.position.x - from > 3);
    }

    [Fact]
    public void AChickenRightOfTheMiddleFliesLeftWhenTwoThingsScareIt()
    {
        var runner = Play.Game(3);
        var middle = (Terrain.xLeft + Terrain.xRight) / 2;
        var chicken = Game.animalsContainer.GetComponentsInChildren<Pterochicken>().First();
        var caveman = Game.cavemenContainer.GetComponentInChildren<Caveman>();
        Put(chicken.transform, middle + 20);
        Put(Me, middle + 21);
        Put(caveman.transform, middle + 21.5f);
        runner.RunFor(2);
        Assert.True(chicken.transform.position.x < middle + 18);
    }

    [Fact]
    public void TheRoosterLivesAsAChickenOnTheTurnsItDoesNotHunt()
    {
        var runner = Play.Game(8);
        var rooster = Game.rooster.GetComponent<Animator>();
        Assert.True(RunUntil(runner, () => rooster.GetBool("isWalk"), 150));
    }

    [Fact]
    public void TheRoosterDropsABoulderOverThePlayer()
    {
        // Seed 8: the rooster's top spot is close to the player, who stands still
        var runner = Play.Game(8);
        var player = Game.player.GetComponent<Player>();
        Boulder boulder = null;
        float lowest = player.stamina;
        Assert.True(RunUntil(runner, () => (boulder = Object.FindObjectOfType<Boulder>()) != null, 15));
        Assert.True(Mathf.Abs(boulder.transform.position.x - Me.position.x) < 0.5f);
        Assert.True(boulder.transform.position.y > Me.position.y + 3);
        RunUntil(runner, () => (lowest = Mathf.Min(lowest, player.stamina)) < player.staminaMax - 20, 3);
        Assert.True(lowest < player.staminaMax - 20);
    }

    [Fact]
    public void TheTutorialRunsFromTheBossVisitToTheCalmedLair()
    {
        // Seed 25 with Play at 11 s: the end boss once stood on the egg there and the visit never ended
        var runner = Play.Menu(25, tutorial: true);
        runner.RunUntil(11);
        runner.Command("click Play");
        runner.RunFor(8);
        var tutor = new Tutor(runner);
        var lines = tutor.lines = Play.Capture();
        POI lair;
        try { lair = tutor.Play(); }
        finally { Simulation.Output = Console.WriteLine; }
        Assert.Contains(lines, l => l.Contains("THE CAVE IS NOW SAFE"));
        Assert.NotNull(lair.safe);
    }

    /// <summary>
    /// Plays the tutorial by input only, as a person would: walks, smashes, gathers, follows Arnold,
    /// marks campfires and waits for the game's prompts, striking at dinosaurs and plants that come
    /// close and pacing while it waits. Commands are kept with their times, so the run can be replayed by the start.
    /// </summary>
    class Tutor
    {
        readonly Runner runner;
        public List<string> lines = new List<string>();
        public readonly List<string> script = new List<string> { "11 click Play" };
        bool smash, fight;
        string want = "0", axis = "0";
        static Player Player => Game.player.GetComponent<Player>();

        public Tutor(Runner runner) { this.runner = runner; }

        void Command(string command)
        {
            script.Add(Time.unscaledTime.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + " " + command);
            runner.Command(command);
        }

        bool Shown(string text, int times = 1) => lines.Count(l => l.Contains(text)) >= times;

        /// <summary>Runs, then strikes at a dinosaur or a live plant that is close, stepping up to the dinosaur.</summary>
        void Step(float seconds)
        {
            runner.RunFor(seconds);
            if (Player.stamina < 0) throw new Exception("tutorial: the player died");
            bool Live(Component c, float reach) => c.gameObject.layer == LayerMask.NameToLayer(Layers.Enemy) && Mathf.Abs(c.transform.position.x - Me.position.x) < reach;
            var foe = Game.enemiesContainer.GetComponentsInChildren<Dinosaur>().Where(d => Live(d, 2.5f)).OrderBy(d => Mathf.Abs(d.transform.position.x - Me.position.x)).FirstOrDefault();
            fight = foe != null || Object.FindObjectsOfType<Plant>().Any(p => Live(p, 1.7f));
            if ((smash || fight) != Input.GetButton("Fire1")) Command(smash || fight ? "hold Fire1" : "release Fire1");
            float dx = foe != null ? foe.transform.position.x - Me.position.x : 0;
            Axis(fight ? (Mathf.Abs(dx) > 1.3f ? (dx > 0 ? "1" : "-1") : "0") : want);
        }

        void Axis(string a) { if (a != axis) Command("axis Horizontal " + (axis = a)); }
        void Want(string a) { want = a; if (!fight) Axis(a); }

        bool Until(Func<bool> done, float seconds, float step = 0.1f)
        {
            for (float t = 0; t < seconds && !done(); t += step) Step(step);
            return done();
        }

        void Walk(float x, Func<bool> stop = null)
        {
            bool right = x > Me.position.x;
            Want(right ? "1" : "-1");
            Until(() => (right ? Me.position.x >= x : Me.position.x <= x) || (stop?.Invoke() ?? false), 120, Runner.Step);
            Want("0");
        }

        /// <summary>Waits for the game, pacing to and fro so that nothing dropped from the sky lands on the player.</summary>
        void Wait(Func<bool> done, float seconds, string step)
        {
            float home = Me.position.x, end = Time.time + seconds;
            for (int side = 1; !done() && Time.time < end; side = -side) Walk(home + side * 1.5f, done);
            if (!done()) throw new Exception("tutorial stuck at: " + step);
        }

        /// <summary>Smashes or eats what stands on the spot, then walks over the pieces.</summary>
        void Clear(POI poi)
        {
            float x = poi.transform.position.x;
            Walk(x);
            if (poi.type == PoiType.Food) Eat();
            else { smash = true; Until(() => poi.type == PoiType.Empty, 40); smash = false; }
            Step(1.5f);
            Walk(x - 2.5f); Walk(x + 2.5f); Walk(x);
        }

        void Eat() { Command("axis Vertical -1"); Step(0.3f); Command("axis Vertical 0"); }

        void Gather()
        {
            for (int n = 0; n < 10 && !Inventory.CampfireCheck(); n++)
                Clear(Terrain.PoiCloseToX(Me.position.x, Inventory.Rocks() < Inventory.campfireRocks ? PoiType.Rock : PoiType.Wood));
        }

        /// <summary>Marks a campfire: walks onto the spot and holds DOWN.</summary>
        void Ask(POI spot)
        {
            Walk(spot.transform.position.x + 1.5f);
            Walk(spot.transform.position.x);
            Command("axis Vertical -1");
            Until(() => Terrain.campfireBuildLocations.Contains(spot), 7);
            Command("axis Vertical 0");
        }

        /// <summary>Runs a little ahead of Arnold, walking where boulders lie and eating on the way when tired.</summary>
        void Follow(Func<bool> done, float seconds)
        {
            float end = Time.time + seconds;
            for (bool run = false; !done(); Step(0.1f))
            {
                if (Time.time > end || Game.arnold == null) throw new Exception("tutorial stuck at: follow Arnold to the lair");
                float ahead = Game.arnold.GetComponent<Rigidbody2D>().velocity.x, d = Game.arnold.transform.position.x - Me.position.x + (Mathf.Abs(ahead) > 1 ? Mathf.Sign(ahead) * 2.5f : 0);
                Want(Mathf.Abs(d) > 1 ? (d > 0 ? "1" : "-1") : "0");
                bool r = Mathf.Abs(d) > 2 && Player.stamina > 30 && !Object.FindObjectsOfType<Boulder>().Any(b => Mathf.Abs(b.transform.position.x - Me.position.x) < 4);
                if (r != run) Command((run = r) ? "hold Fire3" : "release Fire3");
                var food = Terrain.PoiCloseToX(Me.position.x);
                if (Player.stamina < 70 && food.type == PoiType.Food && Mathf.Abs(food.transform.position.x - Me.position.x) < 0.5f && !fight)
                { Want("0"); Eat(); }
            }
            Want("0");
            if (Input.GetButton("Fire3")) Command("release Fire3");
        }

        static bool Empty(int i) => Terrain.PoiAtIndex(i) is POI p && p.type == PoiType.Empty && p.element == null;

        /// <summary>Plays through the tutorial and gives the lair it calmed.</summary>
        public POI Play()
        {
            Wait(() => Player.canMove, 60, "the boss visit");
            Walk(Me.position.x + 1);
            Wait(() => Shown("DESTROY and COLLECT"), 10, "move");
            Clear(Terrain.PoiCloseToX(Me.position.x, PoiType.Rock));
            var cave = Object.FindObjectsOfType<Cave>().FirstOrDefault(c => c.wns.activeSelf);
            if (cave != null) Walk(cave.transform.position.x - 4);
            Wait(() => Game.arnold != null, 10, "free Arnold");
            Wait(() => Shown("FOLLOW THE ALPHA"), 40, "meet Arnold");
            Walk(Game.arnold.transform.position.x);
            Wait(() => Shown("CLEAN THE HIGHLIGHTED") || Shown("GATHER some") || Shown("ASK FOR A CAMPFIRE"), 90, "follow Arnold");
            var station = Terrain.PoiCloseToX(Game.arnold.transform.position.x, PoiType.Cave);
            for (int i = 1; i <= 3; i++) if (!Empty(station.index + i)) Clear(Terrain.PoiAtIndex(station.index + i));
            Gather();
            Wait(() => Shown("ASK FOR A CAMPFIRE"), 10, "clean the camp, gather");
            Ask(Terrain.PoiAtIndex(station.index + 2));
            Wait(() => Shown("WELL DONE"), 40, "build");
            Assert.NotNull(station.safe);
            Gather();
            Wait(() => Shown("FOLLOW THE ALPHA", 2), 60, "Arnold to the lair");
            Follow(() => Shown("BUILD A CAMPFIRE CLOSE"), 240);
            // A spot within the campfire's reach of the lair, as far from it as that allows, with a POI 1 away on each side
            var lair = Terrain.PoiCloseToX(Game.arnold.transform.position.x, PoiType.Lair);
            int side = Me.position.x < lair.transform.position.x ? 1 : -1;
            var spot = Enumerable.Range(2, 30).Select(k => Terrain.PoiAtIndex(lair.index + k * side)).Last(p => p != null && Mathf.Abs(p.transform.position.x - lair.transform.position.x) < Terrain.campfireSafeSide
                && Terrain.PoiAtIndex(p.index - 1).transform.position.x - Terrain.PoiAtIndex(p.index + 1).transform.position.x == 2);
            for (int i = -1; i <= 1; i++) if (!Empty(spot.index + i)) Clear(Terrain.PoiAtIndex(spot.index + i));
            Ask(spot);
            Wait(() => Shown("EXPLORE, GROW YOUR TRIBE"), 60, "calm the lair");
            return lair;
        }
    }
}

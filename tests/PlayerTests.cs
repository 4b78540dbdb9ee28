/*
 * Each test starts its own seed-9 game through Play.Game and drives the player with runner
 * commands: axes, held buttons and timed runs. It then reads the outcome off the shared
 * controllers, such as inventory counts, POI types, stamina, layers, sounds and statistics.
 * Closest finds the nearest POI of a type, and DropOnto and Carry place the player or a boulder
 * before the input starts. SmashAndGather empties a spot and walks over the pieces. Boulder spawns
 * the nearest rock's boulder prefab so that falls and throws can be set up directly.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The player's jobs in a new game (seed 9), each run through input and the game's own code.</summary>
[Collection("engine")]
public class PlayerTests
{
    /// <summary>
    /// Body and Me read gameController.player on every access, so they follow the player of
    /// whichever game the latest Play.Game started.
    /// </summary>
    static GameObject Body => Controllers.gameController.player;
    static Player Me => Body.GetComponent<Player>();
    static InventoryController Inventory => Controllers.inventoryController;

    /// <summary>
    /// POIs are filtered by type and the optional predicate, then sorted by horizontal distance to
    /// the player; First throws when none match, so a world without such a POI fails the test here.
    /// </summary>
    static POI Closest(PoiType type, Func<POI, bool> fits = null) =>
        Controllers.terrainController.pois.GetComponentsInChildren<POI>().Where(p => p.type == type && (fits == null || fits(p)))
            .OrderBy(p => Mathf.Abs(p.transform.position.x - Body.transform.position.x)).First();

    /// <summary>Lets the player fall onto the spot from above, clear of the triggers it stood in.</summary>
    static void DropOnto(Runner runner, POI poi)
    {
        Body.transform.position = poi.transform.position + new Vector3(0, 3);
        // The one-second run lets the player fall the three units and land before the caller sends
        // any input.
        runner.RunFor(1);
    }

    /// <summary>Holds Fire1 until the spot is emptied, then walks 2.5 units to each side over what fell.</summary>
    static void SmashAndGather(Runner runner, POI poi)
    {
        // The type is captured first, so the loop ends when the spot changes type (for example
        // Rock to Empty) or after 200 steps of 0.1 s.
        var type = poi.type;
        runner.Command("hold Fire1");
        for (float t = 0; t < 20 && poi.type == type; t += 0.1f) runner.RunFor(0.1f);
        runner.Command("release Fire1");
        // Two seconds after the release give the pieces time to fall before the walk starts.
        runner.RunFor(2);
        // The walk goes left for 1.25 s, right for 2.5 s and left for 1.25 s, so the player ends
        // near where it started; the last pair only zeroes the axis.
        foreach (var (axis, seconds) in new[] { ("-1", 1.25f), ("1", 2.5f), ("-1", 1.25f), ("0", 0) })
        {
            runner.Command("axis Horizontal " + axis);
            runner.RunFor(seconds);
        }
    }

    /// <summary>A boulder at an offset from the player, or from another thing.</summary>
    static GameObject Boulder(Vector3 offset, GameObject from = null) =>
        Object.Instantiate(Closest(PoiType.Rock).element.GetComponent<Rock>().boulderPrefab, (from ?? Body).transform.position + offset, Quaternion.identity);

    [Fact]
    public void RunningPlaysTheRunSoundAndRaisesDust()
    {
        var runner = Play.Game(9);
        runner.Command("axis Horizontal 1");
        // Holding Fire3 while the horizontal axis is held is the run input here.
        runner.Command("hold Fire3");
        runner.RunFor(1);
        var run = Controllers.audioController.sounds.Single(s => s.name == "Run");
        Assert.True(run.source.isPlaying);
        // The dust cloud must have no parent, which means it stands in the world rather than
        // following the player.
        Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("Dust Cloud") && p.transform.parent == null);
    }

    [Fact]
    public void SmashingARockGivesItsStones()
    {
        var runner = Play.Game(9);
        var poi = Closest(PoiType.Rock);
        var rock = poi.element.GetComponent<Rock>();
        DropOnto(runner, poi);
        SmashAndGather(runner, poi);
        Assert.Equal(PoiType.Empty, poi.type);
        // Worked example: a rock with value 3 and collectableMultiplier 2 must leave 6 rocks in a
        // fresh inventory.
        Assert.Equal(rock.value * rock.collectableMultiplier, Inventory.Rocks());
    }

    [Fact]
    public void ARockHitAgainBeforeItIsClearedGivesNothingMore()
    {
        var runner = Play.Game(9);
        var rock = Closest(PoiType.Rock).element.GetComponent<Rock>();
        int stones = Controllers.settingsController.stats.stones;
        // Hit is called until it returns 0 or less, and then once more; the whole sequence must
        // add exactly one to stats.stones.
        while (rock.Hit() > 0) { }
        rock.Hit();
        runner.RunFor(1);
        Assert.Equal(stones + 1, Controllers.settingsController.stats.stones);
    }

    [Fact]
    public void ChoppingATreeGivesItsWood()
    {
        var runner = Play.Game(9);
        var poi = Closest(PoiType.Wood, p => p.element.GetComponent<Wood>().value > 1);
        var tree = poi.element.GetComponent<Wood>();
        DropOnto(runner, poi);
        SmashAndGather(runner, poi);
        Assert.Equal(PoiType.Empty, poi.type);
        Assert.Equal(tree.value * tree.collectableMultiplier, Inventory.Woods());
    }

    [Fact]
    public void EatingFoodGivesStamina()
    {
        var runner = Play.Game(9);
        var poi = Closest(PoiType.Food);
        int value = poi.element.GetComponent<Food>().value;
        DropOnto(runner, poi);
        // Stamina is set after the landing, so the baseline of 50 is not moved by the drop; the
        // expected value is 50 + value × staminaFoodMultiplier, compared at 0 decimals.
        Me.stamina = 50;
        // Holding the vertical axis down eats the food on the spot.
        runner.Command("axis Vertical -1");
        runner.RunFor(0.5f);
        Assert.Equal(PoiType.Empty, poi.type);
        Assert.Equal(50 + value * Me.staminaFoodMultiplier, Me.stamina, 0);
    }

    /// <summary>Puts a boulder beside the player, who picks it up.</summary>
    static GameObject Carry(Runner runner)
    {
        // The boulder appears 0.8 units right and 0.3 units up, gets a second to settle, and is
        // picked up with the vertical axis held up.
        var boulder = Boulder(new Vector3(0.8f, 0.3f));
        runner.RunFor(1);
        runner.Command("axis Vertical 1");
        runner.RunFor(0.5f);
        runner.Command("axis Vertical 0");
        Assert.Equal(Body.transform, boulder.transform.parent);
        return boulder;
    }

    [Fact]
    public void ABoulderIsCarriedAndThrown()
    {
        var runner = Play.Game(9);
        var boulder = Carry(runner);

        float from = Body.transform.position.x;
        runner.Command("axis Horizontal 1");
        runner.Command("hold Fire1");
        // A 0.1 s tap of Fire1, made while carrying and holding right, throws the boulder; it must
        // end unparented and more than 1.5 units right of the throw.
        runner.RunFor(0.1f);
        runner.Command("release Fire1");
        runner.Command("axis Horizontal 0");
        runner.RunFor(2);
        Assert.Null(boulder.transform.parent);
        Assert.True(boulder.transform.position.x > from + 1.5f, "boulder at " + boulder.transform.position.x + ", thrown from " + from);
    }

    [Fact]
    public void CarryingABoulderUntilStaminaRunsOutEatsAFruit()
    {
        var runner = Play.Game(9);
        Carry(runner);
        Inventory.AddFruit();
        // At stamina 0.2 the carry drains the player to nothing; the fruit must be eaten and
        // stamina restored to within 5 of the maximum.
        Me.stamina = 0.2f;
        runner.RunFor(2);
        Assert.Equal(0, Inventory.Fruits());
        Assert.True(Me.stamina > Me.staminaMax - 5, "stamina " + Me.stamina);
    }

    [Fact]
    public void APlantHitByTwoBouldersAtOnceIsKilledOnce()
    {
        var runner = Play.Game(9);
        var plant = Closest(PoiType.Plant).element;
        int killed = Controllers.settingsController.stats.plantsKilled;
        // The two boulders fall side by side, 0.92 units apart, onto the same plant; plantsKilled
        // must rise by exactly one.
        foreach (var dx in new[] { -0.46f, 0.46f }) Boulder(new Vector3(dx, 1.5f), plant);
        runner.RunFor(2);
        Assert.Equal(killed + 1, Controllers.settingsController.stats.plantsKilled);
    }

    [Fact]
    public void KindlingOnAnEmptySpotAsksForACampfire()
    {
        var runner = Play.Game(9);
        var terrain = Controllers.terrainController;
        // The null-conditional access makes a neighbour beyond the world's end count as not Empty,
        // so spots at either end are passed over.
        var spot = Closest(PoiType.Empty, p => terrain.PoiAtIndex(p.index - 1)?.type == PoiType.Empty && terrain.PoiAtIndex(p.index + 1)?.type == PoiType.Empty);
        for (int i = 0; i < Inventory.campfireRocks; i++) Inventory.AddRock();
        for (int i = 0; i < Inventory.campfireWoods; i++) Inventory.AddWood();
        DropOnto(runner, spot);
        runner.Command("axis Vertical -1");
        // The down axis is held for campfireTime plus half a second, so the ask has time to
        // complete.
        runner.RunFor(Me.campfireTime + 0.5f);
        Assert.Contains(spot, terrain.campfireBuildLocations);
    }

    [Fact]
    public void AFruitRevivesThePlayerWhenStaminaRunsOut()
    {
        var runner = Play.Game(9);
        Inventory.AddFruit();
        Me.stamina = 1;
        // A boulder dropped from three units above hits the player at stamina 1; the fruit must be
        // eaten, stamina set to the maximum, and the Player layer kept.
        Boulder(new Vector3(0, 3));
        runner.RunFor(2);
        Assert.Equal(0, Inventory.Fruits());
        Assert.Equal(Me.staminaMax, Me.stamina);
        Assert.Equal(LayerMask.NameToLayer(Layers.Player), Body.layer);
    }

    [Fact]
    public void AHitToExactlyZeroStaminaEatsAFruit()
    {
        var runner = Play.Game(9);
        Inventory.AddFruit();
        Me.stamina = 5;
        // A hit of 5 at stamina 5 leaves exactly zero, and this boundary must count as running
        // out.
        Me.DinosaurDamage(5);
        runner.RunFor(1);
        Assert.Equal(0, Inventory.Fruits());
        Assert.Equal(Me.staminaMax, Me.stamina);
    }

    [Fact]
    public void APlayerWhoDiesWalkingTakesNoMoreSteps()
    {
        var runner = Play.Game(9);
        var walk = Controllers.audioController.sounds.Single(s => s.name == "Walk").source;
        runner.Command("axis Horizontal 1");
        runner.RunFor(1);
        // Damage equal to the whole stamina kills the player while the horizontal axis is still
        // held; after two seconds the body must be on the Neutral layer.
        Me.DinosaurDamage(Me.stamina);
        runner.RunFor(2);
        Assert.Equal(LayerMask.NameToLayer(Layers.Neutral), Body.layer);
        // The increment runs each 0.1 s step after its check, giving 30 checks across three
        // seconds.
        for (float t = 0; t < 3; t += 0.1f, runner.RunFor(0.1f)) Assert.False(walk.isPlaying, "Walk at " + Time.time);
    }

    [Fact]
    public void TheRestHealsThroughTheDetector()
    {
        var runner = Play.Game(9);
        // Starting from 50, stamina must reach at least 65 within two seconds on the rest spot.
        DropOnto(runner, Closest(PoiType.Rest));
        Me.stamina = 50;
        runner.RunFor(2);
        Assert.True(Me.stamina >= 65, "stamina " + Me.stamina);
    }

    [Fact]
    public void ACavemanWhoAsksForRocksGetsThem()
    {
        var runner = Play.Game(9);
        var caveman = Controllers.gameController.cavemenContainer.GetComponentsInChildren<Caveman>().First(c => c.NeedRock());
        // The loop bound is inclusive, so it adds packageRocks + 1 rocks; with packageRocks 5 that
        // is 6, and one stays in the inventory after the handover.
        for (int i = 0; i <= Inventory.packageRocks; i++) Inventory.AddRock();
        Body.transform.position = caveman.transform.position + new Vector3(0.5f, 0.5f);
        runner.RunFor(0.5f);
        int carried = Inventory.Rocks(), had = caveman.rocks;
        // Holding up next to the caveman hands over one package: the inventory drops by
        // packageRocks and the caveman's rocks rise by the same amount.
        runner.Command("axis Vertical 1");
        runner.RunFor(1.5f);
        Assert.Equal(carried - Inventory.packageRocks, Inventory.Rocks());
        Assert.Equal(had + Inventory.packageRocks, caveman.rocks);
    }
}

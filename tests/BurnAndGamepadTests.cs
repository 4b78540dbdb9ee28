/*
 * Two tests drive a seeded game through a Runner. The first builds a campfire on a free empty spot
 * and checks that burning takes one log from the inventory over three seconds. The second unplugs
 * a gamepad by command and checks that the game freezes behind the pause panel.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class BurnAndGamepadTests
{
    [Fact]
    public void ABurningCampfireTakesALogFromTheInventory()
    {
        var runner = Play.Game(5);
        var inventory = Controllers.inventoryController;
        // Eight rocks and eight woods give the campfire its materials and leave logs for it to
        // burn.
        for (int i = 0; i < 8; i++) { inventory.AddRock(); inventory.AddWood(); }
        runner.RunFor(4);
        var terrain = Controllers.terrainController;
        var poi = terrain.pois.GetComponentsInChildren<POI>().First(p => p.type == PoiType.Empty && p.element == null);
        terrain.CampfireAsk(poi);
        Assert.True(terrain.Campfire(poi));
        var campfire = poi.element.GetComponent<Campfire>();
        campfire.woodBurnRate = 3;
        runner.RunFor(1);
        // The count is taken a second after the build, so the assertion measures only the three
        // seconds that follow.
        int woods = inventory.Woods();
        Controllers.timeController.raining = false;
        runner.RunFor(3);
        Assert.Equal(woods - 1, inventory.Woods());
    }

    [Fact]
    public void UnpluggingTheGamepadPausesTheGame()
    {
        var runner = Play.Game(5);
        runner.Command("plug");
        runner.RunFor(1.5f);
        Assert.False(Controllers.uiController.pause.activeSelf);
        runner.Command("unplug");
        runner.RunFor(1.5f);
        Assert.True(Controllers.uiController.pause.activeSelf);
        // A time scale of 0 stops scaled time, so the game stays frozen while the pause panel
        // shows.
        Assert.Equal(0, Time.timeScale);
    }
}

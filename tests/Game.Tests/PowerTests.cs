using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

// Power, trains and water: a steam power plant's steam through connectors and a steam pipe
// into a building's steam booster, a steam train engine fed at a rail station, and water as a house
// need.
public class PowerTests
{
    static CustomCursor Cursor => CustomCursor.Instance;
    static GameManager gm => GameManager.Instance;

    static Building Build(BuildingType type, int x, int z)
    {
        Cursor.AssignPrimaryActionFromObject(EntityId.FromBuilding(type));
        Click(x, z);
        return BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z)).building;
    }

    [Fact]
    public void AFedSteamPowerPlantsSteamRunsAlongAPipeIntoABakerysSteamBooster()
    {
        StartDefaultGame();
        ResearchTests.Learn(RecipeType.ResearchFluidPipe, RecipeType.ResearchSteamPower, RecipeType.ResearchFarming,
            RecipeType.ResearchGrainProcessing, RecipeType.ResearchBakery);
        gm.AddToShared(ItemType.Plank, 40);
        gm.AddToShared(ItemType.Stone, 40);
        gm.AddToShared(ItemType.IronPlate, 20);

        Build(BuildingType.Lodge, -6, 0);
        Building plant = Build(BuildingType.SteamPowerPlant, 6, 0);
        Building bakery = Build(BuildingType.Bakery, 6, -6);
        Assert.Equal(BuildingType.SteamPowerPlant, plant.type);
        Assert.Equal(BuildingType.Bakery, bakery.type);
        bakery.ModifyAssignedWorkers(1);
        plant.ModifyAssignedWorkers(1);
        bakery.inventory.AddItem(ItemType.Flour, 10);
        bakery.OnInventoryChanged(InventoryChangeMode.Add);

        // The bakery's steam booster, bought from its panel.
        Cursor.SetSelection(bakery);
        PlayerLoopRunner.RunFrames(2);
        UpgradeButton booster = Menu.Instance.GetComponentsInChildren<UpgradeButton>().Single(b => b.UpgradeRecipeType() == RecipeType.UpgradeAddSteamBooster);
        booster.OnCursorPress();
        booster.OnCursorRelease();
        PlayerLoopRunner.RunFrames(2);
        Assert.NotNull(bakery.progressValueSteamBooster);
        float unboosted = bakery.productionMultiplier;

        // A connector on each roof, the pipe dragged from the plant to the bakery, and the plant's
        // connector set in its panel to send out.
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.SteamConnector));
        Click(6, 0, 2);
        Click(6, -6, 2);
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.SteamPipe));
        Drag(6, 0, 6, -6, 2);
        TownTests.SetToSend(BlockManager.Instance.GetBlock(plant.block.Position.Up.Up).overlayStructure);

        plant.inventory.AddItem(ItemType.Wood, 5);
        plant.inventory.AddItem(ItemType.Water, 5);
        plant.OnInventoryChanged(InventoryChangeMode.Add);
        PlayerLoopRunner.RunFrames(60 * 30);

        // The wood burnt, and the steam that came through fills the booster, which speeds the bakery.
        Assert.True(plant.inventory.Count(ItemType.Wood) < 5);
        Assert.True(bakery.productionModifierSteam > 0);
        Assert.True(bakery.productionMultiplier > unboosted);
        Assert.Empty(GameStart.errors);
    }

    // Water drawn at a well on a pond's shore, carried by a worker to a market, is sold to the
    // house beside it, whose water need (the house liquids category) it fills.
    [Fact]
    public void WaterDrawnAtAWellIsSoldByAMarketToAHouseThatNeedsIt()
    {
        StartDefaultGame();
        TownTests.DigPond();
        Building well = TownTests.Place(BuildingType.Well, -4, 6);
        Market market = TownTests.PlaceMarketAndLodgeOnARoad(out House lodge);
        Assert.True(Data.IsCategorySuppliedByMarketType(ItemType.FilterCategoryHouseLiquids, BuildingType.Market));
        PlayerLoopRunner.RunFrames(60 * 10);

        TownTests.OrderCarry(TownTests.SpawnWorker(0, 4), well, market, ItemType.Water);
        PlayerLoopRunner.RunFrames(60 * 60);

        Assert.True(lodge.CurrentAndMaxHappinessForSatisfactionCategory(ItemType.FilterCategoryHouseLiquids).current > 0);
        Assert.Empty(GameStart.errors);
    }

    // The steam train engine research unlocks the rail station and the engine. An engine built on
    // the rail at the station's fuel loader fills its water and fuel there, then runs on them.
    [Fact]
    public void ASteamTrainEngineBuiltAtARailStationRunsOnItsWaterAndFuel()
    {
        StartDefaultGame();
        ResearchTests.Learn(RecipeType.ResearchRailwayWooden);
        var engineId = EntityId.FromItemConveyor(ItemType.SteamTrainEngine);
        var stationId = EntityId.FromBuilding(BuildingType.RailStation);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(engineId));
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(stationId));
        ResearchTests.Learn(RecipeType.ResearchSteamTrainEngine);
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(engineId));
        Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(stationId));
        gm.AddToShared(ItemType.Plank, 40);
        gm.AddToShared(ItemType.Stone, 20);

        // A rail on the flat row z = -6, the station beside it holding water and wood, and a fuel
        // loader on the rail in front of the station.
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.RailWooden));
        Drag(2, -6, 8, -6);
        Building station = Build(BuildingType.RailStation, 5, -8);
        Assert.Equal(BuildingType.RailStation, station.type);
        station.inventory.AddItem(ItemType.Water, 10);
        station.inventory.AddItem(ItemType.Wood, 10);
        Cursor.AssignPrimaryActionFromObject(EntityId.FromStructure(StructureType.FuelLoader));
        Click(5, -6);

        Cursor.AssignPrimaryActionFromObject(engineId);
        Cursor.derivedPlacementDir = 1;
        Click(5, -6);
        RailCart engine = Assert.Single(AgentManager.Instance.railCarts);
        engine.OnGoButtonPressed();
        PlayerLoopRunner.RunFrames(60 * 3);

        Assert.True(station.inventory.Count(ItemType.Water) < 10);
        Assert.True(station.inventory.Count(ItemType.Wood) < 10);
        Assert.True(engine.occupiedNode.position.x > 6);
        Assert.True(engine.fuelProgressValues[ItemType.Water].currentValue > 0);
        Assert.True(engine.fuelProgressValues[ItemType.FilterFuel].currentValue > 0);
        Assert.Empty(GameStart.errors);
    }
}

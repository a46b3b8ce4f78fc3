using System.Linq;
using Xunit;
using static GameStart;

// Jobs 3 to 5: the magic buildings of the default hotbars' fourth row, each built from it after its
// research from the panel, doing its recipe's work.
public class MagicTests
{
    static GameManager gm => GameManager.Instance;

    // A default game with the building materials.
    static void StartGame()
    {
        StartDefaultGame();
        gm.AddToShared(ItemType.Plank, 40);
        gm.AddToShared(ItemType.Stone, 40);
    }

    // The fourth default hotbar row's slot of the building, then a click on the cell.
    static Building BuildFromHotbar(BuildingType type, int x, int z)
    {
        Menu.Instance.hotbarPanel.LoadConfigIndex(3);
        int slot = gm.hotbarConfigRecords[3].items.First(kv => kv.Value.Equals(EntityId.FromBuilding(type))).Key;
        Menu.Instance.hotbarPanel.ActivateHotbarNum(slot);
        Click(x, z);
        Building b = BlockManager.Instance.GetBlock(BlockManager.GetTerrainPos(x, z)).building;
        Assert.Equal(type, b.type);
        return b;
    }

    static void Give(Building b, ItemType t, int count)
    {
        b.inventory.AddItem(t, count);
        b.OnInventoryChanged(InventoryChangeMode.Add);
    }

    static readonly ItemType[] shards = { ItemType.FireShard, ItemType.WaterShard, ItemType.EarthShard, ItemType.AirShard };
    static readonly ItemType[] purified = { ItemType.PurifiedFire, ItemType.PurifiedWater, ItemType.PurifiedEarth, ItemType.PurifiedAir };

    static int Count(Building b, ItemType[] types) => types.Sum(b.inventory.Count);

    static BuildObjectAvailability Availability(BuildingType t) => UnlockManager.GetAvailability(EntityId.FromBuilding(t));

    // The crusher breaks a gem into a shard; the enchanted forge smelts it into a purified crystal
    // and enchants iron with fire, the enchanter brews a potion from water and a shard.
    [Fact]
    public void TheCrusherBreaksGemsIntoShardsForTheEnchantedForgeAndTheEnchanter()
    {
        StartGame();
        Assert.All(new[] { BuildingType.Crusher, BuildingType.EnchantedForge, BuildingType.Enchanter },
            t => Assert.Equal(BuildObjectAvailability.LockedByRequirements, Availability(t)));
        ResearchTests.Learn(RecipeType.ResearchMana, RecipeType.ResearchElementalism, RecipeType.ResearchManaPower);

        TownTests.Place(BuildingType.Lodge, 0, 6);
        Building crusher = BuildFromHotbar(BuildingType.Crusher, 6, 0);
        Building forge = BuildFromHotbar(BuildingType.EnchantedForge, -6, 0);
        Building enchanter = BuildFromHotbar(BuildingType.Enchanter, 0, -6);
        Give(crusher, ItemType.GemRed, 2);
        crusher.ModifyAssignedWorkers(1);
        forge.ModifyAssignedWorkers(1);
        enchanter.ModifyAssignedWorkers(1);
        RunUntil(() => Count(crusher, shards) >= 2);

        // The first shard goes to the forge, the second to the enchanter with water; iron plate
        // (a forge's item) and a fire crystal are handed to the forge.
        foreach (Building to in new[] { forge, enchanter })
        {
            ItemType shard = shards.First(s => crusher.inventory.Count(s) > 0);
            crusher.inventory.RemoveItem(shard, 1);
            Give(to, shard, 1);
        }
        Give(enchanter, ItemType.Water, 1);
        Give(forge, ItemType.IronPlate, 1);
        Give(forge, ItemType.PurifiedFire, 1);
        RunUntil(() => enchanter.inventory.Count(ItemType.HealthPotion) == 1 && forge.inventory.Count(ItemType.EnchantedIronPlate) == 1);

        Assert.Equal(1, forge.inventory.Count(ItemType.DepletedFire));
        Assert.Equal(0, Count(forge, shards));
        Assert.Equal(1, Count(forge, purified));
        Assert.Empty(GameStart.errors);
    }

    // Rechargers, each unlocked by its research, charge depleted crystals again.
    [Fact]
    public void TheRechargersChargeDepletedCrystalsAgain()
    {
        StartGame();
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, Availability(BuildingType.Recharger));
        ResearchTests.Learn(RecipeType.ResearchMana, RecipeType.ResearchManaPower);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, Availability(BuildingType.MegaRecharger));
        ResearchTests.Learn(RecipeType.ResearchMegaRecharger);

        Building recharger = BuildFromHotbar(BuildingType.Recharger, 6, 0);
        Building mega = BuildFromHotbar(BuildingType.MegaRecharger, -6, 0);
        Give(recharger, ItemType.DepletedFire, 1);
        Give(mega, ItemType.DepletedAir, 1);
        RunUntil(() => recharger.inventory.Count(ItemType.PurifiedFire) == 1 && mega.inventory.Count(ItemType.PurifiedAir) == 1);

        Assert.Equal(0, recharger.inventory.Count(ItemType.DepletedFire));
        Assert.Equal(0, mega.inventory.Count(ItemType.DepletedAir));
        Assert.Empty(GameStart.errors);
    }

    // The teleporter, after advanced elementalism, joins the four purified crystals into an omnistone.
    [Fact]
    public void TheTeleporterJoinsTheFourPurifiedCrystalsIntoAnOmnistone()
    {
        StartGame();
        ResearchTests.Learn(RecipeType.ResearchMana, RecipeType.ResearchElementalism);
        Assert.Equal(BuildObjectAvailability.LockedByRequirements, Availability(BuildingType.Teleporter));
        ResearchTests.Learn(RecipeType.ResearchElementalismAdvanced);

        TownTests.Place(BuildingType.Lodge, 0, 6);
        Building teleporter = BuildFromHotbar(BuildingType.Teleporter, 6, 0);
        foreach (ItemType t in purified)
        {
            Give(teleporter, t, 1);
        }
        teleporter.ModifyAssignedWorkers(1);
        RunUntil(() => teleporter.inventory.Count(ItemType.Omnistone) == 1);

        Assert.Equal(0, Count(teleporter, purified));
        Assert.Empty(GameStart.errors);
    }
}

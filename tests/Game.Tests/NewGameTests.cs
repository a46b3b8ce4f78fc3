using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The create-game menu's settings make a map (terrain, biomes, resources) and enter it.
public class NewGameTests
{
    internal static ListButton Item(List<InteractiveMenuElement> items, object loaded)
    {
        return items.OfType<ListButton>().First(b => loaded.Equals(b.loadedObject));
    }

    // A click on one of the menu's buttons, which the scene wires to the menu's handlers.
    static void Click(UnityEngine.UI.Button button)
    {
        button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }

    // Welcome > New Game > Advanced, then Starting map > Edit, the way the player gets there.
    internal static CreateGameMenu OpenRandomMapSettings()
    {
        GameStart.Run(10);
        BasicMenu basicMenu = Menu.Instance.basicMenu;
        basicMenu.ExecuteFunction(MenuFunction.NewGame);
        Assert.Equal(MenuFunction.CreateGameTopLevel, basicMenu.currentDisplayedMenu);
        basicMenu.ExecuteFunction(MenuFunction.CreateAdvanced);
        PlayerLoopRunner.RunFrames(5);
        CreateGameMenu menu = Menu.Instance.createGameMenu;
        Item(menu.categoryItems, CreateGameProperty.StartingMap).OnClick();
        Click(menu.editButton);
        return menu;
    }

    internal static void Choose(CreateGameMenu menu, CreateGameProperty category, object value)
    {
        Item(menu.categoryItems, category).OnClick();
        Item(menu.listItems, value).OnClick();
    }

    static int ResourceCount()
    {
        return TerrainManager.Instance.terrainDictionary.Values.Sum(c => c.resourceMap == null ? 0 : c.resourceMap.Count);
    }

    [Fact]
    public void TheCreateGameMenuMakesAMapFromItsSettingsAndEntersIt()
    {
        CreateGameMenu menu = OpenRandomMapSettings();
        Assert.Equal(GameState.MapEditor, GameManager.Instance.gameState);
        Choose(menu, CreateGameProperty.MapSize, MapSizeType.Small);
        PlayerLoopRunner.RunFrames(120);

        Click(menu.confirmButton);
        PlayerLoopRunner.RunFrames(60);

        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        Assert.False(menu.IsVisible());
        // A small map is 4 by 4 chunks, each with its heightmap, biome and resources.
        Assert.Equal(2, BlockManager.Instance.maxChunkRadius);
        Assert.Equal(16, TerrainManager.Instance.terrainDictionary.Count);
        Assert.NotNull(BlockManager.Instance.cachedMapGenSettings.primaryBiome);
        Assert.True(ResourceCount() > 0);
        Assert.Contains(BlockManager.Instance.blocks.Values, b => b.itemSource != null);
        Assert.Equal(1, BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void CreatingIsRefusedWhileThePreviewRegeneratesAndAMapWithoutBaseRegionGetsNoBase()
    {
        CreateGameMenu menu = OpenRandomMapSettings();
        Choose(menu, CreateGameProperty.AutoBase, "Off");
        PlayerLoopRunner.RunFrames(1);

        // The regeneration the change queued is still under way: the map is not finished.
        menu.OnConfirmButtonPressed();
        PlayerLoopRunner.RunFrames(1);
        Assert.Equal(GameState.MapEditor, GameManager.Instance.gameState);

        PlayerLoopRunner.RunFrames(120);
        menu.OnConfirmButtonPressed();
        PlayerLoopRunner.RunFrames(60);
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        Assert.Equal(0, BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base));
        Assert.Empty(GameStart.errors);
    }

    internal static void TypeNumber(CreateGameMenu menu, CreateGameProperty category, int value)
    {
        Item(menu.categoryItems, category).OnClick();
        TextElement field = menu.listItems.OfType<TextElement>().Single();
        field.inputField.text = value.ToString();
        field.inputField.onEndEdit.Invoke(value.ToString());
        PlayerLoopRunner.RunFrames(120);
    }

    // The heights and resources of the whole map, in a fixed order.
    static string Layout()
    {
        return string.Join(";", TerrainManager.Instance.terrainDictionary.OrderBy(kv => kv.Key.x).ThenBy(kv => kv.Key.z).Select(kv =>
            string.Join(",", kv.Value.heightmapCondensed.Cast<byte>())
            + "|" + string.Join(",", kv.Value.resourceMap.OrderBy(r => r.Key.x).ThenBy(r => r.Key.z).Select(r => r.Key.x + " " + r.Key.z + " " + r.Value))));
    }

    [Fact]
    public void TheTypedSeedMakesTheSameTerrainAndResourcesInThePreviewAndTheGame()
    {
        CreateGameMenu menu = OpenRandomMapSettings();
        TypeNumber(menu, CreateGameProperty.RandomSeed, 12345);
        Assert.Equal(12345, BlockManager.Instance.randomSeed);
        string first = Layout();
        Assert.Contains("Stone", first);

        TypeNumber(menu, CreateGameProperty.RandomSeed, 777);
        Assert.NotEqual(first, Layout());
        // Randomize draws a new seed, shows it in full and makes the map from it.
        menu.listItems.OfType<LabelButton>().Single().OnClick();
        PlayerLoopRunner.RunFrames(120);
        int drawn = GameManager.Instance.specifiedRandomSeed;
        Assert.NotEqual(0, drawn);
        Assert.Equal(drawn, BlockManager.Instance.randomSeed);
        Assert.Equal(drawn.ToString(), menu.listItems.OfType<TextElement>().Single().inputField.text);
        TypeNumber(menu, CreateGameProperty.RandomSeed, 12345);
        Assert.Equal(first, Layout());

        menu.OnConfirmButtonPressed();
        PlayerLoopRunner.RunFrames(60);
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        Assert.Equal(first, Layout());
        Assert.Empty(GameStart.errors);
    }

    // Ground heights of the cells within 8 of the origin, and of a chunk far from it.
    static string StartHeights()
    {
        return string.Join(",", Enumerable.Range(-8, 16).SelectMany(x => Enumerable.Range(-8, 16).Select(z => TerrainManager.MinBlockYForGlobalCoord(x, z))));
    }

    static byte[] FarHeights() => TerrainManager.Instance.terrainDictionary[new Coord(2, 2)].heightmapCondensed.Cast<byte>().ToArray();

    [Fact]
    public void ThePrimaryBiomeMakesTheStartAndTheAvailableBiomesTheRestOfTheMap()
    {
        CreateGameMenu menu = OpenRandomMapSettings();
        Choose(menu, CreateGameProperty.FlattenOrigin, "Off");
        PlayerLoopRunner.RunFrames(120);
        string start = StartHeights();
        byte[] farWithAll = FarHeights();

        // None: the primary biome makes the whole map, so only the far ground changes.
        Choose(menu, CreateGameProperty.AvailableBiomes, "None");
        PlayerLoopRunner.RunFrames(120);
        Assert.Equal(start, StartHeights());
        Assert.NotEqual(farWithAll, FarHeights());

        // Super flat alone: the far ground is nowhere above the sea.
        Item(menu.listItems, Data.Instance.biomeTemplateCache[6]).OnClick();
        PlayerLoopRunner.RunFrames(120);
        Assert.Equal(start, StartHeights());
        Assert.All(FarHeights(), h => Assert.True(h - TerrainManager.HeightByteOffset <= Data.seaLevel));

        // Another primary biome changes the start.
        Choose(menu, CreateGameProperty.Biome, Data.Instance.biomeTemplateCache[1]);
        PlayerLoopRunner.RunFrames(120);
        Assert.NotEqual(start, StartHeights());
        Assert.Empty(GameStart.errors);
    }

    static int HiddenOfType(System.Func<BuildingType, bool> match) => BlockManager.Instance.hiddenBuildings.Values.Count(b => match(b.type));

    static bool IsTemple(BuildingType t) => t >= BuildingType.FireTemple && t <= BuildingType.AirTemple;

    [Fact]
    public void TradingPostsPerChunkAndTemplesWaitHiddenUntilTheirChunkIsOwned()
    {
        CreateGameMenu menu = OpenRandomMapSettings();
        TypeNumber(menu, CreateGameProperty.NumTradingPosts, 0);
        Assert.Equal(0, HiddenOfType(t => t == BuildingType.TradingPost));
        Assert.Equal(4, HiddenOfType(IsTemple));

        // At 100% each of the 36 chunks of the medium map but the four around the origin holds a
        // temple or a trading post.
        TypeNumber(menu, CreateGameProperty.NumTradingPosts, 100);
        Assert.Equal(28, HiddenOfType(t => t == BuildingType.TradingPost));
        Assert.Equal(4, HiddenOfType(IsTemple));

        // Those on the 16 owned chunks are placed, belonging to no player; the rest stay hidden.
        menu.OnConfirmButtonPressed();
        PlayerLoopRunner.RunFrames(60);
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        Assert.Equal(20, HiddenOfType(t => true));
        Assert.All(BlockManager.Instance.hiddenBuildings.Keys, c => Assert.False(TerrainManager.HasPurchased(c.x, c.z)));
        HashSet<Building> tradingPosts = BuildingManager.Instance.buildings.GetList(BuildingType.TradingPost);
        Assert.Equal(12, tradingPosts.Count + 4 - HiddenOfType(IsTemple));
        Assert.All(tradingPosts, b => Assert.True(b.isNPC && TerrainManager.HasPurchased(b.block.Position.x, b.block.Position.z)));
        Assert.Equal(0, BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.TradingPost));
        Assert.Empty(GameStart.errors);
    }

    // Resources > the preset drop-down: each of its five presets loads the configuration it names,
    // and the mineral focus puts ore on the map.
    [Fact]
    public void TheResourcesCategoryOpensAndEachPresetLoadsTheConfigurationItNames()
    {
        CreateGameMenu menu = OpenRandomMapSettings();
        Item(menu.categoryItems, CreateGameProperty.Resources).OnClick();
        string[] presets = { "ResourcesDefault", "ResourcesSparse", "ResourcesPlentiful", "ResourcesConcentrated", "ResourcesMineralFocus" };
        foreach (string preset in presets)
        {
            menu.listItems.OfType<ListButton>().First().OnClick();
            Menu.Instance.popupMenu.listItems.OfType<LabelButton>().First(b => b.label.text == TextDisplay.Text(preset)).OnClick();
            Assert.Equal(TextDisplay.Text(preset), menu.listItems.OfType<ListButton>().First().buttonText.text);
        }
        PlayerLoopRunner.RunFrames(120);
        Assert.Contains("IronOre", Layout());
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AMapPresetChosenFromTheLoadListRemakesTheMap()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateAdvanced);
        PlayerLoopRunner.RunFrames(5);
        CreateGameMenu menu = Menu.Instance.createGameMenu;
        Item(menu.categoryItems, CreateGameProperty.StartingMap).OnClick();
        string before = Layout();

        // Starting map > Load lists the built-in presets; the player picks Flat.
        menu.OnLoadButtonPressed();
        FileMenu fileMenu = Menu.Instance.fileMenu;
        fileMenu.listItems.OfType<ListButton>().First(b => b.loadedObject is MapGenSettings m && m.localizationKey == "MapGenFlat").OnClick();
        fileMenu.OnActionButtonPressed();
        Assert.False(fileMenu.IsVisible());
        Assert.True(menu.IsVisible());
        PlayerLoopRunner.RunFrames(120);
        Assert.NotEqual(before, Layout());

        menu.OnConfirmButtonPressed();
        PlayerLoopRunner.RunFrames(60);
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        Assert.Equal("MapGenFlat", BlockManager.Instance.cachedMapGenSettings.localizationKey);
        Assert.Equal(Data.Instance.biomeTemplateCache[6].genFunction.displayName, BlockManager.Instance.cachedMapGenSettings.primaryBiome.genFunction.displayName);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void AStartingMapThatFailsToLoadLeavesTheRandomMapChosen()
    {
        GameStart.Run(10);
        System.IO.File.WriteAllText(System.IO.Path.Combine(FileManager.GetPersistentLocalDirectory(FileType.StartingMap), "Broken.sav"), "not a map");
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateAdvanced);
        PlayerLoopRunner.RunFrames(5);
        CreateGameMenu menu = Menu.Instance.createGameMenu;
        Item(menu.categoryItems, CreateGameProperty.StartingMap).OnClick();

        // Starting map > Load, file type Starting Map, source Local Files, the damaged file, Load;
        // the error is dismissed.
        menu.OnLoadButtonPressed();
        FileMenu fileMenu = Menu.Instance.fileMenu;
        fileMenu.OnFileTypeButtonPressed();
        Menu.Instance.popupMenu.listItems.OfType<LabelButton>().First(b => FileType.StartingMap.Equals(b.loadedObject)).OnClick();
        fileMenu.OnSourceButtonPressed();
        Menu.Instance.popupMenu.listItems.OfType<LabelButton>().First(b => FileSource.LocalFiles.Equals(b.loadedObject)).OnClick();
        fileMenu.listItems.OfType<ListButton>().First(b => b.buttonText.text == "Broken").OnClick();
        fileMenu.OnActionButtonPressed();
        SaveLoadTests.RunFramesUntil(() => Menu.Instance.modalMessagePanel.buttonGrid.gameObject.activeSelf);
        Menu.Instance.modalMessagePanel.buttonGrid.GetComponentInChildren<BasicMenuListItem>().OnClick();

        // The map stays random, so it can still be edited.
        Assert.True(menu.editButton.interactable);
    }
}

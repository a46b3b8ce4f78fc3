using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 2: the create-game menu's settings make a map (terrain, biomes, resources) and enter it.
public class NewGameTests
{
    static ListButton Item(List<InteractiveMenuElement> items, object loaded)
    {
        return items.OfType<ListButton>().First(b => loaded.Equals(b.loadedObject));
    }

    // A click on one of the menu's buttons, which the scene wires to the menu's handlers.
    static void Click(UnityEngine.UI.Button button)
    {
        button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }

    // Welcome > New Game > Advanced, then Starting map > Edit, the way the player gets there.
    static CreateGameMenu OpenRandomMapSettings()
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

    static void Choose(CreateGameMenu menu, CreateGameProperty category, object value)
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

    static void TypeSeed(CreateGameMenu menu, int seed)
    {
        Item(menu.categoryItems, CreateGameProperty.RandomSeed).OnClick();
        TextElement field = menu.listItems.OfType<TextElement>().Single();
        field.inputField.text = seed.ToString();
        field.inputField.onEndEdit.Invoke(seed.ToString());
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
        TypeSeed(menu, 12345);
        Assert.Equal(12345, BlockManager.Instance.randomSeed);
        string first = Layout();
        Assert.Contains("Stone", first);

        TypeSeed(menu, 777);
        Assert.NotEqual(first, Layout());
        TypeSeed(menu, 12345);
        Assert.Equal(first, Layout());

        menu.OnConfirmButtonPressed();
        PlayerLoopRunner.RunFrames(60);
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        Assert.Equal(first, Layout());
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
}

/*
 * These tests open the in-game rule and victory editors through the menu functions, then click
 * their category and list rows and type values into their text rows. They check that the running
 * game reads the edited rules: what a crate costs, whether it can be placed, recipe times, the
 * global production multiplier, a building's recipes and the victory goals. Row finds a row by the
 * object it was loaded with. Type sets a text row's value and fires its end-of-edit event, which
 * is when the menu applies the value. Each test builds a fresh game and ends by asserting that
 * GameStart.errors is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Edit rules, victory conditions and object properties from the in-game editor menu.
public class EditRulesTests
{
    /// <summary>
    /// The Crate building's id, shared by the crate tests and CrateWoodCharged.
    /// </summary>
    static readonly EntityId crate = EntityId.FromBuilding(BuildingType.Crate);

    static ListButton Row(IEnumerable<InteractiveMenuElement> items, object loaded)
    {
        // Matches by loaded.Equals, so an enum, an EntityId or a string such as "Off" finds its
        // row by value. First throws when no row was loaded with that object.
        return (ListButton)items.First(e => e is ListButton b && loaded.Equals(b.loadedObject));
    }

    static void Type(TextElement row, string text)
    {
        // The text is set first, then onEndEdit is invoked with the same text, as if the user had
        // finished typing. The menu applies the value in response to that event.
        row.inputField.text = text;
        row.inputField.onEndEdit.Invoke(text);
    }

    static EditRulesMenu StartAndOpenCrateProperty(CreateGameProperty property)
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        // The editor is opened on the Buildings rule set, then on the Crate, then on the requested
        // property of the Crate.
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.EditRules);
        EditRulesMenu menu = Menu.Instance.editRulesMenu;
        Row(menu.categoryItems, CreateGameProperty.RuleSetBuildings).OnClick();
        Row(menu.listItems, crate).OnClick();
        Row(menu.categoryItems, property).OnClick();
        return menu;
    }

    /// <summary>
    /// Puts the crate on the cursor and recomputes the build cost, so each call reflects the rules
    /// as they stand at that moment.
    /// </summary>
    static int CrateWoodCharged()
    {
        CustomCursor.Instance.TrySetCursor(crate);
        CursorAction action = CustomCursor.Instance.primaryAction;
        action.CalcTotalBuildCost();
        return action.totalBuildCost.Count(ItemType.Wood);
    }

    [Fact]
    public void RuleAndVictoryEditsChangeWhatTheGameChargesAllowsAndCountsAsVictory()
    {
        EditRulesMenu menu = StartAndOpenCrateProperty(CreateGameProperty.ObjectPropertyCost);
        // With no edits, a crate costs 2 wood.
        Assert.Equal(2, CrateWoodCharged());

        // The first text row of the cost list holds the wood amount, as the 7 charged afterwards
        // shows.
        Type((TextElement)menu.listItems.First(e => e is TextElement), "7");
        Assert.Equal(7, CrateWoodCharged());

        Row(menu.categoryItems, CreateGameProperty.ObjectPropertyEnabled).OnClick();
        // With the crate turned off, the cursor refuses it, and cursorBuildingType stays None.
        Row(menu.listItems, "Off").OnClick();
        CustomCursor.Instance.TrySetCursor(crate);
        Assert.Equal(BuildingType.None, CustomCursor.Instance.cursorBuildingType);
        menu.BackFromRoot();

        GameManager gm = GameManager.Instance;
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.EditVictoryConditions);
        EditVictoryConditionsMenu victoryMenu = Menu.Instance.editVictoryConditionsMenu;
        Row(victoryMenu.categoryItems, CreateGameProperty.VictoryConditionTechLevel).OnClick();
        // Before the edit, the tech level goal is not met, so the game stays InGame.
        gm.TryConfirmVictory();
        Assert.Equal(GameState.InGame, gm.gameState);
        // A required tech level of 0 is met at once. After leaving the editor, the next confirm
        // ends the game in Victory within two frames.
        Type((TextElement)victoryMenu.listItems.Single(), "0");
        victoryMenu.BackFromRoot();
        gm.TryConfirmVictory();
        PlayerLoopRunner.RunFrames(2);

        Assert.Equal(GameState.Victory, gm.gameState);
        Assert.Empty(GameStart.errors);
    }

    // Back at the root of either in-game editor returns to the game menu's editor functions; the
    // game goes on.
    [Fact]
    public void BackFromTheEditorsRootShowsTheEditorMenuAndTheGameGoesOn()
    {
        StartAndOpenCrateProperty(CreateGameProperty.ObjectPropertyCost).BackFromRoot();
        BasicMenu basicMenu = Menu.Instance.basicMenu;
        // Leaving the root of the rules editor shows the game menu's Editor functions.
        Assert.Equal(MenuFunction.Editor, basicMenu.currentDisplayedMenu);

        basicMenu.ExecuteFunction(MenuFunction.EditVictoryConditions);
        Menu.Instance.editVictoryConditionsMenu.BackFromRoot();
        PlayerLoopRunner.RunFrames(2);
        Assert.Equal(MenuFunction.Editor, basicMenu.currentDisplayedMenu);
        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        // The game is untouched: it still has its one completed base.
        Assert.Equal(1, BuildingManager.Instance.NumPlayerCompletedBuildingsOfType(BuildingType.Base));
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void ResetFromTheRowPopupBringsBackTheDefaultAndRemovingEveryCostRowMakesItFree()
    {
        EditRulesMenu menu = StartAndOpenCrateProperty(CreateGameProperty.ObjectPropertyCost);
        TextElement row = (TextElement)menu.listItems.First(e => e is TextElement);
        Type(row, "7");
        // The second value replaces the first rather than adding to it, so the crate costs 4 wood.
        Type(row, "4");
        Assert.Equal(4, CrateWoodCharged());

        row.OnSecondaryClick();
        // The last button in the row's popup removes the cost row. The crate is then free, but the
        // property still counts as modified, so the default 2 is not brought back.
        Menu.Instance.popupMenu.listItems.OfType<LabelButton>().Last().OnClick();
        Assert.Equal(0, CrateWoodCharged());
        Assert.True(GameManager.Instance.ruleSet.GetCurrentOverride(crate).IsPropertyModified(CreateGameProperty.ObjectPropertyCost));

        Row(menu.categoryItems, CreateGameProperty.ObjectPropertyCost).OnSecondaryClick();
        // The first button in the category row's popup resets the whole property, which brings
        // back the default cost of 2 wood.
        Menu.Instance.popupMenu.listItems.OfType<LabelButton>().First().OnClick();
        Assert.Equal(2, CrateWoodCharged());
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void VictoryLevelsAreClampedAndTextThatIsNoNumberDropsTheRequirement()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.EditVictoryConditions);
        EditVictoryConditionsMenu menu = Menu.Instance.editVictoryConditionsMenu;
        VictoryConditions conditions = GameManager.Instance.victoryConditions;
        CreateGameCategoryItem techLevel = (CreateGameCategoryItem)Row(menu.categoryItems, CreateGameProperty.VictoryConditionTechLevel);
        techLevel.OnClick();

        // A tech level of 15 is clamped to 10, both in the conditions and on the category row's
        // label.
        Type((TextElement)menu.listItems.Single(), "15");
        Assert.Equal(10, conditions.techLevelRequirement.requiredLevel);
        Assert.Equal("10", techLevel.valueLabel.text);

        // Text that is not a number removes the tech level requirement entirely. The conditions
        // then report not met.
        Type((TextElement)menu.listItems.Single(), "none");
        Assert.Null(conditions.techLevelRequirement);
        Assert.False(conditions.IsMet());
        Assert.Empty(GameStart.errors);
    }

    // New Game > Custom > Victory conditions > Edit: a goal typed before the game starts is the
    // game's goal.
    [Fact]
    public void AVictoryGoalSetInTheCreateMenuIsTheNewGamesGoal()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.NewGame);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateAdvanced);
        PlayerLoopRunner.RunFrames(5);
        CreateGameMenu createMenu = Menu.Instance.createGameMenu;
        Row(createMenu.categoryItems, CreateGameProperty.VictoryConditions).OnClick();
        // The victory editor is reached from the create menu, before any game exists. The goal is
        // set there, and after the wait the confirm button starts the game.
        createMenu.editButton.onClick.Invoke();
        EditVictoryConditionsMenu menu = Menu.Instance.editVictoryConditionsMenu;
        Row(menu.categoryItems, CreateGameProperty.VictoryConditionBaseLevel).OnClick();
        Type((TextElement)menu.listItems.Single(), "3");
        menu.BackFromRoot();
        PlayerLoopRunner.RunFrames(120);
        createMenu.confirmButton.onClick.Invoke();
        PlayerLoopRunner.RunFrames(60);

        Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
        // The new game keeps the base level goal of 3 that was typed in the create menu.
        Assert.Equal(3, GameManager.Instance.victoryConditions.minBaseLevels.requiredLevel);
        Assert.Empty(GameStart.errors);
    }

    [Fact]
    public void RecipeTimeGlobalMultiplierAndABuildingsTickedRecipesReachTheGame()
    {
        EditRulesMenu menu = StartAndOpenCrateProperty(CreateGameProperty.ObjectPropertyName);
        // The crate's Name property only serves to enter the editor. The back button climbs one
        // level, up to the rule set categories.
        menu.backButton.onClick.Invoke();
        Row(menu.categoryItems, CreateGameProperty.RuleSetRecipes).OnClick();
        Row(menu.listItems, EntityId.FromRecipe(RecipeType.SawPlank)).OnClick();
        Row(menu.categoryItems, CreateGameProperty.ObjectPropertyProductionTime).OnClick();
        Type(menu.listItems.OfType<TextElement>().Single(), "9");
        // The recipe's crafting time reads 9, the value typed into its production time row.
        Assert.Equal(9f, Crafting.GetRecipe(RecipeType.SawPlank).craftingTime);

        menu.backButton.onClick.Invoke();
        Row(menu.categoryItems, CreateGameProperty.GlobalRules).OnClick();
        Row(menu.categoryItems, CreateGameProperty.OverallProductionMultiplier).OnClick();
        Type(menu.listItems.OfType<TextElement>().Single(), "150");
        // The multiplier is typed as a percentage: "150" becomes 1.5.
        Assert.Equal(1.5f, Crafting.globalProductionMultiplier);

        menu.backButton.onClick.Invoke();
        Row(menu.categoryItems, CreateGameProperty.RuleSetBuildings).OnClick();
        Row(menu.listItems, EntityId.FromBuilding(BuildingType.Farm)).OnClick();
        Row(menu.categoryItems, CreateGameProperty.ObjectPropertyPotentialRecipes).OnClick();
        // The Farm starts with FarmGrain ticked. Clicking SawPlank adds it after FarmGrain rather
        // than replacing it.
        Assert.True(Row(menu.listItems, RecipeType.FarmGrain).isSelected);
        Row(menu.listItems, RecipeType.SawPlank).OnClick();
        Assert.Equal(new[] { RecipeType.FarmGrain, RecipeType.SawPlank }, Crafting.PotentialRecipeTypesForBuilding(BuildingType.Farm));
        Assert.Empty(GameStart.errors);
    }

    // The rules menu refreshes every house after an item's satisfaction category changes; a game
    // without a lodge yet has an empty lodge set to walk.
    [Fact]
    public void ASatisfactionCategoryEditReachesTheGameBeforeAnyLodgeIsBuilt()
    {
        GameStart.Run(10);
        Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateDefault);
        PlayerLoopRunner.RunFrames(60);
        GameManager gm = GameManager.Instance;

        // The override is set directly, without the menu. RefreshRuleEffects is then called for
        // that one property, which is the step that walks the houses and must cope with an empty
        // lodge set.
        gm.ruleSet.GetOrCreateOverride(EntityId.FromItem(ItemType.Bread)).SetEntityRule(CreateGameProperty.ObjectPropertySatisfactionCategory, (int)ItemType.None);
        gm.RefreshRuleEffects(false, CreateGameProperty.ObjectPropertySatisfactionCategory);

        Assert.Equal(ItemType.None, gm.ruleSet.DerivedSatisfactionCategory(EntityId.FromItem(ItemType.Bread)));
        Assert.Empty(GameStart.errors);
    }
}

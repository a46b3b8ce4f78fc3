using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;



/// <summary>
/// The research list. It is rebuilt lazily through three stale flags that cascade: a stale cache
/// forces a layout update, and a layout update forces a status update.
/// </summary>
public class ResearchPanel : MenuListPanel
{
    private List<RecipeType> availableResearch;
    private List<RecipeType> lockedResearch;
    /// <summary>
    /// Lists indexed by required level minus one. Each outer list holds ten buckets.
    /// </summary>
    private List<List<RecipeType>> baseLockedResearch;
    private List<List<RecipeType>> techLockedResearch;
    private List<RecipeType> infiniteResearch;
    private List<RecipeType> completedResearch;

    private Dictionary<RecipeType, ResearchListItem> researchListItemDictionary;
    private Dictionary<ItemType, PlayerInventoryItem> researchPointItemDictionary;
    private Dictionary<string, SpacerLabel> headers;
    
    public GameObject researchPointItemPrefab;
    public LayoutGroup researchPointGroup;
    
    public bool isStatusStale;
    public bool isLayoutStale;  
    /// <summary>
    /// Set when completion state changes outside the normal flow, such as the creative toggle. The
    /// whole list is then rebuilt on the next frame.
    /// </summary>
    public bool isListItemCacheStale; // Is the entire cached list stale and should be recreated
    
    
    protected void Update()
    {
        // Polled every frame, but it does work only when a flag is set.
        UpdateDisplay();
    }


    public void UpdateDisplay()
    {
        if (researchListItemDictionary == null || isListItemCacheStale == true)
        {
            ResetListItemCache();
            isLayoutStale = true;
            isStatusStale = true;
        }
       
        if (isLayoutStale == true)
        {
            // A layout rebuild scrolls back to the top.
            listScrollRect.verticalNormalizedPosition = 1;
            listScrollRect.normalizedPosition = new Vector2(0, 1);
            UpdateLayout();            
            isStatusStale = true;       // Layout refresh also requires a status update for correct item hiding            
        }

        if (isStatusStale == true)
        {
            UpdateResearchPointDisplay();
            foreach (KeyValuePair<RecipeType, ResearchListItem> pair in researchListItemDictionary)
            {
                pair.Value.UpdateStatusDisplay();
            }
            // Cleared only after the research points and every row are refreshed.
            isStatusStale = false;
        }
    }


    public override void Show()
    {
        base.Show();

        if (researchPointItemDictionary == null)
        {
            CreateResearchPointItems();
        }

        UpdateDisplay();
        TutorialManager.Instance.OnDisplayedResearchPanel();
        Menu.Instance.buildActionPanel.CalcTutorialHighlightState();
        Menu.Instance.buildActionPanel.ClearResearchAlert();
    }


    // The few static research points items we have for the exchange
    private void CreateResearchPointItems()
    {
        // Created once because our interaction behavior is unique and the item doesn't need to regenerate often
        researchPointItemDictionary = new Dictionary<ItemType, PlayerInventoryItem>();    
        
        AddResearchPointItem(ItemType.ResearchPointsGeneral);
        AddResearchPointItem(ItemType.ResearchPointsIndustry);
        AddResearchPointItem(ItemType.ResearchPointsNature);
        AddResearchPointItem(ItemType.ResearchPointsMagic);
        AddResearchPointItem(ItemType.ResearchPointsFire);
        AddResearchPointItem(ItemType.ResearchPointsWater);
        AddResearchPointItem(ItemType.ResearchPointsEarth);
        AddResearchPointItem(ItemType.ResearchPointsAir);        
        AddResearchPointItem(ItemType.Star);
    }

    private void AddResearchPointItem(ItemType t)
    {
        PlayerInventoryItem item = AddItem<PlayerInventoryItem>(researchPointItemPrefab, researchPointGroup.transform);
        researchPointItemDictionary[t] = item;
        // Starts at zero; a point item is shown only once the player has held at least one.
        item.LoadEntityCount(EntityId.FromItem(t), 0);
        item.itemTooltipStyle = ItemTooltipStyle.Full;
    }

    // Update the current and maximum values of research point exchange items
    private void UpdateResearchPointDisplay()
    {
        foreach (KeyValuePair<ItemType, PlayerInventoryItem> pair in researchPointItemDictionary)
        {
            int amt = (GameManager.Instance._playerInventory.Count(pair.Key));
            // Only show once they have gotten their first one
            if (amt>0)
            {
                // An item is never hidden again once shown, even if the count drops back to zero.
                pair.Value.gameObject.SetActive(true);
            }
            TextDisplay.SetLocalizedNumber(pair.Value.textMeshProLabel, amt);
        }
    }

    private void ResetListItemCache()
    {               // using a dictionary for a cache, not really the reason you use a hashtable...

        if (researchListItemDictionary==null)
        {            
            // Keys use RecipeEqualityComparer rather than default equality.
            researchListItemDictionary = new Dictionary<RecipeType, ResearchListItem>(new RecipeEqualityComparer());
        }
        else
        {
            foreach(KeyValuePair <RecipeType, ResearchListItem> pair in researchListItemDictionary)
            {
                pair.Value.gameObject.SetActive(false);
            }
        }

        if (headers == null)
        {
            headers = new Dictionary<string, SpacerLabel>();
        }
        else
        {
            // Just put these in the pool
            foreach (KeyValuePair<string, SpacerLabel> pair in headers)
            {
                pair.Value.gameObject.SetActive(false);
            }            
        }

        if (listItems==null)
        {
            listItems = new List<InteractiveMenuElement>();
        }


        // Reset flags
        isListItemCacheStale = false;
    }


    // Regenerates the various lists so they can be sorted into headers based on current state.
    // This accomplishes a few things: sorting available items at the top, sorting by sublistitem categories
    public void CalculateResearchCategories()
    {
        // Status Lists
        availableResearch = GameUtility.ClearOrConfirm<RecipeType>(availableResearch);
        lockedResearch = GameUtility.ClearOrConfirm<RecipeType>(lockedResearch);
        baseLockedResearch = GameUtility.ClearOrConfirm<List<RecipeType>>(baseLockedResearch);
        techLockedResearch = GameUtility.ClearOrConfirm<List<RecipeType>>(techLockedResearch);
        completedResearch = GameUtility.ClearOrConfirm<RecipeType>(completedResearch);
        infiniteResearch = GameUtility.ClearOrConfirm<RecipeType>(infiniteResearch);

        
        // The number of research items that can be locked due to required base and tech levels is larger than most independent lists
        // but the contents of each are much smaller, so we need to take a larger number of independent sublists
        for (int i = 0; i < 10; i++)
        {
            baseLockedResearch.Add(new List<RecipeType>());
        }

        for (int i = 0; i < 10; i++)
        {
            techLockedResearch.Add(new List<RecipeType>());
        }

        // Just sorting into categories here, not affecting research    
        
        foreach(EntityId id in Crafting.displayCategories[BuildCategoryType.Research])
        {
            if (id.TryAsRecipe(out RecipeType researchRecipe))
            {
                BuildObjectAvailability availability = UnlockManager.GetRecipeAvailability(researchRecipe);
                if (availability == BuildObjectAvailability.Available)
                {
                    availableResearch.Add(researchRecipe);
                }
                else if (availability == BuildObjectAvailability.Completed)
                {
                    completedResearch.Add(researchRecipe);
                }
                else if (Recipe.IsInfiniteResearch(researchRecipe))
                {
                    // Enable the infinite line if it is available, OR if it has a time gate requirement from base or tech levels                    
                    if (availability == BuildObjectAvailability.Available || availability == BuildObjectAvailability.LockedByRequirements)
                    {
                        infiniteResearch.Add(researchRecipe);
                    }
                }
                else if (availability == BuildObjectAvailability.LockedByRequirements) // Locked without an unlock, requires more levels
                {
                    // We need our list of recipeType requirements so we can tell whether this was locked by level or tech
                    // We need to know individual requirements here and we can't use MeetsRequirements()
                    // as it would just obviously return false. We plan to let time unlock them if at all                   
                    
                    int techLevel = Research.DerivedMinTechLevel(EntityId.FromRecipe(researchRecipe));
                    int baseLevel = Research.DerivedMinBaseLevel(EntityId.FromRecipe(researchRecipe));

                    // NOTE: use indicies here not amounts, basically subtracting 1. The research evaluation should accept 0+
                    int baseIndex = baseLevel - 1;
                    int techIndex = techLevel - 1;


                    // Recipe is locked
                    if (GameManager.Instance.baseLevel >= baseLevel && GameManager.Instance.numTechLevelsGained >= techIndex)
                    {
                        // The level requirements are fine but there is no unlock for the building
                        lockedResearch.Add(researchRecipe);
                    }
                    else
                    {
                        // Show it in locked lists sorted by level, base first
                        if (baseIndex > 0 && baseIndex < baseLockedResearch.Count)
                        {
                            baseLockedResearch[baseIndex].Add(researchRecipe);
                        }
                        else if (techIndex > 0 && techIndex < techLockedResearch.Count)
                        {
                            techLockedResearch[techIndex].Add(researchRecipe);
                        }
                    }
                    
                }
                else
                {
                    // Hard locked, could be a special reward that hasn't been awarded or something else
                    if (researchListItemDictionary.TryGetValue(researchRecipe, out ResearchListItem item))
                    {
                        item.gameObject.SetActive(false);
                    }
                }
            }
        }
    }


    // This is a pure cache, no positional stuff here. Items are placed after assessment
    private ResearchListItem GetOrCreateItem(RecipeType researchType)
    {
        ResearchListItem buttonItem;
        if (researchListItemDictionary.TryGetValue(researchType, out buttonItem))            
        {
            return buttonItem;
        }

        // Only a cache miss creates a row, so each research type has at most one row for the
        // panel's lifetime.
        ListButton button = GetListButton();
        buttonItem = button.GetComponent<ResearchListItem>();
        buttonItem.LoadResearch(researchType);
                
        // We *could* disable the selectability of locked research, but I actually like that it can be selected and produces a message that says it can't be afforded. We still must tell the service buildings to treat it as locked though

        listItems.Add(button);
        researchListItemDictionary[researchType] = buttonItem;
        return buttonItem;
    }
    

    private void TryRenameHeader(string headerKey, string localizedHeader)
    {
        if (headers.TryGetValue(headerKey, out SpacerLabel spacer))
        {
            spacer.textLabel.text = localizedHeader;
        }
    }


    private void TryAddHeader(string headerKey,  bool append = false)
    {
        if (!headers.TryGetValue(headerKey, out SpacerLabel spacer))
        {
            spacer = AddSpacer(TextDisplay.Text(headerKey));
            headers[headerKey] = spacer;
        }
        spacer.gameObject.SetActive(true);
        // The key is localized here, and then TryRenameHeader overwrites the text for level
        // headers.
        spacer.textLabel.text = TextDisplay.Text(headerKey);
        if (!append)
        {
            // In append mode the header keeps its place, so the locked-but-affordable rows join
            // the available group under one heading.
            spacer.transform.SetAsLastSibling();
        }
    }

    // Populate a specific header from a category list
    private void TryShowCategory(List<RecipeType> researchList, string headerKey, bool append = false)
    {
        // If header is populated, ensure it exists.
        if (researchList.Count > 0)
        {
            TryAddHeader(headerKey, append);

            foreach (RecipeType r in researchList)
            {
                ResearchListItem item = GetOrCreateItem(r);
                item.gameObject.SetActive(true);
                item.Refresh();         // Need to refresh it when it is newly tied to a recipe type, though we don't use the lock here, it will refresh current research levels and displays
                // Moving rows to the end in call order sets the final on-screen order by category.
                item.transform.SetAsLastSibling();
            }            
        }
        else
        {
            // If we don't have any displays, ensure the header is disabled. It's fine, it's cached.            
            if (headers.TryGetValue(headerKey, out SpacerLabel spacer))
            {
                spacer.gameObject.SetActive(false);
            }
        }
        
    }

    public void UpdateLayout()
    {
        CalculateResearchCategories();

        TryShowCategory(availableResearch, "MenuAvailableRecipes");
        // Shares the available header key and appends, so these rows follow the available ones
        // with no second header.
        TryShowCategory(lockedResearch, "MenuAvailableRecipes", true); // Sort all available things to the top

        for (int i = 0; i < baseLockedResearch.Count; i++)
        {
            List<RecipeType> list = baseLockedResearch[i];
            int level = i + 1;
            string headerKey = "MenuLockedRecipes" + level;
            TryShowCategory(list, headerKey);
            
            // The text never changes, we use magic to structure it so localization would work
            string headerValue = TextDisplay.LeveledBuildingLabel(BuildingType.Base, level); // ie: Base Level 3
            TryRenameHeader(headerKey, headerValue);

        }

        for (int i = 0; i < techLockedResearch.Count; i++)
        {
            List<RecipeType> list = techLockedResearch[i];
            int level = i + 1;
            string headerKey = "MenuLockedRecipesTech" + level;
            TryShowCategory(list, headerKey);

            //Better to show localized numbers for this type of thing since the level is displayed in a magic sentence
            string headerValue = TextDisplay.FormattedKeyValue("TechLevel", TextDisplay.LocalizedNumber(level, true)); // ie: Tech Level 3
            TryRenameHeader(headerKey, headerValue);
        }

        TryShowCategory(infiniteResearch, "PrefGameplayKeyInfiniteResearch");
        TryShowCategory(completedResearch, "MenuCompletedResearch");

        // Keep it on track. 
        if (null!=selectableWithFocus)
        {
            // After reordering, the scroll follows the focused row so it stays visible.
            MenuUtility.SnapToItem(selectableWithFocus.transform, listScrollRect);           
        }

        isLayoutStale = false;
    }

    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        base.OnSelectedItem(selectedItem);
        // First try to unpack the research item

        if (selectedItem is ResearchListItem researchItem)
        {
            RecipeType researchType = researchItem.loadedResearch;
            
            // Check that the item is not yet completed
            BuildObjectAvailability availability = UnlockManager.GetRecipeAvailability(researchType);
            // Completed research ignores clicks. Outside world editing, anything not Available is
            // ignored as well.
            if (availability == BuildObjectAvailability.Completed)
            {
                return;
            }

            // Not editing and not available
            if (GameManager.isEditingWorld == false && availability != BuildObjectAvailability.Available)
            {
                return;
            }

            ItemList cost = Crafting.GetDynamicCost(EntityId.FromRecipe(researchType));
            if (GameManager.CanPlayerAfford(cost))
            {
                // Consume research resources. We run this through game manager so that it can do custom things
                // such as Star Whole logic.
                foreach (KeyValuePair <ItemType, int> pair in cost.items)
                {
                    // Every cost item is subtracted through the game manager, never straight from
                    // the inventory.
                    GameManager.Instance.ModifyPlayerResource(0, pair.Key, -pair.Value);
                }

                if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation)
                {
                    AssignNewDefaultSelectable(researchItem);
                }

                // Complete the research
                ItemType knowledgeType = Research.KnowledgeItemFromResearchRecipe(researchType);

                //* This would seem smarter here since complete research will update lists and the the list item
                //* But doing this will result in cache rebuilds an non-refresh of disabled list items which we prefer, so clearing from the outside
                AssignNewDefaultSelectable(researchItem);       // Assign new default selection first as below will trigger list cache clear

                GameManager.Instance.CompleteResearch(knowledgeType);
            }
            else
            {
                // The same message is shown when the player cannot afford the cost.
                Menu.ShowTimedMessage(CraftProgressState.SharedInputStarved);
            }

            return;
        }
    }


    /// <summary>
    /// Moves focus to the nearest enabled research row, searching the rows below first, then the
    /// rows above. If none is found, the focus is left unchanged.
    /// </summary>
    private void AssignNewDefaultSelectable(ResearchListItem prev)
    {
        // Should implement a wrap here as it's mostly constant operation
        int sibIndex = (prev).transform.GetSiblingIndex();
        int childConstraint = listItemGrid.transform.childCount;         // we currently allow trailing text labels, just sorting here. If that changes, modify here
        // Search the space underneath as that is the most likely location for research relationship
        if (childConstraint > sibIndex + 1)
        {
            for (int i=sibIndex+1;i<childConstraint;i++)
            {
                if (listItemGrid.transform.GetChild(i).transform.TryGetComponent(out ResearchListItem li))
                {
                    if (!li.isDisabled)
                    {
                        selectableWithFocus = li.gameObject;
                        return;
                    }
                }
            }
        }


        // Search the space above
        if (sibIndex > 0)
        {
            for (int i = sibIndex-1; i>=0; i--)
            {
                if (listItemGrid.transform.GetChild(i).TryGetComponent(out ResearchListItem li))
                {
                    if (!li.isDisabled)
                    {
                        selectableWithFocus = li.gameObject;
                        return;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Only in creative mode, a popup offers to flip the completed state of the clicked knowledge,
    /// from either its icon or its row.
    /// </summary>
    protected override void OnSecondarySelectElement(InteractiveMenuElement sender)
    {
        // Developer option: Toggle completed state ONLY (temp) primarily for lab behavior


        if (GameManager.Instance.creativeMode == true)
        {
            ItemType researchType = ItemType.None;

            if (sender is ResearchItemIcon icon)
            {
                researchType = icon.loadedItem;
            }
            else if (sender is ResearchListItem item)
            {
                researchType = Research.KnowledgeItemFromResearchRecipe(item.loadedResearch);
            }

            if (researchType != ItemType.None)
            {
                PopupMenu m = Menu.Instance.ShowPopupMenu();
                LabelButton button = m.AddLabelButton(string.Empty);
                button.loadedObject = researchType;
                button.onSelectedDelegate += OnToggleCompletedStatePressed;

                if (Research.IsCompleted(researchType))
                {
                    button.label.text = TextDisplay.FormattedKeyValue("MenuCompletedResearch", TextDisplay.Text("Off"));
                }
                else
                {
                    button.label.text = TextDisplay.FormattedKeyValue("MenuCompletedResearch", TextDisplay.Text("On"));
                }
                
            }            
        }
    }


    private void OnToggleCompletedStatePressed(InteractiveMenuElement sender)
    {
        LabelButton button = sender as LabelButton;
        if (!ReferenceEquals(button, null))
        {
            if (button.loadedObject is ItemType researchType)
            {
                if (Research.IsCompleted(researchType))
                {
                    Research.SetIncomplete(researchType);
                }
                else
                {
                    Research.SetCompleted(researchType);
                }
                Menu.Instance.HidePopupMenu();
                // The toggle bypasses the normal completion flow, so the whole list is marked for
                // rebuild.
                isListItemCacheStale = true;
            }
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }
}

/*
 * Runs the create-game menu. It is a tree of property categories whose list entries edit the
 * shared game manager's map generation settings, start conditions, rule set and victory
 * conditions, plus a local resource configuration, and it shows a live preview of the resulting
 * map. Most edit handlers write the new value, mark that group of settings as custom and raise
 * isMapReadyForRegeneration, adding isTerrainHeightmapStale when the terrain itself must change.
 * Update turns a raised request into one GradualRegen coroutine per frame; OnRegeneratePressed
 * does the same work synchronously, and ShowInitial needs it before any list is shown.
 * OnCreatePressed pushes the resource configuration into the block manager and starts the game,
 * while file loads and presets return through BackFromLoadMenu to redraw.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The category tree is keyed by CreateGameProperty: LoadPropertyDictionary lists the children of
/// each node, ConfigureCategoryItem fills the value shown on a category row, and
/// ShowListItemsForCategory builds the editing list for the selected property.
/// </summary>
public class CreateGameMenu: NestedGameConfigMenu {
	/// <summary>
	/// Working resource configuration, taken from GetCopy of a scenario's or preset's configuration
	/// and written to by every resource slider; it reaches the block manager only when
	/// ResourceConfig.RandomizeAndLoad runs during regeneration or game creation.
	/// </summary>
	ResourceConfig currentResourceConfig;
	/// <summary>
	/// When true, the next regeneration clears the map and rebuilds terrain from mapGenSettings;
	/// when false it only resets rendering and regenerates resources on the existing heightmap.
	/// Both regeneration paths clear it after a rebuild.
	/// </summary>
	bool isTerrainHeightmapStale;
	/// <summary>
	/// Regeneration request polled by Update; raising it several times within one frame still
	/// starts GradualRegen only once.
	/// </summary>
	bool isMapReadyForRegeneration;
	/// <summary>
	/// True while a regeneration is running; OnCreatePressed returns early while it is set, and
	/// Update stops the running coroutine before starting a new one.
	/// </summary>
	bool isRegenerating;

	public Button editButton;
	public Button loadButton;
	public Button confirmButton;
	public GameObject headerButtonRegion;
	public GameObject resourceSliderPrefab;
	public GameObject dropDownPrefab;

	bool flagRestartRegen;
	/// <summary>
	/// Source of the new game's map: Random previews generated terrain, FromSpecifiedFile goes with
	/// specifiedStartingMap, and FromScenario is set when a scenario file is loaded.
	/// OnCreatePressed resets rendering only for Random.
	/// </summary>
	StartingMapType startingMapType;
	/// <summary>
	/// Display name of a loaded starting map file, null whenever the map is generated;
	/// ShowListItemsForCategory checks it to choose between showing the file name and the map
	/// generation summary.
	/// </summary>
	string specifiedStartingMap;
	Scenario currentScenario;
	/// <summary>
	/// Text wrappers behind the seed and integer inputs. Each is built with its change callback
	/// and, after parsing, is given back the formatted value it actually stores.
	/// </summary>
	PropertyItem<string> randomSeedString;
	PropertyItem<string> startingTechLevelString;
	PropertyItem<string> startingPopulationLevelString;
	PropertyItem<string> numTradingPostsString;
	ListButton defaultCoordsItem;
	/// <summary>
	/// Drop-down row at the top of the Resources list. It is reset to null whenever a list is built
	/// and assigned only while the Resources list is built, so code that touches it needs that list
	/// to be showing.
	/// </summary>
	ListButton defaultResourceConfigItem;
	Coroutine activeMapGenRoutine;

	protected override void Awake() {
		var layoutGroup = headerButtonRegion.GetComponent<LayoutGroupContainer>();
		if (layoutGroup != null) {
			// Cancel on the header button group behaves like backing out of the list, through
			// OnBackFromHeader.
			layoutGroup.onCancelDelegate = OnBackFromHeader;
		}
		base.Awake();
	}

	protected void Update() {
		// Consumes one pending request per frame. A running GradualRegen is stopped first so only
		// one preview build runs at a time. The flag is cleared before the start, so a request
		// raised during the new run restarts it on a later frame. StopCoroutine by name matches
		// the start by name below.
		if (isMapReadyForRegeneration) {
			if (isRegenerating) {
				StopCoroutine("GradualRegen");
			}
			isMapReadyForRegeneration = false;
			activeMapGenRoutine = StartCoroutine("GradualRegen");
		}
	}

	public override void Show() {
		// Both inputs are re-read from start conditions every time the menu is shown, so they
		// match values changed elsewhere, for example by LoadPreset. Stored levels are zero-based,
		// so a stored 0 shows as 1.
		if (startingTechLevelString == null) {
			startingTechLevelString = new PropertyItem<string>(OnStartingTechLevelChanged);
		}
		startingTechLevelString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.numBaseUpgrades + 1));
		if (startingPopulationLevelString == null) {
			startingPopulationLevelString = new PropertyItem<string>(OnStartingPopulationLevelChanged);
		}
		startingPopulationLevelString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.populationLevel + 1));

		base.Show();
	}

	public override void OnConfirmButtonPressed() {
		OnCreatePressed();
	}

	public override void LoadPropertyDictionary() {
		base.LoadPropertyDictionary();

		// The root shows five categories. StartingMap has no children of its own: the editable map
		// properties sit under StartingMapRandom and the custom start properties under
		// StartStateCustom, and OnEditButtonPressed pushes those two as roots.
		propertyDictionary[CreateGameProperty.None] = new List<CreateGameProperty> {
			CreateGameProperty.Scenario,
			CreateGameProperty.StartingMap,
			CreateGameProperty.RuleSet,
			CreateGameProperty.StartState,
			CreateGameProperty.VictoryConditions
		};
		propertyDictionary[CreateGameProperty.StartingMap] = new List<CreateGameProperty>();
		propertyDictionary[CreateGameProperty.StartingMapRandom] = new List<CreateGameProperty> {
			CreateGameProperty.Biome,
			CreateGameProperty.AvailableBiomes,
			CreateGameProperty.MapSize,
			CreateGameProperty.Resources,
			CreateGameProperty.FlattenOrigin,
			CreateGameProperty.AutoBase,
			CreateGameProperty.RandomSeed,
			CreateGameProperty.NumTradingPosts
		};
		propertyDictionary[CreateGameProperty.StartStateCustom] = new List<CreateGameProperty> {
			CreateGameProperty.CompletedResearch,
			CreateGameProperty.StartingResources,
			CreateGameProperty.StartingTerritory,
			CreateGameProperty.StartingTechLevel,
			CreateGameProperty.StartingPopulationLevel
		};
	}

	void ParseRandomSeedFromInputField(InteractiveMenuElement sender) {
		// Only text elements carry an input field; any other sender is ignored.
		var textSender = sender as TextElement;
		if (textSender != null) {
			randomSeedString.ChangeValue(textSender.inputField.text);
		}
	}

	void OnNumTradingPostsChanged() {
		// custom int parser to handle commas, since we don't want to use StringToTattersValue / IntToBigNumberString
		int intValue;
		// Out-of-range values are clamped to 0–100 and unparsable text becomes 35; for example
		// "150" stores 100 and "abc" stores 35. The value goes straight into
		// tradingPostProbabilityPerChunk. The input is rewritten, both map gen and start
		// conditions are marked custom, and a full heightmap rebuild is requested.
		if (LocalizationManager.TryParseIntLocalized(numTradingPostsString.value, out intValue)) {
			if (intValue < 0) {
				intValue = 0;
			} else if (intValue > 100) {
				intValue = 100;
			}
		} else {
			intValue = 35;
		}
		numTradingPostsString.InitializeValue(TextDisplay.LocalizedNumber(intValue, true));
		MenuPanel.gm.mapGenSettings.tradingPostProbabilityPerChunk = intValue;
		isTerrainHeightmapStale = true;
		isMapReadyForRegeneration = true;
		OnChangedStartingMapItem();
		ReloadAllCategories();
		OnModifiedStartConditionItem();
	}

	void OnStartingPopulationLevelChanged() {
		int intValue;
		// The player types the one-based level; storage is zero-based and clamped to 0–9, so "5"
		// stores 4 and "15" stores 9, which then shows as 10. The text is reset to the stored
		// value plus one afterwards, so the field shows the level that was kept.
		if (LocalizationManager.TryParseIntLocalized(startingPopulationLevelString.value, out intValue)) {
			MenuPanel.gm.startConditions.populationLevel = Mathf.Clamp(intValue - 1, 0, 9);
		} else {
			MenuPanel.gm.startConditions.populationLevel = 0;
			startingPopulationLevelString.ChangeValue("0");
		}
		startingPopulationLevelString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.populationLevel + 1, true));

		OnModifiedStartConditionItem();
	}

	void OnStartingTechLevelChanged() {
		int intValue;
		// Uses the same one-based to zero-based mapping as the population level, clamped to 0–9,
		// so "20" stores 9. After a successful parse the text is not rewritten here; Show rewrites
		// it from the stored value the next time the menu appears.
		if (LocalizationManager.TryParseIntLocalized(startingTechLevelString.value, out intValue)) {
			MenuPanel.gm.startConditions.numBaseUpgrades = Mathf.Clamp(intValue - 1, 0, 9);
		} else {
			MenuPanel.gm.startConditions.numBaseUpgrades = 0;
			startingTechLevelString.ChangeValue("0");
		}
		OnModifiedStartConditionItem();
	}

	void OnRandomPropertyChanged() {
		// Plain int.TryParse writes directly into specifiedRandomSeed. On failure the seed and the
		// text become 0 and no regeneration is requested; otherwise the map is rebuilt for the new
		// seed.
		if (!int.TryParse(randomSeedString.value, out MenuPanel.gm.specifiedRandomSeed)) {
			MenuPanel.gm.specifiedRandomSeed = 0;
			randomSeedString.ChangeValue("0");
			return;
		}
		OnRandomSeedChanged();
	}

	void OnRandomSeedChanged() {
		// The seed shapes the terrain, so a full heightmap rebuild is requested rather than a
		// resource-only pass.
		isTerrainHeightmapStale = true;
		isMapReadyForRegeneration = true;
		OnChangedStartingMapItem();
		ReloadAllCategories();
	}

	public void ShowInitial() {
		// Entry point when the menu first opens. It prepares the editable values, applies the
		// first built-in scenario, rebuilds the preview synchronously and then shows the root
		// category list.
		if (MenuPanel.gm.mapGenSettings.availableBiomes == null) {
			MenuPanel.gm.mapGenSettings.availableBiomes = new List<Biome>();
		}
		// A seed of 0 or of the value 1233434030 is replaced by a random seed from 0 to
		// int.MaxValue - 1. This line writes through GameManager.Instance, not through
		// MenuPanel.gm.
		if (MenuPanel.gm.specifiedRandomSeed == 0 || MenuPanel.gm.specifiedRandomSeed == 1233434030) {
			GameManager.Instance.specifiedRandomSeed = Random.Range(0, int.MaxValue);
		}
		// The two inputs are created and given text only on the first call; later calls keep their
		// existing text.
		if (randomSeedString == null) {
			randomSeedString = new PropertyItem<string>(OnRandomPropertyChanged);
			randomSeedString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.specifiedRandomSeed, false));
		}
		if (numTradingPostsString == null) {
			numTradingPostsString = new PropertyItem<string>(OnNumTradingPostsChanged);
			numTradingPostsString.InitializeValue(TextDisplay.LocalizedNumber(35));
		}

		// load a default scenario
		ApplyBuiltInScenario(Data.Instance.scenarios[0]);

		// These lines run after the scenario is applied. They reset the terrain size to the
		// default chunk size and drop any loaded map file name, so the preview is always
		// generated.
		TerrainManager.terrainSize = Data.DefaultChunkSize;
		startingMapType = StartingMapType.Random;
		specifiedStartingMap = null;

		isTerrainHeightmapStale = true;
		OnRegeneratePressed(); // has to happen before ShowWithDelegates, or we won't have starter items to show in the list

		ShowWithDelegates();

		// has to happen after ShowWithDelegates because resource configs use the current camera
		CameraManager.Instance.ResetView();

		UpdateDisplayForSelectedRoot();
		QueueCategorySelection();
	}

	public void ShowWithDelegates() {
		// Both the back and the cancel delegate of the root open the quit confirmation instead of
		// leaving the menu directly.
		ShowRootWithDelegate(CreateGameProperty.None, ConfirmCreateGameExit, ConfirmCreateGameExit);
	}

	void ConfirmCreateGameExit() {
		Menu.Instance.basicMenu.ShowMenu(MenuFunction.ConfirmQuitCreateGame);
	}

	public void ReturnFromBiomeEditing() {
		// Edited biomes change the terrain, so the heightmap is rebuilt synchronously before the
		// menu reappears.
		isTerrainHeightmapStale = true;
		OnRegeneratePressed();
		Show();
	}

	// Scenarios not tied to a GameManager - std approach applies, generate a new instance to start
	void ApplyBuiltInScenario(Scenario s) {
		currentScenario = s;
		// Missing parts of a scenario fall back to defaults: map gen to the Default preset, and
		// start conditions to the preset selected by its startState. The rule set, victory
		// conditions and resource configuration are always loaded from the scenario.
		if (s.mapGenSettings != null) {
			MenuPanel.gm.mapGenSettings.LoadFromData(s.mapGenSettings);
		} else {
			MenuPanel.gm.mapGenSettings.LoadPreset(MapGenSettingsPreset.Default);
		}
		if (s.startConditions != null) {
			MenuPanel.gm.startConditions.LoadFromData(s.startConditions);
		} else {
			MenuPanel.gm.startConditions.LoadPreset(s.startState);
		}
		MenuPanel.gm.ruleSet.LoadFromData(s.ruleSet);
		MenuPanel.gm.victoryConditions.LoadFromData(s.victoryConditions);
		currentResourceConfig = s.resourceConfig.GetCopy();
		isTerrainHeightmapStale = true;
		// This only requests a regeneration, which Update carries out on the next frame.
		// ShowInitial runs OnRegeneratePressed itself instead.
		isMapReadyForRegeneration = true;
		startingMapType = StartingMapType.Random;
		// Category values are redrawn first; ApplyAllRuleSets then puts the scenario's rule set
		// into effect on the game manager.
		RefreshAllCategories();
		MenuPanel.gm.ApplyAllRuleSets();
	}

	protected override void ConfigureCategoryItem(CreateGameCategoryItem categoryItem) {
		// Row label comes from the property; the value label summarises current settings. Rows
		// that only open a sub-list show ">>>".
		CreateGameProperty p = (CreateGameProperty)categoryItem.loadedObject;
		categoryItem.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(p);
		int r;
		switch (p) {
		case CreateGameProperty.AutoBase:
			categoryItem.valueLabel.text = TextDisplay.LabelForBoolActiveState(MenuPanel.gm.mapGenSettings.generateMapWithBaseRegion);
			break;
		case CreateGameProperty.FlattenOrigin:
			categoryItem.valueLabel.text = TextDisplay.LabelForBoolActiveState(MenuPanel.gm.mapGenSettings.flattenOrigin);
			break;
		case CreateGameProperty.RandomSeed:
			categoryItem.valueLabel.text = TextDisplay.LocalizedNumber(MenuPanel.gm.specifiedRandomSeed);
			break;
		case CreateGameProperty.Biome:
			categoryItem.valueLabel.text = TextDisplay.LabelForBiome(MenuPanel.gm.mapGenSettings.primaryBiome);
			break;
		case CreateGameProperty.AvailableBiomes:
			categoryItem.valueLabel.text = ">>>";
			break;
		case CreateGameProperty.NumTradingPosts:
			categoryItem.valueLabel.text = numTradingPostsString.value;
			break;
		case CreateGameProperty.Resources:
			categoryItem.valueLabel.text = TextDisplay.Text(currentResourceConfig.localizationKey);
			break;
		case CreateGameProperty.StartState:
			categoryItem.valueLabel.text = TextDisplay.Text(MenuPanel.gm.startConditions.localizationKey);
			break;
		case CreateGameProperty.VictoryConditions:
			categoryItem.valueLabel.text = TextDisplay.Text(MenuPanel.gm.victoryConditions.localizationKey);
			break;
		case CreateGameProperty.RuleSet:
			// A rule set with no key, or keyed "Custom", shows the file name it was loaded from
			// (set in OnLoadResult) if there is one, otherwise the localized "Custom" text.
			if (string.IsNullOrEmpty(MenuPanel.gm.ruleSet.localizationKey) || MenuPanel.gm.ruleSet.localizationKey == "Custom") {
				if (MenuPanel.gm.ruleSet.derivedFileName != null) {
					categoryItem.valueLabel.text = MenuPanel.gm.ruleSet.derivedFileName;
				} else {
					categoryItem.valueLabel.text = TextDisplay.Text("Custom");
				}
			} else {
				categoryItem.valueLabel.text = TextDisplay.Text(MenuPanel.gm.ruleSet.localizationKey);
			}
			break;
		case CreateGameProperty.MapSize:
			categoryItem.valueLabel.text = TextDisplay.GetLabel(MenuPanel.gm.mapGenSettings.sizeLimit);
			break;
		case CreateGameProperty.Scenario:
			categoryItem.valueLabel.text = TextDisplay.Text(currentScenario.localizationKey);
			break;
		case CreateGameProperty.StartingMap:
			// A loaded map file shows its name; a generated map shows "Random:" followed by the
			// map gen settings' name.
			if (startingMapType == StartingMapType.FromSpecifiedFile) {
				categoryItem.valueLabel.text = specifiedStartingMap;
			} else {
				categoryItem.valueLabel.text = TextDisplay.Text("Random") + ":" + TextDisplay.Text(MenuPanel.gm.mapGenSettings.localizationKey);
			}
			break;
		case CreateGameProperty.CompletedResearch:
			// Completed research shows "None" only when the starting research list is empty.
			if (MenuPanel.gm.startConditions.startingResearch.items.Count == 0) {
				categoryItem.valueLabel.text = TextDisplay.Text("None");
			} else {
				categoryItem.valueLabel.text = ">>>";
			}
			break;
		case CreateGameProperty.StartingResources:
			categoryItem.valueLabel.text = ">>>";
			break;
		case CreateGameProperty.StartingTechLevel:
			categoryItem.valueLabel.text = TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.numBaseUpgrades + 1);
			break;
		case CreateGameProperty.StartingPopulationLevel:
			categoryItem.valueLabel.text = TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.populationLevel + 1);
			break;
		case CreateGameProperty.StartingTerritory:
			// The stored chunk radius is shown as an area through DisplayValueForTerritoryRadius,
			// e.g. radius 2 shows 16.
			r = MenuPanel.gm.startConditions.startingTerritoryRadius;
			TextDisplay.SetLabelText(categoryItem.valueLabel, TextDisplay.LocalizedNumber(DisplayValueForTerritoryRadius(r), true));
			break;
		}

		// Within the victory conditions branch, rows also get the object property secondary click
		// handler.
		if (baseProperty == CreateGameProperty.VictoryConditions) {
			categoryItem.secondaryClickDelegate += OnObjectPropertySecondaryClick;
		}
	}

	int DisplayValueForTerritoryRadius(int r) {
		// Converts a chunk radius to the number shown to the player, (2r)², with 0 treated as 1:
		// radius 0 or 1 gives 4, 2 gives 16, 3 gives 36 and 4 gives 64.
		if (r == 0) {
			r = 1;
		}
		return r * 2 * (r * 2);
	}

	public void OnLoadResult(LoadResult result) {
		// A failed load shows its status message, and the OK button returns through
		// DismissBackToLoadMenu. Each successful file type updates only its own state, then
		// BackFromLoadMenu redraws the menu.
		if (result.status != LoadResultStatus.OK) {
			Menu.Instance.modalMessagePanel.ShowOKMessage(TextDisplay.LabelForLoadResult(result.status), DismissBackToLoadMenu);
			return;
		}
		if (result.fileType == FileType.Scenario) { 
			// build the start compund as new for this scenario, using what is in current GameManager generated as baseline
			currentScenario = new Scenario();
			// The scenario is named after the loaded file. Its starting resources combine the
			// player inventory with the slot inventory of one base, if any exists, and research,
			// tech level and population level are copied from what the game manager records as
			// gained.
			currentScenario.localizationKey = result.displayName;
			specifiedStartingMap = null;
			startingMapType = StartingMapType.FromScenario; 

			MenuPanel.gm.startConditions.Reset();
			MenuPanel.gm.startConditions.startingResources.AddList(MenuPanel.gm._playerInventory);

			Base firstBase;
			if (BuildingManager.TryGetAnyBase(out firstBase)) {
				MenuPanel.gm.startConditions.startingResources.AddList(firstBase.slotInventory.itemList);
			}

			MenuPanel.gm.startConditions.startingResearch.AddList(MenuPanel.gm.researchCompleted);
			MenuPanel.gm.startConditions.numBaseUpgrades = MenuPanel.gm.numTechLevelsGained;
			MenuPanel.gm.startConditions.populationLevel = MenuPanel.gm.numPopulationLevelsGained;
			MenuPanel.gm.startConditions.startingTerritoryRadius = 1; // From default new game
			BlockManager.Instance.ApplyTerrainGeneratorParameters(); // apply stored GameManager mapGenSettings for zone based generation
		} else if (result.fileType == FileType.StartingMap) {
			startingMapType = StartingMapType.FromSpecifiedFile;
			specifiedStartingMap = result.displayName;
		} else if (result.fileType == FileType.MapGenSettings) {
			startingMapType = StartingMapType.Random;
			specifiedStartingMap = null;
			isTerrainHeightmapStale = true;
			isMapReadyForRegeneration = true;
		} else if (result.fileType == FileType.RuleSet) {
			// Rule set and start state loads get id -2. Rule sets also keep the file name, which
			// ConfigureCategoryItem shows for custom rule sets.
			MenuPanel.gm.ruleSet.id = -2;
			MenuPanel.gm.ruleSet.derivedFileName = result.displayName;
		} else if (result.fileType == FileType.StartState) {
			MenuPanel.gm.startConditions.id = -2;
		}
		BackFromLoadMenu();
	}

	void DismissBackToLoadMenu(InteractiveMenuElement sender) {
		// OK callback of the load failure message; it takes the same return path as a successful
		// load.
		BackFromLoadMenu();
	}

	public void BackFromLoadMenu() {
		// The file menu is hidden first, then category values are refreshed and the current list
		// rebuilt before selection is queued and the menu shown.
		Menu.Instance.fileMenu.Hide();
		RefreshAllCategories();
		DisplayCurrentList();
		QueueCategorySelection();
		Show();
	}

	public void DebugJumpToMapEdit() {
		// Opens the map editing root and goes straight to the resource sliders.
		PushRootCategory(CreateGameProperty.StartingMapRandom);
		ShowListItemsForCategory(CreateGameProperty.Resources);
	}

	protected override void UpdateDisplayForSelectedRoot() {
		// Edit and load buttons show only at the top level with a property selected. At the root
		// the vertical layout controls row heights; in sub-lists with long wrapped descriptions it
		// does not, so rows keep their own sizes.
		headerButtonRegion.SetActive(rootProperty == CreateGameProperty.None && selectedProperty != CreateGameProperty.None);
		base.UpdateDisplayForSelectedRoot();
		// for category item with long descriptions don't control content scale from VerticalLayout - set manually
		var verticalGroup = listItemGrid as VerticalLayoutGroup;
		if (verticalGroup != null) {
			verticalGroup.childControlHeight = rootProperty == CreateGameProperty.None;
		}
	}

	protected override void ShowListItemsForCategory(CreateGameProperty type) {
		// Builds the editing list for one property, then resets the list bounds.
		if (listItems == null) {
			listItems = new List<InteractiveMenuElement>();
		}
		// clear saved item references
		defaultResourceConfigItem = null;

		// set up multi selection
		listSelectionManager.allowMultiSelection = (type == CreateGameProperty.CompletedResearch || type == CreateGameProperty.AvailableBiomes);

		switch (type) {
		case CreateGameProperty.MapSize:
			AddItem(MapSizeType.Small);
			AddItem(MapSizeType.Medium);
			AddItem(MapSizeType.Large);
			AddItem(MapSizeType.Infinite);
			// The current map size row is selected by matching its MapSizeType payload.
			SelectItemWithObject(MenuPanel.gm.mapGenSettings.sizeLimit);
			break;
		case CreateGameProperty.Biome:
			foreach (var b in Data.Instance.biomeTemplateCache) {
				AddBiome(b);
			}
			// The primary biome row is selected by comparing biome ids, not object references.
			if (MenuPanel.gm.mapGenSettings.primaryBiome != null) {
				foreach (var item in listItems) {
					var button = item as ListButton;
					if (button != null) {
						var biome = button.loadedObject as Biome;
						if (biome != null) {
							item.SetSelectionState(biome.id == MenuPanel.gm.mapGenSettings.primaryBiome.id);
						}
					}
				}
			}
			break;
		case CreateGameProperty.AvailableBiomes:
			// The "None" and "All" rows come first; OnSelectedItem treats string payloads as these
			// bulk actions.
			AddItem("None");
			AddItem("All");
			foreach (var b in Data.Instance.biomeTemplateCache) {
				AddBiome(b);
			}
			SelectAvailableBiomes();
			break;
		case CreateGameProperty.StartingMap:
			loadButton.interactable = true;
			// A loaded map file shows only its name and cannot be edited; a generated map shows
			// its settings summary and enables Edit.
			if (specifiedStartingMap != null) {
				editButton.interactable = false;
				AddDetailItem(TextDisplay.FormattedKeyValue("Name", specifiedStartingMap));
			} else {
				editButton.interactable = true;
				ShowListItemsForMapGen(MenuPanel.gm.mapGenSettings);
			}
			break;
		case CreateGameProperty.Resources:
			// The Resources list has three parts: a drop-down naming the current configuration,
			// the global zone spread slider, and one size/capacity slider pair per natural
			// resource.
			defaultResourceConfigItem = AddDropDown();
			defaultResourceConfigItem.buttonText.text = TextDisplay.Text(currentResourceConfig.localizationKey);
			defaultResourceConfigItem.onSelectedDelegate += ShowResourceConfigOptions;

			// global spread parameters applied to all resources
			AddSpacer(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.GlobalRules));

			// resource zone size control
			ListSlider zoneSpreadItem = GetGenericItem<ListSlider>(Menu.Instance.listSliderPrefab);
			zoneSpreadItem.mainLabel.text = TextDisplay.Text("ResourceSpread");
			zoneSpreadItem.slider.wholeNumbers = true;
			zoneSpreadItem.slider.minValue = 0f;
			zoneSpreadItem.slider.maxValue = 50f;
			// The slider runs 0–50 and its label shows a percentage of the maximum, so a slider
			// value of 20 reads 40.
			float sliderValue = ResourceGenDef.SliderValueForZoneSpread(CurrentDef(ItemType.UtilityNaturalResource).scale);
			zoneSpreadItem.SetSliderWithoutNotify(sliderValue);
			float displayValue = Mathf.RoundToInt((sliderValue / zoneSpreadItem.slider.maxValue) * 100f);
			zoneSpreadItem.valueLabel.text = TextDisplay.LocalizedNumber(displayValue, true);
			zoneSpreadItem.onSliderValueChanged += OnZoneSpreadChanged;

			// resource specific init
			AddSpacer(TextDisplay.Text("ResourceSize") + "  /  " + TextDisplay.Text("ResourceCapacity"));
			foreach (var t in Crafting.naturalResources) {
				// Water gets no sliders.
				if (t != ItemType.Water) {
					AddResourceConfigSlider(t);
				}
			}
			break;
		case CreateGameProperty.StartState:
			loadButton.interactable = true;
			editButton.interactable = true;
			ShowListItemsForStartConditions(MenuPanel.gm.startConditions);
			break;
		case CreateGameProperty.VictoryConditions:
			loadButton.interactable = true;
			editButton.interactable = true;
			ShowListItemsForVictoryConditions(MenuPanel.gm.victoryConditions);
			break;
		case CreateGameProperty.RuleSet:
			editButton.interactable = true;
			loadButton.interactable = true;
			ShowListItemsForRuleSet(MenuPanel.gm.ruleSet);
			break;
		case CreateGameProperty.CompletedResearch:
			foreach (var r in Data.Instance.researchRecipes) {
				// Only enabled research recipes are listed.
				if (Data.IsResearchEnabled(r)) {
					AddResearchItem(r);
				}
			}
			break;
		case CreateGameProperty.StartingResources:
			foreach (var itemType in Crafting.currencies) {
				AddStartingResourceItem(itemType);
			}
			foreach (var itemType in Crafting.physicalItemTypes) {
				AddStartingResourceItem(itemType);
			}
			break;
		case CreateGameProperty.StartingTechLevel:
			AddIntegerInput(startingTechLevelString);
			break;
		case CreateGameProperty.StartingPopulationLevel:
			AddIntegerInput(startingPopulationLevelString);
			break;
		case CreateGameProperty.StartingTerritory:
			// Territory choices run from radius 1 to the map size's maximum chunk radius; an
			// infinite map is capped at 4, giving areas from 4 to 64.
			int maxChunkRadius = BlockManager.MaxChunkRadiusForMapSizeType(MenuPanel.gm.mapGenSettings.sizeLimit);
			if (MenuPanel.gm.mapGenSettings.sizeLimit == MapSizeType.Infinite) {
				maxChunkRadius = 4;
			}
			for (int i = 1; i <= maxChunkRadius; ++i) {
				AddCoord(i);
			}
			break;
		case CreateGameProperty.AutoBase:
			AddItem("On");
			AddItem("Off");
			// The current setting is selected by matching the row payload to
			// Preferences.StringValueForBool of the bool.
			SelectItemWithObject(Preferences.StringValueForBool(MenuPanel.gm.mapGenSettings.generateMapWithBaseRegion));
			break;
		case CreateGameProperty.FlattenOrigin:
			AddItem("On");
			AddItem("Off");
			SelectItemWithObject(Preferences.StringValueForBool(MenuPanel.gm.mapGenSettings.flattenOrigin));
			break;
		case CreateGameProperty.NumTradingPosts:
			AddIntegerInput(numTradingPostsString);
			break;
		case CreateGameProperty.RandomSeed:
			// The seed is a non-clickable text input limited to integer content. The Randomize
			// button is built with GetMenuElement and appended to listItems here, so it is part of
			// the list.
			var textSeed = AddTextInput(randomSeedString);
			textSeed.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(type);
			textSeed.inputField.contentType = TMPro.TMP_InputField.ContentType.IntegerNumber;
			textSeed.isClickable = false;
			textSeed.onEditedText += ParseRandomSeedFromInputField;

			var buttonSeed = GetMenuElement<LabelButton>(Menu.Instance.listButtonPrefab, listItemGrid.transform);
			listItems.Add(buttonSeed);
			buttonSeed.onSelectedDelegate += OnRandomizeSeedPressed;
			buttonSeed.label.text = TextDisplay.Text("Randomize");

			break;
		case CreateGameProperty.Scenario:
			loadButton.interactable = true;
			editButton.interactable = false;
			ShowListItemsForScenario(currentScenario);
			break;
		}
		ResetBounds();
	}

	void ShowListItemsForMapGen(MapGenSettings settings) {
		// Read-only summary of map gen settings. Available biomes show as "None", a single name,
		// or a wrapped block with one indented name per line; a null list shows no row.
		AddDetailItem(TextDisplay.FormattedKeyValue("Name", TextDisplay.Text(settings.localizationKey)));
		string labelSize = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.MapSize) + " : " + TextDisplay.LabelForMapSizeType(settings.sizeLimit);
		AddDetailItem(labelSize);
		if (settings.primaryBiome != null) {
			string labelBiome = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.Biome) + " : " + TextDisplay.LabelForBiome(settings.primaryBiome);
			AddDetailItem(labelBiome);
		}
		if (settings.availableBiomes != null) {
			if (settings.availableBiomes.Count == 0) {
				var labelAvailableBiome = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.AvailableBiomes) + " : " + TextDisplay.Text("None");
				AddDetailItem(labelAvailableBiome);
			} else if (settings.availableBiomes.Count == 1) {
				var labelAvailableBiome = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.AvailableBiomes) + " : " + TextDisplay.LabelForBiome(settings.availableBiomes[0]);
				AddDetailItem(labelAvailableBiome);
			} else {
				StringBuilder builderAvailableBiome = TextDisplay.ReusableStringBuilder();
				// The string builder is shared, so it is cleared before use.
				builderAvailableBiome.Clear();
				builderAvailableBiome.Append(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.AvailableBiomes) + " : \n");
				bool isFirstEntry = true;
				foreach (var biome in settings.availableBiomes) {
					if (!isFirstEntry) {
						builderAvailableBiome.Append("\n");
					}
					builderAvailableBiome.Append("   " + TextDisplay.LabelForBiome(biome));
					isFirstEntry = false;
				}
				AddDetailItem(builderAvailableBiome.ToString(), true);
			}
		}
	}

	void ShowListItemsForStartConditions(StartConditions sc) {
		// Levels are shown one-based and territory as an area. Each starting resource gets its own
		// row, and research appears as one wrapped block only when there is any.
		AddDetailItem(TextDisplay.FormattedKeyValue("Name", TextDisplay.Text(sc.localizationKey)));
		AddDetailItem(TextDisplay.FormattedKeyValue("TechLevel", TextDisplay.LocalizedNumber(sc.numBaseUpgrades + 1, true)));
		AddDetailItem(TextDisplay.FormattedKeyValue("PopulationLevel", TextDisplay.LocalizedNumber(sc.populationLevel + 1, true)));
		string labelTerritory = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.StartingTerritory) + ": " + TextDisplay.LocalizedNumber(DisplayValueForTerritoryRadius(sc.startingTerritoryRadius), true);
		AddDetailItem(labelTerritory);
		foreach (var startItem in sc.startingResources.items) {
			AddDetailItem(TextDisplay.FormattedKeyValue(startItem.Key, TextDisplay.LocalizedNumber(startItem.Value)));
		}
		if (sc.startingResearch != null && sc.startingResearch.items.Count > 0) {
			StringBuilder researchBuilder = TextDisplay.ReusableStringBuilder();
			researchBuilder.Clear();
			researchBuilder.Append(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.CompletedResearch) + " :\n");
			foreach (var researchItem in sc.startingResearch.items) {
				researchBuilder.Append("    " + TextDisplay.LabelForItem(researchItem.Key) + "\n");
			}
			AddDetailItem(researchBuilder.ToString(), true);
		}
	}

	void AddNoneEntry(EntityId id, CreateGameProperty p) {
		// Row for an empty list, shaped as "entity - property : None".
		string labelText = TextDisplay.LabelForEntity(id) + " - " + TextDisplay.GetLabelForCreateGameProperty(p) + " : " + TextDisplay.Text("None") + "\n";
		AddDetailItem(labelText);
	}

	void AddItemListDetails(EntityId id, CreateGameProperty p, ItemList list) {
		// A null or empty list gets the "None" row. Otherwise a header is followed by one indented
		// "item : count" line per entry, joined by newlines with no trailing newline, and word
		// wrap is on.
		if (list == null || list.items.Count == 0) {
			AddNoneEntry(id, p);
			return;
		}
		StringBuilder displayBuilder = TextDisplay.ReusableStringBuilder();
		displayBuilder.Clear();
		displayBuilder.Append(TextDisplay.LabelForEntity(id) + " - " + TextDisplay.GetLabelForCreateGameProperty(p) + ":\n");
		bool isFirstEntry = true; // primitive last character trim, takes less space/thought than bool in loop and remove last
		foreach (var item in list.items) {
			if (!isFirstEntry) {
				displayBuilder.Append("\n");
			}
			displayBuilder.Append("   " + TextDisplay.LabelForItem(item.Key) + " : " + TextDisplay.LocalizedNumber(item.Value));
			isFirstEntry = false;
		}
		AddDetailItem(displayBuilder.ToString(), true); // need to wrap, potentially row could be very long
	}

	void ShowListItemsForScenario(Scenario s) {
		// Scenario summary; the rule set, start state and victory conditions lines appear only for
		// the parts the scenario holds.
		AddDetailItem(TextDisplay.FormattedKeyValue("Name", TextDisplay.Text(s.localizationKey)));
		if (s.ruleSet != null) {
			AddDetailItem(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.RuleSet) + " : " + TextDisplay.Text(s.ruleSet.localizationKey));
		}
		if (s.startConditions != null) {
			AddDetailItem(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.StartState) + " : " + TextDisplay.Text(s.startConditions.localizationKey));
		}
		if (s.victoryConditions != null) {
			AddDetailItem(TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditions) + " : " + TextDisplay.Text(s.victoryConditions.localizationKey));
		}
	}

	void ShowListItemsForRuleSet(RuleSet r) {
		// Rule set summary: creative mode and infinite markets only when on, then every global
		// rule. Each overridden entity is then checked against every CreateGameProperty value and
		// gets one row per modified property; sell value and natural resource input come from
		// derived lists, icons are skipped, and inputs, outputs and cost show as item lists.
		AddDetailItem(TextDisplay.FormattedKeyValue("Name", TextDisplay.Text(r.localizationKey)));
		if (r.creativeMode) {
			string labelCreative = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.CreativeMode) + " : " + r.DisplayValueForGlobal(CreateGameProperty.CreativeMode);
			AddDetailItem(labelCreative);
		}
		if (r.infiniteMarkets) {
			string labelInfinite = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.InfiniteMarkets) + " : " + r.DisplayValueForGlobal(CreateGameProperty.InfiniteMarkets);
			AddDetailItem(labelInfinite);
		}
		foreach (var globalMod in r.globalRules) {
			string labelGlobalMod = TextDisplay.GetLabelForCreateGameProperty(globalMod.Key) + " : " + r.DisplayValueForGlobal(globalMod.Key);
			AddDetailItem(labelGlobalMod);
		}
		foreach (KeyValuePair<EntityId, EntityOverride> kvp in r.overrides) {
			var mod = kvp.Value;
			foreach (CreateGameProperty p in System.Enum.GetValues(typeof(CreateGameProperty)) as CreateGameProperty[]) {
				var id = kvp.Key;
				if (mod.IsPropertyModified(p)) {
					if (p == CreateGameProperty.ObjectPropertySellValue) {
						// display list for all properties as effective  - because selling items is configured through a seperate map from EntityObject.sellsFor
						var list = r.DerivedSellValue(kvp.Key);
						AddItemListDetails(id, p, list);
					} else if (p == CreateGameProperty.ObjectPropertyNaturalResourceInput) {
						var list = r.DerivedExternallyRequiredResource(id);
						AddItemListDetails(id, p, list);
					} else if (p == CreateGameProperty.ObjectPropertyIcon) {
						// skip
					} else if (p == CreateGameProperty.ObjectPropertyInput) {
						AddItemListDetails(id, p, mod.inputs);
					} else if (p == CreateGameProperty.ObjectPropertyOutput) {
						AddItemListDetails(id, p, mod.outputs);
					} else if (p == CreateGameProperty.ObjectPropertyCost) {
						AddItemListDetails(id, p, mod.cost);
					} else {
						string labelEntityOverride = TextDisplay.LabelForEntity(kvp.Key) + " - " + TextDisplay.GetLabelForCreateGameProperty(p) + " : " + r.DisplayValueForEntityOverride(kvp.Key, p);
						AddDetailItem(labelEntityOverride);
					}
				}
			}
		}
	}

	void ShowListItemsForVictoryConditions(VictoryConditions vc) {
		// Each requirement group shows only when present; building, worker and item requirements
		// put their required count in parentheses after the name.
		AddDetailItem(TextDisplay.FormattedKeyValue("Name", TextDisplay.Text(vc.localizationKey)));
		if (vc.happinessRequirement != null) {
			AddDetailItem(TextDisplay.FormattedKeyValue("Happiness", TextDisplay.LocalizedNumber(vc.happinessRequirement.requiredValue, true)));
		}
		if (vc.minBaseLevels != null) {
			AddDetailItem(TextDisplay.FormattedKeyValue("BaseLevel", TextDisplay.LocalizedNumber(vc.minBaseLevels.requiredLevel, true)));
		}
		if (vc.techLevelRequirement != null) {
			AddDetailItem(TextDisplay.FormattedKeyValue("TechLevel", TextDisplay.LocalizedNumber(vc.techLevelRequirement.requiredLevel, true)));
		}
		if (vc.requiredBuildings != null) {
			foreach (var buildItem in vc.requiredBuildings) {
				string labelBuildItem = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionBuildingCount) + " : " + 
					TextDisplay.LabelForBuilding(buildItem.buildingType) + " (" + TextDisplay.LocalizedNumber(buildItem.numBuildingsRequired, true) + ")";
				AddDetailItem(labelBuildItem);
			}
		}
		if (vc.requiredWorkers != null) {
			foreach (var workerItem in vc.requiredWorkers) {
				string labelWorkerItem = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionWorkerCount) + " : " + 
					TextDisplay.LabelForItem(workerItem.workerType) + " (" + TextDisplay.LocalizedNumber(workerItem.numRequired, true) + ")";
				AddDetailItem(labelWorkerItem);
			}
		}
		if (vc.requiredOwnedItems != null) {
			foreach (var ownedItem in vc.requiredOwnedItems) {
				string labelOwnedItem = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionItemCountOwned) + " : " + 
					TextDisplay.LabelForItem(ownedItem.itemType) + " (" + TextDisplay.LocalizedNumber(ownedItem.count, true) + ")";
				AddDetailItem(labelOwnedItem);
			}
		}
		if (vc.requiredProductionCounts != null) {
			foreach (var productionItem in vc.requiredProductionCounts) {
				string labelProductionItem = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionItemCountProduced) + " : " + 
					TextDisplay.LabelForItem(productionItem.itemType) + " (" + TextDisplay.LocalizedNumber(productionItem.count, true) + ")";
				AddDetailItem(labelProductionItem);
			}
		}
		if (vc.requiredItemSales != null) {
			foreach (var salesItem in vc.requiredItemSales) {
				string labelSalesItem = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.VictoryConditionItemCountSold) + " : " + 
					TextDisplay.LabelForItem(salesItem.itemType) + " (" + TextDisplay.LocalizedNumber(salesItem.count, true) + ")";
				AddDetailItem(labelSalesItem);
			}
		}
	}

	void AddDetailItem(string buttonLabel, bool wrap = false) {
		// Detail rows are plain labels. Wrapping is off by default so single facts stay on one
		// line; multi-line blocks pass true.
		var rowItem = GetListItem<LabelListItem>(Menu.Instance.labelListItemPrefab);
		rowItem.label.enableWordWrapping = wrap;
		rowItem.label.text = buttonLabel;
	}

	void ShowResourceConfigOptions(InteractiveMenuElement pressedElement) {
		// Popup of resource presets: entries 0–4 of Data.Instance.resourceConfigurations are bound
		// by index. The two Randomize entries change the current configuration instead of
		// replacing it, the "+" one more strongly.
		var buttonPressed = pressedElement as ListButton;
		if (buttonPressed != null) {
			var menu = Menu.Instance.ShowPopupMenu();
			
			LabelButton defaultButton = menu.AddLabelButton(TextDisplay.Text("ResourcesDefault"));
			defaultButton.loadedObject = Data.Instance.resourceConfigurations[0];
			defaultButton.onSelectedDelegate += OnResourceConfigSelected;

			LabelButton sparseButton = menu.AddLabelButton(TextDisplay.Text("ResourcesSparse"));
			sparseButton.loadedObject = Data.Instance.resourceConfigurations[1];
			sparseButton.onSelectedDelegate += OnResourceConfigSelected;

			LabelButton plentifulButton = menu.AddLabelButton(TextDisplay.Text("ResourcesPlentiful"));
			plentifulButton.loadedObject = Data.Instance.resourceConfigurations[2];
			plentifulButton.onSelectedDelegate += OnResourceConfigSelected;

			LabelButton concentratedButton = menu.AddLabelButton(TextDisplay.Text("ResourcesConcentrated"));
			concentratedButton.loadedObject = Data.Instance.resourceConfigurations[3];
			concentratedButton.onSelectedDelegate += OnResourceConfigSelected;

			LabelButton mineralFocusButton = menu.AddLabelButton(TextDisplay.Text("ResourcesMineralFocus"));
			mineralFocusButton.loadedObject = Data.Instance.resourceConfigurations[4];
			mineralFocusButton.onSelectedDelegate += OnResourceConfigSelected;

			LabelButton randomButton = menu.AddLabelButton(TextDisplay.Text("Randomize"));
			randomButton.onSelectedDelegate += OnRandomizeResourceConfigSelected;

			LabelButton randomButtonPlus = menu.AddLabelButton(TextDisplay.Text("Randomize") + "+");
			randomButtonPlus.onSelectedDelegate += OnRandomizePlusResourceConfigSelected;
		}
	}

	protected override GameObject NavigationCategoryOverflow(MoveDirection moveDirection) {
		// Leaving the category list: left goes to the back button, down or right to confirm, and
		// up has no target.
		if (moveDirection == MoveDirection.Left) {
			return backButton.gameObject;
		}
		if (moveDirection == MoveDirection.Down || moveDirection == MoveDirection.Right) {
			return confirmButton.gameObject;
		}
		return null;
	}

	void NavigateUpIntoCategory() {
		// Coming up from the footer buttons, the cursor lands on the last category row if it
		// accepts cursor navigation, otherwise on the list's default entry.
		int len = categoryItemGrid.transform.childCount;
		if (len > 0) {
			Selectable candidate;
			// could potentially use NavigationUtility.GetFirstClosestSelectableToBounds();
			if (categoryItemGrid.transform.GetChild(len - 1).TryGetComponent(out candidate) && NavigationUtility.AcceptsCursorNavigation(candidate)) {
				MenuPanel.c.SetSelectedMenuElement(candidate.gameObject);
			} else {
				NavigationUtility.NavigateToDefaultInList(categoryItemGrid.transform);
			}
		}
	}

	public override void Navigate(MoveDirection moveDirection) {
		// Back and confirm act as one row: left and right move between them and up returns to the
		// categories. Any other selection uses the base navigation.
		if (MenuPanel.c.selectedMenuElement == confirmButton.gameObject) {
			if (moveDirection == MoveDirection.Up) {
				NavigateUpIntoCategory();
			}
			if (moveDirection == MoveDirection.Left) {
				MenuPanel.c.SetSelectedMenuElement(backButton.gameObject);
			}
		} else if (MenuPanel.c.selectedMenuElement == backButton.gameObject) {
			if (moveDirection == MoveDirection.Up) {
				NavigateUpIntoCategory();
			}
			if (moveDirection == MoveDirection.Right) {
				MenuPanel.c.SetSelectedMenuElement(confirmButton.gameObject);
			}
		} else {
			base.Navigate(moveDirection);
		}

	}

	protected override void NavigateIntoList() {
		// Entering the list focuses Edit first, then Load, and otherwise falls back to the base
		// behaviour.
		if (NavigationUtility.AcceptsCursorNavigation(editButton)) {
			MenuPanel.c.SetSelectedMenuElement(editButton.gameObject);
		} else if (NavigationUtility.AcceptsCursorNavigation(loadButton)) {
			MenuPanel.c.SetSelectedMenuElement(loadButton.gameObject);
		} else {
			base.NavigateIntoList();
		}
	}

	void OnResourceConfigSelected(InteractiveMenuElement element) {
		// The chosen preset replaces the working configuration with its GetCopy; the sliders are
		// then rebuilt and a resource-only regeneration requested.
		var l = element as LabelButton;
		if (l != null) {
			var r = l.loadedObject as ResourceConfig;
			if (r != null) {
				// local data for app display, tie to GameManager on accept or launch game
				currentResourceConfig = r.GetCopy();
				OnSelectedResourceConfig();
			}
		}
	}

	void OnRandomizePlusResourceConfigSelected(InteractiveMenuElement element) {
		// Wide randomization, then the same redraw and regeneration request as a preset choice.
		RandomizeResourceConfig(true);
		OnSelectedResourceConfig();
	}

	void OnRandomizeResourceConfigSelected(InteractiveMenuElement element) {
		RandomizeResourceConfig(false);
		OnSelectedResourceConfig();
	}

	void OnSelectedResourceConfig() {
		// The heightmap flag is left alone, so the preview keeps its terrain and only regenerates
		// resources.
		UpdateSlidersFromResourceConfig();
		isMapReadyForRegeneration = true;
	}

	void OnBackFromEditRules() {
		// After the rules editor returns, the menu reappears and the rule set summary is rebuilt
		// from the edited rule set.
		Show();
		ClearListItems();
		ShowListItemsForCategory(CreateGameProperty.RuleSet);
	}

	void OnBackFromEditVictoryConditions() {
		Show();
		ClearListItems();
		ShowListItemsForCategory(CreateGameProperty.VictoryConditions);
	}

	void UpdateSlidersFromResourceConfig() {
		// The old drop-down is refreshed while it still exists and the popup closed; rebuilding
		// the list then creates a fresh drop-down.
		RefreshResourceConfigDisplay();
		Menu.Instance.HidePopupMenu();
		ClearListItems();
		ShowListItemsForCategory(CreateGameProperty.Resources);
	}

	// assumes the currentResourceConfig from the app, not tied to GameManager until start game
	void RandomizeResourceConfig(bool isVeryRandom) {
		// max deviation from default
		float capacityRange = isVeryRandom ? 3f : 2f;
		float sizeRange = isVeryRandom ? 2f : 1.5f;
		// The normal mode draws from ±2 for capacity and ±1.5 for size; the "+" mode uses ±3 and
		// ±2. Positive draws pass through unchanged. A negative draw is turned into the rounded
		// reciprocal of its size, e.g. -0.25 becomes 4 and -1.6 becomes 1. Only records that have
		// a default definition are adjusted.
		foreach (var kvp in currentResourceConfig.resourceGenRecords) {
			var defaultGenDef = Data.Instance.DefaultResourceDef(kvp.Key);
			if (defaultGenDef != null) {
				float capacityRand = Random.Range(-capacityRange, capacityRange);
				if (capacityRand < 0) {
					// invert to favor large negative values - capacity increases as value goes down
					capacityRand = Mathf.RoundToInt(1f / -capacityRand);
				}
				kvp.Value.AdjustCapacity(capacityRand);
				// same deviation for patch size
				float sizeRand = Random.Range(-sizeRange, sizeRange);
				if (sizeRand < 0) {
					// invert to favor large negative values - size increases as value goes down
					sizeRand = Mathf.RoundToInt(1f / -sizeRand);
				}
				kvp.Value.AdjustPatchSize(sizeRand);
			}
		}
		// The randomized result is labelled with the "Random" key.
		currentResourceConfig.localizationKey = "Random";
	}

	void ShowRightClickMenu(InteractiveMenuElement pressedElement) {
		// Save and Save As popup for a row holding a resource configuration; Save is disabled when
		// the configuration is not editable.
		var buttonPressed = pressedElement as ListButton;
		if (buttonPressed != null) {
			var resourceConfig = buttonPressed.loadedObject as ResourceConfig;
			if (resourceConfig != null) {
				var menu = Menu.Instance.ShowPopupMenu();
				
				LabelButton saveButton = menu.AddLabelButton(TextDisplay.Text("MenuFunctionSave"));
				saveButton.onSelectedDelegate += resourceConfig.OnSavePressed;
				saveButton.SetDisabledState(!resourceConfig.isEditable);

				LabelButton saveAsButton = menu.AddLabelButton(TextDisplay.Text("SaveAs") + "...");
				saveAsButton.onSelectedDelegate += resourceConfig.OnSaveAsPressed;
			}
		}
	}

	void OnRandomizeSeedPressed(InteractiveMenuElement pressedElement) {
		// A new seed comes from the game manager's rng between 0 and int.MaxValue and a full
		// rebuild is requested. Every text element in the list is then redrawn so the seed input
		// shows the new value.
		MenuPanel.gm.specifiedRandomSeed = GameManager.Instance.rng.Next(0, int.MaxValue);
		randomSeedString.ChangeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.specifiedRandomSeed, false));
		OnRandomSeedChanged();
		// show updated value
		foreach (var item in listItems) {
			var button = item as TextElement;
			if (button != null) {
				button.UpdateDisplay();
			}
		}
	}

	void SelectAvailableBiomes() {
		// Sets each biome row's selection to whether its biome is in the available list.
		foreach (var item in listItems) {
			var button = item as ListButton;
			if (button != null) {
				var biome = button.loadedObject as Biome;
				if (biome != null) {
					item.SetSelectionState(IsBiomeSelected(biome, MenuPanel.gm.mapGenSettings.availableBiomes));
				}
			}
		}
	}

	bool IsBiomeSelected(Biome b, List<Biome> compareList) {
		// Match is by biome id, so a clone with a new id counts as a separate biome.
		foreach (var available in compareList) {
			if (b.id == available.id) {
				return true;
			}
		}
		return false;
	}

	ListButton AddScenario(Scenario scenario) {
		// Row whose payload is the scenario, labelled with its localized name.
		var scenarioListItem = GetListButton();
		scenarioListItem.loadedObject = scenario;
		scenarioListItem.buttonText.text = TextDisplay.Text(scenario.localizationKey);
		return scenarioListItem;
	}

	void AddBiome(Biome biome) {
		var biomeListItem = GetListButton();
		biomeListItem.loadedObject = biome;
		biomeListItem.buttonText.text = TextDisplay.LabelForBiome(biome);
	}

	ResourceGenDef CurrentDef(ItemType type) {
		// Uses the working configuration's record when present, otherwise the default definition
		// from Data. Slider edits then write into whichever object is returned.
		ResourceGenDef r;
		if (currentResourceConfig.resourceGenRecords.TryGetValue(type, out r)) {
			return r;
		}
		return Data.Instance.DefaultResourceDef(type);
	}

	void AddResourceConfigSlider(ItemType t) {
		// Whole-number positions run 0–30 for patch size and 0–51 for capacity, each mapped
		// through ResourceGenDef. The WithoutNotify setters keep the change handlers from firing
		// during setup. The labels show real values, not slider positions.
		var resourceSliderItem = GetGenericItem<ListSliderResourceConfig>(resourceSliderPrefab);
		resourceSliderItem.image.sprite = IconManager.SpriteForNaturalResource(t);
		resourceSliderItem.mainLabel.text = TextDisplay.LabelForNaturalResource(t);
		resourceSliderItem.loadedObject = t;

		ResourceGenDef def = CurrentDef(t);
		int capacity = def.capacity;
		int patchSize = def.patchSize;

		// patch size slider
		resourceSliderItem.slider.wholeNumbers = true;
		resourceSliderItem.slider.minValue = 0f;
		resourceSliderItem.slider.maxValue = 30f;
		resourceSliderItem.SetSliderWithoutNotify(ResourceGenDef.SliderValueForPatchSize(patchSize));
		resourceSliderItem.onSliderValueChanged += OnResourcePatchSizeSliderChanged;
		resourceSliderItem.valueLabel.text = TextDisplay.LocalizedNumber(patchSize);

		// capacity slider
		resourceSliderItem.secondarySlider.wholeNumbers = true;
		resourceSliderItem.secondarySlider.minValue = 0f;
		resourceSliderItem.secondarySlider.maxValue = 51f;
		resourceSliderItem.SetSecondarySliderWithoutNotify(ResourceGenDef.SliderValueForCapacity(capacity));
		resourceSliderItem.onSecondarySliderValueChanged += OnResourceCapacityChanged;
		resourceSliderItem.secondaryLabel.text = TextDisplay.LocalizedNumber(capacity);
	}

	void OnZoneSpreadChanged(ListSlider zoneSpreadSlider) {
		// The slider position becomes a zone scale through ZoneSpreadForSliderValue, stored on the
		// utility resource definition. The label shows a percentage, e.g. 25 of 50 reads 50. A
		// resource regeneration is requested and the configuration marked custom.
		ResourceGenDef def = CurrentDef(ItemType.UtilityNaturalResource);
		float tempSliderValue = zoneSpreadSlider.slider.value;
		float newScale = ResourceGenDef.ZoneSpreadForSliderValue(tempSliderValue);
		def.scale = newScale;
		float displayValue = Mathf.RoundToInt((tempSliderValue / zoneSpreadSlider.slider.maxValue) * 100f);
		zoneSpreadSlider.valueLabel.text = TextDisplay.LocalizedNumber(displayValue, true);
		Regenerate();

		currentResourceConfig.SetAsCustom();
		RefreshResourceConfigDisplay();
	}

	void OnResourceCapacityChanged(ListSlider itemConfigSlider) {
		// The slider position is rounded and mapped to a capacity for the resource in the row
		// payload. Unlike patch size and zone spread, this handler does not request a
		// regeneration.
		ListSliderResourceConfig resourceSlider = itemConfigSlider as ListSliderResourceConfig;
		if (resourceSlider != null) {
			ItemType loadedType;
			if (resourceSlider.loadedObject is ItemType) {
				loadedType = (ItemType)resourceSlider.loadedObject;

				ResourceGenDef def = CurrentDef(loadedType);
				// onSliderValueChanged / should only call for the matching same value
				int capacity = ResourceGenDef.CapacityFromSliderValue(Mathf.RoundToInt(resourceSlider.secondarySlider.value));
				def.capacity = capacity;
				resourceSlider.secondaryLabel.text = TextDisplay.LocalizedNumber(capacity);

				currentResourceConfig.SetAsCustom();
				RefreshResourceConfigDisplay();
			}
		}
	}

	void OnResourcePatchSizeSliderChanged(ListSlider itemConfigSlider) {
		// The slider position is rounded and mapped to a patch size, then a resource regeneration
		// is requested and the configuration marked custom.
		ListSliderResourceConfig resourceSlider = itemConfigSlider as ListSliderResourceConfig;
		if (resourceSlider != null) {
			ItemType loadedType;
			if (resourceSlider.loadedObject is ItemType) {
				loadedType = (ItemType)resourceSlider.loadedObject;

				ResourceGenDef def = CurrentDef(loadedType);
				// onSliderValueChanged / should only call for the matching same value
				int patchSize = ResourceGenDef.PatchSizeFromSlilderValue(Mathf.RoundToInt(resourceSlider.slider.value));
				def.patchSize = patchSize;
				resourceSlider.valueLabel.text = TextDisplay.LocalizedNumber(patchSize);
				Regenerate();

				currentResourceConfig.SetAsCustom();
				RefreshResourceConfigDisplay();
			}
		}
	}

	void RefreshResourceConfigDisplay() {
		// Updates the Resources category value and the drop-down row. It needs the Resources list
		// to be showing, because defaultResourceConfigItem is null otherwise.
		RefreshCategoryDisplay(CreateGameProperty.Resources);
		// a duplicate reference to defaultResourceConfigItem
		defaultResourceConfigItem.loadedObject = currentResourceConfig;
		defaultResourceConfigItem.buttonText.text = TextDisplay.GetLabel(currentResourceConfig);
	}

	ListButton AddDropDown() {
		// The drop-down is a list button built from dropDownPrefab.
		return GetListButton(dropDownPrefab);
	}

	void AddCoord(int radius) {
		// Payload is the radius, label is the area, and the row is preselected when it matches the
		// stored radius.
		ListButton coordItem = GetListButton();
		coordItem.loadedObject = radius;
		int displayValue = DisplayValueForTerritoryRadius(radius);
		coordItem.buttonText.text = TextDisplay.LocalizedNumber(displayValue, true);
		coordItem.SetSelectionState(MenuPanel.gm.startConditions.startingTerritoryRadius == radius);
	}

	ListButton AddResearchItem(RecipeType researchRecipe) {
		// Checkbox whose payload is the knowledge item the recipe unlocks, ticked when the
		// starting research already holds it; selection goes through OnSelectedItem.
		var button = GetGenericItem<CheckboxListItem>(Menu.Instance.checkboxItemPrefab);
		var resultType = Research.KnowledgeItemFromResearchRecipe(researchRecipe);
		button.SetSelectionState(MenuPanel.gm.startConditions.startingResearch.Count(resultType) > 0);
		button.loadedObject = resultType;
		button.onSelectedDelegate += OnSelectedItem;
		button.buttonText.text = TextDisplay.LabelForRecipeType(researchRecipe);
		return button;
	}

	TextElement AddStartingResourceItem(ItemType t) {
		// Input whose payload is the item type and whose text is its current starting count.
		var button = GetTextElement(Menu.Instance.textInputIconPrefab);
		button.buttonText.text = TextDisplay.LabelForItem(t);
		button.loadedObject = t;
		button.iconImage.sprite = IconManager.SpriteForItem(t);
		button.onEditedText += OnStartingResourceModified;
		button.inputField.text = TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.startingResources.Count(t));
		return button;
	}

	void OnStartingResourceModified(InteractiveMenuElement sender) {
		// The typed value replaces the stored count: all of the type are removed before the value
		// is added, so typing 50 leaves exactly 50, not 50 more. Start conditions are marked
		// custom.
		var r = sender as TextElement;
		if (r != null) {
			ItemType loadedType;
			if (r.loadedObject is ItemType) {
				loadedType = (ItemType)r.loadedObject;
				int intValue;
				if (!LocalizationManager.TryParseIntLocalized(r.inputField.text, out intValue)) {
					r.inputField.text = TextDisplay.LocalizedNumber(intValue);
				}
				MenuPanel.gm.startConditions.startingResources.RemoveAll(loadedType);
				MenuPanel.gm.startConditions.startingResources.AddItem(loadedType, intValue);
				MenuPanel.gm.startConditions.SetAsCustom();
			}
		}
	}

	void OnResearchToggleChanged(InteractiveMenuElement sender) {
		// All entries of the knowledge item are removed first, then exactly one is added when the
		// box is on; the row's selection state follows the toggle.
		var toggleSender = sender as CheckboxListItem;
		if (toggleSender != null) {
			ItemType loadedType;
			if (toggleSender.loadedObject is ItemType) {
				loadedType = (ItemType)toggleSender.loadedObject;
				MenuPanel.gm.startConditions.startingResearch.RemoveAll(loadedType);
				if (toggleSender.toggle.isOn) {
					MenuPanel.gm.startConditions.startingResearch.AddItem(loadedType, 1);
					toggleSender.SetSelectionState(true);
				} else {
					toggleSender.SetSelectionState(false);
				}
			}
		}
	}

	void OnSelectedStartStateItem(InteractiveMenuElement selectedItem) {
		MenuPanel.gm.startConditions.SetAsCustom();
	}

	protected override void OnSelectedItem(InteractiveMenuElement selectedItem) {
		// only call the parent class / handle 'back' for listed items that handle the event
		bool skipRefresh = false;
		var buttonSelected = selectedItem as ListButton;
		if (buttonSelected == null) {
			return;
		}		
		switch (selectedProperty) {

		case CreateGameProperty.AutoBase:
			// Rows carry "On" or "Off" strings. The value is written to PlayerPrefs under
			// "autoPositionBase" at once, as the existing comment explains.
			MenuPanel.gm.mapGenSettings.generateMapWithBaseRegion = (buttonSelected.loadedObject.Equals("On"));
			// immediately persist, since map gen settings aren't saved to settings file yet
			PlayerPrefs.SetInt("autoPositionBase", MenuPanel.gm.mapGenSettings.generateMapWithBaseRegion ? 1 : 0);
			isTerrainHeightmapStale = true;
			isMapReadyForRegeneration = true;
			OnChangedStartingMapItem();
			break;
		case CreateGameProperty.AvailableBiomes:
			// Available biome rows are multi-select toggles, so the base class does not get the
			// click.
			skipRefresh = true;
			// use text names for 'All' and 'None'
			var stringName = buttonSelected.loadedObject as string;
			if (stringName != null) {
				if (stringName == "None") {
					MenuPanel.gm.mapGenSettings.availableBiomes.Clear();
				} else if (stringName == "All") {
					MenuPanel.gm.mapGenSettings.availableBiomes.Clear();
					MenuPanel.gm.mapGenSettings.availableBiomes.AddRange(Data.Instance.biomeTemplateCache);
				}
				OnChangedStartingMapItem();
			} else {
				var itemBiome = buttonSelected.loadedObject as Biome;
				if (itemBiome != null) {
					// Toggling works by id: a selected biome is removed with every entry sharing
					// its id, an unselected one is added once, so ids never repeat in the list.
					if (IsBiomeSelected(itemBiome, MenuPanel.gm.mapGenSettings.availableBiomes)) {
						selectedItem.SetSelectionState(false);
						MenuPanel.gm.mapGenSettings.availableBiomes.RemoveAll(x => {
							return (x.id == itemBiome.id);
						});
					} else {
						selectedItem.SetSelectionState(true);
						MenuPanel.gm.mapGenSettings.availableBiomes.Add(itemBiome);
					}
					OnChangedStartingMapItem();
				}
			}
			// Runs after every change so rows match the list, including after the bulk "None" and
			// "All" actions.
			SelectAvailableBiomes();
			isTerrainHeightmapStale = true;
			isMapReadyForRegeneration = true;
			break;
		case CreateGameProperty.Biome:
			MenuPanel.gm.mapGenSettings.primaryBiome = (Biome)buttonSelected.loadedObject;
			isTerrainHeightmapStale = true;
			isMapReadyForRegeneration = true;
			OnChangedStartingMapItem();
			break;
		case CreateGameProperty.CompletedResearch:
			// Marks start conditions custom before toggling the research item; the base class is
			// skipped as for biomes.
			OnSelectedStartStateItem(selectedItem);
			OnResearchToggleChanged(selectedItem);
			skipRefresh = true;
			break;
		case CreateGameProperty.FlattenOrigin:
			MenuPanel.gm.mapGenSettings.flattenOrigin = (buttonSelected.loadedObject.Equals("On"));
			isTerrainHeightmapStale = true;
			isMapReadyForRegeneration = true;
			OnChangedStartingMapItem();
			break;
		case CreateGameProperty.MapSize:			
			MenuPanel.gm.mapGenSettings.sizeLimit = (MapSizeType)buttonSelected.loadedObject;
			// Edge handling
			MenuPanel.gm.mapGenSettings.lowerSeaEdges = (MenuPanel.gm.mapGenSettings.sizeLimit != MapSizeType.Infinite);
			isTerrainHeightmapStale = true;
			isMapReadyForRegeneration = true;
			OnChangedStartingMapItem();
			break;
		case CreateGameProperty.StartingResources:
			OnSelectedStartStateItem(selectedItem);
			break;
		case CreateGameProperty.StartingTerritory:
			// Payload is the radius; the row is selected exclusively. Start conditions are marked
			// custom even when the payload is not an int.
			if (buttonSelected.loadedObject is int) {
				int radius = (int)buttonSelected.loadedObject;
				MenuPanel.gm.startConditions.startingTerritoryRadius = radius;
				SelectItemExclusive(buttonSelected);
			}
			MenuPanel.gm.startConditions.SetAsCustom();
			break;
		}
		// The category push does not call RefreshCategoryDisplay, so the current list is displayed
		// once, not several times.
		if (buttonSelected.loadedObject is CreateGameProperty) {
			var nextProperty = (CreateGameProperty)buttonSelected.loadedObject;
			PushCategory(nextProperty);
			// when we push the category we don't directly call RefreshCategoryDisplay / so RefreshAllCategories() (with the check for category entered) wasn't called either
			// also avoid the potential for multiple calls to DisplayCurrentList()
		} else {
			RefreshCategoryDisplay(selectedProperty);
		}
		if (!skipRefresh) {
			base.OnSelectedItem(selectedItem);
		}
	}

	public void LoadPreset(object preset) {
		// Dispatches on the preset's type in a fixed order: rule set, start conditions, victory
		// conditions, map gen settings, scenario. An unmatched object changes nothing but still
		// redraws through BackFromLoadMenu.
		var rp = preset as RuleSet;
		if (rp != null) {
			MenuPanel.gm.ruleSet.LoadFromData(rp);
			MenuPanel.gm.ApplyAllRuleSets();
		} else {
			var sp = preset as StartConditions;
			if (sp != null) {
				MenuPanel.gm.startConditions.LoadFromData(sp);
			} else {
				var vp = preset as VictoryConditions;
				if (vp != null) {
					MenuPanel.gm.victoryConditions.LoadFromData(vp);
				} else {
					var mp = preset as MapGenSettings;
					if (mp != null) {
						MenuPanel.gm.mapGenSettings.LoadFromData(mp);
						startingMapType = StartingMapType.Random;
						specifiedStartingMap = null;
						isTerrainHeightmapStale = true;
						isMapReadyForRegeneration = true;
					} else {
						var cp = preset as Scenario;
						if (cp != null) {
							ApplyBuiltInScenario(cp);
							startingMapType = StartingMapType.Random;
						}
					}
				}
			}
		}
		BackFromLoadMenu();
	}

	void OnChangedStartingMapItem() {
		// Marks map generation settings as custom so the starting map shows as modified.
		MenuPanel.gm.mapGenSettings.SetAsCustom();
	}

	void OnModifiedStartConditionItem() {
		// Marks start conditions custom and redraws every category value.
		MenuPanel.gm.startConditions.SetAsCustom();
		RefreshAllCategories();
	}

	// Interface for the Resource config tester to tell us to regenerate
	public void Regenerate() {
		// Only raises the request, so the terrain stays and just the resources are regenerated on
		// the next frame.
		isMapReadyForRegeneration = true;
	}

	protected override void UpdateBackButton() {
	}

	public void UpdateCache() {
		// for resources that do not have unique generation files
		// keep the BlockManager's template resourceMergeInfo up to date
		foreach (var kvp in currentResourceConfig.resourceGenRecords) {
			ResourceGenData data;
			if (BlockManager.Instance.cachedResourceConfig.TryGetValue(kvp.Key, out data)) {
				data.capacity = kvp.Value.capacity;
			}
		}
	}

	IEnumerator GradualRegen() {
		// Same steps as OnRegeneratePressed, but the per-chunk work is spread over frames,
		// yielding after every four containers. The first pass handles coords from
		// ExpandingChunkList(20) that have terrain: it sets the preview state, computes zones and
		// adds noise layer resources. PostProcessInitialZones then runs once, and a second pass
		// generates entities, grass and textures for every container.
		isRegenerating = true;
		if (isTerrainHeightmapStale) {
			BlockManager.Instance.ClearTerrainGeneratorProperties();
			GameManager.ClearMap();
			BlockManager.Instance.ApplyTerrainGeneratorParameters();
			BlockManager.Instance.RandomizeAndBuildTerrain(MenuPanel.gm.mapGenSettings);
			isTerrainHeightmapStale = false;
		} else {
			RenderManager.Instance.Reset();
			BlockManager.Instance.ApplyTerrainGeneratorParameters();
		}

		BlockManager.Instance.ClearResourceZoneData();
		ResourceConfig.RandomizeAndLoad(currentResourceConfig.resourceGenRecords, BlockManager.Instance.cachedResourceConfig, BlockManager.Instance.randomSeed);
		BlockManager.Instance.LoadGenDataReferences();
		
		int counter = 0;
		List<Coord> preGenChunkList = GameUtility.ExpandingChunkList(20);
		foreach (Coord c in preGenChunkList) {
			TerrainContainer preGenContainer;
			// Coords with no terrain container are skipped and do not count toward the four per
			// frame.
			if (TerrainManager.Instance.terrainDictionary.TryGetValue(c, out preGenContainer)) {
				preGenContainer.AssignState(TerrainDisplayType.PreviewWithDummyResources);
				TerrainManager.Instance.zoneManager.CalcZones(preGenContainer);
				BlockManager.Instance.AddNoiseLayerResources(preGenContainer);
				if (++counter >= 4) {
					counter = 0;
					yield return null;
				}
			}
		}
		TerrainManager.Instance.zoneManager.PostProcessInitialZones();

		// pass 3 : add "software blocks", baseline terrain feature
		counter = 0;
		// The counter is reset so the second pass also yields every four containers; the flags are
		// cleared only when both passes finish.
		foreach (var kvp in TerrainManager.Instance.terrainDictionary) {
			var kvpContainer = kvp.Value;
			kvpContainer.hasFullResourceMap = true;
			kvpContainer.LoadOrGenerateTerrainEntities();
			kvpContainer.CalculateProceduralGrass();
			kvpContainer.DrawProceduralTerrainTextures();
			if (++counter >= 4) {
				counter = 0;
				yield return null;
			}
		}
		isRegenerating = false;
		isMapReadyForRegeneration = false;
	}

	public void OnRegeneratePressed() {
		// Synchronous regeneration. The map type is forced to Random and everything finishes
		// within the call, so the lists can be built straight after it. Zones and resources come
		// from one GenerateAllResourcesAndZones call, and only grass and textures are drawn per
		// container.
		startingMapType = StartingMapType.Random;
		isRegenerating = true;
		if (isTerrainHeightmapStale) {
			BlockManager.Instance.ClearTerrainGeneratorProperties();
			GameManager.ClearMap();
			// pass -1 : cached mapGenSettings for GameManager zone based generation
			BlockManager.Instance.ApplyTerrainGeneratorParameters();
			BlockManager.Instance.RandomizeAndBuildTerrain(MenuPanel.gm.mapGenSettings);
			isTerrainHeightmapStale = false;
		} else {
			RenderManager.Instance.Reset();
			BlockManager.Instance.ApplyTerrainGeneratorParameters();
		}

		BlockManager.Instance.ClearResourceZoneData();
		ResourceConfig.RandomizeAndLoad(currentResourceConfig.resourceGenRecords, BlockManager.Instance.cachedResourceConfig, BlockManager.Instance.randomSeed);
		BlockManager.Instance.LoadGenDataReferences();

		TerrainManager.Instance.AssignAllContainerStates(TerrainDisplayType.PreviewWithDummyResources);
		TerrainManager.Instance.GenerateAllResourcesAndZones();
		foreach (var kvp in TerrainManager.Instance.terrainDictionary) {
			var kvpContainer = kvp.Value;
			kvpContainer.CalculateProceduralGrass();
			kvpContainer.DrawProceduralTerrainTextures();
		}
		isRegenerating = false;
		isMapReadyForRegeneration = false;
	}
		
	//  Responds to the Confirm gameplay's mode, based on MenuPanel.gm.mapGenSettings
	public void OnCreatePressed() {
		// Creation is ignored while a regeneration is running.
		if (isRegenerating) {
			return;
		}
		Hide();
		GameManager.loadState = LoadState.LoadingMap;
		// Slider edits reach the game here: the working configuration is loaded into the block
		// manager's cache with the block manager's seed. Start conditions, rule sets and
		// population metadata are applied before the preview terrain is finalized and the game
		// begins.
		ResourceConfig.RandomizeAndLoad(currentResourceConfig.resourceGenRecords, BlockManager.Instance.cachedResourceConfig, BlockManager.Instance.randomSeed);
		if (startingMapType == StartingMapType.Random) {
			RenderManager.Instance.Reset();
		}
		MenuPanel.gm.ApplyStartConditions();
		MenuPanel.gm.ApplyAllRuleSets();
		MenuPanel.gm.CalcPopulationMetadata();
		TerrainManager.Instance.FinalizePreviewTerrain();
		GameManager.Instance.FinalizeCreatedMapAndBeginGame();
		CameraManager.Instance.AnimateNewMap();
	}

	public void OnEditButtonPressed() {
		// Starting map and start state open nested roots inside this menu. The rules and victory
		// editors are separate menus whose back and cancel delegates return here and rebuild the
		// matching summary.
		switch (selectedProperty) {
		case CreateGameProperty.StartingMap:
			PushRootCategory(CreateGameProperty.StartingMapRandom);
			break;
		case CreateGameProperty.StartState:
			PushRootCategory(CreateGameProperty.StartStateCustom);
			break;
		case CreateGameProperty.RuleSet:
			Menu.Instance.editRulesMenu.ShowRootWithDelegate(CreateGameProperty.RuleSet, OnBackFromEditRules, OnBackFromEditRules);
			break;
		case CreateGameProperty.VictoryConditions:
			Menu.Instance.editVictoryConditionsMenu.ShowRootWithDelegate(CreateGameProperty.VictoryConditions, OnBackFromEditVictoryConditions, OnBackFromEditVictoryConditions);
			break;
		}
	}

	public void OnLoadButtonPressed() {
		// Opens the file menu for the matching type with BackFromLoadMenu as the return path; the
		// starting map category loads map gen settings files.
		switch (selectedProperty) {
		case CreateGameProperty.Scenario:
			Menu.Instance.fileMenu.ShowLoad(FileType.Scenario, BackFromLoadMenu, true);
			break;
		case CreateGameProperty.StartingMap:
			Menu.Instance.fileMenu.ShowLoad(FileType.MapGenSettings, BackFromLoadMenu, true);
			break;
		case CreateGameProperty.RuleSet:
			Menu.Instance.fileMenu.ShowLoad(FileType.RuleSet, BackFromLoadMenu, true);
			break;
		case CreateGameProperty.StartState:
			Menu.Instance.fileMenu.ShowLoad(FileType.StartState, BackFromLoadMenu, true);
			break;
		case CreateGameProperty.VictoryConditions:
			Menu.Instance.fileMenu.ShowLoad(FileType.VictoryConditions, BackFromLoadMenu, true);
			break;
		}
	}

	protected override void OnSecondarySelectElement(InteractiveMenuElement element) {
		// After the base handling, a secondary click on a biome row opens an Edit and Copy popup
		// bound to that biome.
		base.OnSecondarySelectElement(element);
		var buttonPressed = element as ListButton;
		if (buttonPressed != null) {
			var biome = buttonPressed.loadedObject as Biome;
			if (biome != null) {
				var menu = Menu.Instance.ShowPopupMenu();
				LabelButton detailsButton = menu.AddLabelButton(TextDisplay.Text("Edit"));
				detailsButton.loadedObject = biome;
				detailsButton.onSelectedDelegate += OnEditBiome;

				LabelButton copyButton = menu.AddLabelButton(TextDisplay.Text("PlayerActionCopyProperties"));
				copyButton.loadedObject = biome;
				copyButton.onSelectedDelegate += OnCopyBiome;
			}
		}
	}

	// ListButton.loadedObject is the pass of the biome to be edited - still using concept of a 'displayed biome' on the Terrain Gen menu
	void OnEditBiome(InteractiveMenuElement sender) {
		// Built-in biomes are duplicated and the copy is edited; other biomes are edited in place.
		// The popup closes either way.
		var buttonSender = sender as LabelButton;
		if (buttonSender != null) {
			// apply the menu selection
			var biome = buttonSender.loadedObject as Biome;
			if (biome != null) {
				if (biome.fileSource == FileSource.BuiltIn) {
					// Clone the biome, edit it
					var biomeCopy = DuplicateBiome(biome);
					ShowEditBiome(biomeCopy);
				} else {
					ShowEditBiome(biome);
				}
			}
		}
		Menu.Instance.HidePopupMenu();
	}

	Biome DuplicateBiome(Biome b) {
		// The clone comes from a BiomeData round trip and gets the cache count before the add as
		// its id. Its file source becomes None, so editing it later changes it in place. Its name
		// gets the localized "Edit" suffix, and it is appended to both the cache and the current
		// list.
		var copiedBiome = BiomeData.LoadFromBiome(b).RestoredBiome();  // clone the 'biome prefab properties'
		copiedBiome.id = Data.Instance.biomeTemplateCache.Count;
		copiedBiome.fileSource = FileSource.None;
		copiedBiome.genFunction.displayName = b.genFunction.displayName + " (" + TextDisplay.Text("Edit") + ")";
		Data.Instance.biomeTemplateCache.Add(copiedBiome);
		AddBiome(copiedBiome);
		return copiedBiome;
	}

	void OnCopyBiome(InteractiveMenuElement sender) {
		var buttonSender = sender as LabelButton;
		if (buttonSender != null) {
			var biome = buttonSender.loadedObject as Biome;
			if (biome != null) {
				DuplicateBiome(biome);
				// Scrolls to the last list row, the one AddBiome just appended for the copy.
				SnapToMenuListItem(listItems[listItems.Count - 1].transform);
			}
		}
		Menu.Instance.HidePopupMenu();
	}

	void ShowEditBiome(Biome b) {
		// The menu hides, the block manager's cached primary biome is pointed at the biome and
		// that biome is rebuilt, then the terrain generation menu takes over;
		// ReturnFromBiomeEditing brings this menu back.
		Hide();
		BlockManager.Instance.cachedMapGenSettings.primaryBiome = b;
		BlockManager.Instance.RebuildSingleBiome();
		Menu.Instance.terrainGenMenu.displayedBiome = b;
		Menu.Instance.terrainGenMenu.ShowRoot();
	}

	void OnBackFromHeader(InteractiveMenuElement sender) {
		// Cancel on the header behaves like backing out of the list.
		NavigateBackFromList();
	}

	protected override void NavigateBackFromList() {
		// Clearing selectedProperty first hides the header buttons through
		// UpdateDisplayForSelectedRoot before the base class navigates back.
		selectedProperty = CreateGameProperty.None;
		UpdateDisplayForSelectedRoot();
		base.NavigateBackFromList();
	}
}

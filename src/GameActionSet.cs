/*
 * Defines the game's input actions as an InControl action set and picks one of two default binding
 * tables, keyboard and mouse or gamepad, from a constructor flag. The constructor then builds the
 * axis actions and loads any saved bindings from PlayerPrefs. It applies one-time binding
 * migrations, sets how in-game rebinding behaves, and adds exclusions to overlapping key combos so
 * a plain key stops firing when its modified form is held. Default bindings have to exist before
 * loading and the migrations run, because the per-action resets fall back to them. Callers also
 * use the public menu-navigation and neutral-axis fields as per-frame state shared with this
 * class.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

public class GameActionSet : PlayerActionSet
{
	/// <summary>
	/// Set once in the constructor. It chooses the default binding table, the PlayerPrefs key used
	/// for saving, the targeting action and the ToString text.
	/// </summary>
	private readonly bool isController;
	/// <summary>
	/// Cleared by TestForNeutralNavigation once MenuNavigate reads exactly Vector2.zero. Nothing in
	/// this class sets it to true.
	/// </summary>
	public bool isWaitingForNeutralMenuNavigation;

	/// <summary>
	/// Cleared by TestHoldForCameraNeutralAxis on the first check where none of the six move and
	/// horizontal-rotate camera actions is pressed.
	/// </summary>
	public bool isWaitingForNeutralAxis;

	public bool isWaitingForConfirmRelease;

	/// <summary>
	/// The repeat count, the cooldown and the held direction below are zeroed together by
	/// ResetMenuNavigationTimers.
	/// </summary>
	public int numMenuNavigationRepeats;

	public float menuNavigationCooldown;

	public MoveDirection heldMenuNavigationDirection;

	public readonly PlayerAction PrimaryAction;

	public readonly PlayerAction SecondaryAction;

	public readonly PlayerAction AltCursor;

	public readonly PlayerAction AltCursorReverse;

	public readonly PlayerAction Cancel;

	public readonly PlayerAction Delete;

	public readonly PlayerAction Help;

	public readonly PlayerAction TogglePause;

	public readonly PlayerAction ToggleHotbar;

	public readonly PlayerAction ToggleRemoveCursor;

	public readonly PlayerAction ToggleRemoveResourceTool;

	public readonly PlayerAction CameraLookMode;

	public readonly PlayerAction CameraPanMode;

	public readonly PlayerAction ToggleMoveCursor;

	public readonly PlayerAction TogglePickUpItemCursor;

	public readonly PlayerAction Upgrade;

	public readonly PlayerAction IncreaseToolSize;

	public readonly PlayerAction DecreaseToolSize;

	public readonly PlayerAction DataOverlay;

	public readonly PlayerAction ToggleGridOverlay;

	public readonly PlayerAction SteamPipeOverlay;

	public readonly PlayerAction ManaPipeOverlay;

	public readonly PlayerAction OmniPipeOverlay;

	public readonly PlayerAction WaterPipeOverlay;

	public readonly PlayerAction MiningOverlay;

	public readonly PlayerAction GridOverlay;

	public readonly PlayerAction BuildMenu;

	public readonly PlayerAction QuickBuild;

	public readonly PlayerAction ResearchMenu;

	public readonly PlayerAction EconomyMenu;

	public readonly PlayerAction StatusMenu;

	public readonly PlayerAction GoodsSupplyMenu;

	public readonly PlayerAction ProductionMenu;

	public readonly PlayerAction InventoryMenu;

	public readonly PlayerAction WorkerMenu;

	public readonly PlayerAction VictoryConditionsMenu;

	public readonly PlayerAction RecipeSelectMenu;

	public readonly PlayerAction PipetteTool;

	public readonly PlayerAction ActivateHotbarItem1;

	public readonly PlayerAction ActivateHotbarItem2;

	public readonly PlayerAction ActivateHotbarItem3;

	public readonly PlayerAction ActivateHotbarItem4;

	public readonly PlayerAction ActivateHotbarItem5;

	public readonly PlayerAction ActivateHotbarItem6;

	public readonly PlayerAction ActivateHotbarItem7;

	public readonly PlayerAction ActivateHotbarItem8;

	public readonly PlayerAction ActivateHotbarItem9;

	public readonly PlayerAction ActivateHotbarItem10;

	public readonly PlayerAction ActivateHotbarGroup1;

	public readonly PlayerAction ActivateHotbarGroup2;

	public readonly PlayerAction ActivateHotbarGroup3;

	public readonly PlayerAction ActivateHotbarGroup4;

	public readonly PlayerAction OpenGameMenu;

	public readonly PlayerAction QuickSave;

	public readonly PlayerAction Screenshot;

	public readonly PlayerAction CameraMoveForward;

	public readonly PlayerAction CameraMoveBack;

	public readonly PlayerAction CameraMoveLeft;

	public readonly PlayerAction CameraMoveRight;

	/// <summary>
	/// Built in the constructor from the four CameraMove* actions after their default bindings are
	/// added.
	/// </summary>
	public readonly PlayerTwoAxisAction CameraMove;

	public readonly PlayerAction CameraRotateCounterClockwise;

	public readonly PlayerAction CameraRotateClockwise;

	public readonly PlayerAction CameraRotateVerticalUp;

	public readonly PlayerAction CameraRotateVerticalDown;

	public readonly PlayerTwoAxisAction CameraRotate;

	public readonly PlayerAction WorldCursorLeft;

	public readonly PlayerAction WorldCursorRight;

	public readonly PlayerAction WorldCursorForward;

	public readonly PlayerAction WorldCursorBack;

	public readonly PlayerAction WorldCursorUp;

	public readonly PlayerAction WorldCursorDown;

	public readonly PlayerTwoAxisAction MenuNavigate;

	public readonly PlayerAction MenuTabLeft;

	public readonly PlayerAction MenuTabRight;

	public readonly PlayerAction CameraZoomIn;

	public readonly PlayerAction CameraZoomOut;

	/// <summary>
	/// Built from CameraZoomOut as the negative side and CameraZoomIn as the positive side.
	/// </summary>
	public readonly PlayerOneAxisAction CameraZoom;

	public readonly PlayerAction ObjectRotate;

	public readonly PlayerAction ObjectRotateReverse;

	public readonly PlayerAction AdminConsole;

	public readonly PlayerAction ActivateBlock;

	public readonly PlayerAction NextSong;

	public readonly PlayerAction PreviousSong;

	public readonly PlayerAction CopyProperties;

	public readonly PlayerAction PasteProperties;

	public readonly PlayerAction ColumnSelectMode;

	public readonly PlayerAction BlockSelectMode;

	public readonly PlayerAction CloseTopMenu;

	public readonly PlayerAction MenuNavigateLeft;

	public readonly PlayerAction MenuNavigateRight;

	public readonly PlayerAction MenuNavigateUp;

	public readonly PlayerAction MenuNavigateDown;

	public readonly PlayerAction MenuConfirm;

	public readonly PlayerAction AdvanceTutorial;

	/// <summary>
	/// Scratch buffer kept for reuse by AddExclude, which clears it at the start of each call. Its
	/// contents are only meaningful during that call.
	/// </summary>
	private List<Key> tempKeyList;

	/// <summary>
	/// Every action is created first, then given defaults from one table, then composed into axis
	/// actions, then overlaid with saved bindings. After that come the migrations, the rebinding
	/// options and the key exclusions.
	/// </summary>
	public GameActionSet(bool useControllerBindings = false)
	{
		this.isController = useControllerBindings;
		tempKeyList = new List<Key>();
		// Each string becomes the action's name within the set.
		PrimaryAction = CreateGameAction("PlayerActionPrimary");
		SecondaryAction = CreateGameAction("PlayerActionSecondary");
		AltCursor = CreateGameAction("PlayerActionAlt");
		AltCursorReverse = CreateGameAction("PlayerActionAltReverse");
		Cancel = CreateGameAction("PlayerActionCancel");
		CloseTopMenu = CreateGameAction("PlayerActionCloseTopMenu");
		Delete = CreateGameAction("PlayerActionDelete");
		Help = CreateGameAction("PlayerActionHelp");
		BuildMenu = CreateGameAction("PlayerActionBuildMenu");
		QuickBuild = CreateGameAction("PlayerActionQuickBuild");
		ResearchMenu = CreateGameAction("PlayerActionResearchMenu");
		InventoryMenu = CreateGameAction("PlayerActionInventoryMenu");
		ProductionMenu = CreateGameAction("PlayerActionProductionMenu");
		VictoryConditionsMenu = CreateGameAction("PlayerActionVictoryConditionsMenu");
		EconomyMenu = CreateGameAction("PlayerActionEconomyMenu");
		GoodsSupplyMenu = CreateGameAction("PlayerActionGoodsSupplyMenu");
		WorkerMenu = CreateGameAction("PlayerActionWorkerMenu");
		StatusMenu = CreateGameAction("PlayerActionStatus");
		TogglePause = CreateGameAction("PlayerActionTogglePause");
		ToggleMoveCursor = CreateGameAction("PlayerActionToggleMoveCursor");
		TogglePickUpItemCursor = CreateGameAction("CursorToolPickUpItem");
		ToggleHotbar = CreateGameAction("PlayerActionToggleHotbar");
		ToggleRemoveCursor = CreateGameAction("PlayerActionToggleRemoveCursor");
		ToggleRemoveResourceTool = CreateGameAction("PlayerActionToggleRemoveResourceTool");
		CameraLookMode = CreateGameAction("PlayerActionCameraLookMode");
		CameraPanMode = CreateGameAction("PlayerActionCameraPanMode");
		Upgrade = CreateGameAction("PlayerActionUpgrade");
		IncreaseToolSize = CreateGameAction("PlayerActionIncreaseToolSize");
		DecreaseToolSize = CreateGameAction("PlayerActionDecreaseToolSize");
		ColumnSelectMode = CreateGameAction("PlayerActionColumnSelectMode");
		BlockSelectMode = CreateGameAction("PlayerActionBlockSelectMode");
		DataOverlay = CreateGameAction("PlayerActionDataOverlay");
		ToggleGridOverlay = CreateGameAction("PlayerActionGridOverlay");
		SteamPipeOverlay = CreateGameAction("PlayerActionSteamPipeOverlay");
		WaterPipeOverlay = CreateGameAction("PlayerActionFluidPipeOverlay");
		ManaPipeOverlay = CreateGameAction("PlayerActionManaPipeOverlay");
		OmniPipeOverlay = CreateGameAction("PlayerActionOmniPipeOverlay");
		MiningOverlay = CreateGameAction("PlayerActionMiningOverlay");
		GridOverlay = CreateGameAction("PlayerActionOverheadGridView");
		PipetteTool = CreateGameAction("PlayerActionCopyCursorHighlight");
		ActivateHotbarItem1 = CreateGameAction("ActivateHotbarItem1");
		ActivateHotbarItem2 = CreateGameAction("ActivateHotbarItem2");
		ActivateHotbarItem3 = CreateGameAction("ActivateHotbarItem3");
		ActivateHotbarItem4 = CreateGameAction("ActivateHotbarItem4");
		ActivateHotbarItem5 = CreateGameAction("ActivateHotbarItem5");
		ActivateHotbarItem6 = CreateGameAction("ActivateHotbarItem6");
		ActivateHotbarItem7 = CreateGameAction("ActivateHotbarItem7");
		ActivateHotbarItem8 = CreateGameAction("ActivateHotbarItem8");
		ActivateHotbarItem9 = CreateGameAction("ActivateHotbarItem9");
		ActivateHotbarItem10 = CreateGameAction("ActivateHotbarItem10");
		ActivateHotbarGroup1 = CreateGameAction("ActivateHotbarGroup1");
		ActivateHotbarGroup2 = CreateGameAction("ActivateHotbarGroup2");
		ActivateHotbarGroup3 = CreateGameAction("ActivateHotbarGroup3");
		ActivateHotbarGroup4 = CreateGameAction("ActivateHotbarGroup4");
		ActivateBlock = CreateGameAction("PlayerActionActivateBlock");
		OpenGameMenu = CreateGameAction("PlayerActionOpenGameMenu");
		AdvanceTutorial = CreateGameAction("PlayerActionAdvanceTutorial");
		QuickSave = CreateGameAction("PlayerActionQuickSave");
		Screenshot = CreateGameAction("PlayerActionScreenshot");
		AdminConsole = CreateGameAction("PlayerActionAdminConsole");
		NextSong = CreateGameAction("PlayerActionNextSong");
		PreviousSong = CreateGameAction("PlayerActionPreviousSong");
		CopyProperties = CreateGameAction("PlayerActionCopyProperties");
		PasteProperties = CreateGameAction("PlayerActionPasteProperties");
		CameraMoveLeft = CreateGameAction("PlayerActionCameraMoveLeft");
		CameraMoveRight = CreateGameAction("PlayerActionCameraMoveRight");
		CameraMoveBack = CreateGameAction("PlayerActionCameraMoveBack");
		CameraMoveForward = CreateGameAction("PlayerActionCameraMoveForward");
		CameraRotateCounterClockwise = CreateGameAction("PlayerActionCameraRotateCounterClockwise");
		CameraRotateClockwise = CreateGameAction("PlayerActionCameraRotateClockwise");
		CameraRotateVerticalUp = CreateGameAction("PlayerActionCameraRotateVerticalUp");
		CameraRotateVerticalDown = CreateGameAction("PlayerActionCameraRotateVerticalDown");
		WorldCursorBack = CreateGameAction("PlayerActionWorldCursorBack");
		WorldCursorForward = CreateGameAction("PlayerActionWorldCursorForward");
		WorldCursorLeft = CreateGameAction("PlayerActionWorldCursorLeft");
		WorldCursorRight = CreateGameAction("PlayerActionWorldCursorRight");
		WorldCursorUp = CreateGameAction("PlayerActionWorldCursorUp");
		WorldCursorDown = CreateGameAction("PlayerActionWorldCursorDown");
		MenuTabLeft = CreateGameAction("PlayerActionMenuTabLeft");
		MenuTabRight = CreateGameAction("PlayerActionMenuTabRight");
		CameraZoomIn = CreateGameAction("PlayerActionCameraZoomIn");
		CameraZoomOut = CreateGameAction("PlayerActionCameraZoomOut");
		ObjectRotate = CreateGameAction("PlayerActionObjectRotate");
		ObjectRotateReverse = CreateGameAction("PlayerActionObjectRotateReverse");
		MenuConfirm = CreateGameAction("PlayerActionMenuConfirm");
		MenuNavigateLeft = CreateGameAction("PlayerActionMenuNavigateLeft");
		MenuNavigateRight = CreateGameAction("PlayerActionMenuNavigateRight");
		MenuNavigateUp = CreateGameAction("PlayerActionMenuNavigateUp");
		MenuNavigateDown = CreateGameAction("PlayerActionMenuNavigateDown");
		// Defaults must be added before LoadBindings. The ResetBindings calls in the migration
		// block below, and the Cancel reset, restore these defaults.
		if (isController)
		{
			AddControllerBindings();
		}
		else
		{
			AddKeyboardBindings();
		}
		// Argument order is negative X, positive X, negative Y, positive Y. With only
		// MenuNavigateUp held, MenuNavigate reads (0, 1). For CameraRotate, clockwise is the
		// negative X side and vertical up is the negative Y side.
		CameraMove = CreateTwoAxisPlayerAction(CameraMoveLeft, CameraMoveRight, CameraMoveBack, CameraMoveForward);
		CameraRotate = CreateTwoAxisPlayerAction(CameraRotateClockwise, CameraRotateCounterClockwise, CameraRotateVerticalUp, CameraRotateVerticalDown);
		MenuNavigate = CreateTwoAxisPlayerAction(MenuNavigateLeft, MenuNavigateRight, MenuNavigateDown, MenuNavigateUp);
		CameraZoom = CreateOneAxisPlayerAction(CameraZoomOut, CameraZoomIn);
		// If a saved string exists, it replaces the defaults added above. Otherwise the defaults
		// stay.
		LoadBindings();
		// Each check uses an empty binding list as the sign that an action lost its binding, and
		// restores that action's defaults. WorldCursorForward alone stands in for all four cursor
		// directions. SaveBindings runs whenever the version is below 2.01, even if nothing was
		// reset.
		if (ChangeNotes.GameVersionFloat < 2.01f)
		{
			if (!isController && WorldCursorForward.Bindings.Count == 0)
			{
				WorldCursorForward.ResetBindings();
				WorldCursorBack.ResetBindings();
				WorldCursorLeft.ResetBindings();
				WorldCursorRight.ResetBindings();
			}
			if (isController && AltCursor.Bindings.Count == 0)
			{
				AltCursor.ResetBindings();
			}
			if (!isController && AltCursorReverse.Bindings.Count == 0)
			{
				AltCursorReverse.ResetBindings();
			}
			SaveBindings();
		}
		// If Cancel is bound to Escape, it goes back to its defaults. On the keyboard set that is
		// the right mouse button. The controller table gives Cancel no default, so there it ends
		// up unbound.
		if (Cancel.HasBinding(new KeyBindingSource(Key.Escape)))
		{
			Cancel.ResetBindings();
		}
		// Duplicates are allowed within the set, so one key can drive several actions. Each listen
		// session captures a single binding.
		BindingListenOptions bindingListenOptions = new BindingListenOptions();
		bindingListenOptions.AllowDuplicateBindingsPerSet = true;
		bindingListenOptions.MaxAllowedBindings = 1u;
		if (isController)
		{
			bindingListenOptions.IncludeMouseButtons = true;
			bindingListenOptions.IncludeMouseScrollWheel = true;
			bindingListenOptions.IncludeKeys = true;
			bindingListenOptions.IncludeControllers = true;
		}
		else
		{
			bindingListenOptions.IncludeMouseButtons = true;
			bindingListenOptions.IncludeMouseScrollWheel = true;
			bindingListenOptions.IncludeKeys = true;
			bindingListenOptions.IncludeControllers = true;
		}
		base.ListenOptions = bindingListenOptions;
		// Returning false discards the captured input. Left mouse is refused for every action
		// except PrimaryAction, and Escape is refused for all actions. For example, clicking left
		// mouse while rebinding Delete stops listening and refreshes the controls menu, leaving
		// Delete unchanged.
		base.ListenOptions.OnBindingFound = (PlayerAction action, BindingSource BindingSource) =>
		{
			bool flag = false;
			if (BindingSource == new MouseBindingSource(Mouse.LeftButton) && action != PrimaryAction)
			{
				flag = true;
			}
			if (BindingSource == new KeyBindingSource(Key.Escape))
			{
				flag = true;
			}
			if (flag)
			{
				action.StopListeningForBinding();
				Menu.Instance.controlsMenu.OnBindingChanged();
				return false;
			}
			return true;
		};
		// Every accepted binding is saved to PlayerPrefs immediately, so an exit without an
		// explicit save keeps it.
		base.ListenOptions.OnBindingAdded = delegate
		{
			Menu.Instance.controlsMenu.OnBindingChanged();
			SaveBindings();
		};
		// Runs after loading and migration, so the exclusions are built from the bindings the
		// player actually has.
		AddExcludeKeys();
	}

	/// <summary>
	/// Returns menu auto-repeat to its idle state: no cooldown, no held direction, no repeats
	/// counted.
	/// </summary>
	public void ResetMenuNavigationTimers()
	{
		menuNavigationCooldown = 0f;
		heldMenuNavigationDirection = MoveDirection.None;
		numMenuNavigationRepeats = 0;
	}

	/// <summary>
	/// Both branches call CreatePlayerAction with the same key.
	/// </summary>
	private PlayerAction CreateGameAction(string key)
	{
		if (isController)
		{
			return CreatePlayerAction(key);
		}
		return CreatePlayerAction(key);
	}

	/// <summary>
	/// Each pair is a plain action and its modified form. With the keyboard defaults those are R
	/// with Shift+R, and Tab with Shift+Tab.
	/// </summary>
	private void AddExcludeKeys()
	{
		AddExcludePair(ObjectRotate, ObjectRotateReverse);
		AddExcludePair(AltCursor, AltCursorReverse);
	}

	/// <summary>
	/// Looks only at the first key binding of each action. If either has none, as in the gamepad
	/// set, nothing is changed. Once any key is shared by both combos, exclusions are added in both
	/// directions and the method returns.
	/// </summary>
	private void AddExcludePair(PlayerAction p1, PlayerAction p2)
	{
		if (TryGetKeyBindingSource(p1, out var foundSource) && TryGetKeyBindingSource(p2, out var foundSource2))
		{
			KeyCombo control = foundSource.Control;
			KeyCombo control2 = foundSource2.Control;
			for (int i = 0; i < control.IncludeCount; i++)
			{
				for (int j = 0; j < control2.IncludeCount; j++)
				{
					Key include = control.GetInclude(i);
					if (control2.GetInclude(j) == include)
					{
						AddExclude(foundSource, foundSource2);
						AddExclude(foundSource2, foundSource);
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Every key in source1's combo that is missing from source2's combo is added to source2 as an
	/// excluded key. Example: source1 Shift+R and source2 R turn source2 into R-without-Shift. In
	/// the reverse call, source1 R and source2 Shift+R, R is already in source2, so nothing is
	/// added. Net effect: R no longer fires while Shift is held.
	/// </summary>
	private void AddExclude(KeyBindingSource source1, KeyBindingSource source2)
	{
		KeyCombo control = source1.Control;
		KeyCombo control2 = source2.Control;
		// The list is shared across calls, so it is emptied before it collects this call's keys.
		tempKeyList.Clear();
		for (int i = 0; i < control.IncludeCount; i++)
		{
			Key include = control.GetInclude(i);
			bool flag = false;
			for (int j = 0; j < control2.IncludeCount; j++)
			{
				Key include2 = control2.GetInclude(j);
				if (include == include2)
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				tempKeyList.Add(include);
			}
		}
		foreach (Key item in tempKeyList)
		{
			// AndNot returns a combo, which is written back to source2.Control. Each loop pass
			// builds on the previous one.
			KeyCombo control3 = source2.Control.AndNot(item);
			source2.Control = control3;
		}
	}

	/// <summary>
	/// Returns the first KeyBindingSource in the action's bindings and skips mouse and device
	/// sources. Returns false with null if there is none.
	/// </summary>
	private bool TryGetKeyBindingSource(PlayerAction a, out KeyBindingSource foundSource)
	{
		foreach (BindingSource binding in a.Bindings)
		{
			if (binding is KeyBindingSource keyBindingSource)
			{
				foundSource = keyBindingSource;
				return true;
			}
		}
		foundSource = null;
		return false;
	}

	/// <summary>
	/// Several inputs are shared by more than one action, and those actions fire together. R drives
	/// ResearchMenu and ObjectRotate, and Return drives ActivateBlock and MenuConfirm. The arrows
	/// drive both MenuNavigate and WorldCursor, and PageUp/PageDown drive both tool size and
	/// WorldCursorUp/Down. The right mouse button drives Cancel, SecondaryAction and
	/// CameraLookMode.
	/// </summary>
	private void AddKeyboardBindings()
	{
		BuildMenu.AddDefaultBinding(Key.B);
		QuickBuild.AddDefaultBinding(Key.E);
		DataOverlay.AddDefaultBinding(Key.F);
		ToggleGridOverlay.AddDefaultBinding(Key.G);
		ToggleHotbar.AddDefaultBinding(Key.H);
		InventoryMenu.AddDefaultBinding(Key.I);
		TogglePickUpItemCursor.AddDefaultBinding(Key.J);
		WorkerMenu.AddDefaultBinding(Key.K);
		GoodsSupplyMenu.AddDefaultBinding(Key.L);
		ToggleMoveCursor.AddDefaultBinding(Key.M);
		EconomyMenu.AddDefaultBinding(Key.O);
		ProductionMenu.AddDefaultBinding(Key.P);
		PipetteTool.AddDefaultBinding(Key.Q);
		ResearchMenu.AddDefaultBinding(Key.R);
		ObjectRotate.AddDefaultBinding(Key.R);
		// This overlaps with ObjectRotate's R. AddExcludeKeys later narrows ObjectRotate to R
		// without Shift, so Shift+R triggers only the reverse.
		ObjectRotateReverse.AddDefaultBinding(new KeyCombo(Key.Shift, Key.R));
		StatusMenu.AddDefaultBinding(Key.T);
		ToggleRemoveCursor.AddDefaultBinding(Key.X);
		ToggleRemoveResourceTool.AddDefaultBinding(new KeyCombo(Key.Control, Key.X));
		VictoryConditionsMenu.AddDefaultBinding(Key.V);
		Upgrade.AddDefaultBinding(Key.U);
		CloseTopMenu.AddDefaultBinding(Key.Z);
		Cancel.AddDefaultBinding(Mouse.RightButton);
		AltCursor.AddDefaultBinding(Key.Tab);
		// Paired with AltCursor's Tab in AddExcludeKeys, in the same way as the R and Shift+R
		// rotate pair.
		AltCursorReverse.AddDefaultBinding(new KeyCombo(Key.Shift, Key.Tab));
		PrimaryAction.AddDefaultBinding(Mouse.LeftButton);
		SecondaryAction.AddDefaultBinding(Mouse.RightButton);
		Delete.AddDefaultBinding(Key.Delete);
		Help.AddDefaultBinding(Key.Period);
		TogglePause.AddDefaultBinding(Key.Space);
		CameraLookMode.AddDefaultBinding(Mouse.RightButton);
		CameraPanMode.AddDefaultBinding(Mouse.MiddleButton);
		IncreaseToolSize.AddDefaultBinding(Key.PageUp);
		DecreaseToolSize.AddDefaultBinding(Key.PageDown);
		ActivateBlock.AddDefaultBinding(Key.Return);
		AdminConsole.AddDefaultBinding(Key.Backquote);
		ActivateHotbarItem1.AddDefaultBinding(Key.Key1);
		ActivateHotbarItem2.AddDefaultBinding(Key.Key2);
		ActivateHotbarItem3.AddDefaultBinding(Key.Key3);
		ActivateHotbarItem4.AddDefaultBinding(Key.Key4);
		ActivateHotbarItem5.AddDefaultBinding(Key.Key5);
		ActivateHotbarItem6.AddDefaultBinding(Key.Key6);
		ActivateHotbarItem7.AddDefaultBinding(Key.Key7);
		ActivateHotbarItem8.AddDefaultBinding(Key.Key8);
		ActivateHotbarItem9.AddDefaultBinding(Key.Key9);
		// Key0 maps to item 10, which matches case 0 in ActionForHotbarIndex.
		ActivateHotbarItem10.AddDefaultBinding(Key.Key0);
		ActivateHotbarGroup1.AddDefaultBinding(Key.F1);
		ActivateHotbarGroup2.AddDefaultBinding(Key.F2);
		ActivateHotbarGroup3.AddDefaultBinding(Key.F3);
		ActivateHotbarGroup4.AddDefaultBinding(Key.F4);
		OpenGameMenu.AddDefaultBinding(Key.F10);
		QuickSave.AddDefaultBinding(Key.F5);
		Screenshot.AddDefaultBinding(Key.F11);
		NextSong.AddDefaultBinding(Key.RightBracket);
		PreviousSong.AddDefaultBinding(Key.LeftBracket);
		CopyProperties.AddDefaultBinding(new KeyCombo(Key.Control, Key.C));
		PasteProperties.AddDefaultBinding(new KeyCombo(Key.Control, Key.V));
		CameraMoveLeft.AddDefaultBinding(Key.A);
		CameraMoveRight.AddDefaultBinding(Key.D);
		CameraMoveBack.AddDefaultBinding(Key.S);
		CameraMoveForward.AddDefaultBinding(Key.W);
		CameraZoomIn.AddDefaultBinding(Mouse.PositiveScrollWheel);
		CameraZoomOut.AddDefaultBinding(Mouse.NegativeScrollWheel);
		MenuNavigateUp.AddDefaultBinding(Key.UpArrow);
		MenuNavigateDown.AddDefaultBinding(Key.DownArrow);
		MenuNavigateLeft.AddDefaultBinding(Key.LeftArrow);
		MenuNavigateRight.AddDefaultBinding(Key.RightArrow);
		WorldCursorForward.AddDefaultBinding(Key.UpArrow);
		WorldCursorBack.AddDefaultBinding(Key.DownArrow);
		WorldCursorLeft.AddDefaultBinding(Key.LeftArrow);
		WorldCursorRight.AddDefaultBinding(Key.RightArrow);
		WorldCursorUp.AddDefaultBinding(Key.PageUp);
		WorldCursorDown.AddDefaultBinding(Key.PageDown);
		MenuConfirm.AddDefaultBinding(Key.Return);
	}

	/// <summary>
	/// As on the keyboard, inputs are shared between actions. The left stick drives both menu
	/// navigation and camera movement, and the D-pad drives both menu navigation and the world
	/// cursor. Action4 drives AdvanceTutorial and PipetteTool, the bumpers drive object rotation
	/// and menu tabs, and the triggers drive tool size and WorldCursorUp/Down.
	/// </summary>
	private void AddControllerBindings()
	{
		MenuNavigateUp.AddDefaultBinding(InputControlType.DPadUp);
		MenuNavigateDown.AddDefaultBinding(InputControlType.DPadDown);
		MenuNavigateLeft.AddDefaultBinding(InputControlType.DPadLeft);
		MenuNavigateRight.AddDefaultBinding(InputControlType.DPadRight);
		MenuNavigateUp.AddDefaultBinding(InputControlType.LeftStickUp);
		MenuNavigateDown.AddDefaultBinding(InputControlType.LeftStickDown);
		MenuNavigateLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
		MenuNavigateRight.AddDefaultBinding(InputControlType.LeftStickRight);
		MenuConfirm.AddDefaultBinding(InputControlType.Action1);
		CloseTopMenu.AddDefaultBinding(InputControlType.Action2);
		BuildMenu.AddDefaultBinding(InputControlType.Action3);
		AdvanceTutorial.AddDefaultBinding(InputControlType.Action4);
		PipetteTool.AddDefaultBinding(InputControlType.Action4);
		// Pause is bound to three control names and the game menu to three more, so any one of
		// those buttons works.
		TogglePause.AddDefaultBinding(InputControlType.Back);
		TogglePause.AddDefaultBinding(InputControlType.Select);
		TogglePause.AddDefaultBinding(InputControlType.View);
		AltCursor.AddDefaultBinding(InputControlType.RightStickButton);
		AltCursorReverse.AddDefaultBinding(InputControlType.LeftStickButton);
		OpenGameMenu.AddDefaultBinding(InputControlType.Start);
		OpenGameMenu.AddDefaultBinding(InputControlType.Menu);
		OpenGameMenu.AddDefaultBinding(InputControlType.Plus);
		IncreaseToolSize.AddDefaultBinding(InputControlType.RightTrigger);
		DecreaseToolSize.AddDefaultBinding(InputControlType.LeftTrigger);
		ObjectRotate.AddDefaultBinding(InputControlType.RightBumper);
		ObjectRotateReverse.AddDefaultBinding(InputControlType.LeftBumper);
		CameraMoveLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
		CameraMoveRight.AddDefaultBinding(InputControlType.LeftStickRight);
		CameraMoveBack.AddDefaultBinding(InputControlType.LeftStickDown);
		CameraMoveForward.AddDefaultBinding(InputControlType.LeftStickUp);
		WorldCursorForward.AddDefaultBinding(InputControlType.DPadUp);
		WorldCursorBack.AddDefaultBinding(InputControlType.DPadDown);
		WorldCursorLeft.AddDefaultBinding(InputControlType.DPadLeft);
		WorldCursorRight.AddDefaultBinding(InputControlType.DPadRight);
		WorldCursorUp.AddDefaultBinding(InputControlType.RightTrigger);
		WorldCursorDown.AddDefaultBinding(InputControlType.LeftTrigger);
		// Stick-left goes to the clockwise action, which is the negative X side of CameraRotate.
		CameraRotateClockwise.AddDefaultBinding(InputControlType.RightStickLeft);
		CameraRotateCounterClockwise.AddDefaultBinding(InputControlType.RightStickRight);
		CameraRotateVerticalUp.AddDefaultBinding(InputControlType.RightStickUp);
		CameraRotateVerticalDown.AddDefaultBinding(InputControlType.RightStickDown);
		MenuTabLeft.AddDefaultBinding(InputControlType.LeftBumper);
		MenuTabRight.AddDefaultBinding(InputControlType.RightBumper);
	}

	/// <summary>
	/// Separate keys let the keyboard set and the controller set save and load independently of
	/// each other.
	/// </summary>
	private static string BindingsPrefKey(bool useControllerPref)
	{
		if (!useControllerPref)
		{
			return "Bindings";
		}
		return "GamepadBindings";
	}

	/// <summary>
	/// With no saved key, nothing happens and the default bindings stay.
	/// </summary>
	private void LoadBindings()
	{
		string key = BindingsPrefKey(isController);
		if (PlayerPrefs.HasKey(key))
		{
			string s = PlayerPrefs.GetString(key);
			Load(s);
			// A missing ControllerSetupVersion reads as 0, so older controller saves get the Menu
			// and View buttons added once. The result is saved, and the stored version of 1 stops
			// the step from repeating. Fresh controller setups skip this step because they have no
			// saved key.
			if (isController && PlayerPrefs.GetInt("ControllerSetupVersion") < 1)
			{
				OpenGameMenu.AddBinding(new DeviceBindingSource(InputControlType.Menu));
				TogglePause.AddBinding(new DeviceBindingSource(InputControlType.View));
				SaveBindings();
				PlayerPrefs.SetInt("ControllerSetupVersion", 1);
			}
		}
	}

	private void AssignDefaultIfUnMapped(PlayerAction action)
	{
		foreach (BindingSource regularBinding in action.regularBindings)
		{
		}
	}

	/// <summary>
	/// The gamepad set always targets with MenuConfirm. The keyboard set uses SecondaryAction when
	/// the preference is on, otherwise PrimaryAction.
	/// </summary>
	public PlayerAction PlayerTargetingAction()
	{
		if (isController)
		{
			return MenuConfirm;
		}
		if (Preferences.IsSecondaryTargeting)
		{
			return SecondaryAction;
		}
		return PrimaryAction;
	}

	/// <summary>
	/// The whole set is serialized into one string under the per-device key. LoadBindings reads it
	/// back on the next construction.
	/// </summary>
	public void SaveBindings()
	{
		string data = Save();
		PlayerPrefs.SetString(BindingsPrefKey(isController), data);
	}

	/// <summary>
	/// Reset restores the in-memory defaults. Deleting the key makes the next construction start
	/// from defaults too, because LoadBindings will find nothing.
	/// </summary>
	public void ResetBindings()
	{
		Reset();
		PlayerPrefs.DeleteKey(BindingsPrefKey(isController));
	}

	/// <summary>
	/// Returns false for a null action as well as for one with no bindings.
	/// </summary>
	public static bool IsMapped(PlayerAction action)
	{
		if (action != null)
		{
			return action.Bindings.Count > 0;
		}
		return false;
	}

	/// <summary>
	/// Null gives an empty string. An action with no bindings gives the literal "unmappedKey" and
	/// not a display label.
	/// </summary>
	public static string LabelForActionBinding(PlayerAction action)
	{
		if (action == null)
		{
			return string.Empty;
		}
		if (action.Bindings != null && action.Bindings.Count > 0)
		{
			return InputDisplay.RichLabelForAction(action);
		}
		return "unmappedKey";
	}

	/// <summary>
	/// Returns an empty string only when ActionForHotbarIndex returns null.
	/// </summary>
	public string LabelForHotbarIndex(int index)
	{
		PlayerAction playerAction = ActionForHotbarIndex(index);
		if (playerAction != null)
		{
			return LabelForActionBinding(playerAction);
		}
		return string.Empty;
	}

	/// <summary>
	/// Uses the last digit of the index, so index 10 and index 20 both give item 10, and 11 gives
	/// item 1. A negative index leaves a negative remainder, for example -3 % 10 = -3. That falls
	/// through to default and returns null.
	/// </summary>
	public PlayerAction ActionForHotbarIndex(int index)
	{
		switch (index % 10)
		{
		case 0:
			return ActivateHotbarItem10;
		case 1:
			return ActivateHotbarItem1;
		case 2:
			return ActivateHotbarItem2;
		case 3:
			return ActivateHotbarItem3;
		case 4:
			return ActivateHotbarItem4;
		case 5:
			return ActivateHotbarItem5;
		case 6:
			return ActivateHotbarItem6;
		case 7:
			return ActivateHotbarItem7;
		case 8:
			return ActivateHotbarItem8;
		case 9:
			return ActivateHotbarItem9;
		default:
			return null;
		}
	}

	/// <summary>
	/// Returns true for every action.
	/// </summary>
	public bool IsValidActionForInputType(PlayerAction testAction)
	{
		return true;
	}

	/// <summary>
	/// True if any of the four move actions or the two horizontal-rotate actions is pressed. The
	/// vertical-rotate actions are not checked.
	/// </summary>
	private bool IsAnyCameraControlKeyDown()
	{
		if (!CameraMoveLeft.IsPressed && !CameraMoveRight.IsPressed && !CameraMoveForward.IsPressed && !CameraMoveBack.IsPressed && !CameraRotateClockwise.IsPressed)
		{
			return CameraRotateCounterClockwise.IsPressed;
		}
		return true;
	}

	/// <summary>
	/// While waiting, returns true for as long as any of those camera actions stays held. The first
	/// check with none held clears the flag and returns false. When not waiting, it always returns
	/// false.
	/// </summary>
	public bool TestHoldForCameraNeutralAxis()
	{
		if (isWaitingForNeutralAxis)
		{
			if (IsAnyCameraControlKeyDown())
			{
				return true;
			}
			isWaitingForNeutralAxis = false;
		}
		return false;
	}

	/// <summary>
	/// Only an exactly zero MenuNavigate value counts as neutral. A small leftover stick reading
	/// keeps the flag set.
	/// </summary>
	public void TestForNeutralNavigation()
	{
		if (isWaitingForNeutralMenuNavigation && MenuNavigate.Value == Vector2.zero)
		{
			isWaitingForNeutralMenuNavigation = false;
		}
	}

	/// <summary>
	/// The text reflects only the isController flag.
	/// </summary>
	public override string ToString()
	{
		if (isController)
		{
			return "Controller Action Set";
		}
		return "Default Action Set";
	}
}

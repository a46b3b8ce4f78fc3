/*
 * Defines twelve numbered quick-build key actions plus Back through InControl, with default keys Q
 * W E R, A S D F, Z X C V and Tab. The constructor creates the actions, indexes the numbered ones
 * 1 to 12 in map, then restores any saved bindings from PlayerPrefs. It also sets up rebinding so
 * that each added binding is saved at once and onChangedDelegate listeners are notified.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuickBuildActionSet : InControl.PlayerActionSet {

    public readonly InControl.PlayerAction Item1;
    public readonly InControl.PlayerAction Item2;
    public readonly InControl.PlayerAction Item3;
    public readonly InControl.PlayerAction Item4;
    public readonly InControl.PlayerAction Item5;
    public readonly InControl.PlayerAction Item6;
    public readonly InControl.PlayerAction Item7;
    public readonly InControl.PlayerAction Item8;
    public readonly InControl.PlayerAction Item9;
    public readonly InControl.PlayerAction Item10;
    public readonly InControl.PlayerAction Item11;
    public readonly InControl.PlayerAction Item12;
    
    public readonly InControl.PlayerAction Back;
    
    /// <summary>
    /// Keys run from 1 to 12; Back is not included, so LabelForItemNumber gives null for Back and
    /// for any number outside 1 to 12.
    /// </summary>
    public Dictionary<int, InControl.PlayerAction> map;

    public delegate void OnChanged();

    /// <summary>
    /// Invoked when a rebinding is added or cancelled with Escape; it may be null, so every call
    /// site uses ?.Invoke.
    /// </summary>
    public OnChanged onChangedDelegate;
    
    public QuickBuildActionSet() {
        Item1 = CreatePlayerAction("QuickBuildAction1");
        Item2 = CreatePlayerAction("QuickBuildAction2");
        Item3 = CreatePlayerAction("QuickBuildAction3");
        Item4 = CreatePlayerAction("QuickBuildAction4");
        Item5 = CreatePlayerAction("QuickBuildAction5");
        Item6 = CreatePlayerAction("QuickBuildAction6");
        Item7 = CreatePlayerAction("QuickBuildAction7");
        Item8 = CreatePlayerAction("QuickBuildAction8");
        Item9 = CreatePlayerAction("QuickBuildAction9");
        Item10 = CreatePlayerAction("QuickBuildAction10");
        Item11 = CreatePlayerAction("QuickBuildAction11");
        Item12 = CreatePlayerAction("QuickBuildAction12");
        
        Back = CreatePlayerAction("Back");    

        Item1.AddDefaultBinding(InControl.Key.Q);
        Item2.AddDefaultBinding(InControl.Key.W);
        Item3.AddDefaultBinding(InControl.Key.E);
        Item4.AddDefaultBinding(InControl.Key.R);
        Item5.AddDefaultBinding(InControl.Key.A);
        Item6.AddDefaultBinding(InControl.Key.S);
        Item7.AddDefaultBinding(InControl.Key.D);
        Item8.AddDefaultBinding(InControl.Key.F);
        Item9.AddDefaultBinding(InControl.Key.Z);
        Item10.AddDefaultBinding(InControl.Key.X);
        Item11.AddDefaultBinding(InControl.Key.C);
        Item12.AddDefaultBinding(InControl.Key.V);
        Back.AddDefaultBinding(InControl.Key.Tab);
        
        map = new Dictionary<int, InControl.PlayerAction>(12);
        map[1] = Item1;
        map[2] = Item2;
        map[3] = Item3;
        map[4] = Item4;
        map[5] = Item5;
        map[6] = Item6;
        map[7] = Item7;
        map[8] = Item8;
        map[9] = Item9;
        map[10] = Item10;
        map[11] = Item11;
        map[12] = Item12;
        // Runs after every action has been created and given its default key, so saved bindings
        // are applied to a complete set.
        LoadBindings();

        InControl.BindingListenOptions listenOptions = new InControl.BindingListenOptions();
        // Allows one binding per action, rejects a key that is already used elsewhere in this set,
        // and accepts mouse buttons.
        listenOptions.AllowDuplicateBindingsPerSet = false;
        listenOptions.MaxAllowedBindings = 1;
        listenOptions.IncludeMouseButtons = true;
        this.ListenOptions = listenOptions;
        this.ListenOptions.OnBindingFound = (InControl.PlayerAction action, InControl.BindingSource BindingSource) => {
            // Escape cancels the listen: listening stops, listeners are told, and returning false
            // keeps Escape from being bound; any other input is accepted.
            if (BindingSource == new InControl.KeyBindingSource(InControl.Key.Escape)) {
                action.StopListeningForBinding();
                onChangedDelegate?.Invoke();
                return false;
            }

            return true;
        };
        // Each added binding is saved immediately, so PlayerPrefs holds the latest set without a
        // separate save step.
        this.ListenOptions.OnBindingAdded = (InControl.PlayerAction action, InControl.BindingSource BindingSource) => {
            onChangedDelegate?.Invoke();
            SaveBindings();
        };
    }

    /// <summary>
    /// Returns the label of the action's binding for numbers 1 to 12, and null for any other
    /// number.
    /// </summary>
    public string LabelForItemNumber(int num) {
        if (map.TryGetValue(num, out var action)) {
            return GameActionSet.LabelForActionBinding(action);
        }

        return null;
    }

    public void LoadBindings() {
        // When no saved bindings exist, the default keys stay in place.
        if (PlayerPrefs.HasKey("QuickBuildBindings")) {
            string serializedValue = PlayerPrefs.GetString("QuickBuildBindings");
            Load(serializedValue);
        }
    }

    public void SaveBindings() {
        // Serializes the whole set under the same PlayerPrefs key that LoadBindings reads.
        string allBindings = Save();
        PlayerPrefs.SetString("QuickBuildBindings", allBindings);
    }
}

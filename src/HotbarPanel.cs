/*
 * Hosts the hotbar slots and keeps them in step with a HotbarConfigRecord, whose items map
 * one-based slot numbers to entities. LoadConfigIndex picks a record from the global or per-game
 * list, and LoadConfigRecord fills each slot through SetHotbarNum. Edits made by dragging or
 * deleting are written back with StoreHotbar or StoreHotbarNum. Slots are created lazily by
 * ConfirmListItems, so loading paths call it first. Selecting a slot arms or releases the cursor
 * for its entity.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class HotbarPanel : MenuListPanel
{
    /// <summary>
    /// The record that slot edits are written into; while it is null, the Store methods do nothing.
    /// </summary>
    public HotbarConfigRecord activeConfigRecord;

    public bool visibilityState;

    public override void Show()
    {
        ConfirmListItems();
        base.Show();
    }


    void AddObject(int index, EntityId entity)
    {
        GetListItem<HotbarGridItem>().LoadHotbarObject(entity, index);
    }

    public void DeselectAll()
    {
        if(listItems != null)
        {
            foreach(var item in listItems)
            {
                item.SetSelectionState(false);
            }
        }
    }

    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        HotbarGridItem hgi = selectedItem as HotbarGridItem;
        if(hgi != null)
        {
            var entity = hgi.loadedEntity;
            if (entity.type != EntityType.None)
            {
                // Selecting the slot whose entity the cursor already holds releases the cursor, so
                // a second press toggles it off.
                if (CustomCursor.Instance.IsAssignedToObject(entity))
                {
                    CustomCursor.Instance.RevertToSelect();
                }
                else
                {
                    CustomCursor.Instance.TrySetCursor(entity);
                    // After arming the cursor, menu focus and action-menu navigation are cleared.
                    CustomCursor.Instance.menuPanelWithFocus = null;
                    CustomCursor.Instance.isNavigatingActionMenu = false;
                    
                }
            }
            else
            {
                //Deselect
                CustomCursor.Instance.RevertToSelect();
            }
        }

        base.OnSelectedItem(selectedItem);
    }

    public void LoadConfigIndex(int index)
    {
        var options = Preferences.useGlobalHotbars ? GameManager.Instance.globalHotbarConfigRecords : GameManager.Instance.hotbarConfigRecords;
        // Nothing loads when there are no records or the index is negative.
        if (options.Count == 0 || index < 0)
        {
            return;
        }

        if (index < options.Count)
        {
            LoadConfigRecord(options[index]);
        }
        else
        {
            // An index past the end falls back to the first record; with three records, index 5
            // loads options[0].
            LoadConfigRecord(options[0]);
        }
    }

    public void LoadConfigRecord(HotbarConfigRecord record)
    {
        activeConfigRecord = record;
        {
            // Slots missing from the record or holding None are cleared. Because SetHotbarNum also
            // stores each slot, after loading the record holds an entry for every existing slot,
            // cleared ones included.
            for (int i = 1; i <= 20; ++i)
            {
                if(null != record && record.items.TryGetValue(i, out var facilityType) && facilityType.type != EntityType.None)
                {
                    SetHotbarNum(i, facilityType);
                }
                else
                {
                    SetHotbarNum(i, EntityId.None);
                }
            }
        }
    }

    public void ActivateHotbarNum(int index)
    {
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ButtonPressDown);
        // Hotbar numbers are one-based; number 1 clicks listItems[0].
        int actualIndex = index - 1;
        if(actualIndex < listItems.Count)
        {
            listItems[actualIndex].OnClick();
        }
    }

    void ConfirmListItems()
    {
        var gridLayout = listItemGrid as GridLayoutGroup;
        if (gridLayout != null)
        {
            // The constraint is 20 divided by the row count, so two rows give a constraint of 10.
            gridLayout.constraintCount = 20 / Data.NumHotbarRows;
            gridLayout.cellSize = new Vector2(36, 36);
        }

        // Slots are built only while the list is empty; later calls just reapply the layout.
        if (null == listItems || listItems.Count == 0)
        {
            Menu.ClearGrid(listItemGrid);
            for (int i = 1; i <= 20; ++i)
            {
                // Each placeholder starts with slot number 1; its real number is set when
                // SetHotbarNum loads it.
                AddObject(1, EntityId.None);
            }
        }
    }

    public void RefreshHotkeyIndicators(bool isAltDown)
    {
        foreach (var listItem in listItems)
        {
            var gridItem = listItem as HotbarGridItem;
            if (gridItem != null)
            {
                gridItem.ReloadHotkeyIndicator(isAltDown);
            }
        }
    }

    public void SetHotbarNum(int index, EntityId entity)
    {
        // Ensures the slots exist before indexing into them.
        ConfirmListItems();

        int hotbarIndex = index - 1;

        if (hotbarIndex < listItems.Count)
        {
            var hotbarGridItem = listItems[hotbarIndex] as HotbarGridItem;
            if(hotbarGridItem != null)
            {
                hotbarGridItem.LoadHotbarObject(entity, index);
            }
        }

        // Writes just this slot into the active record, without the global save that StoreHotbar
        // performs.
        StoreHotbarNum(index);
    }

    public void SelectActiveHotbarItem()
    {
        if(listItems != null)
        {
            foreach (HotbarGridItem item in listItems)
            {
                item.SetSelectionState(false);
            }
        }
    }

    public void RefreshAll()
    {
        if(listItems != null)
        {
            foreach(var item in listItems)
            {
                var gridItem = item as HotbarGridItem;
                if(gridItem != null)
                {
                    gridItem.ReloadCurrent();
                }
            }
        }
    }

    public void StoreHotbar()
    {
        if(null != activeConfigRecord)
        {
            for (int j = 0; j < listItems.Count; ++j)
            {
                var item = listItems[j];
                // Record keys are one-based, matching the slot numbers used by SetHotbarNum.
                var index = j + 1;

                var hgi = item as HotbarGridItem;
                if (hgi != null)
                {
                    activeConfigRecord.items[index] = hgi.loadedEntity;
                }
            }

            // Only the global hotbar list is saved here; per-game records are only changed in
            // memory.
            if(Preferences.useGlobalHotbars)
            {
                GameManager.Instance.StoreGlobalHotbars();
            }
        }
    }

    public void StoreHotbarNum(int hotbarNum)
    {
        if (null != activeConfigRecord)
        {
            var index = hotbarNum - 1;
            if (index < listItems.Count)
            {
                var item = listItems[index];

                var hgi = item as HotbarGridItem;
                if (hgi != null)
                {
                    activeConfigRecord.items[hotbarNum] = hgi.loadedEntity;
                }
            }
        }
    }

    protected override void OnSecondarySelectElement(InteractiveMenuElement element)
    {
        //We only support deleting elements right now
        if(element is HotbarGridItem)
        {
            // The popup's Delete button carries the slot as its loaded object, which
            // OnDeletedHotbarItem reads back.
            Menu.Instance.ShowPopupMenu().AddLabelButton(TextDisplay.Text("Delete"), element, OnDeletedHotbarItem);
        }
    }

    void OnDeletedHotbarItem(InteractiveMenuElement sender)
    {
        var labelButton = sender as LabelButton;
        if(null != labelButton)
        {
            var hgi = labelButton.loadedObject as HotbarGridItem;
            if(null != hgi)
            {
                hgi.LoadHotbarObject(EntityId.None, hgi.index);
                StoreHotbar();
            }
        }

        // The popup closes even when the sender is not a label button holding a slot.
        Menu.Instance.HidePopupMenu();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.BackgroundOverlay;
    }

    public override void Navigate(MoveDirection moveDirection)
    {
        // Directional input moves the custom cursor rather than stepping through slots.
        CustomCursor.Instance.NavigateCursor(moveDirection);
    }
}

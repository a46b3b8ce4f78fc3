using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A structure that is a logic block: it owns a logic structure from the start and shows its
/// state, value and type on its LogicBlockComponent. Subclasses choose the logic they hold by
/// overriding CreateLogicStructure; Structure.LoadDef swaps in the If, Inverter and gate
/// processors by type.
/// </summary>
public class LogicBlockEntity : Structure
{
    /// <summary>
    /// Set by Structure.LoadDef for the stop, loader and sensor types only; null on the others.
    /// </summary>
    public PropertyItem<string> signalTagFilter;
    public List<string> signalTagCache;

    public LogicBlockEntity()
    {
        InitLogic(CreateLogicStructure());
    }

    /// <summary>
    /// Runs in the constructor, before the subclass constructor body.
    /// </summary>
    protected virtual LogicStructure CreateLogicStructure()
    {
        LogicStructure s = new LogicStructure(this);
        s.AddPropertyActiveState();
        s.AddPropertyFloat();
        return s;
    }

    public LogicBlockComponent logicBlockComponent => entityComponent as LogicBlockComponent;

    public void OnSignalTagChanged()
    {
        LogicStructure.ReadSignalTags(signalTagFilter.value, signalTagCache);
        OnPropertyChanged();
    }

    /// <summary>
    /// An inactive logic block on a building's outlet holds its output back.
    /// </summary>
    public bool CanSpawnOutputItem(ItemType t, int outputDir)
    {
        return IsActive();
    }

    public override void UpdateDisplay()
    {
        base.UpdateDisplay();
        LogicBlockComponent component = logicBlockComponent;
        if (component == null || logicStructure == null)
        {
            return;
        }
        bool state = logicStructure.DisplayedState();
        component.UpdateDisplay(overlayLayer, state);
        if (component is LogicBlockComponentText textComponent && textComponent.textMesh != null)
        {
            textComponent.textMesh.text = logicStructure.floatValue != null ? TextDisplay.LocalizedNumber(logicStructure.floatValue.value) : "";
        }
        if (component is LogicBlockComponentLight lightComponent && lightComponent.attachedLight != null)
        {
            lightComponent.attachedLight.enabled = state;
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        if (signalTagFilter != null && !string.IsNullOrEmpty(signalTagFilter.value))
        {
            d.SetProperty("signalTag", signalTagFilter.value);
        }
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        if (signalTagFilter != null && data.TryGetString("signalTag", out string tags))
        {
            signalTagFilter.InitializeValue(tags);
            OnSignalTagChanged();
        }
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        if (signalTagFilter != null && data.TryGetString("signalTag", out string tags))
        {
            signalTagFilter.InitializeValue(tags);
            OnSignalTagChanged();
        }
    }
}

/*
 * Plain serializable record of a saved target, with only a parameterless constructor.
 */
using System;

[Serializable]
public class TargetSavedData {
    public int targetID;
    public bool isTargetingStructure;
    public string nodeString;
    public ItemType specifiedItemType;
    public bool isSpecified;

    public TargetSavedData() { }
}

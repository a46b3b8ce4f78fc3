using System;

using UnityEngine;

/// <summary>
/// Same shape as LocalizationItems, but the items array holds LocalizationMasterRow entries.
/// </summary>
[Serializable]
public class LocalizationMasterRows
{
   // Array store localization text with key name
   public LocalizationMasterRow[] items;
}

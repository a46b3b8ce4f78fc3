using System;

using UnityEngine;

[Serializable]
public class LocalizationItems
{
   // Array store localization text with key name
   public LocalizationItem[] items;
}

/// <summary>
/// Public fields rather than properties, because Unity serializes fields.
/// </summary>
[Serializable]
public class LocalizationItem
{
   // Token name, correspond with GameText enum
   public string Key;

   // Display text
   public string Value;

   public string GetValue()
   {
      return Value;
   }
}

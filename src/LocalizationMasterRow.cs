using System;

/// <summary>
/// One row of the language table: a text key and its text in each language. Public fields rather
/// than properties, because Unity serializes fields. An empty or missing entry means the text has
/// no translation in that language.
/// </summary>
[Serializable]
public class LocalizationMasterRow
{
   // Token name, as passed to TextDisplay.Text
   public string Key;

   public string English;
   public string French;
   public string Italian;
   public string German;
   public string Spanish;
   public string SimplifiedChinese;
   public string Russian;
   public string Polish;
   public string PortugueseBrazilian;
   public string PortugueseEuropean;
   public string Swedish;
   public string Dutch;
   public string TraditionalChinese;
   public string Japanese;
   public string Czech;
   public string Ukrainian;

   /// <summary>
   /// The text in the given language; the invariant culture reads the English column. Null when
   /// the row has none.
   /// </summary>
   public string ValueForLanguage(UserLanguage language)
   {
      switch (language)
      {
         case UserLanguage.DefaultEnglish:
         case UserLanguage.InvariantCulture:
            return English;
         case UserLanguage.French:
            return French;
         case UserLanguage.Italian:
            return Italian;
         case UserLanguage.German:
            return German;
         case UserLanguage.Spanish:
            return Spanish;
         case UserLanguage.SimplifiedChinese:
            return SimplifiedChinese;
         case UserLanguage.Russian:
            return Russian;
         case UserLanguage.Polish:
            return Polish;
         case UserLanguage.PortugueseBrazilian:
            return PortugueseBrazilian;
         case UserLanguage.PortugueseEuropean:
            return PortugueseEuropean;
         case UserLanguage.Swedish:
            return Swedish;
         case UserLanguage.Dutch:
            return Dutch;
         case UserLanguage.TraditionalChinese:
            return TraditionalChinese;
         case UserLanguage.Japanese:
            return Japanese;
         case UserLanguage.Czech:
            return Czech;
         case UserLanguage.Ukrainian:
            return Ukrainian;
         default:
            return null;
      }
   }
}

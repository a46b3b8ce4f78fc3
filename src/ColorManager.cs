/*
 * Holds the game's shared static color palette and a few lookups from enum values to colors.
 * ColorFromRGBA turns 0–255 channel values into Unity's 0–1 floats, and many palette entries are
 * built with it. The Color32 fields are assigned Color values, so Unity's implicit conversion
 * turns their 0–1 channels into bytes. The switch-based lookups fall back to white for any value
 * they don't list.
 */
using UnityEngine;

public class ColorManager {
    /// <summary>
    /// Each channel is divided by 255 and alpha is fixed at 1. For example, 25, 114, 54 becomes
    /// about 0.098, 0.447, 0.212.
    /// </summary>
    public static Color ColorFromRGBA(float r, float g, float b) {
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }

    /// <summary>
    /// Alpha is scaled like the colors, so a caller must pass 255 for opaque; passing 1 gives an
    /// alpha of about 0.004.
    /// </summary>
    public static Color ColorFromRGBA(float r, float g, float b, float a) {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    //COLOR PALETTE
    public static Color waterColor = new Color(0f, 0.5f, 1f);
    /// <summary>
    /// Fields built from the Color constructor without an alpha are fully opaque.
    /// </summary>
    public static Color sensorOffsetColor = Color.yellow;
    public static Color logicMessageColor = new Color(0f, 0.5f, 1f);
    public static Color logicSetColor = new Color(1f, 1f, 0f);
    public static Color logicStartColor = Color.white;
    public static Color logicEndColor = new Color(0f, 0.5f, 1f);
    public static Color logicCreateColor = new Color(0f, 0f, 1f);
    public static Color logicDestroyColor = new Color(1f, 0f, 0f);
    public static Color elementFireColor = Color.red;
    public static Color elementWaterColor = new Color(0f, 0.5f, 1f);
    public static Color elementEarthColor = new Color(0.5f, 0f, 1f);
    public static Color elementAirColor = Color.yellow;
    public static Color elementNeutral = new Color(0f, 1f, 1f);
    public static Color disabledIcon = new Color(0.35f, 0.35f, 0.35f, 0.75f);
    /// <summary>
    /// This is white with zero alpha, so it is invisible on its own but keeps a white tint when
    /// alpha is blended in.
    /// </summary>
    public static Color whiteClear = new Color(1f, 1f, 1f, 0f);
    public static Color previewTransparentGreen = new Color(0f, 1f, 0f, 0.82f);
    public static Color previewTransparentRed = new Color(1f, 0f, 0f, 0.7f);
    public static Color previewTransparentWhite = new Color(0.9f, 1f, 0.9f, 0.5f);
    public static Color logicTransparentOn = new Color(1f, 1f, 1f, 0.5f);
    public static Color logicTransparentOff = new Color(0.35f, 0.35f, 0.35f, 0.5f);
    public static Color logicLampOn = new Color(0.25f, 0.75f, 0.95f, 0.5f);
    /// <summary>
    /// standardFillColor and the craft-progress colors below are opaque, because only three
    /// channels are given.
    /// </summary>
    public static Color standardFillColor = new Color(0.055f, 0.75f, 0.4f);
    public static Color craftProgressNormal = new Color(0.11f, 0.67f, 0.35f);
    public static Color craftProgressEnhanced = new Color(0.18f, 0.74f, 0.72f);
    public static Color craftProgressPenalty = new Color(1f, 0.1f, 0f);
    public static Color craftProgressBlocked = new Color(0.5f, 0.5f, 0.5f);
    public static Color craftProgressFull = new Color(0.5f, 0.1f, 1f);
    /// <summary>
    /// Both grass methods compute the same 25, 114, 54 color through ColorFromRGBA.
    /// </summary>
    public static Color GrassColorLight() {
        return ColorFromRGBA(25f, 114f, 54f);
    }

    public static Color GrassColorDark() {
        return ColorFromRGBA(25f, 114f, 54f);
    }
    public static Color trueColor = new Color(0.52f, 0.9f, 1f);
    public static Color falseColor = new Color(1f, 0f, 0f);
    public static Color outputColor = new Color(1f, 0.5f, 0f);
    public static Color inputColor = Color.cyan;
    public static Color targetingTerrainColor = new Color(1f, 1f, 1f, 0.5f);
    public static Color DepletedMineralSprite = new Color(0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Both affinity colors have very low alpha (0.15 and 0.05), so they only faintly tint what
    /// lies under them.
    /// </summary>
    public static Color AffinityFull = new Color(0.05f, 0.95f, 0.05f, 0.15f);
    public static Color AffinityEmpty = new Color(0.95f, 0.95f, 0.05f, 0.05f);
    public static Color PreviewLight = new Color(0.033f, 0.77f, 0.033f, 0.02f);
    public static Color PreviewDefault = new Color(0.043f, 0.97f, 0.043f, 0.1f);
    public static Color PreviewPlacingPath = new Color(0.5f, 0.95f, 0f, 0.2f);
    public static Color PreviewSolid = new Color(1f, 0.95f, 0f, 0.2f);
    public static Color PreviewGlowing = new Color(1f, 0.95f, 0f, 0.35f);
    public static Color PreviewHydrated = new Color(0f, 0.34f, 1f, 0.64f);
    public static Color PreviewInvalid = new Color(0.95f, 0.05f, 0f, 0.7f);
    /// <summary>
    /// Assigning a Color to a Color32 scales each channel by 255. Here an alpha of 0.25 becomes
    /// about 64.
    /// </summary>
    public static Color32 PreviewLightDynamic = new Color(0.033f, 0.77f, 0.033f, 0.25f);
    /// <summary>
    /// This one is written directly in bytes. An alpha of 166 is about 0.65 of full opacity.
    /// </summary>
    public static Color32 PreviewDefaultDynamic = new Color32(5, byte.MaxValue, 25, 166);
    /// <summary>
    /// No alpha is given, so the Color constructor uses 1 and the converted Color32 is fully opaque
    /// (255).
    /// </summary>
    public static Color32 PreviewSolidDynamic = new Color(1f, 0.95f, 0f);
    public static Color32 PreviewHydratedDynamic = new Color(0f, 0.5f, 1f);
    public static Color32 PreviewGlowingDynamic = new Color(1f, 0.95f, 0f, 0.75f);
    /// <summary>
    /// Maps a highlight type to its dynamic preview color. Any type not listed returns opaque
    /// white.
    /// </summary>
    public static Color32 ColorForDynamicPreviewTileHighlight(HighlightType type) {
        switch (type) {
            case HighlightType.Default:
                return PreviewDefaultDynamic;
            case HighlightType.Solid:
                return PreviewSolidDynamic;
            case HighlightType.Hydrated:
                return PreviewHydratedDynamic;
            case HighlightType.Glowing:
                return PreviewGlowingDynamic;
            case HighlightType.Light:
                return PreviewLightDynamic;
            default:
                return Color.white;
        }
    }
    public static Color SpecialtyTextHighlight = new Color(1f, 0.95f, 0.05f);
    /// <summary>
    /// The skin, shirt and hair colors go through ColorFromRGBA, so they are written as 0–255
    /// values and are always opaque.
    /// </summary>
    public static Color workerSkin1 = ColorFromRGBA(212f, 173f, 119f);
    public static Color workerSkin2 = ColorFromRGBA(171f, 133f, 81f);
    public static Color workerSkin3 = ColorFromRGBA(176f, 123f, 51f);
    public static Color workerSkin4 = ColorFromRGBA(123f, 80f, 22f);
    public static Color workerShirt1 = ColorFromRGBA(171f, 23f, 23f);
    public static Color workerShirt2 = ColorFromRGBA(186f, 107f, 22f);
    public static Color workerShirt3 = ColorFromRGBA(177f, 167f, 32f);
    public static Color workerShirt4 = ColorFromRGBA(58f, 123f, 39f);
    public static Color workerShirt5 = ColorFromRGBA(21f, 87f, 174f);
    public static Color workerShirt6 = ColorFromRGBA(113f, 32f, 177f);
    public static Color workerShirt7 = ColorFromRGBA(186f, 22f, 142f);
    public static Color hairColorBlonde = Color.white;
    public static Color hairColorLightBrown = ColorFromRGBA(198f, 180f, 180f);
    public static Color hairColorMedBrown = ColorFromRGBA(109f, 92f, 92f);
    public static Color hairColorRed = ColorFromRGBA(186f, 44f, 17f);
    public static Color hairColorDarkBrown = ColorFromRGBA(90f, 64f, 44f);
    public static Color hairColorBlack = ColorFromRGBA(39f, 33f, 29f);
    /// <summary>
    /// Paused and inactive charge progress share the same gray.
    /// </summary>
    public static Color ChargeProgressPaused = Color.gray;
    public static Color ChargeProgressDepleted = Color.red;
    public static Color ChargeProgressInactive = Color.gray;
    /// <summary>
    /// Gold and the three coin types get their own text colors, and every other item type gets
    /// white.
    /// </summary>
    public static Color TextColorForCurrency(ItemType currencyType) => currencyType switch {
        ItemType.Gold => new Color(1f, 0.98f, 0f),
        ItemType.RedCoin => new Color(1f, 0.02f, 0f),
        ItemType.BlueCoin => new Color(0f, 0.75f, 1f),
        ItemType.PurpleCoin => new Color(0.75f, 0f, 1f),
        _ => Color.white,
    };
}

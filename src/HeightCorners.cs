/// <summary>
/// Packs four corner heights into one int, eight bits a corner with corner i at bit i * 8. Each
/// byte counts half-unit steps above world height -32, so heights from -32 to 95.5 round-trip.
/// </summary>
public static class HeightCorners
{
    private const int StepOffset = 64;

    public static int CombinedHeightCode(float[] corners)
    {
        int code = 0;
        for (int i = 0; i < 4; i++)
        {
            int step = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(corners[i] * 2f) + StepOffset, 0, 255);
            code |= step << (i * 8);
        }
        return code;
    }

    public static void LoadFromCodeIntoTarget(int code, float[] target)
    {
        for (int i = 0; i < 4; i++)
        {
            target[i] = (GameUtility.ExtractedBits(code, 8, i * 8) - StepOffset) * 0.5f;
        }
    }
}

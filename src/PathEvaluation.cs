/*
 * Immutable result of a path evaluation: its AutoPathType, the direction to orient the prefab, and
 * whether it is valid; ToString formats all three.
 */
using UnityEngine;

public readonly struct PathEvaluation
{
    public readonly bool isValid;
    public readonly AutoPathType pathType;
    public readonly int prefabOrientationDir;

    public PathEvaluation(AutoPathType inPathType, int inPlaceDir, bool inIsValid)
    {
        pathType = inPathType;
        prefabOrientationDir = inPlaceDir;
        isValid = inIsValid;
    }

    public override string ToString() { return pathType.ToString() + " placeDir: " + prefabOrientationDir.ToString() + " valid: " + isValid.ToString(); }
}

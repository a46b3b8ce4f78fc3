/// <summary>
/// An auto path such as a rail: includedPaths has one bit per path dir (six segments), and each
/// segment takes a straight, turn or ramp shape from the ground under it.
/// </summary>
public class MultiPath : MultiPathRoot
{
    /// <summary>
    /// The shape of each included segment, rebuilt from the ground whenever the renders update.
    /// </summary>
    public PathSummaryData additionalPathDef = new PathSummaryData();

    public override int IncludedCardinalDirs()
    {
        int result = 0;
        for (int pathDir = 0; pathDir < 6; pathDir++)
        {
            if (GameUtility.IsFlagSet(includedPaths, pathDir))
                result |= IncludedCardinalDirsForPathDir(pathDir);
        }

        return result;
    }

    public override int DerivedCursorPathDir()
    {
        for (int pathDir = 0; pathDir < 6; pathDir++)
        {
            if (GameUtility.IsFlagSet(includedPaths, pathDir))
                return pathDir;
        }

        return -1;
    }

    /// <summary>
    /// A mover heading in moveDir may leave by outletDir when a segment joins the side it came in
    /// by to that outlet, or, for a straight-on test, when any segment leads out that way. The
    /// outlet must also be joined to a neighbour.
    /// </summary>
    public override bool IsLocalPathOutletForMoveDir(MoveDir moveDir, MoveDir outletDir)
    {
        if (!base.IsLocalPathOutletForMoveDir(moveDir, outletDir))
            return false;

        if (moveDir == outletDir)
            return HasPathFacing(outletDir);

        int entry = (int)GridData.InverseMove(moveDir);
        int outlet = (int)outletDir;
        for (int pathDir = 0; pathDir < 6; pathDir++)
        {
            if (!GameUtility.IsFlagSet(includedPaths, pathDir))
                continue;

            int a = DirForPath(pathDir, true);
            int b = DirForPath(pathDir, false);
            if ((a == entry && b == outlet) || (b == entry && a == outlet))
                return true;
        }

        return false;
    }

    public void CalcPathSummary()
    {
        additionalPathDef.Clear();
        if (block == null)
            return;

        var fillData = block.GetOrCreateCombinedFillData();
        for (int pathDir = 0; pathDir < 6; pathDir++)
        {
            if (GameUtility.IsFlagSet(includedPaths, pathDir))
                additionalPathDef.Add(facingDir, pathDir, GetPathEvaluation(pathDir, fillData));
        }
    }

    public override void UpdatePathRenders()
    {
        CalcPathSummary();

        if (pathRenders == null)
            pathRenders = new System.Collections.Generic.List<object>(additionalPathDef.paths.Count);

        if (pathRenders.Count > 0)
            return;

        foreach (var component in additionalPathDef.paths)
        {
            var key = new StructureCacheKey(type, component.autoPathType);
            var meshInstancers = RenderManager.Instance.MeshInstancersForCacheKey(key);
            if (meshInstancers == null)
                continue;

            foreach (var instancer in meshInstancers)
            {
                AddMeshInstancer(instancer, component.prefabOrientationDir);
            }
        }
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        CalcPathSummary();
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        CalcPathSummary();
    }

    /// <summary>
    /// The shape a segment takes on the given ground. Flat ground takes straights (oriented 0 or
    /// 1) and turns (oriented k - 2). A ramp takes only the straight along its slope, oriented
    /// to the ramp. Uneven ground and cliffs take nothing.
    /// </summary>
    public static PathEvaluation GetPathEvaluation(int pathDir, GroundFillData fillData)
    {
        bool isStraight = pathDir == 0 || pathDir == 1;
        bool isTurn = pathDir >= 2 && pathDir < 6;
        if (!isStraight && !isTurn)
            return new PathEvaluation(AutoPathType.None, 0, false);

        var flatType = isStraight ? AutoPathType.Straight : AutoPathType.Corner;
        var flatOrientation = isStraight ? pathDir : pathDir - 2;

        switch (fillData.fillState)
        {
            case GroundFillState.None:
            case GroundFillState.Full:
            case GroundFillState.EmptyButSupported:
            case GroundFillState.Arch:
                return new PathEvaluation(flatType, flatOrientation, true);

            case GroundFillState.PartialRamp:
            case GroundFillState.SteepRamp:
                var rampType = fillData.fillState == GroundFillState.PartialRamp ? AutoPathType.Ramp : AutoPathType.SteepRamp;
                if (isStraight && fillData.rampDir >= 0 && fillData.rampDir % 2 == pathDir)
                    return new PathEvaluation(rampType, fillData.rampDir, true);

                return new PathEvaluation(flatType, flatOrientation, false);
        }

        return new PathEvaluation(flatType, flatOrientation, false);
    }

    public static bool CalcPathDirValidity(int pathDir, in GroundFillData fillData)
    {
        return GetPathEvaluation(pathDir, fillData).isValid;
    }

    /// <summary>
    /// Turns a path dir one quarter clockwise, or back when reverse is set: the straights swap,
    /// and the turns step through 2 to 5.
    /// </summary>
    public static int RotatedPathDir(int pathDir, bool reverse)
    {
        if (pathDir == 0 || pathDir == 1)
            return 1 - pathDir;

        if (pathDir >= 2 && pathDir < 6)
            return 2 + GridData.Rotate(pathDir - 2, reverse ? -1 : 1);

        return pathDir;
    }

    /// <summary>
    /// A render segment value holds one bit per shape: Straight bit 0, Corner bit 1, Ramp bit 2
    /// and SteepRamp bit 3.
    /// </summary>
    public static bool HasPathFromBitValue(int segmentBitValue, AutoPathType pathType)
    {
        if (pathType == AutoPathType.None)
            return false;

        return GameUtility.IsFlagSet(segmentBitValue, (int)pathType - 1);
    }
}

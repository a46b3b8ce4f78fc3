/*
 * Records which sides of a pipe piece carry flow and builds its renders. includedPaths packs a
 * two-bit value per direction, which is read and written only through the static summary helpers.
 * Other code can call these helpers on a bare int. UpdatePathRenders turns each inlet or outlet
 * side into a straight segment, and adds a junction piece for bends and branches. The value is
 * saved, loaded and pasted under the "includedPaths" key.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pipe piece. includedPaths keeps two bits for each of the six move directions: bit 0 marks
/// an outlet on that side and bit 1 an inlet, so a summary value of 1 is an outlet, 2 an inlet.
/// </summary>
public class PipePath : AgentPath
{
    public int includedPaths;

    private const int outletValue = 1;
    private const int inletValue = 2;

    private static readonly MoveDir[] pipeDirections = { MoveDir.N, MoveDir.E, MoveDir.S, MoveDir.W, MoveDir.Up, MoveDir.Down };

    protected override int NumConnectionDirections()
    {
        return GameManager.maxPipeDirs;
    }

    public override bool HasPathFacing(MoveDir moveDir)
    {
        return GetSummaryValue(includedPaths, moveDir) != 0;
    }

    public override bool HasPathInletFacing(MoveDir moveDir)
    {
        return IsSummaryInlet(includedPaths, moveDir);
    }

    public override bool HasPathOutletFacing(MoveDir dir)
    {
        return IsSummaryOutlet(includedPaths, dir);
    }

    public override void UpdatePathRenders()
    {
        // Renders are built only once; a list that already holds entries is left as it is.
        if (pathRenders == null)
            pathRenders = new List<object>(7);

        if (pathRenders.Count > 0)
            return;

        var position = block.Position;
        var isOverlay = position.isOverlay;
        foreach (var dir in pipeDirections)
        {
            int summaryValue = GetSummaryValue(includedPaths, dir);
            // A side with no bits set, or with both set (value 3), gets no straight segment.
            if (summaryValue != outletValue && summaryValue != inletValue)
                continue;

            var renderer = dir == MoveDir.Up || dir == MoveDir.Down
                ? RenderManager.Instance.PipePathInstancerVertical(type)
                : RenderManager.Instance.PipePathInstancer(type, isOverlay);
            if (renderer == null)
                continue;

            // An outlet segment points outward along dir, and an inlet segment points back toward
            // the centre. So an inlet on N faces N's inverse.
            var flowDir = summaryValue == outletValue ? dir : dir.Inverse();
            AddDirectRenderer(renderer, SegmentPosition(position, dir, flowDir), PipeRotation(flowDir));
        }

        if (IsSummaryJunction(includedPaths))
        {
            var junction = RenderManager.Instance.PipeJunctionInstancer(type, isOverlay);
            if (junction != null)
                AddDirectRenderer(junction, position.WorldVector, Quaternion.identity);
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.SetInt("includedPaths", includedPaths);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        if (data.TryGetInt("includedPaths", out var loadedPaths))
            includedPaths = loadedPaths;
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        // A zero paste is ignored, so pasting a piece with no sides keeps the existing ones. A
        // missing key on load likewise keeps the current value.
        if (data.TryGetInt("includedPaths", out var pastedPaths) && pastedPaths != 0)
            includedPaths = pastedPaths;
    }

    public static int GetSummaryValue(int includedPaths, MoveDir dir)
    {
        // None has no bit field, so it reads as no path here, and SetSummaryValue ignores it.
        if (dir == MoveDir.None)
            return 0;

        return GameUtility.ExtractedBits(includedPaths, 2, 2 * (int)dir);
    }

    public static void SetSummaryValue(ref int includedPaths, MoveDir dir, int value)
    {
        if (dir == MoveDir.None)
            return;

        // Each direction uses the two bits at 2 * its enum value. For a value of 2 the shift is 4,
        // and the mask 3 << 4 clears bits 4 and 5; the new value, trimmed to two bits, is then
        // ORed in.
        int shift = 2 * (int)dir;
        includedPaths &= ~(3 << shift);
        includedPaths |= (value & 3) << shift;
    }

    public static bool IsSummaryOutlet(int includedPaths, MoveDir dir)
    {
        return (GetSummaryValue(includedPaths, dir) & outletValue) != 0;
    }

    public static bool IsSummaryInlet(int includedPaths, MoveDir dir)
    {
        return (GetSummaryValue(includedPaths, dir) & inletValue) != 0;
    }

    public static void SetSummaryOutlet(ref int includedPaths, MoveDir dir)
    {
        // ORing keeps an existing inlet, so setting an outlet on a side with value 2 gives 3.
        SetSummaryValue(ref includedPaths, dir, GetSummaryValue(includedPaths, dir) | outletValue);
    }

    public static void SetSummaryInlet(ref int includedPaths, MoveDir dir)
    {
        SetSummaryValue(ref includedPaths, dir, GetSummaryValue(includedPaths, dir) | inletValue);
    }

    /// <summary>
    /// True unless the pipe runs straight through or only ends here: a bend, or three or more
    /// sides.
    /// </summary>
    public static bool IsSummaryJunction(int includedPaths)
    {
        int count = 0;
        MoveDir first = MoveDir.None;
        MoveDir second = MoveDir.None;
        foreach (var dir in pipeDirections)
        {
            if (GetSummaryValue(includedPaths, dir) == 0)
                continue;

            count++;
            if (first == MoveDir.None)
                first = dir;
            else
                second = dir;
        }

        if (count >= 3)
            return true;

        // Exactly two sides form a junction only when they are not opposite: N and S make a
        // straight pipe, while N and E make a bend. One side, or none, is never a junction.
        return count == 2 && GridData.InverseMove(first) != second;
    }

    /// <summary>
    /// Places a straight pipe render on the side dir of the block. The piece runs from its pivot
    /// along its forward axis, which is turned to flowDir; pieces flowing inward are moved out to
    /// the edge so they still cover the dir side.
    /// </summary>
    public static void ConfigurePipeRender(GameObject render, GridPos position, MoveDir dir, MoveDir flowDir)
    {
        render.transform.SetPositionAndRotation(SegmentPosition(position, dir, flowDir), PipeRotation(flowDir));
    }

    private static Vector3 SegmentPosition(GridPos position, MoveDir dir, MoveDir flowDir)
    {
        // An outlet starts at the block centre and runs out. An inlet is turned the other way, so
        // it starts half a block out on the dir side and runs back toward the centre.
        if (dir == flowDir)
            return position.WorldVector;

        return position.WorldVector + GridPos.VectorForBlockDir(dir) * .5f;
    }

    private static Quaternion PipeRotation(MoveDir dir)
    {
        // Vertical pieces tilt the forward axis 90 degrees about x; horizontal ones use the grid's
        // rotation for the direction.
        if (dir == MoveDir.Up)
            return Quaternion.Euler(-90f, 0f, 0f);
        if (dir == MoveDir.Down)
            return Quaternion.Euler(90f, 0f, 0f);

        return GridData.RotationForDir(dir);
    }
}

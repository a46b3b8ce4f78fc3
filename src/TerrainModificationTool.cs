/*
 * Raises, lowers, flattens, quantizes or smooths terrain around a grid cell, and keeps agents,
 * structures and metadata in line with the new heights. ClampOrFillTerrainToWorldHeight is the
 * entry point: LoadState picks the unobstructed cells of the square and sums their height change,
 * and CalcCurrentCost scales the tool's unit cost by that sum. After payment, the flat, quantize
 * or smoothing path changes corner heights. Each height change records agents standing on the
 * affected levels. Once terrain and metadata are applied, structures are retested and those agents
 * are moved to the new surface. The collections are reused across calls and cleared at fixed
 * points.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainModificationTool
{
	/// <summary>
	/// Surface positions of the cells LoadState accepted; refilled by each LoadState and walked by
	/// the flat and quantize paths.
	/// </summary>
	private HashSet<GridPos> tempGridPosSet;

	/// <summary>
	/// Every position whose structures are retested after the change; cleared at the start of each
	/// modification.
	/// </summary>
	private HashSet<GridPos> finalGridPosSet;

	/// <summary>
	/// Scratch set for IsClampRangeObstructed, cleared at each call.
	/// </summary>
	private HashSet<GridPos> tempClampRangeGridPosSet;

	/// <summary>
	/// Maps each touched grid level to its column's surface position after the change; cleared at
	/// the end of each modification.
	/// </summary>
	public Dictionary<GridPos, GridPos> remappingDictionary;

	/// <summary>
	/// Conveyors lifted off their nodes during the change, keyed by conveyor, so a later remap of
	/// the same one overwrites its target.
	/// </summary>
	public Dictionary<ItemConveyor, GridPos> conveyorsToRemap;

	public ItemList currentCost;

	/// <summary>
	/// Sum of the per-cell height changes in grid steps from the last LoadState; zero means nothing
	/// is done and nothing is charged.
	/// </summary>
	private int totalDiffChange;

	/// <summary>
	/// 8 selects filling up to the target and 9 clamping down to it; any other value sets heights
	/// exactly.
	/// </summary>
	private int clampDirection;

	public int targetY;

	public CursorTool cursorTool;

	private const bool alwaysCalculateMetadata = true;

	private BlockManager bm => BlockManager.Instance;

	public TerrainModificationTool()
	{
		tempGridPosSet = new HashSet<GridPos>();
		finalGridPosSet = new HashSet<GridPos>();
		tempClampRangeGridPosSet = new HashSet<GridPos>();
		currentCost = new ItemList();
		remappingDictionary = new Dictionary<GridPos, GridPos>(100, new GridPosEqualityComparer());
		conveyorsToRemap = new Dictionary<ItemConveyor, GridPos>();
	}

	public void LoadState(GridPos position, float worldHeight, int nextClampDirection, int radius, CursorTool tool)
	{
		cursorTool = tool;
		tempGridPosSet.Clear();
		// Heights are stored in half-unit grid steps: a world height of 3.2 gives 6.4, which
		// rounds to 6.
		targetY = Mathf.RoundToInt(worldHeight / 0.5f);
		clampDirection = nextClampDirection;
		totalDiffChange = 0;
		// Walks a square of side 2·radius+1 around the center, so radius 1 visits 9 cells.
		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				Coord coord = new Coord(position.x + i, position.z + j);
				// A cell is skipped when it or any of its eight neighbors is unpurchased or has
				// something in the levels between its surface and the target.
				if (IsClampRangeObstructed(coord) || IsNeighborClampRangeObstructed(coord.x, coord.z))
				{
					continue;
				}
				int currentY = TerrainManager.MinBlockYForGlobalCoord(coord.x, coord.z);
				tempGridPosSet.Add(new GridPos(coord.x, currentY, coord.z));
				int heightDiff;
				if (tool == CursorTool.QuantizeTerrain)
				{
					// Only cells with even x and z are counted, matching QuantizeTerrain.
					if (ShouldQuantize(coord))
					{
						int quantizedY = TerrainManager.QuantizedBlockY(coord.x, coord.z);
						heightDiff = TerrainManager.AbsDiffFromGridHeight(coord.x, coord.z, quantizedY);
					}
					else
					{
						heightDiff = 0;
					}
				}
				else if (tool == CursorTool.SmoothUp)
				{
					// SmoothUp brings the whole edited area to the target height.
					heightDiff = TerrainManager.AmountToFillToGridHeight(coord, targetY);
				}
				else if (tool == CursorTool.SmoothDown)
				{
					heightDiff = TerrainManager.AmountToClampToGridHeight(coord, targetY);
				}
				else if (clampDirection == 8)
				{
					heightDiff = TerrainManager.AmountToFillToGridHeight(coord, targetY);
				}
				else if (clampDirection == 9)
				{
					heightDiff = TerrainManager.AmountToClampToGridHeight(coord, targetY);
				}
				else
				{
					heightDiff = TerrainManager.AbsDiffFromGridHeight(coord.x, coord.z, targetY);
				}
				totalDiffChange += heightDiff;
			}
		}
	}

	public void CalcCurrentCost()
	{
		currentCost.Clear();
		// Creative mode leaves the cost empty, and the charge is skipped later.
		if (GameManager.Instance.creativeMode)
		{
			return;
		}
		ItemList itemList;
		// The unit cost follows clampDirection, not the tool, so smoothing and quantizing are
		// priced at the flatten rate unless the direction is 8 or 9.
		if (clampDirection == 8)
		{
			itemList = Crafting.GetCachedCursorToolCost(CursorTool.BlockUp);
		}
		else if (clampDirection == 9)
		{
			itemList = Crafting.GetCachedCursorToolCost(CursorTool.BlockDown);
		}
		else
		{
			itemList = Crafting.GetCachedCursorToolCost(CursorTool.FlattenUp);
		}
		foreach (var (type, amount) in itemList.items)
		{
			// Each item amount scales with the total change: a unit cost of 2 and a total of 5
			// give 10.
			currentCost.AddItem(type, amount * totalDiffChange);
		}
	}

	public void QuantizeTerrain()
	{
		foreach (GridPos tempGridPos in tempGridPosSet)
		{
			Coord coord = tempGridPos.AsCoord;
			if (ShouldQuantize(coord))
			{
				int quantizedY = TerrainManager.QuantizedBlockY(tempGridPos.x, tempGridPos.z);
				// Read before TrySetCornersToGridHeight so AddAgentRemapping can tell which levels
				// moved.
				int originalY = TerrainManager.MinBlockYForGlobalCoord(tempGridPos.x, tempGridPos.z);
				TerrainManager.TrySetCornersToGridHeight(tempGridPos.x, tempGridPos.z, quantizedY);
				TerrainManager.QueueMetadataForHeightChange(tempGridPos.x, tempGridPos.z, quantizedY);
				TerrainManager.CalcMetadataForGlobalCoord(coord);
				AddAgentRemapping(tempGridPos.x, tempGridPos.z, originalY);
				TerrainManager.ApplyHeightsToMeshPlusAdjacent(tempGridPos.x, tempGridPos.z);
				// Neighbor corners are pulled to the same height so the quantized cell meets its
				// surroundings.
				SetNeighborHeight(tempGridPos, quantizedY);
				finalGridPosSet.Add(tempGridPos);
			}
		}
	}

	private float TargetSmoothedHeight(GridPos origin, float centerHeight, GridPos position, int cornerIndex, int dir)
	{
		// Counts rings out from the origin by the larger axis distance, with one less on each axis
		// where the corner faces the origin. For origin (0,0), position (2,1) and corner 2, the
		// distances are 1 and 0, giving ring 1 and an offset of 0.5. Dir 8 then returns
		// centerHeight minus 0.5, and any other dir adds it.
		if (position.x == origin.x && position.z == origin.z)
		{
			return centerHeight;
		}
		int distanceX = Mathf.Abs(position.x - origin.x);
		int distanceZ = Mathf.Abs(position.z - origin.z);
		switch (cornerIndex)
		{
		case 0:
			if (position.x < origin.x)
			{
				distanceX--;
			}
			if (position.z < origin.z)
			{
				distanceZ--;
			}
			break;
		case 1:
			if (position.x < origin.x)
			{
				distanceX--;
			}
			if (position.z > origin.z)
			{
				distanceZ--;
			}
			break;
		case 2:
			if (position.x > origin.x)
			{
				distanceX--;
			}
			if (position.z > origin.z)
			{
				distanceZ--;
			}
			break;
		case 3:
			if (position.x > origin.x)
			{
				distanceX--;
			}
			if (position.z < origin.z)
			{
				distanceZ--;
			}
			break;
		}
		int ringDistance = Mathf.Max(distanceX, distanceZ);
		float stepHeight = 0.5f;
		float heightOffset = (float)ringDistance * stepHeight;
		if (dir == 8)
		{
			return centerHeight - heightOffset;
		}
		return centerHeight + heightOffset;
	}

	public void ClampOrFillTerrainToWorldHeight(GridPos position, float worldHeight, int clampDirection, int radius, CursorTool tool)
	{
		LoadState(position, worldHeight, clampDirection, radius, tool);
		CalcCurrentCost();
		// Returning before the affordability check means a change of zero costs nothing and
		// touches nothing.
		if (totalDiffChange == 0)
		{
			return;
		}
		if (!GameManager.CanPlayerAfford(currentCost))
		{
			Menu.ShowTimedMessage(InvalidReason.CanNotAfford);
			return;
		}
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.SubtractFromShared(currentCost);
		}
		bool setEdgeNeighbors = false;
		int gridYPosition = Mathf.RoundToInt(worldHeight / 0.5f);
		finalGridPosSet.Clear();
		if (tool == CursorTool.QuantizeTerrain)
		{
			QuantizeTerrain();
		}
		else if (tool == CursorTool.SmoothDown || tool == CursorTool.SmoothUp)
		{
			Coord center = position.AsCoord;
			// The inner radius is the brush radius, and the blend reaches 6 + 2·radius cells out,
			// so radius 1 blends out to 8. cursorTool, set by LoadState above, decides whether
			// corners may only rise or only fall.
			SmoothUp(center, gridYPosition, radius, 6 + radius * 2, applyToMetadata: true);
		}
		else
		{
			foreach (GridPos tempGridPos in tempGridPosSet)
			{
				Coord coord = tempGridPos.GetCoord();
				// Read before the height change so the remap covers the levels it crossed.
				int originalY = TerrainManager.MinBlockYForGlobalCoord(tempGridPos.x, tempGridPos.z);
				bool changed;
				if (clampDirection == 8)
				{
					changed = TerrainManager.TryFillToGridHeight(coord, gridYPosition);
				}
				else if (clampDirection == 9)
				{
					changed = TerrainManager.TryClampToGlobalHeight(coord, gridYPosition);
				}
				else
				{
					changed = TerrainManager.TrySetCornersToGridHeight(tempGridPos.x, tempGridPos.z, gridYPosition);
				}
				TerrainManager.QueueMetadataForHeightChange(coord.x, coord.z, gridYPosition);
				TerrainManager.CalcMetadataForGlobalCoord(coord);
				AddAgentRemapping(tempGridPos.x, tempGridPos.z, originalY);
				TerrainManager.ApplyHeightsToMeshPlusAdjacent(tempGridPos.x, tempGridPos.z);
			}
			// Only the flat path aligns the corners around the border; quantize sets its own
			// neighbors and smoothing blends outward.
			setEdgeNeighbors = true;
		}
		if (setEdgeNeighbors)
		{
			int adjacentHeight = Mathf.RoundToInt(worldHeight / 0.5f);
			foreach (GridPos tempGridPos in tempGridPosSet)
			{
				finalGridPosSet.Add(tempGridPos);
				Coord offsetFromCenter = new Coord(position.x - tempGridPos.x, position.z - tempGridPos.z);
				// Cells with either offset equal to the radius lie on the square's border, and the
				// facing corners of their outside neighbors are moved.
				if (Mathf.Abs(offsetFromCenter.x) == radius || Mathf.Abs(offsetFromCenter.z) == radius)
				{
					SetNeighborHeight(tempGridPos, adjacentHeight);
				}
			}
		}
		// Terrain is applied and the metadata queue processed before structures are retested, then
		// processed again after, so structures see the new heights and their own changes are
		// applied too.
		TerrainManager.ApplyTerrainModification();
		bm.ProcessMetadataQueue();
		foreach (GridPos finalGridPos in finalGridPosSet)
		{
			bm.TestRepositionTerrainStructure(finalGridPos);
		}
		bm.ProcessMetadataQueue();
		foreach (var (itemConveyor, gridPos) in conveyorsToRemap)
		{
			// A column changed in several steps was queued at an earlier surface; the agent goes
			// to the surface it ends at.
			NavData data = NavManager.Instance.GetData(gridPos.WithGridHeight(TerrainManager.MinBlockYForGlobalCoord(gridPos.x, gridPos.z)));
			if (data != null)
			{
				// A conveyor already on the target node is only snapped to its position. An empty
				// node receives the conveyor, and a node taken by another agent is logged as an
				// error.
				if (data.occupyingAgent == itemConveyor)
				{
					itemConveyor.MoveToCurrentPositionAndRotation();
				}
				else if (data.occupyingAgent == null)
				{
					Debug.Log("REPOSITION " + itemConveyor?.ToString() + " to " + data);
					itemConveyor.RepositionToNodeProgress(data, data, null, null, itemConveyor.moveDir, 0f);
				}
				else
				{
					Debug.LogError("Couldn't reposition, target remap node is occupied by something else!");
				}
			}
			else
			{
				Debug.LogError("Couldn't find next nav node after remapping! Agent will have null occupying node");
			}
		}
		// Cleared here so the next modification starts empty; the early returns above leave them
		// as they were.
		remappingDictionary.Clear();
		conveyorsToRemap.Clear();
	}

	private void SetNeighborHeight(GridPos p, int gridHeight)
	{
		// Offsets 0 to 3 are side neighbors, whose whole facing side changes; 4 to 7 are
		// diagonals, where only the one facing corner changes, through the container's local
		// coordinates.
		for (int i = 0; i < 8; i++)
		{
			GridPos gridPos = p.Offset(i);
			Coord coord = gridPos.AsCoord;
			int originalY = TerrainManager.MinBlockYForGlobalCoord(gridPos.x, gridPos.z);
			GridPos surfacePos = new GridPos(gridPos.x, originalY, gridPos.z);
			// Added at the surface height from before the change, so structures there are
			// retested.
			finalGridPosSet.Add(surfacePos);
			bool _ = false;
			if (i < 4)
			{
				if (clampDirection == 8)
				{
					_ = TerrainManager.TryRaiseHeightForCornersOnSide(coord, GridData.Inverse(i), gridHeight);
				}
				else if (clampDirection == 9)
				{
					_ = TerrainManager.TryLowerCornersOnSide(coord, GridData.Inverse(i), gridHeight);
				}
				else
				{
					_ = TerrainManager.TryChangeCornersOnSide(coord, GridData.Inverse(i), gridHeight);
				}
			}
			else if (TerrainManager.TryGetContainerForGlobalCoord(coord, out var tc))
			{
				Coord localCoord = new Coord(coord.x - tc.minGridPosCoord.x, coord.z - tc.minGridPosCoord.z);
				if (clampDirection == 8)
				{
					_ = tc.TryRaiseCorner(localCoord, GridData.Inverse(i - 4), gridHeight);
				}
				else if (clampDirection == 9)
				{
					_ = tc.TryLowerCorner(localCoord, GridData.Inverse(i - 4), gridHeight);
				}
				else
				{
					_ = tc.TryChangeCorner(localCoord, GridData.Inverse(i - 4), gridHeight);
				}
			}
			TerrainManager.QueueMetadataForHeightChange(coord.x, coord.z, gridHeight);
			TerrainManager.CalcMetadataForGlobalCoord(coord);
			AddAgentRemapping(coord.x, coord.z, originalY);
			TerrainManager.ApplyHeightsToMeshPlusAdjacent(coord.x, coord.z);
		}
	}

	private void AddAgentRemapping(int x, int z, int originalY)
	{
		// Every level between the old and new surface maps to the new surface. Raising 4 to 6
		// queues levels 4 and 5, lowering 6 to 4 queues 6 and 5, and an unchanged height queues
		// only itself.
		int newY = TerrainManager.MinBlockYForGlobalCoord(x, z);
		GridPos finalPos = new GridPos(x, newY, z);
		if (newY > originalY)
		{
			for (int i = originalY; i < newY; i++)
			{
				QueueOccupyingAgentsForRemap(new GridPos(x, i, z), finalPos);
			}
		}
		else if (newY < originalY)
		{
			for (int y = originalY; y > newY; y--)
			{
				QueueOccupyingAgentsForRemap(new GridPos(x, y, z), finalPos);
			}
		}
		else if (newY == originalY)
		{
			QueueOccupyingAgentsForRemap(new GridPos(x, newY, z), finalPos);
		}
	}

	private void QueueOccupyingAgentsForRemap(GridPos originalPos, GridPos finalPos)
	{
		remappingDictionary[originalPos] = finalPos;
		NavData data = NavManager.Instance.GetData(originalPos);
		if (data != null && data.occupyingAgent != null)
		{
			ItemConveyor occupyingAgent = data.occupyingAgent;
			conveyorsToRemap[occupyingAgent] = finalPos;
			// The agent's node is released now so the node at its new position can take it after
			// the terrain is applied.
			NavManager.Instance.SetOccupied(occupyingAgent.occupiedNode, null);
			occupyingAgent.occupiedNode = null;
		}
	}

	private bool IsClampRangeObstructed(Coord global)
	{
		tempClampRangeGridPosSet.Clear();
		// Unpurchased ground counts as obstructed.
		if (!TerrainManager.HasPurchased(global.x, global.z))
		{
			return true;
		}
		int currentY = TerrainManager.MinBlockYForGlobalCoord(global.x, global.z);
		// The range includes both ends: surface 4 and target 7 check levels 4 through 7.
		if (targetY >= currentY)
		{
			for (int i = currentY; i <= targetY; i++)
			{
				tempClampRangeGridPosSet.Add(new GridPos(global.x, i, global.z));
			}
		}
		else
		{
			for (int y = currentY; y >= targetY; y--)
			{
				tempClampRangeGridPosSet.Add(new GridPos(global.x, y, global.z));
			}
		}
		foreach (GridPos tempClampRangeGridPos in tempClampRangeGridPosSet)
		{
			Block block = bm.GetBlock(tempClampRangeGridPos);
			if (block == null)
			{
				continue;
			}
			if (block.obstructingBuilding != null || block.structure != null)
			{
				return true;
			}
			// Foot paths are the only path structures that allow the ground under them to change.
			if (block.pathStructure != null && block.pathStructure.type != StructureType.FootPath)
			{
				return true;
			}
			if (block.overlayStructure != null)
			{
				return true;
			}
		}
		return false;
	}

	private bool IsNeighborClampRangeObstructed(int centerX, int centerZ)
	{
		Coord coord = new Coord(centerX, centerZ);
		for (int i = 0; i < 8; i++)
		{
			Coord neighbor = coord.Offset(i);
			if (IsClampRangeObstructed(neighbor))
			{
				return true;
			}
		}
		return false;
	}

	private bool ShouldQuantize(Coord coord)
	{
		// True only when both coordinates are even: (4,6) quantizes, while (4,5) and (3,6) do not.
		if (coord.x % 2 == 0)
		{
			return coord.z % 2 == 0;
		}
		return false;
	}

	public void SmoothUp(Coord center, int centerGridY, int innerRadius, int outerRadius, bool applyToMetadata)
	{
		for (int i = -outerRadius; i <= outerRadius; i++)
		{
			for (int j = -outerRadius; j <= outerRadius; j++)
			{
				Coord coord = new Coord(center.x + i, center.z + j);
				// Like the cells of the edited square, a cell that is not owned or has something in
				// its height range, or beside it, is left as it is.
				if (IsClampRangeObstructed(coord) || IsNeighborClampRangeObstructed(coord.x, coord.z))
				{
					continue;
				}
				finalGridPosSet.Add(new GridPos(coord.x, TerrainManager.MinBlockYForGlobalCoord(coord.x, coord.z), coord.z));
				for (int k = 0; k < 4; k++)
				{
					Coord cornerOffset = GridData.OffsetForCorner(k);
					// A corner with a positive x offset passes only where i is zero or more, and
					// one with a zero or negative x offset only where i is zero or less. The same
					// test on z follows, so on the center row or column either sign passes.
					if ((cornerOffset.x <= 0 || i < 0) && (cornerOffset.x > 0 || i > 0))
					{
						continue;
					}
					if ((cornerOffset.z <= 0 || j >= 0) && (cornerOffset.z > 0 || j <= 0))
					{
						float cornerDx = (float)i + (float)cornerOffset.x * 0.5f;
						float cornerDz = (float)j + (float)cornerOffset.z * 0.5f;
						Vector2 cornerVector = new Vector2(cornerDx, cornerDz);
						// The distance is rounded to a whole number before it is compared with the
						// half-step limits.
						float cornerDistance = Mathf.RoundToInt(cornerVector.magnitude);
						float outerLimit = (float)outerRadius + 0.5f;
						float innerLimit = (float)innerRadius + 0.5f;
						if (cornerDistance > outerLimit)
						{
							continue;
						}
						// Inside the inner limit a corner is set straight to the target height,
						// but only if that moves it the tool's way: SmoothUp raises lower corners
						// and SmoothDown lowers higher ones.
						if (cornerDistance <= innerLimit)
						{
							int cornerHeight = TerrainManager.GridHeightForCorner(coord, k);
							if ((cursorTool == CursorTool.SmoothUp && cornerHeight < centerGridY) || (cursorTool == CursorTool.SmoothDown && cornerHeight > centerGridY))
							{
								TerrainManager.SetHeightmapForGlobalCorner(coord, k, centerGridY);
								TerrainManager.QueueMetadataForHeightChange(coord.x, coord.z, centerGridY);
								AddAgentRemapping(coord.x, coord.z, cornerHeight);
							}
							continue;
						}
						// Outside it, the cell's direction from the center is projected onto the
						// outer ring to find the edge corner whose height the blend reaches.
						float angle = Mathf.Atan2(j, i);
						float edgeX = (float)outerRadius * Mathf.Cos(angle);
						float edgeZ = (float)outerRadius * Mathf.Sin(angle);
						Coord edgeCoord = new Coord(Mathf.RoundToInt(edgeX) + center.x, Mathf.RoundToInt(edgeZ) + center.z);
						float edgeHeight = TerrainManager.GridHeightForCorner(edgeCoord, k);
						// With an inner limit of 1.5, an outer limit of 8.5 and a distance of 5, t
						// is 0.5. SmoothStep then gives the midpoint, so a target of 10 and an
						// edge of 4 blend to 7.
						float t = Mathf.InverseLerp(innerLimit, outerLimit, cornerDistance);
						int blendedHeight = Mathf.RoundToInt(Mathf.SmoothStep(centerGridY, edgeHeight, t));
						int currentHeight = TerrainManager.GridHeightForCorner(coord, k);
						if ((cursorTool == CursorTool.SmoothUp && currentHeight < blendedHeight) || (cursorTool == CursorTool.SmoothDown && currentHeight > blendedHeight))
						{
							TerrainManager.SetHeightmapForGlobalCorner(coord, k, blendedHeight);
							TerrainManager.QueueMetadataForHeightChange(coord.x, coord.z, blendedHeight);
							AddAgentRemapping(coord.x, coord.z, currentHeight);
						}
					}
				}
			}
		}
		if (!applyToMetadata)
		{
			return;
		}
		// Metadata and texture are updated per cell, and each distinct container touched has its
		// mesh rebuilt once afterwards.
		List<Coord> touchedContainers = new List<Coord>();
		for (int l = -outerRadius; l <= outerRadius; l++)
		{
			for (int m = -outerRadius; m <= outerRadius; m++)
			{
				Coord cellCoord = new Coord(center.x + l, center.z + m);
				if (TerrainManager.TryGetContainerForGlobalCoord(cellCoord, out var tc))
				{
					Coord localCoord = new Coord(cellCoord.x - tc.minGridPosCoord.x, cellCoord.z - tc.minGridPosCoord.z);
					tc.CalcMetadataForCoord(localCoord);
					tc.ApplyHeightmapToTexture(localCoord.x, localCoord.z);
					if (!touchedContainers.Contains(tc.coord))
					{
						touchedContainers.Add(tc.coord);
					}
				}
			}
		}
		foreach (Coord containerCoord in touchedContainers)
		{
			if (TerrainManager.Instance.terrainDictionary.TryGetValue(containerCoord, out var terrainContainer))
			{
				terrainContainer.ApplyHeightmapToMesh();
			}
		}
		TerrainManager.ApplyTerrainModification();
	}
}

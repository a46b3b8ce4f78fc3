using UnityEngine;

/// <summary>
/// Picks up the selected entities and puts them down elsewhere. The first press copies the
/// selection into the clipboard; while moving, the clipboard follows the cursor, and the next
/// valid press removes the originals (without refund) and places the group at the cursor through
/// the paste action, free of charge. Links from outside the group to moved entities are not kept.
/// </summary>
public class MoveTool
{
	private readonly CursorActionPlaceGroup placeAction;

	public GridPos clipboardOrigin;

	public bool isMovingEntities;

	private static CustomCursor c => CustomCursor.Instance;

	public EntityClipboard entityClipboard => placeAction.entityClipboard;

	public MoveTool()
	{
		placeAction = new CursorActionPlaceGroup();
	}

	public void Perform()
	{
		if (!isMovingEntities)
		{
			PickUpSelection();
			return;
		}
		LoadCurrentState();
		if (TargetActionResult() != InvalidReason.None)
		{
			return;
		}
		PlaceMovedEntities();
	}

	/// <summary>
	/// Takes the selection, or the hovered entity when nothing is selected, into the clipboard.
	/// </summary>
	private void PickUpSelection()
	{
		if (!c.selectedWorldEntities.isAssigned)
		{
			c.SetSelectionFromHighlight();
		}
		if (!c.selectedWorldEntities.isAssigned)
		{
			return;
		}
		foreach (WorldEntity e in c.selectedWorldEntities.worldEntities)
		{
			if (MoveResult(e) != InvalidReason.None)
			{
				return;
			}
		}
		GridPos anchor = c.selectedWorldEntities.GetBase();
		int layersToInclude = int.MaxValue;
		entityClipboard.LoadFromTargets(c.selectedWorldEntities, anchor, layersToInclude);
		if (entityClipboard.groupData.Count == 0)
		{
			return;
		}
		isMovingEntities = true;
		clipboardOrigin = anchor;
		LoadCurrentState();
		SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ButtonPressDown);
		c.SetPreviewStale();
	}

	private void PlaceMovedEntities()
	{
		foreach (EntityClipboardItem item in entityClipboard.groupData)
		{
			WorldEntity e = item.copiedEntity;
			if (e != null && !e.isBeingRemoved)
			{
				e.isBeingRemoved = true;
				e.RemoveFromGame(true);
			}
		}
		GameManager.Instance.PostProcessDeletion();
		BlockManager.Instance.ProcessMetadataQueue();

		placeAction.actionPos = clipboardOrigin;
		placeAction.Perform();
		SoundManager.PlayInterfaceSoundEffect(SoundEffectType.BuildBlock);

		ClearMoveAction();
		c.ClearSelection();
		c.SetHighlightStale();
	}

	/// <summary>
	/// Recomputes where each item would land at clipboardOrigin and whether it may.
	/// </summary>
	public void LoadCurrentState()
	{
		if (!isMovingEntities)
		{
			return;
		}
		placeAction.actionPos = clipboardOrigin;
		placeAction.LoadCurrentState();
	}

	/// <summary>
	/// Before a pick-up the hovered entity must be movable; while moving every item must fit.
	/// </summary>
	public InvalidReason TargetActionResult()
	{
		if (!isMovingEntities)
		{
			WorldEntity e = c.highlightedTarget.PrimaryTargetObject();
			if (e == null)
			{
				return c.selectedWorldEntities.isAssigned ? InvalidReason.None : InvalidReason.Ignore;
			}
			return MoveResult(e);
		}
		foreach (EntityClipboardItem item in entityClipboard.groupData)
		{
			if (item.invalidReason != InvalidReason.None)
			{
				return item.invalidReason;
			}
		}
		return InvalidReason.None;
	}

	/// <summary>
	/// Buildings follow their own move rules (locks, temples, stocked storage).
	/// </summary>
	private static InvalidReason MoveResult(WorldEntity e)
	{
		if (e is Building building)
		{
			return building.MovableResult();
		}
		return e.CanPotentiallyBeMoved() ? InvalidReason.None : InvalidReason.TargetNotCompatibleWithAction;
	}

	public void Rotate(bool reverse)
	{
		if (!isMovingEntities)
		{
			return;
		}
		entityClipboard.RotateClipboard(reverse);
		LoadCurrentState();
		SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
		c.SetPreviewStale();
	}

	/// <summary>
	/// While moving only the ground is hit, so the group can be aimed over the entities in the
	/// way; before a pick-up everything that can be picked is hit.
	/// </summary>
	public bool AllowLayerRaycasts(int testLayer)
	{
		if (isMovingEntities)
		{
			return testLayer == Data.terrainLayer || testLayer == Data.overlayLayer;
		}
		return testLayer == Data.terrainLayer
			|| testLayer == Data.structureLayer
			|| testLayer == Data.pathLayer
			|| testLayer == Data.rockLayer
			|| testLayer == Data.interactorLayer
			|| testLayer == Data.overlayLayer;
	}

	public GridPos ActionPosFromTerrainHit(int x, int z)
	{
		return new GridPos(x, TerrainManager.MinBlockYForGlobalCoord(x, z), z);
	}

	/// <summary>
	/// A single moved building shows the links it would have at the new place.
	/// </summary>
	public void CalcPotentialCursorLinks()
	{
		if (!isMovingEntities || entityClipboard.groupData.Count != 1)
		{
			return;
		}
		EntityClipboardItem item = entityClipboard.groupData[0];
		if (item.copiedEntity is Building building && item.copiedData is BuildingData data)
		{
			c.CalcPotentialCursorLinks(building.type, item.actualPlacementPos, data.facingDir, building.primaryUpgradeCount);
		}
	}

	/// <summary>
	/// Drops the picked-up group; the entities stay where they were.
	/// </summary>
	public void ClearMoveAction()
	{
		isMovingEntities = false;
		entityClipboard.groupData.Clear();
		entityClipboard.numRotations = 0;
	}

	public void ResetMoveAction()
	{
		ClearMoveAction();
		c.SetPreviewStale();
		c.SetHighlightStale();
	}
}

/*
 * Holds a group of copied world entities as EntityClipboardItem entries placed relative to an
 * anchor, so they can be previewed and pasted together. LoadFromTargets fills the list and
 * RotateClipboard turns every item. ClearAndRecalcAllPlacementData resolves each item against a
 * cursor origin, then CalcValidity checks the results and UpdatePreviewDisplay draws them.
 * Conveyors are placed as chains: a conveyor whose parent was not copied is placed directly, and
 * each copied child below it derives its attach data from the link above.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityClipboard
{
	public readonly List<EntityClipboardItem> groupData;
	/// <summary>
	/// Net count of rotation steps since the last load; for example, two forward steps and one
	/// reverse step leave 1.
	/// </summary>
	public int numRotations;

	public EntityClipboard()
	{
		groupData = new List<EntityClipboardItem>();
	}

	public void CalcValidity(GridPos anchor)
	{
		// Group-level support validation is loaded before the per-item validity checks and preview
		// materials that follow.
		BlockValidator.LoadSupportValidationFromClipboard(this, anchor);
		foreach (EntityClipboardItem datum in groupData)
		{
			datum.CalcValidityForDerivedData();
			datum.CalcPreviewMaterial();
		}
	}

	public void FlagClipboardAsActivePreview(GridPos anchor)
	{
		foreach (EntityClipboardItem datum in groupData)
		{
			NavManager.AddActivePreview(datum.actualPlacementPos);
		}
	}

	public void LoadFromTargets(CursorTargetGroup targetGroup, GridPos anchor, int filterFlags)
	{
		numRotations = 0;
		groupData.Clear();
		// When shifted flag 4 is set, every targeted entity is copied; otherwise ItemConveyor
		// entities are left out.
		bool ignoreConveyorBelt = GameUtility.IsShiftedFlagSet(filterFlags, 4);
		foreach (WorldEntity worldEntity in targetGroup.worldEntities)
		{
			if (ignoreConveyorBelt || !(worldEntity is ItemConveyor))
			{
				groupData.Add(new EntityClipboardItem(worldEntity, anchor, filterFlags));
			}
		}
	}

	public bool ContainsEntity(WorldEntity e)
	{
		foreach (EntityClipboardItem datum in groupData)
		{
			if (datum.copiedEntity == e)
			{
				return true;
			}
		}
		return false;
	}

	private EntityClipboardItem ClipboardItemForEntity(WorldEntity e)
	{
		foreach (EntityClipboardItem datum in groupData)
		{
			if (datum.copiedEntity == e)
			{
				return datum;
			}
		}
		return null;
	}

	public void RotateClipboard(bool reverse)
	{
		if (reverse)
		{
			numRotations--;
		}
		else
		{
			numRotations++;
		}
		foreach (EntityClipboardItem datum in groupData)
		{
			datum.RotateData(reverse);
		}
	}

	public void ClearAndRecalcAllPlacementData(GridPos cursorOrigin)
	{
		foreach (EntityClipboardItem datum in groupData)
		{
			// Every item's temporary attach data is cleared before any item is recalculated, so
			// the chain derivation in the next pass never mixes with data left from an earlier
			// placement.
			datum.attachData.ClearTemp();
		}
		foreach (EntityClipboardItem datum2 in groupData)
		{
			ItemConveyor itemConveyor = datum2.copiedEntity as ItemConveyor;
			if (itemConveyor != null)
			{
				// Only chain roots are placed here. A conveyor whose parent was also copied is
				// skipped and is reached instead through its parent's child walk below.
				if (itemConveyor.parentMover == null || !ContainsEntity(itemConveyor.parentMover))
				{
					datum2.CalcActualPositionAndRotation(cursorOrigin);
					RecursivelyDeriveDataForChild(itemConveyor.childMover, datum2.attachData);
				}
			}
			else
			{
				datum2.CalcActualPositionAndRotation(cursorOrigin);
			}
		}
		// Finalizing runs last, after every item and chain link has its placement data.
		foreach (EntityClipboardItem datum3 in groupData)
		{
			datum3.FinalizeActualPlacement();
		}
	}

	private void RecursivelyDeriveDataForChild(ItemConveyor childMover, AttachData parentAttachData)
	{
		if (childMover != null)
		{
			// The walk ends at a null child or at one that is not in the clipboard; each derived
			// item becomes the parent data for the next link.
			EntityClipboardItem entityClipboardItem = ClipboardItemForEntity(childMover);
			if (entityClipboardItem != null)
			{
				AttachTool.DerivePlacementDataFromParent(childMover.parentMover, parentAttachData, entityClipboardItem.attachData);
				RecursivelyDeriveDataForChild(childMover.childMover, entityClipboardItem.attachData);
			}
		}
	}

	public void UpdatePreviewDisplay(GridPos actionPos)
	{
		CustomCursor instance = CustomCursor.Instance;
		foreach (EntityClipboardItem datum in groupData)
		{
			instance.cursorPreview.UpdatePreviewDisplay(datum, actionPos);
		}
		BuildingData buildingData;
		// A building facing arrow is shown only when the clipboard holds exactly one item.
		if (groupData.Count == 1)
		{
			buildingData = groupData[0].copiedData as BuildingData;
			if (buildingData != null)
			{
				instance.cursorPreview.AppendFacingDirectionArrow(buildingData.type, actionPos, buildingData.facingDir);
			}
		}
		foreach (EntityClipboardItem datum2 in groupData)
		{
			AgentData agentData = datum2.copiedData as AgentData;
			// Agent items without a parentMover property get an input arrow at their resolved
			// preview position and rotation.
			if (agentData != null && !agentData.properties.ContainsKey("parentMover"))
			{
				instance.cursorPreview.AppendFacingDirectionArrow(datum2.overridePlacementPosition, datum2.overridePlacementRotation, 1f, AccessType.In);
			}
		}
	}
}

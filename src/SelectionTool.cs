/*
 * Drives the cursor's selection modes. Screen selection draws a rectangle and picks the agents and
 * rail carts inside it, while block and column selection gather blocks over a grid box between the
 * press position and the highlighted position. A press goes through BeginDragSelectionTest, which
 * records the start; LoadCurrentState turns a held press into a drag once the cursor moves;
 * AssessBlockHighlightRange updates the highlights; EndDragSelection commits them to the selection
 * and CancelDragSelection drops them. Shared state lives on the CustomCursor singleton, whose
 * highlight, selection sets and input flags these methods read and write.
 * TargetingActionFromHighlight picks the preview type for the current highlight.
 */
using UnityEngine;

[System.Serializable]
public class SelectionTool
{
	public LogicLink logicLinkBeingModified;

	/// <summary>
	/// True from the press recorded by BeginDragSelectionTest until EndDragSelection or
	/// CancelDragSelection; LoadCurrentState only starts a block or column drag while it is set.
	/// </summary>
	public bool isSelectionHeld;

	private bool _isDraggingRegion;

	/// <summary>
	/// Set when a block or column drag starts and cleared only by CancelDragSelection, so the block
	/// and column cubes stay visible after EndDragSelection.
	/// </summary>
	public bool isGroupBoundsActive;

	private DragBounds dragBounds;

	public bool isBlockOrColumnMode;

	/// <summary>
	/// Grid position under the cursor at the press; it is one corner of gridBounds, and the current
	/// highlighted position is the other.
	/// </summary>
	private GridPos cursorBeginDragPos;

	/// <summary>
	/// The reference is readonly but the box is refilled by AssessBlockHighlightRange, then read by
	/// EndDragSelection and the preview cubes.
	/// </summary>
	public readonly GridBounds gridBounds;

	private CursorTool _activeSelectionTool;

	public LogicOutputFunction currentOutputFunction;

	public bool isWaitingForLogicTarget;

	public WorldEntity selectedLogicTarget;

	public PreviewType specifiedPreviewType;

	public bool isDraggingRegion
	{
		get
		{
			return _isDraggingRegion;
		}
		set
		{
			_isDraggingRegion = value;
			// Every assignment, even of the same value, makes the cursor retest its selection grid
			// collider.
			c.TestSelectionGridColliderState();
		}
	}

	private static CustomCursor c => CustomCursor.Instance;

	public CursorTool activeSelectionTool
	{
		get
		{
			return _activeSelectionTool;
		}
		set
		{
			_activeSelectionTool = value;
			// Recomputed on each assignment, so switching tools through this property keeps the
			// block-or-column flag in step.
			isBlockOrColumnMode = _activeSelectionTool == CursorTool.SelectBlock || _activeSelectionTool == CursorTool.SelectColumn;
		}
	}

	public bool isScreenSelection => _activeSelectionTool == CursorTool.Select;

	public bool isBlockSelection => _activeSelectionTool == CursorTool.SelectBlock;

	public bool isColumnSelection => _activeSelectionTool == CursorTool.SelectColumn;

	public SelectionTool()
	{
		gridBounds = new GridBounds();
	}

	public void BeginScreenSelectionDrag()
	{
		if (!isDraggingRegion)
		{
			isDraggingRegion = true;
			// Holding Shift keeps the current selection, so the rectangle adds to it.
			if (!c.userInput.isShiftButtonDown)
			{
				c.ClearSelection();
			}
		}
	}

	public void UpdateHighlight()
	{
		if (isScreenSelection)
		{
			if (isDraggingRegion)
			{
				Menu.Instance.selectionCursorImage.enabled = true;
				// Inverse of the canvas scale, left at 1 when the scale is zero or less so nothing
				// divides by it. With a scale of 2, num is 0.5: the position and local scale are
				// halved and sizeDelta stays in screen pixels, so the drawn rectangle matches the
				// drag on screen.
				float num = 1f;
				if ((double)Menu.Instance.canvas.scaleFactor > 0.0)
				{
					num = 1f / Menu.Instance.canvas.scaleFactor;
				}
				dragBounds = new DragBounds(c.userInput.inputStateTrackerScreenDragSelect.initialPosition, c.userInput.lastMouse);
				Menu.Instance.selectionCursorRect.anchoredPosition = new Vector2((float)dragBounds.minX * num, (float)dragBounds.minY * num);
				Menu.Instance.selectionCursorRect.sizeDelta = new Vector2(dragBounds.deltaX, dragBounds.deltaY);
				Menu.Instance.selectionCursorRect.localScale = new Vector3(num, num, num);
			}
			else
			{
				Menu.Instance.selectionCursorImage.enabled = false;
			}
		}
		// Outside a screen drag the hit info is reloaded on every call; during one it is not, and
		// the highlight keeps the last hit.
		if (!isDraggingRegion || isBlockSelection || isColumnSelection)
		{
			Menu.Instance.selectionCursorImage.enabled = false;
			c.LoadCursorHitInfo();
		}
		c.SetHighlightFromCursorHit();
	}

	public void PerformSelection(CursorAction action)
	{
		// Recorded before any branch, even the Ctrl-activate return, so a later LoadCurrentState
		// compares against this press.
		BeginDragSelectionTest();
		if (action.derivedPreviewType == PreviewType.RevealTerrain)
		{
			if (c.userInput.menuNavigationMode == MenuNavigationMode.DirectionalNavigation && Menu.Instance.terrainPurchasePanel.IsVisible())
			{
				c.SetSelectedMenuElement(Menu.Instance.terrainPurchasePanel.purchaseButton.gameObject);
				if (TerrainManager.TryGetContainerForGlobalCoord(c.highlightedActionPos.x, c.highlightedActionPos.z, out var tc))
				{
					// Middle of the terrain container: its minimum corner plus half of terrainSize
					// on x and on z.
					Vector3 vector = new Vector3((float)tc.minGridPosCoord.x + TerrainManager.terrainSize * 0.5f, 0f, (float)tc.minGridPosCoord.z + TerrainManager.terrainSize * 0.5f);
					CameraManager.Instance.CenterOn(vector, 0.5f);
					c.cameraAnchorPoint = vector;
					c.userInput.isCameraControllingWorldCursor = true;
				}
			}
		}
		else
		{
			// Ctrl over a logic structure activates it and returns without changing the selection;
			// over anything else the click falls through to selecting.
			if (c.userInput.isControlButtonDown)
			{
				LogicStructure logicStructure = c.highlightedTarget.GetLogicStructure();
				if (logicStructure != null)
				{
					logicStructure.ManuallyActivate();
					return;
				}
			}
			c.mouseDownTarget = c.highlightedTarget.agent;
			if (c.userInput.isShiftButtonDown)
			{
				c.ToggleSelectionFromHighlight();
			}
			else
			{
				c.SetSelectionFromHighlight();
			}
		}
	}

	public void LoadCurrentState()
	{
		if (isBlockSelection || isColumnSelection)
		{
			// A held press becomes a region drag only once the highlighted position leaves the
			// press position, so a click without motion stays a single selection.
			if (isSelectionHeld && !isDraggingRegion && !c.highlightedActionPos.Matches(cursorBeginDragPos))
			{
				isDraggingRegion = true;
				isGroupBoundsActive = true;
				if (!c.userInput.isShiftButtonDown)
				{
					c.ClearSelection();
				}
				AssessBlockHighlightRange();
			}
			AssessBlockHighlightRange();
		}
	}

	public void AssessBlockHighlightRange()
	{
		if (!isDraggingRegion)
		{
			return;
		}
		// The bounds are rebuilt from the two corners on each call. A start of (0,0,0) and a
		// cursor at (2,1,0) give an inclusive box of 3 by 2 by 1, so six positions are checked.
		gridBounds.Reset();
		gridBounds.Assess(cursorBeginDragPos);
		gridBounds.Assess(c.highlightedTarget.actionPosition);
		if (isBlockSelection)
		{
			c.highlightedWorldEntities.Clear();
			for (int i = gridBounds.minX; i <= gridBounds.maxX; i++)
			{
				for (int j = gridBounds.minY; j <= gridBounds.maxY; j++)
				{
					for (int k = gridBounds.minZ; k <= gridBounds.maxZ; k++)
					{
						Block block = BlockManager.Instance.GetBlock(new GridPos(i, j, k));
						if (block != null)
						{
							c.highlightedWorldEntities.AddBlock(block);
						}
					}
				}
			}
		}
		else
		{
			if (!isColumnSelection)
			{
				return;
			}
			// Column mode uses only the x and z extent. From each column it takes every block
			// whose key is below 1000, whatever the y range.
			c.highlightedWorldEntities.Clear();
			for (int l = gridBounds.minX; l <= gridBounds.maxX; l++)
			{
				for (int m = gridBounds.minZ; m <= gridBounds.maxZ; m++)
				{
					BlockColumn blockColumn = BlockManager.Instance.GetBlockColumn(l, m);
					if (blockColumn != null)
					{
						foreach (var (num, block2) in blockColumn.blocks)
						{
							if (num < 1000)
							{
								c.highlightedWorldEntities.AddBlock(block2);
							}
						}
					}
				}
			}
		}
	}

	public bool IsShowingBlockCursor()
	{
		// Menu focus hides the cursor first. The block-cursor world mode then forces it on.
		// Otherwise it shows in block or column mode only while no drag is running.
		if (c.userInput.doMenusHaveFocus)
		{
			return false;
		}
		if (c.userInput.worldCursorMode == WorldCursorMode.BlockCursorSelect)
		{
			return true;
		}
		return isBlockOrColumnMode && !isDraggingRegion;
	}

	public bool IsShowingBlockSelectionCube()
	{
		// In column mode the block cube stands in for the column cube while the menu is in its
		// overlay state; IsShowingColumnSelectionCube is false in exactly that case.
		if (isColumnSelection)
		{
			return Menu.Instance.IsInOverlayState();
		}
		if (isBlockSelection)
		{
			if (!isGroupBoundsActive)
			{
				return isDraggingRegion;
			}
			return true;
		}
		return false;
	}

	public bool IsShowingColumnSelectionCube()
	{
		if (isColumnSelection && !Menu.Instance.IsInOverlayState())
		{
			if (!isGroupBoundsActive)
			{
				return isDraggingRegion;
			}
			return true;
		}
		return false;
	}

	public void UpdatePreviewDisplay()
	{
		// The three checks are independent, so more than one preview can be shown in the same
		// call.
		if (IsShowingBlockSelectionCube())
		{
			c.cursorPreview.blockSelectionCube.DisplayWithRange(gridBounds, isColumn: false);
			MaterialManager.AssignToBlockSelect(c.cursorPreview.blockSelectionCube.GetComponent<MeshRenderer>(), Menu.Instance.IsInOverlayState());
		}
		if (IsShowingColumnSelectionCube())
		{
			c.cursorPreview.columnSelectionCube.DisplayWithRange(gridBounds, isColumn: true);
		}
		if (IsShowingBlockCursor())
		{
			c.cursorPreview.blockSelectionCursor.DisplayAtPosition(c.highlightedTarget.actionPosition);
			MaterialManager.AssignToBlockSelect(c.cursorPreview.blockSelectionCursor.GetComponent<MeshRenderer>(), Menu.Instance.IsInOverlayState());
		}
	}

	public void BeginDragSelectionTest()
	{
		isSelectionHeld = true;
		isDraggingRegion = false;
		cursorBeginDragPos = c.highlightedTarget.actionPosition;
	}

	public void CancelDragSelection()
	{
		isSelectionHeld = false;
		isDraggingRegion = false;
		isGroupBoundsActive = false;
		c.highlightedWorldEntities.Clear();
	}

	public void EndDragSelection()
	{
		isSelectionHeld = false;
		// A press that never became a drag only clears the held flag, and the selection set by
		// PerformSelection stands.
		if (!isDraggingRegion)
		{
			return;
		}
		isDraggingRegion = false;
		Camera gameCamera = CameraManager.Instance.gameCamera;
		if (!c.userInput.isShiftButtonDown)
		{
			c.ClearSelection();
		}
		if (isBlockSelection)
		{
			for (int i = gridBounds.minX; i <= gridBounds.maxX; i++)
			{
				for (int j = gridBounds.minY; j <= gridBounds.maxY; j++)
				{
					for (int k = gridBounds.minZ; k <= gridBounds.maxZ; k++)
					{
						Block block = BlockManager.Instance.GetBlock(new GridPos(i, j, k));
						if (block != null)
						{
							c.selectedWorldEntities.AddBlock(block);
						}
					}
				}
			}
		}
		else if (isColumnSelection)
		{
			for (int l = gridBounds.minX; l <= gridBounds.maxX; l++)
			{
				for (int m = gridBounds.minZ; m <= gridBounds.maxZ; m++)
				{
					BlockColumn blockColumn = BlockManager.Instance.GetBlockColumn(l, m);
					if (blockColumn == null)
					{
						continue;
					}
					foreach (var (num, block2) in blockColumn.blocks)
					{
						if (num < 1000)
						{
							c.selectedWorldEntities.AddBlock(block2);
						}
					}
				}
			}
		}
		else
		{
			Vector2 initialPosition = c.userInput.inputStateTrackerScreenDragSelect.initialPosition;
			// Input.mousePosition is the far corner here, while UpdateHighlight draws the
			// rectangle to the tracked last mouse position.
			Bounds viewportBounds = GetViewportBounds(gameCamera, new Vector3(initialPosition.x, initialPosition.y), Input.mousePosition);
			foreach (ItemAgent agent in AgentManager.Instance.agents)
			{
				// Already selected agents and carts are skipped, so a Shift drag does not add them
				// again.
				if (!agent.isSelected && IsWithinBounds(gameCamera, viewportBounds, agent.SelectionOrigin()))
				{
					c.selectedWorldEntities.AddEntity(agent);
				}
			}
			foreach (RailCart railCart in AgentManager.Instance.railCarts)
			{
				if (!railCart.isSelected && IsWithinBounds(gameCamera, viewportBounds, railCart.SelectionOrigin()))
				{
					c.selectedWorldEntities.AddEntity(railCart);
				}
			}
		}
		// Called once after all additions rather than once per entity.
		c.OnSelectionChanged();
		isDraggingRegion = false;
	}

	public static Bounds GetViewportBounds(Camera camera, Vector3 anchor, Vector3 outer)
	{
		Vector3 vector = camera.ScreenToViewportPoint(anchor);
		Vector3 vector2 = camera.ScreenToViewportPoint(outer);
		// Min and Max make the box independent of drag direction. The z range runs from the near
		// to the far clip plane, so points behind the camera, which get a negative viewport z,
		// fall outside, as do points past the far plane.
		Vector3 min = Vector3.Min(vector, vector2);
		Vector3 max = Vector3.Max(vector, vector2);
		min.z = camera.nearClipPlane;
		max.z = camera.farClipPlane;
		Bounds result = default(Bounds);
		result.SetMinMax(min, max);
		return result;
	}

	private static bool IsWithinBounds(Camera camera, Bounds viewportBounds, Vector3 position)
	{
		Vector3 point = camera.WorldToViewportPoint(position);
		return viewportBounds.Contains(point);
	}

	public PreviewType TargetingActionFromHighlight()
	{
		// Checks run in priority order and the first match wins: no highlight, then a selected
		// agent, then an explicit preview type, then the rules for a selected logic structure.
		if (!c.highlightedTarget.isAssigned)
		{
			return PreviewType.None;
		}
		if (c.IsAgentSelected())
		{
			return c.AgentTargetingType();
		}
		if (specifiedPreviewType != 0)
		{
			return specifiedPreviewType;
		}
		LogicStructure anyLogicStructure = c.selectedWorldEntities.GetAnyLogicStructure();
		if (anyLogicStructure != null)
		{
			// A chosen output function while waiting for a target, or an already chosen target,
			// makes linking take precedence over the sensor and structure rules below.
			if (currentOutputFunction != 0 && isWaitingForLogicTarget)
			{
				return PreviewType.AddLogicLink;
			}
			if (selectedLogicTarget != null)
			{
				return PreviewType.AddLogicLink;
			}
			// With an inventory sensor selected, clicking its linked building offers removal, and
			// any other building offers selection.
			if (anyLogicStructure.entity is InventorySensor inventorySensor && c.highlightedTarget.building != null)
			{
				if (inventorySensor.LinkedBuilding() == c.highlightedTarget.building)
				{
					return PreviewType.RemoveSensorOffset;
				}
				return PreviewType.SelectSensorOffset;
			}
			// A structure is never linked to itself here. An existing link between the two offers
			// removal instead of addition.
			if (c.highlightedTarget.GetLogicStructure() is LogicStructure logicStructure && anyLogicStructure != logicStructure)
			{
				if (anyLogicStructure.IsLinkedToOther(logicStructure))
				{
					return PreviewType.RemoveLogicLink;
				}
				return PreviewType.AddLogicLink;
			}
			return PreviewType.Default;
		}
		if (TerrainManager.Instance.logicPlaneState && c.selectedWorldEntities.GetAnyLogicStructure() != null)
		{
			return PreviewType.AddLogicLink;
		}
		return PreviewType.None;
	}
}

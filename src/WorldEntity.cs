/*
 * Base class for game entities that are plain C# objects linked to a Unity component through
 * entityComponent, which supplies their transform and game object. It turns selection, highlight
 * and removal flags into outline colors, entity highlight panels and alert widgets by consulting
 * the cursor singleton, menus and highlight managers. After a flag changes, CalcMenuDisplayState
 * refreshes the outline and the highlight panel. Virtual members give defaults that subclasses
 * override. Render objects kept in pathRenders are moved, rotated and torn down together, and the
 * entity's own transform is used instead when that list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldEntity
{
    /// <summary>
    /// The transform property dereferences this without a null check, while gameObject and
    /// InstancePosition tolerate null.
    /// </summary>
    public EntityComponent entityComponent;
    public bool isHighlighted;
    public bool isSelected;
    public bool isVisible;
    /// <summary>
    /// Consulted by CalcOutlineDisplay only when no stronger state applies; RemoveFromGame resets
    /// it to None.
    /// </summary>
    public SecondaryHighlightType secondaryHighlightType;
    /// <summary>
    /// May be null and may hold GameObject, ResourceRenderSource or InstanceHandle items; the
    /// update and clear methods skip any other type.
    /// </summary>
    public List<object> pathRenders;
    public EntityAlert entityAlert;
    /// <summary>
    /// Set by DeleteFromCursor; while true, CalcOutlineDisplay passes -1 and CalcEntityPanelState
    /// asks for no panel.
    /// </summary>
    [NonSerialized]
    public bool isBeingRemoved;
    /// <summary>
    /// Puts the entity into the outlined branch of CalcOutlineDisplay, where the color then comes
    /// from secondaryHighlightType or the static highlight set.
    /// </summary>
    [NonSerialized]
    public bool isHighlightArray;
    public delegate void EntityRemovalDelegate();
    /// <summary>
    /// Invoked from RemoveFromGame only when the game is not being cleared.
    /// </summary>
    public EntityRemovalDelegate removalDelegate;

// Properties
#region Instance Basics

    public virtual void AwakeEntity() { }
    /// <summary>
    /// Entities are plain objects, so their Unity objects are destroyed through this.
    /// </summary>
    protected static void Destroy(UnityEngine.Object obj) {
        UnityEngine.Object.Destroy(obj);
    }
    public Transform transform {
        get {
            // Throws if entityComponent is null, unlike the gameObject property below.
            return this.entityComponent.gameObject.transform;
        }
    }
    public GameObject gameObject {
        get {
            if (null == this.entityComponent) {
                return null;
            }
            return this.entityComponent.gameObject;
        }
    }
    /// <summary>
    /// The default needs an attached component, since a null gameObject would throw here.
    /// </summary>
    public virtual string Title() { return this.gameObject.name; }
    public virtual string DetailText()  { return null; }
    public virtual Vector3 SelectionOrigin() {
        return this.transform.position;
    }
    public virtual Vector3 ArrowTargetPosition() {
        return this.transform.position;
    }

#endregion Instance Basics

// Object Alerts
#region ObjectAlert Management

    public virtual void OnSelectedStateChanged() {
        CalcMenuDisplayState();
    }
    public virtual void OnHighlightStateChanged() {
        CalcMenuDisplayState();
    }
    /// <summary>
    /// The outline is recalculated first, then the menu's highlight panel is marked stale, then the
    /// subclass tile hook runs.
    /// </summary>
    public void CalcMenuDisplayState() {
        // Queue up an outline change if necessary:
        CalcOutlineDisplay();
        // Apply the state change to the highlight tile, if necessary:
        Menu.SetHighlightPanelStale(this);
        CalcHighlightTileState();
    }
    protected virtual void CalcHighlightTileState() {}
    public virtual Vector3 HighlightOffset() {
        return new Vector3(2f, 0f, 1f);
    }
    /// <summary>
    /// Picks one index for OutlineManager: removal gives -1; otherwise the behavior start target
    /// outranks selection, which outranks highlight. For example, a selected entity that is also
    /// hovered gets 1, and a merely hovered one gets 0. Entities with no outlined state get -1.
    /// </summary>
    public void CalcOutlineDisplay() {
        if (this.isBeingRemoved) {
            LoadMeshOutlines(-1);
        }
        else if (this.isHighlighted || this.isSelected || this.isHighlightArray ||
                this == CustomCursor.Instance.behaviorStartTarget.behaviorTarget) {
            if (this == CustomCursor.Instance.behaviorStartTarget.behaviorTarget) {
                LoadMeshOutlines(1);
            }
            else if (this.isSelected) {
                LoadMeshOutlines(1);
            }
            else if (this.isHighlighted) {
                LoadMeshOutlines(0);
            }
            else {
                // Reached only for isHighlightArray entities that are neither selected,
                // highlighted nor the behavior start target.
                switch (this.secondaryHighlightType) {
                    case SecondaryHighlightType.LinkPreview:
                        LoadMeshOutlines(0);
                        break;
                    case SecondaryHighlightType.SelectionIndicator:
                        LoadMeshOutlines(1);
                        break;
                    case SecondaryHighlightType.ExistingLinkIndicator:
                    case SecondaryHighlightType.PotentialTargetIndicator:
                        LoadMeshOutlines(2);
                        break;
                    default:
                        // With no secondary type, an entity in the manager's static highlight set
                        // still gets index 2.
                        if (TileHighlightManager.Instance.staticHighlights.Contains(this)) {
                            LoadMeshOutlines(2);
                        }
                        else {
                            LoadMeshOutlines(-1);
                        }
                        break;
                }
            }
        }
        else {
            LoadMeshOutlines(-1);
        }
    }

    private void LoadMeshOutlines(int targetColor) {
        OutlineManager.SetToColor(this, targetColor);
    }

#endregion ObjectAlert Management

    public virtual void OnDoubleClick() { }

// Entity Panels
#region Entity Panels

    public void CalcEntityPanelState() {
        // Default to no panel for this object:
        bool needsEntityPanel = false;

        // A first-match chain decides whether a panel is needed. Removal blocks it. A sole
        // selection gets one unless a worldspace label is shown. The behavior start target always
        // gets one. A hovered entity gets one only under the Select tool and without a label.
        // Otherwise, linked buildings get one, and so, while the alt menu is open, do buildings
        // and entities with a non-empty label.
        CustomCursor cc = CustomCursor.Instance;
        if (this.isBeingRemoved) {
            needsEntityPanel = false;
        }
        else if (this.isSelected && this == cc.selectedWorldEntities.SingleSelectedEntity()) {
            // If we're selecting structures or behaviors, or if
            // an entity is open in the action button panel,
            // we don't need to show the structure's entity panel
            if (Menu.ShouldShowWorldspaceLabel(this)) {
                needsEntityPanel = false;
            }
            else {
                needsEntityPanel = true;
            }
        }
        else if (this == cc.behaviorStartTarget.worldEntity) {
            // Cursor-defined behavior start target ALWAYS gets a label:
            needsEntityPanel = true;
        }
        else if (this.isHighlighted &&
          (this == cc.highlightedTarget.worldEntity ||
           this == cc.highlightedTarget.overlayStructure ||
           this == cc.highlightedTarget.pathStructure)) {
            // Mousing over with another tool or over a labelled entity doesn't
            // produce the uninformative highlight panel
            if (cc.cursorTool != CursorTool.Select || Menu.ShouldShowWorldspaceLabel(this)) {
                needsEntityPanel = false;
            }
            else {
                needsEntityPanel = true;
            }
        }
        else {
            // Reached only when none of the cursor-related cases above matched.
            Building b = this as Building;
            if (b != null && b.IsLinkedBuildingSelectedOrHighlighted()) {
                // if this building is linked to another building that's selected or highlighted
                needsEntityPanel = true;
            } else if (Menu.Instance.isAltMenuVisible) {
                // When the alt menu is open all entities that have a highlight tile need a
                // highlight panel
                if (this is Building) {
                    needsEntityPanel = true;
                } else {
                    ILabelStructure labelStructure = this as ILabelStructure;
                    if (labelStructure != null && labelStructure.HasNonEmptyLabel()) {
                        needsEntityPanel = true;
                    }
                }
            }
        }

        if (needsEntityPanel) {
            // If we need one, we see if it already exists in our dictionary, and create
            // a new one if it doesn't:
            EntityHighlightPanel panel;
            // Panels are kept per entity in the menu's dictionary, so one is created on first need
            // and reused afterwards.
            if (!Menu.Instance.entityHighlightPanels.TryGetValue(this, out panel)) {
                panel = Menu.Instance.AddHighlightPanel(this);
            }
            // Skips ShowObject when the panel is already showing and not stale, so repeated calls
            // don't redo it.
            if (!panel.isBeingShown || panel.isStale) {
                // the alt menu visibility is updated separately from staleness.  If both are
                // updated they still only cause a single rebuild of layout.
                panel.ShowObject(this, Menu.Instance.isAltMenuVisible);
            }
        }
        else {
            // If we don't need one, we then check to see if one already exists,
            // and hide it if it does:
            EntityHighlightPanel panel;
            if (Menu.Instance.entityHighlightPanels.TryGetValue(this, out panel)) {
                // hiding rather than destroying, because the panels are usually
                // needed again.
                if (panel.gameObject.activeInHierarchy) {
                    // Only active panels are hidden; an existing inactive panel is left alone.
                    panel.Hide();
                }
            }
        }
    }

    public virtual bool IsPrimaryHighlightObject() {
        return false;
    }
    public virtual int TargetFacingDirection() {
        return -1;
    }
    public virtual bool IsRotatable() {
        return false;
    }
    public virtual void Rotate(bool reverse) {
    }

#endregion Entity Panels

// Deleting
#region Deleting

    public virtual bool IsDeletable() {
        return false;
    }
    public virtual void DeleteFromCursor() {
        // Only sets the flag; this method does not call RemoveFromGame itself.
        this.isBeingRemoved = true;
    }

    /// <summary>
    /// Removes the entity from the cursor's selection and highlight collections and resets both
    /// flags. It then clears the cursor's highlighted target even when that target was another
    /// entity.
    /// </summary>
    public void ProcessSelectionClear() {
        if (this.isSelected) {
            CustomCursor.Instance.selectedWorldEntities.RemoveEntity(this);
            this.isSelected = false;
        }
        if (this.isHighlighted) {
            CustomCursor.Instance.highlightedWorldEntities.RemoveEntity(this);
            this.isHighlighted = false;
        }
        CustomCursor.Instance.highlightedTarget.Clear();
    }

#endregion Deleting

#region Property Management

    public virtual void OnItemFilterChanged() {
        OnPropertyChanged();
    }

    public virtual void OnPropertyChanged() {
        UpdateDisplay();
    }

    public virtual void UpdateDisplay() {
        // Tell menus to update the display of
        // this object if we have one selected or highlighted:
        if (this.isSelected || this.isHighlighted) {
            // Menus are asked to refresh only when the entity is selected or highlighted.
            Menu.Instance.TestForStateDisplayChange(this, false);
        }
    }

#endregion Property Management

#region Logic Connections

    public virtual void ClearAllEntityLinks() {}
    public virtual void HighlightAllEntityLinks(PreviewDuration duration) {}

#endregion Logic Connections

// Game-Wide
#region Game-Wide Management

    public virtual void RemoveFromGame(bool updateMetadata) {
        // When the whole game is being cleared, per-entity cleanup is skipped: target registry,
        // outlines, path renders, callback, menus, links, save staleness, action panel, highlight
        // sets and pooled nav nodes. The flag resets and component destruction below run in both
        // cases.
        if (!GameManager.isClearing) {
            ITargetable t = this as ITargetable;
            if (t != null) {
                TargetManager.Remove(t.targetID);
            }
            OutlineManager.ClearOutlines(this, true);
            ClearPathRenders();
            // The removal callback runs before the entity's menus are destroyed and its links
            // cleared.
            if (this.removalDelegate != null) {
                removalDelegate();
            }
            Menu.Instance.DestroyEntityMenus(this);
            ClearAllEntityLinks();
            GameManager.Instance.isSaveFileStale = true;
            // clear action menu if open to this entity
            if (Menu.Instance.actionButtonPanel.target == this) {
                Menu.Instance.actionButtonPanel.Hide();
            }
            TileHighlightManager.Instance.staticHighlights.Remove(this);
            TileHighlightManager.Instance.dynamicHighlights.Remove(this);
            // Free up any navNodes that were just released in this call:
            ItemAgent a = this as ItemAgent;
            if (a != null) {
                // Only nodes marked as pooled are released; pathNodes itself is not emptied here.
                foreach (NavData n in a.pathNodes) {
                    if (n.isFromPool) {
                        NavManager.Instance.navNodePool.Release(n);
                    }
                }
            }
        }

        this.isHighlightArray = false;
        this.secondaryHighlightType = SecondaryHighlightType.None;
        // Pooled AutoMovers keep their game object, and any other entity with a component has its
        // game object destroyed.
        bool needsComponentDestruction = null != this.entityComponent;
        if (this is AutoMover && ((AutoMover)this).isPooled) {
            needsComponentDestruction = false;
        }
        if (needsComponentDestruction) {
            UnityEngine.Object.Destroy(this.entityComponent.gameObject);
        }

        // Remove from highlight/selected indices
        if (this.isSelected || this.isHighlighted) {
            // isSelected and isHighlighted are left set here; the entity is only added to
            // GameManager's removedEntityQueue.
            GameManager.Instance.removedEntityQueue.Add(this);
        }
    }

#endregion Game-Wide Management

#region Action Buttons

    public virtual bool ShouldShowActionButtonPanel() {
        return false;
    }

    public bool IgnoreObstruction() {
        // True only while the move tool is carrying entities and this entity is in its clipboard.
        return (CustomCursor.Instance.cursorTool == CursorTool.Move &&
            CustomCursor.Instance.moveTool.isMovingEntities &&
            CustomCursor.Instance.moveTool.entityClipboard.ContainsEntity(this));
    }

    public virtual void SetVisible(bool visibilityState) {
        isVisible = visibilityState;
    }

    public virtual bool IsActive() {
        return true;
    }

    public virtual LogicStructure GetLogicStructure() {
        return null;
    }
#endregion Action Buttons

#region Entity Alerts

    public void CalcEntityAlertState() {
        // On the launch menus no alert is shown, whatever the subclass reports.
        if (GameManager.Instance.gameState == GameState.LaunchMenus) {
            SetEntityAlertState(EntityAlertType.None);
        }
        else {
            SetEntityAlertState(GetCurrentEntityAlertState());
        }
    }
    protected virtual EntityAlertType GetCurrentEntityAlertState() {
        return EntityAlertType.None;
    }

    public void SetEntityAlertState(EntityAlertType state) {
        // These two agent states never create, change or remove an alert, so an existing alert
        // keeps its earlier state.
        if (state == EntityAlertType.AgentHasNoCommand || state == EntityAlertType.AgentIsIdle) {
            return;
        }
        if (state != EntityAlertType.None) {
            // The alert is created on the first non-None state, set to follow this entity and to
            // send clicks to OnClickedEntityAlert.
            if (null == this.entityAlert) {
                this.entityAlert = Menu.GetAlert<EntityAlert>(Menu.Instance.entityAlertPrefab);
                this.entityAlert.LoadFollowStateFromEntity(this);
                this.entityAlert.clickEntityAlertDelegate = new EntityAlert.ClickEntityAlertDelegate(
                    this.OnClickedEntityAlert);
            }
            // LoadState runs only when the state changes, but ItemAgent detail is reconfigured on
            // every non-None call.
            if (this.entityAlert.state != state) {
                this.entityAlert.LoadState(state);
            }
          ItemAgent agent = this as ItemAgent;
          if (agent != null) {
            agent.ConfigureEntityAlertDetail();
            }
        }
        else if (null != this.entityAlert) {
            // destroy the alert if one exists now:
            this.entityAlert.clickEntityAlertDelegate = null;
            UnityEngine.Object.Destroy(this.entityAlert.gameObject);
            this.entityAlert = null;
        }
    }

    public virtual void OnClickedEntityAlert(EntityAlert alert) {}
    #endregion Entity Alerts

#region INVENTORIES & AGENT DATA

    /// <summary>
    /// Type checks run in order and the first match wins. RailCart types are looked up in the agent
    /// definitions, structures in the structure definitions, and any other entity gets
    /// ItemType.None.
    /// </summary>
    public ItemType FixedInventoryFilter() {
        if (this is ItemAgent) {
            return Crafting.GetCachedAgentDef(((ItemAgent)this).type).fixedInventoryFilter;
        }
        if (this is Building) {
            return ((Building)this).def.fixedInventoryFilter;
        }
        if (this is RailCart) {
            return Crafting.GetCachedAgentDef(((RailCart)this).type).fixedInventoryFilter;
        }
        if (this is Structure) {
            return Crafting.GetCachedStructureDef(((Structure)this).type).fixedItemFilter;
        }
        return ItemType.None;
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this empty method are compiled out unless the
    /// UNITY_EDITORx symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITORx")]
    protected void LoadDebugAcceptedGoodsCache(ItemFilterCache source) {
    }

    public virtual void CalcAcceptedGoodsCache() {}
    public void CalcFilterCache(EntityFilterList filterList, ItemFilterCache filterCache) {
        // Does nothing if either argument is null; otherwise the cache is emptied and refilled
        // from the filter list.
        if (filterList != null && filterCache != null) {
            filterCache.Clear();
            filterList.LoadAllMatchingItems(filterCache);
        }
    }
    public virtual void QueueLinkablePositions() {}
#endregion INVENTORIES & AGENT DATA

    public int GetTargetId() {
        ITargetable targetable = this as ITargetable;
        if (targetable != null) {
            return targetable.targetID;
        }
        // Entities that are not targetable log a warning and get int.MaxValue.
        Debug.LogWarning("Tried to get target ID from untargetable");
        return int.MaxValue;
    }

    public EntityId AsEntityId() {
        // The first matching type wins; an ItemSource maps by its item, and unmatched entities
        // return EntityId.None.
        if (this is Structure) {
            return EntityId.FromStructure(((Structure)this).type);
        }
        if (this is Building) {
            return EntityId.FromBuilding(((Building)this).type);
        }
        if (this is ItemConveyor) {
            return EntityId.FromItemConveyor(((ItemConveyor)this).type);
        }
        if (this is ItemSource) {
            return EntityId.FromNaturalResource(((ItemSource)this).item);
        }
        return EntityId.None;
    }

    public virtual void RevertLayer(){}

    public void SetLayer(int layer) {
        // Passing true includes inactive children, and the result also contains the root's own
        // transform, so the whole hierarchy changes layer.
        foreach (Transform t in this.gameObject.GetComponentsInChildren<Transform>(true)) {
            t.gameObject.layer = layer;
        }
    }

    public virtual PropertyItem<string> AssignedNameProperty() {
        return null;
    }

  public virtual bool ShouldShowTab(ActionTabType tabType) {
    // Misc and Delete are shown, the listed tabs are hidden, and any tab not named here falls
    // through to true.
    switch (tabType) {
      case ActionTabType.Misc:
      case ActionTabType.Delete:
        return true;
      case ActionTabType.Configuration:
      case ActionTabType.LogicConnectionsInbound:
      case ActionTabType.LogicConnectionsOutbound:
      case ActionTabType.Upgrades:
      case ActionTabType.Recipes:
      case ActionTabType.Research:
      case ActionTabType.Production:
      case ActionTabType.Farming:
      case ActionTabType.Yield:
      case ActionTabType.Tasks:
      case ActionTabType.Inventory:
      case ActionTabType.AddRailCars:
      case ActionTabType.Status:
        return false;
    }

    return true;
  }
  public virtual bool CanPotentiallyBeMoved() {
    return false;
  }
  public virtual ActionTabType DefaultActionTabType() {
    return ActionTabType.None;
  }
  public virtual Vector3 InstancePosition() {
    // Returns the origin when no component is attached.
    if (null != this.entityComponent) {
      return this.entityComponent.transform.position;
    }
    return Vector3.zero;
  }

  protected virtual void ClearPathRenders() {
    // Outlines are cleared even when there is no list. Mesh children of each GameObject move to
    // IgnoreRaycast before the deferred Destroy, so raycasts skip them for the rest of the frame.
    // Render sources and instance handles are removed from their renderers, and the list is then
    // emptied but kept.
    OutlineManager.ClearOutlines(this, false);
    if (null == pathRenders) {
      return;
    }
    for (int i = 0; i < pathRenders.Count; i++) {
      object obj = pathRenders[i];
      GameObject go = obj as GameObject;
      if (go != null) {
        foreach(MeshRenderer meshRenderer in go.GetComponentsInChildren<MeshRenderer>()) {
          meshRenderer.gameObject.layer = (int)GameLayer.IgnoreRaycast;
        }
        UnityEngine.Object.Destroy(go);
      }
      else {
        ResourceRenderSource rrs = obj as ResourceRenderSource;
        if (rrs != null) {
          rrs.RemoveFromRenderer();
        }
        else {
          InstanceHandle handle = obj as InstanceHandle;
          if (handle != null) {
            handle.Remove();
          }
        }
      }
    }
    pathRenders.Clear();
  }

  public void UpdateRenderPosition(Vector3 worldPos) {
    // With no render objects, the entity's own transform moves instead; otherwise only the render
    // objects move and the transform is left as is.
    if (null == pathRenders || pathRenders.Count == 0) {
      if (null != this.transform) {
        transform.position = worldPos;
      }
      return;
    }
    foreach (object obj in pathRenders) {
      GameObject go = obj as GameObject;
      if (go != null) {
        go.transform.position = worldPos;
      }
      else {
        ResourceRenderSource rrs = obj as ResourceRenderSource;
        if (rrs != null) {
          rrs.renderPosition = worldPos;
          // Render sources need UpdateRenderData after each change for the new position to take
          // effect.
          rrs.UpdateRenderData();
        }
        else {
          InstanceHandle handle = obj as InstanceHandle;
          if (handle != null) {
            handle.UpdatePosition(worldPos);
          }
        }
      }
    }
  }

  public void UpdateRenderRotation(int dir) {
    if (null == pathRenders || pathRenders.Count == 0) {
      if (null != this.transform) {
        // GameObjects and render sources take a quaternion from RotationForDir, while instance
        // handles take radians from RadiansForDir for the same direction.
        this.transform.rotation = GridData.RotationForDir(dir);
      }
      return;
    }
    foreach (object obj in pathRenders) {
      GameObject go = obj as GameObject;
      if (go != null) {
        go.transform.rotation = GridData.RotationForDir(dir);
      }
      else {
        ResourceRenderSource rrs = obj as ResourceRenderSource;
        if (rrs != null) {
          rrs.rotation = GridData.RotationForDir(dir);
          rrs.UpdateRenderData();
        }
        else {
          InstanceHandle handle = obj as InstanceHandle;
          if (handle != null) {
            handle.UpdateRotation(GridData.RadiansForDir(dir));
          }
        }
      }
    }
  }

  public void UpdateRenderPositionAndRotation(Vector3 worldPos, int dir) {
    // Applies position and rotation in one pass, using the same fallback and per-type dispatch as
    // the two methods above.
    if (null == pathRenders || pathRenders.Count == 0) {
      if (null != this.transform) {
        this.transform.SetPositionAndRotation(worldPos, GridData.RotationForDir(dir));
      }
      return;
    }
    foreach (object obj in pathRenders) {
      GameObject go = obj as GameObject;
      if (go != null) {
        go.transform.SetPositionAndRotation(worldPos, GridData.RotationForDir(dir));
        // Runs once per GameObject in the list; resetting to identity each time gives the same
        // result.
        if (null != this.transform) {
          // move objects have their own rotation
          this.transform.rotation = Quaternion.identity;
        }
      }
      else {
        ResourceRenderSource rrs = obj as ResourceRenderSource;
        if (rrs != null) {
          rrs.renderPosition = worldPos;
          rrs.rotation = GridData.RotationForDir(dir);
          rrs.UpdateRenderData();
        }
        else {
          InstanceHandle handle = obj as InstanceHandle;
          if (handle != null) {
            // Handles take radians here, as in UpdateRenderRotation.
            handle.UpdatePositionAndRotation(worldPos, GridData.RadiansForDir(dir));
          }
        }
      }
    }
  }
}

public class AttachData {

    public ItemType agentType;
    

    public MoveDir moveDir;
    public MoveDir lastMoveDir;
    public MoveDir queuedMoveDir;

    //Some can be derived from the others upon deserialization:
    /*
    ----------------------------------------------
    | vehicle type | position method             |
    ----------------------------------------------
    | rail road    | occupied + lastOccupied     |
    ----------------------------------------------
    | single-axle  | secondaryOccupied + lastOcc |
    ----------------------------------------------
    | double-axle  | occupied + secondaryOccupied|
    ----------------------------------------------*/ 

    public GridPos occupiedGridPos;
    public NavData occupiedNode;
    public NavData nextPathNode;
    public NavData previousNode;
    public NavData secondaryOccupied;
    public NavData secondaryPreviousNode;

    public NavData rearCouplingNode;
    public NavData queuedPathNode;

    public float progressToNextNode;
    public int targetId;
    public int parentMoverId;
    public int childMoverId;
    
    public AttachData(){
        Clear();
    }
    public AttachData(ItemConveyor c){
        LoadFromConveyor(c);
    }
    /// <summary>
    /// Keeps agentType and targetId; Clear also resets those.
    /// </summary>
    public void ClearTemp(){
        moveDir = MoveDir.None;
        lastMoveDir = MoveDir.None;
        queuedMoveDir = MoveDir.None;

        occupiedNode = null;
        nextPathNode = null;
        previousNode = null;
        secondaryOccupied = null;
        secondaryPreviousNode = null;

        rearCouplingNode = null;
        queuedPathNode = null;

        progressToNextNode = 0;
        
        // int.MaxValue marks "no linked mover"; LoadFromConveyor keeps it when the conveyor has no
        // parent or child.
        parentMoverId = int.MaxValue;
        childMoverId = int.MaxValue;

        occupiedGridPos = GridPos.Zero;
    }
    public void Clear() {
        agentType = ItemType.None;
        targetId = int.MaxValue;
        ClearTemp();
    }
    public void LoadFromConveyor(ItemConveyor c) {
        // Clearing first leaves unset ids at their sentinel and drops any earlier load.
        Clear();
        agentType = c.type;
        targetId = c.GetTargetId();
        moveDir = c.moveDir;

        if (c.parentMover != null) parentMoverId = c.parentMover.GetTargetId();
        if (c.childMover != null) childMoverId = c.childMover.GetTargetId();

        occupiedNode = c.occupiedNode;
        nextPathNode = c.nextPathNode;
        previousNode = c.lastPathNode;
        secondaryOccupied = c.secondaryOccupyingNode;
        secondaryPreviousNode = c.secondaryPreviousNode;

        // With no secondary node the unit has a single axle, so the rear coupling falls back to
        // the occupied node.
        rearCouplingNode = c.secondaryOccupyingNode ?? c.occupiedNode;
        progressToNextNode = c.progressToNextNodePosition;

        queuedPathNode = c.queuedPathNode;

        lastMoveDir = c.lastMoveDir;
        queuedMoveDir = c.queuedMoveDir;
    }

    //Although it uses .DirTo and .ReverseNode, it will never run into those biger issues 
    //because this deals with occupied nodes and not referencing them 
    public static NavData DerivedAttachNode(AttachData parentData, ItemType t) {
        // Returns the reported previous node when it differs from the occupied one, otherwise
        // steps back from it; null when a single-axle parent occupies nothing.
        NavData occ = parentData.occupiedNode;
        NavData lastOcc = parentData.previousNode;
        NavData secOcc = parentData.secondaryOccupied;
        NavData secLastOcc = parentData.secondaryPreviousNode;
        MoveDir moveDir = parentData.moveDir;

        //If double-axle
        if (secOcc != null) {
            //If values are conflicting or are just one median double axle
            if (secLastOcc == null || ReferenceEquals(secLastOcc, secOcc)){
                //derive from rearmost data
                MoveDir derivedDir = GridPos.MoveDirForGlobalDir(secOcc.DirTo(occ));
                // No usable rear history, so one step back from secOcc is taken against the
                // direction secOcc to occ.
                NavData derivedNode = secOcc.ReverseNode(derivedDir, t);
                return derivedNode;
            }
            //true report
            return secLastOcc;
        }
        //Either conflicting or 2 identical single axle data
        if (lastOcc == null || ReferenceEquals(lastOcc, occ)) 
            return occ == null ? null : occ.ReverseNode(moveDir, t);
        //true report
        return lastOcc;
    }
    public void DeriveExtraMoveDirs() {
        // Call after moveDir is set, since both are copied from it.
        queuedMoveDir = moveDir;
        lastMoveDir = moveDir;
    }

    ///<summary>goes by occupiedNode to fix potentially missing moveDir</summary>
    public void ValidateMoveDir() {
        if (occupiedNode != null) {
            MoveDir validDir = moveDir;
            // None is tried as N; for rail carts moveDir only changes when validation succeeds, so
            // None can remain, while other units always end up with N or their own direction.
            if (validDir == MoveDir.None) validDir = MoveDir.N;
            if (Item.IsRailCartUnit(agentType)) {
                if (occupiedNode.ValidateRailCartMoveDir(ref validDir, false)) {
                    moveDir = validDir;
                }
            } else {//just override significant conveyors with move dir
                moveDir = validDir;
            }
        }
    }
}

using UnityEngine;
using System.Collections.Generic;

//Class that defines a behavior target.
//Could be a specific resource or structure instance, or could be just a type of resource, or even a certain type of structure, just defining a nav node for an action...

public class TargetData
{
	public BehaviorTarget behaviorTarget;	//Something that the behavior has already decided on targeting. Could be an indicated resource, or a ritual. Some specific thing that the AI is after
	public Structure structure;
	public NavData nodeTarget;
	public ItemType specifiedItem;
	public bool isSpecified = false;

	public TargetData(){}

	/// <summary>
	/// Clears the node, the item filter and isSpecified, so a target built this way always reads as
	/// "nearest" until the caller sets isSpecified.
	/// </summary>
	public TargetData( BehaviorTarget behaviorTarget ){ LoadTarget( behaviorTarget ); } //This is not assertive - the target must be validated by the behavior first

	/// <summary>
	/// The only constructor that marks the target as specified, taking the node and item filter
	/// from the structure it is given.
	/// </summary>
	public TargetData( Structure structure )
	{
		behaviorTarget = null;
		this.structure = structure;
		nodeTarget = structure.cachedNavNode;
		isSpecified = true;
		specifiedItem = structure.PathFilter(); //This assumes that the structure has been validated before coming in here
	}

	public TargetData( NavData node ){ LoadTarget( node ); }

	public void Clear()
	{
		behaviorTarget = null;
		structure = null;
		nodeTarget = null;
		isSpecified = false;
		specifiedItem = ItemType.None;
	}

	/// <summary>
	/// An entity that is neither a BehaviorTarget nor a Structure keeps the previous behaviorTarget
	/// and structure, but the node and item filter are still cleared.
	/// </summary>
	public void LoadTarget( WorldEntity target )
	{
		if ( target is BehaviorTarget building )
		{
			behaviorTarget = building;
			structure = null;
		}else if ( target is Structure structure )
		{
			behaviorTarget = null;
			this.structure = structure;
		}

		nodeTarget = null;
		isSpecified = false;
		specifiedItem = ItemType.None;
	}

	public void LoadTarget( NavData node )
	{
		behaviorTarget = null;
		structure = null;
		nodeTarget = node;
		isSpecified = false;
		specifiedItem = ItemType.None;
	}

	/// <summary>
	/// Clear runs first so that any early return leaves an empty target, which the behavior treats
	/// as "nearest".
	/// </summary>
	public void LoadTarget( TargetSavedData savedData ) //Used for save data loading
	{
		//If everything fails, it will be assumed nearest
		Clear();

		if ( savedData == null )
		{
			return;
		}

		// Structures are saved by node position only, so the structure is rebuilt from whatever
		// sits on that node at load time.
		if ( savedData.isTargetingStructure ) //If a structure is being targeted, we need to look up the node
		{
			NavData node = NavManager.GetNodeFromString( savedData.nodeString );
			if ( node != null )
			{
				nodeTarget = node;
				structure = nodeTarget.GetNavStructure();	//The structure is stored on the node
			}else{
				Debug.LogError( "Unable to read target structure node from " + savedData.nodeString );
			}
		}else
		{
			//This is for a target that is just a node (not a structure)
			if ( savedData.nodeString != null )
			{
				nodeTarget = NavManager.GetNodeFromString( savedData.nodeString );
			}else
			{
				//Target is just an entity, short circuit
				WorldEntity target = TargetManager.Get( savedData.targetID ) as WorldEntity;
				if ( target != null )
				{
					// This overload wipes isSpecified and specifiedItem, so they are read back
					// from the save after it returns.
					LoadTarget( target );
				}else{
					Debug.LogError( "Invalid target for id: " + savedData.targetID );
					// Returns before isSpecified is restored, so a missing entity leaves the
					// target fully cleared.
					return;
				}
			}
		}

		isSpecified = savedData.isSpecified;
		specifiedItem = savedData.specifiedItemType;
	}

	/// <summary>
	/// Only behavior targets that implement ITargetable keep their identity; any other behavior
	/// target saves no ID and cannot be found again on load.
	/// </summary>
	public TargetSavedData	SerializedValue()
	{
		TargetSavedData saveData = new TargetSavedData();

		saveData.isSpecified = isSpecified;

		if ( structure != null )
		{
			// Needs nodeTarget to be set whenever structure is set, otherwise this throws.
			saveData.nodeString = GridPos.Write( nodeTarget.position );
			saveData.isTargetingStructure = true;

		}else if ( nodeTarget != null ) //Nodes are stupid - they are really hash duplicatable in that multiple nodes can represent the same node cell. Just need to know which cell of the three is being targeted
		{
			saveData.nodeString = GridPos.Write( nodeTarget.position );
		}

		saveData.specifiedItemType = specifiedItem;

		if ( behaviorTarget is ITargetable behaviorTargetable ) //For now, use seekableTargetable cast (door and ritual are also seekable)
		{
			saveData.targetID = behaviorTargetable.targetID;
		}

		return saveData;
	}


	//Target node (specifically the navnode). If there's just a location target, that's set directly. If there's a behavior target, we ask that for its target node
	public NavData TargetNavNode()
	{
		if ( nodeTarget != null ){ return nodeTarget; }
		if ( behaviorTarget == null ){ return null; }
		return behaviorTarget.TargetNavNode();
	}

	/// <summary>
	/// Throws when there is no behavior target, including targets that are only a node or a
	/// structure.
	/// </summary>
	public Inventory inventory
	{
		get
		{
			return behaviorTarget.inventory;//Null system
		}
	}

	public void Load( TargetData other )
	{
		if ( other == null )
		{
			Clear();
			return;
		}


		behaviorTarget = other.behaviorTarget;
		structure = other.structure;
		nodeTarget = other.nodeTarget;
		isSpecified = other.isSpecified;
		specifiedItem = other.specifiedItem;
	}

	public ItemSource GetItemSource()
	{
		if ( behaviorTarget is ItemSource itemSource ){ return itemSource; }
		return nodeTarget?.GetItemSource();
	}

	/// <summary>
	/// For a cursor on a behavior target, the node and structure are cleared so that TargetNavNode
	/// asks the behavior target. isSpecified is not changed here.
	/// </summary>
	public void 	LoadFromCursor( CursorTarget other )
	{
		//Can load from shortcuts acting as cursor as well
		if ( !other.isAssigned )//Can be used for shortcuts as well 
		{
			Debug.Log( "Trying to load from unassigned cursor. Clear data" );
			Clear();
			return;
		}
		
		behaviorTarget = other.behaviorTarget;	

		if ( other.behaviorTarget == null )
		{
			structure = other.GetActionStructure();
			nodeTarget = other.TargetNode();
		}else
		{
			nodeTarget = null;
			structure = null;
		}

		if ( other.isActionIconTarget )
		{	
			specifiedItem = other.actionIconItem;
		}else
		{
			specifiedItem = ItemType.None;
		}
	}

	//Don't override the == operator or you break the save system. The save system defines it's one target as being the default cursor class.

	public static bool IsAssigned( TargetData testData )
	{
		if ( testData == null ){ return false; }
		// A target that has only a structure and no node counts as unassigned.
		if ( testData.behaviorTarget == null && testData.nodeTarget == null ){ return false; }
		return true;
	}
	
	/// <summary>
	/// Compares references only, so a node target never matches an entity.
	/// </summary>
	public static bool IsTargeting( TargetData testData, WorldEntity testEntity )
	{
		if ( testData == null || testEntity == null ){ return false; }

		if (testData.behaviorTarget == testEntity ){ return true; }
		if ( testData.structure == testEntity ){ return true; }
		return false;
	}

	public override string ToString()
	{
		if ( structure != null )
		{
			if ( nodeTarget != null )
			{
				return structure + " " + nodeTarget.position;
			}else
			{
				return structure + " With missing node taret";
			}
		}else if ( nodeTarget != null )
		{
			return "Node " + nodeTarget.position;
		}else if ( behaviorTarget == null )
		{
			return "Empty";
		}

		if ( behaviorTarget is ITargetable targetable )
		{
			return behaviorTarget.Title() + " " + targetable.targetID;
		}else{
			return behaviorTarget.Title();
		}
	}

	public void CopyFrom( TargetData other )
	{
		if ( other == null ){ Clear(); return; }

		behaviorTarget = other.behaviorTarget;
		structure = other.structure;
		nodeTarget = other.nodeTarget;
		isSpecified = other.isSpecified;
		specifiedItem = other.specifiedItem;
	}

	//Static class-based functions
	public static TargetData GetCopy( TargetData old )
	{
		if ( old == null ){ return null; }

		TargetData returnData = new TargetData();
		returnData.Load( old );
		return returnData;
	}

	public static bool IsValid( TargetData d )
	{
		return d != null && d.HasValidTarget();
	}

	public bool HasValidTarget()
	{
		return ( behaviorTarget != null || nodeTarget != null );
	}

	/// <summary>
	/// Falls back to the zero vector silently, where GetWorldVector logs an error. It also reads
	/// worldVector instead of position.WorldVector.
	/// </summary>
	public Vector3 GetTargetingVector()
	{
		return behaviorTarget != null ? behaviorTarget.ArrowTargetPosition() : (nodeTarget != null ? nodeTarget.worldVector : Vector3.zero);
	}

	public Vector3 GetWorldVector()
	{
		if ( behaviorTarget != null )
		{
			return behaviorTarget.ArrowTargetPosition();
		}else if ( nodeTarget != null )
		{
			return nodeTarget.position.WorldVector;
		}else{
			Debug.LogError( "Can't calculate world vector on " + this );
			return Vector3.zero;
		}
	}

	/// <summary>
	/// Lookup order is the explicit item, then the behavior target, then the structure filter, then
	/// the node resource. A behavior target that is neither an ItemSource nor a Building falls
	/// through to the structure and node checks.
	/// </summary>
	public HashSet<ItemType> ItemsAvailableForPickup()
	{
		//Don't include BQ because this function is used for item pickup
		if ( specifiedItem != ItemType.None )
		{
			// Sets returned by the reusable helper may be shared, so callers should read them at
			// once and not keep them.
			return GameUtility.ReusableHashSetWithItem( specifiedItem );
		}else if ( behaviorTarget != null )
		{
			if ( behaviorTarget is ItemSource itemSource )
			{
				return GameUtility.ReusableHashSetWithItem( itemSource.item );
			}else if ( behaviorTarget is Building building )
			{
				HashSet<ItemType> availableItems = GameUtility.GetFreshItemHashSet();

				foreach ( ItemType potentialItemType in building.ItemsPotentiallyAvailableForPickup() )
				{
					availableItems.Add( potentialItemType );
				}

				return availableItems;
			}
			
		}

		if ( structure != null )
		{
			ItemType pathFilter = structure.PathFilter();
			if ( pathFilter != ItemType.None )
			{
				return GameUtility.ReusableHashSetWithItem( pathFilter );
			}
		}

		if ( nodeTarget != null && nodeTarget.potentialResourceItem != ItemType.None )
		{
			return GameUtility.ReusableHashSetWithItem( nodeTarget.potentialResourceItem );
		}
		
		//Don't know/don't care what its pickup items are
		return null;
	}

	public HashSet<ItemType> ItemsAccepted()
	{
		if ( specifiedItem != ItemType.None )
		{
			return new HashSet<ItemType>( GameUtility.SharedEqualityComparer ) { specifiedItem };
		}else if ( behaviorTarget != null )
		{
			return behaviorTarget.ItemsAccepted();
		}else if ( structure != null )
		{
			// If PathFilter returns None, the set holds ItemType.None and is not empty.
			return new HashSet<ItemType>( GameUtility.SharedEqualityComparer ) { structure.PathFilter() };
		}

		return null;
	}

	public string DisplayString()
	{
		//If someone (the player) assigns the AI an action, his target is an entity or location. If he doesn't, it's just nearest. Just say this - don't identify the target
		if ( !isSpecified )
		{
			return TextDisplay.Text( "BehaviorTargetNearest" );

		}else
		{
			if ( structure != null ){ return structure.Title(); }
			else if ( nodeTarget != null ){ return TextDisplay.Text( "BehaviorTargetLocation" ); }
			else if ( behaviorTarget == null ){ return TextDisplay.Text( "None" ); }
			
			//Behaviortargets can include structures, door locks, resources (not resource types, resources)
			else
			{
				return behaviorTarget.Title();
			}
		}
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hands out integer IDs for ITargetable objects so that save data can refer to entities by number.
/// </summary>
public static class TargetManager
{
	//Target Manager is a quick lookup table of all targets. This is used by the save system to quickly assign IDs
	public static Dictionary< int, ITargetable > targetDictionary;
	public static List<ITargetable>		targetsToFix;

	public const int Unassigned = int.MaxValue;
	static int index;
	/// <summary>
	/// IDs wrap back to zero past 2^24-1. This is 16777215.
	/// </summary>
	const int maxIndex = ( 1 << 24 ) - 1;	//16777215 Used to be 65535 (max of ushort) but need to increase to fit all named resources

	//Used for save logic
	public static bool isLoading = false;

	public static void Init()
	{
		targetDictionary = new Dictionary<int, ITargetable>( 10000 );
		targetsToFix = new List<ITargetable>();
	}

	/// <summary>
	/// Skips IDs already in use. With every ID taken, the loop would never end.
	/// </summary>
	public static int GetNextID()
	{
		index ++;

		if ( index > maxIndex )
		{
			// After this wrap, ID 0 can be handed out again if it is free.
			index = 0;	//Loop around
		}

		while( targetDictionary.ContainsKey( index ) )
		{
			index ++;
		}

		return index;
	}

	public static void Reset()
	{
		index = 0;
		targetDictionary.Clear();
	}

	public static void Add( ITargetable target )
	{
		Add( target, GetNextID() );
	}

	/// <summary>
	/// Overwrites any entry at that ID and raises the counter so new IDs start above loaded ones.
	/// For example, loading ID 500 makes the next new ID 501.
	/// </summary>
	public static void Add( ITargetable target, int specifiedIndex )
	{
		targetDictionary[ specifiedIndex ] = target;

		target.targetID = specifiedIndex;

		if ( specifiedIndex > index )
		{
			index = specifiedIndex;
		}
	}

	//if there are any invalid targets (like if two buildings saved with the same ID for some reason)
	public static void FixInvalidTargets()
	{
		// targetsToFix is null until Init runs, which the null-conditional check allows for.
		if ( targetsToFix?.Count > 0 )
		{
			foreach ( ITargetable target in targetsToFix )
			{
				targetDictionary.Remove( target.targetID );
				Add( target );
			}

			targetsToFix.Clear();
		}
	}

	public static void Remove( int targetID )
	{
		targetDictionary.Remove( targetID );
	}

	public static ITargetable Get( int indexToGet )
	{
		return !targetDictionary.TryGetValue( indexToGet, out ITargetable target ) ? null : target;
	}
}

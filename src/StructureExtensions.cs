/*
 * Extension methods on StructureType that classify a type. Most do so by fixed membership checks
 * on enum values. OverlayLayer and IsPillar instead read structure definitions, and OverlayLayer
 * falls back to Data defaults when no definition is registered.
 */
using UnityEngine;


internal static class StructureExtensions
{
	/// <summary>
	/// This uses the pathTypeLayer of an entry in Crafting.structureDefinitions when one exists. A
	/// type that is missing from that dictionary falls back to the overlayLayer of Data's default
	/// definition.
	/// </summary>
	public static StructureOverlayLayer OverlayLayer(this StructureType t)
	{
		if (Crafting.structureDefinitions.TryGetValue(t, out StructureDef d))
		{
			return d.pathTypeLayer;
		}
		return Data.GetStructureDefDefault(t).overlayLayer;
	}

	public static bool IsPipeConnector(this StructureType type)
	{
		return type == StructureType.ManaConsumer ||
			type == StructureType.SteamConnector ||
			type == StructureType.WaterConnector ||
			type == StructureType.OmniConnector;
	}

	public static bool IsRailStop(this StructureType type)
	{
		return type == StructureType.RailStop ||
			type == StructureType.MinecartUnloader ||
			type == StructureType.TrainUnloader ||
			type == StructureType.RailTransfer ||
			type == StructureType.RailUnloader ||
			type == StructureType.FuelLoader ||
			type == StructureType.TrainStop;
	}

	public static bool IsRail(this StructureType type)
	{
		return type == StructureType.RailWooden
			|| type == StructureType.Rail
			|| type == StructureType.RailPowered
			|| type == StructureType.RailMagic;
	}

	public static bool IsBelt(this StructureType type)
	{
		return type == StructureType.ConveyorBeltWooden
			|| type == StructureType.ConveyorBeltCloth
			|| type == StructureType.ConveyorBelt
			|| type == StructureType.ConveyorBeltMagic;
	}

	/// <summary>
	/// This repeats IsBelt's four belt types instead of calling IsBelt, so a belt added there is
	/// not treated as sloped unless it is added here too. Rails come in through IsRail.
	/// </summary>
	public static bool UsesSlope(this StructureType type)
	{
		return type == StructureType.Chute
			|| type == StructureType.ConveyorBeltWooden
			|| type == StructureType.ConveyorBelt
			|| type == StructureType.ConveyorBeltCloth
			|| type == StructureType.ConveyorBeltMagic
			|| type.IsRail();
	}

	/// <summary>
	/// This returns true only when the center and top are both Unwalkable and the category is None.
	/// A definition that fails any one of the three checks is not a pillar.
	/// </summary>
	public static bool IsPillar(this StructureType type)
	{
		var def = Crafting.GetCachedStructureDef(type).baseScriptableDef;
		return def.navTypeForCenter == NavPathType.Unwalkable
			&& def.navTypeForTop == NavPathType.Unwalkable
			&& def.category == StructureCategory.None;
	}

	public static EntityId ToEntityId(this StructureType type)
	{
		return EntityId.FromStructure(type);
	}
}

using FullSerializer;
using System;
using System.Collections.Generic;

/// <summary>
/// Stores the resource maps and tested cells as one 64-bit mask of z values per x, which holds only
/// while z stays in 0 to 63.
/// </summary>
public class TerrainChunkDataConverter : CustomConverter<TerrainChunkData> {

	public override object CreateInstance(fsData data, Type storageType) {
		return new TerrainChunkData();
	}

	protected override fsResult DoSerialize(TerrainChunkData model, Dictionary<string, fsData> serialized) {

		SerializeMember<int[]>(serialized, null, "chunkCoord", model.chunkCoord);
		SerializeMember<string>(serialized, null, "columnDataString", model.columnDataString);
		SerializeMember<string>(serialized, null, "detailDataString", model.detailDataString);

		SerializeResourceLocationData (serialized, "miningMap", model.miningMap);
		SerializeResourceLocationData (serialized, "resourceMap", model.resourceMap);
		SerializeResourceLocationData (serialized, "affinityMap", model.affinityMap);

		if (model.affinityGrowthMap != null) {
			List<fsData> outerData = new List<fsData> ();
			foreach (KeyValuePair<Coord,int> pair in model.affinityGrowthMap) {
				//store coord and value, the format is not very efficient, but it's not enough data to bother compressing well
				List<fsData> pairData = new List<fsData> ();
				pairData.Add (new fsData(pair.Key.x));
				pairData.Add (new fsData(pair.Key.z));
				pairData.Add (new fsData(pair.Value));
				outerData.Add (new fsData(pairData));
			}
			serialized ["affinityGrowth"] = new fsData(outerData);
		}
		// An empty tested set is not written and loads back as null.
		if (model.testedMap != null && model.testedMap.Count > 0) {
			serialized ["zoneTested"] = CompressedCoordList (model.testedMap);
		}
		if (model.hasFullResourceMap) {
			serialized ["resourceComplete"] = new fsData (model.hasFullResourceMap);
		}

		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref TerrainChunkData model) {
		DeserializeMember<int[]>(data, null, "chunkCoord", out model.chunkCoord);
		DeserializeMember<string>(data, null, "columnDataString", out model.columnDataString);
		DeserializeMember<string>(data, null, "detailDataString", out model.detailDataString);
		DeserializeResourceLocationData (data, "miningMap", out model.miningMap);
		DeserializeResourceLocationData (data, "resourceMap", out model.resourceMap);
		DeserializeResourceLocationData (data, "affinityMap", out model.affinityMap);
		model.affinityGrowthMap = new Dictionary<Coord, int> ();
		fsData deserialized;
		List<fsData> affinityGrowthData;
		// Malformed or short entries are skipped, not reported.
		if (data.TryGetValue ("affinityGrowth", out deserialized) && deserialized.TryAsList(out affinityGrowthData)) {
			foreach (fsData pairedData in affinityGrowthData) {
				List<fsData> coordAndValue;
				int x;
				int z;
				int value;
				if (pairedData.TryAsList(out coordAndValue) && coordAndValue.Count >= 3 && coordAndValue[0].TryAsInt(out x) && coordAndValue[1].TryAsInt(out z) && coordAndValue[2].TryAsInt(out value) ) {
					model.affinityGrowthMap [new Coord (x, z)] = value;
				}
			}
		}
		if (data.TryGetValue ("zoneTested", out deserialized)) {
			LoadCoordSet (deserialized, out model.testedMap);
		}
		bool resourceComplete;
		if (data.TryGetValue ("resourceComplete", out deserialized) && deserialized.TryAsBool(out resourceComplete)) {
			model.hasFullResourceMap = resourceComplete;
		}
		return fsResult.Success;
	}
		
	private void LoadCoordSet(fsData sourceData, out HashSet<Coord> target) {
		target = new HashSet<Coord> (new CoordEqualityComparer ());

		if (!sourceData.IsList) {
			return;
		}

		foreach (fsData entry in sourceData.AsList) {
			if (entry.IsList) {
				List<fsData> pair = entry.AsList;
				Int32 x = (Int32)pair [0].AsInt64;
				Int64 storage = pair [1].AsInt64;
				//loop can be used to find "true" bits in storage decompression
				//of the UInt64 (stored as Int64 bit-for-bit), we're iterating through z bits 0 to 62 (not gonna bother with 64, it goes negative and the array is 62 wide)
				for (Int32 isThisZTested = 0; isThisZTested < 63; isThisZTested++) {
					//is z bit at this mask (pre-test greater than zero, since all isolated bits are powers of 2 and will be non-zero only if the "true" bit is in there), also mask now also serves as z value
					if (((Int64)(1UL << isThisZTested) & storage) > 0) {
						Coord decompressedCoord = new Coord(x,isThisZTested);
						target.Add(decompressedCoord);
					}
				}
			}
		}
	}

	private fsData CompressedCoordList(HashSet<Coord> sourceList) {
		//reduce a coord list (or list-backed hashset), into a compressed value pair
		// basic coord is two integers, x & z
		// basic hashset is true once for an xz pair... no value to store
		if (sourceList == null) {
			return new fsData();
		}
		//compression step through dictionary to pack z bits into one long for each x
		Dictionary<Int32, Int64> compressingDictionary = new Dictionary<Int32, Int64> ();
		foreach (Coord c in sourceList) {
			Int64 alreadyTested;
			if (!compressingDictionary.TryGetValue(c.x, out alreadyTested)) {
				alreadyTested = 0L;
			}
			// For example z 0 and z 3 at one x give the mask 9.
			alreadyTested |= (1L << c.z);
			compressingDictionary [c.x] = alreadyTested;
		}
		//make list from that dictionary
		List<fsData> storageData = new List<fsData>();
		foreach (KeyValuePair<Int32, Int64> pair in compressingDictionary) {
			storageData.Add(PairedData(pair));
		}
		return new fsData(storageData);
	}

	private fsData PairedData (KeyValuePair<Int32, Int64> pair) {
		return new fsData(new List<fsData> {
			new fsData(pair.Key), new fsData(pair.Value)
		});
	}

	private void SerializeResourceLocationData (Dictionary<string, fsData> serialized, string key, Dictionary<Coord,ItemType> map) {
		if (map == null || map.Count == 0) {
			return;
		}
		List<fsData> items = new List<fsData> ();
		// The packing fills a shared static storage, so the loop must read it before any other map
		// is packed.
		ResourceLocationData.LoadMapIntoStorage (map);
		foreach (var kvp in ResourceLocationData.storage) {
			Int32 itemInt = (Int32)kvp.Key; //base types enum, down cast to save 2 bytes
			List<fsData> zColumnFlags = new List<fsData> ();
			foreach (KeyValuePair<Int32, Int64> pair in kvp.Value) {
				zColumnFlags.Add (PairedData (pair));
			}
			List<fsData> mapPairData = new List<fsData> () {
				new fsData(itemInt), new fsData(zColumnFlags)
			};
			items.Add (new fsData (mapPairData));
		}
		serialized [key] = new fsData (items);
	}

	private void DeserializeResourceLocationData(Dictionary<string, fsData> data, string key, out Dictionary<Coord,ItemType> itemMap) {
		itemMap = new Dictionary<Coord,ItemType> (new CoordEqualityComparer ());
		fsData deserialized;
		if (!data.TryGetValue (key, out deserialized) || !deserialized.IsList) {
			return;
		}
		List<fsData> items = deserialized.AsList;
		foreach (fsData topLevelItem in items) {
			List<fsData> zColumnFlags = topLevelItem.AsList;
			fsData childWrappedType = zColumnFlags [0];
			fsData childList = zColumnFlags [1];
			ItemType item = (ItemType)childWrappedType.AsInt64;
			List<fsData> xColumns = childList.AsList;
			// Later item types overwrite earlier ones at the same coordinate.
			foreach (var flagPair1File in xColumns) {
				List<fsData> pair = flagPair1File.AsList;
				Int32 x = (Int32)pair [0].AsInt64;
				Int64 storage = pair [1].AsInt64;
				//loop can be used to find "true" bits in storage decompression
				for (Int32 isThisZPresent = 0; isThisZPresent <= 63; isThisZPresent++) {
					//is z bit at this mask, also mask now also serves as z value
					if (((Int64)(1UL << isThisZPresent) & storage) != 0) {
						Coord decompressedCoord = new Coord (x, isThisZPresent);
						itemMap [decompressedCoord] = item;
					}
				}
			}
		}
	}
}

/*
 * Groups the buildings served by one Base: the base, its markets, its houses and every other
 * building as production buildings. ResetNetworks empties every network and link, InitBaseNetwork
 * restarts a base's network with that base in place, and CalcParentTownNetworkForSingleBuilding
 * then offers a building to every base whose town area covers its footprint. AddToNetworkIfCloser
 * moves the building out of its current parent's network when this base is as near or nearer, so
 * it ends in the nearest base's network. Add and Remove keep parentBaseBuilding in step with list
 * membership.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class HouseNetwork {
    public Base baseBuilding; //reference to the base building at the center of this network
    public readonly List<Market> markets = new List<Market>();
    public readonly List<House> houses = new List<House>();
    public readonly List<Building> townProductionBuildings = new List<Building>();

    #region Core

    /// <summary>
    /// Breaks the base's position sets and the market-house cross links before dropping the member
    /// references, so no other object keeps stale links into this network.
    /// </summary>
    void Clear() {
        if(baseBuilding!=null) {
            baseBuilding.actualTownPositions.Clear();
            baseBuilding.rawTownPositions.Clear();
            baseBuilding.townRoadPositions.Clear();
        }
        foreach(var m in markets) {
            m.linkedHouses.Clear();
        }
        foreach(var h in houses) {
            h.linkedMarkets.Clear();
        }
        this.baseBuilding = null;
        this.markets.Clear();
        this.houses.Clear();
        this.townProductionBuildings.Clear();
    }

    /// <summary>
    /// Walks every building the BuildingManager knows, emptying base networks, market-house links
    /// and solo links, and nulling each parent base, so networks can then be rebuilt from scratch.
    /// </summary>
    public static void ResetNetworks() {
        BuildingManager.Instance.townAssignments.Clear();
        foreach(var pair in BuildingManager.Instance.buildings.dictionary) {
            foreach(var b in pair.Value) {
                if(b is Base @base) {
                    @base.townNetwork.Clear();
                }
                else if(b is House house) {
                    house.linkedMarkets.Clear();
                    house.linkedSoloBuildings?.Clear(false);
                }
                else if(b is Market market) {
                    market.linkedHouses.Clear();
                }
                b.linkedSoloHouses?.Clear(false);
                b.parentBaseBuilding = null;
            }
        }
    }

    public void LoadBaseInto(DictionarySet<BuildingType, Building> links) {
        if(baseBuilding!=null) {
            links.Add(baseBuilding.type, baseBuilding);
        }
    }

    public void LoadMarketsInto(DictionarySet<BuildingType, Building> links) {
        foreach(var m in markets) {
            links.Add(m.type, m);
        }
    }

    public void LoadHousesInto(DictionarySet<BuildingType, Building> links) {
        foreach(var h in houses) {
            links.Add(h.type, h);
        }
    }

    public void LoadProductionBuildingsInto(DictionarySet<BuildingType, Building> links) {
        foreach(var b in townProductionBuildings) {
            links.Add(b.type, b);
        }
    }

    //fold bases, markets, and houses into one set
    public void LoadNetworkInto(DictionarySet<BuildingType, Building> links) {
        if(baseBuilding!=null) {
            links.Add(baseBuilding.type, baseBuilding);
        }
        foreach(var m in markets) {
            links.Add(m.type, m);
        }
        foreach(var h in houses) {
            links.Add(h.type, h);
        }
    }

    /// <summary>
    /// Sets baseBuilding directly instead of through Add, so the base's own parentBaseBuilding is
    /// not touched here.
    /// </summary>
    public static void InitBaseNetwork(Base b) {
        b.townNetwork.Clear();
        b.townNetwork.baseBuilding = b;
    }

    public override string ToString() {
        return baseBuilding?.ToString()+" "+Data.PrintedList(markets)+" "+Data.PrintedList(houses);
    }

    public void Add(Building b) {
        // The parent is set before the type branch, so a building added while baseBuilding is null
        // gets a null parent.
        b.parentBaseBuilding = baseBuilding;
        if(b is Base asBase) {
            baseBuilding = asBase;
        }
        else if(b is Market market) {
            markets.Add(market);
        }
        else if(b is House house) {
            houses.Add(house);
        }
        else {
            townProductionBuildings.Add(b);
        }
    }

    /// <summary>
    /// Checks every member except the source itself; houses are skipped when the source is a Lodge.
    /// </summary>
    public bool IsLinkedBuildingSelectedOrHighlighted(Building sourceBuilding) {
        if(baseBuilding!=null && baseBuilding!=sourceBuilding) {
            if(baseBuilding.isHighlighted || baseBuilding.isSelected) {
                return true;
            }
        }
        foreach(var market in markets) {
            if(market!=sourceBuilding) {
                if(market.isHighlighted || market.isSelected) {
                    return true;
                }
            }
        }
        foreach(var b in townProductionBuildings) {
            if(b!=sourceBuilding) {
                if(b.isHighlighted || b.isSelected) {
                    return true;
                }
            }
        }
        if(sourceBuilding.type!=BuildingType.Lodge) {
            foreach(var house in houses) {
                if(house!=sourceBuilding) {
                    if(house.isHighlighted || house.isSelected) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public static void CalcParentTownNetworkForSingleBuilding(Building b) {
        // Without a footprint the building cannot be tested against any town area, so it is logged
        // and left unlinked.
        if(b.cachedFootprint == null) {
            Debug.LogError("Tried to process town network for building without footprint: "+b.type);
            return;
        }
        //search neighborhood for parent base
        foreach(var baseB in BuildingManager.Instance.cachedBases) {
            //building's linkages are one directional, so we just check if there's a
            //base with positions that include the building
            if(GridPos.IsSetInSet(baseB.actualTownPositions, b.cachedFootprint)) {
                // A building covered by several bases ends in the nearest one, because each later
                // base either keeps it out or takes it over.
                baseB.townNetwork.AddToNetworkIfCloser(b);
            }
        }
        if(GameManager.allowSoloHouseBonuses) {
            foreach(var house in BuildingManager.Instance.soloHouses) {
                if(GridPos.IsSetInSet(house.cachedTownBorderEffect, b.cachedFootprint)) {
                    // Independent of base networks: the building links to every solo house whose
                    // border effect covers its footprint.
                    b.linkedSoloHouses.AddChild(house, true);
                }
            }
        }
    }

    /// <summary>
    /// Marks highlight panels stale for the base, houses and markets only; production buildings are
    /// not refreshed here.
    /// </summary>
    public void CalcLinkedOverlayState(){
        if(baseBuilding!=null) {
            Menu.SetHighlightPanelStale(baseBuilding);
        }
        foreach(var h in houses) {
            Menu.SetHighlightPanelStale(h);
        }
        foreach(var m in markets) {
            Menu.SetHighlightPanelStale(m);
        }
    }

    /// <summary>
    /// Plays particles on other members; houses are skipped for a Lodge source and production
    /// buildings are never included.
    /// </summary>
    public void OnJoinedNetwork(Building sourceBuilding){
        if(baseBuilding!=null && baseBuilding!=sourceBuilding) {
            BlockManager.Instance.PlayJoinedNetworkParticles(baseBuilding);
        }
        foreach(var market in markets) {
            if(market!=sourceBuilding) {
                BlockManager.Instance.PlayJoinedNetworkParticles(market);
            }
        }
        foreach(var house in houses) {
            if(house!=sourceBuilding && sourceBuilding.type!=BuildingType.Lodge) {
                BlockManager.Instance.PlayJoinedNetworkParticles(house);
            }
        }
    }

    public void Remove(Building b) {
        b.parentBaseBuilding = null;
        // Removing the base only clears the reference; the member lists and their parent fields
        // are left as they are.
        if(b==baseBuilding) {
            baseBuilding = null;
        }
        else if(b is Market m){
            markets.Remove(m);
        }
        else if(b is House h) {
            houses.Remove(h);
            //remove cross references from markets to houses
            foreach(var market in markets) {
                // Keeps markets from still listing a house that has left the network.
                market.RemoveLinkedHouse(h);
            }
        }
        else {
            townProductionBuildings.Remove(b);
        }
    }

    #endregion

    #region Debug

    /// <summary>
    /// The call is compiled in only where the symbol UNITY_EDITORx is defined; elsewhere calls to
    /// Log are dropped.
    /// </summary>
    [Conditional("UNITY_EDITORx")]
    public static void Log(string s) {
        Debug.Log("HouseNetwork: "+s);
    }

    #endregion

    /// <summary>
    /// Requires baseBuilding to be set, since its position is read for the distance. Only a
    /// strictly nearer current parent keeps the building: current 2 blocks, here 5 returns; current
    /// 3, here 3 moves it. If the parent is this network's own base, the distances are equal, so
    /// the building is removed and added again here.
    /// </summary>
    public void AddToNetworkIfCloser(Building b) {
        if(b.parentBaseBuilding != null) {
            int distNew = b.block.Position.BlockDistance(b.parentBaseBuilding.block.Position);
            int distHere = b.block.Position.BlockDistance(baseBuilding.block.Position);
            if(distNew < distHere) {
                return;
            }
            else {
                b.parentBaseBuilding.townNetwork.Remove(b);
            }
        }
        Add(b);
    }

    public void UpdateCachedSpecialties() {
        // Base, markets and houses all copy the base's specialty value; production buildings
        // compute their own through UpdateCachedSpecialty. Requires baseBuilding to be non-null.
        baseBuilding.cachedTownSpecialty = baseBuilding.townSpecialty.value;
        foreach(var market in markets) {
            market.cachedTownSpecialty = baseBuilding.townSpecialty.value;
        }
        foreach(var house in houses) {
            house.cachedTownSpecialty = baseBuilding.townSpecialty.value;
        }
        foreach(var b in townProductionBuildings) {
            b.UpdateCachedSpecialty();
        }
    }

    public int Count(BuildingType t) {
        // Lodge counts every house in this network, whatever its type.
        if(t==BuildingType.Lodge) {
            return houses.Count;
        }
        if(baseBuilding==null || baseBuilding.townNetwork==null) {
            return 0;
        }
        // The other types are read from the base's network, not this one, and give 0 without a
        // base; types that are not markets are counted only among production buildings.
        if(t.IsMarket()) {
            int count = 0;
            foreach(var m in baseBuilding.townNetwork.markets) {
                if(m.type==t) {
                    ++count;
                }
            }
            return count;
        }
        else {
            int count = 0;
            foreach(var b in baseBuilding.townNetwork.townProductionBuildings) {
                if(b.type==t) {
                    ++count;
                }
            }
            return count;
        }
    }
}

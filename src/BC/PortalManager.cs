/*
 * Keeps a registry of dungeon portals, grouped by target type and mapped to the layout tile each
 * sits on, and answers Portal's destination queries. Portals add themselves through RecordPortal.
 * GeneratePortalLinks pairs unlinked Linked portals across regions, and GetTargetPortal returns a
 * linked partner or a random usable unstable portal. GetSelectablePortals and GetPortalLocation
 * serve the minimap selection path. Room events and each registration rerun OnRoomStateChanged,
 * which switches portals on once their room is visited and has no active encounters.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Events;

namespace BC
{
    public class PortalManager : Singleton<PortalManager>
    {
        /// <summary>
        /// Subscribes to both room events once, when the singleton is built. Reset does not change
        /// these subscriptions.
        /// </summary>
        public PortalManager()
        {
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("postRoomUpdate", OnRoomStateChanged);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("enterDungeonRoom", OnRoomStateChanged);
        }

        /// <summary>
        /// Keyed by list type rather than raw target type: UnstableAny portals are filed under
        /// Unstable.
        /// </summary>
        private Dictionary<Portal.EPortalTarget, List<Portal>> m_portals = new Dictionary<Portal.EPortalTarget, List<Portal>>();
        private Dictionary<Portal, BCDungeon.DungeonLayout.TileData> m_portalLocations = new Dictionary<Portal, BCDungeon.DungeonLayout.TileData>();

        /// <summary>
        /// Empties both maps but leaves each portal's isRegistered flag unchanged.
        /// </summary>
        public void Reset()
        {
            m_portals = new Dictionary<Portal.EPortalTarget, List<Portal>>();
            m_portalLocations = new Dictionary<Portal, BCDungeon.DungeonLayout.TileData>();
        }

        public void RecordPortal(Portal portal, BCDungeon.DungeonLayout.TileData tile)
        {
            // Filing UnstableAny under Unstable makes it a candidate destination for every
            // unstable portal.
            var listType = portal.portalTargetType == Portal.EPortalTarget.UnstableAny ? Portal.EPortalTarget.Unstable : portal.portalTargetType;
            List<Portal> portList;
            if(m_portals.TryGetValue(listType, out portList))
            {
                // A portal already in its list is skipped, which also prevents a duplicate-key Add
                // on m_portalLocations.
                if(!portList.Contains(portal))
                {
                    portList.Add(portal);
                    m_portalLocations.Add(portal, tile);
                }
            }
            else
            {
                portList = new List<Portal>();
                m_portals.Add(listType, portList);
                portList.Add(portal);
                m_portalLocations.Add(portal, tile);
            }

            portal.isRegistered = true;
            
            // Re-evaluates usability at once, so a portal registering in an already cleared room
            // becomes usable immediately.
            OnRoomStateChanged(null);
        }

        /// <summary>
        /// Greedy pairing in list order. Each unlinked portal links to the later unlinked portal
        /// whose region number differs least but not by zero, and ties keep the earliest. For
        /// example, with regions A=1, B=1, C=3, D=2: A skips B (0) and picks D (1) over C (2), then
        /// B takes C. Portals in the same region never pair, and leftovers stay unlinked.
        /// </summary>
        public void GeneratePortalLinks()
        {
            List<Portal> linkedPortals;
            if(m_portals.TryGetValue(Portal.EPortalTarget.Linked, out linkedPortals))
            {
                for (int idx = 0; idx < linkedPortals.Count; idx++)
                {
                    
                    var srcPortal = linkedPortals[idx];
                    if(srcPortal.linkedPortal == null)
                    {
                        int closestRegion = Int32.MaxValue;
                        Portal bestPortal = null;

                        var srcTile = m_portalLocations[srcPortal];
                        for (int idx2 = idx+1; idx2 < linkedPortals.Count; idx2++)
                        {
                            var dstPortal = linkedPortals[idx2];
                            if (dstPortal.linkedPortal == null)
                            {
                                var dstTile = m_portalLocations[dstPortal];
                                var distApart = Mathf.Abs(srcTile.regionNumber - dstTile.regionNumber);
                                if (distApart > 0 && distApart < closestRegion)
                                {
                                    closestRegion = distApart;
                                    bestPortal = dstPortal;
                                }
                            }
                        }
                        if (bestPortal != null)
                        {
                            srcPortal.LinkToPortal(bestPortal);
                        }
                    }
                }
            }
        }
        public ReadOnlyCollection<Portal> GetSelectablePortals()
        {
            // Wraps the live list read-only, or returns null when no Selection portal was
            // recorded.
            if (m_portals.ContainsKey(Portal.EPortalTarget.Selection))
            {
                return new ReadOnlyCollection<Portal>(m_portals[Portal.EPortalTarget.Selection]);
            }
            return null;
        }

        /// <summary>
        /// Exact Linked returns the partner, which may be null. Any type with the Unstable bit
        /// draws at random. Selection returns null.
        /// </summary>
        public Portal GetTargetPortal(Portal sourcePortal)
        {
            if(sourcePortal.portalTargetType == Portal.EPortalTarget.Linked)
            {
                return sourcePortal.linkedPortal;
            } 
            else if((sourcePortal.portalTargetType & Portal.EPortalTarget.Unstable) != 0)
            {
                Portal result = null;
                List<Portal> portList = null;

                List<Portal> possibleTargets = new List<Portal>();

                if(m_portals.TryGetValue(Portal.EPortalTarget.Unstable, out portList))
                {
                    possibleTargets.AddRange(portList);
                    portList = null;
                }

                // Only UnstableAny also adds plain Linked portals to the pool.
                if((sourcePortal.portalTargetType & Portal.EPortalTarget.Linked) != 0)
                {
                    if(m_portals.TryGetValue(Portal.EPortalTarget.Linked, out portList))
                    {
                        possibleTargets.AddRange(portList);
                        portList = null;
                    }
                }

                // A rejected pick, unusable or the source itself, is removed by swapping in the
                // last element, so each try costs O(1). The loop ends with a usable portal or null
                // when the pool empties.
                while(result == null && possibleTargets.Count > 0)
                {
                    var pickIdx = UnityEngine.Random.Range(0, possibleTargets.Count);
                    result = possibleTargets[pickIdx];
                    if(!result.isUsable || result == sourcePortal)
                    {
                        var lastIdx = possibleTargets.Count-1;
                        possibleTargets[pickIdx] = possibleTargets[lastIdx];
                        possibleTargets.RemoveAt(lastIdx);
                        result = null;
                    }
                }
                return result;
            } 
            return null;
        }

        public BCDungeon.DungeonLayout.TileData GetPortalLocation(Portal sourcePortal)
        {
            BCDungeon.DungeonLayout.TileData outData = null;
            // Returns null for a portal that was never recorded.
            m_portalLocations.TryGetValue(sourcePortal, out outData);
            return outData;
        }

        /// <summary>
        /// Only ever turns portals on. Selection portals also flag their tile, and portalUpdated is
        /// sent once per qualifying portal on every call.
        /// </summary>
        private void OnRoomStateChanged(GenericContainer data)
        {
            foreach(var kvPair in m_portalLocations)
            {
                var roomInfo = kvPair.Value.GetRoomInfo();
                if (roomInfo.hasBeenVisited && !roomInfo.hasActiveEncounters)
                {
                    kvPair.Key.isUsable = true;
                    if(kvPair.Key.portalTargetType == Portal.EPortalTarget.Selection)
                    {
                        kvPair.Value.hasActiveSelectionPortals = true;
                    }
                    Singleton<SimpleEventSystem>.Instance.NotifyEvent("portalUpdated");
                }
            }

        }
    }
}

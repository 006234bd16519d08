/*
 * Declares data shapes for dungeon generation and the dungeon map. Serializable structs describe
 * dungeon entries, exits, weighted room parameters and option weights, and the enums cover
 * difficulty, exit usage, spawn priority, loot size, encounter kind, room placement and minimap
 * icons. The minimap icon values are stored in authored data by number. SRoomInfo collects
 * per-room flags that the dungeon map reads.
 */
using System;
using UnityEngine;

namespace BCDungeon
{
    /// <summary>
    /// Difficulty1 is 0, so an unset difficulty reads as Difficulty1.
    /// </summary>
    [Serializable]
    public enum DungeonDifficulty
    {
        Difficulty1,
        Difficulty2,
        Difficulty3,
        Difficulty4
    }
    
    [Serializable] public struct SDungeonEntry
    {
        public string               entryNameId;
        public string               entryDescId;

        public Dungeon              dungeonTemplate;

        public BC.LocString         entryName;
        public BC.LocString         entryDesc;
    }

    [Serializable] public struct SExitParams
    {
        public ECardinalDirection exitDirection;
        public EExitUsage         usage;
        public bool               required;
    }
    
    public enum EExitUsage
    {
        Any,
        EntranceOnly,
        ExitOnly,
    }
    
    /// <summary>
    /// Values rise from Low (0) to Required (3), and Optional is another name for Low.
    /// </summary>
    public enum ESpawnPriority
    {
        Low,
        Normal,
        High,
        Required,
        Optional = Low,
    }
    
    public interface IDirectedNode
    {
        ESpawnPriority priority { get; }
    }
    
    [Serializable] public struct SOptionParams
    {
        public int additionalWeight;
    }
    
    public enum ELootType
    {
        None,
        Small,
        Medium,
        Large,
        Minor
    }
    
    /// <summary>
    /// NONE is set to -1 and Normal is 0, so a default EEncounterType is Normal, not NONE.
    /// </summary>
    public enum EEncounterType
    {
        Normal,
        MiniBoss,
        Boss,
        NONE = -1,
    }
    
    // NOTE!!!! - Adding new icon enums will not work since data was already authored with existing enumberation numbers
    public enum DungeonMiniMapIcon
    {
        /// <summary>
        /// Each value comes from its position alone, so inserting or reordering a member changes
        /// every later number. For example, an entry added before Stairs would move Stairs from 14
        /// to 15.
        /// </summary>
        Enemy,                          // 0
        Boss,                           // 1
        Miniboss,                       // 2
        Chest,                          // 3
        Crafting,                       // 4
        Shrine,                         // 5
        Resources,                      // 6
        TeleportActive,                 // 7
        TeleportInactive,               // 8
        Fishing,                        // 9
        Lore,                           // 10
        PortalOff,                      // 11
        PortalLinked,                   // 12
        PortalUnstable,                 // 13
        Stairs,                         // 14
        DungeonObjective,                // 15
        QuestionMarkBasic,              // 16
        QuestionMarkGold,               // 17
        Event,                          // 18
    }
    
    [Serializable] public struct SWeightedRoomParams
    {
        public DungeonRoomParams  roomParams;
        public int                weight;
    }
    
    /// <summary>
    /// CriticalPath is 1, BranchPath is 2 and Any is their union, 3. No member is 0.
    /// </summary>
    public enum EValidRoomPlacement
    {
        CriticalPath    = 1 << 0,
        BranchPath      = 1 << 1,
        Any             = CriticalPath | BranchPath,
    }
    
    // utilized for dungeon map data
    public struct SRoomInfo
    {
        /// <summary>
        /// Every flag defaults to false. Nothing in the struct ties hasShrinesOrEvents to
        /// hasShrines and hasEvents, so each of the three is set on its own.
        /// </summary>
        public bool hasBeenVisited;
        public bool hasActiveEncounters;
        public bool hasActiveMiniboss;
        public bool hasActiveBoss;
        public bool hasUnopenedChests;
        public bool hasUnclaimedResources;
        public bool hasUnclaimedLore;
        public bool hasCraftingStation;
        public bool hasShrinesOrEvents;
        public bool hasShrines;
        public bool hasEvents;
        public bool hasSelectionPortals;
        public bool hasUnstablePortals;
        public bool hasLinkedPortals;
        public bool hasActiveSelectionPortals;
        public bool hasActiveUnstablePortals;
        public bool hasActiveLinkedPortals;
        public bool hasFishingSpot;
        public bool hasActiveDungeonObjectives;
        public bool hasCellar;
    }
}

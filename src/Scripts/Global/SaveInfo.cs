/*
 * Holds the save data for one dungeon tile. SavedRoom copies a DungeonLayout.TileData's fields
 * into a TileSaveInfo and keeps the save states of the room's objects, keyed by id. The
 * constructor snapshots the tile and then hands this instance to the room object to save into.
 * LoadTileData copies the fields back and links the tile to this record. Write and Read must visit
 * fields in exactly the same order, since the stream carries no field names. Read checks the
 * file's version number so older saves still load.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using BCDungeon;
using System.Linq;

namespace BC
{
	public class SavedRoom : ISaveState
	{
        [System.Serializable]
        public class TileSaveInfo : ISaveState
        {
            public string roomName = string.Empty;
            public string wwiseEvents = string.Empty;
            public int encounterDifficultyFactor = 0;
            public ECardinalDirection branchDir = ECardinalDirection.DIR_NONE;
            public int requiredExitDirFlags = 0;
            public int branchDepth = 0;
            public int distanceFromStartTile = 0;
            /// <summary>
            /// The byte counts are written as ints and narrowed back to byte on read.
            /// </summary>
            public byte numActiveNormalEncounters = 0;
            public byte numActiveMinibossEncounters = 0;
            public byte numActiveBossEncounters = 0;
            public byte numUnopenedChests = 0;
            public byte numUnclaimedResources = 0;
            public byte numUnclaimedLore = 0;
            public byte numShrines = 0;
            public byte numEvents = 0;
            public byte regionNumber = 0;
            public bool isUsed = false;
            public bool hasBeenVisited = false;
            public bool hasCraftingStation = false;
            public bool hasSelectionPortals = false;
            public bool hasUnstablePortals = false;
            public bool hasLinkedPortals = false;
            public bool hasActiveSelectionPortals = false;
            public bool hasActiveUnstablePortals = false;
            public bool hasActiveLinkedPortals = false;
            public bool hasFishing = false;
            public bool hasCellar = false;

            /// <summary>
            /// Any new field must be appended after the last one and read behind a version check in
            /// Read; reordering breaks every existing save.
            /// </summary>
            public void Write(SaveFileWriter sfw)
            {
                sfw.WriteString(roomName);
                sfw.WriteString(wwiseEvents);
                sfw.WriteInt(encounterDifficultyFactor);
                sfw.WriteEnum(branchDir);
                sfw.WriteInt(requiredExitDirFlags);
                sfw.WriteInt(branchDepth);
                sfw.WriteInt(distanceFromStartTile);
                sfw.WriteInt(numActiveNormalEncounters);
                sfw.WriteInt(numActiveMinibossEncounters);
                sfw.WriteInt(numActiveBossEncounters);
                sfw.WriteInt(numUnopenedChests);
                sfw.WriteInt(numUnclaimedResources);
                sfw.WriteInt(numUnclaimedLore);
                sfw.WriteInt(numShrines);
                sfw.WriteInt(regionNumber);
                sfw.WriteBool(isUsed);
                sfw.WriteBool(hasBeenVisited);
                sfw.WriteBool(hasCraftingStation);
                sfw.WriteBool(hasSelectionPortals);
                sfw.WriteBool(hasUnstablePortals);
                sfw.WriteBool(hasLinkedPortals);
                sfw.WriteBool(hasActiveSelectionPortals);
                sfw.WriteBool(hasActiveUnstablePortals);
                sfw.WriteBool(hasActiveLinkedPortals);
                sfw.WriteBool(hasFishing);

                // Version 90
                sfw.WriteInt(numEvents);

                // Version 91
                sfw.WriteBool(hasCellar);
            }

            /// <summary>
            /// Files below version 83 hold only the selection portal pair, so the unstable and
            /// linked flags keep their false defaults. Read is always called on a fresh
            /// TileSaveInfo, which guarantees those defaults.
            /// </summary>
            public void Read(SaveFileReader sfr)
            {
                roomName = sfr.ReadString();
                wwiseEvents = sfr.ReadString();
                encounterDifficultyFactor = sfr.ReadInt();
                branchDir = sfr.ReadEnum<ECardinalDirection>();
                requiredExitDirFlags = sfr.ReadInt();
                branchDepth = sfr.ReadInt();
                distanceFromStartTile = sfr.ReadInt();
                numActiveNormalEncounters = (byte)sfr.ReadInt();
                numActiveMinibossEncounters = (byte)sfr.ReadInt();
                numActiveBossEncounters = (byte)sfr.ReadInt();
                numUnopenedChests = (byte)sfr.ReadInt();
                numUnclaimedResources = (byte)sfr.ReadInt();
                numUnclaimedLore = (byte)sfr.ReadInt();
                numShrines = (byte)sfr.ReadInt();
                regionNumber = (byte)sfr.ReadInt();
                isUsed = sfr.ReadBool();
                hasBeenVisited = sfr.ReadBool();
                hasCraftingStation = sfr.ReadBool();
                if (sfr.version < 83)
                {
                    hasSelectionPortals = sfr.ReadBool();
                    hasActiveSelectionPortals = sfr.ReadBool();
                }
                else
                {
                    hasSelectionPortals = sfr.ReadBool();
                    hasUnstablePortals = sfr.ReadBool();
                    hasLinkedPortals = sfr.ReadBool();
                    hasActiveSelectionPortals = sfr.ReadBool();
                    hasActiveUnstablePortals = sfr.ReadBool();
                    hasActiveLinkedPortals = sfr.ReadBool();
                }
                hasFishing = sfr.ReadBool();

                // Version 90
                if (sfr.version >= 90)
                {
                    // For older files this field is absent from the stream and stays 0.
                    numEvents = (byte)sfr.ReadInt();
                }
                
                // Version 91
                if (sfr.version >= 91)
                {
                    hasCellar = sfr.ReadBool();
                }
            }

            /// <summary>
            /// Does nothing; SavedRoom resets by replacing the whole TileSaveInfo instead.
            /// </summary>
            public void Reset()
            {
            }
        }

        /// <summary>
        /// Keys are BaseSaveState.id, which must match what BaseSaveState.GenerateId produces for
        /// the owning object, or GetSaveState won't find the entry.
        /// </summary>
        private Dictionary<string, BaseSaveState> m_saveStates = new Dictionary<string, BaseSaveState>();

        private TileSaveInfo tileInfo = new TileSaveInfo();

        public SavedRoom()
        {
        }

        public SavedRoom(DungeonLayout.TileData tileData)
        {
            tileInfo.roomName = tileData.roomName;
            // A blank event string is stored as empty so the writer always gets a real string.
            tileInfo.wwiseEvents = tileData.wwiseEvents.Blank() ? string.Empty : tileData.wwiseEvents;
            tileInfo.requiredExitDirFlags = tileData.requiredExitDirFlags;
            tileInfo.branchDepth = tileData.branchDepth;
            tileInfo.distanceFromStartTile = tileData.distanceFromStartTile;
            tileInfo.numActiveNormalEncounters = tileData.numActiveNormalEncounters;
            tileInfo.numActiveMinibossEncounters = tileData.numActiveMinibossEncounters;
            tileInfo.numActiveBossEncounters = tileData.numActiveBossEncounters;
            tileInfo.numUnopenedChests = tileData.numUnopenedChests;
            tileInfo.numUnclaimedResources = tileData.numUnclaimedResources;
            tileInfo.numUnclaimedLore = tileData.numUnclaimedLore;
            tileInfo.numShrines = tileData.numShrines;
            tileInfo.numEvents = tileData.numEvents;
            tileInfo.regionNumber = tileData.regionNumber;
            tileInfo.isUsed = tileData.isUsed;
            tileInfo.hasBeenVisited = tileData.hasBeenVisited;
            tileInfo.hasCraftingStation = tileData.hasCraftingStation;
            tileInfo.hasSelectionPortals = tileData.hasSelectionPortals;
            tileInfo.hasUnstablePortals = tileData.hasUnstablePortals;
            tileInfo.hasLinkedPortals = tileData.hasLinkedPortals;
            tileInfo.hasActiveSelectionPortals = tileData.hasActiveSelectionPortals;
            tileInfo.hasActiveUnstablePortals = tileData.hasActiveUnstablePortals;
            tileInfo.hasActiveLinkedPortals = tileData.hasActiveLinkedPortals;
            tileInfo.hasFishing = tileData.hasFishing;
            tileInfo.hasCellar = tileData.hasCellar;

            // Called last, after the tile fields are copied, so the room object saves into a fully
            // set record.
            tileData.roomObj.Save(this);
        }

        /// <summary>
        /// Also sets tileData.savedRoom, so the tile keeps a reference to the record it was
        /// restored from.
        /// </summary>
        public void LoadTileData(DungeonLayout.TileData tileData)
        {
            tileData.savedRoom = this;
            tileData.roomName = tileInfo.roomName;
            tileData.wwiseEvents = tileInfo.wwiseEvents;
            tileData.requiredExitDirFlags = tileInfo.requiredExitDirFlags;
            tileData.branchDepth = tileInfo.branchDepth;
            tileData.distanceFromStartTile = tileInfo.distanceFromStartTile;
            tileData.numActiveNormalEncounters = tileInfo.numActiveNormalEncounters;
            tileData.numActiveMinibossEncounters = tileInfo.numActiveMinibossEncounters;
            tileData.numActiveBossEncounters = tileInfo.numActiveBossEncounters;
            tileData.numUnopenedChests = tileInfo.numUnopenedChests;
            tileData.numUnclaimedResources = tileInfo.numUnclaimedResources;
            tileData.numUnclaimedLore = tileInfo.numUnclaimedLore;
            tileData.numShrines = tileInfo.numShrines;
            tileData.numEvents = tileInfo.numEvents;
            tileData.regionNumber = tileInfo.regionNumber;
            tileData.isUsed = tileInfo.isUsed;
            tileData.hasBeenVisited = tileInfo.hasBeenVisited;
            tileData.hasCraftingStation = tileInfo.hasCraftingStation;
            tileData.hasSelectionPortals = tileInfo.hasSelectionPortals;
            tileData.hasUnstablePortals = tileInfo.hasUnstablePortals;
            tileData.hasLinkedPortals = tileInfo.hasLinkedPortals;
            tileData.hasActiveSelectionPortals = tileInfo.hasActiveSelectionPortals;
            tileData.hasActiveUnstablePortals = tileInfo.hasActiveUnstablePortals;
            tileData.hasActiveLinkedPortals = tileInfo.hasActiveLinkedPortals;
            tileData.hasFishing = tileInfo.hasFishing;
            tileData.hasCellar = tileInfo.hasCellar;
        }

        public void AddSaveState(BaseSaveState saveState)
        {
            // The first state with a given id is kept; later duplicates are logged and dropped, so
            // their data is not saved.
            if (m_saveStates.ContainsKey(saveState.id))
            {
                Debug.LogError("Duplicate object: " + saveState.GetObjectNameInfo() + ". Please change name. All serialized objects must have unique names.");
            }
            else
            {
                m_saveStates.Add(saveState.id, saveState);
            }
        }

        // returning null if no save state found
        public BaseSaveState GetSaveState(MonoBehaviour saveableObj)
        {
            // Returns null when the object never added a state or its generated id has changed
            // since saving.
            BaseSaveState result = null;
            var id = BaseSaveState.GenerateId(saveableObj);
            m_saveStates.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// The layout is the tile fields, then the entry count, then key, runtime type name and
        /// payload for each entry. Enumeration order doesn't matter because Read re-keys each
        /// entry.
        /// </summary>
        public void Write(SaveFileWriter sfw)
        {
            tileInfo.Write(sfw);

            sfw.WriteInt(m_saveStates.Count);
            foreach (KeyValuePair<string, BaseSaveState> pair in m_saveStates)
            {
                sfw.WriteString(pair.Key);
                var type = pair.Value.GetType().ToString();
                sfw.WriteString(type);
                pair.Value.Write(sfw);
            }
        }

        public void Read(SaveFileReader sfr)
        {
            tileInfo = new TileSaveInfo();
            // Cleared first so reading into a reused instance leaves no stale states.
            m_saveStates.Clear();

            tileInfo.Read(sfr);

            var count = sfr.ReadInt();
            for (int i = 0; i < count; i++)
            {
                var objId = sfr.ReadString();
                var type = sfr.ReadString();

				// The type string is the full name from GetType().ToString(), so the factory must
				// recognise that exact name.
				var saveState = SaveStateFactory.GetSaveStateOfType(type, objId);
                saveState.Read(sfr);

                m_saveStates.Add(objId, saveState);
            }
        }

        /// <summary>
        /// Discards the tile fields and all object states, leaving the same state as a new
        /// SavedRoom().
        /// </summary>
        public void Reset()
        {
            tileInfo = new TileSaveInfo();
            m_saveStates.Clear();
        }
	}
}

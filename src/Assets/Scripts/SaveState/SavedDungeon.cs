/*
 * Holds the save data for one dungeon: saved rooms keyed by tile location, integer flags,
 * difficulty, play time, completion, map ownership and an optional mystery-box item. SaveTile
 * stores a snapshot of a tile as a SavedRoom, and GetSavedRoomInfo returns it later by location.
 * Write always produces the newest layout. Read takes the same fields in the same order but skips
 * blocks that older save versions lack, so any change to one must be matched in the other.
 */
using System.Collections.Generic;
using BCDungeon;

namespace BC
{
    /// <summary>
    /// Holds all information necessary to recreate a saved dungeon
    /// </summary>
    public class SavedDungeon : ISaveState
    {

        #region Public Properties
        private Dictionary<string,int> m_flags = new Dictionary<string,int>();
        public Dictionary<string, int> flags
        {
            get { return m_flags; }
        }

        public DungeonDifficulty difficulty { get; set; }

        public ItemInstance mysteryBoxItem { get; set; }

        public float timePlayedSeconds { get; set; }

        public bool isComplete { get; set; }

        public bool hasDungeonMap { get; set; }
        public bool hasTreasureMap { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Saves the current dungeon status
        /// </summary>
        public void SaveTile(DungeonLayout.TileData tile)
        {
            // Both branches build a new SavedRoom, so saving a tile again replaces its earlier
            // snapshot.
            if (!m_savedRooms.ContainsKey(tile.tileCoord)) {
                SavedRoom sr = new SavedRoom(tile);
                m_savedRooms.Add(tile.tileCoord, sr);
            } else {
                SavedRoom sr = new SavedRoom(tile);
                m_savedRooms [tile.tileCoord] = sr;
            }
        }

        public void ClearSavedTiles()
        {
            m_savedRooms.Clear();
        }

        public SavedRoom GetSavedRoomInfo(DungeonLayout.STileLocation tileLocation)
        {
            // Stays null for a tile that was never saved.
            SavedRoom sr = null;
            m_savedRooms.TryGetValue(tileLocation, out sr);
            return sr;
        }
        #endregion

        #region Private Methods
        private Dictionary<DungeonLayout.STileLocation, SavedRoom> m_savedRooms = new Dictionary<DungeonLayout.STileLocation, SavedRoom>();

        #endregion

        #region ISaveState implementation
        public void Read(SaveFileReader sfr)
        {
            // Version gates: map flags from version 80, completion from 72 and the mystery box
            // from 84. Older saves leave those properties as they were.
            if (sfr.version >= 80) {
                this.hasDungeonMap = sfr.ReadBool();
                this.hasTreasureMap = sfr.ReadBool();
            }

            if (sfr.version >= 72) {
                this.isComplete = sfr.ReadBool();
            }

            // New dictionaries replace the old ones, so reading overwrites earlier room and flag
            // data rather than merging with it.
            m_savedRooms = new Dictionary<DungeonLayout.STileLocation, SavedRoom>();
            m_flags = new Dictionary<string, int>();

            this.difficulty = sfr.ReadEnum<DungeonDifficulty>();
            this.timePlayedSeconds = sfr.ReadFloat();

            int numSavedRooms = sfr.ReadInt();
            for (int i = 0; i < numSavedRooms; i++) {
                DungeonLayout.STileLocation loc;
                loc = new DungeonLayout.STileLocation();

                // Each room is preceded by its location, written as width and then length,
                // matching Write.
                loc.width = sfr.ReadInt();
                loc.length = sfr.ReadInt();

                SavedRoom savedRoom = new SavedRoom();
                savedRoom.Read(sfr);
                m_savedRooms.Add(loc, savedRoom);
            }

            int numFlags = sfr.ReadInt();
            for (int i = 0; i < numFlags; i++) {
                string key = sfr.ReadString();
                int value = sfr.ReadInt();

                // Add throws on a duplicate key, so each flag name may appear only once in the
                // file.
                m_flags.Add(key, value);
            }

            if (sfr.version >= 84) {
                bool hasMysteryBoxItem = sfr.ReadBool();
                if (hasMysteryBoxItem) {
                    mysteryBoxItem = ItemInstance.Read(sfr);
                }
            }
        }

        /// <summary>
        /// Clears rooms, flags, play time and completion; difficulty, both map flags and the
        /// mystery-box item keep their values.
        /// </summary>
        public void Reset()
        {
            m_savedRooms.Clear();
            m_flags.Clear();
            timePlayedSeconds = 0.0f;
            isComplete = false;
        }

        public void Write(SaveFileWriter sfw)
        {
            sfw.WriteBool(hasDungeonMap);
            sfw.WriteBool(hasTreasureMap);
            sfw.WriteBool(this.isComplete);
            sfw.WriteEnum(difficulty);
            sfw.WriteFloat(timePlayedSeconds);

            sfw.WriteInt(m_savedRooms.Count);
            foreach (KeyValuePair<DungeonLayout.STileLocation, SavedRoom> keyVal in m_savedRooms) {
                DungeonLayout.STileLocation loc = keyVal.Key;
                SavedRoom savedRoom = keyVal.Value;
                sfw.WriteInt(loc.width);
                sfw.WriteInt(loc.length);
                savedRoom.Write(sfw);
            }

            sfw.WriteInt(m_flags.Count);
            foreach (KeyValuePair<string, int> keyVal in m_flags) {
                string key = keyVal.Key;
                int value = keyVal.Value;
                sfw.WriteString(key);
                sfw.WriteInt(value);
            }

            // A bool marks whether an item follows, and Read checks it from version 84.
            bool hasMysteryBoxItem = mysteryBoxItem != null;
            sfw.WriteBool(hasMysteryBoxItem);
            if (hasMysteryBoxItem) {
                mysteryBoxItem.Write(sfw);
            }
        }
        #endregion

    }


}

/*
 * Holds an inspector-set array of DungeonSet entries and hands them out by index.
 */
using UnityEngine;

namespace BCDungeon
{
    public class DungeonSelections : MonoBehaviour
    {
        public DungeonSelections()
        {
        }

        public DungeonSet[] m_dungeonSets;

        public DungeonSet[] dungeonSets
        {
            get
            {
                return m_dungeonSets;
            }


        }


        /// <summary>
        /// Returns null for an index outside the array instead of throwing.
        /// </summary>
        public DungeonSet GetDungeonSet(int setIndex)
        {
            if (setIndex >= 0 && setIndex < m_dungeonSets.Length)
            {
                return m_dungeonSets[setIndex];
            }
            return null;
        }
    }
}

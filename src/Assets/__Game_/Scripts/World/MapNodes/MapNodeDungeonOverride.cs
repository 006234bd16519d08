/*
 * Picks which dungeon a map node loads by checking save flags. Inspector entries pair a flag with
 * a dungeon, and GetDungeon returns the first entry whose flag is set.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    public class MapNodeDungeonOverride : MonoBehaviour
    {
        [System.Serializable]
        public struct SDungeonTemplateOverride
        {
            public string   saveFlag;
            public Dungeon  dungeonTemplate;
        }
        [Tooltip("Each entry corresponds to a SaveFlag. If a flag is set, then the MapNode will load the specified entry instead.")]
        [SerializeField]
        private List<SDungeonTemplateOverride> m_dungeonTemplateOverrides = new List<SDungeonTemplateOverride>();

        /// <summary>
        /// List order matters because the earliest entry with a positive flag value wins. Returns
        /// null when the list is empty or no flag is set.
        /// </summary>
        public Dungeon GetDungeon()
        {
            for(int i=0; i<m_dungeonTemplateOverrides.Count; i++)
            {
                if(Singleton<GameState>.Instance.GetFlag(m_dungeonTemplateOverrides[i].saveFlag) > 0)
                    return m_dungeonTemplateOverrides[i].dungeonTemplate;
            }
            return null;
        }
    }
}

/*
 * Lists dungeon templates for one set. OnEnable builds localized strings for the set name and for
 * each entry's name and description from their ids, and GenerateDungeonIndex starts generation of
 * one chosen template through DungeonMaster.
 */
using UnityEngine;

namespace BCDungeon {
	public class DungeonSet : ScriptableObject {
		#pragma warning disable 0649
		[SerializeField]
		string m_dungeonSetNameId;
		[SerializeField]
		SDungeonEntry[] m_dungeonTemplates;
		#pragma warning restore 0649

		public string dungeonSetName { get { return locName; } }
		public SDungeonEntry[] dungeonTemplates { get { return m_dungeonTemplates; } }
		BC.LocString locName;
		void OnEnable() {
			locName = new BC.LocString(m_dungeonSetNameId);
			for (int i = 0; i < m_dungeonTemplates.Length; i++) {
				m_dungeonTemplates[i].entryName = new BC.LocString(m_dungeonTemplates[i].entryNameId);
				m_dungeonTemplates[i].entryDesc = new BC.LocString(m_dungeonTemplates[i].entryDescId);
			}
		}

		/// <summary>
		/// An index outside the array, or an entry with no template, only logs. Otherwise
		/// difficulty and star level are set before GenerateDungeon runs; the star level is the
		/// index plus one, so index 0 gives level 1.
		/// </summary>
		public void GenerateDungeonIndex(int index, DungeonDifficulty newDifficulty = DungeonDifficulty.Difficulty1) {
			if ( index >= 0 && index < m_dungeonTemplates.Length && m_dungeonTemplates[index].dungeonTemplate != null ) {
				DungeonMaster.Instance.dungeonDifficulty = newDifficulty;
				DungeonMaster.Instance.dungeonStarLevel = (index + 1);
				DungeonMaster.Instance.GenerateDungeon(m_dungeonTemplates[index].dungeonTemplate);
			} else {
				Debug.Log("Invalid dungeon selection.");
			}
		}
	}

}

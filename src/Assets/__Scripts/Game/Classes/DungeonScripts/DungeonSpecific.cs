/*
 * Deactivates its game object in Awake unless the current dungeon id matches an entry in
 * m_validDungeonIds, with both sides lowercased so the match ignores case.
 */
using UnityEngine;
using System.Collections.Generic;
using BC;
using BCDungeon;

namespace BC {
	public class DungeonSpecific : MonoBehaviour {
		[SerializeField]
		List<string> m_validDungeonIds = new List<string>();

		void Awake() {
			// Depending on the dungeon, remove this game object.
			var curDungeonId = DungeonMaster.Instance.currentDungeon != null ? DungeonMaster.Instance.currentDungeon.dungeonId : string.Empty;
			curDungeonId = curDungeonId.ToLower();
			// When no current dungeon exists the id is empty and, like any id Blank() rejects, it
			// leads straight to deactivation.
			if (!curDungeonId.Blank()) {
				foreach(var dungeonId in m_validDungeonIds) {
					if (dungeonId.ToLower() == curDungeonId) {
						return;
					}
				}
			}
			gameObject.SetActive(false);
		}
	}
}

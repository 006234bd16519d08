/*
 * Component that exposes an inspector-set objective id as read-only.
 */
using System;
using UnityEngine;

namespace BCDungeon {
	public class DungeonObjectiveIndicator : MonoBehaviour {
		[SerializeField]
		protected String m_objectiveId;

		public string objectiveId {
			get {
				return m_objectiveId;
			}
		}
	}
}

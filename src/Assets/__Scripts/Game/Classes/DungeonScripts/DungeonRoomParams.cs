/*
 * Per-room generation settings: valid exits, perfect-fit weighting, use limits and guaranteed
 * shrine node counts, along with hidden counters for any-fit and perfect-fit uses whose sum
 * numberOfUses reports. The shrine queries scan m_shrineNodeCounts and report whether any entry,
 * or any entry of a given size, has a positive quantity.
 */
using UnityEngine;
using BC;

namespace BCDungeon {
	[System.Serializable]
	public class DungeonRoomParams : MonoBehaviour {

		[System.Serializable]
		public class ShrineNodeParams {
			public DungeonDirectorParams.ShrineParams.EShrineSize size;
			public int quantity;

			public ShrineNodeParams(DungeonDirectorParams.ShrineParams.EShrineSize _size) {
				size = _size;
			}
		}

		[HideInInspector]
		public int requiredExits;

		[HideInInspector]
		public int exitFlags;

		[HideInInspector]
		public int numberOfAnyFitUses;

		[HideInInspector]
		public int numberOfPerfectFitUses;

		public string m_roomName;

		public string wwiseEvents;
		[Tooltip("Define the valid exits of the room. Must match the exits placed in the room.")]
		public SExitParams[] m_exitDirections;
		[Tooltip("Number of additional entries in \"random\" bag to pull from when the room matches the exact exits needed.")]
		public int m_perfectFitProbabilityMultiplier = 4;
		[Tooltip("Set true if room should appear a max number of times in dungeon as specified by MaxNumberOfUses.")]
		public bool m_useLimitedTimes;
		[Tooltip("Number of guarenteed shrine nodes used for shrines, events, and crafting stations.")]
		public ShrineNodeParams[] m_shrineNodeCounts = new ShrineNodeParams[2]{new ShrineNodeParams(DungeonDirectorParams.ShrineParams.EShrineSize.Small), new ShrineNodeParams(DungeonDirectorParams.ShrineParams.EShrineSize.Large)};
		[Tooltip("If this room has limited uses, specify the maximum number of times the room can appear.")]
		public int m_maxNumberOfUses = 1;

		[Tooltip("Use room in generation if any of the exits are compatible, otherwise will only use with exact exits.")]
		public bool m_useForAnyFit = true;

		public string roomName { get { return m_roomName; } }

		public int numberOfUses {
			get {
				return this.numberOfAnyFitUses + this.numberOfPerfectFitUses;
			}
		}

		public bool hasShrineNodes() {
			foreach(var entry in m_shrineNodeCounts) {
				if (entry.quantity > 0) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Duplicate entries of the same size are fine; the first one with a positive quantity is
		/// enough to return true.
		/// </summary>
		public bool hasShrineNodesOfSize(DungeonDirectorParams.ShrineParams.EShrineSize size) {
			foreach(var entry in m_shrineNodeCounts) {
				if (entry.size == size && entry.quantity > 0) {
					return true;
				}
			}
			return false;
		}
	}

}

/*
 * Holds a room name and its use counts; CompareTo negates the comparison of total uses, so sorting
 * puts the most-used rooms first and places a null other after this one.
 */
using UnityEngine;
namespace BCDungeon {
	// Info used for data driving.
	public class DungeonRoomInfo : System.IComparable<DungeonRoomInfo> {
		public string roomName;
		public int numberOfAnyFitUses;
		public int numberOfPerfectFitUses;

		public int totalUses { get { return numberOfAnyFitUses + numberOfPerfectFitUses; } }

		public int CompareTo(DungeonRoomInfo other) {
			if (other == null) {
				return -1;
			}
			return -this.totalUses.CompareTo(other.totalUses);
		}
	}
}

using UnityEngine;
using UnityEngine.EventSystems;

namespace BCDungeon
{
	/// <summary>
	///     A single icon of a given type shown on a dungeon room
	/// </summary>
	public class DungeonMiniMapRoomSingleIcon : UIBehaviour
	{
		/// <summary>
		/// Lookup key in the parent; must be unique among a room's icons.
		/// </summary>
		public DungeonMiniMapIcon iconType;
	}
}

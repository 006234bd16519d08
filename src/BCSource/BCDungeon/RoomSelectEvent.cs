using System;
using BC;
using UnityEngine;

namespace BCDungeon
{
	/// <summary>
	///     Unity event used when a new room has been selected in the DungeonMiniMap.
	/// </summary>
	[Serializable]
	public class RoomSelectEvent : UnityEngine.Events.UnityEvent<DungeonLayout.TileData>
	{
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace BC
{
	/// <summary>
	/// One dungeon of the game. Its id is the dungeon id that gameplay stats, lore chains and the codex use
	/// ("dungeonEntered", "dungeonComplete", ... with the dungeon id as object id); the codex and the
	/// completion percent go over All of them. Loaded from records|DungeonRecords.
	/// </summary>
	public class DungeonRecord : BaseRecord<DungeonRecord>
	{
		public ResourceRef<Sprite> tileArt;		///< The dungeon's tile/banner art

		public DungeonRecord()
		{}

		public override IEnumerable<ResourceRefBase> GetReferencedResources()
		{
			yield return tileArt;
		}
	}
}

/*
 * Sets hasTreasureMap on the dungeon master's current dungeon and finishes. With no current
 * dungeon nothing changes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Unlock treasure map to reveal all elements in visited rooms.")]
	public class UnlockTreasureMap : FsmStateAction
	{
		public override void OnEnter()
		{
			if (BCDungeon.DungeonMaster.Instance.currentDungeon != null) {
                BCDungeon.DungeonMaster.Instance.currentDungeon.hasTreasureMap = true;
			}
			
			Finish();
		}
	}
}

/*
 * Sets hasDungeonMap on the dungeon master's current dungeon and finishes. With no current dungeon
 * nothing changes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Unlock dungeon map to show all rooms in minimap.")]
	public class UnlockDungeonMap : FsmStateAction
	{
		public override void OnEnter()
		{
			if (BCDungeon.DungeonMaster.Instance.currentDungeon != null) {
                BCDungeon.DungeonMaster.Instance.currentDungeon.hasDungeonMap = true;
			}
			
			Finish();
		}
	}
}

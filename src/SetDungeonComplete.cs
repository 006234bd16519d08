/*
 * Marks the current dungeon as complete on DungeonMaster and finishes in the same frame.
 */
using UnityEngine;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Set current dungeon to complete state.")]
	public class SetDungeonComplete : FsmStateAction
	{
		public override void OnEnter()
		{
			DungeonMaster.Instance.dungeonIsComplete = true;

			Finish();
		}
	}
}

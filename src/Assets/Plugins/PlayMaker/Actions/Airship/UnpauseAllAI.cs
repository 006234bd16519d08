/*
 * Asks the dungeon master to unpause dungeon AI and finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Unpause all dungeon AI movement and enable entering combat.")]
	public class UnpauseAllAI : FsmStateAction
	{
		public override void OnEnter()
		{
			BCDungeon.DungeonMaster.Instance.UnpauseDungeonAI();
			
			Finish();
		}
	}
}

/*
 * Calls the dungeon master's pause on dungeon AI and finishes in the same frame; nothing in this
 * action resumes it.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Pause all dungeon AI movement and disable entering combat.")]
	public class PauseAllAI : FsmStateAction
	{
		public override void OnEnter()
		{
			BCDungeon.DungeonMaster.Instance.PauseDungeonAI();
			
			Finish();
		}
	}
}

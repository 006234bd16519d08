/*
 * Finds the first DungeonAI on the assigned encounter node or any of its children, tells it to
 * die, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Kill a Dungeon AI via its EncounterNode.")]
	public class KillDungeonAI : FsmStateAction
	{
		[Tooltip("Node which should have its DungeonAI killed")]
		public EncounterNode encounterNode;
		
		public override void Reset()
		{
			encounterNode = null;
		}
		
		public override void OnEnter()
		{
			DungeonAI dungeonAi = encounterNode.GetComponentInChildren<DungeonAI>();
			
			// A node without a DungeonAI is left alone.
			if(dungeonAi != null)
			{
				dungeonAi.KillAI();
			}
			
			Finish();
		}
	}
}

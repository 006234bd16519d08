/*
 * Tries to spend a set amount of gold from GameState's inventory.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Consume Gold")]
	public class ConsumeGold : FsmStateAction
	{
		[RequiredField]
		[Tooltip("How much gold?")]
		public FsmInt gold;
		
		public override void Reset()
		{
			gold = null;
		}
		
		public override void OnEnter()
		{
			// Finish is called only when spending succeeds, so on failure the action stays active.
			if( Singleton<GameState>.Instance.inventory.AttemptSpendGold(gold.Value) )
			{
				Finish();
			}
		}
	}
}

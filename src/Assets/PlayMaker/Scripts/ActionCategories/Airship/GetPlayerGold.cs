/*
 * Copies the player's current gold from the game state's inventory into an FSM int and finishes in
 * the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Get Player gold amount")]
	public class GetPlayerGold : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the amount of gold a player has.")]
		public FsmInt storeResult;
		
		
		public override void Reset()
		{
			storeResult = null;
		}	
		
		public override void OnEnter()
		{
			// With no variable bound, nothing is written, but the action still finishes.
			if(storeResult != null)
			{
				storeResult.Value = GameState.Instance.inventory.gold;
			}
			Finish();
		}

	}
}

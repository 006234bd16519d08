/*
 * Writes the gold cost the game state reports for resting the current party into an FSM int, then
 * finishes in the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Get Rest cost")]
	public class GetRestCost : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the amount of gold a player has to pay to heal their current party.")]
		public FsmInt storeResult;
		
		
		public override void Reset()
		{
			storeResult = null;
		}	
		
		public override void OnEnter()
		{
			// The cost is read on each entry into the state, so it reflects the party as it stands
			// at that moment.
			if(storeResult != null)
			{
				storeResult.Value = GameState.Instance.GetPartyRestCost();
			}
			Finish();
		}

	}
}

/*
 * Asks the game state whether enough fish are held to turn in, and sends the matching one of two
 * configured events before finishing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on whether player has enough fish to turn in for shadow coin.")]
	public class HasEnoughFishToTurnIn : FsmStateAction
	{
		public FsmEvent hasEnough;
		public FsmEvent doesNotHaveEnough;

		public override void Reset()
		{
			hasEnough = doesNotHaveEnough = null;
		}
		
		public override void OnEnter()
		{
			// The rule for "enough" lives in the game state; this action only routes its result to
			// an event.
			bool doesHaveFish = GameState.Instance.HasEnoughFishToTurnIn();
			
			Fsm.Event( (doesHaveFish) ? hasEnough : doesNotHaveEnough );

			Finish();
		}
		
	}
}

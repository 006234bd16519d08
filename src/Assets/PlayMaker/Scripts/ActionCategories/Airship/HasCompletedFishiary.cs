/*
 * Sends the True event only when the game state reports a fishiary completion of exactly 1.0,
 * otherwise False, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Has player completed their Fishiary?")]
	public class HasCompletedFishiary : FsmStateAction
	{
		[Tooltip("Event to send if true.")]
		public FsmEvent True;
		[Tooltip("Event to send if false.")]
		public FsmEvent False;

		public override void Reset()
		{
			True = False = null;
		}
		
		public override void OnEnter()
		{
			// This is an exact float comparison, so any lower value such as 0.99 counts as
			// incomplete.
			bool hasFished = GameState.Instance.GetFishiaryCompletion() == 1.0f;

			Fsm.Event ( (hasFished) ? True : False );

			Finish();			
		}
	}
}

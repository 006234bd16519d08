/*
 * Advances the game state to the next day, passing false to its day-change call, and finishes in
 * the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Moves game time to the next day.")]
	public class GoNextDay : FsmStateAction
	{
		public override void OnEnter()
		{
			GameState.Instance.GoNextDay( false );

			Finish();			
		}
	}
}

/*
 * Asks the game state whether the current run is New Game Plus and sends True or False
 * accordingly, finishing in the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Are we in New Game+?")]
	public class IsNewGamePlus : FsmStateAction
	{
		
		[Tooltip("Event to send if we are in NG+.")]
		public FsmEvent True;
		
		[Tooltip("Event to send if we are NOT in NG+.")]
		public FsmEvent False;
		
		public override void Reset()
		{
			True = False = null;
		}
		
		public override void OnEnter()
		{
			// The answer is read fresh on every entry into the state.
			bool isNewGamePlus = GameState.Instance.IsNewGamePlus();
			
			Fsm.Event((isNewGamePlus) ? True : False);

			Finish();
		}
	}
}

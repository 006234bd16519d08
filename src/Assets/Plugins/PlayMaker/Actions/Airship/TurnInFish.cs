/*
 * Calls the game state's fish turn-in once on entry and finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Turns in fish in inventory for shadow coin.")]
	public class TurnInFish : FsmStateAction
	{
		public override void OnEnter()
		{
			Singleton<GameState>.Instance.TurnInFish();
			
			Finish();
		}
	}
}

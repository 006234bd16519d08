/*
 * Closes the Battle Arena UI through its singleton and finishes at once.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Close all Battle Arena menus")]
	public class CloseBattleArenaViews : FsmStateAction
	{
		public override void OnEnter()
		{
			UIBehaviourSingleton<ArenaUI>.Instance.Close();
			Finish();
		}
	}
}

/*
 * Calls GameState.Autosave with false and finishes in the same frame.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class SaveGame : FsmStateAction
	{
		public override void Reset()
		{

		}
		
		public override void OnEnter()
		{
			GameState.Instance.Autosave (false);
			
			Finish();
		}
	}
}

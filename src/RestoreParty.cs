/*
 * Calls GameState.RestoreParty and finishes in the same frame.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Restore Party health, mana and Flasks.")]
	public class RestoreParty : FsmStateAction
	{

		public override void OnEnter()
		{
			GameState.Instance.RestoreParty();
			
			Finish();
		}
	}
}

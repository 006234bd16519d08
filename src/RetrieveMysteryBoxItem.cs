/*
 * Calls GameState.RetrieveMysteryBoxItem and finishes in the same frame.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Retrieve Mystery Box Item")]
	public class RetrieveMysteryBoxItem : FsmStateAction
	{
		public override void OnEnter()
		{
			GameState.Instance.RetrieveMysteryBoxItem();
			
			Finish();
		}
	}
}

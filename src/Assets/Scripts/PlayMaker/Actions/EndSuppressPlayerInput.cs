/*
 * Ends suppression of every input scheme through the input scheme manager, then finishes
 * immediately.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("End suppressing player input")]
	public class EndSuppressPlayerInput : FsmStateAction
	{
		public override void OnEnter()
		{
			Singleton<InputSchemeManager>.Instance.EndSuppressAllSchemes();
			base.Finish();
		}		
	}
}

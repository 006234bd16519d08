/*
 * Clears the battle manager's suppressCombatEvents flag and finishes in the same frame.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Stops suppressing combat FSMs.")]
	public class EndSuppressCombatEvents : FsmStateAction
	{
		public override void OnEnter()
		{
			BehaviourSingleton<BattleManager>.Instance.suppressCombatEvents = false;
			base.Finish();
		}
	}
}

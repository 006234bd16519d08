/*
 * Copies an FSM int into GameState.heroLimitPool and finishes in the same frame.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Force limit level for heroes")]
	public class SetLimitLevel : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Set limit level - accepts up to 300.")]
		public FsmInt limitLevel;

		public override void Reset()
		{
			base.Reset();
			limitLevel = 0;
		}
		
		public override void OnEnter()
		{
			// The value is stored as given, with no range check here.
			GameState.Instance.heroLimitPool = limitLevel.Value;
			
			Finish();
		}
	}
}

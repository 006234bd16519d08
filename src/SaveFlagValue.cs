/*
 * Copies the integer value of a named save-game flag into an FSM int variable, then finishes in
 * the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Returns the value of a save game flag.")]
	public class SaveFlagValue : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[Tooltip("The name of the save flag to test.")]
		public string saveFlag;
		
		[Tooltip("Save the save flag value to this int")]
		public FsmInt valueOut;

		public override void Reset()
		{
			saveFlag = null;
			valueOut = 0;
		}
		
		public override void OnEnter()
		{

			// The raw value is copied as is; no true or false mapping is applied.
			valueOut.Value = GameState.Instance.GetFlag(saveFlag);
			
			Finish();
		}
	}
}

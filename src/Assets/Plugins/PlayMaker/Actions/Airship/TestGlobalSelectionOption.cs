/*
 * Sends isTrue when the global selection name equals the configured name and isFalse otherwise,
 * then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on the current global selection name.")]
	public class TestGlobalSelectionOption : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The name of the Global Selection to test.")]
        public string globalSelectionNameToTest;

		[Tooltip("Event to send if the save flag is True.")]
		public FsmEvent isTrue;
		
		[Tooltip("Event to send if the save flag is False.")]
		public FsmEvent isFalse;
		
		public override void Reset()
		{
			this.globalSelectionNameToTest = null;
			this.isTrue = null;
            this.isFalse = null;
		}
		
		public override void OnEnter()
		{
			// String == is an ordinal, case-sensitive comparison, and two nulls compare equal. For
			// example, "Left" does not match "left".
			Fsm.Event(Singleton<BC.GlobalVars>.Instance.globalSelectionName == this.globalSelectionNameToTest ? this.isTrue : this.isFalse);
			
			Finish();
		}
	}
}

/*
 * Reads a save-game flag from GameState, sends isTrue or isFalse and finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on the value of a save game flag.")]
	public class SaveFlagTest : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[Tooltip("The name of the save flag to test.")]
		public string saveFlag;
		
		[Tooltip("Event to send if the save flag is True.")]
		public FsmEvent isTrue;
		
		[Tooltip("Event to send if the save flag is False.")]
		public FsmEvent isFalse;

		public override void Reset()
		{
			saveFlag = null;
			isTrue = null;
			isFalse = null;
		}
		
		public override void OnEnter()
		{
			// Any nonzero value counts as true, so a flag holding 2 sends isTrue; only 0 sends
			// isFalse.
			Fsm.Event(GameState.Instance.GetFlag(saveFlag) != 0 ? isTrue : isFalse);
			Finish();
		}
		
		public override void OnUpdate()
		{

		}
	}
}

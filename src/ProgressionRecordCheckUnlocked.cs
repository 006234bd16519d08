/*
 * Branches the FSM on whether the progression record named by id is unlocked, sending isTrue or
 * isFalse and finishing in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Check if a Progression Record is unlocked")]
    public class ProgressionRecordCheckUnlocked: FsmStateAction
    {
        public FsmString id;

		[Tooltip("Event to send if the progression record is unlocked.")]
		public FsmEvent isTrue;
		
		[Tooltip("Event to send if the progression record is still locked.")]
		public FsmEvent isFalse;

		public override void Reset()
		{
			base.Reset ();
			id = string.Empty;
			isTrue = null;
			isFalse = null;
		}
		
		public override void OnEnter()
		{
			// Either event may be null if it was left unassigned in the editor.
			Fsm.Event(BC.ProgressionRecord.IsUnlocked(id.Value) ? isTrue : isFalse);
			
			Finish();
		}
    }
}

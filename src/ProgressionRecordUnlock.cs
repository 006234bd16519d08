/*
 * Unlocks the progression record named by id and finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Unlock a progression record")]
    public class ProgressionRecordUnlock: FsmStateAction
    {
        public FsmString id;

		public override void Reset ()
		{
			base.Reset ();
			id = string.Empty;
		}
		
		public override void OnEnter()
		{
			// The unlock is skipped when id was never assigned, but Finish still runs.
			if (id != null)
			{
        BC.ProgressionRecord.UnlockRecord (id.Value);
			}

			Finish();
		}
    }
}

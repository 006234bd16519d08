/*
 * Shows a yes/no popup with the configured title and body and waits for a choice. Yes sends onYes
 * and No sends onNo, each only when set, and either choice finishes the action.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on whether a user selects Yes or No.")]
	public class ShowYesNoPopup : FsmStateAction
	{
		[Tooltip("The title for the popup.")]
		public FsmString popUpTitleKey;

		[Tooltip("The body for the popup.")]
		public FsmString popUpBodyKey;
		
		[Tooltip("Event to send if the user selects yes.")]
		public FsmEvent onYes;
		
		[Tooltip("Event to send if the user selects no.")]
		public FsmEvent onNo;
		
		public override void Reset()
		{
			this.popUpTitleKey = null;
			this.popUpBodyKey = null;
            this.onYes = null;
            this.onNo = null;
		}

		public override void OnEnter()
		{
			// A null FsmString falls back to an empty string instead of throwing.
			string titleKey =  popUpTitleKey != null ? popUpTitleKey.Value : string.Empty;
			string localizedBody = popUpBodyKey != null ? popUpBodyKey.Value : string.Empty;

			// OnEnter does not finish; the action stays active until one of the two callbacks
			// runs.
			BC.PopUpManager.Instance.ShowYesNoPopup(titleKey, localizedBody, OnYesSelect, OnNoSelect, false);
		}
		
		private void OnYesSelect() {
			if (onYes != null) {
				// The event is sent before Finish, so the transition is requested while the action
				// is still running.
				Fsm.Event(onYes);
			}
			
			this.Finish();
		}
		
		private void OnNoSelect() {
			if (onNo != null) {
				Fsm.Event(onNo);
			}
			
			this.Finish();
		}
	}
}

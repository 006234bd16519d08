/*
 * Compares the UI manager's current control art type with the chosen type and sends ifActive or
 * ifInactive, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Event if control type is active.")]
	public class TestActiveControlType : FsmStateAction
	{
		[Tooltip("Check if specified control type is active")]
		public BC.ControlArtType type;
	
		[Tooltip("Event to send if control scheme type is active.")]
		public FsmEvent ifActive;
		
		[Tooltip("Event to send if control scheme type is NOT active.")]
		public FsmEvent ifInactive;
		
		private bool m_hasFiredDestroyedEvent;
		
		public override void Reset()
		{
			this.type = BC.ControlArtType.GENERIC;
			this.ifActive = null;
            this.ifInactive = null;
		}
		
		public override void OnEnter()
		{
			// This is plain equality on one value; after Reset the type to test is GENERIC.
			bool isActive = Singleton<BC.AirshipUIManager>.Instance.GetControlArtType() == type;
			// Only one of the two branches can match, and an unset event is skipped, so at most
			// one event is sent.
			if (isActive && ifActive != null) Fsm.Event(ifActive);
			if (!isActive && ifInactive != null) Fsm.Event(ifInactive);
			
			Finish();
		}
	}
}

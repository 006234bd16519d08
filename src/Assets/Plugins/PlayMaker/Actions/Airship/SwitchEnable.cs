/*
 * Sets isUsable to true on the assigned switch and finishes. An unassigned switch is skipped
 * instead of throwing.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Make switch usable")]
	public class SwitchEnable : FsmStateAction
	{
		[RequiredField]
		public Switch switchObject;
		
		public override void Reset()
		{
			this.switchObject = null;
		}
		
		public override void OnEnter()
		{
			if (switchObject != null) {
				this.switchObject.isUsable = true;
			}
			
			Finish();
		}
	}
}

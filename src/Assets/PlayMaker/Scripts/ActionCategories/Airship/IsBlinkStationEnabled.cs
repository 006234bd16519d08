/*
 * Sends the enabled or disabled event according to the blink station flag on an assigned map node,
 * then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Returns event based on whether the supplied map node is a blink station.")]
	public class IsBlinkStationEnabled : FsmStateAction
	{		
		[Tooltip("Color to fade in from")]
		public MapNode node;
		
		[Tooltip("Event to send if blink station enabled.")]
		public FsmEvent isEnabled;
	
		[Tooltip("Event to send if blink station is not enabled.")]
		public FsmEvent isDisabled;

		
		public override void Reset()
		{
			node = null;
			isDisabled = isEnabled = null;
		}
		
		public override void OnEnter()
		{
			// With no node assigned, neither event is sent and the action simply finishes.
			if(node != null)
			{
				Fsm.Event( node.isBlinkStationActive ? isEnabled: isDisabled );
			}
			
			Finish();
		}
	}
}

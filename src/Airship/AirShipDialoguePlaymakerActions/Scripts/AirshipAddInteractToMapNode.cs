/*
 * Registers an interact entry, made of a text and an event name, on the MapNode attached to the
 * FSM's own GameObject.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add an option to the next NPC menu.")]
	public class AddInteractToMapNode : FsmStateAction
	{
		[Tooltip("Text to show in the interact menu")]
		public FsmString interactText;

		[Tooltip("Event to dispatch")]
		public FsmEvent eventToCall;
		
		public override void Reset()
		{
			interactText = string.Empty;
			eventToCall     = null;
		}
		
		public override void OnEnter()
		{
			if( interactText != null && eventToCall != null )
			{
				// This requires a MapNode on the same GameObject that runs this FSM. A MapNode on
				// a parent or child is not found.
				BC.MapNode mapNode = Fsm.GameObject.GetComponent<BC.MapNode>();
				mapNode.AddInteractEvent(interactText.Value, eventToCall.Name);
			}
			Finish();
		}
	}
}

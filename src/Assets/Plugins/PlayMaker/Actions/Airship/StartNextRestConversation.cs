/*
 * Sends the event of the ready rest conversation and marks it played. With no ready record it
 * sends defaultEvent instead, and it finishes either way.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Fade worldmap from night to day.")]
	public class StartNextRestConversation : FsmStateAction
	{
		public string defaultEvent = string.Empty;

		public override void Reset()
		{
			this.defaultEvent = string.Empty;
		}
		
		public override void OnEnter()
		{
			BC.RestConversationRecord record = Singleton<GameState>.Instance.GetReadyRestConversationRecord();
			if (record != null) {
				Fsm.Event(record.fsmEvent);
				
				// A conversation is marked played only when a record was found and its event sent.
				Singleton<GameState>.Instance.PlayedRestConversation();
			} else {
				Fsm.Event(defaultEvent);
			}
			
			Finish();
		}
	}
}

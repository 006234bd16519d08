/*
 * Adds a rest option to the NPC choice menu. Its caption is built from the party's current rest
 * cost, and it carries the same callback and enabled handling as the other menu options.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add an option to REST to the next NPC menu.")]
	public class AddRestToNPCMenu : FsmStateAction
	{
		[Tooltip("Option icon.")]
		public Sprite icon;

		[Tooltip("Fired if button clicked")]
		public FsmEvent callbackEvent;

		public FsmBool enabled;
		
		public override void Reset()
		{
			icon     = null;
			callbackEvent = null;
			enabled = new FsmBool();
			enabled.Value = true;
		}
		
		public override void OnEnter()
		{
			int cost = Singleton<GameState>.Instance.GetPartyRestCost();
			// The localized "NPCChoicesUI/Rest" text is used as a format string, with the cost as
			// argument {0}.
			string optionText = string.Format(Singleton<Localization>.Instance.Get("NPCChoicesUI/Rest"), cost);
			// Null enabled means disabled, and Reset defaults enabled to true.
			bool isDisabled = enabled == null || !enabled.Value;
			string eventString = callbackEvent != null ? callbackEvent.Name : null;
			UIBehaviourSingleton<NPCChoicesUI>.Instance.AddOption(optionText, icon, eventString, isDisabled);

			Finish();
		}
	}
}

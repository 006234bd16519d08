/*
 * Adds one option to the NPC choice menu. The caption id is localized, or shown raw (with a red
 * marker unless warnings are hidden) when no translation exists. The option is passed to
 * NPCChoicesUI with the callback event's name and a disabled flag.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add an option to the next NPC menu.")]
	public class AddChoiceToNPCMenu : FsmStateAction
	{
		[Tooltip("Caption id for option")]
		public FsmString text;

		[Tooltip("Option icon.")]
		public Sprite icon;

		[Tooltip("Fired if button clicked")]
		public FsmEvent callbackEvent;

		public FsmBool enabled;
		
		public override void Reset()
		{
			text     = string.Empty;
			icon     = null;
			callbackEvent = null;
			// Reset builds a fresh FsmBool set to true, so newly added actions create enabled
			// options.
			enabled = new FsmBool();
			enabled.Value = true;
		}
		
		public override void OnEnter()
		{
			if( text != null && !text.Value.Blank() )
			{
				string optionText = Singleton<Localization>.Instance.Get(text.Value);
				if( optionText.Blank() )
				{
					optionText = Singleton<GlobalVars>.Instance.hideLocWarnings ? text.Value : text.Value + " <color=red>LOC ME</color>";
				}
				// A null enabled field counts as disabled, not enabled.
				bool isDisabled = enabled == null || !enabled.Value;
				// Only the event name is passed on, and null means the option fires no event.
				string eventString = callbackEvent != null ? callbackEvent.Name : null;
				UIBehaviourSingleton<NPCChoicesUI>.Instance.AddOption(optionText, icon, eventString, isDisabled);
			}
			Finish();
		}
	}
}

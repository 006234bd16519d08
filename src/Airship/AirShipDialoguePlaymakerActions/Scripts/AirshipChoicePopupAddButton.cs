/*
 * Adds a button to ChoicePopupUI when checkToPopulate allows it. The caption id is localized,
 * falling back to the raw id plus a red marker unless warnings are hidden. The button carries its
 * icon, callback event name and disabled flag.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add Button to Choice Popup")]
	public class ChoicePopupAddButton : FsmStateAction
	{
		[Tooltip("Check this boolean to determine whether to add. If true, add button; if false, skip.")]
		public FsmBool checkToPopulate;		// if true, populate
		
		[Tooltip("Caption on button")]
		public FsmString text;

		[Tooltip("Icon to show next to button")]
		public Sprite icon;

		[Tooltip("Fired if button clicked")]
		public FsmEvent callbackEvent;

		public FsmBool enabled;
		
		public override void Reset()
		{
			text     = string.Empty;
			icon     = null;
			callbackEvent = null;
			checkToPopulate = new FsmBool();
			checkToPopulate.Value = true;
			enabled = new FsmBool();
			enabled.Value = true;
		}
		
		public override void OnEnter()
		{
			// A null checkToPopulate also adds the button, and Reset defaults it to true.
			if( checkToPopulate == null || checkToPopulate.Value ) 	// only add options if it's this one (if checkToPopulate is null, add anyways)
			{
				// A null or blank caption adds nothing, even when populating is allowed.
				if( text != null && !text.Value.Blank() )
				{
					string optionText = Singleton<Localization>.Instance.Get(text.Value);
					if( optionText.Blank() )
					{
						optionText = Singleton<GlobalVars>.Instance.hideLocWarnings ? text.Value : text.Value + " <color=red>LOC ME</color>";
					}
					// Null enabled means disabled, and Reset defaults it to true.
					bool isDisabled = enabled == null || !enabled.Value;
					string eventString = callbackEvent != null ? callbackEvent.Name : null;
					UIBehaviourSingleton<ChoicePopupUI>.Instance.AddOption(optionText, icon, eventString, isDisabled);
				}
			}
			Finish();
		}
	}
}

/*
 * Localizes a description id and sets it as the ChoicePopupUI description text.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Set Description for Choice Popup")]
	public class ChoicePopupSetDescription : FsmStateAction
	{
		[UIHint(UIHint.TextArea)]
		[Tooltip("Description")]
		public FsmString description;
		
		public override void Reset()
		{
			description     = string.Empty;
		}
		
		public override void OnEnter()
		{
			string descriptionText = string.Empty;
			// A null value sets an empty description, which clears any earlier text.
			if( description.Value != null )
			{
				string translation = Singleton<Localization>.Instance.Get(description.Value);
				if( translation.Blank() )
				{
					// An untranslated id is shown raw, with the warning marker on a new line
					// unless warnings are hidden.
					descriptionText = Singleton<GlobalVars>.Instance.hideLocWarnings
						? description.Value : description.Value + "\n<color=red>Localize This!!</color>";
				}
				else
				{
					descriptionText = translation;
				}
			}
			UIBehaviourSingleton<ChoicePopupUI>.Instance.SetDescription( descriptionText );
			Finish();
		}
	}
}

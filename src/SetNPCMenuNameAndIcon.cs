/*
 * Sets the NPC choices UI caption and icon from a caption id, using the localized text where one
 * exists.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Set Icon and name for NPC menu.")]
	public class SetNPCMenuNameAndIcon : FsmStateAction
	{
		[Tooltip("Caption id for option")]
		public FsmString name;
		
		[Tooltip("Option icon.")]
		public Sprite icon;

		public override void Reset()
		{
			name = string.Empty;
			icon = null;
		}
		
		public override void OnEnter()
		{
			// A null or blank caption id skips the UI update entirely, so the icon is not set
			// either.
			if (name != null && !name.Value.Blank())
			{
				string nameText = Localization.Instance.Get(name.Value);
				if (nameText.Blank())
				{
					// When no localization is found, the raw id is shown, with a red marker
					// appended unless hideLocWarnings is set.
					nameText = GlobalVars.Instance.hideLocWarnings ? name.Value : name.Value + " <color=red>LOC ME</color>";
				}
				NPCChoicesUI.Instance.SetTextAndIcon(nameText, icon);
			}
			
			Finish();
		}
	}
}

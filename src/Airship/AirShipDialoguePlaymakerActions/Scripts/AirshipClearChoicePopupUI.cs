/*
 * Clears all content from ChoicePopupUI and finishes at once.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Clear Choice Popup UI")]
	public class ClearChoicePopup : FsmStateAction
	{		
		public override void OnEnter()
		{
			UIBehaviourSingleton<ChoicePopupUI>.Instance.Clear();
			Finish();
		}
	}
}

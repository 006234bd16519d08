/*
 * Removes any isolated UI focus set by the focus actions and finishes.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Clear isolated focus of UI elements.")]
	public class ClearUIIsolatedFocus : FsmStateAction
	{
		public override void OnEnter()
		{
			UIBehaviourSingleton<VisualFocusManager>.Instance.ClearFocus();
			Finish();
		}
	}
}

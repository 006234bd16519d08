/*
 * Passes a hand-picked array of GameObjects to VisualFocusManager to be highlighted, then
 * finishes.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Darken screen and highlight individual UI elements.")]
	public class BringUIIntoIsolatedFocus : FsmStateAction
	{
		public GameObject[] bringIntoFocus = new GameObject[0];
		
		public override void Reset()
		{
			base.Reset();
			bringIntoFocus = new GameObject[0];
		}
		
		public override void OnEnter()
		{
			// The array is passed as is, with no null or duplicate filtering.
			UIBehaviourSingleton<VisualFocusManager>.Instance.BringItemsIntoFocus(bringIntoFocus);
			Finish();
		}
	}
}

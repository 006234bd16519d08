/*
 * Raises the "GlobalSelectionStateChanged" event, stores the given name in GlobalVars and finishes
 * in the same frame.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Set global selection name.")]
	public class SetGlobalSelectionOption : FsmStateAction
	{
		[RequiredField]
		public string globalSelectionName;

		public override void Reset()
		{
			globalSelectionName = string.Empty;
		}
		
		public override void OnEnter()
		{
			// The event is raised before the new name is stored.
			Singleton<SimpleEventSystem>.Instance.NotifyEvent ("GlobalSelectionStateChanged");
			Singleton<GlobalVars>.Instance.globalSelectionName = globalSelectionName;
			
			Finish();
		}
	}
}

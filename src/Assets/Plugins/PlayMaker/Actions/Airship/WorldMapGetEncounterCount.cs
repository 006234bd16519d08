/*
 * Counts every encounter on every node of the current world map whose tag equals the configured
 * tag, and stores the count in storeResult.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Get the count of encounters with the given criteria.")]
	public class WorldMapGetEncounterCount : FsmStateAction
	{
		[Tooltip("Tag we applied when we spawned the encounter.")]
		public string tag;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the number of encounters found.")]
		public FsmInt storeResult;
		
		public override void Reset()
		{
			tag = string.Empty;
			storeResult = null;
		}
		
		public override void OnEnter()
		{
			// A blank tag logs an error and finishes without writing storeResult.
			if (tag.Blank()) {
				LogError("tag is blank");
				Finish();
				return;
			}
			
			int count = 0;
			foreach(var node in BC.WorldMap.current.mapNodes) {
				foreach(var encounter in node.encounters) {
					// Tags must match exactly. For example, nodes with one and two matching
					// encounters give a count of 3.
					if (encounter.tag == tag) {
						count++;
					}
				}
			}

			if (storeResult != null) {
				storeResult.Value = count;
			}
			
			Finish();
		}
	}
}

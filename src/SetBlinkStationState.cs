/*
 * Unlocks or locks the assigned map node as a Blink Station, depending on the enabled flag, and
 * finishes in the same frame.
 */
using BC;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Can enable or disable a map node as a Blink Station.")]
	public class SetBlinkStationState : FsmStateAction
	{
		[Tooltip("Map node which to enable as a Blink Station")]
		public MapNode node = null;
		
		[Tooltip("Enable or disable the supplied map node")]
		public FsmBool enabled;
		
		public override void Reset()
		{
			node = null;
			enabled = true;
		}

		public override void OnEnter()
		{
			// Skipped when no world map is current or no node is assigned; Finish runs either way.
			if (WorldMap.current != null && node != null)
			{
				if (enabled.Value)
				{
					node.UnlockBlinkStation();
				}
				else
				{
					node.LockBlinkStation();
				}
			}
			
			Finish();
		}
	}
}

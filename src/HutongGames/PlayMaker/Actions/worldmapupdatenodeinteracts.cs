/*
 * Refreshes the world map player's node interact options when that singleton exists, and finishes
 * either way.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Update the available interacts on the map.")]
	public class WorldMapUpdateNodeInteracts : FsmStateAction
	{		
		public override void OnEnter()
		{
			if (BehaviourSingleton<WorldMapPlayer>.Exists)
				BehaviourSingleton<WorldMapPlayer>.Instance.ResetNodeInteractOptions();

			Finish();
		}
	}
}

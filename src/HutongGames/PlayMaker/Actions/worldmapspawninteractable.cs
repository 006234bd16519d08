/*
 * Calls Spawn on the assigned MapNodeInteractable and finishes at once; Reset clears the field, so
 * it must be assigned.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class WorldMapSpawnInteractable : FsmStateAction
	{
		[Tooltip("Map node interactable to spawn.")]
		public MapNodeInteractable interactable;
	
		public override void Reset()
		{
			interactable = null;
		}

		public override void OnEnter()
		{
			interactable.Spawn();
			
			Finish();
		}
	}
}

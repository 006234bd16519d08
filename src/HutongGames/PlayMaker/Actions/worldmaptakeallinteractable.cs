/*
 * Calls TakeAll on the assigned MapNodeInteractable and finishes at once; Reset clears the field,
 * so it must be assigned.
 */
using System.Linq;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class WorldMapTakeAllInteractable : FsmStateAction
	{
		[Tooltip("Map node interactable to take all from.")]
		public MapNodeInteractable interactable;
	
		public override void Reset()
		{
			interactable = null;
		}

		public override void OnEnter()
		{
			interactable.TakeAll();
			
			Finish();
		}
	}
}

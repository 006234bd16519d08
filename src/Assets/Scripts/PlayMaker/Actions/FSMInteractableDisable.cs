/*
 * Marks the assigned FSMInteractable as unusable and finishes in the same frame; with nothing
 * assigned, it only finishes.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Make FSMInteractable unusable")]
	public class FSMInteractableDisable : FsmStateAction
	{
		public override void Reset()
		{
			fsmInteractable = null;
		}

		public override void OnEnter()
		{
			if(fsmInteractable != null) fsmInteractable.isUsable = false;
			Finish();
		}

		[RequiredField]
		public FSMInteractable fsmInteractable;
	}
}

/*
 * Marks the assigned FSMInteractable as usable and finishes in the same frame; with nothing
 * assigned, it only finishes.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Make FSMInteractable usable")]
	public class FSMInteractableEnable : FsmStateAction
	{
		public override void Reset()
		{
			fsmInteractable = null;
		}

		public override void OnEnter()
		{
			if(fsmInteractable != null) fsmInteractable.isUsable = true;
			Finish();
		}

		[RequiredField]
		public FSMInteractable fsmInteractable;
	}
}

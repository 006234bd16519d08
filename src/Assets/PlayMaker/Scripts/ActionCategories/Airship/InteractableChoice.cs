/*
 * Forwards a chosen option, A, B or C, to every IFSMInteract component on a target object that
 * currently allows interaction. The target is either the FSM's owner or a specified game object,
 * depending on the owner option.
 */
using UnityEngine;
using BC;


namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Interactable Choice")]
	public class InteractableChoice : FsmStateAction
	{
		[Tooltip("The GameObject to send FSM events to.")]
		public FsmOwnerDefault gameObject;

		public EInteractOption option;
		
		public override void Reset()
		{
				
		}
		
		public override void OnEnter()
		{
			// If the resolved object is null, the component search is skipped and the action just
			// finishes.
			GameObject victim = (gameObject.OwnerOption == OwnerDefaultOption.UseOwner)? Owner : gameObject.GameObject.Value;

			if(victim != null)
			{
				IFSMInteract[] fsmInteractables = victim.GetComponents<IFSMInteract>();

				if(fsmInteractables != null)
				{
					foreach(IFSMInteract fsmInteractable in fsmInteractables)
					{
						// Components that refuse interaction are skipped, while every willing one
						// receives the same selection.
						if(fsmInteractable.CanInteract())
						{
							// Any option value other than A, B or C matches no case and makes no
							// call.
							switch(option)
							{
								case EInteractOption.A:
								{
									fsmInteractable.SelectA();
								}
								break;
								
								case EInteractOption.B:
								{
									fsmInteractable.SelectB();
								}
								break;
								
								case EInteractOption.C:
								{
									fsmInteractable.SelectC();
								}
								break;
							}
						}
					}
				}
			}
			
			Finish();
		}
	}
}

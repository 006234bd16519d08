/*
 * Sets whether the player can use the Door on the assigned GameObject, then finishes at once.
 */
using BC;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Dungeon Close Door")]
	public class DungeonSetDoorInteractable : FsmStateAction
	{
		public override void Reset()
		{
			door = null;
			interactable = false;
		}
		
		public override void OnEnter()
		{
			// A missing object, or one without a Door component, is skipped, but the action still
			// finishes.
			if (door != null)
			{
				Door doorComponent = door.GetComponent<Door>();
				if (doorComponent != null)
				{
					doorComponent.SetInteractable(interactable);
				}
			}	

			base.Finish();		
		}

		[RequiredField]
		public GameObject door;
		
		[RequiredField]
		[Tooltip("Can the player interact with the door or not?")]
		public bool interactable;
	}
}

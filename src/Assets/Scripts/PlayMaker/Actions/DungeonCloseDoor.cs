/*
 * Closes the Door component on the assigned GameObject and finishes at once; a missing object or
 * one without a Door is skipped silently.
 */
using BC;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Dungeon Close Door")]
	public class DungeonCloseDoor : FsmStateAction
	{
		public override void Reset()
		{
			door = null;
		}
		
		public override void OnEnter()
		{
			if (door != null)
			{
				Door doorComponent = door.GetComponent<Door>();
				if (doorComponent != null)
				{
					doorComponent.Close();
				}
			}	

			base.Finish();		
		}

		[RequiredField]
		[Tooltip("Door to close")]
		public GameObject door;
	}
}

/*
 * Calls Despawn on the assigned map node interactable and finishes in the same frame, without
 * waiting for the despawn to complete.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class WorldMapDespawnInteractable : FsmStateAction
	{
		[Tooltip("Map node interactable to DESPAWN.")]
        public BC.MapNodeInteractable interactable;

		public override void Reset()
		{
			this.interactable = null;
		}

		public override void OnEnter()
		{
			interactable.Despawn();
			
			Finish();
		}
	}
}

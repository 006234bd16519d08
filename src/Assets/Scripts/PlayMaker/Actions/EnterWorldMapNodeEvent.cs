/*
 * Polls every frame and finishes once the world map player's current node is the chosen
 * GameObject.
 */
using BC;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Watch for the player entering a MapNode.")]
	public class EnterWorldMapNodeEvent : FsmStateAction
	{
		public override void Reset()
		{
			nodeObject = null;
		}
		
		public override void OnUpdate()
		{
			if (WorldMapPlayer.Exists && WorldMapPlayer.Instance.currNode != null)
			{
				// An unset or empty nodeObject falls back to the FSM's owner, so the action can
				// sit directly on a node.
				GameObject check = (nodeObject != null && nodeObject.Value != null) ? nodeObject.Value : Owner;
				if (WorldMapPlayer.Instance.currNode.gameObject == check)
				{
					Finish();
				}
			}
			
			base.OnUpdate();
		}

		public FsmGameObject nodeObject;
	}
}

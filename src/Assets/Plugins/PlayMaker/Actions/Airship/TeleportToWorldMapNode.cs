/*
 * Teleports the world map player to the chosen node, optionally resets the camera, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Teleports the WorldMapPlayer to the specified map node.")]
	public class TeleportToWorldMapNode : FsmStateAction
	{
		[Tooltip("Map Node to teleport to")]
		public BC.MapNode node;
		
		[Tooltip("Reset WorldMap camera immediately instead of lerping")]
		public bool immediatelyUpdateCamera = false;
		
		public override void Reset()
		{
			this.node = null;
			this.immediatelyUpdateCamera = false;
		}
		
		public override void OnEnter()
		{
			// The node, the current world map and the player must all be present. Otherwise
			// nothing moves, but the action still finishes.
			if (node != null && BC.WorldMap.current != null && BehaviourSingleton<BC.WorldMapPlayer>.Exists) {
				BehaviourSingleton<BC.WorldMapPlayer>.Instance.TeleportToNode(node);
				if (immediatelyUpdateCamera) {
					// The reset runs after the teleport, so it uses the player's new position; it
					// passes true where WorldMapCameraReset passes false.
					BC.WorldMap.current.camera.ResetCamera(true);
				}
			}
			
			Finish();
		}
	}
}

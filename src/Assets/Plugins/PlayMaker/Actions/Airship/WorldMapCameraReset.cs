/*
 * Calls ResetCamera(false) on the world map camera when a map and camera exist, then finishes
 * without waiting.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Reset the camera centered on player.")]
	public class WorldMapCameraReset : FsmStateAction
	{
		[RequiredField]
		public Vector3 playerOffset;

		public override void OnEnter()
		{
            base.OnEnter();

			if (BC.WorldMap.current != null && BC.WorldMap.current.camera != null)
			{
                BC.WorldMap.current.camera.ResetCamera(false);
			}
            Finish();
		}
	}
}

/*
 * Tells the world map camera to track the player at playerOffset when a map and camera exist. It
 * then finishes without waiting for the camera to move.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Lerp camera to offset from player.")]
	public class WorldMapCameraOffset : FsmStateAction
	{
		[RequiredField]
		public Vector3 playerOffset;

		public override void OnEnter()
		{
            base.OnEnter();

			if (BC.WorldMap.current != null && BC.WorldMap.current.camera != null)
			{
                BC.WorldMap.current.camera.TrackOffset(playerOffset);
			}
            Finish();
		}
	}
}

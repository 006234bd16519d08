/*
 * Points the world map camera at the target for the hold time, then waits until the camera's
 * tracking state reads None. With no world map or camera it finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Lerp camera to target and hold for time.")]
	public class WorldMapCameraFocus : FsmStateAction
	{
		[RequiredField]
		public Transform targetTransform;
		
		[RequiredField]
		[Tooltip("How long in seconds to hold camera on target.")]
		public FsmFloat timeToHoldSeconds;

        public override void OnEnter()
        {
            base.OnEnter();

            if (BC.WorldMap.current == null || BC.WorldMap.current.camera == null)
            {
                Finish();
                return;
            }

            BC.WorldMap.current.camera.TargetTransform(targetTransform, timeToHoldSeconds.Value);
        }

		public override void OnUpdate()
		{
			base.OnUpdate();
			
			// Polled every frame; the action finishes on the first frame the state reads None.
			if (BC.WorldMap.current.camera.trackingState == BC.ECameraTargetState.None) {
				Finish();
			}
		}
	}
}

/*
 * Points the dungeon camera at a transform with a speed and hold time, then stays active until the
 * camera's tracking state matches the chosen state; with no dungeon camera it finishes at once.
 */
using BC;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Lerp camera to target and hold for time.")]
	public class DungeonCameraFocus : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			
			if (!DungeonCamera.Exists)
			{
				base.Finish();
			}
			else
			{
				DungeonCamera.current.TargetTransform(this.targetTransform, this.speedFactor.Value, this.timeToHoldSeconds.Value);
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			// check to see if we hit state
			if (DungeonCamera.trackingState == cameraStateToTriggerFinish)
			{
				Finish();
			}
		}

		[RequiredField]
		public Transform targetTransform;
		
		[RequiredField]
		[Tooltip("How fast to start moving camera to target.")]
		public FsmFloat speedFactor;

		[RequiredField]
		[Tooltip("How long in seconds to hold camera on target.")]
		public FsmFloat timeToHoldSeconds;
		
		/// <summary>
		/// With the default None, the action finishes as soon as the camera's tracking state reads
		/// None.
		/// </summary>
		public ECameraTargetState cameraStateToTriggerFinish = ECameraTargetState.None;
	}
}

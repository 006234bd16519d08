/*
 * Asks the dungeon camera, when one exists, to move toward targetOffset at the given speed, and
 * finishes in the same frame without waiting for the move.
 */
using BC;
using UnityEngine;


namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Lerp camera to target.")]
	public class DungeonCameraOffset : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			
			if (DungeonCamera.Exists)
			{
				DungeonCamera.Instance.TrackOffset(targetOffset, speedFactor.Value);
			}
			
			base.Finish();
		}

		[RequiredField]
		public Vector3 targetOffset;
		
		[RequiredField]
		[Tooltip("How fast to start moving camera to target.")]
		public FsmFloat speedFactor;
	}
}

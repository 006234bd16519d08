/*
 * Resets the dungeon camera if one exists and finishes in the same frame either way.
 */
using UnityEngine;

using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Reset the dungeon camera.")]
	public class DungeonCameraReset : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			if (DungeonCamera.Exists)
			{
				DungeonCamera.Instance.ResetCamera();
			}
			
			base.Finish();		
		}		
	}
}

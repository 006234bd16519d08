/*
 * Registers the debug_dungeon_camera console command, which logs the shared tracking state or
 * reports that no DungeonCamera is current.
 */
using UnityEngine;
using Tilde;

namespace BC
{
	internal class DungeonCameraConsoleCommands
	{
		[ConsoleCommand("debug_dungeon_camera", null)]
		public static void Command_Debug(string[] vals)
		{
			if (!DungeonCamera.Exists)
			{
				Debug.Log("DungeonCamera doesn't exist");
				return;
			}

			ECameraTargetState trackingState = DungeonCamera.trackingState;
			Debug.LogFormat("trackingState: {0}", trackingState.ToString());
		}
	}
}

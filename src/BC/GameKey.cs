using UnityEngine;
using Rewired;

namespace BC
{

	// This class holds all the keys available to the player for interacting with the UI.
	public class GameKey
	{
		/// <summary>
		/// Returns (-1, -1) when there is no mouse or the cursor is hidden, meaning no position.
		/// </summary>
		public static Vector2 GetCursorScreenPos(Player playerInput)
		{
			if (playerInput.controllers.hasMouse && Cursor.visible)
			{
				return playerInput.controllers.Mouse.screenPosition;
			}
			else
			{
				return new Vector2(-1f, -1f);
			}
		}

		public static bool GetDebugButtonDown(Player playerInput, int actionId)
		{
			if (!ReInput.isReady || playerInput == null || !Singleton<GlobalVars>.Instance.debugKeys)
			{
				return false;
			}
			else
			{
				// A debug action fires only while Toggle_Debug is also held.
				return playerInput.GetButtonDown(actionId) && playerInput.GetButton(RewiredConsts.Action.Toggle_Debug);
			}
		}
	}
}

using UnityEngine;
using Rewired;

namespace BC
{

	// This class holds all the keys available to the player for interacting with the UI.
	public class GameKey
	{
		// Rewired action ids of the keys
		public const int debugControl		= 4;	// Toggle Debug: held for every debug key
		public const int debugHideUI		= 7;	// Toggle UI
		public const int interact			= 8;	// Interact
		public const int dungeonMap			= 12;	// Toggle Minimap
		public const int debugTeleport		= 27;	// Debug Teleport
		public const int debugSuicide		= 28;	// Debug Kill
		public const int debugDamageLarge	= 30;	// Debug Hit Heavy
		public const int debugDamage		= 31;	// Debug Hit Light
		public const int ToggleCrumble		= 34;	// Debug Auto Walls
		public const int switchHeroPrevious	= 37;	// Prev Hero
		public const int switchHeroNext		= 38;	// Next Hero
		public const int lockDirection		= 42;	// Cursor Select
		public const int useItem1			= 84;	// Use Item
		public const int viewBuffInfo		= 93;	// Buff Info Mode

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
				return playerInput.GetButtonDown(actionId) && playerInput.GetButton(4);
			}
		}
	}
}

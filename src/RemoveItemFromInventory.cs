/*
 * Removes count copies of the item named by itemId from the player's inventory, then finishes in
 * the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Remove Item from player inventory")]
	public class RemoveItemFromInventory : FsmStateAction
	{
		[Tooltip("Item id to remove")]
		public FsmString itemId;

		[Tooltip("Number of items.")]
		public int count;

		public override void Reset()
		{
			itemId = string.Empty;
			// One copy is removed unless the count is set otherwise.
			count = 1;
		}
		
		public override void OnEnter()
		{
			GameState.Instance.inventory.RemoveItem(itemId.Value, count);
			Finish();
		}
	}
}

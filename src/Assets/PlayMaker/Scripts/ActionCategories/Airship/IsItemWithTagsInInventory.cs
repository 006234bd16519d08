/*
 * Splits a comma-separated tag string and asks the inventory whether it holds an item matching
 * those tags, then sends the found or not-found event and finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on whether or not an item with the specified tags is in player's inventory.")]
	public class IsItemWithTagsInInventory : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Comma separated list of tags to find on item.")]
		public string itemTags;

		[Tooltip("Event to send if the item is there.")]
		public FsmEvent isInInventory;

		[Tooltip("Event to send if the save flag is False.")]
		public FsmEvent isNotInInventory;
		
		public override void Reset()
		{
			itemTags = string.Empty;
			isInInventory = null;
			isNotInInventory = null;
		}
		
		public override void OnEnter()
		{
			bool isInInventory = false;
			
			// A blank tag string skips the lookup and reports the item as absent.
			if(itemTags.Blank() == false )
			{
				// The split is on commas only, with no trimming, so "a, b" yields "a" and " b"
				// with a leading space.
				string[] tags = itemTags.Split( new char[] { ',' } );

				isInInventory = GameState.Instance.inventory.HasItemWithTags(tags);
			}
			
			Fsm.Event( isInInventory ? this.isInInventory : isNotInInventory);

			Finish();
		}
	}
}

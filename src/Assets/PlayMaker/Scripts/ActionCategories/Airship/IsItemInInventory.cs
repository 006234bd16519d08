/*
 * Sends one event when the inventory contains the given quantity of an item id, as judged by the
 * inventory's ContainsItem check, and another event otherwise, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on whether or not an item is in player's inventory.")]
	public class IsItemInInventory : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The id of the Item to find.")]
		public string itemID;

		public FsmInt quantity;


		[Tooltip("Event to send if the item is there.")]
		public FsmEvent isInInventory;

		[Tooltip("Event to send if the save flag is False.")]
		public FsmEvent isNotInInventory;
		
		public override void Reset()
		{
			itemID = string.Empty;
			isInInventory = null;
			isNotInInventory = null;
		}
		
		public override void OnEnter()
		{
			bool isInInventory = false;
			
			// A blank id or a quantity below 1 skips the lookup and reports the item as absent;
			// for example, a quantity of 0 always sends the not-in-inventory event.
			if(itemID.Blank() == false && quantity.Value >= 1 )
			{
				isInInventory = Singleton<GameState>.Instance.inventory.ContainsItem(itemID, quantity.Value);
			}
			
			// The this qualifier selects the event field, because the local bool shadows it.
			Fsm.Event( isInInventory ? this.isInInventory : isNotInInventory);

			Finish();			
		}
		
		/// <summary>
		/// OnUpdate does nothing, and because OnEnter always finishes, no per-frame check takes
		/// place.
		/// </summary>
		public override void OnUpdate()
		{

		}
	}
}

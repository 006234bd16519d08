/*
 * Lets the player choose an inventory item to upgrade in the Mystery Box. The flow is an item
 * selector UI, then a confirm or cancel popup. On confirmation the item's rarity is raised by
 * levelsToIncrease, capped at maxRarityToUpgradeTo, and the item is stored in GameState. The
 * chosen item is kept in a field between the two UI callbacks, and each listener removes itself
 * when it fires.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Select item from inventory to upgrade in Mystery Box")]
	public class SelectItemForMysteryBox : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Select only items of this type.")]
		public ItemFilter itemType;

		[RequiredField]
		[Tooltip("Items above this rarity cannot be selected.")]
		public ItemRarity maxSelectable;
		
		[RequiredField]
		[Tooltip("Cap upgrade at this rarity level.")]
		public ItemRarity maxRarityToUpgradeTo;

		[RequiredField]
		[Tooltip("Number of rarity levels to increase.")]
		public int levelsToIncrease;

		public FsmEvent itemSelected;
		public FsmEvent noItemSelected;

		/// <summary>
		/// Holds the item chosen in the selector until the popup answers, and is cleared after
		/// either answer.
		/// </summary>
		private ItemInstance m_selectedItem;

		public override void Reset()
		{
			m_selectedItem = null;
			// Both defaults come from the enum's member count: with five ItemRarity members,
			// maxSelectable is cast from 3 and maxRarityToUpgradeTo from 4.
			maxSelectable = (ItemRarity)(System.Enum.GetValues(typeof(ItemRarity)).Length - 2);
			maxRarityToUpgradeTo = (ItemRarity)(System.Enum.GetValues(typeof(ItemRarity)).Length - 1);
			levelsToIncrease = 1;
		}
		
		public override void OnEnter()
		{
			UniversalItemSelectorUI.Instance.SetFilter(itemType, maxSelectable, false);
			UniversalItemSelectorUI.Instance.Show();
			// The listener stays attached until the first selection arrives.
			UniversalItemSelectorUI.Instance.onItemSelected.AddListener(OnItemSelected);
		}

		private void OnItemSelected(ItemInstance item)
		{
			// The listener is removed first, so a later selection does not run this handler again.
			UniversalItemSelectorUI.Instance.onItemSelected.RemoveListener(OnItemSelected);

			if (item != null)
			{
				m_selectedItem = item;
				
				ChoicePopupUI.Instance.Clear ();
				
				ChoicePopupUI.Instance.SetDescription(Localization.Instance.Get("Lore/MysteryBox/confirmation"));
				
				ChoicePopupUI.Instance.AddOption (Localization.Instance.Get("Menus/Confirm"), true);
				ChoicePopupUI.Instance.AddOption (Localization.Instance.Get("Menus/Cancel"), null);
				
				ChoicePopupUI.Instance.onChoiceSelected.AddListener (OnConfirmationResponse);
				
				ChoicePopupUI.Instance.Show ();
			}
			else
			{
				// A null item sends noItemSelected, if it is assigned, without showing the
				// confirmation popup.
				if (noItemSelected != null)
				{
					Fsm.Event(noItemSelected);
				}
			}
		}
		
		private void OnConfirmationResponse(object data)
		{
			ChoicePopupUI.Instance.onChoiceSelected.RemoveListener(OnConfirmationResponse);
			
			// Confirm was added with the data true and Cancel with null, so any non-null data
			// counts as confirmation.
			bool confirmed = data != null;
			
			if (confirmed)
			{
				// Example: rarity 1 plus 2 levels gives 3, which a cap of 2 reduces to 2.
				m_selectedItem.rarity = (ItemRarity)Mathf.Min((int)m_selectedItem.rarity + levelsToIncrease, (int)maxRarityToUpgradeTo);
				GameState.Instance.SetMysteryBoxItem(m_selectedItem);
				m_selectedItem = null;
				if (itemSelected != null)
				{
					Fsm.Event(itemSelected);
				}
			}
			else
			{
				m_selectedItem = null;
				if (noItemSelected != null)
				{
					Fsm.Event(noItemSelected);
				}
			}
			
			Finish();
		}
	}
}

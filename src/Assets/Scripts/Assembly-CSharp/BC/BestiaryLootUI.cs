/*
 * Shows one possible item drop: the item's name tinted by its default rarity, plus its icon.
 * Setting itemRecord stores the record, hands it straight to the icon and marks the view dirty.
 * LateUpdate then redraws the name once and clears the flag, so several assignments in one frame
 * cost a single redraw. Start draws once so the first state appears even if nothing is assigned.
 * With no record, the name shows the bestiary's hidden-value text in white.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
	/// <summary>
	/// Shows the bestiary information for a potential item drop
	/// </summary>
	public class BestiaryLootUI : UIBehaviour
	{
		/// <summary>
		/// Stays null when no child named "ItemName" exists; UpdateVisual then changes nothing.
		/// </summary>
		protected TextMeshProUGUI itemName { get; set; }
		protected ItemIconUI iconUI { get; set; }
		bool isDirty { get; set; }

		protected void SetDirty()
		{
			isDirty = true;
		}


		ItemRecord m_itemRecord;
		public ItemRecord itemRecord {
			get { return m_itemRecord; }
			set 
			{
				m_itemRecord = value;
				SetDirty();

				// The icon gets the record at once rather than in the deferred redraw; iconUI is
				// only looked up in Awake, so an earlier assignment only stores the record.
				if (iconUI != null)
					iconUI.data = m_itemRecord;
			}
		}


		protected override void Awake()
		{
			base.Awake();

			iconUI = gameObject.GetComponent<ItemIconUI>();

			var itemNameObject = this.gameObject.FindChildByName("ItemName");

			if (itemNameObject != null)
				itemName = itemNameObject.GetComponent<TextMeshProUGUI>();
		}


		protected override void Start()
		{
			base.Start();

			UpdateVisual();
		}

		void LateUpdate()
		{
			if (isDirty) {
				UpdateVisual();
				// Cleared after the redraw, so one redraw covers every change made since the last
				// frame.
				isDirty = false;
			}
		}

		protected virtual void UpdateVisual()
		{
			if (itemName != null) {

				if (m_itemRecord != null)
				{
					itemName.text = m_itemRecord.name;
					itemName.color = ItemInstance.GetRarityLevelColor(m_itemRecord.defaultRarity);
					// Rarity is only pushed to the icon when a record is present; the null branch
					// leaves the icon's rarity as it was.
					iconUI.rarity = m_itemRecord.defaultRarity;
				}
				else
				{
					itemName.text = BestiaryUIEntry.HiddenValueString;
					itemName.color = UnityEngine.Color.white;
				}

			}

		}
	}
}

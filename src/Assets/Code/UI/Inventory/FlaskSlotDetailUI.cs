/*
 * Shows one flask slot as its name in rarity color, its description and charge count, an empty
 * label, or a locked state that greys the button. Populate and PopulateLocked store the state and
 * mark it dirty, and Update redraws once. Both may run before Unity has called Awake, so each
 * calls Awake itself while m_initialized is still false.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
	public class FlaskSlotDetailUI : UIBehaviour
	{
		private static LocString emptyLocStr
		{
			get;
			set;
		}

		public ItemIconUI icon
		{
			get;
			private set;
		}

		public AirshipButton button
		{
			get;
			private set;
		}

		private GameObject chargesContainer
		{
			get;
			set;
		}

		private TextMeshProUGUI flaskName
		{
			get;
			set;
		}

		private TextMeshProUGUI flaskDesc
		{
			get;
			set;
		}

		private TextMeshProUGUI chargesText
		{
			get;
			set;
		}

		private ItemInstance m_flask;

		private bool m_initialized;

		private bool m_isDirty;

		private bool m_locked;

		/// <summary>
		/// Also pushes the state to the button's disabled look at once, without waiting for the
		/// redraw.
		/// </summary>
		private bool locked
		{
			get
			{
				return this.m_locked;
			}
			set
			{
				this.m_locked = value;
				if (this.button != null)
				{
					this.button.drawAsDisabled = this.m_locked;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			if (FlaskSlotDetailUI.emptyLocStr == null)
			{
				FlaskSlotDetailUI.emptyLocStr = new LocString("FlaskSelectUI/empty");
			}
			this.button = base.GetComponent<AirshipButton>();
			this.icon = base.GetComponent<ItemIconUI>();
			this.chargesContainer = base.gameObject.FindChildByName("Charges", true);
			this.flaskName = base.gameObject.FindChildByName("FlaskName", true).GetComponent<TextMeshProUGUI>();
			this.flaskDesc = base.gameObject.FindChildByName("FlaskDesc", true).GetComponent<TextMeshProUGUI>();
			this.chargesText = base.gameObject.FindChildByName("Quantity", true).GetComponent<TextMeshProUGUI>();
			this.m_initialized = true;
		}

		private void Update()
		{
			if (this.m_isDirty)
			{
				this.UpdateVisual();
				this.m_isDirty = false;
			}
		}

		public void PopulateLocked()
		{
			if (!this.m_initialized)
			{
				this.Awake();
			}
			// Locking an already locked slot does nothing; otherwise the stored flask is dropped.
			if (!this.locked)
			{
				this.m_flask = null;
				this.locked = true;
				this.m_isDirty = true;
			}
		}

		public void Populate(ItemInstance flask)
		{
			if (!this.m_initialized)
			{
				this.Awake();
			}
			// Any Populate unlocks the slot, even for an item that is not a flask.
			this.locked = false;
			// A non-flask item is ignored, so the previous flask stays shown; null clears both the
			// slot and the icon.
			if (flask == null || flask.record.type == ItemRecord.Type.Flask)
			{
				this.m_flask = flask;
				if (this.icon != null)
				{
					this.icon.data = this.m_flask;
				}
			}
			this.m_isDirty = true;
		}

		private void UpdateVisual()
		{
			// A locked slot leaves the texts as they were; only the button's disabled look
			// changes.
			if (!this.locked)
			{
				if (this.m_flask != null)
				{
					this.flaskName.text = this.m_flask.record.name;
					this.flaskName.color = this.m_flask.GetRarityLevelColor();
					this.flaskDesc.text = this.m_flask.BuildDescription();
					// The charge count shows only for flask types with a positive maxCharges.
					if (this.m_flask.record.maxCharges > 0)
					{
						this.chargesContainer.SetActive(true);
						this.chargesText.text = this.m_flask.charges.ToString();
					}
					else
					{
						this.chargesContainer.SetActive(false);
					}
				}
				else
				{
					this.flaskName.color = Color.white;
					this.flaskName.text = FlaskSlotDetailUI.emptyLocStr;
					this.flaskDesc.text = string.Empty;
					this.chargesContainer.SetActive(false);
				}
			}
		}
	}
}

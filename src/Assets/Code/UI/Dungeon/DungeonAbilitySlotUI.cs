/*
 * Shows one dungeon ability slot: either an unlocked ability with its name, flavor text, icon and
 * remaining charges, or a locked placeholder that states the level it needs. Callers hand data to
 * Populate, which stores it and sets a dirty flag, and LateUpdate then redraws once through
 * UpdateVisual. UpdateVisual relies on the child widgets found by name in Awake. A null record
 * hides the whole slot.
 */
using BC;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
	public class DungeonAbilitySlotUI : UIBehaviour
	{
		/// <summary>
		/// Loc strings are static, built by the first slot's Awake and then shared by every slot.
		/// </summary>
		private static LocString skillChargesLeftLocStr
		{
			get;
			set;
		}

		private static LocString abilityLvlUnlockLocStr
		{
			get;
			set;
		}

		private GameObject bg
		{
			get;
			set;
		}

		private Image demoImage
		{
			get;
			set;
		}

		private Image imageIcon
		{
			get;
			set;
		}

		private TextMeshProUGUI titleLabel
		{
			get;
			set;
		}

		private TextMeshProUGUI descLabel
		{
			get;
			set;
		}

		private TextMeshProUGUI chargesLabel
		{
			get;
			set;
		}

		private TextMeshProUGUI lockLabel
		{
			get;
			set;
		}

		/// <summary>
		/// Taken from this same GameObject and enabled only for unlocked abilities, so the new-item
		/// marker follows the ability id.
		/// </summary>
		public NewFlagVisibilityToggle newFlagToggle
		{
			get;
			private set;
		}

		private GameObject enabledContainer
		{
			get;
			set;
		}

		private GameObject disabledContainer
		{
			get;
			set;
		}

		private SkillRecord m_record;

		private bool m_unlocked;

		private int m_currentCharges;

		private int m_maxCharges;

		/// <summary>
		/// Set by Populate and cleared after LateUpdate redraws, so several Populate calls in one
		/// frame cost one redraw.
		/// </summary>
		private bool m_isDirty;

		public SkillRecord record
		{
			get
			{
				return this.m_record;
			}
		}

		protected override void Awake()
		{
			if (DungeonAbilitySlotUI.skillChargesLeftLocStr == null)
			{
				DungeonAbilitySlotUI.skillChargesLeftLocStr = new LocString("BookUI/Party/SkillChargesLeft");
			}
			if (DungeonAbilitySlotUI.abilityLvlUnlockLocStr == null)
			{
				DungeonAbilitySlotUI.abilityLvlUnlockLocStr = new LocString("BookUI/Party/UnlockAtLevel");
			}
			base.Awake();
			this.newFlagToggle = base.GetComponent<NewFlagVisibilityToggle>();
			this.bg = base.gameObject.FindChildByName("BG", true);
			this.enabledContainer = base.gameObject.FindChildByName("EnabledView", true);
			this.disabledContainer = base.gameObject.FindChildByName("DisabledView", true);
			this.demoImage = base.gameObject.FindChildByName("DemoImage", true).GetComponent<Image>();
			this.imageIcon = base.gameObject.FindChildByName("Portrait", true).GetComponent<Image>();
			this.titleLabel = base.gameObject.FindChildByName("TitleLabel", true).GetComponent<TextMeshProUGUI>();
			this.descLabel = base.gameObject.FindChildByName("DescLabel", true).GetComponent<TextMeshProUGUI>();
			this.chargesLabel = base.gameObject.FindChildByName("ChargesText", true).GetComponent<TextMeshProUGUI>();
			this.lockLabel = base.gameObject.FindChildByName("LockLabel", true).GetComponent<TextMeshProUGUI>();
		}

		public void Populate(SkillRecord record, int charges, int maxCharges, bool unlocked)
		{
			this.m_record = record;
			this.m_unlocked = unlocked;
			this.m_currentCharges = charges;
			this.m_maxCharges = maxCharges;
			this.m_isDirty = true;
			// LateUpdate does not run on an inactive GameObject, so an inactive slot is redrawn at
			// once; UpdateVisual activates it for a non-null record, and the still-set dirty flag
			// redraws it again on its next LateUpdate.
			if (!base.gameObject.activeSelf)
			{
				this.UpdateVisual();
			}
		}

		private void LateUpdate()
		{
			if (this.m_isDirty)
			{
				this.UpdateVisual();
				this.m_isDirty = false;
			}
		}

		private void UpdateVisual()
		{
			if (this.m_record != null)
			{
				base.gameObject.SetActive(true);
				if (this.m_unlocked)
				{
					this.newFlagToggle.enabled = true;
					// Keys the new-item marker by ability id under the DungeonAbility type.
					this.newFlagToggle.Set(TutorialManager.NewItemType.DungeonAbility, this.m_record.id);
					this.bg.SetActive(true);
					this.disabledContainer.SetActive(false);
					this.enabledContainer.SetActive(true);
					this.titleLabel.text = this.m_record.name;
					this.descLabel.text = this.m_record.flavorText;
					this.imageIcon.gameObject.SetActive(true);
					this.imageIcon.sprite = this.m_record.icon;
					// Format receives current then max, e.g. 2 and 3 when two of three charges are
					// left.
					this.chargesLabel.text = DungeonAbilitySlotUI.skillChargesLeftLocStr.Format(new object[]
					{
						this.m_currentCharges,
						this.m_maxCharges
					});
					this.demoImage.gameObject.SetActive(false);
				}
				else
				{
					// Locked slots turn the new-item marker off and show only the disabled view,
					// with the level taken from requiredLevel.
					this.newFlagToggle.enabled = false;
					this.bg.SetActive(false);
					this.disabledContainer.SetActive(true);
					this.enabledContainer.SetActive(false);
					this.lockLabel.text = DungeonAbilitySlotUI.abilityLvlUnlockLocStr.Format(new object[]
					{
						this.m_record.requiredLevel
					});
					this.demoImage.gameObject.SetActive(false);
				}
			}
			else
			{
				// A null record hides the slot, and LateUpdate stops with it; a later Populate
				// reaches UpdateVisual through the inactive branch above and shows it again.
				base.gameObject.SetActive(false);
			}
		}
	}
}

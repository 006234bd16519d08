/*
 * Shows one combat ability slot. Populate stores the record and unlock state, hides the slot when
 * the record is null, and sets a dirty flag so LateUpdate redraws later. OnEnable runs that redraw
 * at once if one is pending, because LateUpdate does not run while the object is inactive. An
 * unlocked slot turns on its new-item flag and button and shows the name, portrait and frame
 * sprite. A locked slot disables both and shows an unlock-level label only when there is no
 * required progression or that progression is already unlocked; otherwise the label is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
	public class CombatAbilitySlotUI : UIBehaviour
	{
		AbilityRecord m_record;
		bool m_unlocked;
		bool m_isDirty;

		public AirshipButton button { get; private set; }
		Image imageIcon { get; set; }
		Image categoryIcon { get; set; }
		TextMeshProUGUI titleLabel { get; set; }
		NewFlagVisibilityToggle newFlagToggle { get; set; }
		TextMeshProUGUI lockLabel { get; set; }
		static LocString abilityLvlUnlockLocStr { get; set; }

		public AbilityRecord record
		{
			get { return m_record; }
		}

		protected override void Awake()
		{
			if (abilityLvlUnlockLocStr == null)
			{
				abilityLvlUnlockLocStr = new LocString("BookUI/Party/UnlockAtLevel");
			}

			base.Awake();

			newFlagToggle = GetComponent<NewFlagVisibilityToggle>();
			// Each child is looked up by name, and GetComponent is called directly on the result.
			imageIcon = gameObject.FindChildByName("Portrait", true).GetComponent<Image>();
			titleLabel = gameObject.FindChildByName("Text_ActionName", true).GetComponent<TextMeshProUGUI>();
			categoryIcon = gameObject.FindChildByName("CatIcon", true).GetComponent<Image>();
			lockLabel = gameObject.FindChildByName("LockLabel", true).GetComponent<TextMeshProUGUI>();

			button = GetComponent<AirshipButton>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if(m_isDirty)
			{
				LateUpdate();
			}
		}

		public void Populate(AbilityRecord record, bool unlocked)
		{
			m_record = record;
			m_unlocked = unlocked;
			m_isDirty = true;
			gameObject.SetActive(m_record != null);
		}

		void LateUpdate()
		{
			if (m_isDirty)
			{
				UpdateVisual();
				m_isDirty = false;
			}
		}

		void UpdateVisual()
		{
			if (m_unlocked)
			{
				newFlagToggle.enabled = true;
				newFlagToggle.Set(TutorialManager.NewItemType.CombatAbility, record.id);
				button.SetUIEnabled(true);
				titleLabel.text = record.name;
				imageIcon.gameObject.SetActive(true);
				if (record.portrait != null)
				{
					imageIcon.gameObject.SetActive(true);
					imageIcon.sprite = record.portrait;
				}
				else
				{
					imageIcon.gameObject.SetActive(false);
				}

				if (record.frameSprite != null)
				{
					categoryIcon.gameObject.SetActive(true);
					categoryIcon.sprite = record.frameSprite;
				}
				else
				{
					categoryIcon.gameObject.SetActive(false);
				}
			}
			else
			{
				newFlagToggle.enabled = false;
				button.SetUIEnabled(false);
				lockLabel.text = (record.requiredProgression == null || record.requiredProgression.IsUnlocked()) ?
				                 abilityLvlUnlockLocStr.Format(record.requiredLevel) : string.Empty;
			}
		}
	}
}

/*
 * Draws one perk category tab with a background, an icon and a localized name. The tab is tinted
 * with the category's color while its button is selected and with fixed darker tones otherwise.
 * SetCategory only records the category and marks the tab dirty. The next Update sets the label
 * and icon and reapplies the tint. Selection changes from the button retint the tab at once
 * through OnSelectUpdated, without waiting for the dirty flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
    public class PerkCategoryUI : UIBehaviour
    {
        static Color DeselectedColor = "847D6AFF".ToColor();
        static Color DeselectedIconColor = "585149FF".ToColor();

        bool m_isDirty;

        public PerkRecord.PerkCategory category { get; private set; }
        public AirshipButton button { get; private set; }
        private Image icon { get; set; }
        private Image categoryBG { get; set; }
        private TextMeshProUGUI label { get; set; }

        protected override void Awake()
        {
            base.Awake();
            button = GetComponent<AirshipButton>();
            // Registered in Awake, so the tint follows every later selection change of this
            // button.
            button.onSelectUpdate.AddListener(OnSelectUpdated);

            var _entry = gameObject.FindChildByName("CategoryBG");
            if (_entry != null)
            {
                categoryBG = _entry.GetComponent<Image>();
            }

            _entry = gameObject.FindChildByName("CategoryIcon");
            if (_entry != null)
            {
                icon = _entry.GetComponent<Image>();
            }

            _entry = gameObject.FindChildByName("Text_CategoryName");
            if (_entry != null)
            {
                label = _entry.GetComponent<TextMeshProUGUI>();
            }
        }

        public void SetCategory(PerkRecord.PerkCategory _category)
        {
            category = _category;
            m_isDirty = true;
        }

        private void OnSelectUpdated()
        {
            // Background and icon share one tint when selected; when deselected, the icon gets a
            // separate, darker grey.
            if (button.selected)
            {
                var _color = BehaviourSingleton<ColorManager>.Instance.GetPerkCategoryColor(category);
                // categoryBG and icon are looked up as optional in Awake but used here without
                // checks, so the prefab needs both.
                categoryBG.color = _color;
                icon.color = _color;
            }
            else
            {
                categoryBG.color = DeselectedColor;
                icon.color = DeselectedIconColor;
            }
        }

        private void UpdateVisual()
        {
            // The localization key is built from the enum value's name appended to
            // "PerkRecord/PerkCategory/", so renaming an enum value changes the key it looks up.
            label.text = Singleton<Localization>.Instance.Get(string.Format("PerkRecord/PerkCategory/{0}", category.ToString()));
            icon.sprite = CharacterSectionPerks.perkCategorySprites[category];
            // Reapplies the tint, because the selected color depends on the category that was just
            // set.
            OnSelectUpdated();
        }

        private void Update()
        {
            if (m_isDirty)
            {
                UpdateVisual();
                m_isDirty = false;
            }
        }
    }
}

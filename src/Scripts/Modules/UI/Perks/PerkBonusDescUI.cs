/*
 * Shows one bonus-perk row with its target point cost and its description, both in one color.
 * Populate stores the perk, cost, text, color and a show-icon flag, then marks the row dirty. The
 * next LateUpdate writes the cost and text into their labels and colors them, so several Populate
 * calls in one frame draw once with the last values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
    public class PerkBonusDescUI : UIBehaviour
    {
        bool m_isDirty;
        Color m_color; 
        Color m_colorBG;
        string m_text;
        int m_cost;
        bool m_showIcon;
        PerkRecord.PerkCategory m_category;

        public PerkInstance perkInstance { get; private set; }
        /// <summary>
        /// PerksBonusUI reads this button to enable or disable the row and to forward its focus and
        /// hover.
        /// </summary>
        public AirshipButton button { get; private set; }
        private TextMeshProUGUI costLabel { get; set; }
        private TextMeshProUGUI descLabel { get; set; }
        private Image maxIcon { get; set; }
        private Image activeBacking { get; set; }

        /// <summary>
        /// Children are found by name; costLabel and descLabel are used later without checks, so
        /// the prefab needs both.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            button = GetComponent<AirshipButton>();
            var _entry = gameObject.FindChildByName("PBonus_TargetPoints");
            if (_entry != null)
            {
                costLabel = _entry.GetComponent<TextMeshProUGUI>();
            }

            _entry = gameObject.FindChildByName("PBonus_PerkDescription");
            if (_entry != null)
            {
                descLabel = _entry.GetComponent<TextMeshProUGUI>();
            }

            _entry = gameObject.FindChildByName("PBonus_FullPerkIcon");
            if (_entry != null)
            {
                maxIcon = _entry.GetComponent<Image>();
            }

            _entry = gameObject.FindChildByName("BGcomplete");
            if(_entry != null)
            {
                activeBacking = _entry.GetComponent<Image>();
            }
        }

        public void Populate(PerkInstance perk, int cost, string desc, bool showIcon, Color color)
        {
            // Kept so code holding the row, such as handlers of PerksBonusUI's focus and hover
            // events, can reach the perk it shows.
            perkInstance = perk;
            m_color = color;
            m_text = desc;
            m_cost = cost;

            m_showIcon = showIcon;
            // Drawing waits for LateUpdate, so a caller may populate and enable the row in any
            // order within the frame.
            m_isDirty = true;
        }

        private void UpdateVisual()
        {
            // The cost is shown as a plain integer, the same value PerksBonusUI uses to place the
            // row's tick.
            costLabel.text = m_cost.ToString();
            descLabel.text = m_text;
            // Both labels share one color; PerksBonusUI passes white for active perks and its
            // locked tint otherwise.
            costLabel.color = m_color;
            descLabel.color = m_color;
        }

        private void LateUpdate()
        {
            if (m_isDirty)
            {
                UpdateVisual();
                m_isDirty = false;
            }
        }
    }
}

/*
 * Sets up one filter tab: Init gets or adds the tab's AirshipButton and writes the filter's
 * localized name into a child text label, and selected then reads and writes that button's
 * selection state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
    /// <summary>
    /// One filter tab of ItemFiltersUI: the item filter it stands for, its button, and its label showing the
    /// localized name of the filter.
    /// </summary>
    public class ItemFilterButtonUI : UIBehaviour
    {
        [SerializeField]
        ItemFilter m_filterType = ItemFilter.AllItems;

        public ItemFilter filterType
        {
            get { return m_filterType; }
        }

        public AirshipButton button { get; private set; }

        TextMeshProUGUI label { get; set; }

        public bool selected
        {
            // Reads false, and writes are dropped, until Init has found or added the button.
            get { return button != null && button.selected; }
            set
            {
                if (button != null)
                {
                    button.selected = value;
                }
            }
        }

        public void Init()
        {
            button = GetComponent<AirshipButton>();
            // An object without an AirshipButton gets one added, so button is never null once Init
            // has run.
            if (button == null)
            {
                button = gameObject.AddComponent<AirshipButton>();
            }

            GameObject go = gameObject.FindChildByName("Label", true);
            if (go != null)
            {
                label = go.GetComponent<TextMeshProUGUI>();
            }

            if (label != null)
            {
                label.text = ItemFiltersUI.GetLocalizedNameForFilterType(m_filterType);
            }
        }
    }
}

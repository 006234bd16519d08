/*
 * Shows a buff icon through a dirty flag. The record and quantity setters mark the flag only when
 * the value changes, and Update redraws at most once a frame while it is set. Awake finds the
 * child image and text and draws once straight away.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BC
{
    /// <summary>
    /// One buff icon on a fighter's UI: shows the icon of the buff record set on it and, when the same
    /// icon is attached more than once, the number of stacks. With no record it shows nothing.
    /// </summary>
    public class BuffUI : MonoBehaviour
    {
        CombatBuffRecord m_record;
        int m_quantity;
        bool m_isDirty = true;

        Image iconImage { get; set; }
        TextMeshProUGUI quantityText { get; set; }

        public CombatBuffRecord record
        {
            get { return m_record; }
            set
            {
                if (m_record != value)
                {
                    m_record = value;
                    m_isDirty = true;
                }
            }
        }

        public int quantity
        {
            get { return m_quantity; }
            set
            {
                if (m_quantity != value)
                {
                    m_quantity = value;
                    m_isDirty = true;
                }
            }
        }

        void Awake()
        {
            GameObject go = gameObject.FindChildByName("BuffIcon", true);
            // Without a "BuffIcon" child, the Image on this object itself is used.
            iconImage = go != null ? go.GetComponent<Image>() : GetComponent<Image>();

            go = gameObject.FindChildByName("BuffQuantity", true);
            if (go != null)
            {
                quantityText = go.GetComponent<TextMeshProUGUI>();
            }

            UpdateVisual();
        }

        void Update()
        {
            if (m_isDirty)
            {
                UpdateVisual();
            }
        }

        void UpdateVisual()
        {
            // Cleared first, so a setter called after this point schedules a fresh redraw.
            m_isDirty = false;

            bool shown = m_record != null;

            if (iconImage != null)
            {
                iconImage.sprite = shown ? m_record.icon : null;
                // The image is disabled rather than only given a null sprite, so an empty slot
                // draws nothing.
                iconImage.enabled = shown;
            }

            if (quantityText != null)
            {
                // Stacks show only above 1. Quantity 2 shows "2", while 1 or 0 deactivates the
                // text object.
                bool showQuantity = shown && m_quantity > 1;
                quantityText.text = showQuantity ? m_quantity.ToString() : string.Empty;
                quantityText.gameObject.SetActive(showQuantity);
            }
        }
    }
}

/*
 * Shows one journal objective row with a state icon, a description and a separator. Awake finds
 * the child objects by name. Populate only stores the record and its flags and marks the row
 * dirty. The next LateUpdate then redraws the row once, so several Populate calls in one frame
 * cost one redraw, and the last call wins.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace BC
{
    public class ObjectiveEntryUI : UIBehaviour
    {
        ObjectiveRecord m_record;

        /// <summary>
        /// Completed objectives are shown in half-intensity grey, so they read as done next to the
        /// white open ones.
        /// </summary>
        static Color completedColor = new Color(0.5f, 0.5f, 0.5f, 1);
        static Color uncompletedColor = Color.white;

        bool m_isDirty;
        bool m_completed;
        bool m_lastEntry;

        public ObjectiveRecord record { get { return m_record; } }

        TextMeshProUGUI label { get; set; }

        GameObject separator { get; set; }

        Image icon { get; set; }

        protected override void Awake()
        {
            base.Awake();

            var _entry = gameObject.FindChildByName("ObjectiveStateIcon");
            if (_entry != null)
            {
                icon = _entry.GetComponent<Image>();
            }

            _entry = gameObject.FindChildByName("ObjectiveText");
            if (_entry != null)
            {
                label = _entry.GetComponent<TextMeshProUGUI>();
            }

            separator = gameObject.FindChildByName("Separator");
        }

        public void Populate(ObjectiveRecord objective, bool completed, bool lastEntry)
        {
            m_record = objective;
            m_completed = completed;
            m_lastEntry = lastEntry;
            m_isDirty = true;
        }

        private void UpdateVisual()
        {
            // Icon and label are used without null checks, so the row prefab needs both children;
            // only the separator is optional.
            icon.sprite = m_completed ? JournalUI.completedSprite : JournalUI.uncompletedSprite;
            label.text = m_record.description;
            label.color = m_completed ? completedColor : uncompletedColor;
            if (separator != null)
            {
                // The separator is hidden on the last row, so no line trails the end of the list.
                separator.SetActive(!m_lastEntry);
            }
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

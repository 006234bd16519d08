/*
 * Shows one labelled tick on a progress bar. Awake finds a child text label named Description and
 * a marker image named Marker; either may be missing and is then skipped. Set stores a text and
 * color and marks the tick dirty, and LateUpdate applies them to both children.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
    public class ProgressBarTickUI : UIBehaviour 
    {
        string m_text;
        Color m_color;

        bool isDirty { get; set; }
        TextMeshProUGUI label { get; set; }
        Image marker { get; set; }

        protected override void Awake()
        {
            base.Awake();

            GameObject tempObject = this.gameObject.FindChildByName("Description", true);
            if (tempObject != null)
            {
                label = tempObject.GetComponent<TextMeshProUGUI>();
            }
            tempObject = this.gameObject.FindChildByName("Marker", true);
            if (tempObject != null)
            {
                marker = tempObject.GetComponent<Image>();
            }
        }

        public void Set(string text, Color color)
        {
            m_text = text;
            m_color = color;
            isDirty = true;
        }

        void UpdateVisual()
        {
            if (label != null)
            {
                label.text = m_text;
                label.color = m_color;
            }
            if (marker != null)
            {
                marker.color = m_color;
            }
        }

        private void LateUpdate()
        {
            // Set may run several times in one frame, but the children are written only once per
            // frame, with the last values stored.
            if (isDirty)
            {
                UpdateVisual();
                isDirty = false;
            }
        }

    }

}

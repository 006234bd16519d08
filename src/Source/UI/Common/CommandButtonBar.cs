namespace BC
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    // This is a list items with custom UI for bottom commands like "Back" and "Buy".
    public class CommandButtonBar : UIBehaviour
    {
        private AirshipButtonGroup buttonGroup
        {
            get;
            set;
        }

        private List<AirshipButton> buttons
        {
            get;
            set;
        }

        /// <summary>
        /// Next pooled button to reuse. Buttons are never destroyed, only hidden and re-added.
        /// </summary>
        private int m_currentButtonIndex;

        protected override void Awake()
        {
            base.Awake();

            buttons = new List<AirshipButton>();

            buttonGroup = GetComponent<AirshipButtonGroup>();
        }

        /// <summary>
        /// Listeners are stripped so reused buttons do not fire callbacks from earlier options.
        /// </summary>
        public void Clear()
        {
            foreach (AirshipButton button in buttons)
            {
                button.gameObject.SetActive(false);
                button.onSelected.RemoveAllListeners();
            }

            // Start over from the first one.
            m_currentButtonIndex = 0;
        }

        public void AddOption(int actionId, string commandLocId, UnityAction callback, bool disable = false)
        {
            // The pool grows only when more options are added than it has ever held.
            if (buttons.Count <= m_currentButtonIndex)
            {
                // Create a new button
                AirshipButton obj = buttonGroup.AddButton(null);
                // Not focusable, so these buttons are not reached by moving focus.
                obj.focusable = false;

                buttons.Add(obj);
            }

            AirshipButton btn = buttons[m_currentButtonIndex++];
            btn.gameObject.SetActive(true);
            btn.onSelected.AddListener(callback);
            btn.onSelected.AddListener(() =>
            {
                // Clicking on these menu items "unlocks", let's ensure they're always locked to avoid confusion.
                btn.selected = false;
            });

            // Set the up right control.
            GameObject dynamicIcon = btn.gameObject.FindChildByName("ButtonDynamicIcon");
            // The button must have ButtonDynamicIcon and Text children.
            AirshipUIControlArtToggle artToggle = dynamicIcon.GetComponent<AirshipUIControlArtToggle>();
            artToggle.Set(actionId);

            GameObject text = btn.gameObject.FindChildByName("Text");
            TextUIHelper label = text.GetComponent<TextUIHelper>();
            label.key = commandLocId;
            
            // Set on every call because a pooled button keeps its previous enabled state.
            btn.SetUIEnabled(!disable);
        }
    }

}

/*
 * Plays UI sounds for a sibling focusable item, at most one per frame. Value changes, focus and
 * hover events queue a category. When several arrive before an Update, the category with the
 * highest value wins, and Update plays its configured clip name and empties the queue. Disabling
 * drops the queued sound. ClearSoundForFrame also suppresses anything queued until the next
 * Update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BC
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Airship/AirshipUISounds")]
    public class AirshipUISounds : UIBehaviour {
        
        /// <summary>
        /// Highest category requested since the last Update; None means nothing is pending.
        /// </summary>
        AirshipUISoundCategory m_queuedSound;
		bool m_suppressForFrame = false;
        AirshipUIFocusableItem airshipInputComponent { get; set; }
        
        [SerializeField]
        string m_highlightedSound = "mouse_over";
        [SerializeField]
        string m_focusedSound = "mouse_over";
        [SerializeField]
        string m_selectedSound = "button_main";
        [SerializeField]
        string m_cancelSound = "error";
        
        protected override void Awake() {
            base.Awake();
			// Needs a sibling AirshipUIFocusableItem; without one GetComponent returns null and
			// the listener calls below throw.
			airshipInputComponent = GetComponent<AirshipUIFocusableItem>();

			airshipInputComponent.onValueUpdateViaClick.AddListener(PlayValueChangeSound);
			airshipInputComponent.onValueUpdateViaJoypad.AddListener(PlayValueChangeSound);
			airshipInputComponent.onFocused.AddListener(PlayFocusedSound);
			airshipInputComponent.onHovering.AddListener(PlayHighlightSound);
            
        }

		protected override void OnDisable() {
			base.OnDisable();
            m_queuedSound = AirshipUISoundCategory.None;
		}
        public void PlayValueChangeSound() {
            QueueUISound(AirshipUISoundCategory.Value);
        }

        public void PlayFocusedSound() {
            QueueUISound(AirshipUISoundCategory.Focus);
        }

        public void PlayHighlightSound() {
            QueueUISound(AirshipUISoundCategory.Highlight);
            
        }

        public void PlayCancelSound() {
            // Cancel has the highest value, so it beats every other sound queued in the same
            // frame.
            QueueUISound(AirshipUISoundCategory.Cancel);
        }

		public void ClearSoundForFrame()
		{
			m_queuedSound = AirshipUISoundCategory.None;
			// Lasts until the next Update, which plays nothing and resets the flag; sounds queued
			// after this call are dropped as well.
			m_suppressForFrame = true;
		}

        void QueueUISound(AirshipUISoundCategory type) {
            // Enum order is the priority: Highlight then Value leaves Value, and Value then
            // Highlight still leaves Value. Requests are ignored while the item is disabled.
            if (m_queuedSound < type && airshipInputComponent.IsUIEnabled())
            {
                m_queuedSound = type;
            }
        }
        
        void Update() {
            
            if (m_queuedSound != AirshipUISoundCategory.None && !m_suppressForFrame)
            {
                string soundName = null;
                switch (m_queuedSound)
                {
                    case AirshipUISoundCategory.Focus:
                        soundName = m_focusedSound;
                        break;
                    case AirshipUISoundCategory.Highlight:
                        soundName = m_highlightedSound;
                        break;
                    
                    case AirshipUISoundCategory.Value:
                        soundName = m_selectedSound;
                        break;
                    case AirshipUISoundCategory.Cancel:
                        soundName = m_cancelSound;
                        break;

                }

                
                
                // Enabled is checked again at play time, and a null or empty clip name plays
                // nothing.
                if (airshipInputComponent.IsUIEnabled() && !string.IsNullOrEmpty(soundName)) 
                {
                    airshipInputComponent.PlaySound(soundName);
                }
            }
            // Queue and suppression reset every frame, whether or not a sound played.
            m_queuedSound = AirshipUISoundCategory.None;
			m_suppressForFrame = false;
        }  
        /// <summary>
        /// The numeric values are the priority QueueUISound compares; None must stay lowest.
        /// </summary>
        enum AirshipUISoundCategory 
        {
            None = 0,

            Highlight = 1,
            Focus = 2,
            Value = 3,
            Cancel = 4
        }  
    }

}

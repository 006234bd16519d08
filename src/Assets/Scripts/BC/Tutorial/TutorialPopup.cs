/*
 * A single tutorial popup with an optional header and image, body text and an OK button.
 * ShowTutorial activates it, localizes the texts and takes UI focus. While it is active, Update
 * suppresses the pause menu and other input schemes and keeps pulling focus to the OK button. OK
 * raises onOKSelected, and Hide deactivates the object.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
    public class TutorialPopup : UIBehaviour
    {
        #region Variables

        [SerializeField]
        protected GameObject m_headerContainer;

        [SerializeField]
        protected TextMeshProUGUI m_header;

        [SerializeField]
        protected Image m_image;

        [SerializeField]
        protected TextMeshProUGUI m_body;

        [SerializeField]
        protected AirshipButton m_okButton;
        #endregion

        #region Properties

        /// <summary>
        /// Raised on each OK press. The popup does not hide itself, so a listener must do that.
        /// </summary>
        [HideInInspector]
        public UnityEngine.Events.UnityEvent onOKSelected = new UnityEngine.Events.UnityEvent();

        protected AirshipUIRoot uiRoot { get; set; }

        #endregion Properties

        #region Unity Calls

        protected override void Awake()
        {
            base.Awake();

            uiRoot = GetComponent<AirshipUIRoot>();
            uiRoot.AddInputCallback(3, UIKeyState.Pressed, DisablePause);
            uiRoot.AddInputCallback(25, UIKeyState.Pressed, DisablePause);

            m_okButton.onSelected.AddListener(OnOK);
        }

        /// <summary>
        /// Runs every frame while active, so the suppression lasts only as long as the popup is
        /// visible. Focus is not taken while the debug menu or a PopUpManager popup is shown.
        /// </summary>
        private void Update()
        {
            Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();
            Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 5);

            if (!UIBehaviourSingleton<AirshipDebugMenu>.Instance.isVisible && 
                !UIBehaviourSingleton<PopUpManager>.Instance.IsShown() && 
                !m_okButton.IsFocused())
            {
                m_okButton.TakeFocus();
            }
        }
        #endregion Unity Calls

        #region Misc Functions

        public bool IsShown()
        {
            return gameObject.activeSelf;
        }

        private void DisablePause()
        {

        }

        private void OnOK()
        {
            m_okButton.selected = false;
            onOKSelected.Invoke();
        }

        public void ShowTutorial(string header, string body, Sprite image)
        {
            gameObject.SetActive(true);

            string locTag;
            string localizedString;

            if (!string.IsNullOrEmpty(header))
            {
                // The trimmed header is the localization tag. A blank lookup falls back to the raw
                // header, and trailing whitespace is then removed.
                locTag = header.Trim();
                localizedString = Singleton<Localization>.Instance.Get(locTag);
                if (localizedString.Blank())
                {
                    localizedString = header;
                }
                localizedString = localizedString.TrimEnd();
                m_header.text = localizedString;
                m_headerContainer.gameObject.SetActive(true);
            }
            else
            {
                // A null or empty header hides the whole header container.
                m_headerContainer.gameObject.SetActive(false);
            }

            locTag = body.Trim();
            localizedString = Singleton<Localization>.Instance.Get(locTag);
            if (localizedString.Blank())
            {
                localizedString = body;
            }
            localizedString = localizedString.TrimEnd();
            m_body.text = localizedString;

            m_image.sprite = image;
            m_image.preserveAspect = true;
            // A null image hides the image object.
            m_image.gameObject.SetActive(image != null);

            uiRoot.TakeFocus();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        #endregion
    }
}

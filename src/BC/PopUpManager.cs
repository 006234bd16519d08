/*
 * Shows modal pop-ups one at a time and queues the rest in the order they are requested, from the
 * many Show… overloads that build a PopUpInstance and pass it on to ShowPopup. A normal request is
 * added to the queue and wakes the object; a forced request closes or cancels the current pop-up
 * and shows the new one at once. Update moves through a Hidden → Shown → Hiding cycle. In Shown it
 * runs any cancel countdown and holds input and focus, Hiding waits a fixed delay in unscaled
 * time, and Hidden either takes the next queued pop-up or deactivates the object. A button press
 * or a cancel reads the callback before closing, because closing clears m_currentPopup, and only
 * runs the callback afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using TMPro;

namespace BC
{
    public class PopUpManager : UIBehaviourSingleton<PopUpManager>
    {
        const string okLocId = "Menus/OK";
        const string yesLocId = "Menus/Yes";
        const string noLocId = "Menus/No";

        /// <summary>
        /// Static and built once in Awake, so every instance shares one formatter for the countdown
        /// line.
        /// </summary>
        private static LocString cancelTimeLocStr { get; set; }

        /// <summary>
        /// A first-in-first-out queue; entries are taken from index 0 only while the state is
        /// Hidden.
        /// </summary>
        private List<PopUpInstance> queuedPopups { get; set; }

        [SerializeField]
        private TextMeshProUGUI m_title = null;
        [SerializeField]
        private TextMeshProUGUI m_body = null;
        [SerializeField]
        private TextMeshProUGUI m_body2 = null;
        [SerializeField]
        private GameObject m_scrollableLabelObject = null;
        [SerializeField]
        private AirshipButtonGroup m_buttons = null;

        private Animator animator { get; set; }

        private AirshipUIRoot uiRoot { get; set; }

        private PopUpInstance m_currentPopup;

        private AirshipUIScrollableBox scrollableLabelBox { get; set; }
        private TextMeshProUGUI scrollableLabelText { get; set; }

        private enum PopUpState
        {
            Shown,
            Hidden,
            Hiding
        }
        /// <summary>
        /// Starts Hidden so that the first Update after activation can take a queued pop-up right
        /// away.
        /// </summary>
        private PopUpState m_state = PopUpState.Hidden;
        protected float m_hidingTime;
        /// <summary>
        /// Fixed time, in unscaled seconds, that Hiding waits before the next pop-up may appear; it
        /// is a timer, not a callback from the animation.
        /// </summary>
        protected float m_waitForHideSeconds = .3f;
        /// <summary>
        /// Holds -1 when the pop-up has no countdown; otherwise the seconds left, shown in m_body2.
        /// </summary>
        protected float m_currentCountdownTime;

        protected override void Awake()
        {
            base.Awake();

            PopUpManager.RegisterSingletonInstance(this);

            if (cancelTimeLocStr == null)
            {
                cancelTimeLocStr = new LocString("PopUp/cancelTime");
            }

            uiRoot = GetComponent<AirshipUIRoot>();

            animator = gameObject.GetComponent<Animator>();
            queuedPopups = new List<PopUpInstance>();

            scrollableLabelBox = m_scrollableLabelObject.FindChildByName("ScrollableLabel_Body", true).GetComponent<AirshipUIScrollableBox>();
            scrollableLabelText = m_scrollableLabelObject.FindChildByName("TextMeshPro_ScrollableLabel", true).GetComponent<TextMeshProUGUI>();

            // Back/cancel input on the button group runs OnCancelPopup, which does nothing unless
            // the current pop-up has an onCancel.
            m_buttons.AddInputCallback(3, UIKeyState.Pressed, new UnityAction(OnCancelPopup));

            PopUpManager mgr = UIBehaviourSingleton<PopUpManager>.Instance;
        }

        protected override void Start()
        {
            base.Start();
            // Starts inactive so Update does not run until QueuePopUp or ShowPopupInternal turns
            // the object on.
            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            PopUpManager.DeregisterSingletonInstance(this);
            base.OnDestroy();
        }

        public bool IsShown()
        {
            // Queued pop-ups count as shown even while nothing is on screen, for example during
            // Hiding.
            return m_state == PopUpState.Shown || queuedPopups.Count > 0;
        }

        public void ShowPopup(PopUpInstance popUp, bool force = false)
        {
            // A forced pop-up skips the queue. Whatever is already queued stays queued and appears
            // after the forced one closes.
            if (force)
            {
                // IsShown can be true only because of the queue; then m_currentPopup is null,
                // OnCancelPopup is not chosen, and CloseCurrentPopup returns because the state is
                // not Shown.
                if (IsShown())
                {
                    //assumption is that yes/no popup has an oncancel
                    if (m_currentPopup != null && m_currentPopup.onCancel != null)
                    {
                        // Closing through cancel runs the current pop-up's onCancel, so a yes/no
                        // pop-up that is replaced still reports "no" to its caller.
                        OnCancelPopup();
                    }
                    else
                    {
                        CloseCurrentPopup();
                    }
                }
                // CloseCurrentPopup has just set Hiding, and this call sets Shown again at once,
                // so the hide delay is skipped.
                ShowPopupInternal(popUp);
            }
            else
            {
                QueuePopUp(popUp);
            }
        }

        public void ShowYesNoPopup(string title, string body, UnityAction yesCallback, UnityAction noCallBack, bool force = false)
        {
            PopUpInstance popUp = CreatePopUpInstance(title, body);
            popUp.AddButton(yesLocId, yesCallback);
            popUp.AddButton(noLocId, noCallBack);

            // Back or a countdown running out counts as pressing "no".
            popUp.onCancel = noCallBack;
            ShowPopup(popUp, force);
        }

        public void ShowYesNoCountdownPopup(string title, string body, float timeToCancel, UnityAction yesCallback, UnityAction noCallBack, bool force = false)
        {
            PopUpInstance popUp = CreatePopUpInstance(title, body);
            popUp.AddButton(yesLocId, yesCallback);
            popUp.AddButton(noLocId, noCallBack);

            popUp.onCancel = noCallBack;

            // The -1 sentinel that ShowPopupInternal checks is replaced here by a real countdown
            // length.
            popUp.SetCancelCountdown(timeToCancel);

            ShowPopup(popUp, force);
        }

        /// <summary>
        /// A popup without buttons that cancels itself (calling cancelCallback) when the countdown runs out or on back.
        /// </summary>
        public void ShowCountdownPopup(string title, string body, float timeToCancel, UnityAction cancelCallback, bool force = false)
        {
            PopUpInstance popUp = CreatePopUpInstance(title, body);
            popUp.onCancel = cancelCallback;
            // With no buttons added, the pop-up can close only through onCancel, from back input
            // or the countdown reaching zero.
            popUp.SetCancelCountdown(timeToCancel);

            ShowPopup(popUp, force);
        }

        public void ShowOKPopup(string title, string body, bool force = false)
        {
            PopUpInstance popUp = CreatePopUpInstance(title, body);
            // A null callback still adds a button; OnButtonSelected then only closes the pop-up.
            popUp.AddButton(okLocId, null);

            ShowPopup(popUp, force);
        }

        public void ShowOKPopup(string title, string body, UnityAction okCallback, bool force = false)
        {
            PopUpInstance popUp = CreatePopUpInstance(title, body);
            popUp.AddButton(okLocId, okCallback);

            ShowPopup(popUp, force);
        }

        public void ShowPopup(string title, string body, bool force = false)
        {
            ShowPopup(CreatePopUpInstance(title, body), force);
        }

        public void ShowPopup(string title, string body, string optionText1, UnityAction callback1, bool force = false)
        {
            ShowPopup(CreatePopUpInstance(title, body, optionText1, callback1), force);
        }

        public void ShowPopup(string title, string body, string optionText1, UnityAction callback1, string optionText2, UnityAction callback2, bool force = false)
        {
            ShowPopup(CreatePopUpInstance(title, body, optionText1, callback1, optionText2, callback2), force);
        }

        public void ShowPopup(string title, string body, string optionText1, UnityAction callback1, string optionText2, UnityAction callback2, string optionText3, UnityAction callback3, bool force = false)
        {
            ShowPopup(CreatePopUpInstance(title, body, optionText1, callback1, optionText2, callback2, optionText3, callback3), force);
        }

        /// <summary>
        /// Queues a popup with a scrollable body and a single OK button.
        /// </summary>
        public void ShowScrollableOKPopup(string title, string body)
        {
            PopUpInstance newPopUp = new PopUpInstance();
            newPopUp.titleText = title;
            // The text goes into scrollableBody and bodyText stays empty, so ShowPopupInternal
            // hides m_body and shows the scrollable box.
            newPopUp.scrollableBody = body;

            newPopUp.AddButton(okLocId, null);
            ShowPopup(newPopUp, false);
        }

        protected PopUpInstance CreatePopUpInstance(string title, string body)
        {
            PopUpInstance newPopup = new PopUpInstance();
            newPopup.titleText = title;
            newPopup.bodyText = body;

            return newPopup;
        }

        /// <summary>
        /// Each larger overload calls the next smaller one, so button order matches argument order
        /// and the button indexes run 0, 1, 2.
        /// </summary>
        protected PopUpInstance CreatePopUpInstance(string title, string body, string optionLocId1, UnityAction callback1)
        {
            PopUpInstance newPopup = CreatePopUpInstance(title, body);
            newPopup.AddButton(optionLocId1, callback1);

            return newPopup;
        }

        protected PopUpInstance CreatePopUpInstance(string title, string body, string optionLocId1, UnityAction callback1, string optionLocId2, UnityAction callback2)
        {
            PopUpInstance newPopup = CreatePopUpInstance(title, body, optionLocId1, callback1);
            newPopup.AddButton(optionLocId2, callback2);

            return newPopup;
        }

        protected PopUpInstance CreatePopUpInstance(string title, string body, string optionText1, UnityAction callback1, string optionLocId2, UnityAction callback2, string optionLocId3, UnityAction callback3)
        {
            PopUpInstance newPopup = CreatePopUpInstance(title, body, optionText1, callback1, optionLocId2, callback2);
            newPopup.AddButton(optionLocId3, callback3);

            return newPopup;
        }

        private void QueuePopUp(PopUpInstance popUp)
        {
            queuedPopups.Add(popUp);
            // Reactivating the object restarts Update, whose Hidden branch then shows the queued
            // pop-up.
            gameObject.SetActive(true);
        }

        private void OnButtonSelected(int buttonIndex)
        {
            if (m_currentPopup != null)
            {
                // The callback is read first because CloseCurrentPopup sets m_currentPopup to
                // null. It runs after closing, so if it queues another pop-up, that one appears
                // after the hide delay.
                UnityAction callback = m_currentPopup.callbacks[buttonIndex];
                CloseCurrentPopup();
                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Fills every widget from the instance. Each text is passed through Localization as a key.
        /// If the lookup comes back empty, the raw string is shown, with a red marker added unless
        /// hideLocWarnings is set.
        /// </summary>
        private void ShowPopupInternal(PopUpInstance popup)
        {
            m_currentPopup = popup;

            if (m_currentPopup != null)
            {
                gameObject.SetActive(true);

                // If in-game localisation is not active and is not hidden then use colour code underley to indicate problem
                string titleText = Singleton<Localization>.Instance.Get(m_currentPopup.titleText);
                if (string.IsNullOrEmpty(titleText))
                {
                    // Example: the key "Menus/OK" with no entry shows as "Menus/OK" on one line
                    // and the red "=== LOCALIZE THIS ===" on the next.
                    titleText = GlobalVars.Instance.hideLocWarnings ? m_currentPopup.titleText : m_currentPopup.titleText + "\n<color=red>=== LOCALIZE THIS ===</color>";
                }

                m_title.text = titleText;

                if (!string.IsNullOrEmpty(m_currentPopup.bodyText))
                {
                    // If in-game localisation is not active and is not hidden then use colour code underley to indicate problem
                    string bodyextText = Singleton<Localization>.Instance.Get(m_currentPopup.bodyText);
                    if (string.IsNullOrEmpty(bodyextText))
                    {
                        bodyextText = GlobalVars.Instance.hideLocWarnings ? m_currentPopup.bodyText : m_currentPopup.bodyText + "\n<color=red>=== LOCALIZE THIS ===</color>";
                    }

                    m_body.gameObject.SetActive(true);
                    m_body.text = bodyextText;
                }
                else
                {
                    m_body.gameObject.SetActive(false);
                }

                if (!string.IsNullOrEmpty(m_currentPopup.scrollableBody))
                {
                    string scrollBodyText = Singleton<Localization>.Instance.Get(m_currentPopup.scrollableBody);
                    if (string.IsNullOrEmpty(scrollBodyText))
                    {
                        scrollBodyText = GlobalVars.Instance.hideLocWarnings ? m_currentPopup.scrollableBody : m_currentPopup.scrollableBody + "\n<color=red>=== LOCALIZE THIS ===</color>";
                    }

                    m_scrollableLabelObject.SetActive(true);
                    scrollableLabelText.text = scrollBodyText;
                }
                else
                {
                    m_scrollableLabelObject.SetActive(false);
                }

                // m_body2 is hidden first so that a pop-up without a countdown does not keep the
                // previous pop-up's countdown line.
                m_body2.gameObject.SetActive(false);
                m_currentCountdownTime = m_currentPopup.timeToCountdown;
                if (m_currentCountdownTime != -1.0f)
                {
                    m_body2.gameObject.SetActive(true);
                    m_body2.text = cancelTimeLocStr.Format(m_currentCountdownTime);
                }

                // Buttons are rebuilt for each pop-up, so listeners from the previous pop-up are
                // not carried over.
                m_buttons.Clear();
                for (int i = 0; i < m_currentPopup.buttonLabels.Count; i++)
                {
                    // A copy is needed because the lambda captures the variable. Capturing i
                    // itself would give every button the final loop value, which equals
                    // buttonLabels.Count.
                    int index = i;
                    var btn = m_buttons.AddButton(null);
                    var objBtnText = btn.gameObject.FindChildByName("PopUpButtonText", true);
                    var btnText = objBtnText.GetComponent<TextMeshProUGUI>();

                    // If in-game localisation is not active and is not hidden then use colour code underley to indicate problem
                    string btnLabelText = Singleton<Localization>.Instance.Get(m_currentPopup.buttonLabels[i]);
                    if (string.IsNullOrEmpty(btnLabelText))
                    {
                        btnLabelText = GlobalVars.Instance.hideLocWarnings ? m_currentPopup.buttonLabels[i] : m_currentPopup.buttonLabels[i] + "\n<color=red>=== LOCALIZE THIS ===</color>";
                    }

                    btnText.text = btnLabelText;
                    btn.onSelected.AddListener(() => { OnButtonSelected(index); });
                }

                // If the index has no matching button (GetChildByIndex returns null), focus goes
                // to the whole group instead.
                var defaultButton = m_buttons.GetChildByIndex(m_currentPopup.defaultButtonIndex);
                if (defaultButton != null)
                {
                    defaultButton.TakeFocus();
                }
                else
                { 
                    m_buttons.TakeFocus();
                }

                m_state = PopUpState.Shown;
                // The "Show" animator flag is the only visual switch; CloseCurrentPopup clears it.
                animator.SetBool("Show", true);
            }
        }

        public void CloseCurrentPopup()
        {
            // Calls made while Hiding or Hidden do nothing, so closing twice in a row does not
            // restart the hide timer.
            if (m_state == PopUpState.Shown)
            {
                m_state = PopUpState.Hiding;
                m_currentPopup = null;
                // Unscaled time keeps the hide delay running while Time.timeScale is zero.
                m_hidingTime = Time.unscaledTime;
                animator.SetBool("Show", false);
            }
        }

        private bool SanityCheckHidingAnimation()
        {
            // True once more than m_waitForHideSeconds has passed since the close; with 0.3, a
            // close at 10.0 s ends Hiding on the first frame after 10.3 s.
            return m_hidingTime + m_waitForHideSeconds < Time.unscaledTime;
        }

        private void HideAfterHidingAnimation()
        {
            m_state = PopUpState.Hidden;
        }

        void Update()
        {
            switch (m_state)
            {
                case PopUpState.Shown:
                    //countdown if needed

                    if (m_currentCountdownTime > 0.0f)
                    {
                        // Clamping to 0 makes the equality check below exact. Example: 0.01 left
                        // minus a 0.0167 frame becomes 0, not -0.0067.
                        m_currentCountdownTime = Mathf.Max(m_currentCountdownTime - Time.unscaledDeltaTime, 0.0f);
                        m_body2.text = cancelTimeLocStr.Format(m_currentCountdownTime);
                        if (m_currentCountdownTime == 0.0f)
                        {
                            //Pretend like we canceled
                            OnCancelPopup();
                            // Leaves the Shown branch right after the cancel, so input suppression
                            // and focus are not applied to a pop-up that has just closed.
                            break;
                        }
                    }

                    //ORDER IS VERY IMPORTANT; Check any configuration that may block other inputs
                    if (!UIBehaviourSingleton<PauseMenu>.Instance.IsShown())
                    {
                        // This runs every frame the pop-up is shown, so the pause menu stays
                        // blocked for as long as the pop-up is up.
                        Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();
                    }

                    //Suppress all but Default scheme, which is basically normal keyboard and mouse input (ALT TAB compatible) in addition to Modals, which we have
                    Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default | InputSchemeType.Modal);

                    //Check if need to steal focus; i.e. First time since being hidden
                    if (!UIBehaviourSingleton<AirshipDebugMenu>.Instance.isVisible && !m_buttons.ContainsCurrentFocus())
                    {
                        // Takes focus back whenever it leaves the buttons, for example after a
                        // click elsewhere. It does not do this while the debug menu is visible, so
                        // that menu stays usable.
                        m_buttons.TakeFocus();
                    }


                    break;
                case PopUpState.Hidden:
                    if (queuedPopups.Count > 0)
                    {
                        PopUpInstance popUp = queuedPopups[0];
                        // Shown before being removed from the queue; Remove drops the first
                        // matching entry, which is index 0 here.
                        ShowPopupInternal(popUp);
                        queuedPopups.Remove(popUp);
                    }
                    else
                    {
                        // With an empty queue the object turns itself off, which stops Update
                        // until the next request.
                        gameObject.SetActive(false);
                    }
                    break;
                case PopUpState.Hiding:
                    if (SanityCheckHidingAnimation())
                    {
                        HideAfterHidingAnimation();
                    }
                    break;
                default:
                    break;
            }
        }

        void OnCancelPopup()
        {
            if(m_currentPopup != null && m_currentPopup.onCancel != null)
            {
                // The handler is stored before closing for the same reason as in OnButtonSelected;
                // it runs only after the state has changed to Hiding.
                UnityAction onCancel = m_currentPopup.onCancel;
                CloseCurrentPopup();
                onCancel();
            }
        }
    }
}

/*
 * Lets the player adjust the title-safe scale with horizontal input, previewing each step live,
 * then confirm or cancel it. It keeps two clamped values: the committed titleSafe and a working
 * copy. Left and right input move the working copy by 0.005 and push it to the global setting
 * through Refresh. Confirm copies the working copy into titleSafe. Cancel restores the working
 * copy from titleSafe and pushes that value again.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BC
{
    public class TitleSafeSetter : MonoBehaviour
    {
        [HideInInspector] public UnityEvent onConfirmTitleSafe = new UnityEvent();
        [HideInInspector] public UnityEvent onCancelTitleSafe = new UnityEvent();
        private const float DELTA_AMOUNT = 0.005f;

        private float m_titleSafe;
        private float m_temp;

        public AirshipButton button { get; private set; }

        public float titleSafe
        {
            get { return m_titleSafe; }
            set
            { 
                // Setting the committed value also resets the working copy, so any unconfirmed
                // steps are dropped.
                m_titleSafe = Mathf.Clamp(value, 0.9f, 1f);
                tempTitleSafe = m_titleSafe; 
            }
        }

        private float tempTitleSafe
        {
            get { return m_temp; }
            // The clamp stops steps at the ends of the range: 0.9 − 0.005 = 0.895 is held at 0.9.
            set { m_temp = Mathf.Clamp(value, 0.9f, 1f); }
        }

        private void Awake()
        {
            button = GetComponentInChildren<AirshipButton>();
            button.AddInputCallback(RewiredConsts.Action.Menu_Horizontal, UIKeyState.Pressed, UIAxisDirection.Negative, OnNegativeInput);
            button.AddInputCallback(RewiredConsts.Action.Menu_Horizontal, UIKeyState.Pressed, UIAxisDirection.Positive, OnPositiveInput);
            button.AddInputCallback(RewiredConsts.Action.Select, UIKeyState.Pressed, OnConfirm);
            button.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, OnCancel);
        }

        private void Update()
        {
            // The button grabs focus back only while neither the debug menu nor a pop-up is open,
            // so those can keep input.
            if (!UIBehaviourSingleton<AirshipDebugMenu>.Instance.isVisible &&
                !UIBehaviourSingleton<PopUpManager>.Instance.IsShown() &&
               !button.IsFocused())
            {
                button.TakeFocus();
            }
        }

        public void Refresh()
        {
            // Writes the working value, not the committed one, to the global setting, which is
            // what makes each step preview live.
            Singleton<GlobalVars>.Instance.titleSafeScale = tempTitleSafe;
        }

        private void OnNegativeInput()
        {
            tempTitleSafe -= DELTA_AMOUNT;
            Refresh();
        }

        private void OnPositiveInput()
        {
            tempTitleSafe += DELTA_AMOUNT;
            Refresh();
        }

        public void OnConfirm()
        {
            // No Refresh here: the global already holds the value pushed by the last step or
            // cancel.
            titleSafe = tempTitleSafe;
            onConfirmTitleSafe.Invoke();
        }

        public void OnCancel()
        {
            //  Resetting the value back
            tempTitleSafe = titleSafe;
            Refresh();
            onCancelTitleSafe.Invoke();
        }
    }
}

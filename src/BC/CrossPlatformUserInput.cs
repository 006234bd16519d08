/*
 * Modal text entry that hides itself once it reports a string to a one-shot callback. GetUserInput
 * activates the object, seeds and limits the field, and focuses it. The button's confirm returns
 * the typed text, while Back or a controller disconnect returns an empty string. ReturnValue hides
 * the object, invokes the callback and clears it.
 */
using UnityEngine;
using UnityEngine.UI;


using Rewired;

using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BC
{
    public class CrossPlatformUserInput : MonoBehaviour
    {
        [SerializeField] private InputField m_pcInput = null;
        [SerializeField] private AirshipButton m_pcButton = null;

        private UnityAction<string> m_callback;

        private string m_inputValue;
        public string inputValue { get { return m_inputValue; } }

        private void Start()
        {
            m_pcButton.onSelected.AddListener(OnTextConfirmed);
            m_pcButton.AddInputCallback((int)RewiredConsts.Action.Back, UIKeyState.Pressed, CatchBack);

            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // The disconnect listener is active only while this object is enabled.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("controllerDisconnected", OnCancel);
        }

        private void OnDisable()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("controllerDisconnected", OnCancel);
        }

        private void OnDestroy()
        {
        }

        private void OnCancel(GenericContainer data)
        {
            Cancel();
        }

        /// <summary>
        /// Cancel inputting and clear inputValue.
        /// </summary>
        public void Cancel()
        {
            m_inputValue = string.Empty;
            // Cancel also hides the object and fires any pending callback with the empty string.
            ReturnValue();
        }

        private void Update()
        {
        }

        /// <summary>
        /// Shows the input field and returns user input through the callback.
        /// </summary>
        public void GetUserInput(UnityAction<string> callback, uint maxLength, string defaultString = "")
        {
            gameObject.SetActive(true);
            m_inputValue = string.Empty;
            m_callback = callback;

			m_pcInput.text = defaultString;
			// maxLength is a uint and is cast to int for the field's limit.
			m_pcInput.characterLimit = (int)maxLength;
            m_pcInput.ActivateInputField();
            m_pcButton.TakeFocus();
        }

        private void OnTextConfirmed()
        {
            m_pcButton.selected = false;
            // Confirm is ignored while the field still has keyboard focus, so the first press only
            // ends editing.
            if(!m_pcInput.isFocused)
            {
                m_inputValue = m_pcInput.text;
                ReturnValue();
            }
        }

        private void CatchBack()
        {
            // Back is ignored while the field is focused, matching the confirm check.
            if(!m_pcInput.isFocused)
            {
                m_inputValue = string.Empty;
                ReturnValue();
            }
        }

        private void ReturnValue()
        {
            // The object is hidden before the callback runs. The callback is cleared afterwards,
            // so later returns invoke nothing.
            gameObject.SetActive(false);

            if(m_callback != null)
            {
                m_callback(m_inputValue);
                m_callback = null;
            }
        }
    }
}

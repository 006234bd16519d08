/*
 * Shows a localized narrative toast for showTime and can hold the FSM until it fades. OnEnter
 * resolves the text and either subscribes to the toast's onHidden event or finishes at once.
 * OnUpdate keeps suppressing player input while the action runs, and OnExit unsubscribes if the
 * state ends before the fade.
 */
using UnityEngine;
using UnityEngine.Events;
using BC;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show a narrative toast fora certain amount of time")]
    public class ShowNarrativeToast : FsmStateAction
    {
        [Tooltip("The GameObject to send FSM events to.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("Text to show in narrative toast.")]
        public FsmString text;

        [Tooltip("Amount of time to show window for; after which, shut it down with no response")]
        public float showTime;

        [Tooltip("Wait until toast is complete before doing next step")]
        public bool shouldWaitForFade;
        /// <summary>
        /// The toast being waited on, kept so OnExit can remove the listener.
        /// </summary>
        private NarrativeToastData m_waitingForToast;

        [Tooltip("Lock player input while popup os showing.")]
        public bool lockPlayerInput = true;

        public override void Reset()
        {
            gameObject = null;
            text = null;
            lockPlayerInput = true;
            showTime = 3;
            shouldWaitForFade = true;
            m_waitingForToast = null;
        }

        public override void OnEnter()
        {
            if (text != null)
            {
                string loc = Localization.Instance.Get(text.Value);
                // When localization returns a blank string the raw key is shown. For example, a
                // missing key Hello shows Hello, followed on a new line by a red Localize This!!
                // note unless hideLocWarnings is on.
                if (loc.Blank())
                {
                    loc = GlobalVars.Instance.hideLocWarnings ? text.Value : text.Value + "\n<color=red>Localize This!!</color>";
                }

                if (shouldWaitForFade)
                {
                    m_waitingForToast = NarrativeToastsManager.Instance.ShowNarrativeToast(loc, showTime);
                    m_waitingForToast.onHidden.AddListener(OnFadeOut);
                }
                else
                {
                    NarrativeToastsManager.Instance.ShowNarrativeToast(loc, showTime);
                    Finish();
                }
            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (lockPlayerInput)
            {
                // Re-applied every update rather than once, keeping all input schemes except
                // Default suppressed while the action is active.
                InputSchemeManager.Instance.SuppressAllSchemesExcept(BC.InputSchemeType.Default, 3);
            }
        }

        void OnFadeOut(NarrativeToastData toast)
        {
            toast.onHidden.RemoveListener(OnFadeOut);
            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();

            if(m_waitingForToast != null)
            {
                m_waitingForToast.onHidden.RemoveListener(OnFadeOut);
            }
        }
    }
}

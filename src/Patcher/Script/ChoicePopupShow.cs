/*
 * Opens the choice popup and waits for a selection, then forwards the chosen value as an FSM
 * event. There is no OnUpdate, so the action ends only through OnChoiceSelected, and OnExit drops
 * the listener if the state is left first.
 */
using UnityEngine;
using UnityEngine.Events;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show Choice Popup UI")]
    public class ChoicePopupShow : FsmStateAction
    {
        [Tooltip("The GameObject to send FSM events to.")]
        public FsmOwnerDefault gameObject;
        [Tooltip("Amount of time to show window for; after which, shut it down with no response")]
        public float showTime;

        [Tooltip("Lock player input while popup os showing.")]
        public bool lockPlayerInput = true;

        public override void Reset()
        {
            gameObject = null;
            lockPlayerInput = true;
            showTime = -1.0f;
        }

        public override void OnEnter()
        {
            BC.ChoicePopupUI.Instance.Show(lockPlayerInput, showTime);
            BC.ChoicePopupUI.Instance.onChoiceSelected.AddListener(OnChoiceSelected);
        }

        void OnChoiceSelected(object choice)
        {
            BC.ChoicePopupUI.Instance.onChoiceSelected.RemoveListener(OnChoiceSelected);

            // Targets the specified GameObject, or the FSM's owner when the default owner option
            // is set.
            GameObject go = (this.gameObject.OwnerOption == OwnerDefaultOption.SpecifyGameObject) ? gameObject.GameObject.Value : this.Owner;

            // Only string choices become events, sent to every PlayMakerFSM on the target and its
            // children; other choice types send nothing before the action finishes.
            if (choice is string && go != null)
            {
                foreach (PlayMakerFSM fsm in go.GetComponentsInChildren<PlayMakerFSM>())
                {
                    fsm.SendEvent(choice as string);
                }
            }

            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();

            // Checks Exists before reaching Instance, so leaving the state when no popup singleton
            // is present does not touch it.
            if (BC.ChoicePopupUI.Exists)
            {
                BC.ChoicePopupUI.Instance.onChoiceSelected.RemoveListener(OnChoiceSelected);
            }
        }
    }
}

/*
 * Shows the NPC choices menu and ends either when a choice is made or when the menu hides. A
 * string choice is sent as an FSM event to the target and its children. OnExit removes the choice
 * listener if the state ends first.
 */
using UnityEngine;
using UnityEngine.Events;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show the NPC menu, with an NPC next to it.")]
    public class ShowNPCMenu : FsmStateAction
    {
        [Tooltip("The GameObject to send FSM events to.")]
        public FsmOwnerDefault gameObject;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            BC.NPCChoicesUI.Instance.Show();

            BC.NPCChoicesUI.Instance.onChoiceSelected.AddListener(OnChoiceSelected);
        }

        public override void OnUpdate()
        {
            // Lets the action end when the menu closes without any choice being selected.
            if (!BC.NPCChoicesUI.Instance.IsShown())
            {
                Finish();
            }
        }

        void OnChoiceSelected(object choice)
        {
            BC.NPCChoicesUI.Instance.onChoiceSelected.RemoveListener(OnChoiceSelected);

            // The specified GameObject, or the FSM's owner by default, receives the events.
            GameObject go = (this.gameObject.OwnerOption == OwnerDefaultOption.SpecifyGameObject) ? gameObject.GameObject.Value : this.Owner;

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

            if (BC.NPCChoicesUI.Exists)
            {
                BC.NPCChoicesUI.Instance.onChoiceSelected.RemoveListener(OnChoiceSelected);
            }
        }
    }
}

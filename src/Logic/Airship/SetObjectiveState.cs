/*
 * Writes an objective's new state into GameState and can announce the change with a narrative
 * toast. OnEnter sets the state first in every case, then decides whether to show a toast and
 * whether to wait for it. When it waits, the action finishes only when the toast's onHidden event
 * calls OnFadeOut.
 */
using BC;
using UnityEngine;
using UnityEngine.Events;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Sets the state of an Objective.")]
    public class SetObjectiveState : FsmStateAction
    {
        [Tooltip("The id of the Objective to test.")]
        public string objectiveID;
        [Tooltip("Show a toast letting the player know the state has changed.")]
        public bool showToast;
        [Tooltip("If showing toast, wait for toast to complete before moving on to next action.")]
        public bool waitForToast;
        public ObjectiveRecord.State state;

        /// <summary>
        /// Holds the toast being waited on; it is set only when waitForToast is on and the record
        /// was found.
        /// </summary>
        private NarrativeToastData m_waitingForToast;

        public override void Reset()
        {
            objectiveID = string.Empty;
            showToast = true;
            waitForToast = false;
            m_waitingForToast = null;
            state = ObjectiveRecord.State.Locked;
        }

        public override void OnEnter()
        {
            GameState.Instance.SetObjectiveState(objectiveID, state);

            // Moving an objective to Locked never shows a toast, even when showToast is on.
            if (showToast && state != ObjectiveRecord.State.Locked)
            {
                ObjectiveRecord record = ObjectiveRecord.Find(objectiveID);
                // A missing record falls through to the else branch, which logs the error and
                // finishes without waiting.
                if (waitForToast && record != null)
                {
                    m_waitingForToast = NarrativeToastsManager.Instance.ShowObjectiveToast(record.name, state);
                    m_waitingForToast.onHidden.AddListener(OnFadeOut);
                }
                else
                {
                    if (record != null)
                    {
                        NarrativeToastsManager.Instance.ShowObjectiveToast(record.name, state);
                    }
                    else
                    {
                        LogError(string.Format("Can't find ObjectiveRecord '{0}'", objectiveID));
                    }
                    Finish();
                }
            }
            else
            {
                Finish();
            }
        }

        public void OnFadeOut(NarrativeToastData toast)
        {
            // Unsubscribes before finishing so a later hide of the same toast cannot call Finish
            // again.
            toast.onHidden.RemoveListener(OnFadeOut);
            Finish();
        }
    }
}

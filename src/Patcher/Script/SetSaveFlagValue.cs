/*
 * Writes an integer save flag to GameState and finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Sets the value of a save flag.")]
    public class SetSaveFlagValue : FsmStateAction
    {
        [RequiredField, UIHint(UIHint.Variable)]
        [Tooltip("The name of the save flag to set.")]
        public string saveFlag;
        [RequiredField]
        public FsmInt value;

        public override void Reset()
        {
            saveFlag = string.Empty;
            value = null;
        }

        public override void OnEnter()
        {
            // A blank flag name skips the write, but the action still finishes so the FSM does not
            // stall.
            if (!saveFlag.Blank())
            {
                GameState.Instance.SetFlag(saveFlag, value.Value);
            }

            Finish();
        }

        public override void OnUpdate()
        {
        }
    }
}

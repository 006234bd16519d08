/*
 * Keeps an Animator's Float, Int and Bool parameter values in a list so they can be written back
 * when the object is enabled again. Start fills the list once with each parameter's controller
 * default. SaveStates overwrites those entries with the animator's current values, and OnEnable
 * pushes the stored values back through LoadStates. Unity runs OnEnable before Start on the first
 * enable, so that first LoadStates finds an empty list and changes nothing. Later enables restore
 * whatever the last SaveStates call read, or the defaults if SaveStates never ran.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    /// This is used to retain the animation state of an object even when its parent went inactive
    /// and we created a new instance of it
    [RequireComponent(typeof(Animator))]
    public class PersistAnimState : MonoBehaviour
    {
        #region Member Classes

        /// <summary>
        /// Snapshot of one animator parameter. Only the value field that matches type is
        /// meaningful; the other two keep their defaults.
        /// </summary>
        private class AnimParamValue
        {
            public int nameHash;
            public AnimatorControllerParameterType type;
            public float floatValue;
            public int intValue;
            public bool boolValue;

            public AnimParamValue(int _nameHash, AnimatorControllerParameterType _type, float value)
            {
                setName(_nameHash, _type);
                floatValue = value;
            }

            public AnimParamValue(int _nameHash, AnimatorControllerParameterType _type, int value)
            {
                setName(_nameHash, _type);
                intValue = value;
            }

            public AnimParamValue(int _nameHash, AnimatorControllerParameterType _type, bool value)
            {
                setName(_nameHash, _type);
                boolValue = value;
            }

            private void setName(int _nameHash, AnimatorControllerParameterType _type)
            {
                nameHash = _nameHash;
                type = _type;
            }
        }
        #endregion


        #region Members
        /// <summary>
        /// Holds one entry per Float, Int or Bool parameter, in the animator's parameter order. It
        /// is filled only in Start and never grows or shrinks afterwards.
        /// </summary>
        private List<AnimParamValue> paramValues = new List<AnimParamValue>();
        #endregion


        #region Properties
        public Animator animator { get; private set; }
        #endregion

        // Use this for initialization
        void Awake()
        {
            animator = gameObject.GetComponent<Animator>();
        }

        void Start()
        {
            // Leaving early keeps the list empty, so LoadStates and SaveStates both do nothing for
            // the life of this component.
            if (animator == null || animator.isInitialized == false || animator.isActiveAndEnabled == false)
            {
                return;
            }

            for (int i = 0; i < animator.parameterCount; ++i)
            {
                AnimatorControllerParameter param = animator.GetParameter(i);
                // Trigger parameters fall through the switch and are never stored, so they are
                // neither saved nor restored.
                switch (param.type)
                {
                    case AnimatorControllerParameterType.Float:
                        paramValues.Add(new AnimParamValue(param.nameHash, param.type, param.defaultFloat));
                        break;
                    case AnimatorControllerParameterType.Int:
                        paramValues.Add(new AnimParamValue(param.nameHash, param.type, param.defaultInt));
                        break;
                    case AnimatorControllerParameterType.Bool:
                        paramValues.Add(new AnimParamValue(param.nameHash, param.type, param.defaultBool));
                        break;
                }
            }
        }

        void OnEnable()
        {
            LoadStates();
        }


        /// <summary>
        /// Writes each stored value back by name hash, using the animator cached in Awake.
        /// </summary>
        private void LoadStates()
        {
            for (int i = 0; i < paramValues.Count; ++i)
            {
                AnimParamValue apv = paramValues[i];
                switch (apv.type)
                {
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(apv.nameHash, apv.floatValue);
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(apv.nameHash, apv.intValue);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(apv.nameHash, apv.boolValue);
                        break;
                }
            }
        }


        /// <summary>
        /// Reads current values into the existing entries in place. It adds no entries, so it
        /// covers only the parameters captured in Start.
        /// </summary>
        public void SaveStates()
        {
            foreach (var apv in paramValues)
            {
                switch (apv.type)
                {
                    case AnimatorControllerParameterType.Float:
                        apv.floatValue = animator.GetFloat(apv.nameHash);
                        break;
                    case AnimatorControllerParameterType.Int:
                        apv.intValue = animator.GetInteger(apv.nameHash);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        apv.boolValue = animator.GetBool(apv.nameHash);
                        break;
                }
            }
        }
    }
}

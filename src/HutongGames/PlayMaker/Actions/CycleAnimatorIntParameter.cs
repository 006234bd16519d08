/*
 * Each time the state is entered, steps an Animator int parameter to the next value in a
 * comma-separated list, wrapping back to the start at the end. It can also send an
 * UpdatePathfinding event about the animated object. The Animator comes from
 * AnimatorHelpers.GetAnimatorComponent, and the action finishes in the same call.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BCPlayMaker;
using System;
using System.Linq;
using BC;

namespace HutongGames.PlayMaker.Actions
{

    [ActionCategory("Airship Animator")]
    [Tooltip("Cycles the value of an int parameter on an Animator.")]
    public class CycleAnimatorIntParameter : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The name of the parameter to set.")]
        public string parameter;

        [Tooltip("Comma-separated list of values to cycle through.")]
        public FsmString values;

        [Tooltip("Also search children of target GameObject for the Animator component.")]
        public FsmBool searchChildren;

        public FsmBool updatesPathfinding = true;

        public override void Reset()
        {
            parameter = string.Empty;
            values = null;
        }

        private Animator GetAnimatorHelper(bool includeChildren)
        {
            if (gameObject.GameObject != null)
            {
                // we only support a single game object.
                var _targetObject = Fsm.GetOwnerDefaultTarget(gameObject);
                if (_targetObject != null)
                {
                    if (includeChildren)
                    {
                        return _targetObject.GetComponentInChildren<Animator>();
                    }
                    else
                    {
                        return _targetObject.GetComponent<Animator>();
                    }
                }
            }
            return null;
        }

        public override void OnEnter()
        {
            Animator animator = AnimatorHelpers.GetAnimatorComponent(Fsm, gameObject, searchChildren);

            if (animator.IsValid() && !parameter.Blank() && values != null)
            {
                // cycle to the next int value in the list each time this is entered

                string[] splitArray = new string[] { ",", };
                // Empty entries are dropped, so "2,,5," gives {2, 5}. A non-numeric entry makes
                // int.Parse throw.
                int[] intValues = values.Value.Split(splitArray, StringSplitOptions.RemoveEmptyEntries).Select<string, int>(int.Parse).ToArray();

                int curValue = animator.GetInteger(parameter);

                // Example with values "2,5,9": a current value of 5 gives index 2 and sets 9. A
                // current value of 9 wraps to index 0 and sets 2. A current value not in the list
                // leaves next at 0 and also sets 2.
                int next = 0;
                for (int i = 0; i < intValues.Length; ++i)
                {
                    if (curValue == intValues[i])
                    {
                        next = i + 1;
                        if (next >= intValues.Length)
                            next = 0;

                        break;
                    }
                }

                // This test is false only for an empty list, and then nothing is set.
                if (next < intValues.Length)
                {
                    animator.SetInteger(parameter, intValues[next]);

					if (updatesPathfinding.Value)
					{
						GenericContainer data = new GenericContainer();
						data.Set("object", animator.gameObject);
						AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
						// The delay is the current layer-0 clip length plus half a second, so a
						// 1.2 s clip gives 1.7 s. With no clip the delay is 0.5 s.
						data.Set("updateDelayTime", (clipInfo.Length > 0 ? clipInfo[0].clip.length : 0f) + 0.5f);
						Singleton<SimpleEventSystem>.Instance.NotifyEvent("UpdatePathfinding", data);
					}
				}
            }

            Finish();
        }
    }
}

/*
 * PlayMaker state action that posts the Wwise event named by wwiseEventName on the owner-default
 * target GameObject through AkSoundEngine.PostEvent, then finishes in the same frame. Nothing is
 * posted when the name field is null or the target resolves to null.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Post Wwise Event")]
    [Tooltip("Posts an event to Wwise.")]
    public class PostWwiseEvent : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [Tooltip("The name of the event to post.")]
        public FsmString wwiseEventName;

        public override void Reset()
        {
            wwiseEventName = null;
        }


        public override void OnEnter()
        {
            if (wwiseEventName != null)
            {
                GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
                if (go != null)
                {   
                	AkSoundEngine.PostEvent(wwiseEventName.Value, go);
                }
            }

            // Runs on every path, so the state never waits on this action.
            Finish();

        }

    }
}

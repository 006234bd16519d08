/*
 * Shows the story room for an actor and finishes once 0.3 has passed, measured against
 * Time.unscaledTime so Unity's timeScale does not stretch the wait.
 */
using BC;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show room for Story Popup")]
    public class ShowStoryNPCRoom : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Room associated with which actor?")]
        public StoryActorRecord.Actor actor;

        private float m_shownTime;

        public override void Reset()
        {
            actor = StoryActorRecord.Actor.None;
        }

        public override void OnEnter()
        {
            if (actor != StoryActorRecord.Actor.None)
            {
                StoryPopupManager.Instance.ShowNPCRoom(actor);
                // Recorded only when the room is shown; the delay in OnUpdate counts from this
                // unscaled timestamp.
                m_shownTime = UnityEngine.Time.unscaledTime;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if(Slomo.HasTimePassedUnscaled(m_shownTime, 0.3f))
            {
                Finish();
            }
        }
    }
}

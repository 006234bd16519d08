using UnityEngine;

namespace BC
{
    /// <summary>
    /// One UI input: an input action pressed or released, in one direction of its axis. AirshipUIManager queues
    /// them and hands them to the focused component, which matches them against its input callbacks
    /// (AirshipUIEventOnInput.Compare); time is when it was last raised, used for repeat buffering and staleness.
    /// </summary>
    public class UIInputEvent
    {
        public UIInputEvent( int actionId, UIKeyState state, UIAxisDirection axis = UIAxisDirection.Positive )
        {
            this.actionId = actionId;
            this.state = state;
            this.axis = axis;
            this.time = Time.unscaledTime;
        }

        public int actionId { get; private set; }

        public UIKeyState state { get; private set; }

        public UIAxisDirection axis { get; private set; }

        public float time { get; set; }

        public override string ToString()
        {
            return string.Format( "UIInputEvent {0} {1} {2} @{3}", actionId, state, axis, time );
        }
    }
}

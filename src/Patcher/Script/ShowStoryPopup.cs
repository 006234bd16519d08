/*
 * Plays one story line for an actor, optionally with a silent listener opposite, and holds the FSM
 * until the popup is ready to proceed. OnEnter checks the actor and line, plays any listener
 * first, then plays the spoken line with its style, audio and cinema options. OnUpdate finishes
 * once readyToProceed is set.
 */
using BC;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Story (character dialogue) Popup")]
    public class ShowStoryPopup : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Which character says this line.")]
        public StoryActorRecord.Actor actor;

        [Tooltip("What position is the character in?")]
        public StoryPopupManager.CharacterPosition position;

        [Tooltip("What style of bubble art to use?")]
        public StoryPopupManager.Style style;

        [UIHint(UIHint.TextArea)]
        [Tooltip("What line to say.")]
        public FsmString line;

        [Tooltip("Search for and play audio event associated with this line.")]
        public bool playAudio;

        [Tooltip("Show letterboxing.")]
        public bool showCinemaMode;

        [Tooltip("Show character opposite to this one, listening to line.")]
        public bool showListener;

        /// <summary>
        /// Used only when showListener is on and this is not None.
        /// </summary>
        [Tooltip("Which character says this line.")]
        public StoryActorRecord.Actor listeningActor;

        public override void Reset()
        {
            actor = StoryActorRecord.Actor.None;
            position = StoryPopupManager.CharacterPosition.Left;
            style = StoryPopupManager.Style.Normal;
            line = string.Empty;

            showListener = false;
            listeningActor = StoryActorRecord.Actor.None;
        }

        public override void OnEnter()
        {
            // An unset actor or a blank line ends the action at once with nothing shown.
            if (actor != StoryActorRecord.Actor.None && !line.Value.Blank())
            {
                if (showListener && listeningActor != StoryActorRecord.Actor.None)
                {
                    // The listener takes the other side: Left gives Right, and any other position
                    // gives Left.
                    StoryPopupManager.CharacterPosition listenerPos = position == StoryPopupManager.CharacterPosition.Left ? StoryPopupManager.CharacterPosition.Right : StoryPopupManager.CharacterPosition.Left;
                    // The listener line carries no text and is advanced with Proceed straight
                    // away, before the speaker's line is played.
                    StoryPopupManager.Instance.PlayLine(listeningActor, listenerPos, string.Empty, StoryPopupManager.Mode.Normal, StoryPopupManager.TextType.NoText);
                    StoryPopupManager.Instance.Proceed(true, true);
                }

                StoryPopupManager.Instance.PlayLine(actor, position, line.Value, StoryPopupManager.Mode.Normal, StoryPopupManager.TextType.Normal, style, playAudio, showCinemaMode);
            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            if (StoryPopupManager.Instance.readyToProceed)
            {
                Finish();
            }
        }
    }
}

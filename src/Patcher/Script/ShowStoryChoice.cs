/*
 * Plays a story line with yes/no choices and routes the answer into the FSM. OnEnter plays the
 * line in choice mode, and OnUpdate waits for readyToProceed, then sends choseYes or choseNo and
 * finishes.
 */
using BC;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Story (character dialogue) popup with a yes/no choice")]
    public class ShowStoryChoice : FsmStateAction
    {
        [Tooltip("Which character says this line.")]
        public StoryActorRecord.Actor actor;

        [Tooltip("What position is the character in?")]
        public StoryPopupManager.CharacterPosition position;

        [UIHint(UIHint.TextArea)]
        [Tooltip("What line to say.")]
        public FsmString line;

        [Tooltip("Event to send if the user chose YES.")]
        public FsmEvent choseYes;

        [Tooltip("Event to send if the user chose NO.")]
        public FsmEvent choseNo;

        public override void Reset()
        {
            actor = StoryActorRecord.Actor.None;
            position = StoryPopupManager.CharacterPosition.Left;
            // Uses PlayMaker's implicit conversion to give line an FsmString holding an empty
            // string.
            line = string.Empty;
        }

        public override void OnEnter()
        {
            // Needs a real actor and a non-blank line; otherwise the action ends without showing
            // anything.
            if (actor != StoryActorRecord.Actor.None && !line.Value.Blank())
            {
                StoryPopupManager.Instance.PlayLine(actor, position, line.Value, StoryPopupManager.Mode.ShowChoices, StoryPopupManager.TextType.Normal);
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
                // Any choice other than Yes or No sends no event, but the action still finishes.
                switch (StoryPopupManager.Instance.choice)
                {
                    case StoryPopupManager.Choice.Yes:
                        Fsm.Event(choseYes);
                        break;
                    case StoryPopupManager.Choice.No:
                        Fsm.Event(choseNo);
                        break;
                }
                Finish();
            }
        }
    }
}

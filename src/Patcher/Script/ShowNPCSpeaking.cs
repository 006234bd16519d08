
/*
 * Plays one line for the actor found by id, on the left side, and finishes immediately without
 * waiting for the line.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show NPC speaking")]
    public class ShowNPCSpeaking : FsmStateAction
    {
        [Tooltip("Character ID")]
        public FsmString actorId;

        [Tooltip("Line to show")]
        public FsmString lineToShow;

        [Tooltip("Way to show text")]
        public StoryPopupManager.TextType textType;

        [Tooltip("Art/sound for bubble")]
        public StoryPopupManager.Style emotion;

        public override void OnEnter()
        {
            StoryActorRecord actor = StoryActorRecord.Find(actorId.Value);
            // Clears any cinema presentation before the new line is played.
            StoryPopupManager.Instance.ClearCinema();
            StoryPopupManager.Instance.PlayLine(actor.actorEnum, StoryPopupManager.CharacterPosition.Left, lineToShow.Value, emotion, textType);
            StoryPopupManager.Instance.Proceed(false, true);

            Finish();
        }
    }
}

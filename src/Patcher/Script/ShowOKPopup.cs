/*
 * Shows an OK popup built from the title and body keys, and polls each update until the popup
 * manager reports nothing is shown.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Shows a popup a user must select OK to go beyond")]
    public class ShowOKPopup : FsmStateAction
    {
        [Tooltip("The title for the popup.")]
        public FsmString popUpTitleKey;

        [Tooltip("The body for the popup.")]
        public FsmString popUpBodyKey;

        public override void Reset()
        {
            popUpTitleKey = null;
            popUpBodyKey = null;
        }

        public override void OnEnter()
        {
            // Null key fields fall back to empty strings rather than failing on Value.
            string title = (popUpTitleKey != null) ? popUpTitleKey.Value : string.Empty;
            string desc = (popUpBodyKey != null) ? popUpBodyKey.Value : string.Empty;

            BC.PopUpManager.Instance.ShowOKPopup(title, desc, false);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!BC.PopUpManager.Instance.IsShown())
            {
                Finish();
            }
        }
    }
}

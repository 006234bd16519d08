/*
 * Opens the big book's perks page, editable or read-only according to perksEditable, and stays
 * active until the book closes. Without a big book it finishes at once.
 */
using UnityEngine;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show Perks Menu")]
    public class ShowPerksMenu : FsmStateAction
    {
        [Tooltip("The GameObject to send FSM events to.")]
        public FsmOwnerDefault gameObject;
        public FsmBool perksEditable;

        public override void Reset()
        {
            gameObject = null;
            perksEditable = false;
        }

        public override void OnEnter()
        {
            if(BigBookUI.Exists)
            {
                BigBookUI.Instance.OpenPerks(perksEditable.Value);
            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            // The extra nextPage check keeps the action running when the book is closed only to
            // reopen on the perks page.
            if (BigBookUI.Instance.currentPage == BigBookUI.Page.Closed && BigBookUI.Instance.nextPage != BigBookUI.Page.Perks)
            {
                Finish();
            }
        }
    }
}

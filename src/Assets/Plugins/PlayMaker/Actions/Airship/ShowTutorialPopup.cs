/*
 * Shows a tutorial popup built from the chosen type, header, body and optional sprite. It finishes
 * at once unless waitForOK is set and a popup came back; in that case it stays active until OK is
 * pressed, then hides tutorial popups and finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class ShowTutorialPopup : FsmStateAction
	{
		[RequiredField]
		public BC.TutorialManager.TutorialPopupType type;
		
		public FsmString headerText;
		public FsmObject image;
		public FsmString bodyText;
		
		public bool waitForOK = true;
		
		private BC.TutorialPopup popup;
		
		public override void Reset()
		{
			base.Reset();
			
			this.popup = null;
			this.headerText = string.Empty;
			this.image = null;
			this.bodyText = string.Empty;
			this.waitForOK = true;
		}

		public override void OnEnter()
		{
			// The image value is cast with as, so an object that is not a Sprite passes null
			// instead of throwing.
			this.popup = UIBehaviourSingleton<BC.TutorialManager>.Instance.ShowTutorialPopup(this.type, this.headerText.Value, this.bodyText.Value, this.image != null ? this.image.Value as Sprite : null);
			// A null popup finishes right away, so the state cannot hang on a listener that was
			// never attached.
			if (popup != null && waitForOK) {
				this.popup.onOKSelected.AddListener(OnOK);
			} else {
				Finish();
			}
		}

		private void OnOK() {
			// The listener is removed first, so a later OK press on the same popup cannot reach
			// this action again.
			popup.onOKSelected.RemoveListener(OnOK);
			UIBehaviourSingleton<BC.TutorialManager>.Instance.HideTutorialPopups(true);
			Finish();
		}
	}
}

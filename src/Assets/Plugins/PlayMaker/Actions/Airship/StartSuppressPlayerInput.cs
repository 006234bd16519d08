/*
 * Asks the input scheme manager to start suppressing the chosen schemes for this FSM's owner, then
 * finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Airship")]
	[Tooltip("Begin suppressing player input")]
	public class StartSuppressPlayerInput : FsmStateAction {
		/// <summary>
		/// XOR flips the CINEMATIC bit of ALL. When ALL has that bit set, the default is every
		/// scheme except cinematic.
		/// </summary>
		public BC.InputSchemeType schemesToDisable = BC.InputSchemeType.ALL ^ BC.InputSchemeType.CINEMATIC;
		
		public override void Reset() {
			base.Reset();
			
			this.schemesToDisable = BC.InputSchemeType.ALL ^ BC.InputSchemeType.CINEMATIC;
		}
		
		public override void OnEnter() {
			// Fsm.Owner is passed along with the schemes, naming who started this suppression.
			Singleton<BC.InputSchemeManager>.Instance.StartSuppressingSchemes(Fsm.Owner, schemesToDisable);
			Finish();
		}
	}
}

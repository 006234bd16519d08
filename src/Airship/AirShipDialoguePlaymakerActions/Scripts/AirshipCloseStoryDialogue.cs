/*
 * Closes only the dialogue bubble at one character position in StoryPopupManager.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Close only the dialogue bubble")]
	public class CloseStoryDialogue : FsmStateAction
	{
		[Tooltip("What position is the character in?")]
		public StoryPopupManager.CharacterPosition position;

		public override void Reset()
		{
			// Reset defaults the position to Left.
			position = StoryPopupManager.CharacterPosition.Left;
		}
		
		public override void OnEnter()
		{
			BehaviourSingleton<StoryPopupManager>.Instance.CloseDialogue(position);
			Finish();
		}
	}
}

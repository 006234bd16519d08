/*
 * Clears all options from NPCChoicesUI and finishes at once.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Clear NPC Menu")]
	public class ClearNPCMenu : FsmStateAction
	{
		public override void OnEnter()
		{
			UIBehaviourSingleton<NPCChoicesUI>.Instance.Clear();
			Finish();
		}
	}
}

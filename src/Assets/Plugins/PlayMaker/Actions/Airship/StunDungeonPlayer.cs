/*
 * Stuns the dungeon player for stunTime, which defaults to 1, and then finishes. When no dungeon
 * player exists it only finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class StunDungeonPlayer : FsmStateAction
	{
		public float stunTime = 1f;

		public override void OnEnter()
		{
			base.OnEnter();
			if (BehaviourSingleton<DungeonPlayer>.Exists) {
				BehaviourSingleton<DungeonPlayer>.Instance.Stun(stunTime);
			}

			Finish();
		}
    }
}

/*
 * Passes the id straight to the perk points manager with no lookup or check here, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Unlock a perk point from the awardable perk point records")]
	public class UnlockAwardablePerkPoint : FsmStateAction
	{
		[RequiredField]
		public string id;
		
		public override void OnEnter()
		{
			Singleton<BC.PerkPointsManager>.Instance.UnlockPerkPoint(id);
			
			Finish();
		}
	}
}

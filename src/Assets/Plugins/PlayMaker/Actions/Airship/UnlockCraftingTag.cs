/*
 * Passes the single tag to the crafting manager's UnlockCraftingTag and finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class UnlockCraftingTag : FsmStateAction
	{
		[RequiredField]
		public string tag;

		public override void Reset()
		{
			this.tag = null;
		}
		
		public override void OnEnter()
		{
			Singleton<BC.CraftingManager>.Instance.UnlockCraftingTag(this.tag);
			
			Finish();
		}
	}
}

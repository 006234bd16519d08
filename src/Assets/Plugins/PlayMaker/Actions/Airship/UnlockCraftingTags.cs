/*
 * Splits a comma-separated list and passes every piece to the crafting manager in one call.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Unlock supplied crafting tags.")]
	public class UnlockCraftingTags : FsmStateAction
	{
		[Tooltip("Comma-separated list of crafting tags.")]
		public string craftingTags;

		public override void Reset()
		{
			this.craftingTags = string.Empty;
		}
		
		public override void OnEnter()
		{
			// Split does not trim, so "a, b" yields "a" and " b", and an empty string yields a
			// single empty entry.
			string[] tags = this.craftingTags.Split(',');
			Singleton<BC.CraftingManager>.Instance.UnlockCraftingTags(tags);
			Finish();
		}
	}
}

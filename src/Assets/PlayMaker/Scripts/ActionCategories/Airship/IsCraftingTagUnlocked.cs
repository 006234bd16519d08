/*
 * Asks the crafting manager whether the given crafting tag is unlocked, and sends the unlocked or
 * locked event accordingly, finishing in the same call.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class IsCraftingTagUnlocked : FsmStateAction
	{
		[RequiredField]
		public string tag;

		public FsmEvent isUnlocked;
		public FsmEvent isLocked;

		public override void Reset()
		{
			tag = null;
			isLocked = isUnlocked = null;
		}
		
		public override void OnEnter()
		{
			// The tag is a plain string field rather than an FSM variable, so it is fixed per
			// action instance.
			bool isTagUnlocked = Singleton<CraftingManager>.Instance.IsCraftingTagUnlocked( tag );
			
			Fsm.Event( (isTagUnlocked) ? isUnlocked : isLocked );
			
			Finish();
		}
	}
}

/*
 * Looks up a tip record by the id held in an FSM string and, when one exists, copies its text into
 * another FSM string before finishing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Get string that would be shown for loading tip")]
	public class GetLoadingTipText : FsmStateAction
	{
		[RequiredField]
		public FsmString tipId;

		[RequiredField]
		public FsmString storeInString;

		public override void Reset()
		{
			base.Reset();
			this.tipId = string.Empty;
			this.storeInString = string.Empty;
		}
	
		public override void OnEnter()
		{
			TipRecord record = BaseRecord<TipRecord>.Find(this.tipId.Value);

			// An unknown id leaves the target variable unchanged from its previous value.
			if ( record != null )
			{
				storeInString.Value = record.GetText();
			}

			Finish();
		}
	}
}

/*
 * Finds a beastmaster quest record by id, asks the bestiary manager to kill that quest's target,
 * and shows a quest-kill toast only when that call returns true.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class KillBeastmasterQuestTarget : FsmStateAction
	{
		public string questId;

		public override void Reset()
		{
			questId = string.Empty;
		}
		
		public override void OnEnter()
		{
			BeastmasterQuestRecord record = BaseRecord<BeastmasterQuestRecord>.Find( questId );
			
			// An unknown id does nothing except finish.
			if( record != null )
			{
				if( BestiaryManager.Instance.KillBeastmasterQuestTarget( record ) )
				{
					UIBehaviourSingleton<ToastManager>.Instance.ShowQuestKillToast( record );
				}
			}
			
			Finish();
		}
	}
}

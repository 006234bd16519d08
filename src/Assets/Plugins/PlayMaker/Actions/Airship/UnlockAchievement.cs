/*
 * Looks up the achievement record by id and unlocks it through the achievement manager. An id with
 * no record is skipped without logging, and the action finishes either way.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Unlock Achievement")]
	public class UnlockAchievement : FsmStateAction
	{
		public string achievementId;
		
		public override void Reset()
		{
			this.achievementId = null;
		}
		
		public override void OnEnter()
		{
			BC.AchievementRecord record = BaseRecord<BC.AchievementRecord>.Find(achievementId);
			if (record != null) {
				Singleton<BC.AchievementManager>.Instance.UnlockAchievement(record);
			}
			
			Finish();
		}
	}
}

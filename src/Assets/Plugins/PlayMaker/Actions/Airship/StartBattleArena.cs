/*
 * Starts a battle arena run from the configured parameters, rewards, time limit and combat scene,
 * then finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Start Battle Arena")]
	public class StartBattleArena : FsmStateAction
	{
		[RequiredField]
		public string m_combatSceneName;

		public string m_combatSceneAssetBundle;

		[RequiredField]
		public BC.BattleArenaParams battleArenaParams;

		[RequiredField]
		public BC.BattleArenaRewards rewards;
		
		[RequiredField]
		public FsmInt timeLimitMinutes;
		
		public override void Reset()
		{
			base.Reset();

			this.m_combatSceneName = null;
			this.m_combatSceneAssetBundle = null;
			this.battleArenaParams = null;
			this.rewards = null;
			this.timeLimitMinutes = 5;
		}
		
		public override void OnEnter()
		{
			// Instantiate hands the run a copy of the params asset, so nothing the run does
			// touches the assigned asset.
			BC.BattleArenaParams arenaParams = UnityEngine.Object.Instantiate(battleArenaParams);
			
			var sceneLoadInfo = new BC.SceneLoadInfo(this.m_combatSceneName, this.m_combatSceneAssetBundle);
			
			// Minutes become seconds here; the default of 5 gives 300.
			BC.BattleArenaManager.Instance.Run(arenaParams, rewards, timeLimitMinutes.Value * 60f, sceneLoadInfo);
			
			this.Finish();
		}
	}
}

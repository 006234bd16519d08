using UnityEngine;
using System;
using BC;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Start Preloaded Dungeon Boss Encounter Immediately")]
	public class BeginDungeonBossEncounter : FsmStateAction
	{
		public string wwiseEventName;
		public string combatSceneOverrideName = string.Empty;	// name of override scene (if any)
		public string combatSceneOverrideAssetBundleName = string.Empty;	// name of asset bundle for override scene (if any)
		 
		public override void OnEnter()
		{
			base.OnEnter();
			// A scene name containing this text forces this music event, replacing any value set
			// in the inspector.
			if( combatSceneOverrideName.Contains("BG_ManaRifts_BossRoom"))
			{
				wwiseEventName = "mus_forest_shaman";
			}
			// The music override flag is only set when a dungeon is current.
			if ((!wwiseEventName.Blank() && DungeonMaster.Instance.currentDungeon != null))
			{
				DungeonMaster.Instance.currentDungeon.hasCombatMusicOverride = true;
			}
			if (!combatSceneOverrideName.Blank())
			{
				// load override if defined and this boss has an entire custom scene
				SceneLoadInfo combatSceneOverride = new SceneLoadInfo(combatSceneOverrideName, combatSceneOverrideAssetBundleName);
				// The current combat scene is unloaded before the override scene loads.
				DungeonMaster.Instance.UnloadCombatScene();
				DungeonMaster.Instance.LoadCombatScene(combatSceneOverride);
			}
			// The argument is true only when no override scene was given.
			DungeonMaster.Instance.BeginPreloadedBossEncounter(combatSceneOverrideName.Blank());
			if ((!wwiseEventName.Blank()))
			{
				// Music is posted after the encounter begins.
				AkSoundEngine.PostEvent(wwiseEventName, BattleChasersApplication.Instance.gameObject);
			}
		}
	}
}

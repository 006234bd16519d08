/*
 * Starts a combat encounter in one of two ways. With an encounterNode, it starts that node's
 * DungeonAI unless the player is dead. Without one, it clones each spawn-params prefab, generates
 * fighters at a level chosen from per-difficulty overrides, preloads fighter resources, swaps the
 * combat scene if the first clone asks for it, fills BattleParams and launches through
 * DungeonManager, posting a music event picked by prefab name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BC;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Start Combat Encounter Immediately")]
	public class BeginDungeonCombatEncounter : FsmStateAction
	{
		[Tooltip("Encounter node to force combat start.")]
		public EncounterNode encounterNode;

		[Tooltip("Optional: Will directly spawn params if no encounter node specified.")]
		public EncounterSpawnParams[] encounterSpawnParamsPrefabs;

		/// <summary>
		/// Holds the clones made during the current OnEnter. It is cleared at the start of each
		/// entry.
		/// </summary>
		private List<EncounterSpawnParams> m_spawnParams = new List<EncounterSpawnParams>();
		
		[Tooltip("If value is <= 0, use the dungeon specified encounter level.")]
		public DifficultyLevel[] encounterOverrideLevels = new DifficultyLevel[]
		{
			new DifficultyLevel(DungeonDifficulty.Difficulty1, 0),
			new DifficultyLevel(DungeonDifficulty.Difficulty2, 0),
			new DifficultyLevel(DungeonDifficulty.Difficulty3, 0)
		};
		
		public string wwiseEventName;	// mostly used to establish unique music
		public override void Reset()
		{
			encounterNode = null;
			encounterSpawnParamsPrefabs = null;
			m_spawnParams = null;
		}
		
		public override void OnEnter()
		{
			m_spawnParams.Clear();

			if( encounterNode == null && encounterSpawnParamsPrefabs != null )
			{
				// The first entry whose difficulty matches wins. For example, a Difficulty2 entry
				// with level 12 yields 12.
				int overrideLevel = 0;
				foreach( DifficultyLevel diffLevel in encounterOverrideLevels )
				{
					if( diffLevel.difficulty == DungeonMaster.Instance.dungeonDifficulty )
					{
						overrideLevel = diffLevel.level;
						break;
					}
				}
				// The default table has no Difficulty4 entry. At that difficulty, any prefab named
				// DW_Boss_EncounterSpawn forces level 20.
				if (DungeonMaster.Instance.dungeonDifficulty == DungeonDifficulty.Difficulty4)
				{
					foreach (EncounterSpawnParams tempSpawnParams in encounterSpawnParamsPrefabs)
					{
						switch (tempSpawnParams.name)
						{
							case "DW_Boss_EncounterSpawn":
								overrideLevel = 20;
								break;
						}
					}
				}
				// For example, an override of 0 with a director level of 7 gives 7, while an
				// override of 20 gives 20.
				int encounterLevel = overrideLevel > 0 ? overrideLevel : Singleton<DungeonDirector>.Instance.dungeonEncounterLevel;
				
				foreach( EncounterSpawnParams encounterParamsPrefab in encounterSpawnParamsPrefabs )
				{
					// Fighters are generated on a clone, so the prefab asset itself is not
					// modified.
					EncounterSpawnParams newSpawnParams = UnityEngine.Object.Instantiate(encounterParamsPrefab);
					newSpawnParams.GenerateSelectedFighters(encounterLevel);
					
					// Pre-Add Resources
					foreach( string fighterID in newSpawnParams.selectedFighterIDs )
					{
						FighterRecord fighter = BaseRecord<FighterRecord>.Find(fighterID);
						if( fighter != null)
						{
							// Resources are referenced before launch. Ids with no FighterRecord
							// are skipped.
							fighter.AddRefResources();
						}
					}

					m_spawnParams.Add(newSpawnParams);
				}
			}

			if( encounterNode != null )
			{
				DungeonAI encounter = encounterNode.GetComponentInChildren<DungeonAI>();
				if( encounter != null && !BehaviourSingleton<DungeonPlayer>.Instance.isDead )
				{
					encounter.StartEncounter();
				}
			}
			else if ( m_spawnParams != null && m_spawnParams.Count > 0 )
			{
				// Only the first spawn params' scene override is considered, and the current
				// combat scene is unloaded before the new one loads.
				if( m_spawnParams[0].combatSceneOverride != null && !m_spawnParams[0].combatSceneOverride.sceneName.Blank() )
				{
					// unload and load new combat scene if override specified
					DungeonMaster.Instance.UnloadCombatScene();
					DungeonMaster.Instance.LoadCombatScene(m_spawnParams[0].combatSceneOverride);
				}
				Singleton<BattleParams>.Instance.activePlayerFighter = BehaviourSingleton<DungeonPlayer>.Instance.currFighterStats;
				Singleton<BattleParams>.Instance.fights = FightParams.BuildFightParamsFromSpawnParams(m_spawnParams);

				// The names checked are the prefab names. When several prefabs match, the last
				// match sets the music event.
				foreach( EncounterSpawnParams encounterPrefab in encounterSpawnParamsPrefabs )
				{
					switch( encounterPrefab.name )
					{
					case "Caves_EncounterSpawn_Boss_Lycelot":
						wwiseEventName = "mus_fangs_combat_boss";
						break;
					case "Garden_EncounterSpawn_FarSeer":
						wwiseEventName = "mus_forest_shaman";
						break;
					case "DW_Boss_EncounterSpawn":
						wwiseEventName = "mus_forest_bladefiend";
						break;
				    default:
				        break;
					}
				}

				if ((!wwiseEventName.Blank() && DungeonMaster.Instance.currentDungeon != null) || ContainsEncounterNameForMusicOverride())
				{
					DungeonMaster.Instance.currentDungeon.hasCombatMusicOverride = true; 
				}
				// The flag tells DungeonManager whether more than one fight was built from the
				// spawn params.
				BehaviourSingleton<DungeonManager>.Instance.LaunchEncounter(Singleton<BattleParams>.Instance.fights.Count > 1);

				// Music is posted after launch, on the application's GameObject.
				if ((!wwiseEventName.Blank()))
				{
					AkSoundEngine.PostEvent(wwiseEventName, BattleChasersApplication.Instance.gameObject);
				}
			}

			Finish();
		}

		/// <summary>
		/// Checks by substring, because clone names carry Unity's "(Clone)" suffix. It returns true
		/// when any clone's name contains a listed encounter name.
		/// </summary>
		private bool ContainsEncounterNameForMusicOverride()
		{
			foreach (EncounterSpawnParams spawnParams in m_spawnParams)
		    {
				for(int i = 0; i < encounterParamNames.Length; i++)
				{
					if (spawnParams.name.Contains(encounterParamNames[i]))
					{
						return true;
					}
				}
            }
			return false;
		}
       /// <summary>
       /// Encounters listed here set the combat music override flag even without a wwise event
       /// name.
       /// </summary>
       private static readonly string[] encounterParamNames = new[]
      {
         "Ruins_EncounterSpawn_Lich_FlyingSkullBoss"
      };
	}
}

/*
 * Keeps the single live dungeon and a per-dungeon store of saved progress, and routes game
 * requests to them. The lazily created Instance also spawns a persistent helper behaviour in play
 * mode, which runs the coroutines for destroying dungeons, loading save points, returning to the
 * world map and completing a dungeon. GenerateDungeon instantiates a template, applies any console
 * seed override, and either loads saved state or builds a new layout. EnterDungeon then enables
 * saving, after which SaveCurrentDungeon, SetFlag and completion write into the store. Write and
 * Read persist that store and discard it when its build number is below the compatibility minimum.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using BC;
using BC.AI;
using UnityEngine.SceneManagement;

namespace BCDungeon
{
	public class DungeonMaster : ISaveState {

		/// <summary>
		/// Set only by Instance, on first access.
		/// </summary>
		private static DungeonMaster m_instance = null;

		private GameObject m_dungeonMasterBehaviourGameObj = null;
		private DungeonMasterBehaviour m_dungeonMasterBehaviour = null;
		private bool m_dungeonIsComplete = false;
		/// <summary>
		/// Saved progress keyed by dungeon id, filled by SaveCurrentDungeon and Read; each entry
		/// also holds that dungeon's flags.
		/// </summary>
		private Dictionary<String, SavedDungeon> m_savedDungeons = new Dictionary<string, SavedDungeon>();
		/// <summary>
		/// Seeds from the set_dungeon_seed console command, keyed by dungeon id and applied in
		/// GenerateDungeon before the layout is built.
		/// </summary>
		private Dictionary<string, int> m_dungeonSeedOverrides = new Dictionary<string, int>();

        private System.Random m_random = new System.Random();

		/// <summary>
		/// Private so that only Instance constructs it; the party listener keeps fighter asset
		/// priorities in step with the party and is removed again in the finalizer.
		/// </summary>
		private DungeonMaster() {
            // listen for party change in order to update fighter priorities
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("partyChanged", OnPartyChanged);

            isDirectlyTestingRoom = false;
            
            // reset default star level
            dungeonStarLevel = 1;
        }

		public static DungeonMaster Instance
		{
			get {
				if (m_instance == null) {
					m_instance = new DungeonMaster();
					// The helper is created only when Application.isPlaying, so outside play mode
					// the calls that go through dungeonMasterBehaviour have no behaviour to use.
					m_instance.instantiateBehaviourHelper();
				}

				return m_instance;
			}
		}

		private DungeonMasterBehaviour dungeonMasterBehaviour {
			get {
				return m_dungeonMasterBehaviour;
			}
		}

		public Dungeon currentDungeon {
			get;
			set;
		}

        public System.Random random
        {
            get { return m_random; }
            set { m_random = value; }
        }

		public int currentDungeonTemplateIndex {
			get;
			set;
		}

		public DungeonDifficulty dungeonDifficulty {
			get;
			set;
		}

		public int dungeonStarLevel {
			get;
			set;
		}

        public string worldMapSceneName {
            get; 
            set; 
        }

        private Vector3 lastPlayerPosition {
            get;
            set;
        }
        
		/// <summary>
		/// Zero when there is no dungeon or it has never been saved.
		/// </summary>
		public float currentDungeonTotalPlaytime { 
			get {
				return currentDungeon != null && HasSavedDungeon(currentDungeon.dungeonId)
					? m_savedDungeons[currentDungeon.dungeonId].timePlayedSeconds : 0f;
			}
		}

		public bool dungeonIsComplete { 
			get { return m_dungeonIsComplete; } 
			// Only a change from false to true runs completion, and it starts before the new value
			// is stored; setting true again does nothing until GenerateDungeon sets it back to
			// false.
			set {
				if(!m_dungeonIsComplete && value) {
					OnDungeonComplete();
				}
				m_dungeonIsComplete = value;
			} 
		}

		public bool completingDungeon {
			get;
			private set;
		}

        public bool isDirectlyTestingRoom { get; set; }

        public bool isLoadingRoom { get; set; }

        public bool isMicroDungeon {
			get {
				return currentDungeon != null ? currentDungeon.isMicroDungeon : false;
			}
		}

		// some dungeons will not save progress back to the save state system
		public bool allowDungeonSave { get; set; }

		public bool isInMajorDungeon {
			get {
				return currentDungeon != null ? !currentDungeon.isMicroDungeon : false;
			}
		}

		~DungeonMaster() {
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("partyChanged", OnPartyChanged);

			if (m_dungeonMasterBehaviourGameObj != null) {
				GameObject.Destroy(m_dungeonMasterBehaviourGameObj);
			}
		}

		void OnPartyChanged(GenericContainer data) {
			SetFighterAssetPriorities();
		}

        private void instantiateBehaviourHelper()
        {
            if (Application.isPlaying)
            {
                // create / find game object so that the attached behaviour can be invoked
                m_dungeonMasterBehaviourGameObj = new GameObject("DungeonMasterHelper");
                m_dungeonMasterBehaviour = m_dungeonMasterBehaviourGameObj.AddComponent<DungeonMasterBehaviour>();
                GameObject.DontDestroyOnLoad(m_dungeonMasterBehaviourGameObj);
            }
        }

        //################################
		// dungeon manipulation
		
        public void DebugLoadRoom(String roomName, String commonSceneName, String commonSceneBundleName, int difficulty, int forceExitFlags, List<EncounterSpawnParams> encounterList)
        {
            dungeonMasterBehaviour.DebugLoadRoom(roomName, commonSceneName, commonSceneBundleName, difficulty, forceExitFlags, encounterList);
        }

        public void GenerateDungeon(Dungeon dungeonTemplate)
        {
            // A null template leaves the current dungeon untouched.
            if (dungeonTemplate != null)
            {
                if (currentDungeon != null)
                {
                    DestroyCurrentDungeon();
                }

                UnpauseDungeonAI();
                
                // Rearms the completion trigger for the new dungeon without running it.
                dungeonIsComplete = false;

				Singleton<DungeonLoadParams>.Instance.Reset();
				Singleton<BattleParams>.Instance.Reset();

                // generate dungeon on start
                currentDungeon = GameObject.Instantiate<Dungeon>(dungeonTemplate);

				// The override goes into the layout params before Load or GenerateDungeon runs, so
				// a freshly built layout uses the console seed.
				if(m_dungeonSeedOverrides.ContainsKey(currentDungeon.dungeonId)) {
					currentDungeon.m_dungeonLayoutParams.randomSeedValue = m_dungeonSeedOverrides[currentDungeon.dungeonId];
				}

                // load the dungeon from its saved state
                if (!LoadDungeon(currentDungeon.dungeonId))
                {
                    // if we contain a saved dungeon, load that
                    // our not, generate a new layout
                    currentDungeon.GenerateDungeon();
                }
            }
        }

		// use this if we need to wait for the dungeon to be destroyed before doing
		// something else.
	    public Coroutine DestroyCurrentDungeon() {
	        if (currentDungeon != null)
	        {
	            // currentDungeon is cleared before the destroy coroutine starts, so during
	            // teardown every null-checking method here already treats the game as having no
	            // dungeon; when there is nothing to destroy the method returns null, so callers
	            // can yield the result either way.
	            Dungeon dungeon = currentDungeon;
	            currentDungeon = null;
	            Singleton<DungeonDirector>.Instance.ClearDungeon();
	            return dungeonMasterBehaviour.DestroyDungeon(dungeon);
	        }

		    return null;
	    }

		public void EnterDungeon(LoadSceneMode loadMode, bool debugEntry = false)
		{
			if (currentDungeon != null) {
				// Entering a dungeon is what lets SaveCurrentDungeon and SetFlag write.
				allowDungeonSave = true;
				currentDungeon.EnterDungeon(loadMode, debugEntry);

				Singleton<SimpleEventSystem>.Instance.NotifyEvent("dungeonStart");
			}
		}

		public void EnterDungeon(DungeonLayout.STileLocation dungeonLocation, LoadSceneMode loadMode)
		{
            if (currentDungeon != null) {
				allowDungeonSave = true;

				currentDungeon.DisableAllRooms();

                currentDungeon.EnterDungeon(dungeonLocation, loadMode);
				SetFighterAssetPriorities();
            }
		}

		public void SetFighterAssetPriorities() {
			if(currentDungeon != null) {
				currentDungeon.SetFighterAssetPriorities();
			}
		}

		public void LoadDungeonSavePoint(DungeonSavePoint savePoint) {
			dungeonMasterBehaviour.LoadDungeonSavePoint(savePoint);
		}

        public void ProcessDungeonEncounterRespawns()
        {
			if (currentDungeon != null) {
				currentDungeon.ProcessEncounterRespawns();
			}
        }

		public void SaveCurrentDungeon() {
			// Overwrites any earlier save for the same id; nothing is stored until EnterDungeon
			// has set allowDungeonSave.
			if(currentDungeon != null && allowDungeonSave) {
				if(!m_savedDungeons.ContainsKey(currentDungeon.dungeonId)) {
					m_savedDungeons.Add(currentDungeon.dungeonId, currentDungeon.Save());
				} else {
					m_savedDungeons[currentDungeon.dungeonId] = currentDungeon.Save();
				}
			}
		}

		public bool HasSavedDungeon(string dungeonId) {
			// Blank ids are rejected before the lookup, so they never match a saved entry.
			return !dungeonId.Blank() && m_savedDungeons.ContainsKey(dungeonId);
		}

		public SavedDungeon GetSavedDungeon(string dungeonId) {
			if(HasSavedDungeon(dungeonId)) {
				return m_savedDungeons[dungeonId];
			}
			return null;
		}

		public DungeonDifficulty GetSavedDifficulty(string dungeonId) {
			if(HasSavedDungeon(dungeonId)) {
				return m_savedDungeons[dungeonId].difficulty;
			}
			// Dungeons with no save report the lowest difficulty.
			return DungeonDifficulty.Difficulty1;
		}

		public bool LoadDungeon(string dungeonId) {
			if (HasSavedDungeon(dungeonId)) {
				var savedDungeon = m_savedDungeons[dungeonId];
				// Expects currentDungeon to be set, as GenerateDungeon ensures before calling.
				currentDungeon.Load(savedDungeon);
				
				return true;
			}
			return false;
		}

		public void ResetDungeon(string dungeonId) {
			if (!dungeonId.Blank() && m_savedDungeons.ContainsKey(dungeonId)) {
				m_savedDungeons.Remove(dungeonId);
			}
		}

        public void ExitToWorldMap(bool saveOnExit = true)
        {
            // prevent player input while loading
            BehaviourSingleton<DungeonPlayer>.Instance.frozen = true;
            
            // The active scene is passed so the helper can leave it for worldMapSceneName.
            dungeonMasterBehaviour.ExitToWorldMap(SceneManager.GetActiveScene(), worldMapSceneName, saveOnExit);
        }

        public void PauseDungeonAI()
        {
            DungeonAI.combatDisabled = true;
            BC.AI.AIBehavior.pauseAILogic = true;
        }

        public void UnpauseDungeonAI()
        {
            DungeonAI.combatDisabled = false;
            BC.AI.AIBehavior.pauseAILogic = false;
        }

        public void EnterCombatScene()
        {
			Debug.Log("Enter combat scene");
			if (currentDungeon != null) {
                currentDungeon.EnterCombatScene();
            } else {
				Debug.Log("No combat scene currently loaded.");
			}
        }

        public void BeginPreloadedBossEncounter(bool useEncounterCombatBackgroundOverride)
		{
			// Nothing happens when there is no dungeon or the boss encounter list is empty.
			if (currentDungeon != null && currentDungeon.bossFightEncounter.Count > 0) {

				// override the current dungeon combat background
				// if the next encounter overrides it
                if (useEncounterCombatBackgroundOverride) {
	                // Only the first spawn with a named combat scene override replaces the loaded
	                // combat scene; later overrides are ignored.
	                foreach (EncounterSpawnParams spawn in currentDungeon.bossFightEncounter) {
	                    if (spawn != null && spawn.combatSceneOverride != null && !spawn.combatSceneOverride.sceneName.Blank()) {
	                        UnloadCombatScene ();
	                        LoadCombatScene (spawn.combatSceneOverride);
	                        break;
	                    }
	                }
				}

				Singleton<BattleParams>.Instance.activePlayerFighter = BehaviourSingleton<DungeonPlayer>.Instance.currFighterStats;
				Singleton<BattleParams>.Instance.fights = FightParams.BuildFightParamsFromSpawnParams(currentDungeon.bossFightEncounter);
                // The argument is true when the boss encounter builds more than one fight.
                BehaviourSingleton<DungeonManager>.Instance.LaunchEncounter(Singleton<BattleParams>.Instance.fights.Count > 1);
			}
		}

		public void RestorePreloadedBossEncounter() {
			// Requires currentDungeon; every boss spawn is respawned so the encounter can be
			// started again.
			foreach (EncounterSpawnParams spawn in currentDungeon.bossFightEncounter) {
				spawn.Respawn();
			}
		}

        public void UnloadCombatScene()
        {
			if (currentDungeon != null) {
                currentDungeon.UnloadCombatScene();
            }
        }

        public bool CombatSceneExists()
        {
			return currentDungeon != null && currentDungeon.combatSceneLoaded;
        }

		public List<DungeonLayout.TileData> GetCurrentDungeonTiles() {
			if (currentDungeon != null)  {
				return currentDungeon.dungeonLayout.GetAllUsedTiles();
			}
			// Returns a fresh empty list rather than null, so GetTileForRoom and other callers can
			// iterate it.
			return new List<DungeonLayout.TileData>();
		}

		public DungeonLayout.TileData GetTileForRoom(Room room) {
			foreach(var tile in GetCurrentDungeonTiles()) {
				// Rooms are compared by reference; the first matching tile wins, and null comes
				// back when no tile holds the room.
				if(tile.roomObj == room) {
					return tile;
				}
			}
			return null;
		}

        public bool IsCombatSceneLoaded()
        {
			if (currentDungeon != null) {
                return currentDungeon.combatSceneLoaded;
            }
            return false;
        }

	    public void DisableCurrentDungeon() {
		    if(currentDungeon != null) {
				currentDungeon.Disable();
            }
	    }

	    public void EnableCurrentDungeon() {
		    if(currentDungeon != null) {
				currentDungeon.Enable();
		    }
	    }

	    public void PostCombatReturnToDungeon() {
			if (currentDungeon != null) {
				currentDungeon.PostCombatReturnToDungeon();
		    }
	    }

        public void ResumeDungeonAudio()
        {
            // Requires currentDungeon, whose game object receives both audio events.
            AkSoundEngine.PostEvent("dungeon_resume_audio", currentDungeon.gameObject);
            
            AkSoundEngine.PostEvent("resume_props", currentDungeon.gameObject);
        }

        public void LoadCombatScene(SceneLoadInfo combatSceneName = null)
        {
            if (currentDungeon != null)
            {
				currentDungeon.LoadCombatScene(combatSceneName);
            }
            else
            {
				Debug.Log("Can not load dungeon combat scene. No dungeon active.");
            }
        }


		public DungeonLayout GetDungeonLayout() {
			if (currentDungeon == null) {
				return null;
			} else {
				return currentDungeon.dungeonLayout;
			}
		}

		// called when the last room is completed
		public void OnDungeonComplete() {

			// Both coroutines run on the helper behaviour, so completion needs play mode.
			m_dungeonMasterBehaviour.StartCoroutine(onDungeonComplete());
			m_dungeonMasterBehaviour.StartCoroutine(Singleton<GameState>.Instance.WaitForSaveComplete());
		}

		IEnumerator onDungeonComplete() {
			// completingDungeon stays true across the two-second delay and every step below.
			completingDungeon = true;
			yield return new WaitForSeconds(2f);

			// Progress is saved before DungeonSessionFinished runs.
			SaveCurrentDungeon();

			currentDungeon.DungeonSessionFinished();

			GetDungeonCompleteRewards();

			// show complete splash
			BehaviourSingleton<DungeonCombatUI>.Instance.ShowDungeonNameplate(Singleton<Localization>.Instance.Get("DungeonUI/DungeonComplete"), currentDungeon.dungeonName);

			// Completion is counted overall, per difficulty, per dungeon id, and per id and
			// difficulty together; the highest difficulty reached is kept per dungeon.
			Singleton<GameState>.Instance.IncreaseGameplayStat("dungeonBeaten", 1);
			Singleton<GameState>.Instance.IncreaseGameplayStat("dungeonComplete", dungeonDifficulty.ToString(), 1);
			Singleton<GameState>.Instance.IncreaseGameplayStat("dungeonComplete", currentDungeon.dungeonId, 1);
			Singleton<GameState>.Instance.IncreaseGameplayStat("dungeonComplete", currentDungeon.dungeonId, dungeonDifficulty.ToString(), 1);
			Singleton<GameState>.Instance.SetMaxGameplayStat("dungeonCompleteHighestDifficulty", currentDungeon.dungeonId, (int)dungeonDifficulty);

			GenericContainer finishedDungeonInfo = new GenericContainer();
			finishedDungeonInfo.Set("completed", true);

			// Starts at 1, so an empty party reports 1; heroes at levels 4 and 7 report 7.
			int maxHerolevel = 1;
			var partyHeroes = Singleton<GameState>.Instance.GetPartyHeroes();
			foreach(var hero in partyHeroes) {
				if(hero.level > maxHerolevel) {
					maxHerolevel = hero.level;
				}
			}
			finishedDungeonInfo.Set("maxHeroLevel", maxHerolevel);

			Singleton<SimpleEventSystem>.Instance.NotifyEvent("dungeonEnd", finishedDungeonInfo);

			Singleton<GameState>.Instance.Autosave();

			completingDungeon = false;
		}

		public void GetDungeonCompleteRewards() {
			// The completion bag is added as one item at the director's encounter level; the loot
			// table, if there is one, is generated and moved wholly into the inventory.
			var bag = currentDungeon != null ? currentDungeon.GetCompletionRewardBag(dungeonDifficulty) : null;
			if(bag != null) {
				var item = new ItemInstance(bag, 1);
				item.rarity = item.rarity;
				item.itemPowerLevel = Singleton<DungeonDirector>.Instance.dungeonEncounterLevel;
				Singleton<GameState>.Instance.inventory.AddItem(item);
			}

			var loot = currentDungeon != null ? currentDungeon.dungeonCompletionReward : null;
			if(loot != null) {
				loot.GenerateLoot();
				loot.TakeAll(Singleton<GameState>.Instance.inventory);
			}
		}

        public int GetFlag(string name)
        {
            // Zero stands for unset: no dungeon, no save or a missing flag all give 0.
            if (currentDungeon != null && this.HasSavedDungeon(currentDungeon.dungeonId))
            {
                int value = 0;
				return m_savedDungeons[currentDungeon.dungeonId].flags.TryGetValue(name, out value) ? value : 0;
            }
            
            return 0;
		}

        public void SetFlag(string name, int value)
        {
            // Creates the save entry first when saving is allowed, so a flag can be set before any
            // other save has happened.
            if (currentDungeon != null && !this.HasSavedDungeon(currentDungeon.dungeonId) && allowDungeonSave)
            {
                this.SaveCurrentDungeon();
            }

			if (currentDungeon == null || !this.HasSavedDungeon(currentDungeon.dungeonId)) {
				return;
			}

			// Zero removes the key, which GetFlag reads back as 0, so only nonzero flags are
			// stored.
			if(value != 0) {
            	m_savedDungeons[currentDungeon.dungeonId].flags[name] = value;
			} else {
				m_savedDungeons[currentDungeon.dungeonId].flags.Remove(name);
			}
		}

        //################################
		// serialization functions

        public void Write(SaveFileWriter sfw)
        {
            string buildString = BattleChasersApplication.GetBuildString(false);
            // A blank build string is written as 1.
            var buildVersion = !buildString.Blank() ? Int32.Parse(buildString) : 1;
            sfw.WriteInt(buildVersion);

            // The layout is build number, entry count, then an id and SavedDungeon data for each
            // entry; Read expects the same order.
            sfw.WriteInt(m_savedDungeons.Count);
            foreach (var keyValue in m_savedDungeons) {
                sfw.WriteString(keyValue.Key);
                keyValue.Value.Write(sfw);
            }
        }

        public void Read(SaveFileReader sfr)
        {
            // Replaces the store instead of merging into it.
            m_savedDungeons = new Dictionary<string, SavedDungeon>();
            var buildVersion = 1;
            // Files below version 70 carry no build number and are treated as build 1.
            if(sfr.version >= 70) {
                buildVersion = sfr.ReadInt();
            }

            int count = sfr.ReadInt();
			for (int i = 0; i < count; ++i) {
	            string id = sfr.ReadString();
	            var savedDungeon = new SavedDungeon();
	            savedDungeon.Read(sfr);
	            m_savedDungeons.Add(id, savedDungeon);
            }

			// Entries are read in full first so the stream is consumed, then all are discarded if
			// the build predates the minimum; for example, build 1 from an old file is dropped
			// whenever the minimum is above 1.
			if (buildVersion < Singleton<GlobalVars>.Instance.dungeonSaveCompatibilityMinChangelist) {
				Reset();
			}
        }

		/// <summary>
		/// Clears saved progress only; seed overrides are kept.
		/// </summary>
		public void Reset() {
			m_savedDungeons.Clear();
		}

        //################################
        // debug console commands

		[Tilde.ConsoleCommand("save_current_dungeon", "Saves current dungeon if one exists and is active.")]
		public static void Command_SaveCurrentDungeon(string[] vals) {
			DungeonMaster.Instance.SaveCurrentDungeon ();
		}

		[Tilde.ConsoleCommand("reset_all_dungeons", "Clears the save state on all dungeons.")]
		public static void Command_ResetAllDungeons(string[] vals) {
			DungeonMaster.Instance.Reset ();
		}

		[Tilde.ConsoleCommand("set_dungeon_seed", "Usage: set_dungeon_seed [dungeon id] [seed value]")]
		public static void Command_SetDungeonSeed(string[] vals) {
			// Needs at least a dungeon id and a seed, and extra values are ignored; the seed
			// applies the next time GenerateDungeon builds that dungeon.
			if (vals.Length >= 2) {
				var dungeonId = vals [0];
				var seed = Int32.Parse (vals [1]);
				DungeonMaster.Instance.m_dungeonSeedOverrides [dungeonId] = seed;
			}
		}

		[Tilde.ConsoleCommand("clear_dungeon_seeds", "Clears all saved dungeon seeds.")]
		public static void Command_ClearDungeonSeeds(string[] vals) {
			DungeonMaster.Instance.m_dungeonSeedOverrides.Clear ();
		}

		[Tilde.ConsoleCommand("list_dungeon_flags", "Show all current dungeon's save flags.")]
		public static void Command_ListDungeonFlags(string[] vals) {
			// Prints only the id when the current dungeon has no saved entry.
			var dungeonId = DungeonMaster.Instance.currentDungeon.dungeonId;
			Debug.LogFormat ("dungeon id: {0}", dungeonId);
			if (DungeonMaster.Instance.m_savedDungeons.ContainsKey (dungeonId)) {
				var flags = DungeonMaster.Instance.m_savedDungeons [dungeonId].flags;
				foreach (var key in flags.Keys) {
					Debug.LogFormat ("{0} = {1}", key, flags [key]);
				}
			}
		}
	} // end public class DungeonMaster {
}

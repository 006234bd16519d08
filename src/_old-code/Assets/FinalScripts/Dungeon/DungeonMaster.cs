/*
 * Runtime side of the dungeon flow. DungeonMasterBehaviour is the single active driver: extra
 * copies destroy themselves in Awake. Its Update blocks UI input while a dungeon is completing or
 * being exited, and it handles a debug key that forces a room exit. Its coroutines restore a save
 * point, tear the dungeon down and load the world map or main menu, destroy a dungeon object, and
 * build a one-room test dungeon from a single room scene. Much of the work is done by calls to
 * DungeonMaster.Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using BC;

namespace BCDungeon {
	[System.Serializable]
	public class DifficultyLevel {
		public DungeonDifficulty difficulty;
		public int level;

		public DifficultyLevel() {}

		public DifficultyLevel(DungeonDifficulty _difficulty, int _level) {
			difficulty = _difficulty;
			level = _level;
		}
	}

	class DungeonMasterBehaviour : MonoBehaviour {
		/// <summary>
		/// The one live instance; set in Awake and cleared in OnDestroy only by that same instance.
		/// </summary>
		static DungeonMasterBehaviour current { get; set; }

		Player playerInput { get; set; }

		public bool exitingDungeon{get;private set;}

		void Awake() {
			exitingDungeon = false;
			if(current != null) {
				// Only this component is destroyed, not its GameObject, when another instance
				// already exists.
				Destroy(this);
			} else {
				current = this;
			}
		}

		void OnDestroy() {
			if(current == this) {
				current = null;
			}
		}

		void Start() {
			// Rewired input for the player id in GlobalVars, used by the debug room-exit shortcut.
			playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
		}
		
		void Update() {
			if(DungeonMaster.Instance.completingDungeon) {
				// Repeated every frame while the dungeon completes, so the pause menu, UI input
				// and book stay blocked.
				Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();
				Singleton<AirshipUIManager>.Instance.SuppressUIInput(InputSchemeType.UI);
				UIBehaviourSingleton<BigBookUI>.Instance.Suppress ();
			}

			if(exitingDungeon) {
				// Input suppression is renewed every frame until exitToWorldMap clears
				// exitingDungeon.
				Singleton<InputSchemeManager>.Instance.SuppressSchemes(InputSchemeType.ALL, 10);
			}

			var dng = DungeonMaster.Instance.currentDungeon;
			if(dng != null && dng.currentRoom != null) {
				if(GameKey.GetDebugButtonDown(playerInput, RewiredConsts.Action.Debug_Auto_Walls)) {
					float axisX = playerInput.GetAxis(RewiredConsts.Action.Menu_Horizontal);
					float axisY = playerInput.GetAxis(RewiredConsts.Action.Menu_Vertical);
					// The vertical axis is checked first. Example: axisY 0 and axisX -1 choose
					// West; a diagonal with axisY above 0 chooses North.
					if(axisY > 0) {
						forceRoomExitFromDir(ECardinalDirection.North);
					} else if(axisY < 0) {
						forceRoomExitFromDir(ECardinalDirection.South);
					} else if(axisX < 0) {
						forceRoomExitFromDir(ECardinalDirection.West);
					} else if(axisX > 0) {
						forceRoomExitFromDir(ECardinalDirection.East);
					}
				}
			}
		}

		public void ExitToWorldMap(UnityEngine.SceneManagement.Scene sceneExitingFrom, string worldMapSceneName, bool autoSave) {
			StartCoroutine(exitToWorldMap(sceneExitingFrom, worldMapSceneName, autoSave));
		}

		public void LoadDungeonSavePoint (DungeonSavePoint savePoint) {
			StartCoroutine(loadDungeonSavePoint(savePoint));
		}

        IEnumerator loadDungeonSavePoint(DungeonSavePoint savePoint)
        {
            // An empty save point does nothing. Hero stats are restored only when the party size
            // matches the saved list.
            if (savePoint.savedFighterStats.Count > 0)
            {
                if (Singleton<GameState>.Instance.GetPartyHeroes().Count == savePoint.savedFighterStats.Count)
                {
                    foreach (var fs in savePoint.savedFighterStats)
                    {
                        Singleton<GameState>.Instance.SetHeroStats(fs.record.id, fs);
                    }

                    var fighterInfos = Singleton<GameState>.Instance.GetPartyHeroes();
                    for (int i = 0; i < fighterInfos.Count; i++)
                    {
                        // Copies the new stats into DungeonManager's fighters by index, so that
                        // list must be at least as long as the party.
                        BehaviourSingleton<DungeonManager>.Instance.fighters[i].SetInfo(fighterInfos[i]);
                    }
                }

                if (BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom != savePoint.occupiedRoom)
                {
                    // Re-enters the dungeon at the saved tile only when the player is in a
                    // different room.
                    BCDungeon.DungeonMaster.Instance.currentDungeon.EnterDungeon(savePoint.tileLocation, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                }

                // Waits until the save point's room is active, so MoveToSavePoint works on a room
                // that is live.
                while (!savePoint.occupiedRoom.gameObject.activeInHierarchy)
                {
                    yield return null;
                }

                savePoint.MoveToSavePoint();
            }
        }

		IEnumerator exitToWorldMap(UnityEngine.SceneManagement.Scene sceneExitingFrom, string worldMapSceneName, bool autoSave) {
			// Set first, so Update keeps input suppressed for the whole exit.
			exitingDungeon = true;
			Singleton<InputSchemeManager>.Instance.SuppressSchemes(InputSchemeType.ALL, 10);
			AkSoundEngine.PostEvent("stop_all", gameObject);
			BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(1f);

			if(autoSave) {
				Singleton<GameState>.Instance.Autosave(false);
				yield return StartCoroutine(Singleton<GameState>.Instance.WaitForSaveComplete());
			}
			
			// Waits for any save in progress even when autoSave is false.
			yield return StartCoroutine(Singleton<GameState>.Instance.WaitForSaveComplete());

			yield return new WaitForSeconds(1f);

			BehaviourSingleton<LoadingScreen>.Instance.Show(true);
			BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0f, 0f);
			BehaviourSingleton<Notification>.Instance.Set(string.Empty, 2.5f);

			BehaviourSingleton<LoadingScreen>.Instance.SetStatus("Destroy dungeon", 5f);
			yield return null;

			// These values are read before currentDungeon is set to null below, and they are
			// needed for the return event and the day advance.
			string dungeonId = BCDungeon.DungeonMaster.Instance.currentDungeon.dungeonId;
			bool notMicroDungeon = !BCDungeon.DungeonMaster.Instance.isMicroDungeon;
			bool dungeonWasCompleted = BCDungeon.DungeonMaster.Instance.dungeonIsComplete;

			var tempScene = default(UnityEngine.SceneManagement.Scene);
			if(sceneExitingFrom.IsValid()) {
				BCDungeon.DungeonMaster.Instance.currentDungeon = null;
				Singleton<DungeonDirector>.Instance.ClearDungeon();

				// A temporary empty scene becomes active so the dungeon scene can be unloaded;
				// Unity will not unload the last loaded scene.
				tempScene = UnityEngine.SceneManagement.SceneManager.CreateScene("TempForUnloadingDungeon");
				UnityEngine.SceneManagement.SceneManager.SetActiveScene(tempScene);
				yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneExitingFrom.name);
				
				#region Unloading Dungeon
				
				BC.FighterCombatResourceManager.Instance.ReleaseEverything(false);
				// The application-wide unused-asset unload runs only when UnloadUnwanted returns
				// true.
				if(ResourceSystem.Instance.UnloadUnwanted()){
					var _co = StartCoroutine(BattleChasersApplication.UnloadUnusedAssets());
					if(_co != null) yield return _co;
				}

				#endregion
			} else {
				// Without a valid scene to unload, the dungeon object is destroyed by the
				// DestroyDungeon coroutine path instead.
				yield return BCDungeon.DungeonMaster.Instance.DestroyCurrentDungeon();
			}

			// A blank world map name means returning to the main menu instead (else branch).
			bool shouldLoadWorldMap = !worldMapSceneName.Blank();
			if(shouldLoadWorldMap) {
				BehaviourSingleton<LoadingScreen>.Instance.SetStatus("Loading worldmap scene", 10f);
				yield return null;

				SceneLoadInfo loadInfo = new SceneLoadInfo(worldMapSceneName, "worldmap");
				StartCoroutine(loadInfo.LoadScene(UnityEngine.SceneManagement.LoadSceneMode.Additive));
				
				// Waits only until loading has started; the real wait is for WorldMap.current
				// below.
				while(!loadInfo.isLoading) {
					yield return null;
				}
				YieldInstruction waitHalfASecond = new WaitForSeconds(0.5f);
				while(WorldMap.current == null) {
					yield return waitHalfASecond;
					// Loading progress maps into 10 to 50 percent. Example:
					// asyncOperation.progress 0.5 gives 10+0.5*40 = 30.
					BehaviourSingleton<LoadingScreen>.Instance.SetStatus(string.Empty, 10+loadInfo.asyncOperation.progress*40);
				}

				UnityEngine.SceneManagement.SceneManager.SetActiveScene(loadInfo.scene);
				if(tempScene.IsValid()) {
					// The temporary scene is unloaded only after the world map scene has been made
					// active.
					yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(tempScene.name);
				}

				BC.GenericContainer data = new BC.GenericContainer();
				data.Set<string>("dungeonId", dungeonId);
				data.Set<bool>("dungeonComplete", dungeonWasCompleted);

				Singleton<SimpleEventSystem>.Instance.NotifyEvent("ReturnToWorldMapFromDungeon", data);

                Singleton<GameState>.Instance.ClearMysteryBoxItem();
                
                // The day advances only for a completed dungeon that is not a micro dungeon.
                if (dungeonWasCompleted && notMicroDungeon)
                {
                    Singleton<GameState>.Instance.GoNextDay(true);
                }
			} else {
				// Open popups and overlays are closed before the main menu scene replaces
				// everything.
				if(BehaviourSingleton<MoviePlayer>.Exists) {
					BehaviourSingleton<MoviePlayer>.Instance.Clear();
				}
				if(BehaviourSingleton<StoryPopupManager>.Exists) {
					BehaviourSingleton<StoryPopupManager>.Instance.ClearAndClose();
				}
				if(UIBehaviourSingleton<BigBookUI>.Exists) {
					UIBehaviourSingleton<BigBookUI>.Instance.CloseBook();
				}
				if(BehaviourSingleton<LorePopupManager>.Exists) {
					BehaviourSingleton<LorePopupManager>.Instance.Hide();
				}

				// Not waited on here, unlike the branch above.
				BCDungeon.DungeonMaster.Instance.DestroyCurrentDungeon();
				AkSoundEngine.PostEvent("stop_all", gameObject);
                // Single-mode load, so every open scene is replaced by MainMenu.
                UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");

                BehaviourSingleton<LoadingScreen>.Instance.Show(false);

            }

            // Cleared on both paths, which ends the per-frame input suppression in Update.
            exitingDungeon = false;
            yield return null;
		}

		#region Destroy dungeon
			public Coroutine DestroyDungeon(Dungeon dungeon) {
				return StartCoroutine(this.destroyDungeon(dungeon));
			}

			IEnumerator destroyDungeon(Dungeon dungeon) {
				// The object is deactivated at once because Destroy only takes effect at the end
				// of the frame. The yield after it lets the object be gone before resources are
				// released.
				dungeon.gameObject.SetActive(false);
				Destroy(dungeon.gameObject);
				yield return null;

				BC.FighterCombatResourceManager.Instance.ReleaseEverything(false);
				Coroutine _co = StartCoroutine(BattleChasersApplication.UnloadUnusedAssets());
				if(_co != null) yield return _co;
			}
		#endregion

		void forceRoomExitFromDir(ECardinalDirection dir) {
			// Ignored while a room is still loading.
			if(BCDungeon.DungeonMaster.Instance.isLoadingRoom) return;

			var dng = BCDungeon.DungeonMaster.Instance.currentDungeon;
			var exit = dng.currentRoom.GetExit(dir);
			if(exit != null) {
				Debug.Log("Force exiting room " + dir);
				exit.UseExit();
			} else {
				Debug.Log("No exit available from dir: " + dir);
			}
		}

		public void DebugLoadRoom(string roomName, string commonSceneName, string commoneSceneBundleName, int difficulty, int forceExitFlags, List<EncounterSpawnParams> spawnList) {
			// The flag is set on DungeonMaster before the coroutine starts.
			BCDungeon.DungeonMaster.Instance.isDirectlyTestingRoom = true;
			StartCoroutine(_debugLoadRoom(roomName, commonSceneName, commoneSceneBundleName, difficulty, forceExitFlags, spawnList));
		}

		IEnumerator _debugLoadRoom(string roomName, string commonSceneName, string commonSceneBundleName, int difficulty, int forceExitFlags, List<EncounterSpawnParams> spawnList) {
			Debug.Log("Room scene is being loaded directly.");

			// Builds a one-room dungeon in code around the named room scene. DontDestroyOnLoad
			// keeps the temporary object alive through the Single-mode load below.
			BCDungeon.DungeonMaster.Instance.Reset();

			var dungeonDebugObj = new GameObject("Temp Dungeon Object");
			DontDestroyOnLoad(dungeonDebugObj);

			var dungeonComponent = dungeonDebugObj.AddComponent<Dungeon>();
			dungeonComponent.OverrideDungeonId("test");
			// A given spawn list replaces the encounter setup, with aggressiveness 0 and 1024
			// points and one extra level for every difficulty entry.
			if(spawnList != null && spawnList.Count > 0) {
				dungeonComponent.m_dungeonDirectorParams.encounterParams.encounterList = spawnList;
				dungeonComponent.m_dungeonDirectorParams.encounterParams.difficultyAggressiveness = 0;
				foreach(var _dif in dungeonComponent.m_dungeonDirectorParams.encounterParams.totalEncounterPointsPerDifficulty) {
					_dif.totalEncounterPoints = 1024;
					_dif.maxExtraEncounterLevels = 1;
				}
			}
			dungeonComponent.m_preloadedScenesInfo.Add(new SceneLoadInfo("DungeonCommon", "dungeon_common"));
			dungeonComponent.m_preloadedScenesInfo.Add (new SceneLoadInfo (commonSceneName, commonSceneBundleName));

			var roomParamObj = new GameObject("TempDungeonRoomParams");
			roomParamObj.transform.SetParent(dungeonDebugObj.transform);

			var thisRoomParam = roomParamObj.AddComponent<DungeonRoomParams>();
			thisRoomParam.m_roomName = roomName;
			// The room gets exactly one exit, facing south, which matches the layout's start
			// direction below.
			thisRoomParam.m_exitDirections = new SExitParams[1];
			thisRoomParam.m_exitDirections[0].exitDirection = ECardinalDirection.South;


			dungeonComponent.m_rooms.Add(thisRoomParam);

			dungeonComponent.m_combatScenesInfo.Add(new SceneLoadInfo("BG_WV_Snow_A_Light", "combat_backgrounds"));

			// A 1x1 layout that generates a single room.
			dungeonComponent.m_dungeonLayoutParams.dungeonWidth = 1;
			dungeonComponent.m_dungeonLayoutParams.dungeonLength = 1;
			dungeonComponent.m_dungeonLayoutParams.numRoomsToGenerate = 1;
			dungeonComponent.m_dungeonLayoutParams.maxBranchDepth = 1;
			dungeonComponent.m_dungeonLayoutParams.maxRoomBranches = 1;
			dungeonComponent.m_dungeonLayoutParams.startDirection = ECardinalDirection.South; 

			// Clamps difficulty to 1..5. Example: 0 becomes 1 and 7 becomes 5.
			int dungeonDifficulty = Mathf.Min (Mathf.Max (difficulty, 1), 5);
			BCDungeon.DungeonMaster.Instance.dungeonStarLevel = dungeonDifficulty;
			dungeonComponent.m_starLevel = dungeonDifficulty;

			BCDungeon.DungeonMaster.Instance.GenerateDungeon(dungeonComponent);

			var startTile = BCDungeon.DungeonMaster.Instance.currentDungeon.dungeonLayout.GetStartTile();
			// Sets the start tile's required exit flags to the caller's forceExitFlags before the
			// dungeon is entered.
			startTile.requiredExitDirFlags = forceExitFlags;

			BCDungeon.DungeonMaster.Instance.EnterDungeon(UnityEngine.SceneManagement.LoadSceneMode.Single, false);

			//Yield until the dungeon is fully loaded, or we'll destroy it and get errors for anything that needs instantiation from the resource system.
			while(! BCDungeon.DungeonMaster.Instance.currentDungeon.allRoomsLoaded) {
				yield return new WaitForEndOfFrame();
			}

			SavedRoom sr = new SavedRoom();
			var dung = BCDungeon.DungeonMaster.Instance.currentDungeon;
			// Once the dungeon has loaded, the current room's state is saved into a new SavedRoom,
			// and the room scene is then unloaded by name.
			dung.currentRoom.Save(sr);

			UnityEngine.SceneManagement.SceneManager.UnloadScene(roomName);
		}
	}
}

/*
 * Runs the move from the world map into a dungeon as coroutines. EnterDungeon and EnterDungeonSet
 * ignore a null dungeon; otherwise they start a sequence that pauses the game and fades out unless
 * loading in the background. It then unloads sound banks under the current world map and generates
 * the dungeon. It waits for the dungeon to exist, saves and hides the world map, releases combat
 * resources and enters the dungeon. Finally it records entry stats, unpauses and waits for every
 * room to load. isEnteringDungeon is true for the whole sequence, and Update reads it to suppress
 * the big book UI and pause menu each frame.
 */
using UnityEngine;
using System.Collections;
using BCDungeon;
using UnityEngine.SceneManagement;
using Tilde;
using System.Collections.Generic;
using AssetBundles;

namespace BC
{
	public class StartDungeonTransition : BehaviourSingleton<StartDungeonTransition> {
		public bool isEnteringDungeon { get; private set; }

		void Awake () {
			// Registers this object as the BehaviourSingleton instance; OnDestroy removes it
			// again.
			StartDungeonTransition.RegisterSingletonInstance(this);

			isEnteringDungeon = false;
		}

		void OnDestroy()
		{
			StartDungeonTransition.DeregisterSingletonInstance(this);
		}

		public IEnumerator EnterDungeonSetSequence(DungeonSet dungeon, int scenarioIndex, DungeonDifficulty difficulty) {
			isEnteringDungeon = true;

			yield return StartCoroutine(PreGenerateSequence());

			dungeon.GenerateDungeonIndex(scenarioIndex, difficulty);

			yield return StartCoroutine(PostGenerateSequence());

			isEnteringDungeon = false;
		}

		public IEnumerator EnterDungeonSequence(Dungeon dungeon, int startLevel = 1, DungeonDifficulty difficulty = DungeonDifficulty.Difficulty1, bool loadInBackground = false) {
			isEnteringDungeon = true;

			yield return StartCoroutine(PreGenerateSequence(loadInBackground));

			DungeonMaster.Instance.dungeonDifficulty = difficulty;
			DungeonMaster.Instance.dungeonStarLevel = startLevel;
			DungeonMaster.Instance.GenerateDungeon(dungeon);

			yield return StartCoroutine(PostGenerateSequence(loadInBackground));

			isEnteringDungeon = false;
		}



		IEnumerator PreGenerateSequence(bool loadInBackground = false) {
			Slomo.Instance.SetPaused (true);

			if (!loadInBackground) {
				// The fade is skipped when the loading screen is already up, but the one-second
				// wait still runs, matching the one-second fade.
				if (!LoadingScreen.Instance.gameObject.activeInHierarchy) {
					ScreenFade.Instance.FadeToBlack (1f);
				}
				yield return new WaitForRealSeconds (1f);
			}

			if (WorldMap.current != null) {
				DungeonMaster.Instance.worldMapSceneName = WorldMap.current.gameObject.name;

				AkBank[] banks = WorldMap.current.GetComponentsInChildren<AkBank> ();
				if (banks != null) {
					for (int i = 0; i < banks.Length; ++i) {
						banks [i].UnloadBank (banks [i].gameObject);
					}
				}

				yield return null;
			}
		}

		IEnumerator PostGenerateSequence(bool loadInBackground = false) {
			// Generation may set currentDungeon on a later frame; the steps below dereference it,
			// so they wait for it.
			while (DungeonMaster.Instance.currentDungeon == null) {
				yield return null;
			}
			// World map state is saved while its object is still active, before it is deactivated.
			GameState.Instance.SaveWorldMapState();
			if (WorldMap.current != null) {
				WorldMap.current.gameObject.SetActive (false);
			}
			
			FighterCombatResourceManager.Instance.ReleaseEverything (false);

			DungeonMaster.Instance.EnterDungeon(LoadSceneMode.Single, false);

			//Add recorded statistics if necessary
			if(!DungeonMaster.Instance.currentDungeon.isMicroDungeon)
			{
				// Micro dungeons and dungeons with no id record no entry statistics.
				string dungeonId = DungeonMaster.Instance.currentDungeon.dungeonId;
				if (!string.IsNullOrEmpty(dungeonId))
				{
					//This needs to come first because the statistic grabbing code will increment the uniqueDungeonEntered count when it does not find any instances of a previous dungeon
					if (GameState.Instance.GetGameplayStat("dungeonEntered", dungeonId, string.Empty) == 0) GameState.Instance.IncreaseGameplayStat("uniqueDungeonEntered", 1);

					// Example: on the first entry to a dungeon its per-id count is 0, so
					// uniqueDungeonEntered, dungeonEntered and the per-id count each rise by 1;
					// later entries raise only the last two.
					GameState.Instance.IncreaseGameplayStat("dungeonEntered", 1);

					//Record stats for specific dungeons, save them on a by-dungeon-id basis
					GameState.Instance.IncreaseGameplayStat("dungeonEntered", dungeonId, 1);
				}
			}
			
			// The game resumes before the room wait, and isEnteringDungeon, with the menu
			// suppression, stays on until all rooms report loaded.
			Slomo.Instance.SetPaused(false);

			while (!DungeonMaster.Instance.currentDungeon.allRoomsLoaded) {
				yield return null;
			}
		}

		void Update()
		{
			if (isEnteringDungeon)
			{
				UIBehaviourSingleton<BigBookUI>.Instance.Suppress();
				Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();
			}
		}

		public void EnterDungeonSet(DungeonSet dungeon, int scenarioIndex, DungeonDifficulty difficulty) {
			if (dungeon != null) {
				StartCoroutine( EnterDungeonSetSequence(dungeon, scenarioIndex, difficulty));
			}
		}

		public void EnterDungeon(Dungeon dungeon, int starLevel, DungeonDifficulty difficulty, bool loadInBackground = false) {
			if (dungeon != null) {
				StartCoroutine( EnterDungeonSequence(dungeon, starLevel, difficulty, loadInBackground ) );
			}
		}
	}

	public class DungeonConsoleCommands {
		[ConsoleCommand("enter_dungeon", "Enter dungeon. Usage: [Dungeon Name]")]
		public static void Command_EnterDungeon( string[] vals )
		{
			string dname = string.Empty;
			if (vals.Length > 0)
			{
				dname = vals[0];
			
				if (!string.IsNullOrEmpty(dname))
				{
					// IsDone is checked once, right after the request, so the command enters the
					// dungeon only when the template is already available; otherwise it only logs.
					AssetBundleLoadAssetOperation dungeonTemplateBundleOperation = AssetBundleManager.LoadAssetAsync("dn_templates", dname, typeof(Dungeon));
					if(dungeonTemplateBundleOperation.IsDone())
					{
						Dungeon dungeonTarget = dungeonTemplateBundleOperation.GetAsset<Dungeon>();
						BehaviourSingleton<StartDungeonTransition>.Instance.EnterDungeon(dungeonTarget, 1, DungeonDifficulty.Difficulty1, false);
					}
					else
					{
						Debug.LogFormat("Dungeon template {0} was not loaded or could not be found", dname);
					}
				}
				else
				{
					Debug.LogFormat ("No valid dungeon passed for command enter_dungeon");
				}
			}
			else
			{
				Debug.LogFormat ("No valid dungeon passed for command enter_dungeon");
			}
		}
	};
}

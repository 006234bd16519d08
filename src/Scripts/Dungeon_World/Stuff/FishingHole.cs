/*
 * Turns a world object into a fishing spot. When the current room tile has no encounters,
 * interacting loads a fishing minigame scene additively, configures its FishingManager and merges
 * it into this object's scene. The minigame then starts while input is suppressed. It is loaded
 * once and kept, and its remaining fish count is mirrored every frame; when that count or the
 * configured quantity reaches zero, the parent object is deactivated. Remaining fish and the day
 * they were spawned are saved through the nested SaveState, and a save from an earlier day refills
 * the stock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BCDungeon;
namespace BC 
{
    class FishingHole : MonoBehaviour, IInteractable, ISaveable
    {
        [SerializeField] string m_fishingSceneName;
        [SerializeField] string m_fishingSceneAssetBundleName;
        [SerializeField] GameObject m_fishingArtPrefab;
        [SerializeField] FishSelectionTable m_fishSelectionTableOverride;

        [SerializeField] GameObject m_visual;
        /// <summary>
        /// Upper bound on the fish offered per session; a value of zero or less hides the spot on
        /// the next Update.
        /// </summary>
        [SerializeField] public int m_fishQuantity;

        /// <summary>
        /// When zero or less, the level comes from the dungeon encounter parameters, or is 1
        /// outside a dungeon.
        /// </summary>
        [Tooltip("Value of <= 0 will inherit the dungeon encounter level.")]
        [SerializeField] int m_fishLevel;

        public Transform cachedTransform { get; private set; }

        public FishSelectionTable fishingSelectionTable { get; set; }

        AsyncOperation asyncLoadObj { get; set; }
        FishingManager fishingGame { get; set; }
        /// <summary>
        /// Object destroyed together with this component: either the minigame root itself or the
        /// room-named wrapper built around it.
        /// </summary>
        GameObject fishingGameHolderObj { get; set; }

        /// <summary>
        /// Fish left at this spot, clamped against m_fishQuantity when handed to the minigame; 99
        /// is the full stock both here and after a day change in FromSaveState.
        /// </summary>
        private int m_fishRemaining = 99;
        /// <summary>
        /// Game day on which the minigame was first loaded or the state last restored; saved so
        /// FromSaveState can tell whether the stock should refill.
        /// </summary>
        private int m_daySpawned;

        public GameObject visual
        {
            get
            {
                return (m_visual != null) ? m_visual : gameObject;
            }
        }

        public bool hasFishingTableOverride => m_fishSelectionTableOverride != null;

        private void Awake()
        {
            if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
            {
                return;
            }
            cachedTransform = transform;
            if (m_fishSelectionTableOverride != null)
            {
                fishingSelectionTable = m_fishSelectionTableOverride;
            }
        }

        private void Start()
        {
            if (!GlobalVars.Instance.fishingEnabled)
            {
                // Deactivates the whole parent rather than this component, so the spot disappears
                // from the level.
                cachedTransform.parent.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (fishingGame != null)
            {
                // Once loaded, the minigame owns the live count; copying it keeps the hide check
                // below and later saves in step with play.
                m_fishRemaining = fishingGame.fishRemaining;
            }

            if (m_fishQuantity <= 0 || m_fishRemaining <= 0)
            {
                cachedTransform.parent.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (fishingGameHolderObj != null)
            {
                Destroy(fishingGameHolderObj);
            }
        }

        /// <summary>
        /// Does its work only while no minigame exists, so repeated interactions reuse the one
        /// already merged into this scene. Fish resources are loaded first, then the scene, and the
        /// manager is configured while still inactive.
        /// </summary>
        IEnumerator loadFishingScene()
        {
            if (fishingGame == null)
            {
                m_daySpawned = GameState.Instance.currentDay;

                // Every fish record adds its resource references and the loads go out in one
                // request; polling isLoading keeps the scene from loading before the fish assets
                // exist.
                foreach (var fishRec in FishRecord.All)
                {
                    fishRec.AddRefResources();
                }
                ResourceSystem.Instance.RequestLoads();
                while (ResourceSystem.Instance.isLoading)
                {
                    yield return null;
                }

                SceneLoadInfo sceneToLoad = new SceneLoadInfo(m_fishingSceneName, m_fishingSceneAssetBundleName);
                yield return StartCoroutine(sceneToLoad.LoadScene(UnityEngine.SceneManagement.LoadSceneMode.Additive));
            

                // The loaded scene's root object is expected to carry the FishingManager that
                // everything below configures.
                fishingGame = sceneToLoad.rootObject.GetComponent<FishingManager>();

                var fishingScene = fishingGame.gameObject.scene;

                if (m_fishingArtPrefab != null)
                {
                    fishingGame.LoadArtPrefab(m_fishingArtPrefab);
                }

                // A table set from outside or from the override wins. Otherwise, inside a dungeon,
                // a one-entry table is built whose only tag is the encounter level; level 5, for
                // example, yields an object named FishTable:5 with the tag "5". Outside a dungeon
                // with no table, the manager keeps whatever table it already has.
                if (fishingSelectionTable != null)
                {
                    fishingGame.fishSelectionTable = fishingSelectionTable;
                }
                else if (DungeonMaster.Instance.currentDungeon != null)
                {
                    int dungeonEncounterLevel = DungeonDirector.Instance.dungeonEncounterLevel;
                    GameObject generatedFishingTableObj = new GameObject($"FishTable:{dungeonEncounterLevel}");
                    // Parenting under this hole ties the generated table's lifetime to it.
                    generatedFishingTableObj.transform.SetParent(cachedTransform);
                    FishSelectionTable generatedFishTable = generatedFishingTableObj.AddComponent<FishSelectionTable>();

                    generatedFishTable.m_itemEntries = new ItemEntry[1];
                    generatedFishTable.itemEntries[0] = new ItemEntry();
                    generatedFishTable.itemEntries[0].tags = new string[1];
                    generatedFishTable.itemEntries[0].tags[0] = $"{dungeonEncounterLevel}";
                    fishingGame.fishSelectionTable = generatedFishTable;
                }
                // For example, m_fishQuantity 3 with 99 remaining offers 3 fish; with only 1
                // remaining it offers 1.
                fishingGame.fishQuantity = Mathf.Min(m_fishQuantity, m_fishRemaining);
                if (m_fishLevel <= 0)
                {
                    if (DungeonMaster.Instance.currentDungeon != null)
                    {
                        fishingGame.fishLevel = DungeonDirector.Instance.directorParams.encounterParams.encounterLevel;
                    }
                    else
                    {
                        fishingGame.fishLevel = 1;
                    }
                }
                else
                {
                    fishingGame.fishLevel = m_fishLevel;
                }
                // Stays inactive until startFishing enables it, so merging and reparenting finish
                // before it runs.
                fishingGame.gameObject.SetActive(false);

                // After the merge the minigame objects belong to this object's scene, which is why
                // OnDestroy removes them through fishingGameHolderObj.
                UnityEngine.SceneManagement.SceneManager.MergeScenes(fishingScene, gameObject.scene);
                fishingGameHolderObj = fishingGame.gameObject;
                var currentRoom = gameObject.GetComponentInParent<Room>();
                if (currentRoom != null)
                {
                    // In order to differentiate fishing holes in different rooms but in the same scene.
                    var roomNameParent = new GameObject($"{currentRoom.name}::{gameObject.GetPath()}");
                    fishingGame.cachedTransform.SetParent(roomNameParent.transform);
                    fishingGameHolderObj = roomNameParent;
                }
            }
        }

        public bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
        {
            return GlobalVars.Instance.fishingEnabled;
        }

        /// <summary>
        /// Always reports the interaction as handled, even when enemies block fishing and only a
        /// toast appears. The Fishing book page unlocks on each start.
        /// </summary>
        public bool Interact(DungeonFighter f, SkillInstance si)
        {
            if (!BCDungeon.DungeonMaster.Instance.currentDungeon.currRoomTile.hasAnyEncounters)
            {
                ProgressionRecord.UnlockBookPage(BigBookUI.Page.Fishing);
                StartCoroutine(startFishing());
            }
            else
            {
                NarrativeToastsManager.Instance.ShowNarrativeToast(Localization.Instance.Get("DungeonUI/CannotUseEnemies"), 2.0f);
            }
            return true;
        }

        public bool StopInteract()
        {
            return true;
        }

        public void CancelInteract()
        {
        }

        IEnumerator startFishing()
        {
            if (GlobalVars.Instance.fishingEnabled)
            {
                // Input stays suppressed for the whole load and setup, so the player cannot act
                // while the scene streams in.
                InputSchemeManager.Instance.StartSuppressingSchemes(this, InputSchemeType.All);
                yield return StartCoroutine(loadFishingScene());

                fishingGame.gameObject.SetActive(true);

                fishingGame.SetFishermanVisual(DungeonPlayer.Instance.currFighterStats);
                fishingGame.StartFishing();
            

                InputSchemeManager.Instance.EndSuppressAllSchemes();
            }
        }

        /// <summary>
        /// A live minigame reports its own remaining count; otherwise the stored count, clamped to
        /// the quantity, is saved.
        /// </summary>
        public BaseSaveState ToSaveState()
        {
            return new FishingHole.SaveState(this)
            {
                fishQuantityRemaining = (fishingGame != null) ? fishingGame.fishRemaining : Mathf.Min(m_fishQuantity, m_fishRemaining),
                daySpawned = m_daySpawned
            };
        }
        /// <summary>
        /// Example: a state saved on day 3 and loaded on day 4 gives 99 fish, while loading it on
        /// day 3 restores the saved count. Either way the spawn day becomes today. A state of
        /// another type is ignored.
        /// </summary>
        public void FromSaveState(BaseSaveState bss)
        {
            var state = bss as SaveState;
            if (state != null)
            {
                // Reset to 99 if the day spawned was not today
                m_fishRemaining = GameState.Instance.currentDay > state.daySpawned ? 99 : state.fishQuantityRemaining;
                m_daySpawned = GameState.Instance.currentDay;
            }
        }

        public class SaveState : BaseSaveState
        {
            public int fishQuantityRemaining;

            public int daySpawned;

            public SaveState(MonoBehaviour beh) : base(beh) {}
            public SaveState(string id) : base(id) {}

            public override void Read(SaveFileReader sfr)
            {
                // Saves older than format 74 read nothing, not even the base data. Formats 74 to
                // 77 add the fish count, and 78 onward also add the spawn day, which otherwise
                // keeps its current value.
                if (sfr.version >= 74)
                {
                    base.Read(sfr);
                    fishQuantityRemaining = sfr.ReadInt();
                    if (sfr.version >= 78)
                    {
                        daySpawned = sfr.ReadInt();
                    }
                }
            }

            /// <summary>
            /// Clears only the fish count; daySpawned keeps its value.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                fishQuantityRemaining = 0;
            }

            /// <summary>
            /// Always writes the newest layout, the one Read expects for format 78 and above.
            /// </summary>
            public override void Write(SaveFileWriter sfw)
            {
                base.Write(sfw);
                sfw.WriteInt(fishQuantityRemaining);
                sfw.WriteInt(daySpawned);
            }
        }
    }
}

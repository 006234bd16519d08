/*
 * Builds a grid-based dungeon, loads every room scene into one merged scene, and moves the player
 * between rooms, combat backgrounds and the world map. GenerateLayout or Load creates the
 * DungeonLayout and sets the current tile. EnterDungeon then runs _enterDungeon, which loads the
 * preload scenes and then LoadAllRooms, where loadRoom and processRoomToTile hand rooms over one
 * at a time through the isProcessingRoom flag before EnterRoom activates the current room. Room
 * exit events call OnPlayerExitRoom and MoveToRoom, which swap currRoomTile and re-rank fighter
 * asset loading with SetFighterAssetPriorities. Combat backgrounds are cached per SceneLoadInfo
 * and switched by EnterCombatScene and _postCombatReturnToDungeon, while Save and Load copy
 * per-tile state to and from SavedDungeon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AssetBundles;
using BC;
using BCDungeon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Rewired;
using Tilde;
using Random = UnityEngine.Random;

/*
 * The root Unity behavior for a dungeon.
 * Handles loading all rooms, descending into each room, etc.
 * */
public class Dungeon : MonoBehaviour {
    /************ SERIALIZED VARS ************/

    //This is the dungeon-by-dungeon unique ID.
    [SerializeField] private string m_dungeonId;

    /// <summary>
    /// Localization key read by dungeonTypeName; unlike the other name properties it is used as the
    /// whole key, with no dungeon id inserted.
    /// </summary>
    [SerializeField] private string m_dungeonTypeLocId = "DungeonType/Dungeon";

    /// <summary>
    /// Public and serialized, so it can be set in the inspector or by other code; starLevel only
    /// reads it.
    /// </summary>
    [SerializeField] public int m_starLevel = 1;

    public string dungeonId
    {
        get { return m_dungeonId; }
    }

    public string dungeonName
    {
        // Builds the key from the current id, e.g. an id of cave1 looks up "Dungeon/cave1"; after
        // OverrideDungeonId the lookups use the new id.
        get { return Singleton<Localization>.Instance.Get(string.Format("Dungeon/{0}", dungeonId)); }
    }

    public string scenarioName
    {
        get { return Singleton<Localization>.Instance.Get(string.Format("Lore/Dungeon/{0}/title", dungeonId)); }
    }

    public string scenarioDescription
    {
        get { return Singleton<Localization>.Instance.Get(string.Format("Lore/Dungeon/{0}/description", dungeonId)); }
    }

    public string dungeonTypeName
    {
        get { return Singleton<Localization>.Instance.Get(m_dungeonTypeLocId); }
    }

    public int starLevel
    {
        get { return m_starLevel; }
    }

    /// <summary>
    /// Audio event string passed to AudioUtil.PostAudioEvents in _enterDungeon, except on debug
    /// room entry.
    /// </summary>
    public string m_wwiseEventOnStart;

	/// <summary>
	/// Checked by canSpawnMimics; Start and OnDestroy walk this prefab's EncounterNode to add and
	/// release resource references for its fighters.
	/// </summary>
	[SerializeField] private GameObject m_mimicPrefab;
	[SerializeField] private float						m_mimicSpawnProbability;

	/// <summary>
	/// Asset bundle that loadRoom gives to every SceneLoadInfo it creates for a room scene.
	/// </summary>
	[SerializeField] private string 					m_roomsAssetBundleName;

	//Rewards
	[SerializeField] private CompletionRewardPerDifficulty[]							m_dungeonCompletionRewards =
		new CompletionRewardPerDifficulty[]
		{
			new CompletionRewardPerDifficulty(DungeonDifficulty.Difficulty1), 
			new CompletionRewardPerDifficulty(DungeonDifficulty.Difficulty2), 
			new CompletionRewardPerDifficulty(DungeonDifficulty.Difficulty3)
		};

	/// <summary>
	/// Copied into GlobalVars.globalSelectionName as the first step of _enterDungeon, before it
	/// waits for application init.
	/// </summary>
	[SerializeField]
    [Tooltip("Will set the global selection option to this when entering the dungeon.")]
	private string 								m_globalSelectionDefaultName = "default";

    /// <summary>
    /// Wwise IDs for musicNames, filled in Awake by GetMusicIds and searched by IsMusicId.
    /// </summary>
    private List<int> musicIDs = new List<int>();

    /// <summary>
    /// Event names whose IDs count as music; EnterCombatScene skips posting these while
    /// hasCombatMusicOverride is set.
    /// </summary>
    private static readonly string[] musicNames = new string[] {
        @"MUS_AIRSHIP_COMBAT",
        @"MUS_BATTLE_DEFEAT",
        @"MUS_BATTLE_FANFARE",
        @"MUS_CANTINA",
        @"MUS_CANTINA_LOWPASS",
        @"MUS_CAVES_COMBAT",
        @"MUS_CAVES_COMBAT_BOSS",
        @"MUS_CAVES_DUNGEON",
        @"MUS_CREDITS",
        @"MUS_DEADWATCH_COMBAT",
        @"MUS_DEADWATCH_DUNGEON",
        @"MUS_FANGS_COMBAT",
        @"MUS_FANGS_COMBAT_BOSS",
        @"MUS_FANGS_DUNGEON",
        @"MUS_FOREST_BLADEFIEND",
        @"MUS_FOREST_BOSS",
        @"MUS_FOREST_COMBAT",
        @"MUS_FOREST_DUNGEON",
        @"MUS_FOREST_SHAMAN",
        @"MUS_GARDEN_COMBAT",
        @"MUS_GARDEN_DUNGEON",
        @"MUS_JUNKPORT_COMBAT",
        @"MUS_JUNKPORT_DUNGEON",
        @"MUS_MAINMENU",
        @"MUS_MANARIFTS_COMBAT",
        @"MUS_MANARIFTS_DUNGEON",
        @"MUS_STRONGMONT_DUNGEON",
        @"MUS_TITLESCREEN",
        @"MUS_WORLDMAP_FOREST",
        @"MUS_WORLDMAP_HARMSWAY",
        @"MUS_WORLDMAP_TOWN_START",
        @"MUS_WORLDMAP_TOWN_STOP",
        @"MUS_WORLDMAP_VEIL_START",
        @"MUS_WORLDMAP_VEIL_STOP",
        @"MUSIC_DESTRA_COMBAT",
    };

	public BC.ItemLoot						dungeonCompletionReward
	{
		get
		{
			// Returns the completionReward of the first entry whose difficulty equals the current
			// DungeonMaster difficulty, or null when none matches.
			BC.ItemLoot result = null;
			foreach (CompletionRewardPerDifficulty piece in m_dungeonCompletionRewards)
			{
				if (piece.difficulty == DungeonMaster.Instance.dungeonDifficulty)
				{
					result = piece.completionReward;
					break;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Uses the difficulty passed in rather than the current one; returns the item record found for
	/// the first matching entry's id, or null when no entry has that difficulty.
	/// </summary>
	public ItemRecord GetCompletionRewardBag(DungeonDifficulty difficulty)
	{
		foreach (CompletionRewardPerDifficulty piece in m_dungeonCompletionRewards)
		{
			if (piece.difficulty == difficulty)
			{
				return ItemRecord.Find(piece.completionRewardItemId);
			}
		}
		return null;
	}

	/// <summary>
	/// The parameterless constructor leaves every field at its default; the other one sets only the
	/// difficulty, so the default array above starts with no reward and no item id for each of its
	/// three difficulties.
	/// </summary>
	[Serializable]
	public class CompletionRewardPerDifficulty
	{
		public DungeonDifficulty	difficulty;
		public ItemLoot					completionReward;
		public string								completionRewardItemId;

		public CompletionRewardPerDifficulty()
		{

		}

		public CompletionRewardPerDifficulty(DungeonDifficulty _difficulty)
		{
			difficulty = _difficulty;
		}
	}


	/************ REFERENCES FOR CHILD COMPONENTS ************/

	private List<EncounterSpawnParams> 		m_bossFightEncounters = new List<EncounterSpawnParams>();

	/// <summary>
	/// Tags whose objects processRoomToTile toggles after each room it processes.
	/// </summary>
	public List<string> 		m_objectTagsToToggle = new List<string>();

	/// <summary>
	/// Candidate combat backgrounds; loadCombatScene picks one at random when no specific scene is
	/// asked for, and Awake gives blank bundle names the combat_backgrounds bundle.
	/// </summary>
	public List<SceneLoadInfo> m_combatScenesInfo = new List<SceneLoadInfo>();
	/// <summary>
	/// Loaded additively by loadPreloadScenes before any room; a repeated scene name is skipped
	/// with a warning.
	/// </summary>
	public List<SceneLoadInfo> m_preloadedScenesInfo = new List<SceneLoadInfo>();

	/// <summary>
	/// loadPreloadScenes loads exactly one scene picked at random from this list when it is not
	/// empty.
	/// </summary>
	public List<SceneLoadInfo> m_commonScenesSelectInfo = new List<SceneLoadInfo>();

	/// <summary>
	/// Room parameter set handed to DungeonLayout.GenerateLayout on every generation attempt.
	/// </summary>
	public List<DungeonRoomParams> m_rooms = new List<DungeonRoomParams>();

	/// <summary>
	/// Filled by processPreloadBossFightEncounters; OnDestroy walks the same list to release the
	/// resource references added there.
	/// </summary>
	public List<EncounterSpawnParams> bossFightEncounter
	{
		get { return m_bossFightEncounters; }
	}

	public List<DungeonRoomParams> roomParams
	{
		get { return m_rooms; }
	}

	/// <summary>
	/// Set in Awake; processRoomToTile parents each room under it and loadPreloadScenes parents
	/// each preload root under it.
	/// </summary>
	public Transform	cachedTransform { get; private set; }

	//The currently loaded combat scene
	private GameObject currentCombatScene
	{
		get; set;
	}

	/// <summary>
	/// Combat background roots keyed by their SceneLoadInfo; an entry can hold null when the root
	/// object was not found after loading, and loadCombatScene then tries that scene again.
	/// </summary>
	Dictionary<SceneLoadInfo, GameObject> m_combatScenes = new Dictionary<SceneLoadInfo, GameObject>();

	public GameObject mimicPrefab
	{
		get { return m_mimicPrefab; }
	}

	public float mimicSpawnProbability
	{
		get { return m_mimicSpawnProbability; }
	}

	/// <summary>
	/// Invoked by EnterRoom after EnterFromDir, except on debug room entry; OnDestroy removes every
	/// listener.
	/// </summary>
	private UnityEvent m_onRoomChanged = new UnityEvent();

	public UnityEvent onRoomChanged
	{
		get { return m_onRoomChanged; }
	}

	public DungeonSavePoint currentDungeonSavePoint { get; set; }

	public DungeonLayout.STileLocation currRoomLocation
	{
        get { return m_currRoomLoc; }
        // Setting the location re-fetches the tile, and the private currRoomTile setter does the
        // reverse, so the location and tile fields stay paired; a location with no tile leaves the
        // tile null and currentRoom null.
        set
        {
            m_currRoomLoc = value;
            m_currRoomTile = m_dungeonLayout.GetTileAt(m_currRoomLoc);
        }
	}

	public Room currentRoom
	{
		// Null until processRoomToTile assigns the tile's roomObj, which is what EnterRoom and
		// LoadAllRooms wait on.
		get { return currRoomTile != null ? currRoomTile.roomObj : null; }
	}

	private DungeonLayout.STileLocation	m_currRoomLoc;

	public DungeonLayout				dungeonLayout
	{
		get { return m_dungeonLayout; }
	}

	public DungeonLayout.TileData		currRoomTile
	{
        get { return m_currRoomTile; }
        // The value must not be null, because its tileCoord is read to update the location.
        private set
        {
            m_currRoomTile = value;
			m_currRoomLoc = m_currRoomTile.tileCoord;
        }
	}

	private DungeonLayout m_dungeonLayout;

	private DungeonLayout.TileData		m_currRoomTile;

	private Rewired.Player playerInput
	{
		get; set;
	}

	//The number of rooms loaded in the dungeon.
	//We can only allow descent into the dungeon if all rooms are loaded.
	private int numRoomsLoaded
	{
		// Incremented at the end of each processRoomToTile run and reset to 0 by GenerateDungeon
		// and Load.
		get; set;
	}

	public bool allRoomsLoaded
	{
		get
		{
			// False for a fresh layout until every generated room has been processed, so
			// _enterDungeon takes the full loading path once; a later EnterDungeon into the same
			// layout goes straight to EnterRoom.
			return dungeonLayout != null && numRoomsLoaded == dungeonLayout.numRoomsGenerated;
		}
	}

	public bool combatSceneLoaded
	{
		get { return currentCombatScene != null; }
	}

	private bool isPlayingRoomSounds
	{
		get; set;
	}

	public bool canSpawnMimics
	{
		// Start and OnDestroy only add or release mimic fighter references when both conditions
		// hold, which keeps the two in step.
		get { return mimicPrefab != null && mimicSpawnProbability > 0f; }
	}

	private float lastSaveTimeSeconds
	{
		get; set;
	}

	/// <summary>
	/// Increasing pass stamp used by SetFighterAssetPriorities as a visited marker; each call
	/// raises it, so tiles stamped in an earlier pass count as unvisited again.
	/// </summary>
	private int assetRequestCount {get; set;}

	public float difficultyCompareMod
	{
		get { return m_difficultyCompareMod; }
	}

	/// <summary>
	/// Exposed read-only through difficultyCompareMod; defaults to 1.
	/// </summary>
	[SerializeField] private float						m_difficultyCompareMod = 1;

	public bool isMicroDungeon
	{
		get { return m_isMicroDungeon; }
	}

	[SerializeField] private bool						m_isMicroDungeon;

	private bool isProcessingRoom
	{
		// Handshake flag between LoadAllRooms and processRoomToTile: true from the moment a room's
		// scene finishes loading until it is merged, so only one room is processed at a time.
		get; set;
	}

    /// <summary>
    /// Latch set by DebugExitDungeon so the exit to the world map is requested at most once for
    /// this instance.
    /// </summary>
    private bool m_isEscapingToWorldMap;

    public bool hasDungeonMap
	{
		get; set;
	}

	public bool hasTreasureMap
	{
		get; set;
	}

	/// <summary>
	/// One-shot flag: EnterCombatScene skips music events while it is set and then clears it;
	/// Enable also clears it.
	/// </summary>
	public bool hasCombatMusicOverride
	{
		get; set;
	}

    /// <summary>
    /// Passed by ref to each new DungeonLayout in GenerateLayout and Load, so the layout works
    /// directly on this instance.
    /// </summary>
    public DungeonLayoutParams  m_dungeonLayoutParams = new DungeonLayoutParams();
    /// <summary>
    /// Supplies the shrine settings used during generation and the encounter settings used for boss
    /// preloading.
    /// </summary>
    public DungeonDirectorParams    m_dungeonDirectorParams = new DungeonDirectorParams();

    /// <summary>
    /// Seconds; EnterRoom fades in over this plus 0.25, i.e. 0.75 s, and ReenterCurrentRoom fades
    /// and waits for half of it, 0.25 s.
    /// </summary>
    private const float HALF_ROOM_TRANSITION_TIME = 0.5f;
    /// <summary>
    /// Seconds taken by each camera slide in MoveToRoom, one out of the old room and one into the
    /// new.
    /// </summary>
    private const float ROOM_MOVE_TRANSITION_TIME = 0.75f;

	// Use this for initialization
	void Awake () {
		// Resets per-session flags and subscribes OnRoomInfoEvent to roomInfoEvent; OnDestroy
		// deregisters the same handler, so the two calls must stay paired.
		cachedTransform = transform;
		isPlayingRoomSounds = false;
		currentDungeonSavePoint = null;
		isProcessingRoom = false;
		assetRequestCount = 0;
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("roomInfoEvent", OnRoomInfoEvent);

		//NOTE: one could argue that we should move all these info safeguards into a GameConfig check instead
		// (so live data changes can take effect before we build out)

		//If a Dungeon has no specific combat scene listed, set it to combat_backgrounds
		foreach (SceneLoadInfo scene in m_combatScenesInfo)
		{
			// Entries with a blank bundle name are pointed at combat_backgrounds, editing the
			// serialized SceneLoadInfo objects in place.
			if (scene.assetBundleName.Blank())
			{
				scene.assetBundleName = "combat_backgrounds";
			}
		}
		//Hack
		foreach(SceneLoadInfo preloadScene in m_preloadedScenesInfo)
		{
			// Only a preload scene named dungeoncommon, in any letter case, with a blank bundle
			// gets dungeon_common; other blank entries stay blank.
			if(preloadScene.sceneName.ToLower() == "dungeoncommon" && preloadScene.assetBundleName.Blank())
			{
				preloadScene.assetBundleName = "dungeon_common";
			}

		}

        // Fills musicIDs here so IsMusicId has data by the time EnterCombatScene runs.
        GetMusicIds();
    }

	// Use this for initialization
	void Start () {
		// Marks the game as in dungeon mode and fetches the Rewired player that Update polls for
		// the debug exit button.
		Singleton<GameState>.Instance.currentGameMode = GameState.CurrentGameMode.Dungeon;
		playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);

		if(canSpawnMimics)
		{
			// includeInactive is true so the EncounterNode is found even under inactive children
			// of the prefab.
			EncounterNode mimicEncounter = mimicPrefab.GetComponentInChildren<EncounterNode>(true);
			if(mimicEncounter != null)
			{
				foreach(string fighterId in mimicEncounter.encounterOverrideParams.fighterSpawnIds)
				{
					// Each reference added here is released by the matching loop in OnDestroy;
					// unknown fighter ids are skipped in both places.
					FighterRecord record = FighterRecord.Find(fighterId);
					if(record != null)
						record.AddRefResources();
				}
			}
		}
	}

	void GetMusicIds()
	{
		// Cleared first so a repeated call does not append a second copy of every ID.
		musicIDs.Clear();
		foreach (string anEvent in musicNames)
		{
			// The sound engine's unsigned ID is cast to int, the same cast EnterCombatScene
			// applies to event IDs before calling IsMusicId.
			musicIDs.Add((int)AkSoundEngine.GetIDFromString(anEvent));
		}
	}

	bool IsMusicId(int _id)
	{
		// Linear scan that returns on the first match.
		foreach (int id in musicIDs)
		{
			if (_id == id)
				return true;
		}
		return false;
	}
	
	// Update is called once per frame
	void Update()
	{
        
        // The latch checked here and again inside DebugExitDungeon stops a repeated press from
        // requesting a second exit.
        if (GameKey.GetDebugButtonDown(playerInput, 26) && !m_isEscapingToWorldMap)
        {
            DebugExitDungeon();
        }
    }

    public void DebugExitDungeon()
    {
        if (!m_isEscapingToWorldMap)
        {
            m_isEscapingToWorldMap = true;
            DungeonMaster.Instance.ExitToWorldMap(true);
        }
    }

	// an enemy removed, a chest or resource taken, lore read: the current room's counts follow
	void OnRoomInfoEvent(GenericContainer data)
	{
		// Events that arrive while there is no current tile, before a layout has set one, are
		// dropped.
		if (m_currRoomTile != null)
			m_currRoomTile.ApplyRoomInfoEvent(data);
	}

	void OnDestroy()
	{
		// Deregisters first; a completed dungeon then has saving disabled and is reset before the
		// session-end event is sent.
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("roomInfoEvent", OnRoomInfoEvent);
        if(DungeonMaster.Instance.dungeonIsComplete == true)
        {
            DungeonMaster.Instance.allowDungeonSave = false;
            DungeonMaster.Instance.ResetDungeon(this.dungeonId);
        }

		// Sends dungeonEnd on every destroy, whether or not the dungeon was completed.
		DungeonSessionFinished();

		if(canSpawnMimics)
		{
			EncounterNode mimicEncounter = mimicPrefab.GetComponentInChildren<EncounterNode>(true);
			if(mimicEncounter != null)
			{
				foreach(string fighterId in mimicEncounter.encounterOverrideParams.fighterSpawnIds)
				{
					FighterRecord record = FighterRecord.Find(fighterId);
					if(record != null)
						record.ReleaseResources();
				}
			}
		}

		// Releases the references added in processPreloadBossFightEncounters; if that never ran,
		// the list is empty and nothing is released.
		foreach(EncounterSpawnParams encounter in bossFightEncounter)
		{
			foreach(FighterStats fighterStat in encounter.fighterStats)
			{
				fighterStat.record.ReleaseResources();	
			}
		}

		//make sure that all scenes are unloaded
		UnloadCombatScene();

		// Clears listeners so handlers attached by other objects do not outlive this dungeon.
		onRoomChanged.RemoveAllListeners();
	}

    public void DungeonSessionFinished()
    {
		// Builds the dungeonEnd payload from the live party: whether anyone is still alive and the
		// highest hero level.
		GenericContainer container = new GenericContainer();
        
        // Starts at 1, so an empty party reports 1; heroes at levels 3, 7 and 5 report 7.
        int maxLevel = 1;
        bool playerWiped = !Singleton<GameState>.Instance.IsPartyAlive();
        foreach (FighterStats stats in Singleton<GameState>.Instance.GetPartyHeroes())
        {
            if (stats.level > maxLevel)
                maxLevel = stats.level;
        }

		container.Set<bool>("playerWiped", playerWiped);
        container.Set<int>("maxHeroLevel", maxLevel);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("dungeonEnd", container);
    }

    public void OverrideDungeonId(string id)
    {
        // Changes the id used by every localization key, objective clearing, save lookup and reset
        // that reads dungeonId.
        m_dungeonId = id;
    }

    private int processShrineNodeRequirements(out DungeonDirectorParams.ShrineParams.ShrineSelectionsInfo shrineSelectionsInfo)
    {
        // Rolls shrine selections for the configured room count and returns the value
        // GenerateShrineCount reports.
        int possibleNumRoomsLost = m_dungeonDirectorParams.shrineParams.GenerateShrineCount(out shrineSelectionsInfo, m_dungeonLayoutParams.numRoomsToGenerate);
        return possibleNumRoomsLost;
    }

    public void GenerateLayout(bool showDungeonGenerationInfo = true)
    {
        // Each call discards any earlier layout and builds a new one from m_dungeonLayoutParams.
        m_dungeonLayout = new DungeonLayout();
        m_dungeonLayout.SetLayoutParams(ref m_dungeonLayoutParams);
        m_dungeonLayout.InitializeData();
        if (showDungeonGenerationInfo)
        {
            Debug.Log("Initial dungeon seed value: " + m_dungeonLayout.dungeonSeedValue);
        }


        int genAttempt = 0;
        float startSecs = Time.realtimeSinceStartup;
        DungeonDirectorParams.ShrineParams.ShrineSelectionsInfo shrineSelectionsInfo;
        // Shrine selections are rolled again after each failed attempt, so every retry uses a new
        // selection set.
        int possibleNumRoomsLost = processShrineNodeRequirements(out shrineSelectionsInfo);
        while (!m_dungeonLayout.GenerateLayout(m_rooms, shrineSelectionsInfo))
        {
            processShrineNodeRequirements(out shrineSelectionsInfo);
            ++genAttempt;
            // The check follows the increment, so generation halts after 100001 failed attempts,
            // after logging the layout's per-cause failure counters.
            if (genAttempt > 100000)
            {
                string failString = "DUNGEON FAILURE INFO:";
                failString += "\nLead tile failures: " + m_dungeonLayout.failStats.leadTile;
                failString += "\nEnd room failures: " + m_dungeonLayout.failStats.endTile;
                failString += "\nCritical path failures: " + m_dungeonLayout.failStats.noCriticalTiles;
                failString += "\nNo room fit failures: " + m_dungeonLayout.failStats.noSuitableRoomFit;
                failString += "\nRequired room failures: " + m_dungeonLayout.failStats.requiredRoom;
                failString += "\nCrafting station failures: " + m_dungeonLayout.failStats.craftingStation;
                Debug.Log(failString);
                FatalError.Halt("" + 100000 + " generation attempts made. No suitable configuration can be found for dungeon template: " + gameObject.name);
                return;
            }
        }
        
        if (showDungeonGenerationInfo)
        {
            float generationMs = (Time.realtimeSinceStartup - startSecs) * 1000.0f;
            Debug.Log("Total generation attempts: " + genAttempt + " in " + generationMs + "ms.");
        }

        // Reseeds Unity's global Random from the layout seed after generation, so later
        // Random.Range calls, such as the combat background and common scene picks, follow that
        // seed.
        Random.InitState(m_dungeonLayout.dungeonSeedValue);

        // The current tile is set only when the battle result is INCOMPLETE; a room position
        // stored in DungeonLoadParams takes precedence over the start tile.
        if (Singleton<BattleParams>.Instance.result == BattleParams.Result.INCOMPLETE)
        {
            if (Singleton<DungeonLoadParams>.Instance.IsSet())
            {
                currRoomTile = m_dungeonLayout.GetTileAt(Singleton<DungeonLoadParams>.Instance.roomX, Singleton<DungeonLoadParams>.Instance.roomY);
            }
            else
            {
                currRoomTile = m_dungeonLayout.GetStartTile();
            }
        }
    }

    public void GenerateDungeon()
    {
        // A blank id only logs a warning; a set id has its objectives cleared before the layout is
        // built.
        if (string.IsNullOrEmpty(dungeonId))
        {
            Debug.LogWarning(String.Format("DUNGEON {0} CURRENTLY HAS NO DUNGEON ID. IF IT IS NOT A TEST OR MICRO DUNGEON, PLEASE SET IT, OR THIS WILL CAUSE ISSUES IN FINAL GAME.  - Love, Riley", name));
        }
        else
        {
            Singleton<GameState>.Instance.ClearDungeonObjectives(dungeonId);
        }

        GenerateLayout(true);
        // Reset after generation so allRoomsLoaded stays false until LoadAllRooms has processed
        // every room of the new layout.
        numRoomsLoaded = 0;
    }

    public void EnterDungeon(LoadSceneMode loadMode, bool debugRoomEntry = false)
    {
        StartCoroutine(_enterDungeon(loadMode, debugRoomEntry));
    }

    public void EnterDungeon(DungeonLayout.STileLocation dungeonTileLocation, LoadSceneMode loadMode)
    {
        // A location with no tile falls back to the start tile rather than leaving the current
        // room unset.
        DungeonLayout.TileData targetTile = m_dungeonLayout.GetTileAt(dungeonTileLocation);
        if (targetTile == null)
        {
            targetTile = m_dungeonLayout.GetStartTile();
        }
        currRoomTile = targetTile;

        EnterDungeon(loadMode);
    }

    public void ProcessEncounterRespawns()
    {
        int numRespawns = 0;
        // Tiles with active selection portals are skipped entirely.
        foreach (DungeonLayout.TileData tileData in m_dungeonLayout.GetAllUsedTiles())
        {
            if (tileData.hasActiveSelectionPortals == false)
            {
                foreach (EncounterNode node in tileData.usedEncounterNodes)
                {
                    EEncounterType encounterType = node.encounterType;
                    // The random draw runs first for every node, before the type and override
                    // checks, so each node consumes one random number; with a probability of 0.25
                    // about a quarter of eligible normal nodes try to respawn, and only a
                    // successful Respawn raises the tile's active count.
                    if (DungeonMaster.Instance.random.NextDouble() <= Singleton<GlobalVars>.Instance.dungeonEncounterRespawnProbability &&
                        encounterType == EEncounterType.Normal && !node.hasOverride && node.Respawn())
                    {
                        tileData.numActiveNormalEncounters++;
                        ++numRespawns;
                    }
                }
            }
        }
        Debug.Log("Number of dungeon encounters respawned: " + numRespawns);
    }

    private IEnumerator _enterDungeon(LoadSceneMode loadMode, bool debugRoomEntry = false)
    {
        Singleton<GlobalVars>.Instance.globalSelectionName = m_globalSelectionDefaultName;

        //Wait for the app to finish initialization before doing anything
        while (!BattleChasersApplication.Instance.initComplete)
        {
            yield return null;
        }

        // Only the first entry into this dungeon registers it with DungeonDirector, resets portals
        // and stops all audio; re-entering the same dungeon keeps them.
        if (Singleton<DungeonDirector>.Instance.activeDungeon != this)
        {
            Singleton<DungeonDirector>.Instance.SetActiveDungeon(this);
            Singleton<PortalManager>.Instance.Reset();
            AkSoundEngine.PostEvent("stop_all", gameObject);
        }

        //In the cases where we transition without a scene switch, it is the
        //responsibility of the room being exited to transition things like
        //music events

        if (loadMode == LoadSceneMode.Single)
        {
            //Unloading the world map leaks a lot of resources that don't get cleaned with the load scene so we force it
            Scene dungeonScene = SceneManager.CreateScene("Dungeon: " + gameObject.name);
            // In Single mode this object moves into a newly created scene before the old active
            // scene is unloaded, so the dungeon survives the unload; unused assets are then
            // released.
            SceneManager.MoveGameObjectToScene(gameObject, dungeonScene);
            Scene currScene = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(dungeonScene);
            yield return SceneManager.UnloadSceneAsync(currScene.name);
            Coroutine routine = StartCoroutine(BattleChasersApplication.UnloadUnusedAssets());
            if (null != routine) { yield return routine; }
        }
        // Debug room entry skips the combat background load and the dungeon audio events.
        if (!debugRoomEntry)
        {
            //Load the combat scene
            LoadCombatScene();

            AkSoundEngine.PostEvent("dungeon_resume_audio", gameObject);

            //trigger living room music
            AudioUtil.PostAudioEvents(m_wwiseEventOnStart, gameObject);
        }

        // With every room already loaded this goes straight to EnterRoom; otherwise the loading
        // screen is shown, preload scenes load, and LoadAllRooms finishes the entry itself.
        if (allRoomsLoaded)
        {
            StartCoroutine(EnterRoom(ECardinalDirection.South, true, debugRoomEntry));
        } else{
            BehaviourSingleton<LoadingScreen>.Instance.Show();
            BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0.0f, 0.0f);

            yield return StartCoroutine(loadPreloadScenes());

			StartCoroutine(LoadAllRooms(debugRoomEntry));
        }
    }

    private IEnumerator LoadAllRooms(bool debugRoomEntry)
    {
        yield return null;

        AssetBundleManager.LoadAssetBundle("dn_resources", false);

        // Room loading fills the first half of the bar: with 10 rooms each gets 5, so the third
        // room shows 12.5 while loading and 15 at its navmesh status.
        float percentPerRoom = 50.0f / dungeonLayout.numRoomsGenerated;
        AkSoundEngine.PostEvent("pause_props", gameObject);

        int roomsLoaded = 0;
        for (int i = 0; i < dungeonLayout.dungeonWidth; i++)
        {
            for (int j = 0; j < dungeonLayout.dungeonLength; j++)
            {
                DungeonLayout.TileData tile = dungeonLayout.GetTileAt(i, j);
                // The whole grid is scanned column by column and only used tiles are loaded.
                if (tile.isUsed)
                {
                    ++roomsLoaded;
                    BehaviourSingleton<LoadingScreen>.Instance.SetStatus(tile.roomName, percentPerRoom * (roomsLoaded - 0.5f));
                    yield return null;

                    SceneLoadInfo loadInfo = loadRoom(tile, LoadSceneMode.Additive);
                    while (!loadInfo.isLoading)
                    {
                        yield return null;
                    }

                    // With activation held back Unity keeps the operation's isDone false, so
                    // processRoomToTile, which waits on isDone, cannot start on this room yet.
                    loadInfo.asyncOperation.allowSceneActivation = false;

                    BehaviourSingleton<LoadingScreen>.Instance.SetStatus(tile.roomName + ": navmesh", percentPerRoom * roomsLoaded);
                    yield return null;

                    StartCoroutine(processRoomToTile(tile, loadInfo, debugRoomEntry));

                    // Waits for the previous room to finish processing before releasing this one,
                    // so at most one room is being merged at any time.
                    while (isProcessingRoom)
                    {
                        yield return null;
                    }

                    // Releasing activation lets this room finish loading; the wait that follows
                    // lasts until processRoomToTile has picked it up and raised isProcessingRoom,
                    // so the next room cannot be released first.
                    loadInfo.asyncOperation.allowSceneActivation = true;
                    while (!isProcessingRoom)
                    {
                        yield return null;
                    }
                }
            }
        }

        // Waits for the last room to finish and for the current tile's room object to be assigned.
        while (isProcessingRoom || currentRoom == null)
        {
            yield return null;
        }

        // Runs after every room is parented under this object, because the state machine search
        // only looks at children.
        ApplyDeadWatchJiraBC6277Fix();

        BehaviourSingleton<LoadingScreen>.Instance.SetStatus(String.Empty, 50);

        // Portal links are built only after all rooms exist, so every portal's room is available.
        Singleton<PortalManager>.Instance.GeneratePortalLinks();

        BehaviourSingleton<LoadingScreen>.Instance.SetResourceLoadStatus(50);
        yield return null;

        // Boss fighters are added to the end tile's fighter list before priorities are set, so the
        // ranking below includes them.
        processPreloadBossFightEncounters();

        //Handle resource loading
        SetFighterAssetPriorities();

		Singleton<ResourceSystem>.Instance.RequestLoads();

		// When processRoomToTile deferred pathfinding, it is computed here for all rooms while
		// resources load.
		if (!debugRoomEntry && Singleton<GlobalVars>.Instance.dungeonDeferPathfindingGeneration)
		{
			yield return StartCoroutine(GenerateNavMeshesForRooms());
		}

		//Wait for fighter assets + vfx resources to load before we render
		while (Singleton<ResourceSystem>.Instance.isLoading)
		{
			// Resource loading fills the second half of the bar; a percentComplete of 40 shows 70.
			float percent = 50.0f + Singleton<ResourceSystem>.Instance.percentComplete * 0.5f;
			BehaviourSingleton<LoadingScreen>.Instance.SetResourceLoadStatus(percent);
			yield return null;
		}

        BehaviourSingleton<LoadingScreen>.Instance.SetStatus(String.Empty, 100);
        yield return null;

        if (Singleton<GlobalVars>.Instance.debugWriteDungeonReports)
        {
            WriteDungeonReport();
        }

        // The screen goes black at once before the first room is entered; EnterRoom with doFadeIn
        // fades it back.
        BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(0.0f);

        //Turn off all ambient sounds, including any that came in
        //from the run up to the dungeon
        AkSoundEngine.PostEvent("stop_props", gameObject);
        AkSoundEngine.PostEvent("stop_sub_ambience", gameObject);

        //Actually load the first room
        yield return StartCoroutine(EnterRoom(ECardinalDirection.South, true, debugRoomEntry));

        // A save point assigned while loading moves the player to it after the first room is
        // entered.
        if (currentDungeonSavePoint != null)
        {
            currentDungeonSavePoint.MoveToSavePoint();
        }

        // Autosaves and waits for the save to finish before the loading screen is hidden and
        // finishedDungeonStart is sent.
        Singleton<GameState>.Instance.Autosave();

		//Wait for the save to finish before showing the rooms
		yield return StartCoroutine(Singleton<GameState>.Instance.WaitForSaveComplete());

        BehaviourSingleton<LoadingScreen>.Instance.Show(false);

		//NOTE: Potential Hitch to be aware of; if you see one, we will need to hide this a different way or shuffle call locations
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("finishedDungeonStart");
	}

	/// <summary>
	/// Acts only when dungeonId contains deadRuins1: every PlayMaker state machine, active or not,
	/// on an object whose name contains Rotate Wheel gets RestartOnEnable turned off, so enabling
	/// its room again does not restart it.
	/// </summary>
	private void ApplyDeadWatchJiraBC6277Fix()
	{
		if (dungeonId.Contains("deadRuins1"))
		{
			PlayMakerFSM[] fsms = gameObject.GetComponentsInChildren<PlayMakerFSM>(true);
			if (fsms != null)
			{
				foreach (PlayMakerFSM fsm in fsms)
				{
					if (fsm.gameObject.name.Contains("Rotate Wheel"))
					{
						fsm.Fsm.RestartOnEnable = false;
					}
				}
			}
		}
	}

    /**
     * If specified via global modifying params, forces all rooms to calculate nav mesh patterns
     */
    private IEnumerator GenerateNavMeshesForRooms()
    {
        // Each room is activated just long enough to calculate pathfinding and then deactivated,
        // with a frame yield before and after to spread the work.
        for (int i = 0; i < dungeonLayout.dungeonWidth; i++)
        {
            for (int j = 0; j < dungeonLayout.dungeonLength; j++)
            {
                DungeonLayout.TileData tile = dungeonLayout.GetTileAt(i, j);
                if (tile.isUsed && tile.roomObj != null)
                {
                    yield return null;
                    tile.roomObj.gameObject.SetActive(true);
                    tile.roomObj.CalculatePathfinding();
                    tile.roomObj.gameObject.SetActive(false);
                    yield return null;
                }
            }
        }

    }

    private IEnumerator MoveToRoom(ECardinalDirection exitingFromDir, bool debugRoomEntry = false)
    {
        DungeonLayout.TileData nextTile = m_dungeonLayout.GetNextTileInDirection(currRoomTile, exitingFromDir);

        // Both rooms must open toward each other: the current tile needs the bit for the exit
        // direction and the neighbour the bit for the flipped direction; a direction with value 2
        // tests mask 4 here.
        if (nextTile != null && nextTile.isUsed && (currRoomTile.requiredExitDirFlags & (1 << (int)exitingFromDir)) != 0 && (nextTile.requiredExitDirFlags & (1 << (int)exitingFromDir.Flip())) != 0)
        {
            Debug.Log(String.Format("Exiting room {0} to {1}; moved to room {2}", currentRoom, exitingFromDir, nextTile.roomName));
            if (BehaviourSingleton<DungeonPlayer>.Exists)
            {
                BehaviourSingleton<DungeonPlayer>.Instance.isTransitioning = true;
            }

            // Pauses props, marks a room load and freezes the player; EnterRoom later unfreezes
            // and unpauses.
            PrepareExitCurrentRoom();

            //pause
            Singleton<Slomo>.Instance.SetPaused(true);

            //zoom out, transition, fade, zoom back in
            Vector3 dirVector = exitingFromDir.UnitVector3();
            float t = 0;

            BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(0.6f);

            float timeLeft = ROOM_MOVE_TRANSITION_TIME;
            while (timeLeft > 0.0f)
            {
                timeLeft -= Time.unscaledDeltaTime;

                t += Time.unscaledDeltaTime / ROOM_MOVE_TRANSITION_TIME;
                // SmoothStep eases t from 0 to 1, sliding the camera up to 4 units toward the
                // exit; t can pass 1 on the last frame, and SmoothStep clamps it.
                DungeonCamera.Instance.localOffset = Mathf.SmoothStep(0.0f, 1.0f, t) * dirVector * 4.0f;
                yield return null;
            }

            ExitCurrentRoom();

            // Swapping the tile before SetFighterAssetPriorities makes the distances measured from
            // the new room.
            currRoomTile = nextTile;

            //Handle resource loading
            SetFighterAssetPriorities();

            // Optional full garbage collection, with a frame yielded on each side of it.
            if (Singleton<GlobalVars>.Instance.dungeonRoomTransitionGCCollectEnabled)
            {
                yield return null;
                System.GC.Collect();
                yield return null;
            }

            // The player enters the new room from the side opposite the exit.
            yield return StartCoroutine(EnterRoom(exitingFromDir.Flip()));
            DungeonCamera.Instance.localOffset = Vector3.zero;

            BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0.7f, 0.0f);

            timeLeft = ROOM_MOVE_TRANSITION_TIME;
            t = 0;
            while (timeLeft > 0.0f)
            {
                timeLeft -= Time.unscaledDeltaTime;

                t += Time.unscaledDeltaTime / ROOM_MOVE_TRANSITION_TIME;
                // The offset runs from -4 units to 0 along the exit direction, so the camera
                // settles onto the new room from the side the player came in.
                DungeonCamera.Instance.localOffset = (-1.0f + Mathf.SmoothStep(0.0f, 1.0f, t)) * dirVector * 4.0f;
                yield return null;
            }
            DungeonCamera.Instance.localOffset = Vector3.zero;

            if (BehaviourSingleton<DungeonPlayer>.Exists)
            {
                BehaviourSingleton<DungeonPlayer>.Instance.isTransitioning = false;
            }
        } else {
            Debug.Log("Can\'t find a room");
        }
    }

    private IEnumerator EnterRoom(ECardinalDirection enteringFromDir, bool doFadeIn = false, bool debugRoomEntry = false)
    {
        //avoid making a big deal over room load during run time, since rooms are loaded constantly - just log the time
        float startTime = Time.unscaledTime;
        float roomLoadTime = 0;
        // Waits until processRoomToTile has assigned the tile's room object; after 3 s it logs a
        // stall on every frame until then.
        while (currentRoom == null)
        {
            yield return null;
            roomLoadTime = Time.unscaledTime - startTime;
            if (roomLoadTime > 3f)
            {
                Debug.Log("Room loading stall with: " + currRoomTile.roomName + " at (" + currRoomTile.tileCoord.width + ", " + currRoomTile.tileCoord.length + ")");
            }
        }

        DungeonCamera.SnapAllCamerasInstantly();

        // Room-specific audio takes precedence; leaving a room with audio for one without resumes
        // dungeon audio, and two rooms without audio post nothing here.
        bool hasRoomAudioEvents = !currRoomTile.wwiseEvents.Blank();

        if (isPlayingRoomSounds && !hasRoomAudioEvents)
        {
            //if currently playing room music and when we changed rooms, 
            //we are no longer in a room, start playing dungeon body sounds
            isPlayingRoomSounds = false;
            AkSoundEngine.PostEvent("dungeon_resume_audio", gameObject);
        } else if (hasRoomAudioEvents) {
            // Now we have a room sound event that needs to be played
            isPlayingRoomSounds = true;
            AudioUtil.PostAudioEvents(currRoomTile.wwiseEvents, gameObject);
        }

        currentRoom.Activate();

        // The roomDiscovered event is sent before the visited flag is set, so it fires only on a
        // room's first entry.
        if (!currRoomTile.hasBeenVisited)
        {
			GenericContainer container = new GenericContainer();
			container.Set<bool>("roomDiscovered",true);
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("dungeonInfo",container);
        }

        currRoomTile.hasBeenVisited = true;

        Singleton<SimpleEventSystem>.Instance.NotifyEvent("enterDungeonRoom");

        AkSoundEngine.PostEvent("pause_props", gameObject);

        // Debug entry skips the entry placement, room-changed listeners and grid setup.
        if (!debugRoomEntry)
        {
			currentRoom.EnterFromDir(enteringFromDir);
			onRoomChanged.Invoke();
			currentRoom.InitGrid();
        }

        if (doFadeIn)
        {
            AkSoundEngine.PostEvent("resume_props", gameObject);
            BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(HALF_ROOM_TRANSITION_TIME + 0.25f, 0.0f);
        }

        BattleChasersApplication.Instance.SquashPlayMakerGUIs();
        BehaviourSingleton<DungeonCombatUI>.Instance.ReloadFighter();

        // Undoes the pause and freeze applied by MoveToRoom and PrepareExitCurrentRoom.
        Singleton<Slomo>.Instance.SetPaused(false);
        BehaviourSingleton<DungeonPlayer>.Instance.frozen = false;

        AkSoundEngine.PostEvent("resume_props", gameObject);
    }

    /// <summary>
    /// First half of leaving a room: pauses props, marks DungeonMaster as loading a room and
    /// freezes the player; EnterRoom clears the freeze.
    /// </summary>
    private void PrepareExitCurrentRoom()
    {
        AkSoundEngine.PostEvent("pause_props", gameObject);
        DungeonMaster.Instance.isLoadingRoom = true;
        BehaviourSingleton<DungeonPlayer>.Instance.frozen = true;
    }

    /// <summary>
    /// Second half of leaving a room: runs the room's exit when a room exists, then stops prop and
    /// sub-ambience sounds.
    /// </summary>
    private void ExitCurrentRoom()
    {
        // if room isn't null
        if (currentRoom != null)
            currentRoom.Exit();

        //Fire off transition events
        AkSoundEngine.PostEvent("stop_props", gameObject);
        AkSoundEngine.PostEvent("stop_sub_ambience", gameObject);
    }

    public void MoveToTargetPortal(Portal startPortal, Portal targetPortal, GameObject objToMove)
    {
        StartCoroutine(_moveToTargetPortal(startPortal, targetPortal, objToMove));
    }

    /// <summary>
    /// A target in another room re-enters the dungeon at that room's tile and waits until the room
    /// is active; a target in the same room re-enters the current room in place after saving
    /// animation states. Either way the target portal then places objToMove, told whether the room
    /// changed.
    /// </summary>
    private IEnumerator _moveToTargetPortal(Portal startPortal, Portal targetPortal, GameObject objToMove)
    {
        if (targetPortal.occupiedRoom != startPortal.occupiedRoom)
        {
            DungeonLayout.TileData targetTile = Singleton<PortalManager>.Instance.GetPortalLocation(targetPortal);
            DungeonMaster.Instance.EnterDungeon(targetTile.tileCoord, LoadSceneMode.Additive);
            while (!targetPortal.occupiedRoom.gameObject.activeInHierarchy)
            {
                yield return null;
            }
        } else {
            AkSoundEngine.PostEvent("pause_props", gameObject);
            DungeonMaster.Instance.isLoadingRoom = true;
            BehaviourSingleton<DungeonPlayer>.Instance.frozen = true;
            startPortal.occupiedRoom.SaveAnimStates();
            yield return StartCoroutine(EnterRoom(ECardinalDirection.None));
        }


        yield return StartCoroutine(targetPortal.EnterFromPortal(objToMove, targetPortal.occupiedRoom != startPortal.occupiedRoom));
    }


    /// <summary>
    /// Maps height onto depth with z = 3y - 20, e.g. y = 5 gives z = -5, and returns that z; a null
    /// transform returns positive infinity.
    /// </summary>
    private float SetZToY(Transform t)
    {
        if (t != null && t.gameObject != null)
        {
            Vector3 pos = t.position;
            pos.z = (pos.y * 3.0f) - 20.0f;
            t.position = pos;
            return pos.z;
        }
        return float.PositiveInfinity;
    }

    /// <summary>
    /// Ignored while BattleTransition is loading combat, so an exit touched during a battle
    /// transition does not start a room move.
    /// </summary>
    private void OnPlayerExitRoom(ECardinalDirection dir, bool debugRoomEntry = false)
    {
        if (!BehaviourSingleton<BattleTransition>.Exists || !BehaviourSingleton<BattleTransition>.Instance.loadingCombat)
        {
            Debug.Log("OnPlayerExitRoom: " + dir + ", room " + currRoomTile.tileCoord.width + ", " + currRoomTile.tileCoord.length);
            StartCoroutine(MoveToRoom(dir, debugRoomEntry));
        }
    }

	/// <summary>
	/// Runs the same two-sided exit check as MoveToRoom before starting the move, so the result
	/// tells the caller whether a move began; no combat-loading check is made here.
	/// </summary>
	public bool TryExitingInDir(ECardinalDirection dir, bool debugRoomEntry)
	{
		DungeonLayout.TileData nextTile = m_dungeonLayout.GetNextTileInDirection(currRoomTile, dir);

        if (nextTile != null && nextTile.isUsed && (currRoomTile.requiredExitDirFlags & (1 << (int)dir)) != 0 && (nextTile.requiredExitDirFlags & (1 << (int)dir.Flip())) != 0)
        {
            StartCoroutine(MoveToRoom(dir, debugRoomEntry));
			return true;
		}

		return false;
	}

    /// <summary>
    /// Ignored while combat is loading; otherwise stores the spawn object name for the overworld,
    /// stops all audio and loads the scene by name in Single mode.
    /// </summary>
    void OnPlayerExitRoomToOverworld(string scene, string spawnObj)
    {
        if (!BehaviourSingleton<BattleTransition>.Exists || !BehaviourSingleton<BattleTransition>.Instance.loadingCombat)
        {
            Debug.Log(String.Format("OnPlayerExitRoomToOverworld: scene {0}, spawnObj {1}", scene, spawnObj));
            Singleton<DungeonExitParams>.Instance.spawnObjectName = spawnObj;

            //Stop Music
            AkSoundEngine.PostEvent("stop_all", gameObject);

            //Load overworld
            SceneManager.LoadScene(scene);
        }
    }

	//NOTE: Debug only, used to verify/test VFX
	public IEnumerable<DungeonAI> GetAllAIs()
	{
		// Yields only live, spawned AIs of the current room, and nothing when no room is active.
		if (currentRoom != null && currentRoom.dungeonAIs != null)
		{
			foreach (DungeonAI ai in currentRoom.dungeonAIs)
			{
				if (ai != null && ai.hasSpawned && !ai.isDead)
				{
					yield return ai;
				}
			}
		}
	}

	/// <summary>
	/// Clears results first, so a caller can reuse one list; compares squared distances, e.g. a
	/// radius of 3 gives 9, and an AI whose squared distance is exactly 9 is left out.
	/// </summary>
	public void FindAIs(List<DungeonAI> results, Vector3 center, float radius, bool canAggroOnly = false)
	{
		if (results == null)
		{
			return;
		}

		results.Clear();

		if (currentRoom != null && currentRoom.dungeonAIs != null)
		{
			float sqrRadius = radius*radius;
			foreach (DungeonAI ai in currentRoom.dungeonAIs)
			{
				if (ai == null || !ai.hasSpawned || ai.isDead || (canAggroOnly && !ai.canAggro))
				{
					continue;
				}

				if ((center - ai.pivot3D).sqrMagnitude < sqrRadius)
				{
					results.Add(ai);
				}
			}
		}
	}

	//NOTE: Debug, no reason to be public, but super useful for dev perf issues if any artist are curious to see how thier stuff performance
	public void Debug_KillAllAI()
	{
		if (currentRoom == null)
		{
			return;
		}

		// Without includeInactive only AIs on active objects are found and switched off.
		foreach (DungeonAI ai in currentRoom.GetComponentsInChildren<DungeonAI>())
		{
			ai.gameObject.SetActive(false);
		}
	}

	public void LoadCombatScene(SceneLoadInfo combatSceneInfo = null)
	{
		StartCoroutine (loadCombatScene (combatSceneInfo));
	}

	/// <summary>
	/// Resolves which background to use, loading and caching it on first use, then makes it the
	/// current one while leaving it inactive until EnterCombatScene.
	/// </summary>
	IEnumerator loadCombatScene(SceneLoadInfo combatSceneInfo = null)
	{
		Util.LogWithTimestamp("Loading new combat scene");
		SceneLoadInfo sceneToLoad = combatSceneInfo;
		// Loading is needed when no scene was requested, or the requested one is not cached or its
		// cached root is null.
		if(sceneToLoad == null || !m_combatScenes.ContainsKey(sceneToLoad) || m_combatScenes[sceneToLoad] == null)
		{			
			if(m_combatScenesInfo.Count > 0)
			{
				// A null request, or one without info, is replaced by a random entry from
				// m_combatScenesInfo, drawn from the seeded global Random.
				if(sceneToLoad == null || !sceneToLoad.hasInfo)
				{
					int randomSceneIndex = Random.Range(0, m_combatScenesInfo.Count);
					sceneToLoad = m_combatScenesInfo[randomSceneIndex];
				}
			}
			
			bool containsKey = m_combatScenes.ContainsKey(sceneToLoad);
			if(!containsKey || m_combatScenes[sceneToLoad] == null)
			{
	            Util.LogWithTimestamp("Loading combat scene " + sceneToLoad.sceneName);
				yield return StartCoroutine(sceneToLoad.LoadScene(LoadSceneMode.Additive));
	            Util.LogWithTimestamp("Done loading combat scene " + sceneToLoad.sceneName);

				// The loaded scene's root object is looked up by the scene's name, so the root
				// must carry that name.
				GameObject loadedCombatScene = GameObject.Find(sceneToLoad.sceneName);
				if(loadedCombatScene != null)
				{
					//Disable all AkEvents that use trigger list so we can control it manually
					AkEvent[] ambienceEvents = loadedCombatScene.GetComponentsInChildren<AkEvent>();
					if(ambienceEvents != null)
					{
						foreach (AkEvent ambienceEvent in ambienceEvents)
						{
							// Clearing trigger lists stops these events from firing on their own;
							// EnterCombatScene posts them itself.
							ambienceEvent.triggerList.Clear();
						}
					}
					
					//disable, then place the loaded scenes objects into our dungeon scene
					loadedCombatScene.SetActive(false);

					// Deactivated before merging, so the background joins the dungeon scene
					// hidden.
					SceneManager.MergeScenes(loadedCombatScene.scene, SceneManager.GetActiveScene());
				}
	
				// An existing key holding null is overwritten instead of added again, which would
				// throw.
				if(!containsKey)
					m_combatScenes.Add(sceneToLoad, loadedCombatScene);
				else
					m_combatScenes[sceneToLoad] = loadedCombatScene;
			}
		}

		GameObject combatScene = null;
		if(m_combatScenes.ContainsKey(sceneToLoad))
			combatScene = m_combatScenes[sceneToLoad];

		// Switches when there is no current background or the names differ; the last clause strips
		// a "(Clone)" suffix, so a current scene named Forest(Clone) is compared as Forest.
		if(currentCombatScene == null || currentCombatScene.name != combatScene.name || 
			(currentCombatScene.name.LastIndexOf("(Clone)") >= 0 && currentCombatScene.name.Substring(0,currentCombatScene.name.LastIndexOf("(Clone)")) != combatScene.name))
		{
			currentCombatScene = combatScene;
			currentCombatScene.SetActive(false);
		}

        yield return null;
        Util.LogWithTimestamp("loadCombatScene() complete");
	}

	public void PostCombatReturnToDungeon()
	{
		StartCoroutine(_postCombatReturnToDungeon());
	}

	/// <summary>
	/// Hides the background and deactivates the shared combat objects, waits for
	/// CombatCommonManager to finish unloading, then calls loadCombatScene with no request, so a
	/// background is picked at random for the next fight.
	/// </summary>
	IEnumerator _postCombatReturnToDungeon()
	{
        Util.LogWithTimestamp("Dungeon._postCombatReturnToDungeon(): Returning to dungeon.");

		if(currentCombatScene != null)
		{
			if (BehaviourSingleton<DungeonPlayer>.Exists)
			{
				BehaviourSingleton<DungeonPlayer>.Instance.isTransitioning = false;
			}

			Util.LogWithTimestamp("Unloading combat scene");

			currentCombatScene.SetActive(false);
			CombatCommonManager.current.DeactivateCombatCommon ();

			while(CombatCommonManager.isUnloading)
			{
				yield return null;
			}

			currentCombatScene = null;
		}

		yield return StartCoroutine (loadCombatScene());
	}

	/// <summary>
	/// Re-enters the current room in place, restores the player's position afterwards and grants
	/// post-combat invulnerability; the fade-in waits until combat unloading is over, then lasts
	/// 0.25 s and is waited out.
	/// </summary>
	private IEnumerator ReenterCurrentRoom()
	{
        Util.LogWithTimestamp("Dungeon.ReenterCurrentRoom():");

        if (currentRoom != null)
        {
            Vector3 playerPos = BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position;
            yield return StartCoroutine(EnterRoom(ECardinalDirection.None));
            BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position = playerPos;
            BehaviourSingleton<DungeonPlayer>.Instance.AddInvulnerabilityTime(Singleton<GlobalVars>.Instance.dungeonInvulnarableTimeAfterCombat);

			//don't fade while we're unloading.
			while(CombatCommonManager.isUnloading)
			{
				yield return null;
			}

			BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(HALF_ROOM_TRANSITION_TIME * 0.5f, 0);

			yield return new WaitForSeconds(HALF_ROOM_TRANSITION_TIME * 0.5f);
        }
	}

	/// <summary>
	/// Posts every sound event in the background, skipping music events when an override is set,
	/// then clears the override and shows the background with the shared combat objects; nothing
	/// happens without a current background.
	/// </summary>
	public void EnterCombatScene()
	{
		if(currentCombatScene != null)	
		{
			//Stop dungeon ambience, pause sound props and ambient sounds
			AkSoundEngine.PostEvent("pause_props", gameObject);

			AkEvent[] eventsToTrigger = currentCombatScene.GetComponentsInChildren<AkEvent>();
			if(eventsToTrigger != null)
			{
				foreach(AkEvent anEvent in eventsToTrigger)
				{
					if (!hasCombatMusicOverride || !IsMusicId((int)anEvent.eventID))
					{
						AkSoundEngine.PostEvent((uint) anEvent.eventID, currentCombatScene);
					}
				}
			}

			//Enter combat scene
			hasCombatMusicOverride = false;
			currentCombatScene.SetActive(true);
			CombatCommonManager.current.ActivateCombatCommon ();
		}
	}

	/// <summary>
	/// Hides the background, deactivates the shared combat objects if a manager exists, and clears
	/// the reference; cached entries in m_combatScenes remain.
	/// </summary>
	public void UnloadCombatScene()
	{
		if(currentCombatScene != null)
        {
            Util.LogWithTimestamp("UnloadCombatScene()");
            currentCombatScene.SetActive(false);
			if (CombatCommonManager.current != null)
				CombatCommonManager.current.DeactivateCombatCommon();

			currentCombatScene = null;
		}
	}

	/// <summary>
	/// Leaves the current room, then deactivates every room object on the grid that is still
	/// active.
	/// </summary>
	public void DisableAllRooms()
	{
		PrepareExitCurrentRoom();
		ExitCurrentRoom();

		for(int i = 0; i < dungeonLayout.dungeonWidth; i++)
		{
			for(int j = 0; j < dungeonLayout.dungeonLength; j++)
			{
				DungeonLayout.TileData tile = dungeonLayout.GetTileAt(i, j);
				if(tile != null && tile.roomObj != null)
				{
					if(tile.roomObj.gameObject.activeSelf)
						tile.roomObj.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Leaves the current room and hides the whole dungeon; Enable later re-enters that room.
	/// </summary>
	public void Disable()
	{
		PrepareExitCurrentRoom();
		ExitCurrentRoom();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets dungeon mode, goes black at once, reactivates, clears the music override and starts
	/// ReenterCurrentRoom, which fades back in.
	/// </summary>
	public void Enable()
	{
        Debug.Log("Dungeon.Enable(): Enabling dungeon.");

        Singleton<GameState>.Instance.currentGameMode = GameState.CurrentGameMode.Dungeon;
		BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(0.0f);
		gameObject.SetActive(true);
		hasCombatMusicOverride = false;
		StartCoroutine(ReenterCurrentRoom());
	}

    public void SetFighterAssetPriorities()
    {
        if (currRoomTile == null)
        {
            return;
        }

        // A new stamp per call makes every tile count as unvisited for this pass.
        ++assetRequestCount;
        Singleton<FighterCombatResourceManager>.Instance.BeginSettingPriorities();

		Queue<DungeonLayout.TileData> processTileQueue = new Queue<DungeonLayout.TileData>();
	    processTileQueue.Enqueue(currRoomTile);
	    while (processTileQueue.Count > 0)
	    {
		    DungeonLayout.TileData currentTile = processTileQueue.Dequeue();
		    // A tile enqueued more than once is processed only the first time it is dequeued in
		    // this pass.
		    if (currentTile.assetRequestNum >= assetRequestCount)
		    {
			    continue;
		    }
		    currentTile.assetRequestNum = assetRequestCount;

		    // Only used neighbours are followed, so the walk covers the used tiles reachable from
		    // the current room.
		    foreach (DungeonLayout.TileData neighbor in currentTile.neighborTiles)
		    {
			    if (neighbor.isUsed)
			    {
					processTileQueue.Enqueue(neighbor);
			    }
		    }

		    // perform the node scoring based on distance from currRoomTile
		    // if within a certain distance, store the priority in FighterCombatResourceManager

		    if (currentTile.fighterIds != null)
		    {
			    DungeonLayout.STileLocation requestTileCoord = currentTile.tileCoord;
			    // Priority is grid (Manhattan) distance, not path length: from (2,3) a tile at
			    // (4,1) scores 4 and is kept only if 4 does not exceed the global limit.
			    int distance = Mathf.Abs(requestTileCoord.width - currRoomLocation.width) + Mathf.Abs(requestTileCoord.length - currRoomLocation.length);
			    if (distance <= Singleton<GlobalVars>.Instance.dungeonMaxDistToLoadFighterAssets)
			    {
					foreach (string fighterId in currentTile.fighterIds)
					{
						Singleton<FighterCombatResourceManager>.Instance.SetFighterPriority(fighterId, distance);
					}
			    }
		    }
	    }

        Singleton<FighterCombatResourceManager>.Instance.EndSettingPriorities();
    }

	void processPreloadBossFightEncounters()
	{

		var partyRecords = Singleton<GameState>.Instance.GetPartyHeroRecords();
		DungeonDirectorParams.EncounterParams.PreloadedBossParams bossParams = m_dungeonDirectorParams.encounterParams.preloadedBossEncounterParams;

		foreach (var record  in bossParams.conditionalPreloadedBossEncounters)
		{
			if (record.encounter == null)
				continue;
			bool hasHero = false;
			// A blank hero id means the boss encounter is added unconditionally; otherwise the
			// hero must be in the party.
			if (record.heroIdPresent.Blank())
			{
				hasHero = true;
			}
			else
			{
				foreach (FighterRecord party in partyRecords)
				{
					if (party.id == record.heroIdPresent)
					{
						hasHero = true;
						break;
					}
				}
			}

			if (hasHero)
				bossFightEncounter.Add(record.encounter);
		}

		//determine difficulty, encounter level is a subset
		DungeonDifficulty difficulty = DungeonMaster.Instance.dungeonDifficulty;
		// Base level plus the difficulty's numeric value, e.g. 10 plus 2 gives 12, unless the
		// first entry for this difficulty sets a level above 0, which replaces it.
		int encounterLevel = m_dungeonDirectorParams.encounterParams.encounterLevel + (int) difficulty;

		foreach (var record in bossParams.encounterLevelPerDifficulty)
		{
			if (record.difficulty == difficulty)
			{
				if (record.level > 0)
					encounterLevel = record.level;
				break;
			}
		}

		//remember, all bosses are at the end tile
		DungeonLayout.TileData endTile = dungeonLayout.GetEndTile();	
		// Boss fighters go on the end tile so SetFighterAssetPriorities ranks them by distance to
		// it.
		if (endTile.fighterIds == null)
		{
			endTile.fighterIds = new List<string>();
		}
	
		foreach (EncounterSpawnParams encounter in bossFightEncounter)
		{
			// Fighters are generated at the computed level, and each gets a resource reference
			// that OnDestroy releases.
			encounter.GenerateSelectedFighters(encounterLevel);
			foreach (FighterStats fighterStat in encounter.fighterStats)
			{
				fighterStat.record.AddRefResources();
				endTile.fighterIds.Add(fighterStat.record.id);
			}
		}
	}

    /// <summary>
    /// Returns null for a null tile, a tile that already has a room object, or a blank room name;
    /// otherwise starts an async load of the room scene from the rooms bundle and returns its info
    /// at once.
    /// </summary>
    private SceneLoadInfo loadRoom(DungeonLayout.TileData tile, LoadSceneMode loadMode)
    {
        if (tile == null)
        {
            return null;
        }

        if (tile != null && tile.roomObj != null)
        {
            return null;
        }

        string roomNameToLoad = tile.roomName;
        string roomBundleName = m_roomsAssetBundleName;
        if(!roomNameToLoad.Blank())
        {
            Debug.Log("Start Loading room: " + roomNameToLoad);
            SceneLoadInfo info = new SceneLoadInfo(roomNameToLoad, roomBundleName);
            StartCoroutine(info.LoadScene(loadMode));
            return info;
        }
        return null;
    }

	private IEnumerator processRoomToTile(DungeonLayout.TileData tile, SceneLoadInfo roomSceneInfo , bool debugRoomEntry = false)
	{
		// Waits for the async load to finish, which LoadAllRooms only allows after releasing
		// activation.
		while(roomSceneInfo.asyncOperation == null || !roomSceneInfo.asyncOperation.isDone)
		{
			yield return null;
		}

		// Raising the flag here is the signal LoadAllRooms waits on before moving to the next
		// room.
		isProcessingRoom = true;
		string roomName = roomSceneInfo.sceneName;
		Debug.Log("Finished loading room: " + roomName);

		Scene roomScene = roomSceneInfo.scene;
		FatalError.VerifyScene(roomScene);
		QualitySelectorManager.ProcessScene(roomScene, -1);

		GameObject roomObj = roomSceneInfo.rootObject;
		BattleChasersApplication.Instance.SquashPlayMakerGUIs();

		yield return null;

		Room room = roomObj.GetComponent<Room>();
		if(room != null)
		{
			// handle difficulty selectors prior rolling rooms
			DifficultySelector[] selectors = room.gameObject.GetComponentsInChildren<DifficultySelector>();
			// Difficulty selectors not marked for manual spawning are spawned before the room
			// rolls its options.
			foreach (DifficultySelector selector in selectors)
			{
				if (selector.manuallySpawn == false)
				{
					selector.Spawn();
				}
			}

			EncounterNode[] nodes = null;

			// Initialize room before use
			if (tile.savedRoom == null)
			{
				// A fresh room rolls its options and takes director assignments; every encounter
				// node processes its override.
				room.RollRoomOptions();
				room.SetExits(tile.requiredExitDirFlags);

				Singleton<DungeonDirector>.Instance.ApplyRoomAssignments(tile, room);

				nodes = room.gameObject.GetComponentsInChildren<EncounterNode>(true);
				if (nodes != null)
				{
					foreach(EncounterNode node in nodes)
					{
						node.ProcessOverride();
					}
				}
			} else {
				// A saved room restores its state and records cellars, objectives, portals and
				// fishing with the director; only used nodes process overrides.
				room.Load(tile.savedRoom);
				room.SetExits(tile.requiredExitDirFlags);

				Singleton<DungeonDirector>.Instance.RecordCellars(tile, room);
				Singleton<DungeonDirector>.Instance.RecordRoomObjectives(tile, room);
				Singleton<DungeonDirector>.Instance.RecordPortals(tile, room);
				Singleton<DungeonDirector>.Instance.RecordFishing(tile, room);

				nodes = room.gameObject.GetComponentsInChildren<EncounterNode>(true);
				if (nodes != null)
				{
					foreach (EncounterNode node in nodes)
					{
						if (node.isUsed)
						{
							node.ProcessOverride();
						}
					}
				}
			}

			// Used nodes are listed on the tile and their selected fighter ids are gathered for
			// SetFighterAssetPriorities.
			if (nodes != null)
			{
				foreach (EncounterNode node in nodes)
				{
					if (node.isUsed)
					{
						tile.usedEncounterNodes.Add(node);
						if (tile.fighterIds == null)
						{
							tile.fighterIds = new List<string>();
						}

						foreach (string selectedFighter in node.encounterSpawnParams.selectedFighterIDs)
						{
							tile.fighterIds.Add(selectedFighter);
						}
					}
				}
			}


			//To make loading times faster, the world map allows you to
			//not pre-compute these AstarPath scans (requires Maintenance
			//to reenable).
			if (!debugRoomEntry && !Singleton<GlobalVars>.Instance.dungeonDeferPathfindingGeneration)
			{
				// Skipped on debug entry or when deferred; LoadAllRooms then runs
				// GenerateNavMeshesForRooms.
				room.CalculatePathfinding();
			}

			room.cachedTransform.SetParent(this.cachedTransform);

			foreach (string tag in m_objectTagsToToggle)
			{
				// FindGameObjectsWithTag returns only active objects, so each object found here is
				// switched off.
				GameObject[] taggedObjects = GameObject.FindGameObjectsWithTag(tag);
				if (taggedObjects != null)
				{
					foreach (GameObject taggedObject in taggedObjects)
					{
						taggedObject.SetActive(!taggedObject.activeSelf);
					}
				}
			}

			//Make sure the room starts deactivated
			room.gameObject.SetActive(false);
			// Exit events are routed back into this dungeon; unloadRoom removes these listeners.
			room.onPlayerExit.AddListener((ECardinalDirection _dir) => OnPlayerExitRoom(_dir, false));
			room.onPlayerExitToOverworld.AddListener((string _scene, string _spawnObj) => OnPlayerExitRoomToOverworld(_scene, _spawnObj));

			// Assigning roomObj last makes currentRoom non-null only once the room is fully set
			// up.
			tile.roomObj = room;

			Debug.Log("Assigned room: " + roomName + " to room tile at: (" + tile.tileCoord.width + ", " + tile.tileCoord.length + ").");
		} else {
			FatalError.Halt("Room: " + roomName + " does not have a Room component in its root object.");
		}

		//Merge loaded room with ourselves, since all rooms are loaded into the same scene.
		Scene activeScene = SceneManager.GetActiveScene();
		// Merges the room's scene into the active dungeon scene, then counts it toward
		// allRoomsLoaded and clears the handshake flag.
		SceneManager.MergeScenes(roomScene, activeScene);
		Debug.Log("Room: " + roomName + " cleaned up.");

		++numRoomsLoaded;
		isProcessingRoom = false;
	}

	/// <summary>
	/// Uses the same two-sided exit check as MoveToRoom and returns the neighbour's room name, or
	/// null when the exit is closed.
	/// </summary>
	private string getRoomNameInDir(DungeonLayout.TileData currTile, ECardinalDirection direction)
    {
	    DungeonLayout.TileData nextTile = m_dungeonLayout.GetNextTileInDirection(currTile, direction);

	    if (nextTile != null && nextTile.isUsed && (currTile.requiredExitDirFlags & (1 << (int)direction)) != 0 && (nextTile.requiredExitDirFlags & (1 << (int)direction.Flip())) != 0)
	    {
		    return nextTile.roomName;
	    }

	    return null;
    }

	/// <summary>
	/// Loads each listed preload scene once by name, then one random common scene unless its name
	/// was already loaded; each root found by scene name is quality-processed, merged into the
	/// active scene and parented under the dungeon.
	/// </summary>
	IEnumerator loadPreloadScenes()
	{
		List<string> loaded = new List<string>();
		foreach (SceneLoadInfo info in m_preloadedScenesInfo)
		{
			if (loaded.Contains(info.sceneName))
			{
				Debug.LogWarningFormat(this, "Ignoring duplicate scene to load: '{0}'", info.sceneName);
				continue;
			}
			BehaviourSingleton<LoadingScreen>.Instance.SetStatus(info.sceneName, 0.0f);
			yield return null;
			yield return StartCoroutine(info.LoadScene(LoadSceneMode.Additive));
			loaded.Add(info.sceneName);
		}

		if (m_commonScenesSelectInfo.Count > 0)
		{
			int selectIdx = Random.Range(0, m_commonScenesSelectInfo.Count);
			SceneLoadInfo selectedInfo = m_commonScenesSelectInfo[selectIdx];
			if (loaded.Contains(selectedInfo.sceneName))
			{
				Debug.LogWarningFormat(this, "Ignoring duplicate scene to load: '{0}'", selectedInfo.sceneName);
			}
			else
			{
				BehaviourSingleton<LoadingScreen>.Instance.SetStatus(selectedInfo.sceneName, 0.0f);
				yield return null;
				yield return StartCoroutine(selectedInfo.LoadScene(LoadSceneMode.Additive));
				loaded.Add(selectedInfo.sceneName);
			}
		}

		BehaviourSingleton<LoadingScreen>.Instance.SetStatus("Processing preload scenes", 0.0f);
		yield return null;

		Scene activeScene = SceneManager.GetActiveScene();
		foreach (string sceneName in loaded)
		{
			GameObject root = GameObject.Find(sceneName);
			if (root != null)
			{
				QualitySelectorManager.ProcessScene(root.scene, -1);
				SceneManager.MergeScenes(root.scene, activeScene);
				root.transform.parent = cachedTransform;
			}
		}
	}

    /// <summary>
    /// Hides the room and removes both exit listeners before destroying it; returns false only for
    /// a null room.
    /// </summary>
    private bool unloadRoom(Room roomToUnload)
    {
        if (roomToUnload == null)
            return false;

        string roomName = roomToUnload.gameObject.name;
        roomToUnload.gameObject.SetActive(false);
        Debug.Log("Removing room instance: " + roomName);
        roomToUnload.onPlayerExit.RemoveAllListeners();
        roomToUnload.onPlayerExitToOverworld.RemoveAllListeners();
        Destroy(roomToUnload.gameObject);
        return true;
    }

    /// <summary>
    /// Reuses the stored save for this id or creates one, records difficulty, completion and map
    /// flags, adds play time and rewrites every used tile.
    /// </summary>
    public SavedDungeon Save()
    {
        Debug.Log("Dungeon Save");

        SavedDungeon savedDungeon = DungeonMaster.Instance.GetSavedDungeon(dungeonId);
        if (savedDungeon == null)
        {
            savedDungeon = new SavedDungeon();
        }

        savedDungeon.difficulty = DungeonMaster.Instance.dungeonDifficulty;
        savedDungeon.isComplete = DungeonMaster.Instance.dungeonIsComplete;

        savedDungeon.hasDungeonMap = hasDungeonMap;
        savedDungeon.hasTreasureMap = hasTreasureMap;

        float thisTime = Time.realtimeSinceStartup;
        // The first save measures from the session start and later ones from the previous save:
        // start 100 s, saves at 160 and 200 add 60 then 40.
        if (lastSaveTimeSeconds <= float.Epsilon)
        {
	        savedDungeon.timePlayedSeconds += thisTime - Singleton<GameStats>.Instance.dungeonSessionStats.sessionStartTimeSeconds;
        }
        else
        {
			savedDungeon.timePlayedSeconds += thisTime - lastSaveTimeSeconds;
        }
        lastSaveTimeSeconds = thisTime;

        savedDungeon.ClearSavedTiles();
        foreach (DungeonLayout.TileData tile in dungeonLayout.GetAllUsedTiles())
        {
            savedDungeon.SaveTile(tile);
        }

        return savedDungeon;
    }

    /// <summary>
    /// Rebuilds the layout from saved tiles instead of generating: each saved tile's data is
    /// restored, the one at distance 0 becomes the start tile, critical paths and children are
    /// recomputed, and the current tile is set to that start tile.
    /// </summary>
    public void Load(SavedDungeon savedDungeon)
    {
        Debug.Log("Dungeon Load");

        numRoomsLoaded = 0;

        DungeonMaster.Instance.dungeonDifficulty = savedDungeon.difficulty;

        hasDungeonMap = savedDungeon.hasDungeonMap;
        hasTreasureMap = savedDungeon.hasTreasureMap;

        m_dungeonLayout = new DungeonLayout();
        m_dungeonLayout.SetLayoutParams(ref m_dungeonLayoutParams);
        m_dungeonLayout.InitializeData();
        foreach (DungeonLayout.TileData tileData in m_dungeonLayout.roomTiles)
        {
            SavedRoom saveInfo = savedDungeon.GetSavedRoomInfo(tileData.tileCoord);
            if (saveInfo != null)
            {
                saveInfo.LoadTileData(tileData);
                if (tileData.distanceFromStartTile == 0)
                {
                    m_dungeonLayout.SetStartTile(tileData);
                }
            }
        }

        m_dungeonLayout.EvalulateCriticalPathRooms();
        m_dungeonLayout.PopulateTileChildren();

        currRoomTile = m_dungeonLayout.GetStartTile();

	}

    /// <summary>
    /// Debug console commands act on DungeonMaster's current dungeon and do nothing without one.
    /// </summary>
    [ConsoleCommand("exit_dungeon", "")]
    public static void Command_ExitDungeon(string[] vals)
    {
        if (DungeonMaster.Instance.currentDungeon != null)
            DungeonMaster.Instance.currentDungeon.DebugExitDungeon();
    }

    [ConsoleCommand("get_treasure_map", "")]
    public static void Command_GetTreasureMap(string[] vals)
    {
        if (DungeonMaster.Instance.currentDungeon != null)
            DungeonMaster.Instance.currentDungeon.hasTreasureMap = true;
    }

    [ConsoleCommand("get_dungeon_map", "")]
    public static void Command_GetDungeonMap(string[] vals)
    {
        if (DungeonMaster.Instance.currentDungeon != null)
            DungeonMaster.Instance.currentDungeon.hasDungeonMap = true;
    }

    /// <summary>
    /// Tries prefix0001.txt, prefix0002.txt and so on in the persistent data folder and returns the
    /// first name that does not exist; after 999 existing names it returns the last name tried.
    /// </summary>
    public static string FindUniqueReportFilename(string prefix)
    {
	    int fileNumber = 1;
	    string fileName = string.Empty;
	    int attempts = 999;
	    while (attempts-- > 0)
	    {
		    fileName = string.Format("{0}/{1}{2:D4}.txt", Application.persistentDataPath, prefix, fileNumber);
		    if (System.IO.File.Exists(fileName))
		    {
				++fileNumber;
			    continue;
		    }
		    break;
	    }

		return fileName;
    }

    /// <summary>
    /// Comparers used by WriteDungeonReport to sort the report's lists by name; the AI one treats a
    /// pair as equal when either fighter record is null.
    /// </summary>
    private int SortRoomsByName(DungeonLayout.TileData a, DungeonLayout.TileData b)
    {
        return a.roomName.CompareTo(b.roomName);
    }

    private int SortMonoBehavioursByName(MonoBehaviour a, MonoBehaviour b)
    {
        return a.name.CompareTo(b.name);
    }

    private int SortDungeonAIByFighterName(DungeonAI a, DungeonAI b)
    {
        if (a.selectedDungeonFighterRecord == null || b.selectedDungeonFighterRecord == null)
        {
            return 0;
        }
        return a.selectedDungeonFighterRecord.id.CompareTo(b.selectedDungeonFighterRecord.id);
    }

    /// <summary>
    /// Writes each used room in name order with its active exits, options, loot, crafting stations
    /// and living enemies, then sorted unique lists of each, to a new numbered file.
    /// </summary>
    private void WriteDungeonReport()
    {
        StringBuilder sb = new StringBuilder();

        List<DungeonLayout.TileData> usedTiles = new List<DungeonLayout.TileData>();
        sb.AppendLine("DUNGEON: " + name);

        for (int i = 0; i < dungeonLayout.dungeonWidth; i++)
        {
            for (int j = 0; j < dungeonLayout.dungeonLength; j++)
            {
                DungeonLayout.TileData tile = dungeonLayout.GetTileAt(i, j);
                if (tile.isUsed)
                {
                    usedTiles.Add(tile);
                }
            }
        }

        List<string> roomsPlaced = new List<string>();
        List<string> roomOptionsPlaced = new List<string>();
        List<string> lootPlacesNodes = new List<string>();
        List<string> shrineNodeCount = new List<string>();
        List<string> fighterPlaced = new List<string>();

        usedTiles.Sort(SortRoomsByName);
        foreach (DungeonLayout.TileData tile in usedTiles)
        {

            sb.AppendLine("- Room: " + tile.roomName);

            sb.AppendLine("--- Room Exits:");
            List<RoomExit> roomExits = tile.roomObj.GetComponentsInChildren<RoomExit>(true).ToList();
            roomExits.Sort(SortMonoBehavioursByName);
            foreach (RoomExit exit in roomExits)
            {
                if (exit.gameObject.activeSelf)
                {
                    sb.AppendLine("----- " + exit.name);
                    // The Unique Rooms list is filled from the active RoomExit names collected
                    // here.
                    if (!roomsPlaced.Contains(exit.name))
                    {
                        roomsPlaced.Add(exit.name);
                    }
                }
            }

            sb.AppendLine("--- Room Options:");
            List<RoomOption> roomOptions = tile.roomObj.GetComponentsInChildren<RoomOption>(true).ToList();
            roomOptions.Sort(SortMonoBehavioursByName);
            foreach (RoomOption option in roomOptions)
            {
                if (option.gameObject.activeSelf)
                {
                    sb.AppendLine("----- " + option.name);
                    if (!roomOptionsPlaced.Contains(option.name))
                    {
                        roomOptionsPlaced.Add(option.name);
                    }
                }
            }

            sb.AppendLine("--- Loot nodes:");
            List<LootContainer> lootNodes = tile.roomObj.GetComponentsInChildren<LootContainer>(true).ToList();
            lootNodes.Sort(SortMonoBehavioursByName);
            foreach (LootContainer loot in lootNodes)
            {
                if (loot.gameObject.activeSelf && loot.loot != null)
                {
                    sb.AppendLine("----- " + loot.name + ": " + loot.loot.name);
                    if (!lootPlacesNodes.Contains(loot.loot.name))
                    {
                        lootPlacesNodes.Add(loot.loot.name);
                    }
                }
            }

            sb.AppendLine("--- Events:");
            List<CraftingStationNode> shrineNodes = tile.roomObj.GetComponentsInChildren<CraftingStationNode>(true).ToList();
            shrineNodes.Sort(SortMonoBehavioursByName);
            foreach (CraftingStationNode shrine in shrineNodes)
            {
                if (shrine.gameObject.activeSelf && shrine.isUsed)
                {
                    sb.AppendLine("----- " + shrine.name + ": " + shrine.shrineDefName);
                    if (!shrineNodeCount.Contains(shrine.shrineDefName))
                    {
                        shrineNodeCount.Add(shrine.shrineDefName);
                    }
                }
            }

            sb.AppendLine("--- Enemies:");
            List<DungeonAI> enemies = tile.roomObj.GetComponentsInChildren<DungeonAI>(true).ToList();
            enemies.Sort(SortDungeonAIByFighterName);
            foreach (DungeonAI enemy in enemies)
            {
                if (enemy.selectedDungeonFighterRecord != null && !enemy.isDead)
                {
                    sb.AppendLine("----- " + enemy.selectedDungeonFighterRecord.id);
                    if (!fighterPlaced.Contains(enemy.selectedDungeonFighterRecord.id))
                    {
                        fighterPlaced.Add(enemy.selectedDungeonFighterRecord.id);
                    }
                }
            }

        }

        sb.AppendLine("------------------------------------------------");

        roomsPlaced.Sort();
        roomOptionsPlaced.Sort();
        lootPlacesNodes.Sort();
        shrineNodeCount.Sort();
        fighterPlaced.Sort();

        sb.AppendLine("- Unique Rooms:");
        foreach (string s in roomsPlaced)
        {
            sb.AppendLine("----- " + s);
        }

        sb.AppendLine("- Unique Room Options:");
        foreach (string s in roomOptionsPlaced)
        {
            sb.AppendLine("----- " + s);
        }

        sb.AppendLine("- Unique Loot:");
        foreach (string s in lootPlacesNodes)
        {
            sb.AppendLine("----- " + s);
        }

        sb.AppendLine("- Unique Events:");
        foreach (string s in shrineNodeCount)
        {
            sb.AppendLine("----- " + s);
        }

        sb.AppendLine("- Unique Enemies:");
        foreach (string s in fighterPlaced)
        {
            sb.AppendLine("----- " + s);
        }

        string filePath = FindUniqueReportFilename("DungeonReport");
        System.IO.File.WriteAllText(filePath, sb.ToString());
        Debug.LogFormat("Wrote report to {0}", new object[] { filePath });
    }
}

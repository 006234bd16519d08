/*
 * Runs one dungeon room: it rebuilds cached child lists, restores pathfinding, spawns nodes and
 * raises exit events while the room is active. Activate turns a loaded room on, rebuilding its
 * navmesh from the bytes CalculatePathfinding saved earlier. It then runs the room's spawn nodes,
 * wires exit listeners once and flags caches for rebuild. Event handlers and console commands only
 * set flags or static toggles, which Update or the Handle methods apply later. EnterFromDir or
 * EnterFromSpawnObject places the player, and Exit saves animator state and deactivates both room
 * and player.
 */
using UnityEngine;
using UnityEngine.Events;
using Pathfinding;
using System.Collections.Generic;
using System.Linq;
using BCDungeon;
using BC;
using System.Diagnostics;
using Tilde;


public class Room : DungeonBehavior
{
   [System.Diagnostics.Conditional("UNITY_EDITOR")]
   void debugLoadRoom()
   {
   }


   /// <summary>
   /// Raised with the direction of the RoomExit the player walked into; ProcessRoomExits forwards
   /// each exit's onPlayerEnter to it.
   /// </summary>
   public class ExitEvent : UnityEvent<ECardinalDirection>
   {
   }

   /// <summary>
   /// Raised with the exit's overworld scene and the name of the exit object in that scene, in that
   /// order.
   /// </summary>
   public class ExitToOverworldEvent : UnityEvent<string,string>
   {
   }

   /// <summary>
   /// This room's culling grid; OnEnable publishes it as DungeonRoomGrid.current, and it stays
   /// inert until InitGrid succeeds.
   /// </summary>
   private DungeonRoomGrid grid = new DungeonRoomGrid();

	private byte[] m_navmeshData;
	public List<EncounterSpawnParams> m_debugEncounters = new List<EncounterSpawnParams>();
	public int m_debugDungeonDifficulty = 1;
	public string m_debugCommonSceneName = "TestDungeonCommon";
	public string m_debugCommonSceneAssetBundleName = string.Empty;
	public ExitEvent onPlayerExit = new ExitEvent();
	public ExitToOverworldEvent onPlayerExitToOverworld = new ExitToOverworldEvent();
	private List<PersistAnimState> m_persistedAnimStates = new List<PersistAnimState>();
	private GameObject m_objectAreaToUpdate;
	/// <summary>
	/// Static, so every room shares one handler; Activate assigns it, and OnEnable/OnDisable switch
	/// it on and off with the active room.
	/// </summary>
	private static TileHandlerHelper tileHandler { get; set; }
	/// <summary>
	/// Filled only by ProcessRoomExits, so GetExit finds nothing before the first Activate.
	/// </summary>
	private List<RoomExit> mExits = new List<RoomExit>();
	private float m_updateCountdownTimer;
	[HideInInspector]
	public bool	encountersAssigned = false;
	public IInteractable[] roomInteractables { get; private set; }
	public DungeonAI[] dungeonAIs { get; private set; }

	bool usesGridCulling { get { return GlobalVars.Instance.dungeonGridEnabled; } }

	public bool refreshAICache { get; set; }
	public bool roomExitsProcessed { get; set; }
	public bool refreshInteractables { get; set; }

	/// <summary>
	/// The Used flags stay false until a console command first sets the matching toggle, so Handle
	/// methods leave untouched rooms alone in normal play.
	/// </summary>
	static bool _particlesToggledOff = false;
	static bool particleToggledUsed = false;
	static bool particlesToggledOff
	{
		get { return _particlesToggledOff; }
		set
		{
			_particlesToggledOff = value;
			particleToggledUsed = true;
		}
	}

	static bool lightsToggledOffUsed = false;
	static bool _lightsToggledOff = false;
	static bool lightsToggledOff
	{
		get { return _lightsToggledOff; }
		set
		{
			_lightsToggledOff = value;
			lightsToggledOffUsed = true;
		}
	}
		
	/// <summary>
	/// Marker left on each particle object TurnOffParticles stopped, so TurnOnParticles restarts
	/// only those; DisallowMultipleComponent keeps it to one per object, which the get-or-add
	/// pattern relies on.
	/// </summary>
	[UnityEngine.DisallowMultipleComponent]
	class ParticleToggled : MonoBehaviour
	{
		public bool didToggleOff { get; set; }
	}

	[UnityEngine.DisallowMultipleComponent]
	class WeTurnedThisLightOff : MonoBehaviour
	{
		public bool didTurnOff { get; set; }
	}

	/// <summary>
	/// Remembers each light's shadow mode from before TurnShadowCastingOff, so it can be put back
	/// exactly.
	/// </summary>
	[UnityEngine.DisallowMultipleComponent]
	class WeTurnedThisShadowcastingOff : MonoBehaviour
	{
		public LightShadows oldShadows { get; set; }
	}

	/// <summary>
	/// Unlike lights and particles there is no Used flag, and Activate never applies this toggle;
	/// only the console command does.
	/// </summary>
	static bool shadowCastingToggledOff { get; set; }

	void HandleDebugShadowcastingToggling()
	{
		if (shadowCastingToggledOff)
		{
			TurnShadowCastingOff();
		}
		else
		{
			TurnShadowCastingBackOn();
		}
	}

	/// <summary>
	/// Touches only lights that currently cast shadows; a light already at None keeps its stored
	/// mode, so calling this twice does not lose the first saved value.
	/// </summary>
	void TurnShadowCastingOff()
	{
		var lights = gameObject.GetComponentsInChildren<Light>(true);

		foreach (var light in lights)
		{
			if (light.shadows != LightShadows.None)
			{
				var didChange = light.gameObject.GetComponent<WeTurnedThisShadowcastingOff>();
				if (didChange == null)
				{
					didChange = light.gameObject.AddComponent<WeTurnedThisShadowcastingOff>();
				}

				didChange.oldShadows = light.shadows;

				light.shadows = LightShadows.None;
			}
		}
	}

	/// <summary>
	/// Resets the stored mode to None after restoring, so a later call skips lights already
	/// restored.
	/// </summary>
	void TurnShadowCastingBackOn()
	{
		var affectedLights = gameObject.GetComponentsInChildren<WeTurnedThisShadowcastingOff>();
		foreach (var affectedLight in affectedLights)
		{
			if (affectedLight.oldShadows != LightShadows.None)
			{
				var light = affectedLight.gameObject.GetComponent<Light>();
				if (light != null)
				{
					light.shadows = affectedLight.oldShadows;
				}

				affectedLight.oldShadows = LightShadows.None;
			}
		}
	}

	[Tilde.ConsoleCommand("toggle_dungeon_shadowcasting", "Toggle all dungeon light shadowcasting.")]
	public static void Command_ToggleDungeonShadowCasting(string[] vals)
	{
		shadowCastingToggledOff = !shadowCastingToggledOff;

		if (BCDungeon.DungeonMaster.Instance.currentDungeon != null &&
		    BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom != null)
		{
			BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom.HandleDebugShadowcastingToggling();
		}
	}

	void HandleDebugLightsToggling()
	{
		if (!lightsToggledOffUsed)
		{
			return;
		}
		if (lightsToggledOff)
		{
			TurnLightsOff();
		}
		else
		{
			TurnLightsBackOn();
		}
	}

	/// <summary>
	/// Disables every light, including inactive ones and ones that were already off, and marks all
	/// of them.
	/// </summary>
	void TurnLightsOff()
	{
		var lights = gameObject.GetComponentsInChildren<Light>(true);

		foreach (var light in lights)
		{
			light.enabled = false;

			var didChange = light.gameObject.GetComponent<WeTurnedThisLightOff>();
			if (didChange == null)
			{
				didChange = light.gameObject.AddComponent<WeTurnedThisLightOff>();
			}

			didChange.didTurnOff = true;
		}
	}

	/// <summary>
	/// Re-enables every marked light, whatever its state was before TurnLightsOff, then clears the
	/// mark so repeated calls do nothing.
	/// </summary>
	void TurnLightsBackOn()
	{
		var affectedParticles = gameObject
			.GetComponentsInChildren<WeTurnedThisLightOff>(true)
			.Select(x => x.gameObject);

		foreach (var affectedLight in affectedParticles)
		{
			if (affectedLight.GetComponent<WeTurnedThisLightOff>().didTurnOff)
			{
				var light = affectedLight.GetComponent<Light>();
				if (light != null)
				{
					light.enabled = true;
				}

				affectedLight.GetComponent<WeTurnedThisLightOff>().didTurnOff = false;
			}
		}
	}

	[Tilde.ConsoleCommand("toggle_dungeon_lights", "Toggle all dungeon lights.")]
	public static void Command_ToggleDungeonLights(string[] vals)
	{
		lightsToggledOff = !lightsToggledOff;

		if (BCDungeon.DungeonMaster.Instance.currentDungeon != null &&
		    BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom != null)
		{
			BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom.HandleDebugLightsToggling();
		}
	}

	[Tilde.ConsoleCommand("toggle_dungeon_particles", "Toggle all dungeon particle systems.")]
	public static void Command_ToggleDungeonParticles(string[] vals)
	{
		particlesToggledOff = !particlesToggledOff;

		if (BCDungeon.DungeonMaster.Instance.currentDungeon != null &&
		    BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom != null)
		{
			BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom.HandleDebugParticleToggle();
		}
	}

	void HandleDebugParticleToggle()
	{
		if (!particleToggledUsed)
		{
			return;
		}
		if (particlesToggledOff)
		{
			TurnOffParticles();
		}
		else
		{
			TurnOnParticles();
		}
	}

	/// <summary>
	/// Stop(true) also stops child systems; each system is marked so only these are restarted.
	/// </summary>
	void TurnOffParticles()
	{
		var particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>(true);

		foreach (var particles in particleSystems)
		{
			particles.Stop(true);

			var didToggle = particles.gameObject.GetComponent<ParticleToggled>();
			if (didToggle == null)
			{
				didToggle = particles.gameObject.AddComponent<ParticleToggled>();
			}

			didToggle.didToggleOff = true;
		}
	}

	void TurnOnParticles()
	{
		var affectedParticles = gameObject
			.GetComponentsInChildren<ParticleToggled>(true)
			.Select(x => x.gameObject);

		foreach (var affectedParticle in affectedParticles)
		{
			var toggledObject = affectedParticle.GetComponent<ParticleToggled>();
			if (toggledObject.didToggleOff)
			{
				var particleSystem = affectedParticle.GetComponent<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play(true);
				}
				toggledObject.didToggleOff = false;
			}
		}
	}
	
	/// <summary>
	/// Uses the dungeonAIs cache, so AI spawned since the last Update that rebuilt it is not
	/// included.
	/// </summary>
	[Tilde.ConsoleCommand("kill_all_ai", "Kill all AI in current room.")]
	public static void Command_KillAllAI(string[] vals)
	{
		if (BCDungeon.DungeonMaster.Instance.currentDungeon != null &&
		    BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom != null)
		{
			foreach (var ai in BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom.dungeonAIs)
			{
				ai.KillAI();
			}
		}
	}

	/// <summary>
	/// The refresh flags are set before the early-out, so the caches are rebuilt on the first
	/// Update even when listener registration is skipped.
	/// </summary>
	protected override void Awake()
	{
		refreshInteractables = true;
		roomExitsProcessed = false;
		refreshAICache = true;

		if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
		{
			return;
		}

		SimpleEventSystem.Instance.RegisterEventListener("dungeonAISpawned", new UnityAction<GenericContainer>(OnDungeonAISpawned));
		SimpleEventSystem.Instance.RegisterEventListener("UpdatePathfinding", new UnityAction<GenericContainer>(graphUpdateEventHandler));
		SimpleEventSystem.Instance.RegisterEventListener("refreshInteractables", new UnityAction<GenericContainer>(OnRefreshInteractables));
		SimpleEventSystem.Instance.RegisterEventListener("EnableDungeonGrid", new UnityAction<GenericContainer>(gridEnabledHandler));
		SimpleEventSystem.Instance.RegisterEventListener("DisableDungeonGrid", new UnityAction<GenericContainer>(gridDisabledHandler));
		SimpleEventSystem.Instance.RegisterEventListener("GlobalSelectionStateChanged", new UnityAction<GenericContainer>(OnGlobalSelectionChange));

		base.Awake();
	}

	void OnEnable()
	{
		refreshInteractables = true;

		// When pathfinding is on, this room's grid becomes the global current grid while culling
		// is enabled, otherwise the current grid is cleared.
		if (GlobalVars.Instance.enablePathfinding)
		{
			DungeonRoomGrid.current = usesGridCulling ? grid : null;

			if (tileHandler != null)
			{
				tileHandler.enabled = true;
			}
		}
	}

	/// <summary>
	/// These handlers fire for every registered room, so each checks activeInHierarchy; inactive
	/// rooms ignore the event and get flagged in Activate instead.
	/// </summary>
	void OnRefreshInteractables(GenericContainer data)
	{
		if (gameObject.activeInHierarchy)
		{
			refreshInteractables = true;
		}
	}

	void OnGlobalSelectionChange(GenericContainer data)
	{
		if (gameObject.activeInHierarchy)
		{
			SaveAnimStates();
		}
	}

	void OnDungeonAISpawned(GenericContainer data)
	{
		if (gameObject.activeInHierarchy)
		{
			refreshAICache = true;
		}
	}

	void OnPlayerEnteredExit(RoomExit exit)
	{
		UnityEngine.Debug.Log("EXIT: " + exit + ", dir: " + exit.dir);
	}
	
	/// <summary>
	/// Includes inactive children, and gives each animator a PersistAnimState so later saves cover
	/// newly found objects.
	/// </summary>
	public void RefreshInteractables()
	{
		roomInteractables = gameObject.GetComponentsInChildren<IInteractable>(true);
		setPersistAnimComponents();
		refreshInteractables = false;
	}

	protected override void Start()
	{
		base.Start();

		refreshInteractables = true;
	}

	void OnDisable()
	{
		if (GlobalVars.Instance.enablePathfinding && tileHandler != null)
		{
			tileHandler.enabled = false;
		}

		// Clears the global grid only if it is still this room's, so a room enabled before this
		// one was disabled keeps its grid.
		if(DungeonRoomGrid.current == grid)
		{
			DungeonRoomGrid.current = null;
		}
	}

	/// <summary>
	/// Runs once per room; roomExitsProcessed stops later Activate calls from adding duplicate
	/// listeners and duplicate entries to mExits.
	/// </summary>
	void ProcessRoomExits()
	{
		if (roomExitsProcessed == false)
		{
			foreach (RoomExit r in gameObject.GetComponentsInChildren<RoomExit>())
			{
				mExits.Add(r);
				// Copied into a local per iteration, so each lambda raises the event for its own
				// exit.
				RoomExit tmpExit = r;

				tmpExit.onPlayerEnter.AddListener(() =>
					{
						onPlayerExit.Invoke(tmpExit.dir);
					});
			}

			foreach (RoomExitToOverworld r in gameObject.GetComponentsInChildren<RoomExitToOverworld>())
			{
				RoomExitToOverworld tmpExit = r;

				tmpExit.onPlayerEnter.AddListener(() =>
					{
						onPlayerExitToOverworld.Invoke(tmpExit.overworldScene, tmpExit.overworldExitObjectName);
					});
			}

			roomExitsProcessed = true;
		}
	}

	/// <summary>
	/// Skips animators that already carry a PersistAnimState, so each animator is tracked at most
	/// once.
	/// </summary>
	void setPersistAnimComponents()
	{
		Animator[] animators = gameObject.GetComponentsInChildren<Animator>();
		if (animators != null)
		{
			foreach (var animator in animators)
			{
				if (animator.gameObject.GetComponent<PersistAnimState>() == null)
				{
					m_persistedAnimStates.Add(animator.gameObject.AddComponent<PersistAnimState>());
				}
			}
		}
	}

	/// <summary>
	/// Entries whose animator is no longer valid are removed by swapping in the last entry and then
	/// checking index i again. Example: with three entries and entry 0 invalid, entry 2 moves to
	/// slot 0, the count drops to 2, and slot 0 is tested again. List order is not kept.
	/// </summary>
	public void SaveAnimStates()
	{
		for (int i = 0; i < m_persistedAnimStates.Count; i++)
		{
			var tmpPAS = m_persistedAnimStates[i];
			if (tmpPAS.animator.IsValid())
			{
				tmpPAS.SaveStates();
			}
			else
			{
				// erase it
				int endIdx = m_persistedAnimStates.Count - 1;
				m_persistedAnimStates[i] = m_persistedAnimStates[endIdx];
				m_persistedAnimStates.RemoveAt(endIdx);
				// go back a step
				i--;
			}
		}
	}

	/// <summary>
	/// Caches are rebuilt here rather than in the event handlers, so several events in one frame
	/// cause a single GetComponentsInChildren call.
	/// </summary>
	protected override void Update()
	{
		if (refreshAICache)
		{
			dungeonAIs = gameObject.GetComponentsInChildren<DungeonAI>();
			refreshAICache = false;
		}

		if (refreshInteractables)
		{
			RefreshInteractables();
		}

		if (usesGridCulling && grid.isInit)
		{
			grid.Update();
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		if (m_updateCountdownTimer > 0f)
		{
			m_updateCountdownTimer -= Time.fixedDeltaTime;
		}
	}

	/// <summary>
	/// Returns the first open exit facing dir, in the order ProcessRoomExits found them, or null if
	/// none matches.
	/// </summary>
	public RoomExit GetExit(ECardinalDirection dir)
	{
		foreach (var exit in mExits)
		{
			if (exit.isOpen && exit.dir == dir)
			{
				return exit;
			}
		}

		return null;
	}

	/// <summary>
	/// Fits the recast bounds to the loaded scene and scans. The graph is serialized with its
	/// nodes, so Activate can restore this room's navmesh by deserializing it instead of scanning
	/// again.
	/// </summary>
	public void CalculatePathfinding()
	{
		if (GlobalVars.Instance.enablePathfinding)
		{
			// update rule
			RecastGraph rg = AstarPath.active.astarData.recastGraph;
			rg.SnapForceBoundsToScene();
			AstarPath.active.Scan();

			// serialize navmesh
			var settings = new Pathfinding.Serialization.SerializeSettings();
			settings.nodes = true;
			m_navmeshData = AstarPath.active.astarData.SerializeGraphs(settings);
		}
	}

	/// <summary>
	/// Order matters: the object is activated and its navmesh is restored before nodes spawn, and
	/// the tile handler initializes and processes cuts only after spawned objects exist.
	/// </summary>
	public void Activate()
	{
		DungeonMaster.Instance.isLoadingRoom = false;

		HandleDebugLightsToggling();

		HandleDebugParticleToggle();

		bool wasActive = gameObject.activeInHierarchy;
		if (wasActive == false)
		{
			gameObject.SetActive(true);

			// The navmesh is loaded only when the room was inactive, so calling Activate on an
			// active room keeps the current graphs.
			if (GlobalVars.Instance.enablePathfinding)
			{
				// deserialize navmesh
				AstarPath.active.astarData.DeserializeGraphs(m_navmeshData);
				GraphModifier.TriggerEvent(GraphModifier.EventType.PostCacheLoad);
			}
		}

		// fishing hole setup
		var fishingHoleArray = gameObject.GetComponentsInChildren<FishingHole>();
		// If directorParams is null, fishTable is null and every fishing hole keeps its own
		// settings.
		var fishTable = Singleton<DungeonDirector>.Instance.directorParams != null 
		                ? Singleton<DungeonDirector>.Instance.directorParams.fishingParams.fishSpawnTable 
		                : null;
		if (fishTable != null)
		{
			var fishingParams = Singleton<DungeonDirector>.Instance.directorParams.fishingParams;

			foreach (var fishingHole in fishingHoleArray)
			{
				// Holes with their own table override keep both their table and their quantity.
				if (!fishingHole.hasFishingTableOverride)
				{
					fishingHole.fishingSelectionTable = fishTable;
					fishingHole.m_fishQuantity =
						UnityEngine.Random.Range(fishingParams.minFishQuantity, fishingParams.maxFishQuantity);
				}
			}
		}

		var encounterNodes = gameObject.GetComponentsInChildren<EncounterNode>();
		foreach (var encNode in encounterNodes)
		{
			if (encNode.isUsed)
			{
				encNode.ProcessSpawning();
			}
		}

		var resourceNodes = gameObject.GetComponentsInChildren<ResourceNode>();
		foreach (var resNode in resourceNodes)
		{
			// acts as a "spawn point" for a resource
			resNode.Spawn();
		}

		// Lore nodes are the only nodes here gathered with inactive children included; the others
		// spawn only if active.
		var loreNodes = gameObject.GetComponentsInChildren<LoreNode>(true);
		foreach (var loreNode in loreNodes)
		{
			loreNode.Spawn();
		}

		var craftingStationNodes = gameObject.GetComponentsInChildren<CraftingStationNode>();
		foreach (var craftingStationNode in craftingStationNodes)
		{
			craftingStationNode.Spawn();
		}

		ProcessRoomExits();

		// The shared tile handler is taken over only when this call activated the room.
		if (!wasActive && GlobalVars.Instance.enablePathfinding)
		{
			tileHandler = TileHandlerHelper.current;
			tileHandler.enabled = true;
			tileHandler.Init();
			tileHandler.ForceProcessCuts();
		}

		// Forces both caches to be rebuilt on the next Update, to pick up objects spawned above.
		refreshInteractables = true;
		refreshAICache = true;
	}

	/// <summary>
	/// Initializes the grid once; each call that finds culling enabled and the grid initialized
	/// also deactivates all renderers, so the grid then decides what shows.
	/// </summary>
	public void InitGrid()
	{
		if (usesGridCulling && !grid.isInit)
		{
			grid.Init(this);
			// This is a squared distance, so 1 means the camera must move one unit before
			// visibility is tested again.
			grid.cameraMoveDistSqToRetest = 1f;
		}

		if (usesGridCulling && grid.isInit)
		{
			grid.DeactivateAllRenderers();
		}
	}

	/// <summary>
	/// With None the player is only reactivated where it stands. Otherwise, if no open exit faces
	/// dir, direction indices 0 to 3 are tried in order and the first open exit found is used.
	/// </summary>
	public void EnterFromDir(ECardinalDirection dir)
	{
		if (dir != ECardinalDirection.None)
		{
			RoomExit exit = GetExit(dir);
			if (exit == null)
			{
				UnityEngine.Debug.LogWarningFormat(this, "Room.Enter() couldn't find exit {0}, trying to find another exit", dir.ToString());

				for (int i = 0; exit == null && i < 4; ++i)
				{
					dir = (ECardinalDirection)i;
					exit = GetExit(dir);

					if (exit != null)
					{
						UnityEngine.Debug.LogWarning("Using " + dir + " exit instead");
					}
				}
			}

			if (exit != null)
			{
				exit.SetAvailableDoorOpen();

				Vector3 exitPos		= exit.cachedTransform.position;
				// The player is put enterOffsetDistance from the exit along the flipped direction,
				// so they stand inside the room and face along dir.
				Vector3 offsetDir	= dir.Flip().UnitVector3();
				Vector3 enterPos	= exitPos + offsetDir * exit.enterOffsetDistance;

				// search for the ground
				Ray ray = new Ray(enterPos + new Vector3(0f, 2f, 0f), Vector3.down);
				RaycastHit hit = new RaycastHit();
				LayerMask layerMask = LayerMask.GetMask("VisualObstacles", "Ground", "Obstacles", "NavMesh");
				if (Physics.Raycast(ray, out hit, 6f, layerMask.value))
				{
					enterPos = hit.point;
				}

				DungeonCamera.Instance.SetCameraLookPos(exitPos);

				DungeonPlayer.Instance.cachedTransform.position = enterPos;
				DungeonPlayer.Instance.heading = Quaternion.LookRotation(dir.UnitVector3(), Vector3.up).eulerAngles.y;
			}
			else
			{
				UnityEngine.Debug.Log("ERROR: Room.Enter() couldn't find an exit!");
			}
		}

		DungeonPlayer.Instance.gameObject.SetActive(true);
	}

	/// <summary>
	/// Falls back to the world origin when no child has that name; the player object is not
	/// reactivated here.
	/// </summary>
	public void EnterFromSpawnObject(string spawnObjectName)
	{
		UnityEngine.Debug.Log("Room EnterFromSpawnObject: " + spawnObjectName);
		GameObject spawnObject = gameObject.FindChildByName(spawnObjectName);
		if (spawnObject)
		{
			DungeonPlayer.Instance.cachedTransform.position = spawnObject.transform.position;
		}
		else
		{
			UnityEngine.Debug.Log("Couldn't find spawn object " + spawnObjectName);
			DungeonPlayer.Instance.cachedTransform.position = Vector3.zero;
		}
	}

	/// <summary>
	/// Animator states are saved and pending graph updates are flushed while the room is still
	/// active.
	/// </summary>
	public void Exit()
	{
		SaveAnimStates();
		AstarPath.active.FlushGraphUpdates();
		gameObject.SetActive(false);
		DungeonPlayer.Instance.gameObject.SetActive(false);
	}

	public void RollRoomOptions()
	{
		RoomOption[] roomOptions = gameObject.GetComponentsInChildren<RoomOption>(true);
		foreach (RoomOption o in roomOptions)
		{
			o.SelectOption();
		}
	}

	/// <summary>
	/// For each of the four direction indices, the exit's open option is used if its flag is in
	/// exitFlags, and the closed option otherwise. Example: with only the flag for index 2 set,
	/// exits for index 2 open and those for the other three close.
	/// </summary>
	public void SetExits(int exitFlags)
	{
		RoomExit[] roomExits = gameObject.GetComponentsInChildren<RoomExit>(true);
		for (int dirIndex = 0; dirIndex < 4; dirIndex++)
		{
			var flag = DungeonLayout.GetFlagForDir((ECardinalDirection)dirIndex);
			if ((flag & exitFlags) != 0)
			{
				setRoomExitForDir(roomExits, (ECardinalDirection)dirIndex, true);
			}
			else
			{
				setRoomExitForDir(roomExits, (ECardinalDirection)dirIndex, false);
			}
		}
	}

	/// <summary>
	/// Applies to every exit matching dir, including inactive ones, so a room with two exits on one
	/// side switches both.
	/// </summary>
	void setRoomExitForDir(RoomExit[] roomExits, ECardinalDirection dir, bool isOpen)
	{
		for (int i = 0; i < roomExits.Length; i++)
		{
			if (roomExits[i].dir == dir)
			{
				if (isOpen)
				{
					roomExits[i].UseOpenOption();
				}
				else
				{
					roomExits[i].UseClosedOption();
				}
			}
		}
	}

	/// <summary>
	/// Includes inactive children; components that return a null state are left out of the saved
	/// room.
	/// </summary>
	public void Save(SavedRoom sr)
	{
		if (!GlobalVars.Instance.enableRoomSerialization)
		{
			return;
		}

		var saveables = GetComponentsInChildren<ISaveable>(true);
		foreach (var saveable in saveables)
		{
			var state = saveable.ToSaveState();
			if (state != null)
			{
				sr.AddSaveState(state);
			}
		}
	}

	/// <summary>
	/// Each saveable receives a state only if the saved room has one for that component; the rest
	/// keep their current values.
	/// </summary>
	public void Load(SavedRoom sr)
	{
		if (!GlobalVars.Instance.enableRoomSerialization)
		{
			return;
		}
		var saveables = GetComponentsInChildren<ISaveable>(true);
		foreach (var saveable in saveables)
		{
			var state = sr.GetSaveState((MonoBehaviour)saveable);
			if (state != null)
			{
				saveable.FromSaveState(state);
			}
		}
	}

	private void graphUpdateEventHandler(GenericContainer data) { }

	protected override void OnDestroy()
	{
		SimpleEventSystem.Instance.DeregisterEventListener("dungeonAISpawned", new UnityAction<GenericContainer>(OnDungeonAISpawned));
		SimpleEventSystem.Instance.DeregisterEventListener("UpdatePathfinding", new UnityAction<GenericContainer>(graphUpdateEventHandler));
		SimpleEventSystem.Instance.DeregisterEventListener("refreshInteractables", new UnityAction<GenericContainer>(OnRefreshInteractables));
		SimpleEventSystem.Instance.DeregisterEventListener("EnableDungeonGrid", new UnityAction<GenericContainer>(gridEnabledHandler));
		SimpleEventSystem.Instance.DeregisterEventListener("DisableDungeonGrid", new UnityAction<GenericContainer>(gridDisabledHandler));
		SimpleEventSystem.Instance.DeregisterEventListener("GlobalSelectionStateChanged", new UnityAction<GenericContainer>(OnGlobalSelectionChange));

		onPlayerExit.RemoveAllListeners();
		onPlayerExitToOverworld.RemoveAllListeners();

		foreach (RoomExit r in gameObject.GetComponentsInChildren(typeof(RoomExit)))
		{
			mExits.Add(r);
			RoomExit tmpExit = r;

			tmpExit.onPlayerEnter.RemoveListener(() =>
				{
					onPlayerExit.Invoke(tmpExit.dir);
				});
		}

		foreach (RoomExitToOverworld r in gameObject.GetComponentsInChildren(typeof(RoomExitToOverworld)))
		{
			RoomExitToOverworld tmpExit = r;

			tmpExit.onPlayerEnter.RemoveListener(() =>
				{
					onPlayerExitToOverworld.Invoke(tmpExit.overworldScene, tmpExit.overworldExitObjectName);
				});
		}
	}

	/// <summary>
	/// A room that was active before culling was enabled gets its grid initialized here, and an
	/// already initialized grid has its renderers hidden again.
	/// </summary>
	private void gridEnabledHandler(GenericContainer data)
	{
		if (!grid.isInit && gameObject.activeInHierarchy)
		{
			// room never init'd
			InitGrid();
		}

		if (grid.isInit)
		{
			// re-disable all renderers
			grid.DeactivateAllRenderers();
		}
	}

	/// <summary>
	/// Disabling culling shows every renderer the grid manages, but the grid stays initialized for
	/// the next enable.
	/// </summary>
	private void gridDisabledHandler(GenericContainer data)
	{
		if (grid.isInit)
		{
			grid.EnableAllRenderers();
		}
	}
}

/*
 * Runs the world map scene. Awake collects the active MapNode children, builds a WorldMapGrid over
 * their positions, groups nodes by region and registers game-event listeners. Start restores saved
 * map state and starts a coroutine that loads the supporting scenes and one combat background per
 * region. Update holds the map behind the loading screen until that coroutine clears
 * loadingWorldMapScenes, then fades it in, and afterwards keeps node distances, fighter asset
 * priorities and the camera-centre node current. A combat scene is entered by cloning a region's
 * inactive template and disabling this object; OnEnable applies the battle result when the map
 * comes back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems; // required when using Event data.
using UnityEngine.SceneManagement;
using HutongGames.PlayMaker;
using Rewired;

namespace BC
{
	/// <summary>
	/// Implements ISaveState through Write, Read and Reset. The static current points at the live
	/// map so that console commands and other systems can reach it.
	/// </summary>
	public class WorldMap : MonoBehaviour, ISaveState
	{
		[SerializeField]
		private GameObject m_mapNodeUIPrefab;

		[SerializeField]
		private MapNodeObjectiveUI m_objectiveUIPrefab;
		[SerializeField]
		private MapNodeObjectiveUI m_minorObjectiveUIPrefab;

		[SerializeField]
		protected SceneLoadInfo[] m_scenesToLoad = new SceneLoadInfo[0];

		/// <summary>
		/// showRespawnCost waits while this is true before it shows its toast.
		/// </summary>
		private bool m_playingNewDay = false;

		/// <summary>
		/// Time.time of the last camera-centre check. With TimeToCheckMapNodes at 0.1, a check made
		/// at 3.00 s is next repeated on the first frame after 3.10 s.
		/// </summary>
		private float m_lastCameraCheck = 0;

		/// <summary>
		/// Region ID to the nodes in that region, filled by initMapNodeInfo. Nodes with a blank
		/// region ID are in no list.
		/// </summary>
		private Dictionary<string, List<MapNode>> m_regionNodes = new Dictionary<string, List<MapNode>>();
		/// <summary>
		/// initMapNodeInfo adds one null entry per region. loadWorldMapSupportingScenes fills each
		/// entry with an inactive combat scene root, and _activateRegionCombatScene clones that
		/// root rather than using it directly.
		/// </summary>
		private Dictionary<MapRegionRecord, GameObject> m_regionCombatScenes = new Dictionary<MapRegionRecord, GameObject>();
		/// <summary>
		/// Combat scene name to its loaded root, so regions that share a combat scene load it only
		/// once.
		/// </summary>
		private Dictionary<string, GameObject> m_combatScenesLoaded = new Dictionary<string, GameObject>();


		private List<MapNode> m_mapNodes = new List<MapNode>();
		/// <summary>
		/// initMapNodeInfo fills this in mapNodes order. Each later activation re-sorts it with
		/// MapNode.SortByRegionLevel.
		/// </summary>
		private List<MapNode> m_activeBlinkStationNodes = new List<MapNode>();

		/// <summary>
		/// Per region, one usage counter for each BCDungeon.ELootType, indexed by the enum's
		/// integer value. RecordRegionLootUsage caps each counter and resets the whole array once
		/// every counter is capped.
		/// </summary>
		private Dictionary<string, int[]> m_regionLootStats = new Dictionary<string, int[]>();
		/// <summary>
		/// Keyed by region ID. ReduceRegionCooldowns lowers each value by one per game-time day,
		/// stopping at 0.
		/// </summary>
		private Dictionary<string, int> m_regionResourceRespawnCooldowns = new Dictionary<string, int>();

		/// <summary>
		/// Set only when no saved world map state was loaded. Start sets it and clears it within
		/// the same call.
		/// </summary>
		private bool runOneTimeInit = false;
		/// <summary>
		/// Set in Awake and again in every OnEnable. While it is true, Update keeps input
		/// suppressed and waits for the scene loads before it starts the single fade-in.
		/// </summary>
		private bool isLoading = false;
		private bool m_paused = false;
		private MapRegionRecord m_visibleRegion;
		private MapNode m_centerCameraNode;
		private static readonly Vector3 centerCameraVector = new Vector3(0.5f, 0.5f, 0);

		//Number of nodes away from the player to load resources for
		private const int maxNodeDistanceToPreloadAssets = 10;

		/// <summary>
		/// Number of names in ELootType, computed once. Every array created by
		/// RegisterRegionLootTable has this length.
		/// </summary>
		private static int s_LootTypesNum = System.Enum.GetValues(typeof(BCDungeon.ELootType)).Length;
		public static int LootTypesNum { get { return s_LootTypesNum; } }

		public const float NightClutBlendTarget = 0.7f;
		private const float TimeToCheckMapNodes = 0.1f;

		/// <summary>
		/// Assigned in Awake. OnDestroy clears it only if it still points at the instance being
		/// destroyed.
		/// </summary>
		public static WorldMap current { get; set; }

		public GameObject mapNodeUIPrefab { get { return m_mapNodeUIPrefab; } }
		public MapNodeObjectiveUI objectiveUIPrefab { get { return m_objectiveUIPrefab; } }
		public MapNodeObjectiveUI minorObjectiveUIPrefab { get { return m_minorObjectiveUIPrefab; } }

		/// <summary>
		/// Spatial grid over the MapNode and ScrollingUVs positions. It is created in loadMapNodes,
		/// which runs before anything else uses the grid.
		/// </summary>
		private WorldMapGrid worldMapGrid { get; set; }

		public WorldMapCamera camera { get; private set; }
		public bool inCombat { get; set; }

		private EventSystem mapEventSystem { get; set; }
		private EventSystem prevEventSystem { get; set; }

		public GameObject activeCombatSceneObj { get; private set; }

		public DungeonSelectionUI dungeonSelectUI { get; private set; }

		public MapNode centerCameraNode { get { return m_centerCameraNode; } }

		public MapRegionRecord visibleRegion { get { return m_visibleRegion; } }

		public List<MapNode> mapNodes { get { return m_mapNodes; } }
		/// <summary>
		/// Read-only wrapper, so callers cannot add to or remove from the list that
		/// OnBlinkStationActiveChanged maintains.
		/// </summary>
		public ReadOnlyCollection<MapNode> activeBlinkStationNodes { get { return m_activeBlinkStationNodes.AsReadOnly(); } }

		public Dictionary<string, List<MapNode>> regionNodes { get { return m_regionNodes; } }

		/// <summary>
		/// Nodes that currently have objectives. These nodes are removed from worldMapGrid while
		/// they are in this list.
		/// </summary>
		private List<MapNode> activeObjectiveNodes { get; set; }

		/// <summary>
		/// Last point where the camera-centre ray hit the ground. When the raycast misses, the
		/// previous point is kept.
		/// </summary>
		private Vector3 cameraCenterPoint { get; set; }
		/// <summary>
		/// Set by UnlockAllMapNodes when no map exists yet. Start applies it to the next map that
		/// starts.
		/// </summary>
		public static bool m_unlockAllMapNodesOnStart = false;

		public bool paused { get { return m_paused; } }

		public WorldMapPlayer worldMapPlayer { get; private set; }
		public WorldMapTileRenderer worldMapRoadRenderer { get; private set; }

		/// <summary>
		/// True from Awake until loadWorldMapSupportingScenes finishes. _activateRegionCombatScene
		/// waits on it, and Update holds the fade-in until it clears.
		/// </summary>
		public bool loadingWorldMapScenes { get; private set; }
		/// <summary>
		/// False while ImmediateLoadCombatScene or ActivateRegionCombatScene is still working, so
		/// callers can poll this flag for completion.
		/// </summary>
		public bool activateCombatSceneComplete { get; private set; }

		public MapNode GetMapNodeFromPath(string path)
		{
			// Linear search that returns the first node with a matching path, or null.
			return mapNodes.Find((MapNode node) => node.path == path);
		}

		public MapNode GetMapNodeByName(string name)
		{
			return mapNodes.Find((MapNode node) => node.name == name);
		}


		/// <summary>
		/// Picks the active node with the highest homePointPriority. Nodes with priority 0 or less
		/// never qualify. Priority 1 qualifies even when the node is unvisited, while higher
		/// priorities need a visit. Example: A (priority 1, unvisited), B (3, visited), C (5,
		/// unvisited) gives B, because C is skipped. With the strict &gt; comparison, the earlier
		/// node in mapNodes wins a tie. Returns null when no node qualifies.
		/// </summary>
		public MapNode GetHomePoint()
		{
			MapNode homeNode = null;

			foreach (MapNode node in mapNodes)
			{
				if (node.homePointPriority <= 0 || node.isActive == false)
					continue;

				if ((node.isVisited == false) && (node.homePointPriority != 1))
					continue;

				if ((homeNode == null) || (node.homePointPriority > homeNode.homePointPriority))
				{
					homeNode = node;
				}
			}

			return homeNode;
		}


		/// <summary>
		/// Layout: node count, then each node's path and data; the player's state; the loot-stat
		/// region count, then for each region its ID, array length and values; the cooldown count,
		/// then each ID and value. Read must consume the fields in this same order.
		/// </summary>
		public void Write(SaveFileWriter sfw)
		{
			sfw.WriteInt(mapNodes.Count);
			foreach (MapNode node in mapNodes)
			{
				sfw.WriteString(node.path);
				node.Write(sfw);
			}

			BehaviourSingleton<WorldMapPlayer>.Instance.Write(sfw);

			sfw.WriteInt(m_regionLootStats.Count);
			foreach (KeyValuePair<string, int[]> kvp in m_regionLootStats)
			{
				sfw.WriteString(kvp.Key);
				sfw.WriteInt(kvp.Value.Length);
				foreach (int stat in kvp.Value)
				{
					sfw.WriteInt(stat);
				}
			}

			sfw.WriteInt(m_regionResourceRespawnCooldowns.Count);
			foreach (KeyValuePair<string, int> kvp in m_regionResourceRespawnCooldowns)
			{
				sfw.WriteString(kvp.Key);
				sfw.WriteInt(kvp.Value);
			}
		}
		public void Read(SaveFileReader sfr)
		{
			// Saves older than version 49 store the player before the nodes. Newer saves store it
			// after them, which the matching check further down handles.
			if (sfr.version < 49)
				BehaviourSingleton<WorldMapPlayer>.Instance.Read(sfr);
			int mapNodeCount = sfr.ReadInt();
			for (int i = 0; i < mapNodeCount; ++i)
			{
				string path = sfr.ReadString();
				MapNode node = GetMapNodeFromPath(path);
				// The saved data for an unknown path is still read, into a throwaway node, so the
				// reader stays aligned with the fields that follow.
				if (node == null)
				{
					Debug.LogWarning("Can't find MapNode with path " + path);
					node = new MapNode();
					node.Read(sfr);
					Object.DestroyImmediate(node);
				}
				else
				{
					node.Read(sfr);
				}
			}

			// VS Ready Patch - Open castaways boat node
			if (Singleton<GameState>.Instance.GetFlag("betaSave") != 0)
			{
				// This runs after every node's Read, so the saved isActive value cannot overwrite
				// it.
				MapNode node = GetMapNodeByName("Waypoint-region6-1");
				if (node != null)
				{
					node.isActive = true;
				}
			}

			if (sfr.version >= 49)
				BehaviourSingleton<WorldMapPlayer>.Instance.Read(sfr);

			// Replaces the whole table, which drops regions registered before loading. Each array
			// takes its saved length, which may differ from LootTypesNum.
			m_regionLootStats = new Dictionary<string, int[]>();
			int regionCount = sfr.ReadInt();
			for (int i = 0; i < regionCount; ++i)
			{
				string regionID = sfr.ReadString();
				int statCount = sfr.ReadInt();
				int[] stats = new int[statCount];
				for (int j = 0; j < statCount; ++j)
				{
					stats[j] = sfr.ReadInt();
				}
				m_regionLootStats.Add(regionID, stats);
			}

			// The cooldown block exists only in version 79 and later saves. For older saves the
			// cooldown dictionary is left as it was, not cleared.
			if (sfr.version >= 79)
			{
				int mapNodeRespawnCooldownCount = sfr.ReadInt();
				for (int i = 0; i < mapNodeRespawnCooldownCount; ++i)
				{
					string mapNodePath = sfr.ReadString();
					int cooldown = sfr.ReadInt();
					SetRegionResourceRespawnCooldown(mapNodePath, cooldown);
				}
			}
		}

		/// <summary>
		/// The player is reset before the nodes, and the nodes are reset before the player is
		/// teleported to the start node from GlobalVars. Marking encounters dirty makes the next
		/// Update rebuild fighter asset priorities.
		/// </summary>
		public void Reset()
		{
			BehaviourSingleton<WorldMapPlayer>.Instance.Reset();

			foreach (MapNode node in mapNodes)
			{
				node.Reset();
			}

			MapNode startNode = GetMapNodeByName(Singleton<GlobalVars>.Instance.worldMapStartNodeName);
			if (startNode != null)
			{
				BehaviourSingleton<WorldMapPlayer>.Instance.TeleportToNode(startNode);
			}

			m_regionLootStats.Clear();
			m_regionResourceRespawnCooldowns.Clear();

			SetEncountersDirty();
		}

		/// <summary>
		/// Listeners are registered first, and current is set before the nodes initialise.
		/// loadMapNodes must run before node.Init, and initMapNodeInfo after it, because
		/// initMapNodeInfo reads each node's region ID and blink station state.
		/// </summary>
		private void Awake()
		{
			if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
				return;

			loadingWorldMapScenes = true;
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("RestDayChange", RestDayChange);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("GametimeDayChange", GameTimeDayChange);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("ReturnToWorldMapFromDungeon", OnReturnFromDungeon);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("BlinkStationActiveChanged", OnBlinkStationActiveChanged);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("partyChanged", OnPartyChanged);

			current = this;

			isLoading = true;
			// Input stays suppressed until the fade-in begins. Update repeats this call on every
			// loading frame, and leaveWorldMap ends it.
			Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.None, 6);

			// Setup
			camera = GetComponentInChildren<WorldMapCamera>(true);
			worldMapPlayer = GetComponentInChildren<WorldMapPlayer>(true);
			dungeonSelectUI = GetComponentInChildren<DungeonSelectionUI>(true);
			worldMapRoadRenderer = GetComponentInChildren<WorldMapTileRenderer>(true);

			loadMapNodes();
			foreach (MapNode node in mapNodes)
			{
				node.Init();
			}

			initMapNodeInfo();

			Singleton<GameState>.Instance.currentWorldMapName = gameObject.name.ToLower();
		}

		/// <summary>
		/// Each listener registered in Awake is removed here. The check on current keeps the
		/// destruction of an older map from clearing a newer one.
		/// </summary>
		private void OnDestroy()
		{
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("GametimeDayChange", GameTimeDayChange);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("RestDayChange", RestDayChange);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("ReturnToWorldMapFromDungeon", OnReturnFromDungeon);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("BlinkStationActiveChanged", OnBlinkStationActiveChanged);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("partyChanged", OnPartyChanged);

			if (current == this)
			{
				current = null;
			}
		}

		private void Start()
		{
			// Returns whether saved world map state existed. Without it, Start takes the one-time
			// setup path below.
			bool loadedSave = Singleton<GameState>.Instance.LoadWorldMapState();

			if (loadedSave == true)
			{
				runOneTimeInit = false;

				if (Singleton<GameState>.Instance.IsSaveLoaded())
					Singleton<AchievementManager>.Instance.ResendPlatformAchievements();
			}
			else
			{
				runOneTimeInit = true;
			}

			if (m_unlockAllMapNodesOnStart)
			{
				UnlockAllMapNodes();
			}

			PlayMakerFSM.BroadcastEvent("WORLDMAP_START");

			if (runOneTimeInit)
			{
				// The new-game path shows the loading screen immediately and clears the fade, so
				// only the loading screen is visible until fadeInWorldMap runs.
				BehaviourSingleton<LoadingScreen>.Instance.Show(true);
				BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0, 0);
				runOneTimeInit = false;

				bool skipTutorial = false;

				if (Singleton<GameState>.Instance.GetFlag("newGame") > 0 || skipTutorial)
				{
					if (Singleton<GlobalVars>.Instance.demoMode)
						PlayMakerFSM.BroadcastEvent("WORLDMAP_ONETIME_NEWDEMO");
					else
						PlayMakerFSM.BroadcastEvent("WORLDMAP_ONETIME_NEWGAME");

					// Clearing the flag makes the new-game or new-demo event fire only once per
					// new game.
					Singleton<GameState>.Instance.SetFlag("newGame", 0);
				}
			}

			foreach (MapNode node in mapNodes)
			{
				// PostInit runs after the save state is loaded and any unlock is applied, so nodes
				// finish setup with their final state.
				node.PostInit();
			}

			worldMapGrid.DeactivateAllObjects();

			StartCoroutine(loadWorldMapSupportingScenes());
		}

		private bool encountersDirty { get; set; }
		/// <summary>
		/// Makes the next Update call to SetFighterAssetPriorities do its work again.
		/// </summary>
		public void SetEncountersDirty()
		{
			encountersDirty = true;
		}

		private void OnPartyChanged(GenericContainer data)
		{
			encountersDirty = true;
		}

		private MapNode lastEncountersCalcNode { get; set; }
		/// <summary>
		/// Recomputes only when the player's lastNode has changed since the last run. It first
		/// resets every distance to int.MaxValue, then walks outward from that node and marks
		/// encounters dirty so asset priorities follow the new distances.
		/// </summary>
		private void UpdateNodeDistances()
		{
			if (current == null || BehaviourSingleton<WorldMapPlayer>.Instance == null || BehaviourSingleton<WorldMapPlayer>.Instance.lastNode == null)
				return;

			if (lastEncountersCalcNode == BehaviourSingleton<WorldMapPlayer>.Instance.lastNode)
				return;

			SimpleTimer timer = new SimpleTimer();

			foreach (MapNode node in current.mapNodes)
			{
				node.nodeDistanceToPlayer = int.MaxValue;
			}

			MapNode lastNode = BehaviourSingleton<WorldMapPlayer>.Instance.lastNode;
			if (lastNode != null)
			{
				UpdateNodeDistancesRecursively(lastNode, 0);
			}

			lastEncountersCalcNode = BehaviourSingleton<WorldMapPlayer>.Instance.lastNode;
			encountersDirty = true;
		}

		/// <summary>
		/// Depth-first walk with relaxation: a linked node is revisited only when this path is
		/// shorter than its recorded distance, so every node ends with its shortest hop count.
		/// Nodes at exactly maxNodeDistanceToPreloadAssets (10) get a distance but are not
		/// expanded, and nodes 11 or more hops away stay at int.MaxValue. Example: if B is first
		/// reached at distance 5 by a long route and later at 2, the second visit overwrites the 5.
		/// </summary>
		private void UpdateNodeDistancesRecursively(MapNode node, int distance)
		{
			node.nodeDistanceToPlayer = distance;
			if (distance < maxNodeDistanceToPreloadAssets)
			{
				foreach (MapNodeInfo link in node.nodeLinks)
				{
					MapNode linkedNode = link.node;
					int newDistance = distance + 1;
					if (linkedNode.nodeDistanceToPlayer > newDistance)
					{
						UpdateNodeDistancesRecursively(linkedNode, newDistance);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing unless encounters are dirty. Between BeginSettingPriorities and
		/// EndSettingPriorities, each node within 10 hops passes its distance to the node's
		/// SetFighterAssetPriorities (0 for the player's node). Clearing the dirty flag stops the
		/// work repeating every frame.
		/// </summary>
		public void SetFighterAssetPriorities()
		{
			if (!encountersDirty || current == null || BehaviourSingleton<WorldMapPlayer>.Instance == null)
				return;

			SimpleTimer timer = new SimpleTimer();

			Singleton<FighterCombatResourceManager>.Instance.BeginSettingPriorities(true);
			foreach (MapNode node in current.mapNodes)
			{
				if (node.nodeDistanceToPlayer <= maxNodeDistanceToPreloadAssets)
				{
					node.SetFighterAssetPriorities(node.nodeDistanceToPlayer);
				}
			}

			Singleton<FighterCombatResourceManager>.Instance.EndSettingPriorities();
			encountersDirty = false;
		}

		/// <summary>
		/// The gold figure is taken before RestoreParty and ApplyDeathPenalty and is capped at the
		/// gold on hand. Example: a respawn cost of 300 with 120 gold shows 120. The party is moved
		/// to the home point, if one exists, before the day advances.
		/// </summary>
		private void RespawnDeadParty()
		{
			Singleton<GameState>.Instance.IncreaseGameplayStat("partyWipes", 1);
			int spentGold = Mathf.Min(Singleton<GameState>.Instance.GetPartyRespawnCost(), Singleton<GameState>.Instance.inventory.gold);

			Singleton<GameState>.Instance.RestoreParty();
			Singleton<GameState>.Instance.ApplyDeathPenalty();

			MapNode homeNode = GetHomePoint();
			if (homeNode != null)
				BehaviourSingleton<WorldMapPlayer>.Instance.TeleportToNode(homeNode);
			Singleton<GameState>.Instance.GoNextDay(false);

			StartCoroutine(showRespawnCost(spentGold));
		}

		/// <summary>
		/// Waits until no new-day sequence is playing, then shows the paid toast with a gold sound,
		/// or the free-respawn toast when the figure was 0.
		/// </summary>
		private System.Collections.IEnumerator showRespawnCost(int spentGold)
		{
			while (m_playingNewDay)
			{
				yield return null;
			}

			if (spentGold != 0)
			{
				UIBehaviourSingleton<NarrativeToastsManager>.Instance.ShowNarrativeToast(
					string.Format(Singleton<Localization>.Instance.Get("Toast/partyRespawn"), spentGold), 5.0f);

				AkSoundEngine.PostEvent("loot_get_gold", BehaviourSingleton<WorldMapPlayer>.Instance.gameObject);
			}
			else
			{
				UIBehaviourSingleton<NarrativeToastsManager>.Instance.ShowNarrativeToast(
					Singleton<Localization>.Instance.Get("Toast/partyRespawnFree"), 5.0f);
			}
		}

		/// <summary>
		/// The dead-party check and respawn come before each hero's OnDungeonExit and the FSM
		/// broadcast.
		/// </summary>
		private void OnReturnFromDungeon(GenericContainer data)
		{
			if (!Singleton<GameState>.Instance.IsPartyAlive())
			{
				RespawnDeadParty();
			}

			foreach (FighterStats fs in Singleton<GameState>.Instance.GetPartyHeroes())
			{
				fs.OnDungeonExit();
			}

			PlayMakerFSM.BroadcastEvent("WORLDMAP_RETURN_FROM_DUNGEON");
		}

		public void SetWorldMapPause(bool pause)
		{
			m_paused = pause;
		}

		// Update is called once per frame
		private void Update()
		{
			if (Singleton<GlobalVars>.Instance.loadEnemyEffectsInBackground)
			{
				UpdateNodeDistances();
				SetFighterAssetPriorities();
			}

			if (isLoading)
			{
				Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.None, 6);

				bool initComplete = true;

				//Check requirements for init complete
				if (loadingWorldMapScenes)
				{
					initComplete = false;
				}

				if (runOneTimeInit)
				{
					initComplete = false;
				}

				if (initComplete)
				{
					isLoading = false;
					StartCoroutine(fadeInWorldMap());
				}
			}

			// OnEnable runs before this Update and reads the same result to handle the battle
			// outcome. Resetting it here keeps the result from being applied twice, and endCombat
			// is announced once.
			if (Singleton<BattleParams>.Instance.result != BattleParams.Result.None)
			{
				Singleton<BattleParams>.Instance.Reset();
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("endCombat");
			}

			if (inCombat)
				return;

			if (GameKey.GetDebugButtonDown(BattleChasersApplication.Instance.playerInput, 49))
			{
				Singleton<GameState>.Instance.GoNextDay(true);
			}

			// The camera check also needs a main camera, because GetClosestNodeToCameraCenter
			// casts its ray from Camera.main.
			if ((m_lastCameraCheck + TimeToCheckMapNodes < Time.time) && (Camera.main != null))
			{
				m_lastCameraCheck = Time.time;

				if (worldMapGrid.isInit)
					worldMapGrid.Update();

				m_centerCameraNode = GetClosestNodeToCameraCenter();
				m_visibleRegion = m_centerCameraNode != null ? m_centerCameraNode.regionRecord : null;
			}
		}

		/// <summary>
		/// Casts a ray from the viewport centre onto the Ground layer, then returns the first
		/// MapNode found among the objects in the grid cell under that point. This is not the
		/// nearest node by distance. Returns null when the cell holds no node.
		/// </summary>
		public MapNode GetClosestNodeToCameraCenter()
		{
			MapNode centerNode = null;


			// NameToLayer gives a layer index; shifting 1 by that index builds the single-layer
			// mask that Physics.Raycast expects.
			int groundLayer = 1 << LayerMask.NameToLayer("Ground");
			Ray cameraCenter = Camera.main.ViewportPointToRay(centerCameraVector);
			RaycastHit hitInfo;
			if (Physics.Raycast(cameraCenter, out hitInfo, float.PositiveInfinity, groundLayer))
			{
				cameraCenterPoint = hitInfo.point;
			}

			var gridCell = worldMapGrid.GetGridCellAt(cameraCenterPoint);
			if (gridCell != null && gridCell.objects != null && gridCell.objects.Count > 0)
			{
				foreach (GameObject obj in gridCell.objects)
				{
					MapNode parsedMapNode = obj.GetComponent<MapNode>();
					if (parsedMapNode != null)
					{
						centerNode = parsedMapNode;
						break;
					}
				}
			}

			return centerNode;
		}

		/// <summary>
		/// Keeps activeObjectiveNodes in step with the node's objective state, without duplicates.
		/// A node that gains objectives is taken out of worldMapGrid, and one that loses them is
		/// put back.
		/// </summary>
		public void UpdateObjectiveNode(MapNode node)
		{
			node.UpdateObjectiveState();

			if (node.HasObjectives())
			{
				if (!activeObjectiveNodes.Contains(node))
				{
					activeObjectiveNodes.Add(node);
					if (worldMapGrid != null)
					{
						worldMapGrid.Remove(node.gameObject, true);
					}
				}
			}
			else if (activeObjectiveNodes.Contains(node))
			{
				activeObjectiveNodes.Remove(node);
				if (worldMapGrid != null)
				{
					worldMapGrid.Insert(node.gameObject);
				}
			}
		}

		/// <summary>
		/// Returns true as soon as one node in the region is visited. An unknown region ID returns
		/// false.
		/// </summary>
		public bool IsRegionVisited(string regionId)
		{
			if (m_regionNodes.ContainsKey(regionId))
			{
				foreach (MapNode node in m_regionNodes[regionId])
				{
					if (node.isVisited)
						return true;
				}
			}

			return false;
		}

		public bool IsRegionVisited(MapRegionRecord region)
		{
			return IsRegionVisited(region.id);
		}

		//Handle resting at the end of the day
		private void RestDayChange(GenericContainer data)
		{
		}

		private void GameTimeDayChange(GenericContainer data)
		{
			ReduceRegionCooldowns();
		}

		/// <summary>
		/// Adding a region that is already registered does nothing, so repeated calls keep its
		/// existing counts.
		/// </summary>
		public void RegisterRegionLootTable(string regionId)
		{
			if (!m_regionLootStats.ContainsKey(regionId))
			{
				m_regionLootStats.Add(regionId, new int[LootTypesNum]);
			}
		}

		/// <summary>
		/// Returns a new list copied from the array, so changing it does not affect the stored
		/// counts. The region must already be registered.
		/// </summary>
		public List<int> GetRegionLootUsageStats(string regionId)
		{
			return m_regionLootStats[regionId].ToList<int>();
		}

		/// <summary>
		/// Adds one to the counter for the loot type, capped at maxPercentChance. If every counter
		/// then equals the cap, the array is replaced with zeros. Example with three types and a
		/// cap of 2: [2,2,1] plus type 2 gives [2,2,2], which resets to [0,0,0]. Unregistered
		/// regions and negative loot types are ignored.
		/// </summary>
		public void RecordRegionLootUsage(string regionId, BCDungeon.ELootType lootType, int maxPercentChance)
		{
			int lootTypeAsInt = (int)lootType;
			if (m_regionLootStats.ContainsKey(regionId) && lootTypeAsInt >= 0)
			{
				int[] stats = m_regionLootStats[regionId];
				stats[lootTypeAsInt] += 1;
				stats[lootTypeAsInt] = Mathf.Min(stats[lootTypeAsInt], maxPercentChance);

				int percentMaxedOut = 0;
				int statsLength = stats.Length;
				for (int i = 0; i < stats.Length; ++i)
				{
					if (stats[i] == maxPercentChance)
					{
						percentMaxedOut++;
					}
				}

				if (percentMaxedOut == statsLength)
				{
					m_regionLootStats[regionId] = new int[statsLength];
				}
			}
		}

		/// <summary>
		/// Regions without an entry report 0.
		/// </summary>
		public int GetRegionResourceRespawnCooldown(string regionId)
		{
			return m_regionResourceRespawnCooldowns.ContainsKey(regionId) ? m_regionResourceRespawnCooldowns[regionId] : 0;
		}

		public void SetRegionResourceRespawnCooldown(string regionId, int respawnTime)
		{
			if (!m_regionResourceRespawnCooldowns.ContainsKey(regionId))
			{
				m_regionResourceRespawnCooldowns.Add(regionId, respawnTime);
			}
			else
			{
				m_regionResourceRespawnCooldowns[regionId] = respawnTime;
			}
		}

		/// <summary>
		/// Only regions listed in MapRegionRecord.All are decremented, and no value goes below 0.
		/// Regions with no entry stay absent and do not gain one.
		/// </summary>
		public void ReduceRegionCooldowns()
		{
			foreach (MapRegionRecord mapRegion in BaseRecord<MapRegionRecord>.All)
			{
				if (m_regionResourceRespawnCooldowns.ContainsKey(mapRegion.id))
				{
					m_regionResourceRespawnCooldowns[mapRegion.id] = Mathf.Max(m_regionResourceRespawnCooldowns[mapRegion.id] - 1, 0);
				}
			}
		}

		/// <summary>
		/// Finds the child named "Pirate Spawn Logic" and writes the highest level among the party
		/// heroes into its FSM integer "i party level". It stops quietly if any lookup along the
		/// way returns null. OnEnable calls it, so the value follows the current party each time
		/// the map is shown.
		/// </summary>
		private void HardCodedPirateBossLogicFix()
		{
			GameObject encounterObject = gameObject.FindChildByName("Pirate Spawn Logic", true);
			if (encounterObject != null)
			{
				PlayMakerFSM fsm = encounterObject.GetComponent<PlayMakerFSM>();
				if (fsm != null)
				{
					FsmVariables fsmVars = fsm.FsmVariables;
					if (fsmVars != null)
					{
						FsmInt avgPartyLevel = fsmVars.FindFsmInt("i party level");
						if (avgPartyLevel != null)
						{
							int maxLevel = 0;
							foreach (FighterStats fs in Singleton<GameState>.Instance.GetPartyHeroes())
							{
								if (fs.level > maxLevel)
									maxLevel = fs.level;
							}
							avgPartyLevel.Value = maxLevel;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs on the first enable and again whenever the map object is re-enabled, for example
		/// after _activateRegionCombatScene or DisableCurrentWorldMap turned it off.
		/// </summary>
		void OnEnable()
		{
			if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
				return;

			// Re do this when we are setting up after loading a combat scene (there was some side effect of the way scenes are merged that causes the isLoading false)
			isLoading = true;

			Singleton<GameState>.Instance.currentGameMode = GameState.CurrentGameMode.WorldMap;

			HardCodedPirateBossLogicFix();

			// The map's own EventSystem is made current only when at least one joystick is
			// connected.
			if ((ReInput.controllers != null) && (ReInput.controllers.joystickCount > 0))
			{
				if (mapEventSystem == null)
				{
					mapEventSystem = gameObject.GetComponent<EventSystem>();
				}

				if (mapEventSystem != null)
				{
					// This stores the application's default event system, not whatever was current
					// before. leaveWorldMap restores it.
					prevEventSystem = BattleChasersApplication.Instance.defaultEventSystem;
					EventSystem.current = mapEventSystem;
				}
			}

			UpdateRoads();

			MapNode launchNode = null;
			// A battle launched from a map node leaves that node's path in BattleParams. Without
			// one, no result is handled here.
			if (!MyExtensionMethods.Blank(Singleton<BattleParams>.Instance.launchedFromMapNodePath))
				launchNode = GetMapNodeFromPath(Singleton<BattleParams>.Instance.launchedFromMapNodePath);

			if (launchNode != null)
			{
				// Victory and Flee both clear the node's encounters. Defeat respawns the party.
				// Any other result only gets the completion notices below.
				switch (Singleton<BattleParams>.Instance.result)
				{
					case BattleParams.Result.Victory:
						launchNode.RemoveEncounters();
						break;
					case BattleParams.Result.Flee:
						launchNode.RemoveEncounters();
						break;
					case BattleParams.Result.Defeat:
						RespawnDeadParty();
						break;
				}

				PlayMakerFSM.BroadcastEvent("WORLDMAP_COMBAT_COMPLETE");

				Singleton<SimpleEventSystem>.Instance.NotifyEvent("worldmapCombatComplete");
			}
		}

		private void OnDisable()
		{
			leaveWorldMap();
		}

		/// <summary>
		/// Runs from OnDisable, so entering a combat scene restores the previous event system and
		/// lifts the input suppression.
		/// </summary>
		private void leaveWorldMap()
		{
			if (prevEventSystem != null)
			{
				EventSystem.current = prevEventSystem;
			}

			Singleton<InputSchemeManager>.Instance.EndSuppressAllSchemes();
		}

		[Tilde.ConsoleCommand("unlock_map", "Unlock all world map nodes and connecting paths.")]
		public static void UnlockAllMapNodes()
		{
			if (current != null)
			{
				foreach (MapNode mapNode in current.mapNodes)
				{
					mapNode.isActive = true;
					mapNode.isVisited = true;
				}
				current.UpdateRoads();
			}
			else
			{
				m_unlockAllMapNodesOnStart = true;
			}
		}

		/// <summary>
		/// Broadcasts the named PlayMaker event through a temporary Fsm, because this static method
		/// has no FSM of its own.
		/// </summary>
		public static void NotifyEncounterVictory(string onVictoryEventName)
		{
			Debug.Log("WorldMap.NotifyEncounterVictory(): Event " + onVictoryEventName);
			Fsm fsm = Fsm.NewTempFsm();
			fsm.BroadcastEvent(onVictoryEventName, false);
		}

		/// <summary>
		/// Resets the road renderer, then notifies every MapNodeRoadChange listener so roads
		/// reflect node states such as those set by UnlockAllMapNodes.
		/// </summary>
		public void UpdateRoads()
		{
			if (worldMapRoadRenderer != null)
			{
				worldMapRoadRenderer.Reset();
			}

			int notifies = Singleton<SimpleEventSystem>.Instance.NotifyEvent("MapNodeRoadChange");
		}

		/// <summary>
		/// Reads "mapNode" and "active" from the event data. Activation enables the node's object,
		/// adds the node once, re-sorts the list and removes it from the grid. Deactivation removes
		/// it from the list and inserts it back into the grid.
		/// </summary>
		private void OnBlinkStationActiveChanged(GenericContainer data)
		{
			MapNode node;
			data.Get("mapNode", out node);
			bool active;
			data.Get("active", out active);
			if (active)
			{
				if (!m_activeBlinkStationNodes.Contains(node))
				{
					node.gameObject.SetActive(true);
					m_activeBlinkStationNodes.Add(node);
					m_activeBlinkStationNodes.Sort(MapNode.SortByRegionLevel);
					worldMapGrid.Remove(node.gameObject, true);
				}
			}
			else
			{
				m_activeBlinkStationNodes.Remove(node);
				worldMapGrid.Insert(node.gameObject);
			}
		}

		public void ActivateRegionCombatScene(MapRegionRecord regionRecord)
		{
			StartCoroutine(_activateRegionCombatScene(regionRecord));
		}

		/// <summary>
		/// Loads the scene additively, merges it into the world map scene and leaves its root
		/// inactive. Callers poll activateCombatSceneComplete, then use activeCombatSceneObj.
		/// </summary>
		public void ImmediateLoadCombatScene(SceneLoadInfo sceneInfo)
		{
			activateCombatSceneComplete = false;
			activeCombatSceneObj = null;

			StartCoroutine(_immediateLoadCombatScene(sceneInfo));
		}

		private System.Collections.IEnumerator _immediateLoadCombatScene(SceneLoadInfo sceneInfo)
		{
			Coroutine co = StartCoroutine(sceneInfo.LoadScene(LoadSceneMode.Additive));
			if (co != null)
				yield return co;

			Scene combatScene = SceneManager.GetSceneByName(sceneInfo.sceneName);
			// The scene's first root object is taken as the combat scene object. This must happen
			// before MergeScenes, which moves the roots into the world map scene.
			activeCombatSceneObj = combatScene.GetRootGameObjects()[0];

			SceneManager.MergeScenes(combatScene, this.gameObject.scene);

			activeCombatSceneObj.SetActive(false);
			activateCombatSceneComplete = true;
		}

		/// <summary>
		/// SetActive(false) hides the object at once, because Destroy only takes effect at the end
		/// of the frame.
		/// </summary>
		public void UnloadCombatScene()
		{
			if (activeCombatSceneObj != null)
			{
				Debug.Log("Unloading combat scene");

				// Hide and Destroy combat scene object
				activeCombatSceneObj.SetActive(false);
				if (activeCombatSceneObj != null)
				{
					Destroy(activeCombatSceneObj);
				}
				activeCombatSceneObj = null;
			}
		}

		/// <summary>
		/// Enabling the object triggers OnEnable, which handles any pending battle result.
		/// </summary>
		public static void EnableCurrentWorldMap()
		{
			if (current != null)
				current.gameObject.SetActive(true);
		}

		/// <summary>
		/// Disabling the object triggers OnDisable and leaveWorldMap.
		/// </summary>
		public static void DisableCurrentWorldMap()
		{
			if (current != null)
				current.gameObject.SetActive(false);
		}

		/// <summary>
		/// Waits for the startup loads, because the region's template is assigned in
		/// loadWorldMapSupportingScenes. Cloning leaves the inactive template untouched for later
		/// battles. The world map is then deactivated, which runs OnDisable.
		/// </summary>
		private System.Collections.IEnumerator _activateRegionCombatScene(MapRegionRecord regionRecord)
		{
			activateCombatSceneComplete = false;

			while (loadingWorldMapScenes)
			{
				yield return null;
			}

			activeCombatSceneObj = GameObject.Instantiate<GameObject>(m_regionCombatScenes[regionRecord]);
			activeCombatSceneObj.SetActive(true);

			gameObject.SetActive(false);

			activateCombatSceneComplete = true;
		}

		/// <summary>
		/// GetComponentsInChildren is called without includeInactive, so only MapNodes on active
		/// objects are collected. The grid bounds use world x and z, stored as x and y. Example:
		/// nodes spanning x from -10 to 30 and z from 5 to 25 give Init(40, 20, -10, 5, camera).
		/// </summary>
		private void loadMapNodes()
		{
			worldMapGrid = new WorldMapGrid();

			// Fill grid bounding box with at least map node positions
			MapNode[] MapNodes = gameObject.GetComponentsInChildren<MapNode>();
			mapNodes.AddRange(MapNodes);

			float xMin = Mathf.Infinity, xMax = -Mathf.Infinity;
			float yMin = Mathf.Infinity, yMax = -Mathf.Infinity;
			foreach (MapNode node in mapNodes)
			{
				Vector3 nodePos = node.cachedTransform.position;
				xMin = Mathf.Min(xMin, nodePos.x);
				xMax = Mathf.Max(xMax, nodePos.x);
				yMin = Mathf.Min(yMin, nodePos.z);
				yMax = Mathf.Max(yMax, nodePos.z);
			}
			// Created here because the objective loop at the end of this method calls
			// UpdateObjectiveNode, which needs this list.
			activeObjectiveNodes = new List<MapNode>();

			// Then try considering ScrollingUVs too
			ScrollingUVs[] scrollingUvs = GetComponentsInChildren<ScrollingUVs>();
			foreach (ScrollingUVs uvScroller in scrollingUvs)
			{
				Vector3 objPos = uvScroller.gameObject.transform.position;
				xMin = Mathf.Min(xMin, objPos.x);
				xMax = Mathf.Max(xMax, objPos.x);
				yMin = Mathf.Min(yMin, objPos.z);
				yMax = Mathf.Max(yMax, objPos.z);
			}

			// The bounds are final only after both the node and ScrollingUVs positions have been
			// included, so Init must come before any Insert.
			worldMapGrid.Init(xMax - xMin, yMax - yMin, xMin, yMin, camera);

			foreach (MapNode node in mapNodes)
			{
				worldMapGrid.Insert(node.gameObject);
			}

			foreach (ScrollingUVs uvScroller in scrollingUvs)
			{
				worldMapGrid.Insert(uvScroller.gameObject);
			}

			ObjectiveRecord[] objectives = Singleton<GameState>.Instance.GetActiveObjectives().ToArray();
			foreach (ObjectiveRecord objective in objectives)
			{
				if (objective.mapNode != null)
				{
					MapNode mapNode = GetMapNodeByName(objective.mapNode);
					if (mapNode != null)
						UpdateObjectiveNode(mapNode);
				}
			}
		}

		/// <summary>
		/// The first node seen in each region creates that region's node list and a null
		/// combat-scene slot, keyed by MapRegionRecord.Find for the ID.
		/// </summary>
		private void initMapNodeInfo()
		{
			m_activeBlinkStationNodes.Clear();

			foreach (MapNode node in mapNodes)
			{
				// Cache off nodes by regions
				string regionID = node.m_mapRegionID;
				if (!MyExtensionMethods.Blank(regionID))
				{
					if (!m_regionNodes.ContainsKey(regionID))
					{
						m_regionNodes.Add(regionID, new List<MapNode>());
						m_regionCombatScenes.Add(BaseRecord<MapRegionRecord>.Find(regionID), null);
					}

					m_regionNodes[regionID].Add(node);
				}

				if (node.isBlinkStationActive)
				{
					//setting the gameobject active here will cause the MapNode.Awake call and add the MapNode to the sorted list of all map nodes.
					node.gameObject.SetActive(true);
					m_activeBlinkStationNodes.Add(node);

					worldMapGrid.Remove(node.gameObject, true);
				}
			}
		}

		/// <summary>
		/// Loading progress runs from 50% to 90% across the scenes and from 90% to 100% during
		/// resource loading. Example: 3 supporting scenes and 5 region entries give 8 scenes at 5%
		/// each, so the scene with index 2 shows 60%.
		/// </summary>
		private System.Collections.IEnumerator loadWorldMapSupportingScenes()
		{
			Scene worldMapScene = this.gameObject.scene;
			GameObject worldMapObj = worldMapScene.GetRootGameObjects()[0];

			loadingWorldMapScenes = true;

			float startScenePercent = 50.0f;
			float endScenePercent = 90.0f;
			int totalScenesToLoad = m_scenesToLoad.Length + m_regionCombatScenes.Count;
			float percentPerScene = (endScenePercent - startScenePercent) / totalScenesToLoad;
			int sceneIndex = 0;
			foreach (SceneLoadInfo sceneInfo in m_scenesToLoad)
			{
				BehaviourSingleton<LoadingScreen>.Instance.SetStatus(sceneInfo.sceneName, startScenePercent + (sceneIndex * percentPerScene));
				sceneIndex++;

				// Yielding a frame lets the new status show before the load starts.
				yield return null;

				Coroutine co = StartCoroutine(sceneInfo.LoadScene(LoadSceneMode.Additive));
				if (co != null)
					yield return co;

				Scene loadedScene = SceneManager.GetSceneByName(sceneInfo.sceneName);
				GameObject[] objs = loadedScene.GetRootGameObjects();

				SceneManager.MergeScenes(loadedScene, worldMapScene);
				// Reparenting under the map root, with world positions kept, makes these objects
				// turn on and off together with the map object.
				foreach (GameObject obj in objs) obj.transform.SetParent(worldMapObj.transform, true);
			}

			for (int i = 0; i < m_regionCombatScenes.Count; ++i)
			{
				// Entries are read by position so that the loop can assign m_regionCombatScenes
				// values as it goes.
				KeyValuePair<MapRegionRecord, GameObject> entry = m_regionCombatScenes.ElementAt(i);
				if(entry.Value == null && !MyExtensionMethods.Blank(entry.Key.combatScene))
				{
					if (m_combatScenesLoaded.ContainsKey(entry.Key.combatScene))
					{
						m_regionCombatScenes[entry.Key] = m_combatScenesLoaded[entry.Key.combatScene];
						// A reused scene still advances sceneIndex, so the progress bar moves as
						// if it had been loaded.
						sceneIndex++;
						continue;
					}

					// The name is recorded before the yields below. The matching value is set once
					// the scene's root is known.
					m_combatScenesLoaded.Add(entry.Key.combatScene, null);
					SceneLoadInfo sceneLoadInfo = new SceneLoadInfo(entry.Key.combatScene, "combat_backgrounds");
					BehaviourSingleton<LoadingScreen>.Instance.SetStatus(sceneLoadInfo.sceneName, startScenePercent + (sceneIndex * percentPerScene));
					sceneIndex++;

					yield return null;

					Coroutine sceneLoadCo = StartCoroutine(sceneLoadInfo.LoadScene(LoadSceneMode.Additive));
					if (sceneLoadCo != null)
						yield return sceneLoadCo;

					Scene combatScene = SceneManager.GetSceneByName(sceneLoadInfo.sceneName);
					GameObject combatSceneObj = combatScene.GetRootGameObjects()[0];

					m_regionCombatScenes[entry.Key] = combatSceneObj;

					SceneManager.MergeScenes(combatScene, worldMapScene);

					// Kept inactive so it can serve as the template that
					// _activateRegionCombatScene clones.
					combatSceneObj.SetActive(false);
					m_combatScenesLoaded[entry.Key.combatScene] = combatSceneObj;
				}
			}

			float startResourcePercent = endScenePercent;
			float endResourcePercent = 100.0f;
			float delta = endResourcePercent - startResourcePercent;

			Singleton<ResourceSystem>.Instance.RequestLoads();

			if (Singleton<ResourceSystem>.Instance.isLoading)
			{
				while (Singleton<ResourceSystem>.Instance.isLoading)
				{
					// Maps the resource percentage onto 90–100%. Example: 50% complete shows 95%.
					BehaviourSingleton<LoadingScreen>.Instance.SetResourceLoadStatus(startResourcePercent + (delta * Singleton<ResourceSystem>.Instance.percentComplete / 100.0f));

					yield return null;
				}
			}

			BehaviourSingleton<LoadingScreen>.Instance.SetStatus(string.Empty, endResourcePercent);
			yield return null;

			// Clearing the flag lets Update start the fade-in and unblocks
			// _activateRegionCombatScene.
			loadingWorldMapScenes = false;
		}

		/// <summary>
		/// Cuts to black, hides the loading screen, waits half a second, fades in over 1.5 seconds,
		/// then announces worldmapShown.
		/// </summary>
		private System.Collections.IEnumerator fadeInWorldMap()
		{
			BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(0f);

			BehaviourSingleton<LoadingScreen>.Instance.Show(false);

			yield return new WaitForSeconds(0.5f);

			BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(1.5f, 0f);

			Singleton<SimpleEventSystem>.Instance.NotifyEvent("worldmapShown");
		}

		//****************************************************
		//* Tilde debug console
		//****************************************************
		[Tilde.ConsoleCommand("worldmap_teleport_center", "Teleport to the center node on the world map.")]
		public static void Command_WorldMapTeleportCenter(string[] vals)
		{
			if (current != null)
			{
				// Prefers the node cached by the last camera check, and otherwise looks one up
				// now.
				MapNode toNode = current.centerCameraNode != null ? current.centerCameraNode : current.GetClosestNodeToCameraCenter();

				if (toNode != null)
				{
					BehaviourSingleton<WorldMapPlayer>.Instance.TeleportToNode(toNode);
				}
				else
				{
					Debug.Log("No node in the center of the screen!");
				}
			}
			else
			{
				Debug.Log("No world map available!");
			}
		}

		[Tilde.ConsoleCommand("unlock_all_world_map", "Visit all map nodes in World Map and unlock Blinkstations.")]
		public static void Command_UnlockWorldMap(string[] vals)
		{
			if (current != null)
			{
				foreach (MapNode node in current.mapNodes)
				{
					node.isVisited = true;
					node.UnlockBlinkStation();
				}
			}
		}

		[Tilde.ConsoleCommand("print_blinkstations", "Print Blinkstation positions.")]
		public static void Command_PrintBlinkstations(string[] vals)
		{
			string debug = "Blinkstations:\n";
			if (current != null)
			{
				foreach (MapNode node in current.mapNodes)
				{
					if (node.hasBlinkstation)
					{
						debug += node.name + " - " + node.cachedTransform.position + "\n";
					}
				}
			}
			Debug.Log(debug);
		}
	}
}

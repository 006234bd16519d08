/*
 * Represents one stop on the world map and owns everything that happens there: links to
 * neighbouring nodes, the interactables found beneath it, encounters, scripted events, an NPC, a
 * fixed dungeon and an optional blink station. Awake collects child interactables, tags and the
 * region record, then calls Init, which creates the runtime lists, registers day-change and road
 * listeners and adds a trigger collider. Start calls PostInit, which creates the visual and UI
 * prefabs and adds a back-link on every neighbour. Trigger callbacks measure the player's distance
 * each physics step, and state changes only set a dirty flag that Update turns into one
 * UpdateVisual call. Write and Read save and restore the runtime state, and both must keep the
 * same field order.
 */
namespace BC{

using UnityEngine;
using System;
using System.Collections.Generic;
using BCDungeon;
using HutongGames.PlayMaker;
using Tooltip = UnityEngine.TooltipAttribute;
using Rewired;

public class MapNode : MonoBehaviour, IComparable<MapNode>, ISaveState {
	#region Consts
	/// <summary>
	/// Compared in OnTriggerStay against the straight-line distance to the player: within 12 counts
	/// as on the node, within 55 as inside the UI radius, and within 180 as inside the warning
	/// radius; Init also uses 180 to size the trigger collider's depth.
	/// </summary>
	private const float DISTANCE_TO_BE_ON_NODE = 12.0f;
	private const float DISTANCE_TO_MOVE_NODE_UI = 55.0f;
	private const float DISTANCE_TO_WARN_ABOUT_NODE = 180.0f;
	#endregion

	//-----------------------------------------------------------------------
	// Variables
	//-----------------------------------------------------------------------
	#region Start Variables
	// Public
	public List<String> m_regionTags;

	/// <summary>
	/// Awake uses this id to look up regionRecord, and when it is not blank it becomes the first
	/// entry in tags.
	/// </summary>
	[HideInInspector]
	public string m_mapRegionID;

	/// <summary>
	/// Set through SetVisualDirty and cleared by Update or UpdateObjectiveState just before they
	/// call UpdateVisual, so several changes in one frame cost a single refresh.
	/// </summary>
	private bool m_visualDirty = false;

	[SerializeField]
	private GameObject m_nodePrefab;

	[SerializeField]
	private GameObject m_cameraLocationOverride;

	// Objectives
	bool m_objectivesDirty = false;
	/// <summary>
	/// Recomputed by UpdateObjectiveState from active objective records that name this node;
	/// m_objectivesDirty makes Update run that method again when the screen-icon manager did not
	/// exist yet.
	/// </summary>
	bool m_hasMajorObjectives = false;
	bool m_hasMinorObjectives = false;
	bool m_showPersistentIcon = false;

	/// <summary>
	/// Parent of the objective UI and the object handed to the screen-icon manager; Awake falls
	/// back to this GameObject when it is left empty.
	/// </summary>
	[SerializeField]
	protected GameObject m_worldObjectAnchor;
	#endregion

	//-----------------------------------------------------------------------
	// Properties
	//-----------------------------------------------------------------------
	#region Serialized

	private bool m_isActive, m_isVisited, m_blinkStationLocked = false;

	// Start node editor values
	[SerializeField]
	[Tooltip("If checked, the node is active when the game begins.")]
	private bool m_startsActive = true;

	/// <summary>
	/// Feeds isLocked: an empty value means the node is never locked.
	/// </summary>
	[SerializeField]
	[Tooltip("If set, the node is locked (not active) until save flag by this name is set to true.")]
	private string m_lockFlag = string.Empty;

	/// <summary>
	/// A waypoint never supports encounters, and PlayerEnterNode sends the player straight on to
	/// the neighbour that best matches their requested direction.
	/// </summary>
	[SerializeField]
	[Tooltip("The player walks right through waypoints, and encounters and loot don't spawn there.")]
	private bool m_isWaypoint = false;
	public bool isWaypoint { get { return m_isWaypoint; } }

	/// <summary>
	/// When null, every blink-station method here does nothing; otherwise Update pushes Locked,
	/// Active or Inactive to it every frame.
	/// </summary>
	[SerializeField]
	private WorldBlinkStation m_blinkStation = null;
	[SerializeField]
	[Tooltip("Does the blink station (if any) start out locked?")]
	private bool m_blinkStationStartsLocked = false;

	[SerializeField]
	[Tooltip("The player must be in an airship to travel to or from an airship node, and can't land there.")]
	private bool m_isAirshipOnly = false;
	public bool isAirshipOnly { get { return m_isAirshipOnly; } }

	[SerializeField]
	[Tooltip("What kind of encounters can spawn here?")]
	private BCDungeon.EEncounterType m_encounterType;

	/// <summary>
	/// Only one of the inputs to supportsEncounters, which also rejects waypoints and nodes with a
	/// fixed dungeon.
	/// </summary>
	[SerializeField]
	[Tooltip("Can encounters ever happen here?")]
	private bool m_supportsEncounters = true;

	/// <summary>
	/// This flag and the two below are not serialized; Awake sets them from the types of the child
	/// interactables.
	/// </summary>
	private bool m_hasSpawnableLootNode = false;

	private bool m_hasSpawnableResources = false;

	private bool m_hasSpawnableDungeon = false;

	[SerializeField]
	[Tooltip("Supply NPC found at this node.")]
	private StoryActorRecord.Actor m_npc;

	[SerializeField]
	[Tooltip("If > 0, the highest priority unlocked MapNode will be our homepoint to return to when we die.")]
	private int m_homePointPriority;

	/// <summary>
	/// A non-null value makes HasDungeon true, which also turns off supportsEncounters.
	/// </summary>
	[SerializeField]
	[Tooltip("Dungeon template to load into if we enter here.")]
	private Dungeon m_dungeon;
	#endregion

	//-----------------------------------------------------------------------
	// Private
	protected List<MapNodeInteractable> m_interactables = new List<MapNodeInteractable>();
	/// <summary>
	/// Both lists are created in Init; Read replaces m_encounters with the list loaded from the
	/// save, and m_loot is only cleared by Reset and counted by UpdateVisual.
	/// </summary>
	private List<MapNodeLoot> m_loot;
	private List<MapNodeEncounter> m_encounters;
	/// <summary>
	/// Four reusable icon slots: UpdateVisual fills them from index 0 and nulls the remainder
	/// before passing the whole arrays to the UI.
	/// </summary>
	private Sprite[] m_uiIcons = new Sprite[4];
	private Color[] m_uiColors = new Color[4];
	private Color[] m_uiBgColors = new Color[4];
	private Transform m_cachedTransform;

	//-----------------------------------------------------------------------
	// Public
	public List<MapNodeInfo> m_nodeLinks = new List<MapNodeInfo>();


	#region Dynamic properties
	/// <summary>
	/// LaunchEncounter stores this in BattleParams.launchedFromMapNodePath; it is the GameObject
	/// path relative to the current WorldMap.
	/// </summary>
	public string path { get { return gameObject.GetPathFromParent(WorldMap.current.gameObject); } }

	public MapRegionRecord regionRecord { private set; get; }

	/// <summary>
	/// Caches the Transform on first use; it is read on hot paths such as OnTriggerStay and
	/// sorting.
	/// </summary>
	public Transform cachedTransform {
		get {
			if (m_cachedTransform == null) {
				m_cachedTransform = transform;
			}
			return m_cachedTransform;
		}
	}

	/// <summary>
	/// Filled in PostInit; Update loops over it every frame, and Unity runs Start (and so PostInit)
	/// before the first Update.
	/// </summary>
	private PlayMakerFSM[] nodeFSMs { get; set; }

	public bool playerOnNode { get { return m_playerOnNode; } }

	public int nodeDistanceToPlayer { get; set; }

	public GameObject cameraLocationOverride {
		get { return m_cameraLocationOverride; }
	}

	/// <summary>
	/// Instance of m_nodePrefab created hidden in PostInit; UpdateVisual shows it exactly when the
	/// node is active.
	/// </summary>
	private GameObject nodeVisual { get; set; }

	public bool visible { get; private set; }

	private MapNodeUI ui { get; set; }

	public List<MapNodeInfo> nodeLinks {
		get { return m_nodeLinks; }
	}

	private GameObject unscaleObj { get; set; }

	private GameObject iconObj { get; set; }

	/// <summary>
	/// Marks visuals dirty only on a real change; Read goes through this setter, while Init writes
	/// the field directly.
	/// </summary>
	public bool isActive {
		get { return m_isActive; }
		set
		{
			if (value != m_isActive)
			{
				m_isActive = value;
				SetVisualDirty();
			}
		}
	}

	/// <summary>
	/// Compares isBlinkStationActive before and after the change so the event only fires when
	/// visiting flips the station's state; for example, the first visit to an unlocked station
	/// fires with active true, while a node without a station never fires.
	/// </summary>
	public bool isVisited
	{
		get { return m_isVisited; }
		set
		{
			if (value != m_isVisited)
			{
				bool wasBlinkStationActive = isBlinkStationActive;
				m_isVisited = value;
				if(isBlinkStationActive != wasBlinkStationActive)
				{
					NotifyBlinkStationActiveChange();
				}
			}
		}
	}

	/// <summary>
	/// Locked only while the named save flag is 0 or below: with flag value 0 the node is locked,
	/// with 1 it is not, and with an empty m_lockFlag it never is.
	/// </summary>
	public bool isLocked { get { return !string.IsNullOrEmpty(m_lockFlag) && Singleton<GameState>.Instance.GetFlag(m_lockFlag) <= 0 ; } }

	private int immediateNeighborCount { get; set; }

	private List<MapNodeEvent> eventsList { get; set; }

	public int encounterDensity { get; set; }

	/// <summary>
	/// For example, a node with the box ticked but a Dungeon assigned still reports false.
	/// </summary>
	public bool supportsEncounters
	{
		get { return m_supportsEncounters && !this.isWaypoint && !HasDungeon();}
	}

	public BCDungeon.EEncounterType encounterType { get { return m_encounterType; } }

	public bool supportsRandomLoot { get { return m_hasSpawnableLootNode; } }

	public bool supportsResources { get { return m_hasSpawnableResources; } }

	public bool supportsRandomDungeons { get { return m_hasSpawnableDungeon; } }

	private StoryActorRecord npc { get; set; }

	public bool hasNPC { get { return npc != null; } }

	public int homePointPriority { get { return this.m_homePointPriority; } }

	private Dungeon dungeon { get { return m_dungeon; } }

	private MapNodeDungeonOverride mapNodeDungeonOverride { get; set; }

	private HoveringText debugText { get; set; }

	private bool isInit { get; set; }

	private bool isPostInit { get; set; }

	private MapNodeObjectiveUI objectiveUI { get; set; }

	private MapNodeObjectiveUI minorObjectiveUI { get; set; }

	private List<MapNodeLoot> loot { get { return m_loot; } }

	public List<MapNodeEncounter> encounters { get { return m_encounters; } }
	#endregion

	#region Tags
	public List<String> tags { get; private set; }
	/// <summary>
	/// tags is built once in Awake from the region id (when not blank), the GameObject name and
	/// m_extraTags.
	/// </summary>
	public bool HasTag(string tag)
	{
		return tags.Contains(tag);
	}
	/// <summary>
	/// The parameter shadows the tags property, so the loop walks the argument while HasTag checks
	/// the property; blank entries are skipped, so an empty or all-blank sequence returns true.
	/// </summary>
	public bool HasTags(IEnumerable<string> tags)
	{
		foreach (var tag in tags)
		{
			if (!tag.Blank() && !HasTag(tag))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Seeded from the region record in Awake and Reset, replaced wholesale by Read, and written to
	/// the save by Write.
	/// </summary>
	public List<String> regionTags{ get{ return m_regionTags; } }
	public bool HasRegionTag(string tag)
	{
		return regionTags.Contains(tag);
	}
	/// <summary>
	/// Same rule as HasTags: every non-blank tag must be present, and blanks are ignored.
	/// </summary>
	public bool HasRegionTags(IEnumerable<string> tags)
	{
		foreach (var tag in tags)
		{
			if (!tag.Blank() && !HasRegionTag(tag))
			{
				return false;
			}
		}

		return true;
	}
	/// <summary>
	/// Blank tags and duplicates are ignored, so repeated calls with the same tag leave one copy.
	/// </summary>
	public void AddRegionTag(string tag)
	{
		if (!tag.Blank() && !m_regionTags.Contains(tag))
		{
			m_regionTags.Add(tag);
		}
	}
	public void AddRegionTags(IEnumerable<string> tags)
	{
		foreach (var tag in tags)
		{
			AddRegionTag(tag);
		}
	}
	/// <summary>
	/// List.Remove drops the first match and does nothing when the tag is absent.
	/// </summary>
	public void RemoveRegionTag(string tag)
	{
		m_regionTags.Remove(tag);
	}
	public void RemoveRegionTags(IEnumerable<string> tags)
	{
		foreach (var tag in tags)
		{
			RemoveRegionTag(tag);
		}
	}

	#endregion

	#region Sublocation

	//-----------------------------------------------------------------------
	// Private
	[SerializeField]
	private List<String> m_extraTags = new List<string>();

	//-----------------------------------------------------------------------
	// Public
	public string sublocationName
	{
		// Prefers the localized text; when that comes back empty but a key is set, the raw key is
		// returned, prefixed with a red marker unless hideLocWarnings is on; with no key the
		// result is null.
		get 
		{
			if (!string.IsNullOrEmpty((string)m_sublocationNameLoc))
			{
				return (string)m_sublocationNameLoc;
			}
			if (!string.IsNullOrEmpty(m_sublocationName))
			{
				return (Singleton<GlobalVars>.Instance.hideLocWarnings ? m_sublocationName : ("<color=red>LOC ME: </color>" + m_sublocationName));
			}
			return null;
		}
	}

	[SerializeField]
	[Tooltip("Loc Key for the name of this sublocation")]
	private string m_sublocationName;
	/// <summary>
	/// Built in Awake from m_sublocationName.
	/// </summary>
	private LocString m_sublocationNameLoc;

	[SerializeField]
	[Tooltip("If true, we will show the sublocation label when the player moves their camera over this location")]
	private bool m_showSublocOnCamera = true;
	public bool showSublocOnCamera { get { return m_showSublocOnCamera; } }

	[SerializeField]
	[Tooltip("If true, we will show the sublocation label when the player enters the location")]
	private bool m_showSublocOnPlayerEnter;
	public bool showSublocOnPlayerEnter{ get { return m_showSublocOnPlayerEnter; } }
	
	#endregion

	/// <summary>
	/// Based on the player's currNode, whereas playerOnNode comes from the trigger distance check,
	/// so the two can differ.
	/// </summary>
	public bool containsPlayer {
		get { return BehaviourSingleton<WorldMapPlayer>.Exists && BehaviourSingleton<WorldMapPlayer>.Instance.currNode == this; }
	}

	//-----------------------------------------------------------------------
	// Static
	public static int SortByRegionLevel(MapNode a, MapNode b) {
		// first sort by region difficulty
		if (a.regionRecord.maxEncounterLevel < b.regionRecord.maxEncounterLevel) {
			return -1;
		} else if (b.regionRecord.maxEncounterLevel < a.regionRecord.maxEncounterLevel) {
			return 1;
		}

		// next, sort by row: z / 1000 will put nodes in the same row next to each other.
		float aRow = Mathf.FloorToInt((a.cachedTransform.position.z / 1000.0f));
		float bRow = Mathf.FloorToInt((b.cachedTransform.position.z / 1000.0f));
		// Rows compare in descending order: a node at z 2500 (row 2) sorts before one at z 1999
		// (row 1). Within the same difficulty and row, smaller x comes first, and 0 means a full
		// tie.
		if (aRow > bRow) {
			return -1;
		} else if (bRow > aRow) {
			return 1;
		}

		// finally, sort by column
		if (a.cachedTransform.position.x < b.cachedTransform.position.x) {
			return -1;
		} else if (b.cachedTransform.position.x < a.cachedTransform.position.x) {
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Shared by all nodes and created by the first Awake that finds them null.
	/// </summary>
	private static LocString LootLocString;
	private static LocString combatOptionalLocString;

	//-----------------------------------------------------------------------
	// Functions
	//-----------------------------------------------------------------------
	#region Util
	// static

	public static void TraverseCollectNodes(ref List<MapNode> collectedNodes, MapNode node, int depth, int maxDepth) {
		// breadth-first, so that each node is reached at its shortest distance
		List<MapNode> ring = new List<MapNode> { node };
		// reached marks every node already queued, so a node is never queued twice and cycles in
		// the link graph end.
		HashSet<MapNode> reached = new HashSet<MapNode> { node };
		// Each pass collects one ring and queues the next. With depth 0 and maxDepth 2 the start
		// node and its direct links are collected, and nodes two links away are only marked. When
		// depth is already at or above maxDepth nothing is added. Nodes already in collectedNodes
		// are kept and are not added again.
		for (; depth < maxDepth && ring.Count > 0; ++depth) {
			List<MapNode> nextRing = new List<MapNode>();
			foreach (MapNode ringNode in ring) {
				if (!collectedNodes.Contains(ringNode)) {
					collectedNodes.Add(ringNode);
				}
				foreach (MapNodeInfo linkNodeInfo in ringNode.nodeLinks) {
					if (reached.Add(linkNodeInfo.node)) {
						nextRing.Add(linkNodeInfo.node);
					}
				}
			}
			ring = nextRing;
		}
	}
	#endregion

	#region Loot
	/// <summary>
	/// Fills the first unspawned RandomLoot interactable; returns false when none is free or the
	/// node has none.
	/// </summary>
	public bool SpawnLoot(string itemLootPrefabPath, int lifespanTurns, int itemLevel=0)
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.m_type == EMapNodeInteractableType.RandomLoot && !interactable.isSpawned)
			{
				interactable.SetRandomLoot(itemLootPrefabPath, itemLevel, lifespanTurns);
				interactable.Spawn();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// An interactable counts only when it is both spawned and lootable.
	/// </summary>
	public bool HasLoot()
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.CanLoot() && interactable.isSpawned)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike HasLoot this does not test isSpawned; the sound is posted once on the player no
	/// matter how many interactables were emptied.
	/// </summary>
	public bool TakeAllLoot() {
		bool didTakeLoot = false;
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.CanLoot())
			{
				interactable.TakeAll();
				didTakeLoot = true;
			}
		}

		if (didTakeLoot) {
			AkSoundEngine.PostEvent("take_all_worldmap", BehaviourSingleton<WorldMapPlayer>.Instance.gameObject);
			return true;
		}

		return false;
	}

	public string GetInteractTextForLoot()
	{
		return (string)LootLocString;
	}

	/// <summary>
	/// True when at least one Resource interactable is currently spawned.
	/// </summary>
	public bool HasResources()
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.m_type == EMapNodeInteractableType.Resource && interactable.isSpawned)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Spawns only the first unspawned Resource interactable; false when all are already spawned or
	/// there are none.
	/// </summary>
	public bool SpawnResource()
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.m_type == EMapNodeInteractableType.Resource && !interactable.isSpawned)
			{
				interactable.Spawn();

				return true;
			}
		}

		return false;
	}
	#endregion

	#region Encounters
	/// <summary>
	/// The new encounter is initialised before it is stored, and both this node's visuals and the
	/// world map's encounter bookkeeping are marked dirty.
	/// </summary>
	public void SpawnEncounter(string applyTag, string encounterPrefabPath, int level, int lifespanTurns, bool useRegionTags = false) {
		MapNodeEncounter encounter = new MapNodeEncounter();
		encounter.tag = applyTag;
		encounter.encounterPrefabPath = encounterPrefabPath;
		encounter.encounterLevel = level;
		encounter.turnsLeft = lifespanTurns;
		// If true, we're including the sideload tags, ie CC10, Challenge1, etc.
		encounter.regionTags = useRegionTags ? this.regionTags : null;
		encounter.Init();
		encounters.Add(encounter);

		SetVisualDirty();

		WorldMap.current.SetEncountersDirty();

	}

	/// <summary>
	/// Empties the list, then marks this node's visuals and the world map's encounter state dirty;
	/// KillEncounters ends here.
	/// </summary>
	public void RemoveEncounters() {
		foreach (var encounter in encounters) {
			if (!encounter.tag.Blank()) {
			}
		}
		encounters.Clear();

		SetVisualDirty();

		WorldMap.current.SetEncountersDirty();
	}

	/// <summary>
	/// encounters is created in Init, so this must not run before Init.
	/// </summary>
	public bool HasEncounters() {
		return encounters.Count > 0;
	}
	#endregion

	#region BlinkStation

	/// <summary>
	/// All three must hold: a station exists, it is not locked, and the node has been visited.
	/// </summary>
	public bool isBlinkStationActive {
		get
		{
			return m_blinkStation != null && !m_blinkStationLocked && isVisited;
		}
	}
	public bool hasBlinkstation {
		get
		{
			return m_blinkStation != null;
		}
	}

	/// <summary>
	/// Writes m_isVisited directly instead of using the isVisited setter, so exactly one
	/// notification is sent, by the explicit call below; interact options are rebuilt when the
	/// player is standing here.
	/// </summary>
	public void UnlockBlinkStation () {
		if(m_blinkStation != null)
		{
			m_isVisited = true;
			m_blinkStationLocked = false;
			NotifyBlinkStationActiveChange ();
			if(playerOnNode)
			{
				BehaviourSingleton<WorldMapPlayer>.Instance.ResetNodeInteractOptions();
			}
		}
	}

	/// <summary>
	/// Does not change m_isVisited; it notifies and, if the player is here, rebuilds their interact
	/// options.
	/// </summary>
	public void LockBlinkStation () {
		if(m_blinkStation != null)
		{
			m_blinkStationLocked = true;
			NotifyBlinkStationActiveChange();
			if(playerOnNode)
			{
				BehaviourSingleton<WorldMapPlayer>.Instance.ResetNodeInteractOptions();
			}
		}
	}

	/// <summary>
	/// Listeners receive the node under "mapNode" and the current isBlinkStationActive value under
	/// "active".
	/// </summary>
	public void NotifyBlinkStationActiveChange () {
		if(m_blinkStation != null)
		{
			GenericContainer data = new GenericContainer();
			data.Set<MapNode>("mapNode", this);
			data.Set<bool>("active", isBlinkStationActive);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("BlinkStationActiveChanged", data);
		}
	}
	#endregion

	#region Combat
	/// <summary>
	/// For each encounter, rebuilds its fight from the spawn params, adds the fight loot to the
	/// inventory and gives XP to every living hero. A new calculator is used per encounter, so each
	/// encounter's XP is awarded separately. Finally all encounters are removed.
	/// </summary>
	public void KillEncounters() {
		foreach (var encounter in encounters) { // populated by LaunchEncounter
			// give loot
			FightParams fight = encounter.spawnParams.GetFightParams();

			fight.GiveFightLoot(Singleton<GameState>.Instance.inventory);

			// award XP:
			// The step here is that the player gets XP based on the fight, not
			// based on a level calculated at time of launch.

			List<FighterStats> fighters = Singleton<GameState>.Instance.GetLivingPartyHeroes();

			AwardXPCalculator xpCalc = new AwardXPCalculator();

			foreach (FighterStats enemy in fight.enemyFighterStats) {
				xpCalc.KilledEnemy(enemy);
			}
			foreach (FighterStats fighter in fighters) {
				fighter.AddXP(xpCalc.GetAllAwardXP(fighter));
			}
		}

		RemoveEncounters();
	}

	/// <summary>
	/// Needs encounters, a region with a combat scene and no world-map scene load in progress. The
	/// shared fight list is cleared and rebuilt from every encounter's spawn params. The battle
	/// only starts if at least one fight results: the return scene and this node's path are
	/// recorded, world-map audio is paused, and the transition runs. Otherwise false is returned.
	/// </summary>
	public bool LaunchEncounter() {
		if (HasEncounters() && regionRecord != null && !regionRecord.combatScene.Blank() && !WorldMap.current.loadingWorldMapScenes) {
			Singleton<BattleParams>.Instance.fights.Clear();
			List<EncounterSpawnParams> spawnParams = new List<EncounterSpawnParams>();

			foreach (var encounter in encounters) {
				spawnParams.Add(encounter.spawnParams);
			}

			List<FightParams> newFightsToCreate = FightParams.BuildFightParamsFromSpawnParams(spawnParams);

			foreach (var fight in newFightsToCreate) {
				Singleton<BattleParams>.Instance.fights.Add(fight);
				Singleton<BattleParams>.Instance.needsLoading = true;
			}

			if (Singleton<BattleParams>.Instance.fights.Count > 0) {
				ResetNodeFSMs();
				Singleton<BattleParams>.Instance.returnToSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
				Singleton<BattleParams>.Instance.launchedFromMapNodePath = this.path;

				AkSoundEngine.PostEvent("worldmap_pause_audio", this.gameObject);
				WorldMap.current.inCombat = true;
				WorldBattleTransitionCallbacks callbacks = new WorldBattleTransitionCallbacks(regionRecord, this);
				BehaviourSingleton<BattleTransition>.Instance.Go(Singleton<BattleParams>.Instance.fights.Count, callbacks);
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("startCombat");
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Empty string when the node has no encounters.
	/// </summary>
	public string GetInteractTextForEncounters() {
		if(HasEncounters()) {
			return (string)combatOptionalLocString;
		}
		return string.Empty;
	}
	#endregion

	#region FSM
	/// <summary>
	/// True when at least one spawned interactable is of type FSM.
	/// </summary>
	public bool HasFSMInteract()
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.isSpawned && interactable.m_type == EMapNodeInteractableType.FSM)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only the first spawned FSM interactable supplies the text, while InteractWithFSM triggers
	/// all of them.
	/// </summary>
	public string GetInteractTextForFSMInteract()
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.isSpawned && interactable.m_type == EMapNodeInteractableType.FSM)
			{
				return (string)interactable.interactLocString;
			}
		}
		return string.Empty;
	}

	public void InteractWithFSM()
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.isSpawned && interactable.m_type == EMapNodeInteractableType.FSM)
			{
				interactable.Interact();
			}
		}
	}
	#endregion

	#region Dungeon
	public bool HasDungeon() {
		return dungeon != null;
	}
	public string GetInteractTextForDungeon() {
		if (HasDungeon()) {
			return dungeon.dungeonName;
		}
		return string.Empty;
	}
	/// <summary>
	/// A child MapNodeDungeonOverride takes precedence when it returns a dungeon; either way only
	/// the dungeon info UI is shown, and nothing happens without m_dungeon.
	/// </summary>
	public void EnterDungeon() {
		if (HasDungeon()) {
			if(mapNodeDungeonOverride != null)
			{
				Dungeon overrideDungeon = mapNodeDungeonOverride.GetDungeon();
				if(overrideDungeon != null)
				{
					DungeonInfoUI.current.Show(overrideDungeon);
					return;
				}
			}
			DungeonInfoUI.current.Show(dungeon);
		}
	}
	#endregion

	#region SpawnedDungeon
	/// <summary>
	/// Checks any spawned interactable with a dungeon, not only those of type Dungeon, and returns
	/// false early when Awake found no Dungeon-type child.
	/// </summary>
	public bool HasSpawnedDungeon()
	{
		if(!m_hasSpawnableDungeon)
		{
			return false;
		}

		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.isSpawned)
			{
				if(interactable.m_dungeon != null)
				{
					return true;
				}
			}
		}
		return false;
	}

	public string GetInteractTextForSpawnedDungeon()
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.isSpawned)
			{
				if(interactable.m_dungeon != null)
				{
					return interactable.m_dungeon.name;
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Enters the first spawned interactable that has a dungeon and then despawns it, so the same
	/// one is not offered again.
	/// </summary>
	public void EnterSpawnedDungeon()
	{
		if (!m_hasSpawnableDungeon) {
			return;
		}

		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.isSpawned)
			{
				if(interactable.m_dungeon != null)
				{
					BehaviourSingleton<StartDungeonTransition>.Instance.EnterDungeon(interactable.m_dungeon, interactable.m_dungeon.starLevel, interactable.m_dungeonDifficulty, false);
					interactable.Despawn();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Spawns only the first unspawned Dungeon interactable; false when there is none free.
	/// </summary>
	public bool SpawnDungeon()
	{
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.m_type == EMapNodeInteractableType.Dungeon && !interactable.isSpawned)
			{
				interactable.Spawn();
				return true;
			}
		}
		return false;
	}
	#endregion

	#region NPC
	/// <summary>
	/// Uses the NPC's title when it is non-empty, otherwise its name.
	/// </summary>
	public string GetInteractTextForNPC() {
		if(hasNPC) {
			return string.IsNullOrEmpty((string)npc.title) ? (string)npc.name : (string)npc.title;
		}
		return string.Empty;
	}
	/// <summary>
	/// Every child FSM gets the event, but only those that declare an "npcId" string variable get
	/// the NPC id written first.
	/// </summary>
	public void InteractWithNPC() {
		if(hasNPC) {
			foreach(PlayMakerFSM fsm in GetComponentsInChildren<PlayMakerFSM>()) {
				var npcId = fsm.FsmVariables.FindFsmString("npcId");

				if(npcId != null) {
					npcId.Value = npc.id;
				}

				fsm.SendEvent("NPC_INTERACT");
			}
		}
	}
	#endregion

	#region Event
	public int GetNumEvents() {
		return eventsList.Count;
	}
	/// <summary>
	/// Indexes at or past the count return "NO EVENT"; when the localized text is empty the key is
	/// shown instead, with the red marker unless warnings are hidden.
	/// </summary>
	public string GetInteractTextForEvent(int eventIndex) {
		if (eventIndex < GetNumEvents()) {
			var interactText = (string)eventsList[eventIndex].interactText;

			if (string.IsNullOrEmpty(interactText)) {
				string key = eventsList[eventIndex].interactText.key;
				interactText = Singleton<GlobalVars>.Instance.hideLocWarnings ? key : "<color=red>LOC ME: </color>" + key;
			}

			return interactText;
		}

		return "NO EVENT";
	}
	/// <summary>
	/// The event's FSM event name is sent to every child FSM, whether or not it listens for it.
	/// </summary>
	public void InteractWithEvent(int eventIndex) {
		if (eventIndex < GetNumEvents()) {
			foreach(PlayMakerFSM fsm in GetComponentsInChildren<PlayMakerFSM>()) {
				fsm.SendEvent(eventsList[eventIndex].fsmEvent);
			}
		}
	}
	#endregion

	#region Objectives
	public bool HasObjectives() { return m_hasMajorObjectives || m_hasMinorObjectives; }
	public bool HasMajorObjectives() { return m_hasMajorObjectives; }
	public bool HasMinorObjectives() { return m_hasMinorObjectives; }

	/// <summary>
	/// Rebuilds the flags from objective records whose "mapNode" equals this GameObject's name,
	/// counting only Active ones, and marks visuals dirty on change. A change of the
	/// persistent-icon flag re-enables the GameObject. If the icon manager exists, tracking is
	/// started or stopped. If it does not, m_showPersistentIcon stays unchanged and
	/// m_objectivesDirty is set, so Update sees the same difference and tries again. Any pending
	/// visual change is then applied immediately.
	/// </summary>
	public void UpdateObjectiveState() {
		bool hasMajorObjectives = false;
		bool hasMinorObjectives = false;
		bool showPersistentIcon = false;

		// find all objectives at this node
		List<ObjectiveRecord> objectives = BaseRecord<ObjectiveRecord>.FindAllByProperty("mapNode", this.name);

		foreach (var objective in objectives) {
			if (Singleton<GameState>.Instance.GetObjectiveState(objective.id) == ObjectiveRecord.State.Active) {
				if (objective.showPersistentIcon) {
					showPersistentIcon = true;
				}
				if (objective.type == ObjectiveRecord.ObjectiveType.Major) {
					hasMajorObjectives = true;
				} else if (objective.type == ObjectiveRecord.ObjectiveType.Minor) {
					hasMinorObjectives = true;
				}
			}
		}

		if (m_hasMajorObjectives != hasMajorObjectives) {
			m_hasMajorObjectives = hasMajorObjectives;
			SetVisualDirty();
		}
		if (m_hasMinorObjectives != hasMinorObjectives) {
			m_hasMinorObjectives = hasMinorObjectives;
			SetVisualDirty();
		}
		if (showPersistentIcon != m_showPersistentIcon)
		{
			this.gameObject.SetActive(true);

			if (UIBehaviourSingleton<WorldMapScreenIconsManager>.Exists)
			{
				m_showPersistentIcon = showPersistentIcon;

				if (m_showPersistentIcon)
				{
					UIBehaviourSingleton<WorldMapScreenIconsManager>.Instance.TrackObject(m_worldObjectAnchor, true);
				}
				else
				{
					UIBehaviourSingleton<WorldMapScreenIconsManager>.Instance.StopTrackingObject(m_worldObjectAnchor);
				}
			}

			else
			{
				this.m_objectivesDirty = true;
			}
		}
		if (this.m_visualDirty) {
			this.m_visualDirty = false;
			this.UpdateVisual();
		}
	}
	#endregion
	
	/// <summary>
	/// Runs once; Awake calls it. Neighbour count is captured before any PostInit appends
	/// back-links, because later code treats only the first immediateNeighborCount links as this
	/// node's own.
	/// </summary>
	public void Init() {
		if (isInit) {
			return;
		}

		m_loot = new List<MapNodeLoot>();
		m_encounters = new List<MapNodeEncounter>();

		// Find our immediate neighbor count. After PostInit, we'll add nodes to our list.
		this.immediateNeighborCount = nodeLinks.Count;

		npc = StoryActorRecord.FindByActor(m_npc);

		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("MapNodeRoadChange", updateRoads);
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("GametimeDayChange", GameTimeDayChange);
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("RestDayChange", GameTimeDayChange);

		this.m_isActive = m_startsActive;

		this.m_blinkStationLocked = m_blinkStationStartsLocked;

		UpdateObjectiveState();

		// Only added when no collider exists. For example, with local scale z 2 the depth is 180 /
		// 2 * 2 = 180 local units, so 360 world units, 180 on each side, matching the warning
		// radius along that axis.
		if (this.gameObject.GetComponent<Collider>() == null) {
			BoxCollider boxCollider = this.gameObject.AddComponent<BoxCollider>();
			boxCollider.isTrigger = true;
			float zDistanceToCheck = DISTANCE_TO_WARN_ABOUT_NODE;

			Vector3 scale = cachedTransform.localScale;
			boxCollider.size = new Vector3(Singleton<GlobalVars>.Instance.worldMapEncounterVisibleX / (scale.x), Singleton<GlobalVars>.Instance.worldMapEncounterVisibleZ / scale.y, zDistanceToCheck / scale.z * 2.0f);
		}

		isInit = true;
	}

	/// <summary>
	/// Resets our persistent state.
	/// </summary>
	public void Reset() {
		this.encounters.Clear();

		this.loot.Clear();

		this.regionTags.Clear();

		if (this.regionRecord != null) {
			foreach (var tag in this.regionRecord.tags) {
				this.regionTags.Add(tag);
			}
		}

		foreach (var interactable in this.m_interactables)
		{
			interactable.Reset();
		}
	}

	/// <summary>
	/// Collection includes inactive children (true), so every interactable is known up front.
	/// regionRecord must be found before tags are built, and the anchor must be defaulted before
	/// Init, because Init calls UpdateObjectiveState, which can hand the anchor to the icon
	/// manager. FSMs start disabled until Update decides to enable them.
	/// </summary>
	void Awake() {
		if (BattleChasersApplication.Instance.EarlyOutFromAwake(this.gameObject))
		{
			return;
		}

		m_interactables.AddRange(GetComponentsInChildren<MapNodeInteractable>(true));

		foreach(MapNodeInteractable interactable in m_interactables)
		{
			if(interactable.m_type == EMapNodeInteractableType.RandomLoot)
			{
				m_hasSpawnableLootNode = true;
			}
			if(interactable.m_type == EMapNodeInteractableType.Dungeon)
			{
				m_hasSpawnableDungeon = true;
			}
			if(interactable.m_type == EMapNodeInteractableType.Resource)
			{
				m_hasSpawnableResources = true;
			}
		}

		m_sublocationNameLoc = new LocString(m_sublocationName);

		eventsList = new List<MapNodeEvent>();

		regionRecord = BaseRecord<MapRegionRecord>.Find(m_mapRegionID);

		if (LootLocString == null) {
			LootLocString = new LocString("WorldMapUI/GetAllLoot");
		}
		if (combatOptionalLocString == null) {
			combatOptionalLocString = new LocString("WorldMapUI/CombatOptional");
		}

		this.tags = new List<string>();
		if (!m_mapRegionID.Blank()) {
			this.tags.Add(m_mapRegionID);
		}
		this.tags.Add(this.gameObject.name);
		this.tags.AddRange(m_extraTags);

		this.m_regionTags = new List<string>();
		if (this.regionRecord != null) {
			foreach (var tag in this.regionRecord.tags) {
				this.regionTags.Add(tag);
			}
		}

		foreach (PlayMakerFSM fsm in GetComponentsInChildren<PlayMakerFSM>()) {
			fsm.enabled = false;
		}

		if (this.m_worldObjectAnchor == null) {
			this.m_worldObjectAnchor = this.gameObject;
		}

		getUnscaleObj();

		Init();
	}

	/// <summary>
	/// Forgets the player and clears every range flag, so after re-enabling nothing counts as
	/// inside until a new OnTriggerEnter sets the player again.
	/// </summary>
	void OnDisable()
	{
		this.m_currentPlayerInNode = null;
		if (this.m_playerEncountersVisible) {
			this.m_playerEncountersVisible = false;
			this.SetVisualDirty();
		}
		if (this.m_playerInWarningRange) {
			this.m_playerInWarningRange = false;
			this.SetVisualDirty();
		}
		if (this.m_playerInUIRange) {
			this.m_playerInUIRange = false;
			this.SetVisualDirty();
		}
		if (this.m_playerOnNode) {
			this.m_playerOnNode = false;
			this.SetVisualDirty();
		}
	}

	#region Priority
	public void SetFighterAssetPriorities(int priority) {
		foreach (var encounter in encounters) {
			encounter.SetFighterAssetPriorities(priority);
		}
	}
	#endregion

	#region Update
	/// <summary>
	/// Runs every frame: sets the blink-station state (locked wins over active), then enables the
	/// node's FSMs only while the map is not paused, the player is on the node and no encounters
	/// remain.
	/// </summary>
	void Update() {
		if (m_blinkStation != null)
		{
			if(m_blinkStationLocked)
			{
				m_blinkStation.SetState(WorldBlinkStation.State.Locked);
			}
			else if(isBlinkStationActive)
			{
				m_blinkStation.SetState(WorldBlinkStation.State.Active);
			}
			else
			{
				m_blinkStation.SetState(WorldBlinkStation.State.Inactive);
			}
		}

		foreach (PlayMakerFSM fsm in nodeFSMs) {
			fsm.enabled = !WorldMap.current.paused && playerOnNode && !HasEncounters() ? true : false;
		}

		// Retry for a persistent-icon change that UpdateObjectiveState deferred.
		if (m_objectivesDirty) {
			m_objectivesDirty = false;
			UpdateObjectiveState();
		}

		if (this.m_visualDirty) {
			this.m_visualDirty = false;
			this.UpdateVisual();
		}

		bool shouldShowDebugText = false;
		// With the debug setting on, the player's current node and target node are labelled.
		bool isCheckpointFlagNode = Singleton<GlobalVars>.Instance.worldMapShowPlayerMoveNodes && BehaviourSingleton<WorldMapPlayer>.InstanceNoCreate != null && (this == BehaviourSingleton<WorldMapPlayer>.InstanceNoCreate.currNode || this == BehaviourSingleton<WorldMapPlayer>.InstanceNoCreate.targetNode);
		if (isCheckpointFlagNode) {
			shouldShowDebugText = true;
		}

		if (Singleton<GlobalVars>.Instance.debugShowMapNodeEncounters) {
			shouldShowDebugText = true;
		}

		if (shouldShowDebugText) {
			string debugString = string.Empty;
			if (isCheckpointFlagNode) {
				debugString += (BehaviourSingleton<WorldMapPlayer>.InstanceNoCreate.currNode == this ? "Current Node\n": "Target Node\n");
			}

			if (Singleton<GlobalVars>.Instance.debugShowMapNodeEncounters) {
				if (HasEncounters()) {
					foreach (var encounter in this.encounters) {
						debugString += string.Join(", ", encounter.spawnParams.selectedFighterIDs.ToArray()) + ", ";
					}
					debugString += "\n";
				}
				debugString += "Density: " + this.encounterDensity + "\n";
			}

			// The hovering text component is added once and then only enabled or disabled.
			if (debugText == null) {
				debugText = gameObject.AddComponent<HoveringText>();
				debugText.textTransform.localScale = new Vector3(16.0f, 16.0f, 16.0f);
			}

			if (!debugString.Blank()) {
				debugText.Enable();
				debugText.SetText(debugString);
			} else {
				debugText.Disable();
			}
		} else if (debugText != null) {
			debugText.Disable();
		}
	}

	private void SetVisualDirty() {
		this.m_visualDirty = true;
	}

	/// <summary>
	/// Icon example: two encounters with two fighters each give four fighters. This shows the
	/// hardest lead portrait plus the aggro icon, then the loot icon when loot exists, leaving slot
	/// 3 null. With three or fewer fighters only the portrait is shown. Fighter icons also need the
	/// player within encounter-visible range.
	/// </summary>
	private void UpdateVisual() {
		if (nodeVisual != null) {
			nodeVisual.SetActive(isActive);
		}
		if (ui != null) {
			if (isActive) {
				int iconCount = 0;
				int numberOfFighters = 0;
				foreach (var encounter in encounters) {
					numberOfFighters += encounter.spawnParams.selectedFighterIDs.Count;
				}

				if (numberOfFighters > 0 && m_playerEncountersVisible) {
					// show the hardest lead fighter and then a "MANY CHARACTERS" icon
					FighterRecord leadFighterRecord = null;
					foreach (var encounter in encounters) {
						if (encounter.leadFighterRecord.CompareFighterDifficulty(leadFighterRecord) > 0) {
							leadFighterRecord = encounter.leadFighterRecord;
						}
					}

					m_uiIcons[iconCount] = leadFighterRecord.portrait;
					m_uiColors[iconCount] = ui.combatFrameColor;
					m_uiBgColors[iconCount] = ui.combatBGColor;

					iconCount++;

					if (numberOfFighters > 3) {
						m_uiIcons[iconCount] = ui.aggroIcon;
						m_uiColors[iconCount] = ui.combatFrameColor;
						m_uiBgColors[iconCount] = ui.combatBGColor;

						iconCount++;
					}
				}

				if (loot.Count > 0 && iconCount < 4) {
					m_uiIcons[iconCount] = ui.lootIcon;
					m_uiColors[iconCount] = ui.lootFrameColor;
					m_uiBgColors[iconCount] = ui.lootBGColor;

					iconCount++;
				}

				for (int i = iconCount; i < 4; ++i) {
					m_uiIcons[i] = null;
				}

				ui.SetIcons(m_uiIcons);
				ui.SetFrameColors(m_uiColors);
				ui.SetBGColors(m_uiBgColors);
			} else {
				ui.SetShown(false);
			}
		}
		// Objective UIs are created lazily under the anchor, and a major objective hides the minor
		// marker. When no WorldMap is current, the dirty flag is set again so a later frame
		// retries.
		if (WorldMap.current != null) {
			if (this.HasObjectives()) {
				this.gameObject.SetActive(true);
				if (this.objectiveUI == null && WorldMap.current.objectiveUIPrefab != null) {
					this.objectiveUI = Instantiate(WorldMap.current.objectiveUIPrefab, m_worldObjectAnchor.transform.position, Quaternion.identity, m_worldObjectAnchor.transform);
					this.objectiveUI.name = "objectiveUI";
				}
				if (this.minorObjectiveUI == null && WorldMap.current.minorObjectiveUIPrefab != null) {
					this.minorObjectiveUI = Instantiate(WorldMap.current.minorObjectiveUIPrefab, m_worldObjectAnchor.transform.position, Quaternion.identity, m_worldObjectAnchor.transform);
					this.minorObjectiveUI.name = "minorObjectiveUI";
				}
				this.objectiveUI.Show(this.HasMajorObjectives());
				this.minorObjectiveUI.Show(!this.HasMajorObjectives() && this.HasMinorObjectives());
			} else {
				if (this.objectiveUI != null) {
					this.objectiveUI.Show(false);
				}
				if (this.minorObjectiveUI != null) {
					this.minorObjectiveUI.Show(false);
				}
			}
		} else {
			m_visualDirty = true;
		}
	}
	#endregion

	/// <summary>
	/// Removes the same three listeners Init registered.
	/// </summary>
	void OnDestroy() {
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("MapNodeRoadChange", updateRoads);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("GametimeDayChange", GameTimeDayChange);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("RestDayChange", GameTimeDayChange);
	}

    private void Start()
    {
        this.PostInit();
	}

    /// <summary>
    /// Runs once. Each original link gets a unit direction, and the neighbour receives the reverse
    /// link through AddNodeInfo. For example, with this node at (0,0,0) and a neighbour at
    /// (10,0,0), our link stores (1,0,0) and the neighbour gets a link back with (-1,0,0).
    /// thisNodeInfo is reused across iterations, but AddNodeInfo stores a new MapNodeInfo built
    /// from it.
    /// </summary>
    public void PostInit() {
		if (isPostInit)
			return;

		isPostInit = true;

		nodeFSMs = GetComponentsInChildren<PlayMakerFSM>();

		mapNodeDungeonOverride = GetComponentInChildren<MapNodeDungeonOverride>();

		if (m_nodePrefab != null) {
			nodeVisual = Instantiate(m_nodePrefab, this.transform, false) as GameObject;
			nodeVisual.name = "Node Visual Prefab";
			nodeVisual.SetActive(false);
		}

		if (WorldMap.current.mapNodeUIPrefab != null) {
			GameObject uiGO = Instantiate(WorldMap.current.mapNodeUIPrefab, this.transform, false) as GameObject;
			uiGO.name = "ui";
			this.ui = uiGO.GetComponent<MapNodeUI>();
			ui.SetShown(false);
		}

		// Link immediate neighbors
		Vector3 myPos = cachedTransform.position;
		MapNodeInfo thisNodeInfo = new MapNodeInfo();
		thisNodeInfo.node = this;

		// A null link or a link with no node throws, naming the node and index.
		for (int i = 0; i < immediateNeighborCount; i++) {
			MapNodeInfo toNodeInfo = nodeLinks[i];
			if (toNodeInfo == null || toNodeInfo.node == null) {
				throw new Exception(string.Format("Node {0} has a null node link at index {1}", this.gameObject.name, i));
			}
			var neighborPos = toNodeInfo.node.cachedTransform.position;
			toNodeInfo.dir = neighborPos - myPos;
			toNodeInfo.dir.Normalize();
			thisNodeInfo.dir = -toNodeInfo.dir;
			toNodeInfo.node.AddNodeInfo(thisNodeInfo);
		}

		SetVisualDirty();
		this.visible = false;
	}

	/// <summary>
	/// If the player stands here, their interact list is marked dirty so the new event appears.
	/// </summary>
	public void AddInteractEvent(string interactText, string fsmEvent) {
		MapNodeEvent newEvent = new MapNodeEvent();
		newEvent.interactText = new LocString(interactText);
		newEvent.fsmEvent = fsmEvent;
		eventsList.Add(newEvent);

		if (this.playerOnNode) {
			m_currentPlayerInNode.SetNodeInteractsDirty();
		}
	}

	/// <summary>
	/// Links match by node only, so a second link to the same node with another direction is
	/// treated as present.
	/// </summary>
	private bool HasNodeInLinks(MapNodeInfo nodeInfo) {
		foreach (MapNodeInfo toNodeInfo in nodeLinks) {
			if (toNodeInfo.node == nodeInfo.node) {
				return true;
			}
		}
		return false;
	}

	private void AddNodeInfo(MapNodeInfo nodeInfo) {
		if (!HasNodeInLinks(nodeInfo)) {
			var newNodeInfo = new MapNodeInfo(nodeInfo);
			nodeLinks.Add(newNodeInfo);
		}
	}

	/// <summary>
	/// Creates a child whose scale is the inverse of the node's: scale (2,4,1) gives (0.5,0.25,1),
	/// so objects under it keep a world scale of 1.
	/// </summary>
	private GameObject getUnscaleObj() {
		if (unscaleObj == null) {
			unscaleObj = new GameObject("Icon Parent");
			var unscaleXform = unscaleObj.transform;
			unscaleXform.SetParent(cachedTransform);
			unscaleXform.localPosition = Vector3.zero;
			unscaleXform.localRotation = Quaternion.identity;
			var unscaleScale = cachedTransform.localScale;
			unscaleScale.x = 1.0f / unscaleScale.x;
			unscaleScale.y = 1.0f / unscaleScale.y;
			unscaleScale.z = 1.0f / unscaleScale.z;
			unscaleXform.localScale = unscaleScale;
		}

		return unscaleObj;
	}

	/// <summary>
	/// Adds a road for each original link only when both ends are active; any exception halts the
	/// game with this node's path.
	/// </summary>
	private void updateRoads(GenericContainer data) {
		if (WorldMap.current.worldMapRoadRenderer == null || !isActive) {
			return;
		}

		Vector3 fromPos = cachedTransform.position;
		try {
			for (int i = 0; i < immediateNeighborCount; i++) {
				var nodeInfo = nodeLinks[i];
				if (!nodeInfo.node.isActive) {
					continue;
				}
				Vector3 toPos = nodeInfo.node.cachedTransform.position;
				WorldMap.current.worldMapRoadRenderer.AddRoad(fromPos, toPos);
			}
		} catch (System.Exception e) {
			FatalError.Halt(String.Format("Error {0} at MapNode {1}", e.Message, this.gameObject.GetPath()));
		}
	}

	/// <summary>
	/// Encounters with positive turnsLeft count down and are removed when they reach 0; for
	/// example, 1 is removed at the next day change. A value of 0 or below never counts down. The
	/// index is not advanced after a removal, because the next item has shifted into place.
	/// </summary>
	private void GameTimeDayChange(GenericContainer data)
	{
		for (int i = 0; i < encounters.Count; )
		{
			MapNodeEncounter encounter = encounters[i];
			if (encounter.turnsLeft > 0)
			{
				if (--encounter.turnsLeft <= 0)
				{
					encounters.RemoveAt(i);
					continue;
				}
			}
			++i;
		}

		// Time to despawn interactiables
		foreach(MapNodeInteractable interactable in m_interactables)
		{
			// Spawned interactables with a positive lifetime count down and despawn when they
			// reach exactly 0.
			if(interactable.isSpawned && interactable.turnsLeft > 0)
			{
				int turnsLeft = --interactable.turnsLeft;
				if(turnsLeft == 0)
				{
					interactable.Despawn();
				}
			}
		}



		SetVisualDirty();
	}

	/// <summary>
	/// Editor drawing: loads only ids, tags and debug colours when records are not loaded, colours
	/// by region, draws a sphere for waypoints or a cube otherwise, adds a wire outline for
	/// airship-only nodes, and draws a line to each link.
	/// </summary>
	private void OnDrawGizmos() {
		Gizmos.matrix = Matrix4x4.identity;

		if (!BaseRecord<MapRegionRecord>.isLoaded) {
			BaseRecord<MapRegionRecord>.LoadFromData(ELoadRecordFlag.IdsAndTagsAndDebugColor);
		}

		regionRecord = BaseRecord<MapRegionRecord>.Find(m_mapRegionID);
		Gizmos.color = regionRecord == null ? Color.white : regionRecord.GetGizmoColor();

		Vector3 pos = cachedTransform.position;

		if (isWaypoint) {
			Gizmos.DrawSphere(pos, 5.0f);
			if (isAirshipOnly) {
				Gizmos.DrawWireSphere(pos, 6.0f);
			}
		} else {
			Gizmos.DrawCube(pos, new Vector3(8.0f, 8.0f, 8.0f));
			if (isAirshipOnly) {
				Gizmos.DrawWireCube(pos, new Vector3(10.0f, 10.0f, 10.0f));
			}
		}

		if (this.nodeLinks != null) {
			foreach (var nodeInfo in this.nodeLinks) {
				if (nodeInfo.node != null && nodeInfo.node.cachedTransform != null) {
					Gizmos.DrawLine(pos, nodeInfo.node.cachedTransform.position);
				}
			}
		}
	}

	#region Trigger
	public void EnterUIRadius() {
		if (ui != null) { ui.SetIsStandingOn(true); }
	}

	public void LeaveUIRadius() {
		if (ui != null) { ui.SetIsStandingOn(false); }
	}

	/// <summary>
	/// The player whose collider entered the trigger, and the range flags as last measured by
	/// OnTriggerStay.
	/// </summary>
	private WorldMapPlayer m_currentPlayerInNode;
	private bool m_playerOnNode, m_playerInUIRange, m_playerInWarningRange, m_playerEncountersVisible;

	private void OnTriggerEnter(Collider other) {
		WorldMapPlayer worldMapPlayer = other.gameObject.GetComponent<WorldMapPlayer>();
		if (worldMapPlayer != null) {
			m_currentPlayerInNode = worldMapPlayer;
		}
	}

	/// <summary>
	/// Example: a player 40 units away is inside the UI and warning radii but not on the node. The
	/// warning callback fires on every physics step within 180, but the other checks react only to
	/// changes. Encounter visibility uses separate per-axis limits from GlobalVars instead of the
	/// radius. Entering or leaving the node is handled last.
	/// </summary>
	private void OnTriggerStay(Collider other) {
		if (m_currentPlayerInNode == null) {
			return;
		}
		float distance = Mathf.Abs((m_currentPlayerInNode.cachedTransform.position - this.cachedTransform.position).magnitude);
		bool playerOnNode = m_currentPlayerInNode != null && distance <= DISTANCE_TO_BE_ON_NODE;
		bool playerInDistance = m_currentPlayerInNode != null && distance <= DISTANCE_TO_MOVE_NODE_UI;
		bool playerInWarningDistance = m_currentPlayerInNode != null && distance <= DISTANCE_TO_WARN_ABOUT_NODE;
		var deltaX = Mathf.Abs(m_currentPlayerInNode.cachedTransform.position.x - this.cachedTransform.position.x);
		var deltaZ = Mathf.Abs(m_currentPlayerInNode.cachedTransform.position.y - this.cachedTransform.position.y);
		bool playerInEncounterVisible = deltaX <= Singleton<GlobalVars>.Instance.worldMapEncounterVisibleX && deltaZ <= Singleton<GlobalVars>.Instance.worldMapEncounterVisibleZ;

		if (playerInWarningDistance) {
			m_currentPlayerInNode.OnWithinNodeWarningRadius(this);
		}

		if (playerInWarningDistance != m_playerInWarningRange) {
			m_playerInWarningRange = playerInWarningDistance;
			this.SetVisualDirty();
		}

		if (playerInEncounterVisible != m_playerEncountersVisible) {
			m_playerEncountersVisible = playerInEncounterVisible;
			this.SetVisualDirty();
		}

		if (playerInDistance != m_playerInUIRange) {
			m_playerInUIRange = playerInDistance;
			if (m_playerInUIRange) {
				EnterUIRadius();
			} else {
				LeaveUIRadius();
			}
		}

		if (playerOnNode != m_playerOnNode) {
			m_playerOnNode = playerOnNode;
			if (m_playerOnNode) {
				PlayerEnterNode(m_currentPlayerInNode);
			} else {
				PlayerExitNode(m_currentPlayerInNode);
			}
		}
	}

	/// <summary>
	/// Clears the player only when it is the one that left; the range flags are then cleared and
	/// visuals marked dirty.
	/// </summary>
	private void OnTriggerExit(Collider other) {
		WorldMapPlayer worldMapPlayer = other.gameObject.GetComponent<WorldMapPlayer>();
		if (worldMapPlayer != null && m_currentPlayerInNode == worldMapPlayer) {
			m_currentPlayerInNode = null;
		}
		if (m_playerEncountersVisible) {
			m_playerEncountersVisible = false;
			this.SetVisualDirty();
		}
		if (m_playerInWarningRange) {
			m_playerInWarningRange = false;
			this.SetVisualDirty();
		}
		if (m_playerInUIRange) {
			m_playerInUIRange = false;
			this.SetVisualDirty();
		}
		if (m_playerOnNode) {
			m_playerOnNode = false;
			this.SetVisualDirty();
		}
	}

	/// <summary>
	/// Visiting can fire the blink-station event through the isVisited setter. On a waypoint the
	/// player keeps moving to the neighbour most aligned with their requested direction, and stays
	/// put if no neighbour is ahead.
	/// </summary>
	private void PlayerEnterNode(WorldMapPlayer worldMapPlayer) {
		this.isVisited = true;
		ResetNodeFSMs();
		worldMapPlayer.OnEnterNode(this);

		SetVisualDirty();

		if (this.isWaypoint) {
			Vector3 requestedMoveDir = worldMapPlayer.requestedMoveDir;
			MapNode result;
			float alignment;

			this.GetMostAlignedNodeInDir(requestedMoveDir, out result, out alignment);

			if (result != null) {
				worldMapPlayer.SetMoveTarget(result.cachedTransform.position);
			}
		}
	}

	/// <summary>
	/// Drops the node's events and restarts its FSMs, which stay off now that the player has left,
	/// before the player's interact list is rebuilt.
	/// </summary>
	private void PlayerExitNode(WorldMapPlayer worldMapPlayer) {
		this.eventsList.Clear();
		ResetNodeFSMs();
		SetVisualDirty();
		worldMapPlayer.SetNodeInteractsDirty();
	}

	/// <summary>
	/// Clears the events, then switches each FSM off and back on only when the player is on the
	/// node and no encounters remain, so a running FSM restarts.
	/// </summary>
	public void ResetNodeFSMs() {
		this.eventsList.Clear();
		foreach (PlayMakerFSM fsm in GetComponentsInChildren<PlayMakerFSM>()) {
			fsm.enabled = false;
			fsm.enabled = playerOnNode && !HasEncounters() ? true : false;
		}
	}
	#endregion

	#region Helpers
	// Should only look into forward facing nodes. We shouldn't pick a node
	// behind us.

	/// <summary>
	/// Get the best node for a given direction vector.
	/// </summary>
	public MapNode GetBestNodeInDir(Vector3 dir) {
		// for WorldMapPlayer.UpdateMove

		float tolerance = 1f;

		var controller = ReInput.controllers.GetLastActiveController();
		if (controller != null) {
			switch (controller.type) {
				case ControllerType.Keyboard:
					tolerance = Singleton<GlobalVars>.Instance.worldMapNavigationKeyboardTolerance;
					break;
				default:
					tolerance = Singleton<GlobalVars>.Instance.worldMapNavigationKeyboardTolerance;
					break;
			}
		}

		// a threshold where pressing an axis will always move the player forward.
		float alignmentThreshold = 1.0f - tolerance;
		MapNode bestNode = null;
		float bestAlignment;

		this.GetMostAlignedNodeInDir(dir, out bestNode, out bestAlignment);

		if (bestAlignment > 0.0f && bestAlignment >= alignmentThreshold) {
			return bestNode;
		}

		return null;
	}

	/// <summary>
	/// Considers only links with a positive dot product; when none is ahead, result stays null and
	/// alignment is -1. Link directions are computed in PostInit.
	/// </summary>
	public void GetMostAlignedNodeInDir(Vector3 dir, out MapNode result, out float alignment) {
		result = null;
		float bestAlignment = -1.0f;

		// find the neighbor most in the direction
		foreach (var nodeInfo in this.nodeLinks) {
			float alignmentTest = Vector3.Dot(nodeInfo.dir, dir);

			if (alignmentTest > 0.0f && alignmentTest > bestAlignment) {
				result = nodeInfo.node;
				bestAlignment = alignmentTest;
			}
		}

		alignment = bestAlignment;
	}
	#endregion

	/// <summary>
	/// Orders by GameObject name; a null other sorts before this node.
	/// </summary>
	public int CompareTo(MapNode other) {
		if (other == null) {
			return 1;
		}

		return this.gameObject.name.CompareTo(other.gameObject.name);
	}

	#region Save
	/// <summary>
	/// Field order: active, visited, region tag count and tags, encounter count and encounters,
	/// blink lock, then each interactable's name and state. Read must consume the same order.
	/// </summary>
	public void Write(SaveFileWriter sfw) {
		sfw.WriteBool(m_isActive);
		sfw.WriteBool(m_isVisited);

		sfw.WriteInt(regionTags.Count);
		foreach (var tag in regionTags) {
			sfw.WriteString(tag);
		}

		sfw.WriteInt(m_encounters.Count);
		foreach (MapNodeEncounter encounter in m_encounters) {
			encounter.Write(sfw);
		}

		sfw.WriteBool(m_blinkStationLocked);

		sfw.WriteInt(m_interactables.Count);
		foreach(MapNodeInteractable interactable in m_interactables) {
			sfw.WriteString(interactable.name);
			interactable.Write(sfw);
		}
	}

	/// <summary>
	/// The blink lock is reset to its inspector default before loading. active and visited go
	/// through their setters, so visuals are marked dirty and the blink event may fire. Version
	/// checks decide which legacy fields exist. Saves at version 78 or later carry interactable
	/// states keyed by name.
	/// </summary>
	public void Read(SaveFileReader sfr) {
		this.m_blinkStationLocked = this.m_blinkStationStartsLocked;
		this.isActive = sfr.ReadBool();
		this.isVisited = sfr.ReadBool();

		if(sfr.version <= 47)
		{
			bool blinkStationUnlocked = sfr.ReadBool();
			if(m_blinkStation != null)
			{
				// Example: for a station that starts locked, a saved unlocked value of true gives
				// locked false; a station that starts unlocked always ends up unlocked.
				this.m_blinkStationLocked = !blinkStationUnlocked && m_blinkStationStartsLocked;
			}
		}

		int numTags = sfr.ReadInt();
		if (m_regionTags == null) {
			m_regionTags = new List<string>();
		}
		m_regionTags.Clear();
		for (int i = 0; i < numTags; ++i) {
			m_regionTags.Add(sfr.ReadString());
		}

		if(sfr.version < 78) { // pre-6.10
			// The old loot list is read only to move past it in the stream, and its contents are
			// dropped.
			var obsoleteLoot = sfr.ReadList<MapNodeLoot>();
		}

		m_encounters = sfr.ReadList<MapNodeEncounter>();

		if (sfr.version >= 48) {
			m_blinkStationLocked = sfr.ReadBool();
		}

		if(sfr.version >= 78)
		{
			int numInteractableStates = sfr.ReadInt();
			while(numInteractableStates > 0)
			{
				string interactableName = sfr.ReadString();

				bool foundInteractable = false;
				foreach(MapNodeInteractable mni in m_interactables)
				{
					if(mni.name == interactableName)
					{
						mni.Read(sfr);
						foundInteractable = true;
					}
				}
				// A state whose name matches no child is read into a temporary interactable that
				// is then destroyed, so the reader stays aligned for the next entry.
				if(!foundInteractable)
				{
					MapNodeInteractable mni = new MapNodeInteractable();
					mni.isTemp = true;
					mni.Read(sfr);
					DestroyImmediate(mni);
				}

				numInteractableStates--;
			}
		}

		// Listeners get the final blink-station state after loading.
		this.NotifyBlinkStationActiveChange();

		SetVisualDirty();
	}
	#endregion
}}

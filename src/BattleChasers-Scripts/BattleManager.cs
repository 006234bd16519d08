/*
 * Runs a battle between a LEFT hero team and a RIGHT enemy team, one wave at a time, as a
 * singleton MonoBehaviour. Init records the scene anchors and starts RequestResources. That
 * coroutine ref-counts and loads the fighter records for the current wave, then BeginBattle builds
 * both teams and their AIs, spawns the heroes and the first wave, and sets the state to Active.
 * Each frame, Update_Active checks for an end of battle or a cleared wave, sorts fighters by time
 * until they act, updates them and the team AIs, and lets at most one ready fighter perform.
 * WaveTransitionSequence swaps in the next entry of BattleParams.fights. TryEndBattle totals the
 * rewards, and the static OnBattleCompleteSequenceDone releases resources and returns play to the
 * dungeon, the world map or a scene.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

using BC;
using System.Linq;
using System.Collections;
using BCDungeon;

public class BattleManager : BehaviourSingleton<BattleManager> {
	/// <summary>
	/// Target length of m_initiativeBuffs. FillInitiativeBarBuffs tops the queue up to this count,
	/// so after each ShiftInitiativeBuffs a new random buff is appended at the back and the queue
	/// length stays at 8.
	/// </summary>
	public static int NUM_INITIATIVE_BUFFS = 8;

	public GameObject fighterPrefab;	// put in inspector
	
	[SerializeField]	//  <-- should be serialized and put in inspector !!!!
	Material m_combatSelectMaterial = null;
	/// <summary>
	/// Read-only access to the inspector-assigned selection material. It stays null if nothing was
	/// assigned in the inspector.
	/// </summary>
	public Material combatSelectMaterial {
		get { return m_combatSelectMaterial; }
	}
	
	// Set these up so that Cursor's material's _RemapInputLowHigh.y is brighter than remapOutputHighEnd [ 1.3f, 1.3f, 1.5f ]
	public Color enemySelectionColor = new Color(1.3f, 1.3f, 4.2f);
	public float enemyColorIntensity = 1.0f;

	public Color friendlySelectionColor = new Color(1.3f, 1.3f, 4.2f);
	public float friendlyColorIntensity = 1.0f;
	
	public UnityEvent onComplete;

	/// <summary>
	/// Upcoming initiative buffs, front first. The queue is empty until BeginBattle calls
	/// FillInitiativeBarBuffs, so GetNextInitiativeBuff must not be called before then, because
	/// Queue.Peek throws on an empty queue.
	/// </summary>
	Queue<InitiativeBuffInstance> m_initiativeBuffs = new Queue<InitiativeBuffInstance> ();
	
	/// <summary>
	/// Loading is set by Init. Active is set after BeginBattle and after each new wave spawns.
	/// WaveTransition lasts for the whole of WaveTransitionSequence, and Complete is set once by
	/// TryEndBattle. Update runs the full combat loop only while the state is Active.
	/// </summary>
	public enum State {
		Loading,
		Active,
		WaveTransition,
		Complete
	}
	
	/// <summary>
	/// Returns the constant false, so every isTestMode branch below takes the non-test path, and
	/// WavesRemaining depends only on the count of fights.
	/// </summary>
	bool isTestMode {
		get { return false; }
	}
	
	/// <summary>
	/// Every spawned fighter on both teams, in spawn order. SpawnFighter sets each creationIndex
	/// from this list's count, and the sort in Update_Active uses that index to break ties.
	/// BeginBattle replaces the list with a new one.
	/// </summary>
	List<CombatFighter> m_combatFighters = new List<CombatFighter> ();
	
	/// <summary>
	/// Built in BeginBattle with LEFT at index 0 and RIGHT at index 1. The loops that scan teams
	/// visit heroes first because of this order, and GetTeam and the other lookups throw while the
	/// array is still null.
	/// </summary>
	Team[] m_teams;
	/// <summary>
	/// One TeamAI for each AI-controlled team. Update_Active updates every entry once per frame,
	/// after the fighters are updated.
	/// </summary>
	List<TeamAI> m_teamAIs;
	
	/// <summary>
	/// Stays NONE until TryEndBattle records the winner. OnBattleCompleteSequenceDone reads it to
	/// choose between the victory path and the defeat path.
	/// </summary>
	Team.Faction m_winningFaction = Team.Faction.NONE;
	
	Rewired.Player playerInput { get; set; }
	
	public State state { get; private set; }
	public Team.Faction winningFaction { get { return m_winningFaction; } }
	
	/// <summary>
	/// Set to true in RequestResources and only ever cleared by UpdateCanFlee. Once any enemy in
	/// any wave forbids fleeing, the flag stays false for the rest of the battle.
	/// </summary>
	public bool canHeroesFlee { get; private set; }
	
	/// <summary>
	/// Set by the heroFled event, and reset in OnEnable and in Clear. When it is set, Update_Active
	/// ends the battle with RIGHT as the winner, and OnBattleCompleteSequenceDone records the
	/// result as a flee.
	/// </summary>
	public bool endedInFlee { get; private set; }
	
	List<CombatSpawnGroup> m_spawnGroups = new List<CombatSpawnGroup> ();
	/// <summary>
	/// Records whose resources are currently ref-counted. Each entry received one AddRefResources
	/// and one AddRefCombatResources call. Every path that releases these records clears the list
	/// afterwards, so each record is released exactly once.
	/// </summary>
	List<FighterRecord> spawnedFighterRecords { get; set; }
	/// <summary>
	/// Set when RequestResources add-refs the inventory's combat resources. Clear and
	/// OnBattleCompleteSequenceDone release those resources only while this flag is set, and then
	/// reset it.
	/// </summary>
	bool m_loadedInventory;
	
	/// <summary>
	/// Index into BattleParams.fights for the wave currently in play. ReplaceWaves sets it to -1,
	/// and WaveTransitionSequence increments it after cleaning up each wave.
	/// </summary>
	int currentWaveNumber { get; set; }
	/// <summary>
	/// Incremented once per wave transition and once more in TryEndBattle. For example, a
	/// three-wave victory counts two transitions plus the final end, giving 3.
	/// </summary>
	public int wavesDefeated { get; private set; }
	/// <summary>
	/// Adds Time.timeScale on each active frame while cooldowns are running, so it counts frames
	/// weighted by time scale rather than seconds. For example, 60 frames at a time scale of 0.5
	/// add 30.
	/// </summary>
	public float combatTimePassed { get; private set; }
	
	/// <summary>
	/// True while LoadNextUnloadLastWave is waiting on the ResourceSystem. WaveTransitionSequence
	/// polls this flag before it spawns the next wave.
	/// </summary>
	public bool isLoading { get; private set; }

	bool m_GodMode;

	public bool godMode {
		get { return m_GodMode; }
	}

	public bool usingCustomCamera {
		get { return m_usingCustomCamera; }
		set { m_usingCustomCamera = value; }
	}

	/// <summary>
	/// While this is true, Update_Active returns at once, which freezes fighter updates, AI, wave
	/// checks and end-of-battle checks. Update_Inactive is not affected by this flag.
	/// </summary>
	public bool isCombatSuppressed { get; private set; }
	
	/// <summary>
	/// This and the two positions below are read once in Init from scene objects found by name.
	/// </summary>
	public Vector3 worldCenterApproachPos {
		get; private set;
	}
	
	public Vector3 leftTeamApproachPos {
		get; private set;
	}
	
	public Vector3 rightTeamApproachPos {
		get; private set;
	}
	
	/// <summary>
	/// Static, so the localized string is created only once across all BattleManager instances, the
	/// first time Awake runs.
	/// </summary>
	static LocString waveCompleteLocStr { get; set; }
	/// <summary>
	/// The text shown by the next wave-complete banner. Other code can overwrite it.
	/// WaveTransitionSequence shows it and then resets it to the localized default.
	/// </summary>
	public string waveCompleteText { get; set; }
	
	/// <summary>
	/// The enemy spawn group for the current wave, or null between waves. SpawnEnemyOnCorpse checks
	/// it for null. ReplaceFighter, FindEmptyEnemySpawnPoint and SpawnAdditionalEnemyFighter index
	/// into it directly, so they need a wave to be spawned.
	/// </summary>
	CombatSpawnGroup currentEnemySpawnGroup { get; set; }
	
	bool m_usingCustomCamera;
	/// <summary>
	/// Update copies the negation of this flag into enabled on every current CombatEventParams each
	/// frame.
	/// </summary>
	bool m_suppressCombatEvents;

	/// <summary>
	/// Created in Init as BattleArenaXPCalculator when the battle arena is active, and as the base
	/// AwardXPCalculator otherwise. Enemy kills are reported to it in OnCombatFighterDied.
	/// </summary>
	public AwardXPCalculator awardXpCalculator { get; private set; }
	/// <summary>
	/// Scratch list that is refilled and re-sorted each active frame, so a new list is not
	/// allocated every frame. After sorting, it holds the order in which fighters update and claim
	/// a turn.
	/// </summary>
	List<CombatFighter> fightersToUpdate = new List<CombatFighter> ();

	bool m_shouldUpdateCooldowns;
	/// <summary>
	/// The getter only re-checks the flag while it is true, so within a frame it can drop to false
	/// but never rise again. Update_Active calls UpdateShouldUpdateCooldowns at the end of each
	/// frame to recompute it from scratch.
	/// </summary>
	public bool shouldUpdateCooldowns {
		get {
			if ( m_shouldUpdateCooldowns ) {
				UpdateShouldUpdateCooldowns ();
			}
			return m_shouldUpdateCooldowns;
		}
	}

	/// <summary>
	/// Combat event objects instantiated for the current wave in SpawnNextWave. CleanupWave
	/// destroys them and clears the list.
	/// </summary>
	public List<CombatEventParams> currentCombatEvents { get; private set; }

	/// <summary>
	/// Starts from true and returns false at the first living fighter that is in its intro, ready,
	/// ready to perform, performing, in impact or reviving. Dead fighters never block the cooldown.
	/// </summary>
	void UpdateShouldUpdateCooldowns () {
		m_shouldUpdateCooldowns = true;
		foreach ( Team team in m_teams ) {
			foreach ( CombatFighter fighter in team.fighters ) {
				if ( fighter.IsAlive () ) {
					if ( fighter.IsPlayingIntro () || fighter.IsReady () || fighter.IsReadyToPerform () || 
						fighter.IsPerformingAction () || fighter.IsPlayingImpact () || fighter.IsPlayingRevive ()) {
						m_shouldUpdateCooldowns = false;
						return;
					}
				}
			}
		}
	}
	
	public bool suppressCombatEvents {
		get { return m_suppressCombatEvents; }
		set { m_suppressCombatEvents = value; }
	}
	
	/// <summary>
	/// Uses the same scan as UpdateShouldUpdateCooldowns but does not treat IsReady as blocking. A
	/// ready fighter can therefore be handed out while others are merely ready, but not while
	/// anyone is performing, waiting to perform, in an intro, in impact or reviving.
	/// </summary>
	public bool ShouldReadyFighterAct () {
		foreach ( Team team in m_teams ) {
			foreach ( CombatFighter fighter in team.fighters ) {
				if ( fighter.IsAlive () ) {
					if ( fighter.IsPlayingIntro () || fighter.IsReadyToPerform () || 
						fighter.IsPerformingAction () || fighter.IsPlayingImpact () || fighter.IsPlayingRevive() ) {
						return false;
					}
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Picks one random spawn group of the faction and builds one random record per spawn, matched
	/// by body type. If the faction has no spawn group, indexing the empty list throws.
	/// </summary>
	List<FighterRecord> RandomFighterList (Team.Faction faction) {
		List<CombatSpawnGroup> factionSpawnGroups = m_spawnGroups.Where ( (CombatSpawnGroup sg) => sg.faction == faction ).ToList ();
		CombatSpawnGroup spawnGroup = factionSpawnGroups [ UnityEngine.Random.Range (0, factionSpawnGroups.Count) ];
		
		List<FighterRecord> list = new List<FighterRecord> ();
		foreach ( CombatSpawn sp in spawnGroup.spawns ) {
			list.Add (RandomFighterRecord (faction, sp.bodyType));
		}
		return list;
	}
	
	FighterRecord RandomFighterRecord (Team.Faction faction, FighterRecord.BodyType bodyType) {
		// Candidates are records with no faction or with the requested faction, and the body type
		// must match exactly.
		List<FighterRecord> validFighters = BaseRecord<FighterRecord>.All.Where ( (FighterRecord f) => ( f.faction == Team.Faction.NONE || f.faction == faction ) && f.bodyType == bodyType).ToList ();
		if ( validFighters.Count == 0 ) {
			throw new System.Exception ( string.Format ("Can't find random fighter in faction {0} with bodyType {1}", faction.ToString(), bodyType.ToString() ) );
		}
		return validFighters [ UnityEngine.Random.Range (0, validFighters.Count) ];
	}
	
	public List<CombatFighter> GetFighters () {
		return m_combatFighters;
	}
	
	/// <summary>
	/// Linear search by record id. If two fighters share an id, the one spawned first is returned.
	/// Returns null when nothing matches.
	/// </summary>
	public CombatFighter GetFighterById ( string id ) {
		foreach (CombatFighter f in m_combatFighters) {
			if ( f.record.id == id) {
				return f;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Picks uniformly among living fighters on both teams, leaving out the excluded one. Returns
	/// null when there are no candidates.
	/// </summary>
	public CombatFighter GetRandomLivingFighter (CombatFighter exclude = null) {
		List<CombatFighter> candidates = new List<CombatFighter> ();
		foreach ( Team t in m_teams ) {
			foreach ( CombatFighter f in t.fighters ) {
				if ( f.IsAlive () && f != exclude ) {
					candidates.Add (f);
				}
			}
		}
		if ( candidates.Count > 0 ) {
			return candidates [ UnityEngine.Random.Range (0, candidates.Count) ];
		}
		return null;
	}
	
	/// <summary>
	/// Searches m_combatFighters in spawn order. GetPerformingFighter answers the same question by
	/// scanning the teams instead.
	/// </summary>
	public CombatFighter GetCurrentPerformer () {
		return m_combatFighters.Find ( (CombatFighter x) => x.IsPerformingAction () );
	}
	
	/// <summary>
	/// Like GetRandomLivingFighter, but dead fighters are also candidates.
	/// </summary>
	public CombatFighter GetRandomFighter (CombatFighter exclude = null) {
		List<CombatFighter> candidates = new List<CombatFighter> ();
		foreach ( Team t in m_teams ) {
			foreach ( CombatFighter f in t.fighters ) {
				if ( f != exclude ) {
					candidates.Add (f);
				}
			}
		}
		if ( candidates.Count > 0 ) {
			return candidates [ UnityEngine.Random.Range (0, candidates.Count) ];
		}
		return null;
	}
	
	public CombatFighter GetCombatFighterForFighterStats (FighterStats fs) {
		return m_combatFighters.Find ( (CombatFighter x) => x.stats == fs );
	}
	
	/// <summary>
	/// Returns the first team with the given faction, or null if there is none.
	/// </summary>
	public Team GetTeam (Team.Faction faction) {
		foreach ( Team t in m_teams ) {
			if ( t.faction == faction ) {
				return t;
			}	
		}
		return null;
	}
	
	/// <summary>
	/// Matches by team identity, so a team under player control has no TeamAI and this returns null
	/// for its fighters.
	/// </summary>
	public TeamAI GetTeamAI (CombatFighter combatFighter) {
		foreach ( TeamAI team in m_teamAIs ) {
			if ( team.team == combatFighter.team ) {
				return team;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first team whose faction differs. With the usual two teams this is the other
	/// team. Passing NONE returns LEFT, because LEFT comes first in m_teams.
	/// </summary>
	public Team GetOpposingTeam (Team.Faction faction) {
		foreach ( Team t in m_teams ) {
			if ( t.faction != faction ) {
				return t;
			}	
		}
		return null;
	}
	
	
	/// <summary>
	/// Counts enemy ids in the current fight, dead ones included. Returns 0 when the wave index is
	/// out of range, for example -1 after ReplaceWaves.
	/// </summary>
	public int NumberEnemiesInCurrentWave () {
		if ( Singleton<BattleParams>.Instance.fights == null ||
		    currentWaveNumber >= Singleton<BattleParams>.Instance.fights.Count || currentWaveNumber < 0) {
			return 0;
		}
		return Singleton<BattleParams>.Instance.fights [ currentWaveNumber ].enemyFighterIDs.Count;
	}
	
	/// <summary>
	/// Counts only living enemies in the current fight that carry the tag. Returns 0 when the wave
	/// index is out of range.
	/// </summary>
	public int NumberEnemiesWithBuffWithTag ( string tag ) {
		if ( Singleton<BattleParams>.Instance.fights == null ||
		    currentWaveNumber >= Singleton<BattleParams>.Instance.fights.Count || currentWaveNumber < 0) {
			return 0;
		}
		int count = 0;
		foreach ( FighterStats fighterStats in Singleton<BattleParams>.Instance.fights [ currentWaveNumber ].enemyFighterStats ) {
			if ( fighterStats.IsAlive() && fighterStats.HasBuffWithTag ( tag ) ) {
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Counts dead teammates of cf, leaving out cf itself.
	/// </summary>
	public int NumberDeadAllies ( CombatFighter cf ) {
		int count = 0;
		foreach ( CombatFighter ally in cf.team.fighters ) {
			if ( ally != cf && !ally.IsAlive () ) {
				count ++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Counts dead enemy stats across every fight in BattleParams, not only the current wave.
	/// </summary>
	public int NumberDeadEnemies () {
		if ( Singleton<BattleParams>.Instance.fights == null || Singleton<BattleParams>.Instance.fights.Count == 0 ) {
			return 0;
		}
		int count = 0;
		foreach ( FightParams fp in Singleton<BattleParams>.Instance.fights ) {
			foreach ( FighterStats fs in fp.enemyFighterStats ) {
				if ( ! fs.IsAlive () ) {
					count++;
				}
			}
		}
		return count;
	}
	
	/// <summary>
	/// Returns null when there are no fights or when the wave index is negative.
	/// </summary>
	public FightParams GetCurrentFight () {
		if ( Singleton<BattleParams>.Instance.fights == null || 
		    Singleton<BattleParams>.Instance.fights.Count == 0 || currentWaveNumber < 0) {
			return null;
		}
		return Singleton<BattleParams>.Instance.fights [currentWaveNumber];
	}
	
	/// <summary>
	/// Returns null while any fighter blocks, as ShouldReadyFighterAct decides. Otherwise it
	/// returns the first ready fighter in team order, so a ready hero is chosen before a ready
	/// enemy.
	/// </summary>
	public CombatFighter GetReadyFighter () {
		if ( !ShouldReadyFighterAct () ) {
			return null;
		}
		
		foreach ( Team t in m_teams ) {
			foreach ( CombatFighter f in t.fighters ) {
				if ( f.IsReady () ) {
					return f;
				}
			}
		}
		return null;
	}
	
	public CombatFighter GetPerformingFighter () {
		foreach ( Team t in m_teams ) {
			foreach ( CombatFighter f in t.fighters ) {
				if ( f.IsPerformingAction () ) {
					return f;
				}
			}
		}
		return null;
	}
	
	public bool HasAllyCorpse ( CombatFighter cf ) {	
		foreach ( CombatFighter f in cf.team.fighters ) {
			if ( f != cf && !f.IsAlive () ) {
				return true;
			}
		}
		return false;
	}
	
	public bool HasLivingAlly ( CombatFighter cf ) {
		foreach ( CombatFighter f in cf.team.fighters ) {
			if ( f != cf && f.IsAlive () ) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The check that maxHealth is greater than 0 keeps the ratio from dividing by zero. For
	/// example, an ally with health 40 and maxHealth 100 has a ratio of 0.4, so this returns true.
	/// </summary>
	public bool HasHalfDeadAlly ( CombatFighter cf ) {
		foreach ( CombatFighter f in cf.team.fighters ) {
			if ( f != cf && f.IsAlive () && f.stats.maxHealth > 0) {
				float healthRatio = f.stats.health / f.stats.maxHealth;
				if ( healthRatio < 0.5f ) {
					return true;
				}
			}
		}
		return false;
	}
	

	/// <summary>
	/// Returns false when no wave is spawned or no RIGHT fighter is dead. Otherwise the first dead
	/// enemy in team order is replaced in place at its spawn point.
	/// </summary>
	public bool SpawnEnemyOnCorpse ( FighterRecord fighterRecord, int level, bool deathFadeCorpse ) {
		if ( currentEnemySpawnGroup == null ) {
			return false;
		}
		Team enemyTeam = GetTeam (Team.Faction.RIGHT);
		CombatFighter deadFighter = null;
		
		
		for ( int i = 0; i < enemyTeam.fighters.Count; i ++ ) {
			CombatFighter f = enemyTeam.fighters [i];
			if ( ! f.IsAlive () ) {
				deadFighter = f;
				break;
			}
		}
		
		if ( deadFighter == null ) {
			return false;
		}
		
		ReplaceFighter ( deadFighter, fighterRecord, level, true, deathFadeCorpse );
		return true;
	}
	
	/// <summary>
	/// Unhooks the old fighter's UI before the new fighter is spawned. The new fighter always joins
	/// the RIGHT team at the old spawnPointIndex and uses the emerge intro. The old fighter is then
	/// removed from its team and from m_combatFighters, and the initiative bar is told to refresh.
	/// </summary>
	public void ReplaceFighter ( CombatFighter oldFighter, FighterRecord newFighterRecord, int level, bool destroyOldFighter, bool deathFadeOldFighter = false ) {
		oldFighter.ui.SetFighter (null);
		oldFighter.ui = null;
		
		FighterStats newStats = new FighterStats ( newFighterRecord, level );
		CombatSpawn newSpawn = currentEnemySpawnGroup.spawns [ oldFighter.spawnPointIndex ];
		CombatFighter newFighter = SpawnFighter ( newStats, newSpawn, oldFighter.spawnPointIndex, Team.Faction.RIGHT, true );
		
		oldFighter.team.Remove ( oldFighter );
		m_combatFighters.Remove ( oldFighter );

		Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatForceInitiativeBarUpdate");
		
		// A death fade leaves the corpse visible and destroys it after 2 seconds. Without a fade
		// it is hidden and destroyed at once. If both flags are false, the old GameObject is left
		// in the scene.
		if ( deathFadeOldFighter ) {
			oldFighter.DoDeathFade ();
			Destroy ( oldFighter.gameObject, 2.0f );
		} else if ( destroyOldFighter ) {
			oldFighter.gameObject.SetActive (false);
			Destroy ( oldFighter.gameObject ); // get bar off screen
		}
	}
	
	/// <summary>
	/// Collects spawn indices whose body type matches, then removes every index held by a RIGHT
	/// fighter, dead ones included. For example, spawns [Small, Large, Small] with a fighter at
	/// index 0 leave {2} for a Small record. forceSpawnPointIndex is 1-based, so a value of 3 picks
	/// index 2 if it is free. Otherwise the lowest free index is returned, or -1 when none is free.
	/// </summary>
	int FindEmptyEnemySpawnPoint (FighterRecord fighterRecord) {
		List<int> candidates = new List<int>();
		for ( int i = 0; i < currentEnemySpawnGroup.spawns.Count; i++ ) {
			if ( currentEnemySpawnGroup.spawns[i].bodyType == fighterRecord.bodyType ) {
				candidates.Add (i);
			}			
		}
		foreach ( CombatFighter f in GetTeam ( Team.Faction.RIGHT ).fighters ) {
			candidates.Remove (f.spawnPointIndex);
		}
		if ( candidates.Count > 0 ) {
			if ( fighterRecord.forceSpawnPointIndex > 0 && candidates.Contains ( fighterRecord.forceSpawnPointIndex - 1 ) ) {
				return fighterRecord.forceSpawnPointIndex - 1;
			}
			return candidates [ 0];
		}
		return -1;
	}
	
	/// <summary>
	/// Throws when no free spawn of the record's body type exists. Otherwise the fighter spawns
	/// with the emerge intro and the initiative bar is told to refresh.
	/// </summary>
	public void SpawnAdditionalEnemyFighter ( FighterRecord fighterRecord, int level ) {
		int newSpawnPointIndex = FindEmptyEnemySpawnPoint (fighterRecord);
		if ( newSpawnPointIndex < 0 ) {
			throw new System.Exception (
				string.Format ("Can't spawn a new fighter of type {0}; no valid spawns empty.", fighterRecord.id )
			);
		}
		
		FighterStats newStats = new FighterStats ( fighterRecord, level );
		CombatSpawn newSpawn = currentEnemySpawnGroup.spawns [ newSpawnPointIndex ];
		CombatFighter newFighter = SpawnFighter ( newStats, newSpawn, newSpawnPointIndex, Team.Faction.RIGHT, true );
		
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatForceInitiativeBarUpdate");
	}
	
	CombatFighter SpawnFighter ( FighterStats fighterStats, CombatSpawn spawn, int spawnPointIndex, Team.Faction faction, bool forceEmergeIntro ) {
		// The fighter is parented under the manager and placed at the spawn's position and
		// rotation.
		GameObject fighterGO = GameObject.Instantiate (fighterPrefab, spawn.gameObject.transform.position, spawn.gameObject.transform.rotation, transform) as GameObject;
		CombatFighter cf = fighterGO.GetComponent<CombatFighter> ();
		// The fighter joins its team before SetInfo and Reset run.
		GetTeam(faction).Add (cf);
		cf.SetInfo ( fighterStats );
		cf.Reset ();
		
		cf.onTheRight = (faction == Team.Faction.RIGHT);
		// In the first wave, the initial recover time is the record's base recovery time plus a
		// random offset. Later waves get only the random offset. For example, with a base of 3 and
		// a range of 2, the first wave waits between 3 and 5, and later waves wait between 0 and
		// 2.
		if ( currentWaveNumber > 0 ) {
			cf.initialRecoverTime = UnityEngine.Random.Range (0.0f, (float)Singleton<GlobalVars>.Instance.combatInitialRecoverTimeRange);
		} else {
			cf.initialRecoverTime = (float)cf.stats.record.baseRecoveryTime + UnityEngine.Random.Range (0.0f, (float)Singleton<GlobalVars>.Instance.combatInitialRecoverTimeRange); // add random offset to emerge
		}
		cf.spawnPointName = spawn.gameObject.name;
		cf.spawnPointIndex = spawnPointIndex;
		// Equals the list count before the Add below. Update_Active uses it as the tiebreaker when
		// two fighters have the same time until they act.
		cf.creationIndex = m_combatFighters.Count;
		
		cf.forceEmergeIntro = forceEmergeIntro;

		m_combatFighters.Add (cf);
		GenericContainer data = new GenericContainer ();
		data.Set<CombatFighter> ("combatFighter", cf);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent ("combatFighterAdded", data);

		return cf;
	}

	/// <summary>
	/// Returns early when the application chooses to skip this object. The records list is created
	/// here because RequestResources clears it before use.
	/// </summary>
	void Awake(){
		if( BattleChasersApplication.Instance.EarlyOutFromAwake(this.gameObject) )
			return;

		if ( BattleManager.waveCompleteLocStr == null ) {
			BattleManager.waveCompleteLocStr = new LocString ( "Global/waveComplete" );
		}
		
		waveCompleteText = (string)BattleManager.waveCompleteLocStr;
		RegisterSingletonInstance (this);

		spawnedFighterRecords = new List<FighterRecord> ();
	}

	/// <summary>
	/// The same five listeners are removed in OnDestroy.
	/// </summary>
	void Start () {

		Singleton<SimpleEventSystem>.Instance.RegisterEventListener ("combatFighterDied", OnCombatFighterDied);
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener ("heroFled", OnHeroFled);
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener ("enemyFled", OnEnemyFled);
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener ("onPerformAbility", OnAbilityPerformed);
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener ("combatWaveAdded", OnCombatWaveAdded);
	}

	/// <summary>
	/// Entry point for a battle. It autosaves first if GlobalVars asks for it or if the encounter
	/// is a boss. It then finds the spawn root and the three named approach nodes, resets combat
	/// bonuses and starts the load coroutine.
	/// </summary>
	public void Init () {
		Singleton<GameState>.Instance.currentGameMode = GameState.CurrentGameMode.Combat;
		
		state = State.Loading;

		Singleton<BattleParams>.Instance.result = BattleParams.Result.None;

		if ( Singleton<GlobalVars>.Instance.saveBeforeCombat || Singleton<BattleParams>.Instance.encounterType == EEncounterType.Boss ) {
			Singleton<GameState>.Instance.Autosave (false);
		}

		playerInput = Rewired.ReInput.players.GetPlayer (Singleton<GlobalVars>.Instance.currentPlayerId);			

		// Each Init call appends the spawn groups under the object named Spawns.
		m_spawnGroups.AddRange ( GameObject.Find ("Spawns").GetComponentsInChildren <CombatSpawnGroup>() );
		rightTeamApproachPos = GameObject.Find ("Node_Loc_Right_Center").transform.position;
		leftTeamApproachPos = GameObject.Find ("Node_Loc_Left_Center").transform.position;
		worldCenterApproachPos = GameObject.Find ("Node_Loc_World_Center").transform.position;

		currentCombatEvents = new List<CombatEventParams>();
		awardXpCalculator = BattleArenaManager.Instance.IsActive() ? new BattleArenaXPCalculator() : new AwardXPCalculator();
		Singleton<CombatBonusManager>.Instance.Reset ();
		StartCoroutine ( RequestResources () );
	}

	/// <summary>
	/// Pauses slow-motion time while the add-refs, flee check, wave load and BeginBattle run. It
	/// then hides any loading screen and unpauses. battleManagerReady is sent one frame after play
	/// resumes.
	/// </summary>
	IEnumerator RequestResources () {
		
		spawnedFighterRecords.Clear ();
		Singleton<Slomo>.Instance.SetPaused (true);

		Singleton<GameState>.Instance.inventory.AddRefCombatResources ();
		m_loadedInventory = true;
		canHeroesFlee = true;
		UpdateCanFlee ();
		wavesDefeated = 0;
		currentWaveNumber = 0;
		awardXpCalculator.Clear ();
		
		currentWaveNumber = 0;	// start at 0
		yield return LoadNextUnloadLastWave ();
		yield return BeginBattle ();

		if ( BehaviourSingleton<LoadingScreen>.Instance.IsShown () ) {
			BehaviourSingleton<LoadingScreen>.Instance.Show (false);
			BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack (1.0f, 0);
		}
		Singleton<Slomo>.Instance.SetPaused (false);
		yield return null; // GetButtonUp to detect the X button going from down->up...so wait a frame before starting
		Singleton<SimpleEventSystem>.Instance.NotifyEvent ("battleManagerReady");
	}
	
	/// <summary>
	/// Can only clear canHeroesFlee. It scans every wave's enemies and stops at the first record
	/// that forbids fleeing.
	/// </summary>
	void UpdateCanFlee () {
		foreach ( FightParams fp in Singleton<BattleParams>.Instance.fights ) {
			if ( !canHeroesFlee ) {
				break;
			}
			foreach ( FighterStats fs in fp.enemyFighterStats ) {
				if ( ! fs.record.canHeroesFlee ) {
					canHeroesFlee = false;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Releases the records of the previous wave, then add-refs the heroes and the current wave's
	/// enemies, in that order. It then requests loads and yields one frame at a time until the
	/// ResourceSystem is done, optionally showing the asset being loaded.
	/// </summary>
	IEnumerator LoadNextUnloadLastWave () {
		foreach ( FighterRecord fr in spawnedFighterRecords ) {
			fr.ReleaseResources();
			fr.ReleaseCombatResources();
		}
		spawnedFighterRecords.Clear();
		
		foreach ( FighterRecord fr in GetFighterRecordsNeeded() ) {
			spawnedFighterRecords.Add (fr);
			fr.AddRefResources();
			fr.AddRefCombatResources();
		}
		
		isLoading = true;
		ResourceSystem.Instance.RequestLoads ();
		while ( ResourceSystem.Instance.isLoading ) {
			if ( GlobalVars.Instance.showLoadDetails) {
				string fromAb = ResourceSystem.Instance.loadingFromAssetBundle;
				string fromAsset = ResourceSystem.Instance.loadingAsset;
				
				string loadMessage;
				if ( fromAb.Blank () ) {
					loadMessage = "Combat: " + fromAsset;
				} else {
					loadMessage = "Combat: " + fromAb + " " + fromAsset;					
				}
				DebugInfoDisplay.Instance.SetCombatLoadingStatusText ( loadMessage );
			}
			yield return null;
		}

		if ( GlobalVars.Instance.showLoadDetails) {
			DebugInfoDisplay.Instance.SetCombatLoadingStatusText (string.Empty);
		}
		// Sent only after every load has finished, just before isLoading drops back to false.
		FighterCombatResourceManager.Instance.NotifyFighterResourcesJustGotLoaded ();
		isLoading = false;
	}

	/// <summary>
	/// Runs Clear before removing the listeners and deregistering, so the cleanup runs while the
	/// singleton is still registered.
	/// </summary>
	void OnDestroy () {
		Clear();
		
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener ("combatFighterDied", OnCombatFighterDied);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener ("heroFled", OnHeroFled);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener ("enemyFled", OnEnemyFled);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener ("onPerformAbility", OnAbilityPerformed);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener ("combatWaveAdded", OnCombatWaveAdded);

		DeregisterSingletonInstance (this);
	}

	/// <summary>
	/// Each time the component is enabled, a flee from an earlier battle is forgotten.
	/// </summary>
	void OnEnable () {
		endedInFlee = false;
	}
	
	/// <summary>
	/// Ends suppression, then clears the current wave. It releases the ref-counted records and the
	/// inventory resources, then destroys every fighter GameObject and empties the list.
	/// </summary>
	public void Clear () {

		EndSuppressCombat ();
		CleanupWave ();

		foreach ( FighterRecord fr in BehaviourSingleton<BattleManager>.Instance.spawnedFighterRecords ) {
			fr.ReleaseResources();
			fr.ReleaseCombatResources();
		}
		BehaviourSingleton<BattleManager>.Instance.spawnedFighterRecords.Clear();
		
		if ( m_loadedInventory ) {
			Singleton<GameState>.Instance.inventory.ReleaseCombatResources ();
			m_loadedInventory = false;
		}
		
		foreach ( CombatFighter cf in m_combatFighters ) {
			Destroy ( cf.gameObject );
		}
		m_combatFighters.Clear();
		endedInFlee = false;
	}

	/// <summary>
	/// The first record with a non-empty spawnPointOverride decides the group by name, whatever
	/// faction is asked for, and a missing name throws. Without an override, the first group of the
	/// faction whose Matches accepts the stats is used. If no group matches, it throws with the
	/// list of record ids.
	/// </summary>
	CombatSpawnGroup FindSpawnGroup(List<FighterStats> fighterStats, Team.Faction faction) {
		string spawnPointOverride = string.Empty;
		foreach ( FighterStats fs in fighterStats ) {
			if ( fs.record.spawnPointOverride != string.Empty ) {
				spawnPointOverride = fs.record.spawnPointOverride;
				break;
			}
		}
		if ( spawnPointOverride != string.Empty ) {
			foreach ( CombatSpawnGroup spawnGroup in m_spawnGroups ) {
				if ( spawnGroup.name == spawnPointOverride ) {
					return spawnGroup;
				}
			}
			throw new System.Exception ( string.Format ("Can't find spawn group that matches spawnPointOverride: {0}", spawnPointOverride ) );
		}
		
		foreach ( CombatSpawnGroup spawnGroup in m_spawnGroups ) {
			if ( spawnGroup.faction == faction && spawnGroup.Matches ( fighterStats )) {
				return spawnGroup;
			}
		}
		
		
		throw new System.Exception ( string.Format ("Can't find spawn group that matches these fighter records: {0}", string.Join ( ", ", fighterStats.Select( (FighterStats x) => x.record.id ).ToArray () ) ) );
	}
	
	/// <summary>
	/// With default GlobalVars flags, LEFT is player-controlled and RIGHT is AI-controlled, so
	/// exactly one TeamAI is created. The debug flags can add a hero AI or remove the enemy AI. The
	/// heroes spawn fully before the first enemy wave does.
	/// </summary>
	IEnumerator BeginBattle (  ) {
		EndSuppressCombat ();
		
		Singleton<SimpleEventSystem>.Instance.NotifyEvent ("battleStart");
		
		m_teamAIs = new List<TeamAI> ();
		
		m_combatFighters = new List<CombatFighter>();
		m_teams = new Team[]{
			new Team(Team.Faction.LEFT, Singleton<GlobalVars>.Instance.debugAIControlHeroes ? Team.Control.AI : Team.Control.PLAYER),
			new Team(Team.Faction.RIGHT, Singleton<GlobalVars>.Instance.combatControlEnemies ? Team.Control.PLAYER : Team.Control.AI),
		};
		
		if ( Singleton<GlobalVars>.Instance.debugAIControlHeroes ) {
			m_teamAIs.Add ( new TeamAI ( GetTeam (Team.Faction.LEFT ), GetTeam (Team.Faction.RIGHT) ) );
		}
		if ( !Singleton<GlobalVars>.Instance.combatControlEnemies ) {
			m_teamAIs.Add ( new TeamAI ( GetTeam (Team.Faction.RIGHT ), GetTeam (Team.Faction.LEFT) ) );
		}
		FillInitiativeBarBuffs ();
				
		yield return StartCoroutine ( SpawnHeroes () );
		yield return StartCoroutine ( SpawnNextWave () );
	
		Singleton<SimpleEventSystem>.Instance.NotifyEvent ("battleStarted");

		state = State.Active;
	}
	
	/// <summary>
	/// Lazy iterator that yields hero records first and then the current wave's enemy records. The
	/// enemy part is empty when currentWaveNumber is out of range.
	/// </summary>
	IEnumerable<FighterRecord> GetFighterRecordsNeeded () {
		
		
		// list the FighterRecords for all heroes
		if ( isTestMode && !Singleton<GlobalVars>.Instance.combatHeroes.Blank () ) {
			foreach ( string id in Singleton<GlobalVars>.Instance.combatHeroes.Split (',') ) {
				FighterRecord fr = BaseRecord<FighterRecord>.Find ( id );
				if ( fr != null ) {
					string bankId = ( fr.id == "redMonika" ) ? "sfx_hero_monika" : "sfx_hero_" + fr.id;
					BattleChasersApplication.AddRefSoundbank ( bankId );
					yield return fr;
				} 
			}
		} else {
			foreach ( FighterRecord fr in Singleton<GameState>.Instance.GetPartyHeroRecords () ) {
				yield return fr;
			}
		}
		
		// list the FighterRecords for all enemies
		if ( isTestMode ) {
			if ( !Singleton<GlobalVars>.Instance.combatEnemies.Blank () ) {
				foreach ( string id in Singleton<GlobalVars>.Instance.combatEnemies.Split (',') ) {
					FighterRecord fr = BaseRecord<FighterRecord>.Find ( id );
					if ( fr != null ) {
						yield return fr;
					}
				}
			}
		} else {
			if ( currentWaveNumber >= 0 && currentWaveNumber < Singleton<BattleParams>.Instance.fights.Count) {
				FightParams fp = Singleton<BattleParams>.Instance.fights [currentWaveNumber];
				foreach ( FighterStats stats in fp.enemyFighterStats ) {
					yield return stats.record;
				}
			}
		}
		
	}
	
	/// <summary>
	/// Spawn i receives party hero i, each hero is woken from KO, and one frame passes per hero.
	/// The same data container is reused for each heroFighterInfo event, with its id and level
	/// overwritten each time.
	/// </summary>
	public IEnumerator SpawnHeroes () {
		List<FighterRecord> fighterRecords = new List<FighterRecord>();
		List<FighterStats> fighterStats = new List<FighterStats> ();
		
		if ( isTestMode && !Singleton<GlobalVars>.Instance.combatHeroes.Blank () ) {
			fighterRecords = new List<FighterRecord> ();
			foreach ( string id in Singleton<GlobalVars>.Instance.combatHeroes.Split (',') ) {
				FighterRecord fr = BaseRecord<FighterRecord>.Find ( id );
				if ( fr != null ) {
					fighterRecords.Add (fr);
					fighterStats.Add ( new FighterStats ( fr, Singleton<GlobalVars>.Instance.newGameStartingHeroLevel ) );
				} else {
					Debug.LogErrorFormat ( "Can't find CombatFighter with id '{0}'", id );
				}
			}
		} 
		if ( fighterStats.Count == 0 ) {
			fighterStats = Singleton<GameState>.Instance.GetPartyHeroes();
			fighterRecords = Singleton<GameState>.Instance.GetPartyHeroRecords();
		}
		
		GenericContainer data = new GenericContainer ();
		CombatSpawnGroup spawnGroup = FindSpawnGroup (fighterStats, Team.Faction.LEFT);
		for ( int i = 0; i < spawnGroup.spawns.Count; i++ ) {
			CombatFighter cf = SpawnFighter ( fighterStats[i], spawnGroup.spawns[i], i, Team.Faction.LEFT, false);
			cf.WakeUpFromKO();
			cf.stats.isInParty = true;
			data.Set<string> ("id", cf.stats.record.id);
			data.Set<int> ("level", cf.stats.level);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent ("heroFighterInfo", data);
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Starts the death fade only on dead RIGHT fighters. Living ones are left untouched.
	/// </summary>
	void DeathFadeWave () {
		Team rightFighters = GetTeam (Team.Faction.RIGHT);
		foreach ( CombatFighter f in rightFighters.fighters ) {
			if ( !f.IsAlive () ) {
				f.DoDeathFade ();
			}
		}
	}
	
	/// <summary>
	/// Reports the wave with the count of every RIGHT fighter, dead or alive. It then removes those
	/// fighters from m_combatFighters and empties the team without destroying their GameObjects,
	/// and finally clears dialogue lines and destroys the wave's combat events.
	/// </summary>
	void CleanupWave () {
		currentEnemySpawnGroup = null;
		Team rightFighters = GetTeam (Team.Faction.RIGHT);
		GenericContainer data = new GenericContainer();
		data.Set<int>("waveNumber", currentWaveNumber);
		data.Set<int>("numEnemiesCleared", rightFighters.fighters.Count);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatWaveCleared", data);

		foreach ( CombatFighter f in rightFighters.fighters ) {
			m_combatFighters.Remove (f);
		}
		rightFighters.Clear();

		// Destroy tutorial prefabs
		if ( CombatDialogueManager.Exists ) {
			CombatDialogueManager.Instance.ClearAllLines();
		}
		foreach (CombatEventParams cep in currentCombatEvents) {
			Destroy(cep.gameObject);
		}
		currentCombatEvents.Clear();
	}
	
	/// <summary>
	/// Replaces all remaining waves. The index is set to -1 because WaveTransitionSequence
	/// increments it before spawning, so the next wave spawned is index 0 of the new list.
	/// </summary>
	public void ReplaceWaves ( List<FightParams> newFightParams ) {
		currentWaveNumber = -1;
		Singleton<BattleParams>.Instance.fights.Clear();
		Singleton<BattleParams>.Instance.fights.AddRange ( newFightParams );
		UpdateCanFlee ();
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatWavesReset");		
	}
	
	/// <summary>
	/// Copies the current enemies, with the same stats objects, into a new wave appended at the
	/// end, then empties the current fight. A transition without the wave-complete banner follows,
	/// so the retreating enemies are fought again later.
	/// </summary>
	public void WaveRetreat () {
		FightParams newParams = new FightParams ();
		foreach ( FighterStats fs in GetCurrentFight().enemyFighterStats ) {
			newParams.enemyFighterIDs.Add ( fs.record.id );
			newParams.enemyFighterStats.Add ( fs );
		}
		Singleton<BattleParams>.Instance.fights.Add (newParams);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent ("combatWaveAdded");
		
		GetCurrentFight().enemyFighterIDs.Clear();
		GetCurrentFight().enemyFighterStats.Clear();
		StartCoroutine ( WaveTransitionSequence ( false ) );
	}
	
	/// <summary>
	/// A newly added wave may contain an enemy that forbids fleeing.
	/// </summary>
	void OnCombatWaveAdded ( GenericContainer data ) {
		UpdateCanFlee ();
	}
	
	/// <summary>
	/// For example, with 3 fights, wave index 1 gives 2 &lt; 3, so waves remain. Wave index 2 gives
	/// 3 &lt; 3, so the battle ends.
	/// </summary>
	bool WavesRemaining () {
		return ( !isTestMode && currentWaveNumber + 1 < Singleton<BattleParams>.Instance.fights.Count() ); 
	}

	public int GetNumWaves ()
	{
		return Singleton<BattleParams>.Instance.fights.Count ();
	}
	
	/// <summary>
	/// Spawns the current fight's enemies and ends early if the index is past the last fight. It
	/// also updates the bestiary statistics, emits the spawn and fighter info events, and then
	/// instantiates the wave's combat event prefabs, one per frame.
	/// </summary>
	IEnumerator SpawnNextWave () {
		currentEnemySpawnGroup = null;
		List<FighterStats> fighterStats = new List<FighterStats> ();
		FightParams fightParams = null;
		
		if ( isTestMode && currentWaveNumber == 0 ) {
			List<FighterRecord> fighterRecords = new List<FighterRecord>();
			
			if ( currentWaveNumber > 0 ) {
				yield break;
			}
			fighterStats = new List<FighterStats> ();
			
			
			if ( !Singleton<GlobalVars>.Instance.combatEnemies.Blank () ) {
				fighterRecords = new List<FighterRecord>();
				foreach ( string id in Singleton<GlobalVars>.Instance.combatEnemies.Split (',') ) {
					FighterRecord fr = BaseRecord<FighterRecord>.Find ( id );
					if ( fr != null ) {
						fighterRecords.Add (fr);
					} else {
						Debug.LogErrorFormat ( "Can't find CombatFighter with id '{0}'", id );
					}
				}
			} else {
				fighterRecords = RandomFighterList (Team.Faction.RIGHT);
			}
			int level = 1;
			
			if ( Singleton<GlobalVars>.Instance.useHeroLevelAsEnemyLevel && 	Singleton<GameState>.Instance.GetPartyHeroes ().Count > 0 ) {
				int minLevel = int.MaxValue;
				foreach ( FighterStats fs in Singleton<GameState>.Instance.GetPartyHeroes () ) {
					minLevel = System.Math.Min ( fs.level, minLevel );
				}
				level = minLevel;
			}

			FightParams testFight = new FightParams();
			foreach ( FighterRecord fr in fighterRecords ) {
				testFight.enemyFighterIDs.Add (fr.id);
				testFight.enemyFighterStats.Add ( new FighterStats ( fr, level ) );
			}
			Singleton<BattleParams>.Instance.fights.Add (testFight);
		} 
		
		if ( currentWaveNumber >= Singleton<BattleParams>.Instance.fights.Count ) {
			yield break;
		}
		fightParams = Singleton<BattleParams>.Instance.fights[currentWaveNumber];
		fighterStats = fightParams.enemyFighterStats;
				
		foreach ( FighterStats fs in fighterStats ) {
			Debug.LogFormat ( "ENEMY: {0} ({1})", fs.record.id, fs.record.name);
		}

		currentEnemySpawnGroup = FindSpawnGroup ( fighterStats, Team.Faction.RIGHT );
		// Spawns as many enemies as the smaller of the spawn count and the stats count.
		for ( int i = 0; i < currentEnemySpawnGroup.spawns.Count; i++ ) {
			if ( fighterStats.Count <= i ) {
				break;
			}
			
			// Each enemy takes the first free spawn of its body type rather than spawn i. If none
			// is free, the -1 returned makes the indexing below throw.
			int spawnIndex = FindEmptyEnemySpawnPoint ( fighterStats[i].record );
			// Enemies emerge in the arena and in every wave after the first.
			bool shouldEmerge = BattleArenaManager.Instance.IsActive() || currentWaveNumber > 0;
			CombatFighter cf = SpawnFighter ( fighterStats[i], currentEnemySpawnGroup.spawns[spawnIndex], spawnIndex, Team.Faction.RIGHT, shouldEmerge );
			cf.stats.isInParty = true; // enemies can use inventory items in-combat, too.
			// An enemy never enters the fight with less than 1 health.
			cf.stats.health = Mathf.Max ( 1.0f, cf.stats.health);
			
			if ( !cf.record.excludeFromBestiary ) {
				if ( !cf.record.HasBeastBeenSeen ( ) ) {
					Singleton<GameState>.Instance.IncreaseGameplayStat ( "uniqueMonsterSeen", 1 );
				}
				if ( DungeonMaster.Instance.isInMajorDungeon ) {
					string dungeonId = DungeonMaster.Instance.currentDungeon.dungeonId;
					if ( !cf.record.HasBeastBeenSeenInDungeon ( dungeonId ) ) {
						Singleton<GameState>.Instance.IncreaseGameplayStat ( "uniqueMonsterSeen", dungeonId, 1 );
					}
					Singleton<GameState>.Instance.IncreaseGameplayStat ( "monsterSeen", dungeonId, cf.record.id, 1 );
				}
				Singleton<GameState>.Instance.IncreaseGameplayStat ( "monsterSeen", cf.record.id, 1 );
				Singleton<GameState>.Instance.IncreaseGameplayStat ( "monsterSeen", 1 );
			}
		}

		GenericContainer data = new GenericContainer();
		data.Set<int>("waveNumber", currentWaveNumber);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatWaveSpawned", data);
		
		GenericContainer fighterData = new GenericContainer ();
		foreach ( FighterStats fs in fighterStats ) {
			fighterData.Set<string> ("id", fs.record.id);
			fighterData.Set<int> ("level", fs.level);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent ("heroFighterInfo", fighterData);
		}
		
		if ( fightParams != null && fightParams.combatEventPrefabs != null ) {
			foreach ( CombatEventParams prefab in fightParams.combatEventPrefabs ) {
				CombatEventParams evt = Instantiate ( prefab, this.transform ) as CombatEventParams;
				currentCombatEvents.Add(evt);
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Does nothing while any fighter is performing. Otherwise the first fighter in the sorted
	/// order that is ready to perform or ready to auto-revive takes its turn. For that fighter, an
	/// auto-revive comes before a normal action.
	/// </summary>
	void ResolveQueue ( List<CombatFighter> fightersInUpdateOrder ) {
		bool someoneIsPerforming = false;
		foreach ( CombatFighter f in fightersInUpdateOrder ) {
			someoneIsPerforming = someoneIsPerforming || f.IsPerformingAction ();
		}
		
		// only resolving if no one else is acting
		if ( !someoneIsPerforming ) {
			CombatFighter highestPriorityCombatFighter = null;
			foreach ( CombatFighter f in fightersInUpdateOrder ) {
				if ( f.IsReadyToPerform () || f.IsReadyToAutoRes() ) {
					highestPriorityCombatFighter = f;
					break;
				}
			}
			if ( highestPriorityCombatFighter != null ) {
				if ( highestPriorityCombatFighter.IsReadyToAutoRes() ) {
					highestPriorityCombatFighter.PerformAutoRes ();
				} else {
					highestPriorityCombatFighter.PerformAction ();
				}
			}
		}
	}
	
	void OnHeroFled ( GenericContainer data ) {
		endedInFlee = true;
	}
	
	/// <summary>
	/// Reports the wave complete once the fleeing fighter's team has no one left fighting.
	/// </summary>
	void OnEnemyFled ( GenericContainer data ) {
		CombatFighter cf;
		if ( data.Get<CombatFighter> ("fighter", out cf) && cf != null && !cf.team.IsStillFighting () ) {
			NotifyWaveComplete ();
		}
	}
	
	/// <summary>
	/// When an enemy dies, its XP is credited and, unless it is excluded from the bestiary, the
	/// kill statistics are raised. A PlayMaker event is then broadcast, and the wave is reported
	/// complete if no enemy is still fighting. When a hero dies, KO statistics are raised, keyed by
	/// dungeon when a current dungeon exists.
	/// </summary>
	void OnCombatFighterDied ( GenericContainer data ) {
		CombatFighter cf;
		
		if ( data.Get<CombatFighter>("fighter", out cf) && cf != null ) {
			if ( cf.team != null && cf.team.faction == Team.Faction.RIGHT ) {
				// right fighter died
				awardXpCalculator.KilledEnemy ( cf.stats );
				if ( !cf.record.excludeFromBestiary ) {
					Singleton<GameState>.Instance.IncreaseGameplayStat ( "monsterKilled" );
					foreach ( string tag in cf.record.tags ) {
						Singleton<GameState>.Instance.IncreaseGameplayStat ( "monsterKilled", "tag:" + tag );
					}
									
				
					string dungeonId = DungeonMaster.Instance.isInMajorDungeon ? DungeonMaster.Instance.currentDungeon.dungeonId : string.Empty;
									
					if ( !dungeonId.Blank () ) {
						Singleton<GameState>.Instance.IncreaseGameplayStat ( "monsterKilled", dungeonId );
						Singleton<GameState>.Instance.IncreaseGameplayStat ( "monsterKilled", dungeonId, cf.record.id );
					}
					Singleton<GameState>.Instance.IncreaseGameplayStat ( "monsterKilled", cf.record.id );
					if ( cf.record.HasTag ("boss") ) {
						Singleton<GameState>.Instance.IncreaseGameplayStat ( "bossKilled" );
						Singleton<GameState>.Instance.IncreaseGameplayStat ( "bossKilled", cf.record.id );
						if ( !dungeonId.Blank () ) {
							Singleton<GameState>.Instance.IncreaseGameplayStat ( "bossKilled", dungeonId );
							Singleton<GameState>.Instance.IncreaseGameplayStat ( "bossKilled", dungeonId, cf.record.id );
						}
					}
				}
				
	
				// notify subscribers; we use Playmaker FSMs to simplify some arbitrary behaviors
				PlayMakerFSM.BroadcastEvent (string.Format ("ENEMY_KILLED:{0}", cf.record.id));
				
				if ( !cf.team.IsStillFighting () ) {
					NotifyWaveComplete ();
				}
			} else if ( cf.team != null && cf.team.faction == Team.Faction.LEFT ) {
				// left fighter died
				Singleton<GameState>.Instance.IncreaseGameplayStat ( "heroKOs" );
				Singleton<GameState>.Instance.IncreaseGameplayStat ( "heroKOs", cf.record.id );
				string dungeonId = DungeonMaster.Instance.currentDungeon != null ? DungeonMaster.Instance.currentDungeon.dungeonId : string.Empty;
				if ( !dungeonId.Blank () ) {
					Singleton<GameState>.Instance.IncreaseGameplayStat ( "heroKOs", dungeonId );
					Singleton<GameState>.Instance.IncreaseGameplayStat ( "heroKOs", dungeonId, cf.record.id );
				}
			}
		}
	}

	void OnAbilityPerformed( GenericContainer data ) {
		AbilityInstance ai;
		CombatFighter cf;
		if ( data.Get<CombatFighter> ("fighter", out cf) && cf != null) {
			if ( data.Get<AbilityInstance>("ability", out ai)  && ai != null ) {
				Singleton<GameState>.Instance.IncreaseGameplayStat ( "abilityWitnessed", ai.record.id, cf.stats.record.id );
				PlayMakerFSM.BroadcastEvent (string.Format ("ABILITY_PERFORMED:{0}", ai.record.id));
			}
		}
	}

	public void BeginSuppressCombat () {
		isCombatSuppressed = true;
	}
	
	public void EndSuppressCombat () {
		isCombatSuppressed = false;
	}

	/// <summary>
	/// Only emits the event. The actual move to the next wave or to the end of battle comes from
	/// Update_Active polling the teams.
	/// </summary>
	void NotifyWaveComplete () {
		GenericContainer data = new GenericContainer ();
		
		data.Set<int>("waveNumber", currentWaveNumber);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent ("combatWaveComplete", data);
	}

	CombatFighter GetFighterByStats (FighterStats fs) {
		foreach ( CombatFighter f in m_combatFighters) {
			if ( f.stats == fs ) {
				return f;
			}
		}
		return null;
	}

	/// <summary>
	/// Casts a ray of up to 1000 units from the cursor. The CombatFighter is expected on the parent
	/// of the hit object's FighterVisual. Returns null on a miss.
	/// </summary>
	CombatFighter GetFighterUnderCursor () {
		Vector2 pos = GameKey.GetCursorScreenPos (playerInput);
		Ray cursorPosAsRay = Camera.main.ScreenPointToRay((Vector3)pos);
		
		RaycastHit hitInfo = new RaycastHit ();
		if ( Physics.Raycast ( cursorPosAsRay, out hitInfo, 1000 ) ) {
			GameObject go = hitInfo.collider.gameObject;
			if ( go != null ) {
				FighterVisual fv = go.GetComponentInChildren<FighterVisual> ();
				if ( fv != null ) {
					GameObject fighterParentGo = fv.transform.parent.gameObject;
					CombatFighter mousedOverFighter = fighterParentGo.GetComponent<CombatFighter>();
					if (mousedOverFighter) {
						return mousedOverFighter;
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Runs every frame in any state. Button 28 deals twice the current health. Button 30 deals the
	/// lesser of 15% of max health and half the current health, and button 31 uses 5% instead, each
	/// with a minimum of 1. For example, with max health 200 and health 40, button 30 deals 20 and
	/// button 31 deals 10. Button 33 toggles god mode.
	/// </summary>
	void HandleDebugKeys () {
		if ( GameKey.GetDebugButtonDown (playerInput, 28) ) {
			CombatFighter cf = GetFighterUnderCursor ();
			if ( cf != null && cf.IsAlive () && !cf.IsPerformingAction ()  ) {
				cf.GotHit ( null,
				           cf.stats.health * 2.0f,
				           CombatFighter.ImpactType.Heavy,
				           false, false, true, CombatFighter.DamageType.Physical, null );
			}
		}
		if ( GameKey.GetDebugButtonDown (playerInput, 30) ) {
			CombatFighter cf = GetFighterUnderCursor ();
			if ( cf != null && cf.IsAlive () && !cf.IsPerformingAction ()  ) {
				float damageAmount = Mathf.Min (cf.stats.maxHealth * 0.15f, cf.stats.health * 0.5f);
				damageAmount = Mathf.Max (damageAmount, 1.0f);
				cf.GotHit ( null,
				           damageAmount,
				           CombatFighter.ImpactType.Heavy,
				           false, false, true, CombatFighter.DamageType.Physical, null );
			}
		}
		if ( GameKey.GetDebugButtonDown (playerInput, 31) ) {
			CombatFighter cf = GetFighterUnderCursor ();
			if ( cf != null && cf.IsAlive () && !cf.IsPerformingAction ()  ) {
				float damageAmount = Mathf.Min (cf.stats.maxHealth * 0.05f, cf.stats.health * 0.5f);
				damageAmount = Mathf.Max (damageAmount, 1.0f);
				cf.GotHit ( null,
				           damageAmount,
				           CombatFighter.ImpactType.Light,
				           false, false, true, CombatFighter.DamageType.Physical, null );
			}
		}
		if ( GameKey.GetDebugButtonDown (playerInput, 33) ) {
			ToggleGodMode ();
		}
	}
	
	/// <summary>
	/// Only flips the flag and shows a notice. Other code reads the flag through godMode.
	/// </summary>
	public void ToggleGodMode () {
		m_GodMode = !m_GodMode;
		if ( m_GodMode ) {
			BehaviourSingleton<Notification>.Instance.Set ("God Mode Enabled", 2.5f);
		} else {
			BehaviourSingleton<Notification>.Instance.Set ("God Mode Disabled", 2.5f);
		}
	}
	
	/// <summary>
	/// Flips the global AI-disable flag and shows a notice of the new setting.
	/// </summary>
	public void ToggleAI () {
		Singleton<GlobalVars>.Instance.combatDisableAI = ! Singleton<GlobalVars>.Instance.combatDisableAI;
		
		if ( Singleton<GlobalVars>.Instance.combatDisableAI ) {
			BehaviourSingleton<Notification>.Instance.Set ("AI Disabled", 2.5f);
		} else {
			BehaviourSingleton<Notification>.Instance.Set ("AI Enabled", 2.5f);
		}
	}

	/// <summary>
	/// Returns the front of the queue without removing it.
	/// </summary>
	public InitiativeBuffInstance GetNextInitiativeBuff() {
		InitiativeBuffInstance ib = m_initiativeBuffs.Peek ();
		return ib;
	}

	/// <summary>
	/// Removes the front buff and refills at once, so the queue length stays at
	/// NUM_INITIATIVE_BUFFS.
	/// </summary>
	public void ShiftInitiativeBuffs() {
		m_initiativeBuffs.Dequeue ();
		FillInitiativeBarBuffs ();
	}

	void FillInitiativeBarBuffs () {
		while ( m_initiativeBuffs.Count < NUM_INITIATIVE_BUFFS ) {
			InitiativeBuffInfo info = BehaviourSingleton<InitiativeBuffInfoList>.Instance.GetRandom();
			var ib = new InitiativeBuffInstance();
			ib.info = info;
			
			m_initiativeBuffs.Enqueue( ib );
		}
	}
	
	
	public Queue<InitiativeBuffInstance> GetInitiativeBuffs() {
		return m_initiativeBuffs;
	}
	
	/// <summary>
	/// Returns the first queued buff whose slot matches. The slot is not assigned here. Returns
	/// null when nothing matches.
	/// </summary>
	public InitiativeBuffInstance GetInitiativeBuffInSlot ( int slot ) {
		foreach ( InitiativeBuffInstance ib in m_initiativeBuffs ) {
			if ( ib.slot == slot ) {
				return ib;
			}
		}
		return null;
	}

	/// <summary>
	/// Waits until every dead enemy finishes its death, or until 10 real seconds pass. It then
	/// waits 1.5 more seconds, cleans up, advances the wave and starts loading at the same time.
	/// After one second it hides the banner, waits for loading to finish, spawns the next wave and
	/// returns to Active.
	/// </summary>
	IEnumerator WaveTransitionSequence ( bool showWaveCompleteUI ) {
		state = State.WaveTransition;
		wavesDefeated ++;
		
		if ( showWaveCompleteUI ) {
			UIBehaviourSingleton<CombatUI>.Instance.ShowWaveComplete (waveCompleteText);
			AkSoundEngine.PostEvent ( "wave_complete_1", this.gameObject );
			waveCompleteText = (string)BattleManager.waveCompleteLocStr;
		}
		
		
		// deathfade all dead enemy fighters
		DeathFadeWave ();
		// realtimeSinceStartup ignores time scale, so this limit still runs out even when combat
		// time is slowed or paused.
		float forcedEndTime = Time.realtimeSinceStartup + 10.0f;
		bool done = false;
		
		// failsafe in case combatFighter death anim fades away without triggering an internal event
		IList<CombatFighter> fighters = GetTeam (Team.Faction.RIGHT ).fighters;
		while ( !done && ( Time.realtimeSinceStartup < forcedEndTime ) ) {
			yield return null;
			done = true;
			foreach ( CombatFighter f in fighters ) {
				if ( ! f.IsAlive () && !f.deathComplete ) {
					done = false;
				}
			}
		}
		
		yield return new WaitForSeconds (1.5f);
		
		CleanupWave ();
		// Incremented after CleanupWave so that the cleared event reports the wave that just
		// ended.
		currentWaveNumber++;
		// Runs alongside this coroutine. The isLoading loop below waits for it to finish.
		StartCoroutine ( LoadNextUnloadLastWave () );
		
		yield return new WaitForSeconds (1.0f);
		UIBehaviourSingleton<CombatUI>.Instance.HideWaveComplete ();
		
		while (isLoading) {
			yield return null;
		}
		
		yield return SpawnNextWave ();
		state = State.Active;
	}
	
	/// <summary>
	/// Does nothing while a fighter is performing or once the battle is complete, so the rewards
	/// are totalled only once. Outside the arena, gold and items are summed over every fight, and
	/// then the bonus computed from that base gold is added. For example, fights worth 50 and 70
	/// gold give 120 plus the bonus for 120.
	/// </summary>
	public void TryEndBattle ( Team.Faction winningFaction ) {
		if ( GetPerformingFighter () == null && state != State.Complete ) {
			wavesDefeated ++;
			m_winningFaction = winningFaction;
			state = State.Complete;
			
			if ( !BattleArenaManager.Instance.IsActive () ) {
				Singleton<BattleParams>.Instance.rewards.Reset ();
				Singleton<CombatBonusManager>.Instance.OnCombatEnded ();
				Singleton<CombatBonusManager>.Instance.ConfirmBonuses(awardXpCalculator);

				foreach ( FightParams fp in Singleton<BattleParams>.Instance.fights ) {
					Singleton<BattleParams>.Instance.rewards.gold += fp.GetFightGold();
					Singleton<BattleParams>.Instance.rewards.items.AddRange ( fp.GetFightItems () );
				}

				Singleton<BattleParams>.Instance.rewards.gold += Singleton<CombatBonusManager>.Instance.GetGoldBonus( Singleton<BattleParams>.Instance.rewards.gold );
			}
			Singleton<SimpleEventSystem>.Instance.NotifyEvent ("battleComplete");
		}
	}

	/// <summary>
	/// Delegates to the calculator chosen in Init.
	/// </summary>
	public int GetAwardXP (FighterStats hero) {
		return awardXpCalculator.GetAllAwardXP ( hero );
	}

	/// <summary>
	/// Static, and works on the current instance. It releases resources, then either fades out a
	/// test battle or records the result and hands control back. Victory, flee and arena outcomes
	/// wake the heroes and may autosave. A defeat in a dungeon sends a boss fight back to its save
	/// point and sends a normal fight to the world map.
	/// </summary>
	public static void OnBattleCompleteSequenceDone () {
		foreach ( FighterRecord fr in BehaviourSingleton<BattleManager>.Instance.spawnedFighterRecords ) {
			fr.ReleaseResources();
			fr.ReleaseCombatResources();
		}
		BehaviourSingleton<BattleManager>.Instance.spawnedFighterRecords.Clear();
		
		if ( BehaviourSingleton<BattleManager>.Instance.m_loadedInventory ) {
			Singleton<GameState>.Instance.inventory.ReleaseCombatResources ();
			BehaviourSingleton<BattleManager>.Instance.m_loadedInventory = false;
		}

		if ( BehaviourSingleton<BattleManager>.Instance.isTestMode ) {
			BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack (0.5f, 0.5f);
			AkSoundEngine.PostEvent ( "stop_all", BattleChasersApplication.Instance.gameObject );
		} else {
			bool isArena = BattleArenaManager.Instance.IsActive ();
			bool isDungeon = DungeonMaster.Instance.currentDungeon != null;
			bool isWorldMap = WorldMap.current != null;
			if ( !isDungeon ) {
				BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack (0.5f, 0.5f);
			}
			
			foreach ( CombatFighter hero in BehaviourSingleton<BattleManager>.Instance.GetTeam ( Team.Faction.LEFT ).fighters ) {
				hero.stats.BattleComplete ();
			}
			
			if ( BehaviourSingleton<BattleManager>.Instance.m_winningFaction == Team.Faction.LEFT || BehaviourSingleton<BattleManager>.Instance.endedInFlee || isArena ) {
				foreach ( CombatFighter hero in BehaviourSingleton<BattleManager>.Instance.GetTeam ( Team.Faction.LEFT ).fighters ) {
					hero.WakeUpFromKO ();
				}
				
				if ( isArena ) {
					// no rewards
				} else if ( BehaviourSingleton<BattleManager>.Instance.endedInFlee ) {
					Singleton<BattleParams>.Instance.result = BattleParams.Result.Flee;
					Singleton<GameState>.Instance.IncreaseGameplayStat ( "heroesFled" );
					if ( isDungeon && DungeonMaster.Instance.isInMajorDungeon ) {
						Singleton<GameState>.Instance.IncreaseGameplayStat ( "heroesFled", DungeonMaster.Instance.currentDungeon.dungeonId );
					}
				} else {
					Singleton<BattleParams>.Instance.result = BattleParams.Result.Victory;

					// encounterVictory analytics event
					GenericContainer data = new GenericContainer();
					data.Set<int>("numFights", Singleton<BattleParams>.Instance.fights.Count);
					int numEnemies = 0;
					foreach (FightParams fight in Singleton<BattleParams>.Instance.fights) {
						numEnemies += fight.enemyFighterIDs.Count;
					}
					data.Set<int>("numEnemies", numEnemies);
					data.Set<EEncounterType>("encounterType", Singleton<BattleParams>.Instance.encounterType);
					Singleton<SimpleEventSystem>.Instance.NotifyEvent("EncounterVictory", data);
				}

				// save the game only if no on-victory events happen to save later.
				bool mayStillSave = true;
				if ( mayStillSave && BattleArenaManager.Instance.IsActive () ) {
					mayStillSave = false;
				}
				if (mayStillSave) {
					foreach ( FightParams fp in Singleton<BattleParams>.Instance.fights ) {
						if ( !mayStillSave) {
							break;
						}
						foreach ( string eventName in fp.onVictoryEventNames ) {
							if ( !eventName.Blank () ) {
								mayStillSave = false;
								break;
							}
						}
					}
				}
				if ( mayStillSave ) {
					Singleton<GameState>.Instance.Autosave (false);
				}
				
				if ( isDungeon ) {
					DungeonMaster.Instance.EnableCurrentDungeon ();
					DungeonMaster.Instance.PostCombatReturnToDungeon ();
				} else if ( isWorldMap ) {
					WorldMap.EnableCurrentWorldMap ();
					WorldMap.current.UnloadCombatScene ();
				} else {	// pulled from scene
					AkSoundEngine.PostEvent ( "stop_all", BattleChasersApplication.Instance.gameObject );
					UnityEngine.SceneManagement.SceneManager.LoadScene (Singleton<BattleParams>.Instance.returnToSceneName);
				}
				foreach ( FightParams fp in Singleton<BattleParams>.Instance.fights ) {
					foreach ( string eventName in fp.onVictoryEventNames ) {
						if ( !eventName.Blank () ) {
							WorldMap.NotifyEncounterVictory ( eventName );
						}
					}
				}
			} else {
				Singleton<BattleParams>.Instance.result = BattleParams.Result.Defeat;
				
				if ( isDungeon ) {
					Dungeon currentDungeon = DungeonMaster.Instance.currentDungeon;
					if ( currentDungeon != null && currentDungeon.currentDungeonSavePoint != null  && Singleton<BattleParams>.Instance.encounterType == EEncounterType.Boss ) {
						// Boss fights move players back to the save point room.
						currentDungeon.currentDungeonSavePoint.MoveToSavePoint();
						DungeonMaster.Instance.EnableCurrentDungeon();
						DungeonMaster.Instance.PostCombatReturnToDungeon();
						currentDungeon.currentDungeonSavePoint.Load();
						DungeonMaster.Instance.RestorePreloadedBossEncounter ();
					} else {
						// Normal combats warp players back to the world map.
						DungeonMaster.Instance.UnloadCombatScene ();
						DungeonMaster.Instance.ProcessDungeonEncounterRespawns();
						// A dungeon at or below the configured difficulty keeps its save. A harder
						// dungeon is reset and saving is disabled for it.
						if ( DungeonMaster.Instance.dungeonDifficulty <= (DungeonDifficulty)Singleton<GlobalVars>.Instance.maxDungeonDifficultyAllowingSaves ) {
							DungeonMaster.Instance.SaveCurrentDungeon();
						} else {
							DungeonMaster.Instance.allowDungeonSave = false;
							DungeonMaster.Instance.ResetDungeon( DungeonMaster.Instance.currentDungeon.dungeonId );
						}
						DungeonMaster.Instance.ExitToWorldMap( false );
					}					
				} else if ( isWorldMap ) {
					WorldMap.EnableCurrentWorldMap ();
					WorldMap.current.UnloadCombatScene ();
				} else {	// pulled from scene
					AkSoundEngine.PostEvent ( "stop_all", BattleChasersApplication.Instance.gameObject );
					UnityEngine.SceneManagement.SceneManager.LoadScene ( Singleton<BattleParams>.Instance.returnToSceneName );
				}
			}
			if ( BehaviourSingleton<BattleTransition>.Exists ) {
				BehaviourSingleton<BattleTransition>.InstanceNoCreate.PostCombat ();
			}
			
			if ( isDungeon && BehaviourSingleton<DungeonPlayer>.InstanceNoCreate != null ) {
				BehaviourSingleton<DungeonPlayer>.Instance.frozen = false;
				BehaviourSingleton<DungeonCombatUI>.Instance.ReloadFighter ();
				DungeonMaster.Instance.ResumeDungeonAudio ();
			}

		}
		
		Singleton<SimpleEventSystem>.Instance.NotifyEvent ("EnableCharacterShaders");
	}
	
	/// <summary>
	/// Runs the end-of-battle and wave checks only when no one is performing. It then sorts
	/// fighters by time until they cast or recover, divided by their time multiplier. For example,
	/// 4 with a multiplier of 2 gives 2, which goes before 3 with a multiplier of 1. Nearly equal
	/// times fall back to creationIndex. Fighters then update, the AIs update, one turn is
	/// resolved, and the cooldown flag is recomputed.
	/// </summary>
	void Update_Active () {
		if ( isCombatSuppressed ) {
			return;
		}
		// The debug auto-win deals ten times current health to every initialized enemy that still
		// has health, on every active frame.
		if ( GlobalVars.Instance.debugAutoWinCombat && state == State.Active ) {
			foreach ( CombatFighter cf in GetTeam (Team.Faction.RIGHT).fighters ) {
				if ( cf.initialized && cf.stats.health > 0) {
					cf.GotHit ( null,
					           cf.stats.health * 10.0f,
					           CombatFighter.ImpactType.Heavy,
					           false, false, true, CombatFighter.DamageType.Physical, null );					
				}
			}
		}
		if ( GetPerformingFighter () == null && state != State.Complete ) {
			Team heroTeam = GetTeam (Team.Faction.LEFT);
			Team enemyTeam = GetTeam (Team.Faction.RIGHT);
			
			// A wiped hero team or a flee ends the battle with RIGHT as the winner.
			if ( !heroTeam.IsStillFighting () || endedInFlee ) {
				TryEndBattle ( Team.Faction.RIGHT );
				return;
			}
			if ( !enemyTeam.IsStillFighting () ) {
				GenericContainer data = new GenericContainer();
				data.Set<int>("waveNumber", currentWaveNumber);
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatWaveDefeated", data);
				// WaveTransitionSequence sets the state to WaveTransition at once, so this branch
				// does not start a second time on later frames.
				if ( WavesRemaining () ) {
					StartCoroutine ( WaveTransitionSequence (true) );
				} else {
					TryEndBattle ( Team.Faction.LEFT );
					return;
				}
			}
		}
		
		if ( shouldUpdateCooldowns ) {
			combatTimePassed += UnityEngine.Time.timeScale;
		}
		fightersToUpdate.Clear ();
		fightersToUpdate.AddRange ( m_combatFighters );
		fightersToUpdate.Sort (
			( CombatFighter cf1, CombatFighter cf2 ) => {
				float cf1TimeUntilCast = cf1.TimeUntilCastsOrRecovers() / cf1.stats.timeMultiplier;
				float cf2TimeUntilCast = cf2.TimeUntilCastsOrRecovers() / cf2.stats.timeMultiplier;
				if ( Mathf.Approximately ( cf1TimeUntilCast , cf2TimeUntilCast ) ) {
					return cf1.creationIndex - cf2.creationIndex;
				} else if ( cf1TimeUntilCast < cf2TimeUntilCast ) {
					return -1;
				} 
				return 1;
			}
		);
		
		foreach ( CombatFighter f in fightersToUpdate ) {
			f.DoUpdate ();
		}
		
		foreach ( TeamAI t in m_teamAIs ) {
			t.Update ();
		}
		
		ResolveQueue ( fightersToUpdate );
		UpdateShouldUpdateCooldowns ();
	}
	
	void Update_Inactive () {
		foreach ( CombatFighter f in m_combatFighters) {
			f.DoUpdate ();
		}
	}

	/// <summary>
	/// Debug keys and the enable flag for combat events run in every state. Only Active runs the
	/// full combat loop, while Complete and WaveTransition keep fighters updating.
	/// </summary>
	void Update () {
		HandleDebugKeys ();
		foreach (CombatEventParams cep in currentCombatEvents) {
			cep.enabled = !suppressCombatEvents;
		}

		if (state == State.Active) {
			Update_Active();
		} else if (state == State.Complete || state == State.WaveTransition) {
			Update_Inactive(); // heroes need to keep updating afterwards to fix state contradictions
		}
		
		
	}

	[Tilde.ConsoleCommand("combat_kill_fighter", "Kill fighter.")]
	public static void Command_CombatKillFighter(string[] vals) {
		if(vals.Length == 2 && BehaviourSingleton<BattleManager>.Exists) {
			int fighterSide = System.Convert.ToInt32(vals[0]);
			if(fighterSide >= 0 && fighterSide < 2) {
				int fighterNum = System.Convert.ToInt32(vals[1]);
				Team team = BehaviourSingleton<BattleManager>.Instance.GetTeam(fighterSide == 0 ? Team.Faction.RIGHT : Team.Faction.LEFT);
				foreach(CombatFighter cf in team.fighters) {
					if(fighterNum < 0 || cf.spawnPointIndex == fighterNum - 1) {
						cf.GotHit(null,
								  cf.stats.health,
								  CombatFighter.ImpactType.Heavy,
								  false, false, true, CombatFighter.DamageType.Physical, null);
					}
				}

				return;
			}
		}
		Debug.LogError("USAGE: combat_kill_fighter [team: 0 or 1] [slot#, -1, or 1-3]");
	}

	[Tilde.ConsoleCommand("combat_hurt_fighter", "Hurt fighter.")]
	public static void Command_CombatHurtFighter(string[] vals) {
		if(vals.Length == 2 && BehaviourSingleton<BattleManager>.Exists) {
			int fighterSide = System.Convert.ToInt32(vals[0]);
			if(fighterSide >= 0 && fighterSide < 2) {
				int fighterNum = System.Convert.ToInt32(vals[1]);
				Team team = BehaviourSingleton<BattleManager>.Instance.GetTeam(fighterSide == 0 ? Team.Faction.RIGHT : Team.Faction.LEFT);
				foreach ( CombatFighter cf in team.fighters ) {
					if(fighterNum < 0 || cf.spawnPointIndex == fighterNum - 1) {
						float damageAmount = Mathf.Min (cf.stats.maxHealth * 0.15f, cf.stats.health * 0.5f);
						damageAmount = Mathf.Max (damageAmount, 1.0f);
						cf.GotHit ( null,
								   damageAmount,
								   CombatFighter.ImpactType.Heavy,
								   false, false, true, CombatFighter.DamageType.Physical, null );					}
				}

				return;
			}
		}
		Debug.LogError("USAGE: combat_hurt_fighter [team: 0 or 1] [slot#, -1, or 1-3]");
	}
}

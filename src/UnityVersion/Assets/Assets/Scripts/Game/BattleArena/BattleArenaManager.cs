/*
 * Runs a timed, phase-based arena mode. Run saves the party, resets counters, loads a combat scene
 * and builds the first batch of enemy waves, then hands off to a battle transition whose callbacks
 * reveal the scene and start the clock. During combat, wave-defeated events add points, advance
 * phases after boss waves and generate the next batch until a final boss falls, time runs out or
 * the party loses, and Update then pushes the battle to end. On battle completion, points times
 * multiplier become gold, experience, items, perk points and stored stats, and the post-combat
 * callback restores party health and mana before going inactive. BattleArenaParams is the authored
 * asset that scores waves and picks them by difficulty band, level and phase.
 */
using System.Collections.Generic;

namespace BC {

public class BattleArenaManager {
  /// <summary>
  /// Run sets PreLoading, StartBattleArena sets Combat, TriggerEndBattleArena sets Ending,
  /// OnBattleComplete sets Complete and GoInactive returns to Inactive. IsActive treats every state
  /// except Inactive as active, so completion events are handled from PreLoading onward.
  /// </summary>
  public enum BattleArenaState {
    Inactive = 0,
    PreLoading,  // when we are loading a scene we are going to, but haven't officially transitioned to battle yet
    Combat,  // fighting
    Ending,  // we have ended the battle arena and are doing some wrap up, but aren't officially complete until battle is complete
    Complete,
  };

  /// <summary>
  /// None means not yet decided; OnBattleComplete fills it from the battle's winning faction when
  /// no earlier trigger has set it.
  /// </summary>
  public enum BattleArenaResult {
    None = 0,
    Defeat,
    TimeUp,
    Victory,
  }

  /// <summary>
  /// Upper bound on the waves GenerateNewWaves builds per batch; a batch stops sooner once a boss
  /// or final boss wave is added.
  /// </summary>
  public const int MAX_ROUND_ENCOUNTERS = 5;

  /// <summary>
  /// The party dictionaries must exist before SavePartyState clears them. The struct field is
  /// modified in place, which works because m_partyState is accessed as a field rather than copied.
  /// </summary>
  public BattleArenaManager() {
    m_currentBattleArenaWaves = new List<BattleArenaWaveParams>();
    m_partyState.heroesHealth = new Dictionary<string, float>();
    m_partyState.heroesMana = new Dictionary<string, float>();
    phaseCompleteLocStr = new LocString("Global/phaseComplete");
  }
  
  public BattleArenaState state {
    get { return m_state; }
  }

  public GameState.CurrentGameMode beganInGameMode {
    get { return m_beginInGameMode; }
  }

  private BattleArenaState m_state;
  private BattleArenaResult m_result;
  private GameState.CurrentGameMode m_beginInGameMode;
  
  private BattleArenaBehaviour battleArenaBehaviour {
    get { return m_battleArenaBehaviour; }
  }

  /// <summary>
  /// True once the behaviour has handed a scene to setCombatScene, until GoInactive clears it; the
  /// transition polls this through IsLoadComplete.
  /// </summary>
  public bool combatSceneLoaded {
    get { return (currentCombatScene != null); }
  }

  private UnityEngine.GameObject currentCombatScene { set; get; }

  public int currentEarnedPoints {
    get { return m_currentEarnedPoints; }
  }

  public int currentEarnedMultiplier {
    // Truncates the float multiplier, so 2.5 reads as 2 here, while OnBattleComplete uses the full
    // value.
    get { return (int)m_currentEarnedMultiplier; }
  }

  /// <summary>
  /// Lazily creates the single manager and, on every access, re-runs instantiateBehaviourHelper so
  /// that a destroyed helper object is rebuilt before use.
  /// </summary>
  public static BattleArenaManager Instance {
    get {
      if (m_instance == null) {
        m_instance = new BattleArenaManager();
      }

      m_instance.instantiateBehaviourHelper();
      return m_instance;
    }
  }
  
  /// <summary>
  /// Teardown when the instance is collected: destroys the helper object, clears state and result,
  /// and removes the two event listeners that Run adds.
  /// </summary>
  ~BattleArenaManager() {
    if (m_battleArenaBehaviourGameObj != null) {
      UnityEngine.Object.Destroy(m_battleArenaBehaviourGameObj);
    }

    m_state = BattleArenaState.Inactive;
    m_result = BattleArenaResult.None;
    
    Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("combatWaveDefeated", OnCombatWaveDefeated);
    Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("battleComplete", OnBattleComplete);
  }

  private static LocString phaseCompleteLocStr { get; set; }

  private static BattleArenaBattleTransitionCallbacks callbacks { get; set; }

  /// <summary>
  /// Created together with the manager; instantiateBehaviourHelper recreates it if Unity has since
  /// destroyed it.
  /// </summary>
  private UnityEngine.GameObject m_battleArenaBehaviourGameObj = new UnityEngine.GameObject("BattleArenaHelper");

  /// <summary>
  /// Unity's overloaded null check is true for destroyed objects, so both checks rebuild the object
  /// or the component after destruction. The component is wired to setCombatScene, which is how
  /// loaded combat scenes reach this manager, and DontDestroyOnLoad keeps the helper alive across
  /// scene loads.
  /// </summary>
  private void instantiateBehaviourHelper() {
    if (m_battleArenaBehaviourGameObj == null) {
      m_battleArenaBehaviourGameObj = new UnityEngine.GameObject("BattleArenaHelper");
    }

    UnityEngine.Object.DontDestroyOnLoad(m_battleArenaBehaviourGameObj);

    if (m_battleArenaBehaviour == null) {
      m_battleArenaBehaviour = m_battleArenaBehaviourGameObj.AddComponent<BattleArenaBehaviour>();
      m_battleArenaBehaviour.setCombatSceneCallback = setCombatScene;
    }

    UnityEngine.Object.DontDestroyOnLoad(m_battleArenaBehaviourGameObj);
  }
  
  /// <summary>
  /// Deactivates and destroys any earlier combat scene. The new scene is kept inactive until
  /// EnterCombatScene runs during the battle transition.
  /// </summary>
  private void setCombatScene(UnityEngine.GameObject combatScene) {
    if (currentCombatScene != null) {
      currentCombatScene.SetActive(false);
      UnityEngine.Object.Destroy(currentCombatScene);
    }
    currentCombatScene = combatScene;
    currentCombatScene.SetActive(false);
  }
  
  /// <summary>
  /// Order matters. Validate stamps wave types and points before GenerateNewWaves reads them, and
  /// SavePartyState snapshots the heroes before combat changes them. Phase, level and phase-fight
  /// counters are reset before generation because GenerateNewWaves reads them. m_paused stays true
  /// so the timer does not run until StartBattleArena.
  /// </summary>
  public void Run(BattleArenaParams battleArenaParams, BattleArenaRewards rewards, float timeLimitSeconds, SceneLoadInfo combatSceneInfo) {
    battleArenaParams.Validate();

    m_state = BattleArenaState.PreLoading;
    m_result = BattleArenaResult.None;
    m_battleArenaBehaviourGameObj.SetActive(true);

    // Recorded so the transition callbacks know whether they are leaving a dungeon or the world
    // map.
    m_beginInGameMode = GameState.instanceCurrentGameMode;
    
    m_paused = true;

    Singleton<SimpleEventSystem>.Instance.RegisterEventListener("combatWaveDefeated", OnCombatWaveDefeated);
    Singleton<SimpleEventSystem>.Instance.RegisterEventListener("battleComplete", OnBattleComplete);

    SavePartyState();

    m_currentBattleArena = battleArenaParams;
    m_currentRewards = rewards;
    m_currentLevelToSpawn = m_currentBattleArena.m_startingLevel;
    m_currentPhase = 1;
    m_currentEarnedMultiplier = m_currentBattleArena.m_startingMultiplier;
    m_currentPhaseFights = 0;

    m_currentCompletedFights = 0;
    m_currentEarnedPoints = 0;
    m_finalBossSpawned = false;
    
    m_currentTimeLimit = timeLimitSeconds;
    m_timer = 0.0f;

    battleArenaBehaviour.LoadCombatScene(combatSceneInfo);

    // No BattleManager exists yet at this point, so this fills BattleParams.fights instead of
    // replacing live waves.
    GenerateNewWaves();

    // If no fight could be generated, no transition starts and the state stays PreLoading.
    if (Singleton<BattleParams>.Instance.fights.Count > 0) {
      // The current scene name is stored as the place to return to after the battle.
      Singleton<BattleParams>.Instance.returnToSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
      if (callbacks == null) {
        callbacks = new BattleArenaBattleTransitionCallbacks();
      }
      BehaviourSingleton<BattleTransition>.Instance.Go(m_currentBattleArena.m_fightsPerPhase + 1, callbacks);
      Singleton<SimpleEventSystem>.Instance.NotifyEvent("startCombat");
    }
  }

  /// <summary>
  /// Called from LoadBattleCallback to reveal the scene that setCombatScene kept hidden. Does
  /// nothing if no scene has loaded.
  /// </summary>
  public void EnterCombatScene () {
    if (currentCombatScene != null) {
      currentCombatScene.SetActive(true);
    }
  }

  /// <summary>
  /// Called from FinalCallback at the end of the transition. Clearing m_paused lets Update start
  /// advancing the timer.
  /// </summary>
  public void StartBattleArena() {
    m_state = BattleArenaState.Combat;

    m_paused = false;
  }
  
  /// <summary>
  /// Only records the outcome; Update's Ending branch then asks BattleManager to end the battle.
  /// </summary>
  public void TriggerEndBattleArena(BattleArenaResult result) {
    m_result = result;
    m_state = BattleArenaState.Ending;
  }

  /// <summary>
  /// Treats the item as not received when its pickupItem stat is at most 1 in New Game Plus, or at
  /// most 0 otherwise.
  /// </summary>
  bool DidNotReceiveItem (string itemId) {
    int newGamePlusNumber = Singleton<GameState>.Instance.IsNewGamePlus() ? 1 : 0;
    return Singleton<GameState>.Instance.GetGameplayStat("pickupItem", itemId, string.Empty) <= newGamePlusNumber;
  }

  /// <summary>
  /// Ignored unless the arena is active. When no result was set earlier, a LEFT winning faction
  /// gives Victory and anything else gives Defeat.
  /// </summary>
  private void OnBattleComplete(GenericContainer data) {
    if (IsActive()) {
      m_state = BattleArenaState.Complete;

      m_battleArenaBehaviourGameObj.SetActive(true);

      if (m_result == BattleArenaResult.None) {
        if (BehaviourSingleton<BattleManager>.Instance.winningFaction == Team.Faction.LEFT) {
          m_result = BattleArenaResult.Victory;
        }
        else {
          m_result = BattleArenaResult.Defeat;
        }
      }

      Singleton<BattleParams>.Instance.result = BattleParams.Result.BattleArena;

      Singleton<BattleParams>.Instance.rewards.Reset();
      // Points scale by the float multiplier and are then truncated. For example, 17 points at
      // multiplier 2.5 give (int)42.5 = 42, and the gold and xp rates are each multiplied by that
      // figure.
      int completedPoints = (int)(m_currentEarnedPoints * m_currentEarnedMultiplier);
      Singleton<BattleParams>.Instance.rewards.gold = m_currentRewards.m_goldPerPoint * completedPoints;
      Singleton<BattleParams>.Instance.rewards.xp = m_currentRewards.m_expPerPoint * completedPoints;

      // This is the best score ever reached for this reward table. An entry counts as newly earned
      // only when its threshold is above this level and at or below this run's points.
      int prevRewardsLevel = Singleton<GameState>.Instance.GetGameplayStat("battleArenaRewardsLevel", m_currentRewards.m_uniqueId, string.Empty);
      for (int i = 0; i < m_currentRewards.m_entries.Length; ++i) {
        var rewardEntry = m_currentRewards.m_entries[i];
        switch (rewardEntry.type) {
          // Perk points unlock only on the run that first crosses minPoints. With a previous level
          // of 20 and a run of 35, entries at 21 to 35 unlock and an entry at 15 does not.
          case BattleArenaRewardEntry.RewardType.AwardablePerkPoint: {
                if (rewardEntry.minPoints <= completedPoints && rewardEntry.minPoints > prevRewardsLevel) {
                  Singleton<PerkPointsManager>.Instance.UnlockPerkPoint(rewardEntry.id);
                }
                break;
              }
          // Items follow the same first-crossing rule, plus a second path: an item whose threshold
          // was passed on an earlier run but never picked up is offered again.
          case BattleArenaRewardEntry.RewardType.Item: {
                if ((rewardEntry.minPoints <= completedPoints && rewardEntry.minPoints > prevRewardsLevel) || (rewardEntry.minPoints <= prevRewardsLevel && DidNotReceiveItem(rewardEntry.id))) {
                  ItemRecord item = BaseRecord<ItemRecord>.Find(rewardEntry.id);
                  ItemInstance reward = new ItemInstance(item, 1, -1);
                  Singleton<BattleParams>.Instance.rewards.items.Add(reward);
                }
                break;
              }
        }
      }

      // The stored level only rises, so a weaker run does not reopen thresholds that were already
      // passed.
      if (completedPoints > prevRewardsLevel) {
        Singleton<GameState>.Instance.SetGameplayStat("battleArenaRewardsLevel", m_currentRewards.m_uniqueId, completedPoints);
      }

      // The last score is always overwritten; the record is replaced only when it is beaten.
      Singleton<GameState>.Instance.SetGameplayStat("battleArenaLast", completedPoints);
      if (completedPoints > Singleton<GameState>.Instance.GetGameplayStat("battleArenaRecord", string.Empty, string.Empty)) {
        Singleton<GameState>.Instance.SetGameplayStat("battleArenaRecord", completedPoints);
      }

      // Only Victory marks the arena as completed. TimeUp and Defeat still pay the rewards above
      // but set no completion flag.
      if (m_result == BattleArenaResult.Victory) {
        Singleton<GameState>.Instance.IncreaseGameplayStat("arenaModeCompleted", (m_currentBattleArena as UnityEngine.Object).name, 1);
        Singleton<GameState>.Instance.SetFlag("BattleArenaCompleted:" + (m_currentBattleArena as UnityEngine.Object).name, 1);

        // Endless mode unlocks once, when every arena named in ArenasToCompleteToGetEndless has
        // its completion flag. The arena just won has already set its own flag above, so it
        // counts.
        if (Singleton<GameState>.Instance.GetFlag("unlockedEndlessArena") == 0) {
          bool isComplete = true;
          foreach (var arenaId in ArenasToCompleteToGetEndless) {
            if (Singleton<GameState>.Instance.GetFlag("BattleArenaCompleted:" + arenaId) == 0) {
              isComplete = false;
              break;
            }
          }

          if (isComplete) {
            Singleton<GameState>.Instance.SetFlag("unlockedEndlessArena", 1);
          }
        }
      }
    }
  }

  /// <summary>
  /// Asset names checked against the BattleArenaCompleted flags, which are keyed by the arena
  /// asset's name.
  /// </summary>
  private static readonly string[] ArenasToCompleteToGetEndless = new string[] {
    "BattleArena_1", 
    "BattleArena_2", 
    "BattleArena_3", 
    "BattleArena_4", 
    "BattleArena_5",
  };

  /// <summary>
  /// Compares against the best stored level, so a reward stays unlocked after weaker later runs.
  /// </summary>
  public bool HasUnlockedReward(BattleArenaRewardEntry entry, string rewardsId) {
    return entry.minPoints <= Singleton<GameState>.Instance.GetGameplayStat("battleArenaRewardsLevel", rewardsId, string.Empty);
  }

  public bool IsActive() {
    return (state != BattleArenaState.Inactive);
  }

  /// <summary>
  /// Returns 0 when no arena has been run.
  /// </summary>
  public int GetValueOfFighter(string fighterId) {
    if (m_currentBattleArena != null) {
      return m_currentBattleArena.GetValueOfFighter(fighterId);
    }
    return 0;
  }

  public int GetPointValueForTag(string tag) {
    if (m_currentBattleArena != null) {
      return m_currentBattleArena.GetPointValueForTag(tag);
    }
    return 0;
  }

  /// <summary>
  /// Snapshot taken by SavePartyState before combat and written back by LoadPartyState afterwards,
  /// keyed by hero record id.
  /// </summary>
  private struct BattleArenaPartyState {
    public Dictionary<string, float> heroesHealth;
    public Dictionary<string, float> heroesMana;
    public float heroesLimit;
  };

  /// <summary>
  /// Captures only the current party. Dictionary.Add throws if two party heroes share a record id.
  /// </summary>
  private void SavePartyState() {
    m_partyState.heroesHealth.Clear();
    m_partyState.heroesMana.Clear();

    foreach (FighterStats fighter in Singleton<GameState>.Instance.GetPartyHeroes()) {
      m_partyState.heroesHealth.Add(fighter.record.id, fighter.health);
      m_partyState.heroesMana.Add(fighter.record.id, fighter.blueMana);
    }

    m_partyState.heroesLimit = Singleton<GameState>.Instance.heroLimitPool;
  }

  /// <summary>
  /// Writes the saved health and mana onto matching heroes among all heroes, so each saved id is
  /// expected to still match a hero. The hero limit pool is restored as well.
  /// </summary>
  public void LoadPartyState() {
    foreach (var entry in m_partyState.heroesHealth) {
      Singleton<GameState>.Instance.GetAllHeroes().Find(h => { return h.record.id == entry.Key; }).health = entry.Value;
    }

    foreach (var entry in m_partyState.heroesMana) {
      Singleton<GameState>.Instance.GetAllHeroes().Find(h => { return h.record.id == entry.Key; }).blueMana = entry.Value;
    }

    Singleton<GameState>.Instance.heroLimitPool = m_partyState.heroesLimit;
  }

  /// <summary>
  /// Deregistering stops further wave and battle events from reaching a manager that is no longer
  /// running. Destroys the combat scene and clears points and fight counts; phase, multiplier and
  /// result keep their values until the next Run resets them.
  /// </summary>
  public void GoInactive() {
    m_state = BattleArenaState.Inactive;

    Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("battleComplete", OnBattleComplete);
    Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("combatWaveDefeated", OnCombatWaveDefeated);

    if (currentCombatScene != null) {
      currentCombatScene.SetActive(false);
      if (currentCombatScene != null) {
        UnityEngine.Object.Destroy(currentCombatScene);
      }
      currentCombatScene = null;
    }

    m_currentEarnedPoints = 0;
    m_currentCompletedFights = 0;
  }
  
  /// <summary>
  /// Expected to be called once per frame; the Inactive, PreLoading and Complete states do nothing
  /// here.
  /// </summary>
  public void Update() {
    switch (m_state) {
      case BattleArenaState.Combat: {
          if (!m_paused) {
            // Pausing stops only the timer; the time-up check below still runs.
            m_timer += UnityEngine.Time.deltaTime;
          }

          if (IsEndless() == false) {
            // Remaining time is truncated, so with a 600 s limit TimeUp fires as soon as the timer
            // passes 599 s.
            if (GetRemainingTime() <= 0) {
              TriggerEndBattleArena(BattleArenaResult.TimeUp);
            }
          }

          break;
        }
      case BattleArenaState.Ending: {
          Team.Faction winningFaction;
          // A time-up counts as a party win only if some points were earned. The result stays
          // TimeUp in either case, because OnBattleComplete only fills in None.
          if ((m_result == BattleArenaResult.Victory) || ((m_result == BattleArenaResult.TimeUp) && (m_currentEarnedPoints > 0))) {
            winningFaction = Team.Faction.LEFT;
          }
          else {
            winningFaction = Team.Faction.RIGHT;
          }

          // Called every frame while the state stays Ending; OnBattleComplete moves the state to
          // Complete.
          BehaviourSingleton<BattleManager>.Instance.TryEndBattle(winningFaction);
          break;
        }
    }
  }

  /// <summary>
  /// Ignored outside Combat or when the event has no waveNumber. waveNumber indexes the batch list
  /// built by GenerateNewWaves, which is expected to line up with BattleManager's waves.
  /// </summary>
  private void OnCombatWaveDefeated(GenericContainer data) {
    int waveNumber;
    if (m_state == BattleArenaState.Combat && data.Get("waveNumber", out waveNumber)) {
      m_currentCompletedFights++;

      m_currentEarnedPoints += m_currentBattleArenaWaves[waveNumber].worthPoints;

      // A boss wave closes the phase before the last-wave check, so a batch generated next uses
      // the raised phase, level and multiplier.
      if (m_currentBattleArenaWaves[waveNumber].type == EArenaWaveType.Boss) {
        NextPhase();
      }

      // On the last wave of the batch, a defeated final boss adds one more multiplier increase and
      // ends the arena in Victory. Otherwise a fresh batch replaces the waves.
      if (waveNumber >= BehaviourSingleton<BattleManager>.Instance.GetNumWaves() - 1) {
        if (m_finalBossSpawned) {
          m_currentEarnedMultiplier += m_currentBattleArena.m_multiplierIncreasePerPhase;
          TriggerEndBattleArena(BattleArenaResult.Victory);
        } else {
          GenerateNewWaves();
        }
      }
    }
  }

  /// <summary>
  /// The completion text shows the phase number before it is incremented. Multiplier and level are
  /// recomputed from the phase rather than accumulated: with starting multiplier 1, increase 1.0,
  /// starting level 10 and level increase 2, entering phase 3 gives multiplier 3 and level 14. Each
  /// LEFT-faction fighter then has every attached buff processed with the BattleEnds trigger.
  /// </summary>
  void NextPhase() {
    BehaviourSingleton<BattleManager>.Instance.waveCompleteText = phaseCompleteLocStr.Format(m_currentPhase);

    m_currentPhase++;
    m_currentEarnedMultiplier = m_currentBattleArena.m_startingMultiplier + (m_currentPhase-1) * m_currentBattleArena.m_multiplierIncreasePerPhase;
    m_currentLevelToSpawn = m_currentBattleArena.m_startingLevel + (m_currentPhase-1) * m_currentBattleArena.m_levelIncreasePerPhase;
    m_currentPhaseFights = 0;

    foreach (var fighter in BehaviourSingleton<BattleManager>.Instance.GetFighters()) {
      if ((fighter.team != null) && (fighter.team.faction == Team.Faction.LEFT)) {
        for (int i = 0; i < fighter.stats.attachedBuffs.Count; ++i) {
          fighter.stats.attachedBuffs[i].ProcAndTick(CombatBuffRecord.ProcOrDurationType.BattleEnds);
        }
      }
    }
  }
  
  /// <summary>
  /// Returns -1 for endless arenas; otherwise the whole seconds left, truncated toward zero.
  /// </summary>
  public int GetRemainingTime() {
    return IsEndless() ? -1 : (int)(m_currentTimeLimit - m_timer);
  }

  public bool IsEndless() {
    return (m_currentBattleArena != null) && m_currentBattleArena.IsEndless();
  }

  private BattleArenaBehaviour m_battleArenaBehaviour;
  private BattleArenaParams m_currentBattleArena;
  private BattleArenaRewards m_currentRewards;
  private float m_currentTimeLimit;
  /// <summary>
  /// True from Run until StartBattleArena; while true, Update does not advance the timer.
  /// </summary>
  private bool m_paused;
  private int m_currentCompletedFights;
  private float m_timer;
  private BattleArenaPartyState m_partyState;
  /// <summary>
  /// Fighter ids passed to GenerateSelectedFighters as exclusions for every arena wave.
  /// </summary>
  private static readonly List<string> ExcludeFighterIds = new List<string> {
    "banditMaleThug02",
  };
  /// <summary>
  /// Starts at 1. In a non-endless arena, going past m_maxPhases switches generation to the final
  /// boss.
  /// </summary>
  private int m_currentPhase;
  /// <summary>
  /// Regular waves already generated in the current phase; NextPhase resets it.
  /// </summary>
  private int m_currentPhaseFights;
  private int m_currentEarnedPoints;
  private float m_currentEarnedMultiplier;
  private List<BattleArenaWaveParams> m_currentBattleArenaWaves;
  private float m_currentLevelToSpawn;
  private int m_numEasyToSpawn;
  private int m_numMediumToSpawn;
  private bool m_finalBossSpawned;

  private static BattleArenaManager m_instance;

  /// <summary>
  /// Replaces every match in place; the caller passes its own copied array.
  /// </summary>
  private static void SwapTag(string[] tags, string tag, string swapfortag) {
    for (int i = 0; i < tags.Length; ++i) {
      if (tags[i] == tag) {
        tags[i] = swapfortag;
      }
    }
  }

  /// <summary>
  /// Adds regular waves while the phase still has fights left, then one boss wave that ends the
  /// batch. With 3 fights per phase and a phase-fight count of 0, the batch is 3 regular waves plus
  /// a boss. Once a non-endless arena passes m_maxPhases, the batch holds only the final boss, or
  /// nothing if there is none.
  /// </summary>
  private void GenerateNewWaves() {
    m_currentBattleArenaWaves.Clear();

    while(m_currentBattleArenaWaves.Count < MAX_ROUND_ENCOUNTERS) {
      if (m_currentBattleArena.IsEndless() == false && m_currentPhase > m_currentBattleArena.m_maxPhases) {
        if (m_currentBattleArena.m_hasFinalBoss) {
          BattleArenaWaveParams wave = m_currentBattleArena.GetFinalBossWave((int)m_currentLevelToSpawn);
          if (wave != null) {
            m_currentBattleArenaWaves.Add(wave);
            m_finalBossSpawned = true;
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("finalBossSpawned");

            // clear out the complete text when the final boss spawns
            BehaviourSingleton<BattleManager>.Instance.waveCompleteText = string.Empty;
          }
        }
        break;
      }

      // The phase-fight count advances even when GetNextWave finds no wave, so the loop still
      // moves toward the boss wave.
      if (m_currentPhaseFights < m_currentBattleArena.m_fightsPerPhase) {
        BattleArenaWaveParams wave = m_currentBattleArena.GetNextWave((int)m_currentLevelToSpawn, m_currentPhaseFights, m_currentPhase);
        if (wave != null) {
          m_currentBattleArenaWaves.Add(wave);
        }
        ++m_currentPhaseFights;
      } else {
        BattleArenaWaveParams wave = m_currentBattleArena.GetNextBossWave((int)m_currentLevelToSpawn, m_currentPhase);
        
        if (wave != null) {
          m_currentBattleArenaWaves.Add(wave);
        }
        break;
      }
    }

    List<FightParams> fightParams = new List<FightParams>();
    foreach (BattleArenaWaveParams waveParam in m_currentBattleArenaWaves) {
      // Cloning keeps the tag edits and fighter selection off the shared asset.
      EncounterSpawnParams spawn = UnityEngine.Object.Instantiate(waveParam.encounterParams) as EncounterSpawnParams;  // don't modify original params!

      // Boss and final boss waves keep their authored tags.
      if (m_currentBattleArena.HasRandomSpawnTags() && waveParam.type != EArenaWaveType.Boss && waveParam.type != EArenaWaveType.FinalBoss) {
        for (int i = 0; i < spawn.fighterSpawnTags.Count; i++) {
          STagEntry tagEntry = spawn.fighterSpawnTags[i];
          
          // The extra last slot receives the randomly drawn arena tag. When "cave" is drawn,
          // ["elite"] is copied to ["elite", null], the swap turns it into ["brute", null], and
          // the append gives ["brute","cave"].
          string[] tags = new string[(tagEntry.tags.Length + 1)];
          tagEntry.tags.CopyTo(tags, 0);

          string randomTag = m_currentBattleArena.GetRandomEnemySpawnTag();

          if (randomTag == "cave" || randomTag == "ruins") {
            SwapTag(tags, "elite", "brute");
          }

          tags [tags.Length - 1] = randomTag;

          tagEntry.tags = tags;
          spawn.ReplaceFighterSpawnTags(i, tagEntry);
        }
      }

      // Fighters are chosen at the current spawn level, truncated to an int.
      spawn.GenerateSelectedFighters ((int)m_currentLevelToSpawn, null, BattleArenaManager.ExcludeFighterIds);

      FightParams fightParam = spawn.GetFightParams();
      // Waves whose spawn yields no fight params are dropped here.
      if (fightParam != null) {
        fightParams.Add(fightParam);
      }
    }

    // During a live battle, the new batch replaces BattleManager's waves, and an empty batch ends
    // the battle with the party as winner. Before the battle exists, as in Run, the fights go to
    // BattleParams for the transition to use.
    if (BehaviourSingleton<BattleManager>.Exists) {
      if (fightParams.Count > 0) {
        BehaviourSingleton<BattleManager>.Instance.ReplaceWaves(fightParams);
      }
      else {
        BehaviourSingleton<BattleManager>.Instance.TryEndBattle(Team.Faction.LEFT);
      }
    }
    else {
      Singleton<BattleParams>.Instance.fights.Clear();
      Singleton<BattleParams>.Instance.fights.AddRange(fightParams);
    }
  }
}

/// <summary>
/// Connects the arena to BattleTransition. The hooks leave the dungeon or world map, reveal the
/// combat scene once it has loaded, start the arena clock and restore the party afterwards, each
/// reaching the manager through its singleton.
/// </summary>
public class BattleArenaBattleTransitionCallbacks : BattleTransition.Callbacks {
  public override void EarlyCallback() {
    // The dungeon needs nothing at this stage. The world map stores the scene and map node to
    // return to and pauses world-map audio on the current node.
    switch(BattleArenaManager.Instance.beganInGameMode) {
      case GameState.CurrentGameMode.Dungeon: {
          // bye bye dungeon!
          break;
        }
      case GameState.CurrentGameMode.WorldMap: {
          Singleton<BattleParams>.Instance.returnToSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
          Singleton<BattleParams>.Instance.launchedFromMapNodePath = BehaviourSingleton<WorldMapPlayer>.Instance.currNode.path;

          AkSoundEngine.PostEvent("worldmap_pause_audio", BehaviourSingleton<WorldMapPlayer>.Instance.currNode.gameObject);
          break;
        }
    }
  }
  
  public override void LoadBattleCallback () {
    BattleArenaManager.Instance.EnterCombatScene();
  }

  /// <summary>
  /// The transition waits until setCombatScene has received the scene.
  /// </summary>
  public override bool IsLoadComplete () {
    return BattleArenaManager.Instance.combatSceneLoaded;
  }

  /// <summary>
  /// Hides the mode the arena was launched from, saving world-map state first. Only then does it
  /// start the arena, so the timer begins after the transition.
  /// </summary>
  public override void FinalCallback () {
    switch (BattleArenaManager.Instance.beganInGameMode) {
      case GameState.CurrentGameMode.Dungeon: {
          BCDungeon.DungeonMaster.Instance.DisableCurrentDungeon();
          break;
        }
      case GameState.CurrentGameMode.WorldMap: {
          if (WorldMap.current != null) {
            Singleton<GameState>.Instance.SaveWorldMapState();
            WorldMap.current.gameObject.SetActive(false);
          }
          break;
        }
    }

    BattleArenaManager.Instance.StartBattleArena();
  }

  /// <summary>
  /// Party health, mana and hero limit are restored before the manager goes inactive.
  /// </summary>
  public override void PostCombatCallback() {
    BattleArenaManager.Instance.LoadPartyState();
    BattleArenaManager.Instance.GoInactive();
  }
}

/// <summary>
/// A single authored wave entry. worthPoints and type are properties, which Unity's serializer
/// skips, so Validate fills them at runtime. minLevel and maxLevel bound GetNextWave's level filter
/// inclusively, and spawnInPhase matters only for boss waves.
/// </summary>
[System.Serializable]
public class BattleArenaWaveParams {
  public int worthPoints { set; get; }

  public EncounterSpawnParams encounterParams;
  public int minLevel = 1;
  public int maxLevel = 99;
  public int spawnInPhase = -1;
  public EArenaWaveType type { set; get; }
}

[System.Serializable]
public class BattleArenaParams : UnityEngine.ScriptableObject {
  /// <summary>
  /// Must run before the waves are used. It stamps each pooled wave with its pool's type, computes
  /// its points and warns about empty pools. The final boss is left out of the loop and stamped
  /// separately, with m_pointsPerFinalBoss as its worth instead of a tag score.
  /// </summary>
  public void Validate() {
    foreach (EArenaWaveType type in System.Enum.GetValues(typeof(EArenaWaveType))) {
      if (type == EArenaWaveType.FinalBoss) {
        continue;
      }

      BattleArenaWaveParams[] waveParams = GetWavesForType(type);
      if (waveParams.Length == 0) {
        UnityEngine.Debug.LogWarning("There are no " + type.ToString() + " waves supplied in Battle Arena " + this.name);
      }

      foreach (BattleArenaWaveParams waveParam in waveParams) {
        waveParam.type = type;
        UpdateWavePoints(waveParam);
      }
    }

    if (m_hasFinalBoss) {
      if (m_finalBoss == null) {
        UnityEngine.MonoBehaviour.print("There is no final boss provided for Battle Arena " + this.name);
      } else {
        m_finalBoss.type = EArenaWaveType.FinalBoss;
        m_finalBoss.worthPoints = m_pointsPerFinalBoss;
      }
    }
  }

  /// <summary>
  /// The arena is available once the highest unlocked hero level reaches its starting level.
  /// </summary>
  public bool IsUnlocked() {
    return (m_startingLevel <= Singleton<GameState>.Instance.GetHighestUnlockedHeroLevel());
  }

  /// <summary>
  /// Sorts ascending by spawnInPhase; equal phases compare as 0.
  /// </summary>
  static int SortBySpawnNumber(BattleArenaWaveParams a, BattleArenaWaveParams b) {
    if (a.spawnInPhase < b.spawnInPhase) {
      return -1;
    }
    else if (b.spawnInPhase < a.spawnInPhase) {
      return 1;
    }

    return 0;
  }

  /// <summary>
  /// Unknown tags score 0, which UpdateWavePoints relies on to skip tags that are not difficulty
  /// tags.
  /// </summary>
  public int GetPointValueForTag(string tag) {
    switch (tag) {
      case "fodder": {
          return m_pointsPerFodder;
        }
      case "soldier": {
          return m_pointsPerSoldier;
        }
      case "brute": {
          return m_pointsPerBrute;
        }
      case "elite": {
          return m_pointsPerElite;
        }
      case "miniboss": {
          return m_pointsPerMiniboss;
        }
      case "boss": {
          return m_pointsPerBoss;
        }
      default: {
          return 0;
        }
    }
  }

  /// <summary>
  /// Scores an explicit fighter id through its difficulty name; unknown ids score 0.
  /// </summary>
  public int GetValueOfFighter(string fighterId) {
    FighterRecord fighter = BaseRecord<FighterRecord>.Find(fighterId);
    if (fighter != null) {
      return GetPointValueForTag(fighter.GetFighterDifficultyName());
    }
    return 0;
  }

  /// <summary>
  /// Each tag entry scores only its first tag with a positive value, so ["cave","soldier","elite"]
  /// counts 2, not 7. Explicit fighter ids then add their own values.
  /// </summary>
  public void UpdateWavePoints(BattleArenaWaveParams wave) {
    wave.worthPoints = 0;
    // we are just using tags for now
    foreach (var entry in wave.encounterParams.fighterSpawnTags) {
      foreach (var tag in entry.tags) {
        int tagWorth = GetPointValueForTag(tag);
        if (tagWorth > 0) {
          wave.worthPoints += tagWorth;
          break;
        }
      }
    }

    foreach (var id in wave.encounterParams.fighterSpawnIds) {
      wave.worthPoints += GetValueOfFighter(id);
    }
  }

  /// <summary>
  /// Difficulty bands over GetNextWave's wave value from 0 to 1. Both ends are inclusive there, so
  /// a value on a shared edge such as 0.4 qualifies for both neighbouring bands.
  /// </summary>
  private const float FodderRangeMin = 0.0f;
  private const float FodderRangeMax = 0.2f;
  private const float EasyRangeMin = 0.2f;
  private const float EasyRangeMax = 0.4f;
  private const float AverageRangeMin = 0.4f;
  private const float AverageRangeMax = 0.6f;
  private const float HardRangeMin = 0.6f;
  private const float HardRangeMax = 0.8f;
  private const float AdvancedRangeMin = 0.8f;
  private const float AdvancedRangeMax = 1.0f;

  private static float GetMinRange(EArenaWaveType waveType) {
    switch (waveType) {
      case EArenaWaveType.Fodder: {
          return FodderRangeMin;
        }
      case EArenaWaveType.Easy: {
          return EasyRangeMin;
        }
      case EArenaWaveType.Average: {
          return AverageRangeMin;
        }
      case EArenaWaveType.Hard: {
          return HardRangeMin;
        }
      case EArenaWaveType.Advanced: {
          return AdvancedRangeMin;
        }
    }

    // Types without a band return -1 for both ends, which no clamped wave value can match, so boss
    // types never come from GetNextWave.
    return -1.0f;
  }

  private static float GetMaxRange(EArenaWaveType waveType) {
    switch (waveType) {
      case EArenaWaveType.Fodder: {
          return FodderRangeMax;
        }
      case EArenaWaveType.Easy: {
          return EasyRangeMax;
        }
      case EArenaWaveType.Average: {
          return AverageRangeMax;
        }
      case EArenaWaveType.Hard: {
          return HardRangeMax;
        }
      case EArenaWaveType.Advanced: {
          return AdvancedRangeMax;
        }
    }

    return -1.0f;
  }

  private BattleArenaWaveParams[] GetWavesForType(EArenaWaveType waveType) {
    switch (waveType) {
      case EArenaWaveType.Fodder: {
          return m_fodderWaves;
        }
      case EArenaWaveType.Easy: {
          return m_easyWaves;
        }
      case EArenaWaveType.Average: {
          return m_averageWaves;
        }
      case EArenaWaveType.Hard: {
          return m_hardWaves;
        }
      case EArenaWaveType.Advanced: {
          return m_advancedWaves;
        }
      case EArenaWaveType.Boss: {
          return m_bossWaves;
        }
    }

    // Unmapped types give an empty pool, which Validate reports as a warning.
    return new BattleArenaWaveParams[0];
  }

  /// <summary>
  /// A zero or negative m_maxPhases means no final-boss cutoff and no time limit in the manager.
  /// </summary>
  public bool IsEndless() {
    return m_maxPhases <= 0;
  }

  public bool HasRandomSpawnTags() {
    return m_enemySpawnTags.Length > 0;
  }

  /// <summary>
  /// Returns null when there are no tags; otherwise a uniform pick, since Random.Range with ints
  /// excludes the upper bound.
  /// </summary>
  public string GetRandomEnemySpawnTag() {
    if (m_enemySpawnTags.Length == 0) {
      return null;
    }
    int index = UnityEngine.Random.Range(0, m_enemySpawnTags.Length);
    return m_enemySpawnTags[index];
  }

  /// <summary>
  /// Turns progress into a difficulty value from 0 to 1 and picks uniformly among waves from
  /// matching bands whose level range contains level. For example, with 10 max phases, phase 2, 3
  /// fights per phase and fightsThisPhase 1: phaseAmount is 0.2 and the value is (1 + 0.2) / 3 =
  /// 0.4, so the Easy and Average pools both qualify. Endless arenas use a fixed phaseAmount of
  /// 0.5. Returns null when nothing fits.
  /// </summary>
  public BattleArenaWaveParams GetNextWave(int level, int fightsThisPhase, int phase) {
    float phaseAmount = (IsEndless() ? 0.5f : UnityEngine.Mathf.Lerp(0.0f, 1.0f, (float)phase / (float)m_maxPhases));
    float waveValue = UnityEngine.Mathf.Clamp((float)(fightsThisPhase + phaseAmount) / m_fightsPerPhase, 0.0f, 1.0f);

    List<BattleArenaWaveParams> validWaves = new List<BattleArenaWaveParams>();
    foreach (EArenaWaveType waveType in System.Enum.GetValues(typeof(EArenaWaveType))) {
      float min = GetMinRange(waveType);
      float max = GetMaxRange(waveType);
      if (min <= waveValue && waveValue <= max) {
        BattleArenaWaveParams[] waveParams = GetWavesForType(waveType);
        foreach (BattleArenaWaveParams waveParam in waveParams) {
          if (waveParam.minLevel <= level && waveParam.maxLevel >= level) {
            validWaves.Add(waveParam);
          }
        }
      }
    }

    if (validWaves.Count > 0) {
      int randomIndex = UnityEngine.Random.Range(0, validWaves.Count);
      return validWaves[randomIndex];
    }

    return null;
  }

  /// <summary>
  /// Finite arenas take only boss waves tagged for exactly this phase. Endless arenas accept any
  /// wave whose spawnInPhase is at or below the phase, including the default of -1. Returns null
  /// when none match.
  /// </summary>
  public BattleArenaWaveParams GetNextBossWave(int level, int phase) {
    List<BattleArenaWaveParams> validWaves = new List<BattleArenaWaveParams>();

    BattleArenaWaveParams[] waves = m_bossWaves;
    foreach (var wave in waves) {
      if ((IsEndless() && wave.spawnInPhase <= phase) || wave.spawnInPhase == phase) {
        validWaves.Add(wave);
      }
    }

    if (validWaves.Count > 0) {
      int randomIndex = UnityEngine.Random.Range(0, validWaves.Count);
      return validWaves[randomIndex];
    }

    return null;
  }

  public BattleArenaWaveParams GetFinalBossWave(int level) {
    if (m_hasFinalBoss) {
      return m_finalBoss;
    }

    return null;
  }

  public string m_locNameId;

  public string m_sceneInfoName;
  public string m_sceneInfoAssetBundle;

  public bool m_hasFinalBoss;
  public int m_unlockLevel = 10;

  /// <summary>
  /// The multiplier for phase n is m_startingMultiplier + (n-1) * m_multiplierIncreasePerPhase,
  /// with one extra increase when the final boss falls.
  /// </summary>
  public int m_startingMultiplier = 1;
  public float m_multiplierIncreasePerPhase = 1.0f;

  public int m_timeLimit = 10;  // minutes

  // Ex: m_startingLevel = 10, m_levelIncreasePerPhase = 2
  // Phase 1 it's level 10, Phase 2 is 12, Phase 3 is 14, etc
  public int m_startingLevel = 10;
  public float m_levelIncreasePerPhase = 2.0f;

  public int m_pointsPerFodder = 1;
  public int m_pointsPerSoldier = 2;
  public int m_pointsPerBrute = 3;
  public int m_pointsPerElite = 5;
  public int m_pointsPerMiniboss = 7;
  public int m_pointsPerBoss = 10;
  /// <summary>
  /// Validate assigns this as the final boss's worth.
  /// </summary>
  public int m_pointsPerFinalBoss = 30;

  public int m_fightsPerPhase = 3;

  public int m_maxPhases = 10;  // +1 for final boss! set to 0 to be endless

  /// <summary>
  /// When this is non-empty, each non-boss wave has one of these tags appended to its spawn tags.
  /// </summary>
  public string[] m_enemySpawnTags = new string[0];

  public BattleArenaWaveParams[] m_fodderWaves = new BattleArenaWaveParams[0];
  public BattleArenaWaveParams[] m_easyWaves = new BattleArenaWaveParams[0];
  public BattleArenaWaveParams[] m_averageWaves = new BattleArenaWaveParams[0];
  public BattleArenaWaveParams[] m_hardWaves = new BattleArenaWaveParams[0];
  public BattleArenaWaveParams[] m_advancedWaves = new BattleArenaWaveParams[0];
  public BattleArenaWaveParams[] m_bossWaves = new BattleArenaWaveParams[0];
  public BattleArenaWaveParams m_finalBoss = new BattleArenaWaveParams();
}

[System.Serializable]
public class BattleArenaRewardEntry {
  public BattleArenaRewardEntry() {
  }

  public enum RewardType {
    Item,
    AwardablePerkPoint,
  };

  public string id;
  public RewardType type;
  /// <summary>
  /// Threshold compared against this run's points times multiplier and against the stored best
  /// level.
  /// </summary>
  public int minPoints = 1;
}
}

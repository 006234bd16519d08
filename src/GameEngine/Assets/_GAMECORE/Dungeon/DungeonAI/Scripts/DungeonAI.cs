/*
 * Runs one enemy that roams the dungeon: it holds the encounter's spawn parameters, builds the
 * lead fighter's visual and behavior from loaded prefabs, and decides when contact with the player
 * starts turn-based combat. The setup order is SetSpawnParams, which generates the fighters and
 * picks the lead record, then SpawnVisual, which waits for that record's prefabs to load before
 * creating the behavior and the visual. Each Update counts down the timers for aggro disable,
 * speed and turn scaling, aggro range, stun, invulnerability and impact, sends any queued room
 * update and tests the combat trigger. Other AIs and systems reach it through SimpleEventSystem
 * events. Moves between the Alive, Dead and Disabled states are reported to the room as events.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.RVO;
using BC;
using AK;
using BC.AI;
using UnityEngine;
using BCDungeon;

public class DungeonAI : DungeonBehavior, ICombatBuffObject
{
	/// <summary>
	/// When set in the inspector, Start instantiates a copy of this asset and spawns the AI
	/// directly at directSpawnfighterLevel rather than waiting for an outside spawner to call
	/// SetSpawnParams.
	/// </summary>
	[SerializeField]
	BC.EncounterSpawnParams m_spawnParamPrefab;
	public BC.EncounterSpawnParams spawnParams
	{ 
		get { return m_assignedSpawnParams; }
		// The value must not be null because its canPickPocket is read at once.
		set
		{
			m_assignedSpawnParams = value;
			// Assigning new spawn params resets the pickpocket state, and an encounter that cannot
			// be pickpocketed counts as already pickpocketed.
			hasBeenPicketPocketed = !m_assignedSpawnParams.canPickPocket;
		}
	} 
	BC.EncounterSpawnParams m_assignedSpawnParams;
	[Tooltip("What the AI looks like running around the dungeon.")]
	GameObject prefab;
	bool m_debugShowingKillOption;
	GameObject m_comboEncounterEffect;
	public bool canNeverAggro { get; set; }
	/// <summary>
	/// canNeverAggro overrides everything else, so EnableAggro has no effect while it is set. The
	/// private setter writes only m_canAggro.
	/// </summary>
	public bool canAggro { get { return m_canAggro && !(canNeverAggro); } private set { m_canAggro = value; } }
	bool m_canAggro = true;

	public Transform visualTransform { get; private set; }

	public BC.SceneLoadInfo combatSceneOverride { get; set; }

	public bool withinComboEncounterRange { get; set; }
	GameObject comboEncounterEffect { get { return m_comboEncounterEffect; } }
	public bool inCombat
	{
		get { return m_inCombat; }
		set { m_inCombat = value; }
	}
	bool m_inCombat;
	Vector3 mSpawnedAt;
	bool mHasSpawned;
	Room mRoom;
	public BC.AI.DungeonAIPath aiPath { get; private set; }
	public Seeker seeker { get; private set; }
	public RVOController charController { get; private set; }

	public Vector3 animationMovement { get; private set; }

	public BCDungeon.EEncounterType encounterType { get; set; }

	bool manuallySpawned { get; set; }

	public float stunDuration { get; private set; }

	BC.DungeonFighterMaterialManager materialManager { get; set; }

	public GameObject visual { get; private set; }
	bool m_fighterTagsProcessed;
	Animator mVisualAnimator;
	public Animator visualAnimator
	{
		get { return mVisualAnimator; }
	}
	DungeonCharacterTriggers mVisualTriggers;
	public DungeonCharacterTriggers visualTriggers
	{
		get { return mVisualTriggers; }
	}
	BC.AI.AIBehavior behavioralTendencies { get; set; }
	BC.AICombatTrigger aiCombatTrigger { get; set; }
	public FighterRecord selectedDungeonFighterRecord { get; private set; }
	int selectedDungeonFighterIndex { get; set; }
	/// <summary>
	/// Fighter level used only on the direct-spawn path in Start.
	/// </summary>
	[SerializeField]
	int directSpawnfighterLevel = 1;
	float speedChangeDurationTimeSeconds { get; set; }
	float turnSpeedChangeDurationTimeSeconds { get; set; }
	/// <summary>
	/// Other code reads this value. SetAggroRangeMultiplier raises it, and Update puts it back to 1
	/// when aggroRangeDurationSeconds runs out.
	/// </summary>
	public float aggroRangeMultiplier { get; private set; }
	float aggroRangeDurationSeconds { get; set; }
	float disableAggroTimeSeconds { get; set; }
	float impactTimer { get; set; }
	
	float doManualCombatTestTimerSeconds { get; set; }

	/// <summary>
	/// Starting at float.MaxValue means no red damage tint shows before the first hit. Adding frame
	/// time to it leaves it at MaxValue.
	/// </summary>
	float mTimeSinceDamage = float.MaxValue;
	/// <summary>
	/// Seconds left during which damage calls are rejected. AddInvulnerabilityTime keeps it at zero
	/// or above.
	/// </summary>
	float mInvulnerableTime;
	public bool hasEmerge {get { return selectedDungeonFighterRecord != null && selectedDungeonFighterRecord.hasEmerge; }}
	public enum AIState
	{
	    Alive = 0,
	    Dead,
		Disabled
	}
	
	/// <summary>
	/// Static, so one console command turns off combat entry for every AI through
	/// handleCombatTrigger.
	/// </summary>
	public static bool combatDisabled { get; set; }
	
	bool enteringCombat { get; set; }
	/// <summary>
	/// This depends on the visual object existing, not on mHasSpawned.
	/// </summary>
	public bool hasSpawned { get { return visual != null; } }

	public bool isDead { get; private set; }
	public bool isEnabled { get; private set; } // disabled by dungeon events. State will be .Disabled
	public bool noAdjustmentWhenSpawning { get; set; }
	public bool hasBeenPicketPocketed { get; set; }
	/// <summary>
	/// Broadcast to every AI's setAIAggroStateHandler. If includeTimerDisabled is false, AIs whose
	/// timed aggro disable is still running stay disabled.
	/// </summary>
	public static void SetAllAIAggro(bool aggroState, bool includeTimerDisabled = false)
	{
		GenericContainer genContainer = new GenericContainer();
		genContainer.Set("aggroState", aggroState);
		genContainer.Set("includeTimerDisabled", includeTimerDisabled);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("setAIAggroState", genContainer);
	}
	AIState state { get; set; }
	public bool queueRoomStateUpdate { get; private set; }
	BC.HoveringText debugText { get; set; }
	/// <summary>
	/// Expects DungeonAIPath, Seeker, RVOController and a child named comboIndicator on this
	/// object. The combo indicator stays hidden until a visual is assigned. The aggro listener is
	/// registered here for the object's whole life and removed in OnDestroy.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		doManualCombatTestTimerSeconds = 0.0f;
		state = AIState.Alive;
		isEnabled = true;
		queueRoomStateUpdate = false;
		enteringCombat = false;
		aggroRangeMultiplier = 1.0f;
		materialManager = this.gameObject.GetComponent<DungeonFighterMaterialManager>();
		aiPath = this.gameObject.GetComponent<DungeonAIPath>();
		aiPath.controlledAI = this;
		seeker = this.gameObject.GetComponent<Seeker>();
		charController = this.gameObject.GetComponent<RVOController>();
		charController.enabled = Singleton<GlobalVars>.Instance.enablePathfinding;
		aiCombatTrigger = this.gameObject.GetComponentInChildren<AICombatTrigger>();
		m_comboEncounterEffect = MyExtensionMethods.FindChildByName(this.gameObject, "comboIndicator");
		m_comboEncounterEffect.SetActive(false);
		
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("setAIAggroState", setAIAggroStateHandler);
	}
	/// <summary>
	/// Records the spawn position and owning room first. The direct-spawn setup runs even for AIs
	/// outside the current room, and the early return then skips base.Start and the
	/// dungeonAISpawned event for them.
	/// </summary>
	protected override void Start()
	{
		mSpawnedAt = cachedTransform.position;
		mRoom = this.gameObject.GetComponentInParent(typeof(Room)) as Room;
		
		//if we spawned from here, need to set these up
		if (m_spawnParamPrefab != null)
		{
			spawnParams = (BC.EncounterSpawnParams)Instantiate(m_spawnParamPrefab);
			SetSpawnParams(spawnParams, directSpawnfighterLevel);
			SpawnVisual(false, true);
		}
	
		//get out early (don't start) if not the currentRoom
		if (DungeonMaster.Instance.currentDungeon != null && mRoom != DungeonMaster.Instance.currentDungeon.currentRoom)
		{
			return;
		}
		base.Start();
		
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("dungeonAISpawned");		
	}

	/// <summary>
	/// Re-enabling an object that already has a visual destroys it and spawns it again without
	/// building a new behavior. The chase listener is active only while enabled, matching
	/// OnDisable.
	/// </summary>
	void OnEnable()
	{
		//check if visual has been set up
		if (visual != null)
		{
			Destroy(visual);
			visual = null;
			SpawnVisual(false, false);
		}
		
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("dungeonAIBeginChase", OnBeginChase);
	}

	/// <summary>
	/// The idle sound is stopped on both the root and the visual, because it may have been posted
	/// on either.
	/// </summary>
	void OnDisable()
	{
		AkSoundEngine.PostEvent("stop_fighter_idle", this.gameObject);
		if (visual != null)
		{
			AkSoundEngine.PostEvent("stop_fighter_idle", visual);
		}
		
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("dungeonAIBeginChase", OnBeginChase);
	}

	/// <summary>
	/// If the debug fight/kill popup is open for this AI, its listener is removed so the popup
	/// never calls back into a destroyed object. Resources held by each fighter's record are then
	/// released.
	/// </summary>
	protected override void OnDestroy()
	{
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("dungeonAIBeginChase", OnBeginChase);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("setAIAggroState", setAIAggroStateHandler);
		
		if (m_debugShowingKillOption && ChoicePopupUI.InstanceNoCreate != null && ChoicePopupUI.InstanceNoCreate.onChoiceSelected != null)
		{
			ChoicePopupUI.Instance.onChoiceSelected.RemoveListener(DebugCombatChoice);
			ChoicePopupUI.Instance.Clear();
		}
		
		base.OnDestroy();
		
		foreach (var stat in spawnParams.fighterStats)
		{
			stat.record.ReleaseResources();
		}
	}
	
	/// <summary>
	/// Inactive objects ignore the broadcast.
	/// </summary>
	void setAIAggroStateHandler(GenericContainer data)
	{
		bool newAggroState;
		if (gameObject.activeInHierarchy && data.Get<bool>("aggroState", out newAggroState))
		{
			if (newAggroState)
			{
				// Defaults to true when the key is missing. Example: SetAllAIAggro(true) with
				// includeTimerDisabled false leaves an AI with 2.5 s of disable left disabled, and
				// Update re-enables it when that timer runs out.
				bool includeTimerDisabled = true;
				if (data.Get<bool>("includeTimerDisabled", out includeTimerDisabled))
				{
					// if we don't want to include timer disabled, return if we are currently timer disabled
					if (!includeTimerDisabled && disableAggroTimeSeconds > float.Epsilon)
						return;
				}
				// enable aggro
				EnableAggro();
			}
			else
			{
				DisableAggro();
			}
		}
	}
	
	/// <summary>
	/// The event names one target AI. Only that AI forwards BEGIN_CHASE to every PlayMaker FSM
	/// among its children.
	/// </summary>
	void OnBeginChase(GenericContainer data)
	{
		DungeonAI dungeonAI;
		if (data.Get<DungeonAI>("dungeonAI", out dungeonAI) && dungeonAI == this)
		{
			var fsms = GetComponentsInChildren<PlayMakerFSM>();
			foreach (var fsm in fsms)
			{
				fsm.SendEvent("BEGIN_CHASE");
			}
		}
	}

	/// <summary>
	/// Does nothing until a behavior has been created.
	/// </summary>
	public void ForceAggro(Vector3 targetPos)
	{
		if (behavioralTendencies != null)
		{
			behavioralTendencies.ForceAggro(targetPos);
		}
	}

	// spawns from a spawn point.  do not run Start & shit
	public void SetSpawnParams(EncounterSpawnParams encounterSpawnParams, int fighterLevel)
	{
		// The order matters: the property setter runs first, then fighters are generated at the
		// given level, and the lead record is then chosen from the generated IDs.
		spawnParams = encounterSpawnParams;
		spawnParams.GenerateSelectedFighters(fighterLevel);
		AssignFighterRecord();
	}
	/// <summary>
	/// The coroutine runs on this behaviour, so deactivating the object stops it before the visual
	/// exists.
	/// </summary>
	public void SpawnVisual(bool hasEmerge, bool createBehavior = true)
	{
		base.StartCoroutine(spawnVisual(hasEmerge, createBehavior));
	}	
	/// <summary>
	/// Needs selectedDungeonFighterRecord to be set. It waits one frame at a time until the dungeon
	/// prefab, and the behavior prefab if there is one, have loaded. If a visual already exists
	/// after the wait, it exits without touching the behavior.
	/// </summary>
	IEnumerator spawnVisual(bool hasEmerge, bool createBehavior = true)
	{
		while (!selectedDungeonFighterRecord.dungeonPrefab.isLoaded 
			|| (selectedDungeonFighterRecord.behavioralTendenciesPrefab != null && !selectedDungeonFighterRecord.behavioralTendenciesPrefab.isLoaded))
		{
			yield return null;
		}
		
		prefab = (GameObject)selectedDungeonFighterRecord.dungeonPrefab;
		if ( prefab == null )
		{
			Debug.Log("No prefab found on " + gameObject.name + " using spawn params: " + this.name + " for fighter: " + spawnParams.selectedFighterIDs[selectedDungeonFighterIndex], gameObject);
			BC.FatalError.Halt("No prefab found on " + gameObject.name + " using spawn params: " + this.name + " for fighter: " + spawnParams.selectedFighterIDs[selectedDungeonFighterIndex] );
		}
			
		if (visual != null)
		{
			yield break;
		}
			
		if (createBehavior)
		{
			CreateAIBehavior();
		}
		
		AssignDungeonVisual();

		//if we have emerge and it is not an impostor
		if (hasEmerge && mVisualAnimator.IsValid())
		{
			// An emerging AI gets ten times its aggro range for 10 seconds and is forced to aggro
			// toward the player, or toward its own position when no player exists, before the
			// Spawn animation starts.
			SetAggroRangeMultiplier(10.0f, 10.0f);
			ForceAggro(BehaviourSingleton<DungeonPlayer>.InstanceNoCreate != null ?
				BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position : cachedTransform.position);
			mVisualAnimator.SetBool("Spawn", true);
		}
	}
	
	/// <summary>
	/// Pathfinding is re-enabled only if the global setting allows it.
	/// </summary>
	public void EnablePathfinding()
	{
		charController.enabled = Singleton<GlobalVars>.Instance.enablePathfinding;
	}

	public void DisablePathfinding()
	{
		charController.enabled = false;
	}

	public void EnableAggro()
	{
		canAggro = true;
		// if no combat trigger, don't set it
		if (aiCombatTrigger != null)
		{
			aiCombatTrigger.canAggro = true;
			// One second later Update calls ManuallyCheckForCombat once, so a player already
			// inside the trigger is noticed without a new enter event.
			doManualCombatTestTimerSeconds = 1.0f;
		}
	}

	public void DisableAggro()
	{
		canAggro = false;
		// if no combat trigger, don't set it
		if (aiCombatTrigger != null)
		{
		    aiCombatTrigger.canAggro = false;
		    // Clearing enterCombat stops an already flagged contact from starting combat. Zeroing
		    // the timer cancels a pending manual check.
		    aiCombatTrigger.enterCombat = false;
			doManualCombatTestTimerSeconds = 0.0f;
		}
	}
	/// <summary>
	/// Update counts this down only once the visual exists and then calls EnableAggro. Example:
	/// DisableAggro(3) keeps aggro off for about three seconds of frames.
	/// </summary>
	public void DisableAggro(float duration)
	{
		disableAggroTimeSeconds = duration;
		DisableAggro();
	}

	/// <summary>
	/// Update resets the multiplier to 1 after durationSeconds.
	/// </summary>
	public void SetAggroRangeMultiplier(float _aggroRangeMultiplier, float durationSeconds)
	{
		aggroRangeMultiplier = _aggroRangeMultiplier;
		aggroRangeDurationSeconds = durationSeconds;
	}

	/// <summary>
	/// While root motion is playing, movement and turning are frozen for three frames' worth of
	/// time, about 0.05 s at 60 fps. Each moving frame renews this, and once motion stops Update
	/// restores both scales to 1. animationMovement keeps the last nonzero delta.
	/// </summary>
	public void OnVisualAnimationMotion(Vector3 delta)
	{
		if (delta.sqrMagnitude > float.Epsilon)
		{
			SetTurnSpeedScaling(0.0f, Time.deltaTime*3.0f);
			SetSpeedScaling(0.0f, Time.deltaTime*3.0f);
			animationMovement = delta;
		}
	}

	/// <summary>
	/// Treats the encounter as won outside combat. Loot goes to the inventory, and each living
	/// party hero gets XP for every enemy fighter. A roomInfoEvent carrying only encounterType is
	/// sent before the AI is marked dead. Update uses this when the AI falls below the kill height,
	/// and so does the debug auto-kill choice.
	/// </summary>
	public void KillAI()
	{
		//award dungeon fight xp
	    FightParams fightParameters = GetFightParams();
	    fightParameters.GiveFightLoot(GameState.Instance.inventory);
		List<FighterStats> partyHeroes = GameState.Instance.GetLivingPartyHeroes();
		AwardXPCalculator killEnemies = new AwardXPCalculator();
		foreach (FighterStats enemy in fightParameters.enemyFighterStats)
		{
			killEnemies.KilledEnemy(enemy);
		}
		foreach (FighterStats member in partyHeroes)
		{
			member.AddXP(killEnemies.GetAllAwardXP(member));
		}
		
		GenericContainer data = new GenericContainer();
		data.Set("encounterType", encounterType);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("roomInfoEvent", data);
		
		SetAIDead();
	}
	
	/// <summary>
	/// The mimic event is sent only when the first selected fighter ID matches, and only when
	/// marking the AI dead.
	/// </summary>
	public void SetAIDead(bool _isDead = true)
	{
		if (_isDead && spawnParams.selectedFighterIDs.Count > 0 && spawnParams.selectedFighterIDs[0] == "treasureElemental")
		{
			// this is to fix the disaapearign mimic bug
			GenericContainer data = new GenericContainer();
			data.Set("mimicUpdate", _isDead);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("mimicKilled", data);
		}

		isDead = _isDead;
		UpdateState();
		
		if (isDead && visual != null)
		{
			//stop idle sound
			AkSoundEngine.PostEvent("stop_fighter_idle", visual);
		}
	}
	
	public void SetAIEnabled(bool _enabled = true)
	{
		isEnabled = _enabled;
		UpdateState();
	}

	/// <summary>
	/// Disabled takes priority over Dead, and Dead over Alive. Example: an AI that is both dead and
	/// disabled reports Disabled.
	/// </summary>
	AIState GetNewState()
	{
		if (!isEnabled)
		{
			return AIState.Disabled;
		}
		
	    if (isDead)
	    {
	        return AIState.Dead;
	    }
		
	    return AIState.Alive;
	}

	/// <summary>
	/// Acts only when the state actually changes. Awake starts in Alive, so SetAIEnabled(true) on a
	/// fresh AI queues nothing.
	/// </summary>
	void UpdateState()
	{
	    AIState newState = GetNewState();
	    if (state != newState)
	    {
	        AIState lastState = state;
	        state = newState;
		
	        switch(newState)
	        {
	            case AIState.Alive:
	            {
	                // Becoming alive is queued and sent from the next Update rather than sent
	                // here.
	                this.queueRoomStateUpdate = true;
	                break;
	            }

	            case AIState.Dead:
	            {
	                if (lastState == AIState.Alive)
	                {
	                    // Only a move straight from Alive reports removal. A move from Disabled to
	                    // Dead sends nothing.
	                    DispatchRoomStateUpdate();
	                }
	                break;
	            }
				
				case AIState.Disabled:
				{
					if (lastState == AIState.Alive)
					{
						// Disabling sends postRoomUpdate instead of a roomInfoEvent.
						Singleton<SimpleEventSystem>.Instance.NotifyEvent("postRoomUpdate");
					}
					break;
				}

	            default:
	            {
	                break;
	            }
	        }
	    }
	}

	void DispatchRoomStateUpdate()
	{
	    GenericContainer data = new GenericContainer();

		// The key depends on the state when the update is sent, so a queued update reflects any
		// later state change.
		if (state == AIState.Alive)
		{
	        data.Set("encounterTypeAdded", encounterType);
		}
		else
		{
	        data.Set("encounterTypeRemoved", encounterType);
		}

	    Singleton<SimpleEventSystem>.Instance.NotifyEvent("roomInfoEvent", data);
	}

	/// <summary>
	/// Called every Update. Combat starts only if the trigger has flagged contact, the AI is not
	/// already in combat, it can aggro, combat is not globally disabled, no room is loading and a
	/// player exists that is not transitioning.
	/// </summary>
	void handleCombatTrigger()
	{
		if (aiCombatTrigger == null || !aiCombatTrigger.enterCombat || inCombat || !canAggro || combatDisabled || DungeonMaster.Instance.isLoadingRoom || 
			!BehaviourSingleton<DungeonPlayer>.Exists || BehaviourSingleton<DungeonPlayer>.Instance.isTransitioning)
		{
			return;
		}

		if (Singleton<GlobalVars>.Instance.combatOptional)
		{
			if (!ChoicePopupUI.Instance.IsShown())
			{
				// The popup is built only while not already shown, so the listener is added once
				// per showing. The flag lets OnDestroy clean it up.
				ChoicePopupUI.Instance.onChoiceSelected.AddListener(DebugCombatChoice);
				ChoicePopupUI.Instance.AddOption("Fight", true, false);
				ChoicePopupUI.Instance.AddOption("Auto Kill", false, false);
				ChoicePopupUI.Instance.ShowAndDebugPause();
				m_debugShowingKillOption = true;
			}
		}
		else
		{
			StartEncounter();
		}
	
	}
	
	/// <summary>
	/// A true result starts the encounter and false auto-kills the AI. A null result only removes
	/// the listener.
	/// </summary>
	void DebugCombatChoice(object result)
	{
		m_debugShowingKillOption = false;
		ChoicePopupUI.Instance.onChoiceSelected.RemoveListener(DebugCombatChoice);
		if (result != null)
		{
		    bool doCombat = (bool)result;
			if (doCombat)
			{
				StartEncounter();
			}
			else
			{
				KillAI();
			}
		}
	}

	/// <summary>
	/// Lazy iterator over nearby AIs within the player's combo range, excluding this one and any
	/// that cannot combo. It needs a current dungeon and an existing DungeonPlayer.
	/// </summary>
	IEnumerable<DungeonAI> FindComboEncounters()
	{
		List<DungeonAI> ais = new List<DungeonAI>();
		DungeonMaster.Instance.currentDungeon.FindAIs(ais, cachedTransform.position, DungeonPlayer.InstanceNoCreate.GetComboEncounterRange());
		foreach (DungeonAI ai in ais)
		{
			if (ai != this && ai.CanCombo())
				yield return ai;
		}
	}

	/// <summary>
	/// True when the behavior can see the player within 30 or its current behavior is exactly one
	/// of the listed types. Subclasses do not match, and without a behavior the answer is false.
	/// </summary>
	public bool CanCombo()
	{
		if (behavioralTendencies != null)
		{
			System.Type currBehaviorType = null;
			if (behavioralTendencies.currentBehavior != null)
			{
				currBehaviorType = behavioralTendencies.currentBehavior.GetType();
			}
			return behavioralTendencies.CanSeePlayer(30.0f) || currBehaviorType == typeof(ChaseBehavior) || currBehaviorType == typeof(SpawnObjectBehavior) || currBehaviorType == typeof(FleeBehavior) ||currBehaviorType == typeof(AlertBehavior);			
		}
		return false;
	}

	FightParams GetFightParams()
	{
		FightParams fightParameters = spawnParams.GetFightParams();
		return fightParameters;
	}

	/// <summary>
	/// The local spawnParams list hides the property, which is why this.spawnParams is used. This
	/// AI is always first in both lists. Every participant is marked inCombat before launch so that
	/// none triggers a second encounter.
	/// </summary>
	public void StartEncounter()
	{
		List<DungeonAI> ais = new List<DungeonAI>();
		List<EncounterSpawnParams> spawnParams = new List<EncounterSpawnParams>();
		Singleton<BattleParams>.Instance.activePlayerFighter = DungeonPlayer.Instance.currFighterStats;
		spawnParams.Add(this.spawnParams);
		ais.Add(this);
		inCombat = true;
		foreach (DungeonAI combos in FindComboEncounters())
		{
			if (combos.gameObject.activeInHierarchy)
			{
				spawnParams.Add(combos.spawnParams);
				ais.Add(combos);
				combos.inCombat = true;
			}
		}
		Singleton<BattleParams>.Instance.fights = FightParams.BuildFightParamsFromSpawnParams(spawnParams);

		// With a scene override, the current combat scene is unloaded before the override is
		// loaded.
		if (combatSceneOverride != null && !combatSceneOverride.sceneName.Blank())
		{
			DungeonMaster.Instance.UnloadCombatScene();
			DungeonMaster.Instance.LoadCombatScene(combatSceneOverride);
		}
		// The first argument is true only when more than one fight was built, meaning a combo
		// encounter.
		DungeonManager.Instance.LaunchEncounter(Singleton<BattleParams>.Instance.fights.Count > 1, ais);
	}

	protected override void Update()
	{
		base.Update();
		
		//if we fell off the dungeon, remove AI
		if (cachedTransform.position.y < Singleton<GlobalVars>.Instance.dungeonKillHeight)
		{
			// Falling below the kill height counts as a kill, and nothing else runs this frame.
			KillAI();
			return;
		}
		
		//check if we need to send a room state update
		if (queueRoomStateUpdate)
		{
			// The flag is cleared before dispatching, so a queued update is sent once.
			queueRoomStateUpdate = false;
			DispatchRoomStateUpdate();
		}
		
		//update overlays on dudes
		foreach (var stat in spawnParams.fighterStats)
		{
			stat.DungeonUpdate();
		}
		// This is to simulate proximity from the dungeon player
		if (doManualCombatTestTimerSeconds > 0.0f && aiCombatTrigger != null)
		{
			doManualCombatTestTimerSeconds -= Time.deltaTime;
			if (doManualCombatTestTimerSeconds <= 0.0f)
			{
				aiCombatTrigger.ManuallyCheckForCombat();
			}
		}

		handleCombatTrigger();

		// The timed aggro disable only counts down once the visual exists, so time spent loading
		// does not use it up.
		if (hasSpawned && disableAggroTimeSeconds > 0.0)
		{
			disableAggroTimeSeconds -= Time.deltaTime;
			if (disableAggroTimeSeconds <= 0.0f)
			{
				EnableAggro();
			}
		}

		if (impactTimer > 0.0f)
		{
			impactTimer -= Time.deltaTime;
			if (impactTimer <= 0.0f && visualAnimator != null)
			{
				visualAnimator.ResetTrigger("Impact");
			}
		}
		if (comboEncounterEffect != null)
		{
			// The combo indicator's animator is looked up every frame.
			var comboAnim = comboEncounterEffect.GetComponentInChildren<Animator>();

			if (comboAnim.IsValid())
			{
				comboAnim.SetBool("InRange", withinComboEncounterRange);
			}
		}
		if (speedChangeDurationTimeSeconds > 0.0f)
		{
			speedChangeDurationTimeSeconds -= Time.deltaTime;
			if (speedChangeDurationTimeSeconds <= 0.0f)
			{
				SetSpeedScaling(1.0f);
			}
		}
		
		if (turnSpeedChangeDurationTimeSeconds > 0.0f)
		{
			turnSpeedChangeDurationTimeSeconds -= Time.deltaTime;
			if (turnSpeedChangeDurationTimeSeconds <= 0.0f)
			{
				SetTurnSpeedScaling(1.0f);
			}
		}
		
		if (aggroRangeDurationSeconds > 0.0f)
		{
			aggroRangeDurationSeconds -= Time.deltaTime;
			if (aggroRangeDurationSeconds <= 0.0f)
			{
				aggroRangeMultiplier = 1.0f;
			}
		}
		
		//if stunned, check if we need to update the animator
		if (mVisualAnimator.IsValid())
		{
			mVisualAnimator.SetBool("Stunned", stunDuration > 0.0f);
		}
		// The negative time counts invulnerability down, and AddInvulnerabilityTime stops it at
		// zero.
		AddInvulnerabilityTime(-Time.deltaTime);
		mTimeSinceDamage += Time.deltaTime;
		if (visualTriggers != null)
		{
			// The character is tinted red for 0.3 s after each accepted hit.
			if (mTimeSinceDamage < 0.3f)
			{
				visualTriggers.characterColor = Color.red;
			}
			else
			{
				visualTriggers.characterColor = Color.white;
			}
		}
		
		if (stunDuration > 0.0f)
		{
			// Movement is stopped every frame while stunned, and stunDuration is kept from going
			// below zero.
			if (behavioralTendencies != null) behavioralTendencies.StopMovement();
			stunDuration -= Time.deltaTime;
			stunDuration = Mathf.Max(0.0f, stunDuration);
		}
		
		if (Singleton<GlobalVars>.Instance.dungeonShowAIBehaviors)
		{
			if (this.debugText == null)
			{
				// The debug text component is added on first use and then only enabled or
				// disabled.
				this.debugText = gameObject.AddComponent<HoveringText>();
			}
			debugText.Enable();
			string debugString = behavioralTendencies != null ? behavioralTendencies.currentBehaviorName : string.Empty;
			debugString += "\nCan Aggro: " + canAggro;
			debugString += "\nCan Pick Pocket: " + !hasBeenPicketPocketed;
			debugText.SetText(debugString);
		}
		else if (this.debugText != null)
		{
			debugText.Disable();
		}
	}
	
	/// <summary>
	/// Vector3.normalized gives a zero direction when the position equals the AI's own position.
	/// </summary>
	public void LookAt(Vector3 position)
	{
		aiPath.lookDirOverride = (position - cachedTransform.position).normalized;
	}

	/// <summary>
	/// Pass a negative time to count down. The result never goes below zero. Example: 0.1 left
	/// minus a 0.3 frame gives 0.
	/// </summary>
	public void AddInvulnerabilityTime(float time)
	{
		mInvulnerableTime += time;
		if (mInvulnerableTime < 0)
			mInvulnerableTime = 0;
	}
	
	/// <summary>
	/// Stealth is revealed for the given duration even when no stun is applied because the duration
	/// is zero or less or the target is immune. A new stun replaces the remaining time, so 2 s left
	/// followed by Stun(1) leaves 1 s.
	/// </summary>
	public void Stun(float duration)
	{
		var stealth = gameObject.GetComponentInChildren<BC.AI.Stealth>();
		if (stealth != null)
			stealth.ForceVisible(duration);
		
		if (duration <= 0)
			return;
		
		//Check if we're invulnerable to stun
		if (spawnParams != null && spawnParams.isImmuneToStun)
			return;
		
		stunDuration = duration;
		if (mVisualAnimator.IsValid())
		{
			mVisualAnimator.SetTrigger("JustStunned");
		}
	}
	
	/// <summary>
	/// Returns false with no side effects while invulnerable. Otherwise it reveals stealth for 1 s,
	/// triggers Impact (Update resets it after 0.25 s), applies the damage, tells the behavior,
	/// restarts the red tint and adds invulnerableTime. Example: invulnerableTime 0.5 rejects hits
	/// for the next 0.5 s.
	/// </summary>
	public bool ApplyDamage(float min, float max, float invulnerableTime, bool doImpact = true)
	{
		if (mInvulnerableTime > 0)
			return false;
		
		var stealth = gameObject.GetComponentInChildren<BC.AI.Stealth>();
		if (stealth != null)
			stealth.ForceVisible(1.0f);
		
		if (visualAnimator && doImpact)
		{
			impactTimer = 0.25f;
			visualAnimator.SetTrigger("Impact");
		}
		
		//actually do the damage
		spawnParams.ApplyDamage(min, max);
		if (behavioralTendencies != null)
		{
			behavioralTendencies.DamageTaken();
		}
	
		mTimeSinceDamage = 0.0f;
		AddInvulnerabilityTime(invulnerableTime);
		return true;
	}
	
	/// <summary>
	/// Same flow as ApplyDamage. minHealthPctRemaining is passed through to the spawn params.
	/// </summary>
	public bool ApplyPercentageDamage(float minPercentage, float maxPercentage, float invulnerableTime, bool doImpact = true, float minHealthPctRemaining = 0.0f)
	{
		if (mInvulnerableTime > 0)
			return false;
		
		var stealth = gameObject.GetComponentInChildren<Stealth>();
		if (stealth != null)
			stealth.ForceVisible(1.0f);

		if (visualAnimator && doImpact)
		{
			impactTimer = 0.25f;
			visualAnimator.SetTrigger("Impact");
		}
		
		//actually do the damage
	    spawnParams.ApplyPercentageDamage(minPercentage, maxPercentage, minHealthPctRemaining);
		if (behavioralTendencies != null)
		{
			behavioralTendencies.DamageTaken();
		}

		mTimeSinceDamage = 0.0f;
		AddInvulnerabilityTime(invulnerableTime);
		return true;
	}
	
	/// <summary>
	/// Negative scales are clamped to 0. This does nothing without a behavior and leaves any
	/// running duration timer alone, which will still reset the scale to 1 later.
	/// </summary>
	public void SetSpeedScaling(float speedScale)
	{
		if (behavioralTendencies != null)
		{
			speedScale = Mathf.Max(0.0f, speedScale);
			behavioralTendencies.moveSpeedScaling = speedScale;
		}
	}

	void SetTurnSpeedScaling(float turnSpeedScaling)
	{
		if (behavioralTendencies != null)
		{
			turnSpeedScaling = Mathf.Max(0.0f, turnSpeedScaling);
			behavioralTendencies.turnSpeedScaling = turnSpeedScaling;
		}
	}
	
	/// <summary>
	/// Update restores turning to 1 once durationSeconds has elapsed.
	/// </summary>
	public void SetTurnSpeedScaling(float turnSpeedScaling, float durationSeconds)
	{
		SetTurnSpeedScaling(turnSpeedScaling);
		turnSpeedChangeDurationTimeSeconds = durationSeconds;
	}

	/// <summary>
	/// Update restores speed to 1 once durationSeconds has elapsed.
	/// </summary>
	public void SetSpeedScaling(float speedScale, float durationSeconds)
	{
		SetSpeedScaling(speedScale);
		speedChangeDurationTimeSeconds = durationSeconds;
	}
		
	public void AssignFighterRecord()
	{
        if (selectedDungeonFighterRecord != null)
        {
            selectedDungeonFighterRecord.ReleaseResources();
        }
        
		prefab = null;
		// The record and index are cleared first, so a failed validation or an out-of-range lead
		// index leaves no record. SpawnVisual and GetLeadFighter both need one.
		selectedDungeonFighterIndex = -1;
        selectedDungeonFighterRecord = null;
		if (spawnParams.Validate(gameObject))
		{
			//set up the record
			//we base the dungeon model on the spawn params
			selectedDungeonFighterIndex = spawnParams.GetLeadFighterIndex();
			if (selectedDungeonFighterIndex >= 0 && selectedDungeonFighterIndex < spawnParams.selectedFighterIDs.Count)
			{
				selectedDungeonFighterRecord = FighterRecord.Find(spawnParams.selectedFighterIDs[selectedDungeonFighterIndex]);
				// A resource reference is added for every selected fighter's record, not only the
				// lead's.
				foreach (string id in spawnParams.selectedFighterIDs)
				{
					var record = FighterRecord.Find(id);
					if (record != null)
					{
						record.AddRefResources();
					}
				}
			}
			else
			{
				selectedDungeonFighterRecord = null;
			}
		}
	}

	void CreateAIBehavior()
	{
		//attach the behavior
		var behaviorPrefab = selectedDungeonFighterRecord.behavioralTendenciesPrefab;
		if (behaviorPrefab != null)
		{
			if (behavioralTendencies != null)
			{
				Destroy(behavioralTendencies.gameObject);
			}
			
			// Any earlier behavior object is destroyed and replaced. If the record has no behavior
			// prefab, the earlier behavior is kept. The new one is parented at this object's
			// origin with no rotation.
			var behavioralGO = Instantiate(behaviorPrefab.asset) as GameObject;
			behavioralTendencies = behavioralGO.GetComponent<BC.AI.AIBehavior>();
			Transform behaviorTransform = behavioralGO.transform;
			behaviorTransform.parent = cachedTransform;
			behaviorTransform.localPosition = Vector3.zero;
			behaviorTransform.localRotation = Quaternion.identity;
			behavioralTendencies.controlledDungeonAI = this;
		}
	}

	/// <summary>
	/// The combo indicator is detached before the old visual is destroyed, because it was parented
	/// under that visual and would be destroyed with it. If there is no prefab, the indicator stays
	/// active and unparented.
	/// </summary>
	public void AssignDungeonVisual()
	{
		m_comboEncounterEffect.SetActive(true);
		m_comboEncounterEffect.transform.SetParent(null, false);
		
		if (prefab == null)
			return;
		if (visual != null)
		{
			Destroy(visual);
		}
		
		var portrait = MyExtensionMethods.FindChildByName(gameObject, "visual");
		
		visual = Instantiate(prefab);
		visualTransform = visual.transform;
		visualTransform.SetParent(portrait.transform, false);
		//slave the combo effect to the visual, but don't inherit scale
		m_comboEncounterEffect.transform.SetParent(visualTransform, false);
		// Inverse lossy scale keeps the indicator at world scale 1. Example: a visual at scale 2
		// gives a local scale of 0.5.
		Vector3 parentScale = visualTransform.transform.lossyScale;
		m_comboEncounterEffect.transform.localScale = new Vector3(1 / parentScale.x, 1 / parentScale.y, 1 / parentScale.z);
	
		mVisualAnimator = visual.GetComponent<Animator>();
		mVisualTriggers = visual.GetComponent<DungeonCharacterTriggers>();
		
		var dungeonMovementOverride = visual.gameObject.GetComponent<BC.AI.DungeonMovementOverride>();
		if (behavioralTendencies != null)
		{
			if (dungeonMovementOverride != null)
			{
				behavioralTendencies.walkSpeed = dungeonMovementOverride.walkSpeed;
				behavioralTendencies.runSpeed = dungeonMovementOverride.runSpeed;
				behavioralTendencies.defaultTurnSpeed = dungeonMovementOverride.turnSpeed;
			}
			else
			{
				// Without a movement override on the visual, the behavior's own turnSpeed becomes
				// its default.
				behavioralTendencies.defaultTurnSpeed = behavioralTendencies.turnSpeed;
			}
		}
		
		if (materialManager != null)
		{
			materialManager.Initialize(charController, visual);
		}
		
		if (!noAdjustmentWhenSpawning)
		{
			// Unless noAdjustmentWhenSpawning is set, the AI is lifted 2 units on every visual
			// assignment.
			cachedTransform.position = cachedTransform.position + Vector3.up * 2.0f;
		}
	}

	/// <summary>
	/// selectedDungeonFighterIndex is -1 unless AssignFighterRecord found a valid lead, so call
	/// this only after that succeeds.
	/// </summary>
	public FighterStats GetLeadFighter()
	{
		return spawnParams.fighterStats[selectedDungeonFighterIndex];
	}
	
	public List<FighterStats> GetAllFighters()
	{
		return spawnParams.fighterStats;
	}

	/// <summary>
	/// bool.Parse accepts only true or false, ignoring case. Other text throws, and calling with no
	/// arguments leaves the setting unchanged.
	/// </summary>
	[Tilde.ConsoleCommand("disable_combat", "Disable dungeon AI from entering turn-based combat mode.")]
	public static void Command_DisableCombat(string[] vals)
	{
		if (vals != null &&
		    vals.Length >= 1)
		{
			combatDisabled = bool.Parse(vals[0]);
		}
	}
}

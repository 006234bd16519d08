/*
 * Holds one shared set of game-wide tuning values, feature switches and debug flags as properties,
 * with the defaults assigned in the constructor. Configuration text can come from a file on disk,
 * a Resources text asset or a raw string. RunString reads it line by line and skips blanks and '#'
 * comments. Each remaining line either goes to the console as a command or, in public-only mode,
 * is applied as "set name value" through Set, which finds the property by reflection and parses
 * the text by the property's type. Lines run in order, so later lines override earlier ones and
 * the defaults. A few setters act at once: they set the engine frame rate, resize the dungeon
 * camera's render target, or raise events on the shared event system.
 */
using UnityEngine;

namespace BC
{
	/// <summary>
	/// Reached as Singleton&lt;GlobalVars&gt;.Instance. RunString's public-only path also writes
	/// through that singleton rather than through this, so both are one object only when this
	/// instance is the singleton.
	/// </summary>
	public class GlobalVars : Singleton<GlobalVars>
	{
		/// <summary>
		/// Defaults go through the property setters, so any clamping or side effect in a setter
		/// runs here too. Order matters wherever one setter reads another property, as with the
		/// dungeon move speed pair further down.
		/// </summary>
		public GlobalVars()
		{
			disableMoviePlayerBG = false;
			
			saveBeforeCombat = true;
			
			enableAssetBundleUnloading = false;
			
			newGamePlusEncounterLevelIncrease = 3;
			
			stallUntilSaveComplete = false;
			
			dungeonRoomTransitionGCCollectEnabled = true;
			
			playIntroMovieAtMainMenuStart = false;
			
			alwaysLogStackTrace = true;
			
			dungeonMaxDistToLoadFighterAssets = int.MaxValue;
			
			gridDebugEnabled = false;
			
			dungeonViewCullScale = 0.75f;
			
			dungeonDeferPathfindingGeneration = false;
			
			worldMapAirshipPiratesEnabled = false;

            // These docked and handheld heights are only stored. Only the
            // dungeonCameraRenderHeight setter resizes the render target, and this constructor
            // never assigns that property.
            switchDungeonCameraRenderHeightDocked = 768;
            switchDungeonCameraRenderHeightHandheld = 576;

			singleStackPostProcessingQuality = 3;

			disableDungeonCharacterShader = false;
			
			dungeonCameraRenderToTexture = true;
			
			forceDisableSingleStackPostProcessing = false;
			
			forceVolumetricFogDisabled = false;
			
			showDungeonMapIcons = false;
			
			dungeonKillHeight = -50.0f;
			
			achievementsEnabled = true;
			
			globalAggroRangeMultiplier = 1.0f;
			
			maxDungeonDifficultyAllowingSaves = 1;
			
			timeSecondsToShowFrameDrop = 5f;
			
			frameRatePercentageVarianceToReport = 0.5f;
			
			sendPlatformAchievements = false;
			
			maxCastSpeed = 15.0f; // mostly for summons
			
			// The fishing values come in min/max pairs, and each default pair has its min below
			// its max. Wander wait runs 0.15 to 0.3, wander speed 0.4 to 0.8, attract probability
			// 0.1 to 1.0 and attract distance 2 to 5.
			minFishWanderWaitTime = 0.15f;
			maxFishWanderWaitTime = 0.3f;
			
			minFishWanderSpeed = 0.4f;
			maxFishWanderSpeed = 0.8f;
			
			minFishAttractProbability = 0.1f;
			maxFishAttractProbability = 1.0f;
			
			minFishAttractDistance = 2.0f;
			maxFishAttractDistance = 5.0f;
			
			fishHookDistance = 0.032f;
			
			minFishCastMagnitude = 0.2f;
			
			fishLureWaitTimeSeconds = 5f;
			
			maxReelSpeed = 3f;
			
			dungeonEncounterRespawnProbability = 0.3f;
			
			dungeonSaveCompatibilityMinChangelist = 0;
			
			autosaveDungeons = true;
			
			dungeonPlayerCameraStiffness = 0.042f;
			
			fishingEnabled = false;
			
			worldMapCameraPanEnabled = true;
			worldMapShowParty = true;
			
			sendAnalytics = false;
			
			titleSafeScale = 1.0f;
		
			enableDialogueDelay = true;
			dialogueDelayTimePerChar = 0.03f;
			dialogueBubbleDelayTime = 0.5f;
			
			moveSpeedAccelerationTimeSeconds = 0.2f;
			moveSpeedDecelerationTimeSeconds = 0.1f;
			
			worldMapMoveSpeedAccelerationTimeSeconds = 0.2f;
			worldMapMoveSpeedDecelerationTimeSeconds = 0.6f;
			
			worldMapPlayerTurnSpeed = 7f;
			
			worldMapPlayerMoveSpeedMin = 1.1f;
			
			terrainEdgeDetectionEnabled = true;
			terrainEdgeThreshold = 0.1f;
	
			showCombatMenuDelayTimeSeconds = 1.0f;
			
			showDungeonMenuDelayTimeSeconds = 1.0f;
			
			showHelpScreenOnDungeonStart = false;
			
			showCombatHelpScreenOnFirstFight = false;
			
			currentPlayerId = 0;
			
			enableSteam = false;
			
			requireLaunchThroughSteam = false;
			
			forceDisablePostEffects = false;
			
			forceDisableSSAO = false;
			forceDisableBloom = false;
			forceDisableDOF = false;
			
			enableTutorials = true;
			
			enableSubtitles = true;

			alwaysShowChangelistNumber = false;
			
			neverShowChangelistNumber = false;

			maxPerkPoints = 368;
			
			dungeonInvulnarableTimeAfterCombat = 2.0f;

            maxEvadePercentChance = 75f; // so you can't evade 100% of the time

			altPortraits = false;
			
			showEnglishIfLocNotFound = false;
			
			enablePathfinding = true;

			playVideos = true;
			
			clickHoldToMove = false;
			clickToMoveNormValue = 100f;
			// Vector2 is not one of the four types Set converts, so a "set" line for this name
			// changes nothing through Set and this default stays.
			clickToMoveDungeonOffset = new Vector2(0f, -15f);
			
			combatDialogueDefaultCharacterCount = 70;
			
			combatDialogueTimePerExtraCharacter = 0.06f;
			
			killPauseTime = 0.3f;
			
			lastKillSlomoTime = 1.5f;

			hideUI = false;
			
			fpsStartsActive = false;
			
			loadRetailConfig = false;
			
			qualitySelectorLevel = 3;

			autoSave = true;
			
			autoSaveOnExit = true;

			debugHideStartGame = false;
			
			demoTimerMinutes = 30;
			
			showMapSelect = false;
			
			endDemoOnDeath = false;
			
			demoMode = false;
			
			debugKeys = false;

			worldMapShowPlayerMoveNodes = false;
			
			enableAIDebugBehaviorLog = false;
			
			showSafeFrame = false;
		
			combatFighterDebug = false;
			
			mapNodeDebug = false;
			
			debugInfoDisplayResourceMode = 0;
			
			reportPendingResourceLoads = false;
			reportResourceLoadTimes = false;
			
			combatShowDamageNumbers = true;
			combatShowEnemyUI = true;
			
			combatLog = false;
			combatAllCrits = false;
			combatMinOneDamage = true;
			
			combatDefaultPassTime = 2f;
			
			combatAICastThinkTime = 5f;
			
			combatDisableAI = false;
			combatControlEnemies = false;
	
			combatUpdateSpeedMultiplier = 25f;

			combatSupressCameraAnimation = false;
			
			freeCamera = false;
			
			useHeroLevelAsEnemyLevel = false;
			
			enableSRDebugger = true;
			
			trapsAffectOnlyCurrentHero = true;
			trapsPercentileDamage = true;
			
			disableNonDebugKeyboardIfJoypad = false;
			
			enableHiddenBestiaryEntries = false;
			enableAllBestiaryKnowledge = false;
			
			disableDungeonCreatureAggro = false;
			
			worldMapFreeWalk = false;
			
			combatOptional = false;
			
			scaleItemsToHeroLevel = false;
			
			hideLocWarnings = false;
			
			onLevelUpRestoreHealth = true;
			onLevelUpRestoreMana = true;
			onLevelUpRestoreSkills = true;
			
			disableInputPrompts = false;
			
			minimapDebug = false;
			
			rumbleEnabled = true;
			
			combatDialogue = true;
			
			allBookUnlocked = false;
			
			bestiaryToasts = true;
			
			maxFighterLevel = 30;
	
			combatIntroMaxOffsetSeconds = 0.3f;
			
			selectablePerkUnlockLevelModifier = 0;
			
			showBookUIPlayerModels = true;
			showBookUIBestiaryModels = true;

			dungeonAIDebugPathing = false;

			debugHeroLimitSegments = 0;
			
			debugLogResourceSystem = false;
			
			showAllDungeonCodex = false;
			
			fogOfWarEnabled = true;
			
			debugMapRoomName = false;
			debugShowMapNodeEncounters = false;
			
			showLoadDetails = false;
			showLoadingTime = false;
			showLoadingBar = false;
			
			showInteractOutline = true;
			showCombatOutline = true;
			
			useOutlinePostEffect = true;

			debugShowAllFishiary = false;
			
			debugShowCredits = true;
			
			enableLocFontSwap = true;
			
			editorForceLoadAllResources = true;
			editorNeverUnloadResources = true;
			
			loadFighterCombatResourcesEarly = false;
			
			loadEnemyEffectsInBackground = true;
			
			preloadHeroEffects = true;
			
			useShatterScreenshot = true;
	
			enableStationUIEffects = false;
			
			debugSuppressBook = true;
			
			debugWorldMapFreePan = false;
			debugWorldMapAlwaysTeleport = false;
			
			debugHideGameManual = false;
			
			debugShownDemoButtons = string.Empty;
			
			debugForceLanguage = string.Empty;
			
			// Whether we want to see platform achievements in popup windows (in addition to by writing into the console and having Tilde show a popup window)
			debugNonPlatformAchievementToasts = false;
			
			debugDoNotForceWatchIntro = true;
			debugDontCycleLoadingScreens = false;
			
			debugAllowBCDevCfgFile = true;
			
			debugRunMemoryTest = false;
			
			debugWriteDungeonReports = false;
			
			encryptSaves = false;
			debugLoadUnencryptedSaves = true;

			debugGodModeHeroes = false;
			debugGodModeEnemies = false;
			debugAIControlHeroes = false;
			debugRespawnAIAfterCombat = false;
			debugAutoWinCombat = false;
			
			// Change default loadouts for new games
			newGameLoadout = null;
			
			goldPerEncounterPoint = 1f;
			goldPercentageIncreasePerLevel = 15f;
			goldVariancePercentage = 20f;
			goldChestPercentageIncreasePerLevel = 15f;
			goldChestVariancePercentage = 20f;
			
			goldHardRewardMultiplier = 1.05f;
			goldVeryHardRewardMultiplier = 1.1f;

			goldToRestPerLevel = 2f;
			
			newGameStartingHeroLevel = 1;
			newGameStartingHeroXP = 0;
			newGameStartingHeroes = "gully";
	
			// Copies whatever newGameStartingHeroes holds at this point, so this line must stay
			// after that assignment. A later change to newGameStartingHeroes, for example from a
			// config line, is not carried over into debugStartingHeroes.
			debugStartingHeroes = newGameStartingHeroes;
			
			preloadFighters = string.Empty;
			
			preloadAssetBundles = string.Empty;
	
			combatDamageMitigationMaxPercent = 60f;
	
			combatDamageMitigationGrowthRate = 0.0027f;
			
			combatArmorRequirementPerLevelGrowthRate = 0.15f;
	
			combatMaxCritStat = 400f;
			
			combatXPPerLevel = 50000;
			
			combatConsumeCostsOnPerform = true;
			
			combatInitialRecoverTimeRange = 0.5f;
			combatMaxLimit = 300f;
			
			combatDamageTakenToLimitRatioBase = 4f;
			combatDamageTakenToLimitRatioRate = 0.15f;
	
			combatDamageDealtToLimitRatioBase = 6f;
			combatDamageDealtToLimitRatioRate = 0.15f;
			
			combatRedManaUsedToLimitRatioBase = 6f;
			combatRedManaUsedToLimitRatioRate = 0.15f;
	
			combatCastTimeLimitBase = 0f; 
			combatCastTimeLimitMultiplier = 0f;
			
			combatScaleToLevelRate = 0.15f;
			
			combatClickableBoxSizeScale = 1.25f;
			
			percentageHealthToRecoverAfterKO = 5.0f;
			
			fighterKnockoutEnabled = true;
			
			damageShieldPercentOfHealth = 50.0f;
			
			fleeDisabled = false;
			fleeAllyStunTimeMin = 5.1f;
			fleeAllyStunTimeMax = 5.5f;
	
			fleePercentChance = 50.0f;
			
			fleeDisableCombatDurationSeconds = 5f;
			
			loadMainMenuBackgroundScene = true;
			
			// increase the level of a fighter based on the base rarity of equipment
			itemRarityLevelModifier0 = -1f;
			itemRarityLevelModifier1 = 0f;
			itemRarityLevelModifier2 = 1f;
			itemRarityLevelModifier3 = 2f;
			itemRarityLevelModifier4 = 3f;
			
			enchantRarityLevelModifier0 = -1f;
			enchantRarityLevelModifier1 = 0f;
			enchantRarityLevelModifier2 = 1f;
			enchantRarityLevelModifier3 = 2f;
			enchantRarityLevelModifier4 = 3f;
			
			// modifies the value of items based on the rarity
			itemRarityValueModifier0 = 1.0f;
			itemRarityValueModifier1 = 1.05f;
			itemRarityValueModifier2 = 1.10f;
			itemRarityValueModifier3 = 1.15f;
			itemRarityValueModifier4 = 1.20f;
	
			// modifies the number of materials needed to increase an item's level/rarity
			craftingIngredientMultiplierForLevel2 = 1f;
			craftingIngredientMultiplierForLevel3 = 1f;
			
			// modifies the base stats
			itemLevelStatGrowthRate = 0.15f;
			fishItemLevelStatGrowthRate = 0.25f;
			
			enchantLevelStatGrowthRate = 0.15f;
			
			// used to determine if we're critical in the UI
			healthPercentCritical = 0.15f;
			
			worldMapEncounterVisibleX = 450f;
			worldMapEncounterVisibleZ = 350f;
			
			// set the probabilities of each rarity be choosing a LootConfig
			// N : C : U : R : E
			randomLootRarityChances1 = "0,89,10,1";
			// Each row is comma-separated text, not numbers. In every default row the entries
			// total 100; the first row gives 0 + 89 + 10 + 1 = 100 and the last gives 0 + 0 + 10 +
			// 60 + 30 = 100.
			randomLootRarityChances2 = "0,50,40,10";
			randomLootRarityChances3 = "0,10,50,40";
			randomLootRarityChances4 = "0,0,10,60,30";
			
			// chances are separate based on the LootConfig used
			randomLootEnchantChance1 = 0.15f;
			randomLootEnchantChance2 = 0.2f;
			randomLootEnchantChance3 = 0.23f;
			randomLootEnchantChance4 = 0.25f;
			
			lootEnchantLevelDungeonVariance = 5;
			
			// vendor sell rate
			vendorSellMultiplier = 0.1f;
			
			firstTimeDifficultyLock = 1;
			
			minEnemyHealthPctRemainingFromTraps = 0.25f;
			
			apDisplayMult = 4.0f;
			stamDisplayMult = 2.0f;
			defDisplayMult = 1.0f;
			
			combatKnowledgeDefaultKillsToUnlockAll = 10;
			combatKnowledgeDefaultDescriptionKillPercent = 0.1f;
			combatKnowledgeDefaultHPKillPercent = 1.0f;
			combatKnowledgeDefaultAttackKillPercent = 1.0f;
			combatKnowledgeDefaultDefenseKillPercent = 1.0f;
			combatKnowledgeDefaultMagDefenseKillPercent = 1.0f;
			combatKnowledgeDefaultXPKillPercent = 0.1f;
			combatKnowledgeDefaultGoldKillPercent = 0.1f;
			combatKnowledgeDefaultCombatAbilitiesNameKillPercent = 0.3f;
			combatKnowledgeDefaultCombatAbilitiesDescKillPercent = 1.0f;
			combatKnowledgeDefaultDungeonAbilitiesKillPercent = 0.1f;
			
			dungeonPlayerInteractTolerance = 0.4f;
			
			// Max must be assigned before min. The min setter clamps against
			// dungeonPlayerMoveSpeedMax, which would still be its default 0 if min came first, and
			// Mathf.Min(1, 0) would store 0.
			dungeonPlayerMoveSpeedMax = 4.4f;
			dungeonPlayerMoveSpeedMin = 1f;
			
			dungeonPlayerTurnSpeed = 7f;
	
			dungeonMaxComboEncounterDistance = 1f;
			
			dungeonAIFieldOfViewDegrees = 90f;
			
			worldMapNavigationControllerTolerance = 0.3f;
			worldMapNavigationKeyboardTolerance = 0.8f;
			
			worldMapDisableRandomEncounters = false;
			
			logStoryPopups = false;
			
			characterXrayRenderEnabled = true;

			// One local feeds all five volume properties, so they start equal at 100 and a single
			// edit changes every default.
			float fullVol = 100f;
			unityVolume = fullVol;
			volumeVoice = fullVol;
			volumeSfx = fullVol;
			volumeMusic = fullVol;
			volumeMaster = fullVol;
			
			combatControlsDeadZone = 0.4f;
			menuControlsDeadZone = 0.4f;
			
			maxCombatFighters = 3;
			
			initiativeSelectAnimationSpeed = 3f;
			initiativeDefaultAnimationSpeed = 6f;
			initiativeHideAnimationSpeed = 5f;

			xpAwardTimeSecondsMin = 1;
			xpAwardTimeSecondsMax = 12;
			
			enableRoomSerialization = true;

			realSecondsPerGameDay = 30f; // this is the number of seconds per game day, so after x real seconds, our time of day will advance by 1 day, used on world map to determine time of day for lighting
		}
		
		/// <summary>
		/// Like most properties here this setter is private, so outside code reaches it only
		/// through Set. Set uses reflection, and PropertyInfo.SetValue can call a private setter,
		/// which is how config lines override these defaults.
		/// </summary>
		public int newGamePlusEncounterLevelIncrease
		{
			get;
			private set;
		}
		
		public int dungeonMaxDistToLoadFighterAssets
		{
			get;
			private set;
		}
		
		public float dungeonViewCullScale
		{
			get;
			private set;
		}
		
		public float dungeonKillHeight
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Unlike most of its neighbours this setter is public, so any code may change the
		/// multiplier at runtime, not just config loading.
		/// </summary>
		public float globalAggroRangeMultiplier
		{
			get;
			set;
		}
		
		public float frameRatePercentageVarianceToReport
		{
			get;
			private set;
		}
		
		public float timeSecondsToShowFrameDrop
		{
			get;
			private set;
		}
		

		/// <summary>
		/// Backing field for dungeonCameraRenderHeight. It stays 0 until the property is assigned,
		/// because the constructor never assigns it.
		/// </summary>
		private int m_dungeonCameraRenderHeight;
		
		public int dungeonCameraRenderHeight
		{
			get
			{
				return m_dungeonCameraRenderHeight;
			}
			set
			{
				// The value is stored even when no dungeon camera exists, in which case no resize
				// happens now. Worked example: 576 / 9 = 64 and 64 * 16 = 1024 wide. Integer
				// division drops any remainder before the multiply, so 768 gives 85 * 16 = 1360
				// rather than 1365.
				m_dungeonCameraRenderHeight = value;
				
				if(DungeonCamera.current != null)
				{
					// the width is derived as height / 9 * 16, so the height should be a multiple of 9
					DungeonCamera.current.ResizeRenderTarget(m_dungeonCameraRenderHeight / 9 * 16, m_dungeonCameraRenderHeight);
				}
			}
		}
		
		/// <summary>
		/// -1 is the engine's value for the platform default frame rate. This initializer bypasses
		/// the setter, so Application.targetFrameRate is untouched until the property is first
		/// assigned.
		/// </summary>
		private int m_targetFrameRate = -1;
		public int targetFrameRate
		{
			get
			{
				return m_targetFrameRate;
			}
			set
			{
				m_targetFrameRate = value;
				
				// Every assignment is forwarded to the engine, including one that repeats the
				// current value.
				Application.targetFrameRate = m_targetFrameRate;
			}
		}
		
		/// <summary>
		/// The constructor leaves this null.
		/// </summary>
		public string forceSpawnDungeonShrine
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The initializer does not raise GlobalSelectionChanged; only a later assignment through
		/// the setter can.
		/// </summary>
		private string m_globalSelectionName = "default";
		public string globalSelectionName
		{
			get
			{
				return m_globalSelectionName;
			}
			set
			{
				// Only a different value is stored and announced. Assigning the current name again
				// raises no GlobalSelectionChanged event.
				if(value != m_globalSelectionName)
				{
					m_globalSelectionName = value;
					
					Singleton<SimpleEventSystem>.Instance.NotifyEvent("GlobalSelectionChanged");
				}
			}
		}

		public int currentPlayerId
		{
			get;
			private set;
		}

		/// <summary>
		/// This and singleStackPostProcessingQuality have public setters, so other code can change
		/// them at runtime. The constructor starts them at 0 and 3.
		/// </summary>
		public int dungeonSaveCompatibilityMinChangelist
		{
			get;
			set;
		}

		public int singleStackPostProcessingQuality
		{
			get;
			set;
		}
		
		/// <summary>
		/// Starts true without raising any event. Only transitions through the setter announce
		/// EnableDungeonGrid or DisableDungeonGrid.
		/// </summary>
		private bool m_dungeonGridEnabled = true;
		
		public bool dungeonGridEnabled
		{
			get
			{
				return m_dungeonGridEnabled;
			}
			private set
			{
				// The old value is compared before it is overwritten, so repeated writes of the
				// same value send no event. The store after this block runs either way. For
				// example, writing false while true sends DisableDungeonGrid once; writing false
				// again sends nothing.
				if(m_dungeonGridEnabled != value)
				{
					if(value == true)
					{
						Singleton<SimpleEventSystem>.Instance.NotifyEvent("EnableDungeonGrid");
					}
					else
					{
						Singleton<SimpleEventSystem>.Instance.NotifyEvent("DisableDungeonGrid");
					}
				}
				
				m_dungeonGridEnabled = value;
			}
		}
		
		public bool disableMoviePlayerBG
		{
			get;
			private set;
		}
		
		public bool enableAssetBundleUnloading
		{
			get;
			private set;
		}
		
		public bool stallUntilSaveComplete
		{
			get;
			private set;
		}
		
		public bool saveBeforeCombat
		{
			get;
			private set;
		}
		
		public bool dungeonRoomTransitionGCCollectEnabled
		{
			get;
			private set;
		}
		
		public bool enableSteam
		{
			get;
			private set;
		}
		
		public bool requireLaunchThroughSteam
		{
			get;
			private set;
		}
		
		public bool autoSave
		{
			get;
			private set;
		}
	
		public bool autoSaveOnExit
		{
			get;
			private set;
		}

		public bool forceDisablePostEffects
		{
			get;
			private set;
		}
		
		public bool forceDisableSSAO
		{
			get;
			private set;
		}
		
		public bool forceDisableBloom
		{
			get;
			private set;
		}
		
		public bool forceDisableDOF
		{
			get;
			private set;
		}
		
		/// <summary>
		/// This and forceVolumetricFogDisabled have public setters, unlike the other force-disable
		/// switches above them, which only Set or this class can write.
		/// </summary>
		public bool forceDisableSingleStackPostProcessing
		{
			get;
			set;
		}

		public bool forceVolumetricFogDisabled
		{
			get;
			set;
		}
		
		public bool showHelpScreenOnDungeonStart
		{
			get;
			private set;
		}

		public bool showCombatHelpScreenOnFirstFight
		{
			get;
			set;
		}

		public bool terrainEdgeDetectionEnabled
		{
			get;
			private set;
		}

		public bool enableDialogueDelay
		{
			get;
			private set;
		}

		public bool gridDebugEnabled
		{
			get;
			private set;
		}

		public bool playIntroMovieAtMainMenuStart
		{
			get;
			private set;
		}

		public bool alwaysLogStackTrace
		{
			get;
			private set;
		}

		public float dialogueDelayTimePerChar
		{
			get;
			private set;
		}

		public float dialogueBubbleDelayTime
		{
			get;
			private set;
		}

		public float terrainEdgeThreshold
		{
			get;
			private set;
		}
		
		public float showCombatMenuDelayTimeSeconds
		{
			get;
			private set;
		}

		public float showDungeonMenuDelayTimeSeconds
		{
			get;
			private set;
		}

		public float menuControlsDeadZone
		{
			get;
			private set;
		}

		public float initiativeSelectAnimationSpeed
		{
			get;
			private set;
		}

		public float initiativeDefaultAnimationSpeed
		{
			get;
			private set;
		}

		public float initiativeHideAnimationSpeed
		{
			get;
			private set;
		}

		public float moveSpeedAccelerationTimeSeconds
		{
			get;
			private set;
		}

		public float moveSpeedDecelerationTimeSeconds
		{
			get;
			private set;
		}

		public float worldMapMoveSpeedAccelerationTimeSeconds
		{
			get;
			private set;
		}

		public float worldMapMoveSpeedDecelerationTimeSeconds
		{
			get;
			private set;
		}

		public float worldMapPlayerTurnSpeed
		{
			get;
			private set;
		}

		public float worldMapPlayerMoveSpeedMin
		{
			get;
			private set;
		}


		public float dungeonEncounterRespawnProbability
		{
			get;
			private set;
		}

		/// <summary>
		/// The constructor assigns neither worldMapStartNodeName nor newGameStartDungeon, so both
		/// start null.
		/// </summary>
		public string worldMapStartNodeName
		{
			get;
			private set;
		}

		public string newGameStartDungeon
		{
			get;
			private set;
		}

		public bool combatDialogue
		{
			get;
			private set;
		}

		public bool bestiaryToasts
		{
			get;
			private set;
		}

		public int maxFighterLevel
		{
			get;
			private set;
		}

		public float combatIntroMaxOffsetSeconds
		{
			get;
			private set;
		}

		public float dungeonPlayerCameraStiffness
		{
			get;
			private set;
		}

		public int selectablePerkUnlockLevelModifier
		{
			get;
			set;
		}
		
		public bool hideUI
		{
			get;
			set;
		}
		
		/// <summary>
		/// The constructor leaves this null.
		/// </summary>
		public string reportBugURL
		{
			get;
			set;
		}
		
		/// <summary>
		/// The constructor leaves showFPS at false. It does not read fpsStartsActive, which is a
		/// separate flag with its own default.
		/// </summary>
		public bool showFPS
		{
			get;
			set;
		}
		
		public bool fpsStartsActive
		{
			get;
			set;
		}
		
		public int qualitySelectorLevel
		{
			get;
			set;
		}
		
		public bool enableTutorials
		{
			get;
			set;
		}
		
		public bool enableSubtitles
		{
			get;
			set;
		}
		
		public bool neverShowChangelistNumber
		{
			get;
			set;
		}
		
		public bool alwaysShowChangelistNumber
		{
			get;
			set;
		}
		
		public bool showDungeonMapIcons
		{
			get;
			set;
		}
		
		public bool disableDungeonCharacterShader
		{
			get;
			private set;
		}

		public bool dungeonCameraRenderToTexture
		{
			get;
			private set;
		}

		public bool dungeonDeferPathfindingGeneration
		{
			get;
			private set;
		}

		public bool worldMapAirshipPiratesEnabled
		{
			get;
			private set;
		}

		public int switchDungeonCameraRenderHeightDocked
		{
			get;
			private set;
		}

		public int switchDungeonCameraRenderHeightHandheld
		{
			get;
			private set;
		}
		
		public int combatDialogueDefaultCharacterCount
		{
			get;
			private set;
		}

		public float combatDialogueTimePerExtraCharacter
		{
			get;
			private set;
		}
		
		public bool loadRetailConfig
		{
			get;
			private set;
		}
		
		public bool showEnglishIfLocNotFound
		{
			get;
			private set;
		}
		
		public bool enablePathfinding
		{
			get;
			set;
		}
		
		/// <summary>
		/// The constructor leaves this at false.
		/// </summary>
		public bool showPatchNotes
		{
			get;
			set;
		}
		
		/// <summary>
		/// [PublicVar] is the marker IsPublicProperty checks, so public-only config runs may set
		/// this property.
		/// </summary>
		[PublicVar]
		public bool playVideos
		{
			get;
			set;
		}
		
		/// <summary>
		/// Both click-to-move values carry [PublicVar], so public-only config runs may change them.
		/// clickToMoveDungeonOffset below does not.
		/// </summary>
		[PublicVar]
		public bool clickHoldToMove
		{
			get;
			set;
		}

		[PublicVar]
		public float clickToMoveNormValue
		{
			get;
			set;
		}

		/// <summary>
		/// Get returns this Vector2's ToString text, but Set has no Vector2 branch, so the two are
		/// not a round trip for this property.
		/// </summary>
		public Vector2 clickToMoveDungeonOffset {
			get;
			set;
		}
		
		
	///////////////////////////////////////////////////
	/////////////////// COMBAT ////////////////////////
	///////////////////////////////////////////////////

		public float combatControlsDeadZone
		{
			get;
			private set;
		}

		public int maxCombatFighters
		{
			get;
			private set;
		}


		public float xpAwardTimeSecondsMin
		{
			get;
			private set;
		}
		
		public float xpAwardTimeSecondsMax
		{
			get;
			private set;
		}
		
		public float percentageHealthToRecoverAfterKO
		{
			get;
			private set;
		}

		public bool fighterKnockoutEnabled
		{
			get;
			private set;
		}
		
		public float damageShieldPercentOfHealth
		{
			get;
			private set;
		}
		
		public bool fleeDisabled
		{
			get;
			private set;
		}
		
		public float fleeAllyStunTimeMin
		{
			get;
			private set;
		}
		
		public float fleeAllyStunTimeMax
		{
			get;
			private set;
		}
		
		public float fleePercentChance
		{
			get;
			private set;
		}
		
		public float fleeDisableCombatDurationSeconds
		{
			get;
			private set;
		}
		
		public bool loadMainMenuBackgroundScene
		{
			get;
			private set;
		}
		
	///////////////////////////////////////////////////
	/////////////////// DEMO //////////////////////////
	///////////////////////////////////////////////////

		public bool demoMode
		{
			get;
			set;
		}
		
		/// <summary>
		/// The constructor assigns none of newGameStartsInDemoMode, debugHideStartDemo,
		/// debugHideStartOptions or hideStartOptions, so all start false.
		/// </summary>
		public bool newGameStartsInDemoMode
		{
			get;
			private set;
		}
		
		public bool debugHideStartGame
		{
			get;
			private set;
		}
		
		public bool debugHideStartDemo
		{
			get;
			private set;
		}

		public bool debugHideStartOptions
		{
			get;
			private set;
		}

		public bool hideStartOptions
		{
			get;
			private set;
		}

		public int demoTimerMinutes
		{
			get;
			private set;
		}
		
		public bool showMapSelect
		{
			get;
			private set;
		}
		
		public bool endDemoOnDeath
		{
			get;
			private set;
		}
		
		public string debugShownDemoButtons
		{
			get;
			private set;
		}

		/// <summary>
		/// With the default debugHideStartDemo of false this is true whatever the button list
		/// holds, because the first operand settles the OR. Only when debugHideStartDemo is true
		/// does the result depend on debugShownDemoButtons not being blank.
		/// </summary>
		public bool isShowingDemoButtons
		{
			get
			{
				return !debugHideStartDemo || !debugShownDemoButtons.Blank();
			}
		}


	///////////////////////////////////////////////////
	//////////////////  DEBUG  ////////////////////////
	///////////////////////////////////////////////////

		
		public bool debugKeys
		{
			get;
			private set;
		}

		/// <summary>
		/// Assigned null in the constructor.
		/// </summary>
		public string newGameLoadout
		{
			get;
			private set;
		}

	///////////////////////////////////////////////////
	//////////////////  DEBUG  ////////////////////////
	///////////////////////////////////////////////////
	
		public bool combatFighterDebug
		{
			get;
			private set;
		}
		
		public bool mapNodeDebug
		{
			get;
			private set;
		}
		
		public int debugInfoDisplayResourceMode
		{
			get;
			private set;
		}
		
		public bool reportPendingResourceLoads
		{
			get;
			private set;
		}
		
		public bool reportResourceLoadTimes
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The constructor assigns neither combatHeroes nor combatEnemies, so both start null. Only
		/// combatEnemies has a public setter.
		/// </summary>
		public string combatHeroes
		{
			get;
			private set;
		}

		public string combatEnemies
		{
			get;
			set;
		}
		
		public bool combatShowDamageNumbers
		{
			get;
			private set;
		}
		
		public bool combatShowEnemyUI
		{
			get;
			private set;
		}

		public bool combatLog
		{
			get;
			private set;
		}
		
		public bool combatAllCrits
		{
			get;
			private set;
		}
		
		public bool combatMinOneDamage
		{
			get;
			private set;
		}
		
		public float combatDefaultPassTime
		{
			get;
			private set;
		}
		
		public float combatAICastThinkTime
		{
			get;
			private set;
		}
		
		public bool combatDisableAI
		{
			get;
			set;
		}
		
		public bool combatControlEnemies
		{
			get;
			private set;
		}

		public bool combatConsumeCostsOnPerform
		{
			get;
			set;
		}
		
		/// <summary>
		/// The constructor assigns neither combatDebugUI nor combatShowFighterAnimInfo, so both
		/// start false.
		/// </summary>
		public bool combatDebugUI
		{
			get;
			set;
		}
		
		public float combatUpdateSpeedMultiplier
		{
			get;
			set;
		}
		
		public bool combatShowFighterAnimInfo
		{
			get;
			set;
		}
		
		public bool combatSupressCameraAnimation
		{
			get;
			private set;
		}
		
		public bool freeCamera
		{
			get;
			private set;
		}
		
		public bool useHeroLevelAsEnemyLevel
		{
			get;
			private set;
		}
		
		public bool enableSRDebugger
		{
			get;
			private set;
		}
		
		public bool trapsAffectOnlyCurrentHero
		{
			get;
			private set;
		}
		
		public bool trapsPercentileDamage
		{
			get;
			private set;
		}
		
		public bool disableNonDebugKeyboardIfJoypad
		{
			get;
			private set;
		}
		
		public bool enableHiddenBestiaryEntries
		{
			get;
			set;
		}
		
		public bool enableAllBestiaryKnowledge
		{
			get;
			set;
		}
		
		public bool disableDungeonCreatureAggro
		{
			get;
			private set;
		}
		
		public bool worldMapFreeWalk
		{
			get;
			private set;
		}
		
		public bool combatOptional
		{
			get;
			private set;
		}
		
		public bool scaleItemsToHeroLevel
		{
			get;
			private set;
		}
		
		public bool hideLocWarnings
		{
			get;
			private set;
		}
		
		public bool onLevelUpRestoreHealth
		{
			get;
			private set;
		}
		
		public bool onLevelUpRestoreMana
		{
			get;
			private set;
		}
		
		public bool onLevelUpRestoreSkills
		{
			get;
			private set;
		}
		
		public bool enableAIDebugBehaviorLog
		{
			get;
			private set;
		}
		
		public bool showSafeFrame
		{
			get;
			private set;
		}
		
		public bool disableInputPrompts
		{
			get;
			private set;
		}
		
		public bool worldMapShowPlayerMoveNodes
		{
			get;
			private set;
		}
		
		public bool minimapDebug
		{
			get;
			private set;
		}
		
		/// <summary>
		/// [PublicVar] lets public-only config runs toggle rumble.
		/// </summary>
		[PublicVar]
		public bool rumbleEnabled
		{
			get;
			set;
		}
		
		public bool allBookUnlocked
		{
			get;
			set;
		}
		
		public bool worldMapShowParty
		{
			get;
			set;
		}

		public bool showBookUIPlayerModels
		{
			get;
			set;
		}

		public bool showBookUIBestiaryModels
		{
			get;
			set;
		}
		
		public bool dungeonAIDebugPathing
		{
			get;
			set;
		}
		
		public int debugHeroLimitSegments
		{
			get;
			set;
		}
		
		public bool debugLogResourceSystem
		{
			get;
			set;
		}
		
		public bool worldMapCameraPanEnabled
		{
			get;
			set;
		}
		
		public bool showAllDungeonCodex
		{
			get;
			set;
		}
		
		public bool fogOfWarEnabled
		{
			get;
			set;
		}
		
		public bool debugMapRoomName
		{
			get;
			set;
		}
		
		public bool debugShowMapNodeEncounters
		{
			get;
			set;
		}
		
		
		public bool showLoadingTime
		{
			get;
			set;
		}
		
		public bool showLoadDetails
		{
			get;
			set;
		}
		
		public bool showLoadingBar
		{
			get;
			set;
		}

        /// <summary>
        /// Both outline switches carry [PublicVar], so public-only config runs may toggle them.
        /// useOutlinePostEffect below does not.
        /// </summary>
        [PublicVar]
        public bool showInteractOutline
		{
			get;
			set;
		}
		
        [PublicVar]
        public bool showCombatOutline
		{
			get;
			set;
		}

		public bool useOutlinePostEffect
		{
			get;
			set;
		}
		
		public bool autosaveDungeons
		{
			get;
			private set;
		}

		public bool debugShowAllFishiary
		{
			get;
			private set;
		}
		
		public bool debugShowCredits
		{
			get;
			private set;
		}

		public bool sendPlatformAchievements
		{
			get;
			private set;
		}

		public float killPauseTime
		{
			get;
			private set;
		}
		
		public float lastKillSlomoTime
		{
			get;
			private set;
		}
		
		public bool achievementsEnabled
		{
			get;
			private set;
		}
		
		public bool enableLocFontSwap
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Carries [PublicVar] but has a private setter. Public-only config runs can still write
		/// it, because Set goes through reflection. The constructor leaves it false.
		/// </summary>
		[PublicVar]
		public bool immediateScreenFreeze
		{
			get;
			private set;
		}

		public bool editorForceLoadAllResources
		{
			get;
			private set;
		}
		
		public bool editorNeverUnloadResources
		{
			get;
			private set;
		}
		
		public bool loadFighterCombatResourcesEarly
		{
			get;
			private set;
		}
		
		public bool loadEnemyEffectsInBackground
		{
			get;
			private set;
		}
		
		public bool preloadHeroEffects
		{
			get;
			private set;
		}

		/// <summary>
		/// The constructor leaves this false.
		/// </summary>
		public bool debugStoryPopupAdvance
		{
			get;
			set;
		}

		public bool useShatterScreenshot
		{
			get;
			private set;
		}

		public bool enableStationUIEffects
		{
			get;
			private set;
		}
		
		public bool debugSuppressBook
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The constructor leaves this false.
		/// </summary>
		public bool debugUnlockDungeonDifficulties
		{
			get;
			private set;
		}
		
		public bool debugWorldMapFreePan
		{
			get;
			private set;
		}
		
		public bool debugWorldMapAlwaysTeleport
		{
			get;
			private set;
		}
		
		public bool debugHideGameManual
		{
			get;
			private set;
		}
		
		public string debugForceLanguage
		{
			get;
			private set;
		}

		public bool altPortraits
		{
			get;
			set;
		}

		public bool debugNonPlatformAchievementToasts
		{
			get;
			set;
		}
		
		public bool debugDoNotForceWatchIntro
		{
			get;
			set;
		}
		
		public bool debugDontCycleLoadingScreens
		{
			get;
			set;
		}
		
		public bool debugAllowBCDevCfgFile
		{
			get;
			set;
		}
		
		public bool debugRunMemoryTest
		{
			get;
			set;
		}
		
		public bool debugWriteDungeonReports
		{
			get;
			set;
		}
		
		public bool encryptSaves
		{
			get;
			set;
		}
		
		public bool debugLoadUnencryptedSaves
		{
			get;
			set;
		}

		public bool debugGodModeHeroes
		{
			get;
			private set;
		}
		
		public bool debugGodModeEnemies
		{
			get;
			private set;
		}
		
		public bool debugAIControlHeroes
		{
			get;
			private set;
		}
		
		public bool debugRespawnAIAfterCombat
		{
			get;
			private set;
		}

		public bool debugAutoWinCombat
		{
			get;
			private set;
		}



		#region Fishing stuff

		public float maxCastSpeed
		{
			get;
			private set;
		}

		public float maxReelSpeed
		{
			get;
			private set;
		}

		public float fishLureWaitTimeSeconds
		{
			get;
			private set;
		}

		public float minFishCastMagnitude
		{
			get;
			private set;
		}

		public float fishHookDistance
		{
			get;
			private set;
		}
		
		public float minFishAttractDistance
		{
			get;
			private set;
		}

		public float maxFishAttractDistance
		{
			get;
			private set;
		}

		public float minFishAttractProbability
		{
			get;
			private set;
		}

		public float maxFishAttractProbability
		{
			get;
			private set;
		}

		public float minFishWanderSpeed
		{
			get;
			private set;
		}

		public float maxFishWanderSpeed
		{
			get;
			private set;
		}

		public float minFishWanderWaitTime
		{
			get;
			private set;
		}

		public float maxFishWanderWaitTime
		{
			get;
			private set;
		}

		public bool fishingEnabled
		{
			get;
			set;
		}
		
		#endregion Fishing stuff

		public int firstTimeDifficultyLock
		{
			get;
			private set;
		}

		public int newGameStartingHeroLevel
		{
			get;
			private set;
		}

		public int newGameStartingHeroXP
		{
			get;
			private set;
		}

		public string newGameStartingHeroes
		{
			get;
			private set;
		}

		/// <summary>
		/// The constructor fills this from newGameStartingHeroes. A config line can then set either
		/// one independently.
		/// </summary>
		public string debugStartingHeroes
		{
			get;
			private set;
		}

		public string preloadFighters
		{
			get;
			private set;
		}

		public string preloadAssetBundles
		{
			get;
			private set;
		}

		public float combatDamageMitigationMaxPercent
		{
			get;
			private set;
		}

		public float combatDamageMitigationGrowthRate
		{
			get;
			private set;
		}
		
		public float combatArmorRequirementPerLevelGrowthRate
		{
			get;
			private set;
		}

		public float combatMaxCritStat
		{
			get;
			private set;
		}
		
		public int combatXPPerLevel
		{
			get;
			private set;
		}
		
		public float combatInitialRecoverTimeRange
		{
			get;
			private set;
		}
		
		public float combatMaxLimit
		{
			get;
			private set;
		}
		
		public float combatDamageTakenToLimitRatioBase
		{
			get;
			private set;
		}
		
		public float combatDamageTakenToLimitRatioRate
		{
			get;
			private set;
		}

		public float combatDamageDealtToLimitRatioBase
		{
			get;
			private set;
		}
		
		public float combatDamageDealtToLimitRatioRate
		{
			get;
			private set;
		}
		
		public float combatRedManaUsedToLimitRatioBase
		{
			get;
			private set;
		}
		
		public float combatRedManaUsedToLimitRatioRate
		{
			get;
			private set;
		}
		
		public float combatCastTimeLimitBase
		{
			get;
			private set;
		}
		
		public float combatCastTimeLimitMultiplier
		{
			get;
			private set;
		}
		
		public float combatScaleToLevelRate
		{
			get;
			private set;
		}

		public float combatClickableBoxSizeScale
		{
			get;
			private set;
		}
		
		public float itemRarityLevelModifier0
		{
			get;
			private set;
		}
		
		public float itemRarityLevelModifier1
		{
			get;
			private set;
		}
		
		public float itemRarityLevelModifier2
		{
			get;
			private set;
		}
		
		public float itemRarityLevelModifier3
		{
			get;
			private set;
		}
		
		public float itemRarityLevelModifier4
		{
			get;
			private set;
		}
		
		public float enchantRarityLevelModifier0
		{
			get;
			private set;
		}
		
		public float enchantRarityLevelModifier1
		{
			get;
			private set;
		}
		
		public float enchantRarityLevelModifier2
		{
			get;
			private set;
		}
		
		public float enchantRarityLevelModifier3
		{
			get;
			private set;
		}
		
		public float enchantRarityLevelModifier4
		{
			get;
			private set;
		}
		
		public float itemRarityValueModifier0
		{
			get;
			private set;
		}
		
		public float itemRarityValueModifier1
		{
			get;
			private set;
		}
		
		public float itemRarityValueModifier2
		{
			get;
			private set;
		}
		
		public float itemRarityValueModifier3
		{
			get;
			private set;
		}
		
		public float itemRarityValueModifier4
		{
			get;
			private set;
		}

		public float craftingIngredientMultiplierForLevel2
		{
			get;
			private set;
		}
		
		public float craftingIngredientMultiplierForLevel3
		{
			get;
			private set;
		}
		
		public float itemLevelStatGrowthRate
		{
			get;
			private set;
		}
		
		public float fishItemLevelStatGrowthRate
		{
			get;
			private set;
		}
		
		public float enchantLevelStatGrowthRate
		{
			get;
			private set;
		}
		
		public float healthPercentCritical
		{
			get;
			private set;
		}
		
		public float worldMapEncounterVisibleX
		{
			get;
			private set;
		}
		
		public float worldMapEncounterVisibleZ
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Kept as raw comma-separated text rather than numbers, so Set stores a config line's
		/// value for it unchanged.
		/// </summary>
		public string randomLootRarityChances1
		{
			get;
			private set;
		}
		
		public string randomLootRarityChances2
		{
			get;
			private set;
		}
		
		public string randomLootRarityChances3
		{
			get;
			private set;
		}
		
		public string randomLootRarityChances4
		{
			get;
			private set;
		}

		public float randomLootEnchantChance1
		{
			get;
			private set;
		}
		
		public float randomLootEnchantChance2
		{
			get;
			private set;
		}
		
		public float randomLootEnchantChance3
		{
			get;
			private set;
		}
		
		public float randomLootEnchantChance4
		{
			get;
			private set;
		}
		
		public int lootEnchantLevelDungeonVariance
		{
			get;
			private set;
		}
		
		public float vendorSellMultiplier
		{
			get;
			private set;
		}

		public int maxDungeonDifficultyAllowingSaves
		{
			get;
			private set;
		}

		public int maxPerkPoints
		{
			get;
			private set;
		}

		public float dungeonInvulnarableTimeAfterCombat
		{
			get;
			private set;
		}

		public float maxEvadePercentChance
		{
			get;
			private set;
		}
		
		public float minEnemyHealthPctRemainingFromTraps
		{
			get;
			set;
		}
		
		public float goldPerEncounterPoint
		{
			get;
			private set;
		}
		
		public float goldPercentageIncreasePerLevel
		{
			get;
			private set;
		}
		
		public float goldVariancePercentage
		{
			get;
			private set;
		}
		
		public float goldChestPercentageIncreasePerLevel
		{
			get;
			private set;
		}
		
		public float goldChestVariancePercentage
		{
			get;
			private set;
		}
		
		public float goldHardRewardMultiplier
		{
			get;
			private set;
		}
		
		public float goldVeryHardRewardMultiplier
		{
			get;
			private set;
		}
		
		public float goldToRestPerLevel
		{
			get;
			private set;
		}

		/// <summary>
		/// The constructor leaves this false.
		/// </summary>
		public bool dungeonShowAIBehaviors
		{
			get;
			private set;
		}

		public float dungeonPlayerInteractTolerance
		{
			get;
			private set;
		}

		// this is set to the accessor to do a min value check when values are loaded
		public float dungeonPlayerMoveSpeedMin
		{
			get
			{
				return m_minMoveSpeed;
			}
			private set
			{
				// Clamps against the max as it is now, so the max must be loaded first. With max
				// 4.4, a value of 5 is stored as 4.4, and raising max afterwards does not raise
				// min back. A "set" line for min placed before the one for max is clamped against
				// the old max.
				m_minMoveSpeed = Mathf.Min(value, dungeonPlayerMoveSpeedMax);
			}
		}

		/// <summary>
		/// Setting the max does not re-clamp the stored min. Lowering the max below the current min
		/// leaves min as it was.
		/// </summary>
		public float dungeonPlayerMoveSpeedMax
		{
			get;
			private set;
		}
		
		public float dungeonPlayerTurnSpeed
		{
			get;
			private set;
		}

		public float dungeonMaxComboEncounterDistance
		{
			get;
			private set;
		}

		public float dungeonAIFieldOfViewDegrees
		{
			get;
			private set;
		}

		public float worldMapNavigationControllerTolerance
		{
			get;
			private set;
		}

		public float worldMapNavigationKeyboardTolerance
		{
			get;
			private set;
		}

		/// <summary>
		/// Backing field used only by dungeonPlayerMoveSpeedMin; the max is an automatic property.
		/// </summary>
		private float m_minMoveSpeed;



		public bool worldMapDisableRandomEncounters
		{
			get;
			private set;
		}
		
		public bool logStoryPopups
		{
			get;
			private set;
		}
		
		public bool characterXrayRenderEnabled
		{
			get;
			private set;
		}



		// combat knowledge configurables
		public int combatKnowledgeDefaultKillsToUnlockAll
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultDescriptionKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultHPKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultAttackKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultDefenseKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultMagDefenseKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultXPKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultGoldKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultCombatAbilitiesNameKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultCombatAbilitiesDescKillPercent
		{
			get;
			private set;
		}
		
		public float combatKnowledgeDefaultDungeonAbilitiesKillPercent
		{
			get;
			private set;
		}
		
		
		
		public float apDisplayMult
		{
			get;
			private set;
		}
		
		public float stamDisplayMult
		{
			get;
			private set;
		}
		
		public float defDisplayMult
		{
			get;
			private set;
		}
		
		public float volumeMaster
		{
			get;
			private set;
		}
		
		public float volumeMusic
		{
			get;
			private set;
		}
		
		public float volumeSfx
		{
			get;
			private set;
		}
		
		public float volumeVoice
		{
			get;
			private set;
		}
		
		public float unityVolume
		{
			get;
			private set;
		}
		
		public bool enableRoomSerialization
		{
			get;
			private set;
		}


		public bool sendAnalytics
		{
			get;
			private set;
		}

		public float titleSafeScale
		{
			get;
			set;
		}
		
		/// <summary>
		/// Worked example for the constructor's default of 30: one real minute advances the time of
		/// day by two game days.
		/// </summary>
		public float realSecondsPerGameDay
		{
			get;
			private set;
		}







		/// <summary>
		/// Finds a public instance property by exact, case-sensitive name. It returns true only
		/// when the property carries PublicVar, with the inherit flag passed as false. An unknown
		/// name returns false without the warning that Set and Get log.
		/// </summary>
		public bool IsPublicProperty(string name)
		{
			System.Reflection.PropertyInfo p = typeof(GlobalVars).GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance); 
			
			if (p != null)
			{
				System.Object[] attrs = p.GetCustomAttributes(typeof(PublicVar),false);
				if (attrs.Length > 0)
					return true;
			}
				
			return false;
		}
		
		/// <summary>
		/// The property type decides the conversion. Int32 goes through Convert.ToInt32, Single is
		/// parsed with the invariant culture, String is stored as given, and Boolean is true only
		/// for "true" in any letter case or for "1". Any other type, such as Vector2, gets no
		/// branch, so nothing changes and no warning is logged.
		/// </summary>
		public void Set(string name, string value)
		{
			System.Reflection.PropertyInfo p = typeof(GlobalVars).GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance); 
			
			// An unknown or misspelled name only logs a warning and returns, leaving the current
			// value in place.
			if (p == null)
			{
				Debug.LogWarningFormat("GlobalVars: property '{0}' not found", name);
				return;
			}
			
			if (p.PropertyType == typeof(System.Int32))
			{
				// Text such as "3.5" or "abc" makes Convert.ToInt32 throw FormatException, and
				// out-of-range numbers throw OverflowException. This method catches neither.
				p.SetValue(this, System.Convert.ToInt32(value), null);
			}
			else if (p.PropertyType == typeof(System.String))
			{
				p.SetValue(this, value, null);
			}
			else if (p.PropertyType == typeof(System.Single)) 
			{
				// The invariant culture keeps '.' as the decimal point whatever the machine's
				// locale, so "0.5" reads the same everywhere. Text that cannot be parsed throws.
				p.SetValue(this, System.Single.Parse(value, System.Globalization.CultureInfo.InvariantCulture), null);
			}
			else if (p.PropertyType == typeof(System.Boolean))
			{
				// "True", "TRUE" and "1" give true. "yes", "0" or any other text give false rather
				// than an error.
				p.SetValue(this, value.ToLower() == "true" || value == "1", null);
			}
		}
		
		/// <summary>
		/// Returns the value's ToString text, so a bool comes back as "True". Set reads that back
		/// as true because it lowercases before comparing. An unknown name logs a warning and
		/// yields an empty string.
		/// </summary>
		public string Get(string name)
		{
			System.Reflection.PropertyInfo p = typeof(GlobalVars).GetProperty(name, 
      		      System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			
			if (p == null)
			{
				Debug.LogWarningFormat("GlobalVars: property '{0}' not found", name);
				return string.Empty;
			}
			
			return p.GetValue(this, null).ToString();
		}

		/// <summary>
		/// A missing file is skipped without a message. The whole file is read before any line
		/// runs, and the path is passed on so failure messages can name it.
		/// </summary>
		public void RunFile(string filename, bool onlyPublic = false)
		{
			if(System.IO.File.Exists(filename))
			{
				System.IO.StreamReader sr = System.IO.File.OpenText(filename);        
				string input = sr.ReadToEnd();
				sr.Dispose();
				
				RunString(filename, input, onlyPublic);
			}
		}
		
		/// <summary>
		/// Loads by Resources path with a TextAsset type filter. A missing asset, or one of another
		/// type, gives null and nothing runs.
		/// </summary>
		public void RunTextAsset(string assetName, bool onlyPublic = false)
		{
			var asset = Resources.Load(assetName, typeof(TextAsset));
			if (asset != null)
			{
				TextAsset ta = (asset as TextAsset);

				RunString(assetName, ta.text, onlyPublic);
			}
		}

		/// <summary>
		/// Same as the name-based overload but takes an asset that is already loaded, and uses its
		/// name as the source label in failure messages.
		/// </summary>
		public void RunTextAsset(TextAsset textAsset, bool onlyPublic = false)
		{
			if (textAsset != null)
			{
				RunString(textAsset.name, textAsset.text, onlyPublic);
			}
		}
	
		/// <summary>
		/// Lines run in file order, so a later line for the same property wins over an earlier one
		/// and over the constructor default.
		/// </summary>
		public void RunString(string sourceFilename, string entireText, bool onlyPublic = false)
		{
			// Splitting only on '\n' leaves a trailing '\r' on CRLF text. The TrimEnd below
			// removes it together with trailing spaces and tabs.
			string[] configLines = entireText.Split('\n');
			
			foreach (string l in configLines) {
				string aLine = l;

				// remove starting and ending white space characters
				aLine = aLine.TrimStart(" \t".ToCharArray());
				aLine = aLine.TrimEnd(" \t\r".ToCharArray());
				
				// ignore blank lines and comments
				if (aLine.Blank() || aLine.StartsWith("#"))
					continue;
				
				// Public-only mode accepts a line only if it splits on single spaces into exactly
				// three tokens: "set", a [PublicVar] property name and a value. Anything else,
				// including values with spaces, doubled spaces or tab separators, is skipped
				// without a message. For example, "set rumbleEnabled 0" turns rumble off, while
				// "set hideUI 1" is ignored because hideUI lacks PublicVar.
				if(onlyPublic)
				{
					string[] splits = aLine.Split(' ');
					
					if(splits.Length == 3 &&
					   splits[0] == "set" && IsPublicProperty(splits[1])
					)
					{
						// Writes to the shared singleton instance, which is not necessarily the
						// instance running this method.
						Singleton<GlobalVars>.Instance.Set(splits[1], splits[2]);
					}
				}
				else
				{
					// Full mode hands each whole line to the console's SilentlyRunCommand, so the
					// console's command syntax decides what the line does. Any SystemException is
					// turned into a FatalError.Halt call whose message names the source, the
					// offending line and the exception message.
					try 
					{
						Tilde.Console.instance.SilentlyRunCommand(aLine);
					}
					catch(System.SystemException e)
					{
						FatalError.Halt("Config file: " + sourceFilename + "\nLine: " + aLine + "\n" + "\nException: " + e.Message);
					}
				}
			} // foreach
		}
	}
}

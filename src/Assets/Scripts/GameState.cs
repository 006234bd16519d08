/*
 * Holds the whole persistent play session as one singleton: story flags and gameplay stats in a
 * single integer dictionary, objective states, heroes and party membership, inventory, fishing
 * gear, the game day clock, the burst pool and serialized world-map blobs keyed by map name. Reset
 * clears all of it and resets each subsystem manager; StartNewGame and SetNewGamePlus build on
 * Reset or on a partial clear and then call Save. Save writes metadata, then its own dictionaries
 * and items, then each manager in a fixed order into one shared static buffer, and
 * Load(SaveFileReader) must read that same sequence back. Gameplay stats are flags under keys that
 * start with a pipe, raise events when they change, and are ignored while startupComplete is
 * false.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SybeNix.MutliplatformLib;
using BC;
using BCDungeon;

public class GameState : Singleton<GameState> {
	/// <summary>
	/// Upper bound on heroes that are both unlocked and in the party; CanAddHeroToParty refuses
	/// once GetPartyHeroes reaches this count.
	/// </summary>
	public const int MAX_PARTY_SIZE = 3;
	public const int NUM_BURST_POINTS_TO_LEVEL = 100;
	/// <summary>
	/// Resources path of a text asset in the format written by FormatDungeonStats;
	/// ResetBaseDungeonCodexStats reads it to seed the per-dungeon monster and item totals.
	/// </summary>
	public const string DUNGEON_STATS_CONFIG_PATH = "Config/BuildSettings/DungeonStats";

	public enum CurrentGameMode {
		None,
		MainMenu,
		WorldMap,
		Dungeon,
		Combat
	}

	/// <summary>
	/// Cache filled by GetSaveFileRefs with one entry per save slot; it is returned as is until a
	/// call passes forceReload.
	/// </summary>
	private SaveFileRef[] currentSaveFileRefs;

	/// <summary>
	/// Item ids that SetNewGamePlus looks up before it resets the inventory and then adds back, so
	/// these items carry over into the new playthrough.
	/// </summary>
	private readonly string[] NewGamePlusKeepItems = new string[]
	{
		"quest-wickedMonocle"
	};

	public class Fishing {
		public ItemInstance rod { get; set; }
		public ItemInstance lure { get; set; }

		public Fishing() { }
	}

	/// <summary>
	/// A flag whose value is 0 is never stored, because SetFlag removes it, so GetFlag gives 0 both
	/// for cleared and for never-set names. Gameplay stat keys built by GetStatKey live here too
	/// and always start with '|'.
	/// </summary>
	private Dictionary<string, int> m_flags = new Dictionary<string, int>();
	/// <summary>
	/// The Locked state is never stored: SetObjectiveState removes the entry, and GetObjectiveState
	/// reports Locked for any missing id.
	/// </summary>
	private Dictionary<string, ObjectiveRecord.State> m_objectiveStates = new Dictionary<string, ObjectiveRecord.State>();
	/// <summary>
	/// Keyed by fighter record id. Reset creates a level-1 entry for every record tagged "hero", so
	/// after a reset each hero has stats even before it is unlocked.
	/// </summary>
	private Dictionary<string, FighterStats> m_heroes = new Dictionary<string, FighterStats>();
	private Inventory m_inventory               = new PlayerInventory();
	private Fishing m_fishingGear               = new Fishing();

	private string m_currentWorldMapName        = string.Empty;
	private float m_heroLimitPool                = 0f;
	private SaveFileRef m_currentSaveRef        = null;
	/// <summary>
	/// The integer part is the day number and the fraction is how far through that day play has
	/// got; Reset and SetNewGamePlus start it at day 1.0.
	/// </summary>
	private float m_gameDayAndTime              = 0.0f;
	private string m_lastLocationId             = null;

	/// <summary>
	/// One blob per world map name. Each blob is a fixed 1 MiB array written by SaveWorldMapState,
	/// and the whole array, unused zeros included, is stored and saved.
	/// </summary>
	private Dictionary<string, byte[]> m_worldMapState = null;
	private const int MAX_WORLD_MAP_STATE_SIZE = 1024 * 1024;

	/// <summary>
	/// Slot count equals the number of platform save names; slot i in GetSaveFileRefs and
	/// StartNewGame corresponds to ProperSaveFileNames[i].
	/// </summary>
	public static int MAX_SAVE_FILE_SLOTS
	{
		get
		{
			return PlatformManager.ProperSaveFileNames.Length;
		}
	}

	public float gameplayCompletionPercent { get; private set; }

	/// <summary>
	/// The mystery box item is not kept on GameState but on the saved record of whichever dungeon
	/// is current. With no current dungeon or no saved record, the getter returns null and the
	/// setter does nothing, so ClearMysteryBoxItem only affects the current dungeon.
	/// </summary>
	private ItemInstance mysteryBoxItem		{ 
		get {
			Dungeon dungeon = DungeonMaster.Instance.currentDungeon;
			if (dungeon != null) {
				SavedDungeon savedDungeon = DungeonMaster.Instance.GetSavedDungeon(dungeon.dungeonId);
				if (savedDungeon != null) {
					return savedDungeon.mysteryBoxItem;
				}
			}
			return null;
		}
		set {
			Dungeon dungeon = DungeonMaster.Instance.currentDungeon;
			if (dungeon != null) {
				SavedDungeon savedDungeon = DungeonMaster.Instance.GetSavedDungeon(dungeon.dungeonId);
				if (savedDungeon != null) {
					savedDungeon.mysteryBoxItem = value;
				}
			}
		}
	}

	public FighterStats currFighterStats        { get; set; }

	/// <summary>
	/// Same value as gameDay: the floor of the day clock, e.g. 3.75 gives 3.
	/// </summary>
	public int currentDay {
		get {
			return Mathf.FloorToInt(m_gameDayAndTime);
		}
	}

	/// <summary>
	/// Unscaled seconds since launch at the last load or save; timePlayed adds the time passed
	/// since this mark to the stored total.
	/// </summary>
	public int lastTimeGameLoadedOrSaved { get; private set; }
	/// <summary>
	/// False during construction and while Load(SaveFileRef) is restoring a save; while false,
	/// every Increase, Set, SetMax and SetMin stat method returns without storing or dispatching
	/// anything.
	/// </summary>
	private bool startupComplete    { get; set; }

	// Get/Set pairs
	//
	public string lastLocationId {
		get { return m_lastLocationId; }
		set { m_lastLocationId = value; }
	}

	//
	// GAMETIME
	//
	public int gameDay {
		get { return Mathf.FloorToInt(m_gameDayAndTime); }
	}

	/// <summary>
	/// Fraction of the current day, e.g. a clock of 3.25 gives gameDay 3 and 0.25 here.
	/// </summary>
	public float gamePortionThroughDay {
		get { return m_gameDayAndTime - gameDay; }
	}

	//
	// FISHING
	//
	public Fishing fishingGear {
		get { return m_fishingGear; }
	}

	//
	// FLAGS - New generic mechanism for managing story/level flags
	//
	public Dictionary<string, int>.KeyCollection flags {
		// A live view of the flag names; it reflects later SetFlag calls and must not be
		// enumerated while flags are being added or removed.
		get { return m_flags.Keys; }
	}

	//
	// INVENTORY - New generic item inventory
	//
	public Inventory inventory {
		get { return m_inventory; }
	}

	public float heroLimitPool {
		get
		{
			return m_heroLimitPool;
		}
		set
		{
			// The previous value is kept so the event below fires only when the pool crosses 100
			// upward, not on every set while it is already at or above 100.
			float old = m_heroLimitPool;
			
			int level = BC.ProgressionRecord.GetBurstLevelsUnlocked();
			// The cap grows in thirds with unlocked burst levels: with maxHeroLimitPool 300 and 2
			// levels unlocked the pool is clamped to 0..200, and with 0 levels it is held at 0.
			// Reset and SetNewGamePlus write the backing field directly, which skips this clamp
			// and the event.
			m_heroLimitPool = Mathf.Clamp(value, 0, maxHeroLimitPool * level / 3.0f);

			if (m_heroLimitPool >= 100.0f && old < 100.0f)
			{
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("burstAvailable");
			}
		}
	}

	public float maxHeroLimitPool { get; set; }

	public string currentWorldMapName {
		get { return m_currentWorldMapName; }
		set { m_currentWorldMapName = value; }
	}

	/// <summary>
	/// Stored seconds plus unscaled seconds since the last load or save: stored 3600, loaded at 100
	/// and now 160 gives 3660. With no save loaded it is just the unscaled time since the
	/// application started.
	/// </summary>
	public int timePlayed {
		get {
			if (m_currentSaveRef != null)
				return m_currentSaveRef.timePlayed + (int) Time.unscaledTime - lastTimeGameLoadedOrSaved;
			else
				return (int) Time.unscaledTime;
		}
	}

	public CurrentGameMode currentGameMode { get; set; }
	public bool hasSaveGame { get { return m_currentSaveRef != null; } }
	/// <summary>
	/// True only when a save reference exists and the game is not on the main menu.
	/// </summary>
	public bool inGameSession { get { return hasSaveGame && currentGameMode != CurrentGameMode.MainMenu; } }
	/// <summary>
	/// Static so callers can ask for the mode without an instance; when Exists is false it reports
	/// None.
	/// </summary>
	public static CurrentGameMode instanceCurrentGameMode { get { return Exists ? Singleton<GameState>.Instance.currentGameMode : CurrentGameMode.None; } }

	/// <summary>
	/// Order matters here: startupComplete stays false through Reset, the event listeners are
	/// registered only after the initial Reset, and only then does the stat gate open.
	/// </summary>
	public GameState() {
		// Initialize to empty game and create folder for saves if necessary

		currentGameMode = CurrentGameMode.None;
		startupComplete = false;
		CreateSavesDirectory();
		Reset();

		SimpleEventSystem.Instance.RegisterEventListener("dungeonComplete", OnDungeonComplete);
		SimpleEventSystem.Instance.RegisterEventListener("monsterKilled", OnMonsterKilled);

		startupComplete = true;
	}

	private void OnDungeonComplete(GenericContainer data)
	{
		UpdateGameplayCompletionPercent();
	}

	private void OnMonsterKilled(GenericContainer data)
	{
		string id;
		// Only a kill whose objectID is the final boss id triggers a recompute; other kills are
		// ignored.
		if (data.Get("objectID", out id) && id == "bossDestra")
		{
			UpdateGameplayCompletionPercent();
		}
	}

	/// <summary>
	/// Killing the final boss sets completion to 100. Otherwise completed dungeons are divided by
	/// the dungeon count plus one, so with 8 dungeon records and 4 complete it is 100*4/9, about
	/// 44.4, and with all 8 complete about 88.9.
	/// </summary>
	private void UpdateGameplayCompletionPercent()
	{
		int count = GetGameplayStat("monsterKilled", "bossDestra");
		if (count > 0)
		{
			gameplayCompletionPercent = 100.0f;
		}
		else
		{
			int totalCount = 0;
			int count2 = 0;
			foreach (DungeonRecord rec in BaseRecord<DungeonRecord>.All)
			{
				totalCount++;
				if (GetGameplayStat("dungeonComplete", rec.id) > 0)
				{
					count2++;
				}
			}
			gameplayCompletionPercent = 100.0f * count2 / (totalCount + 1);
		}
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("gameplayCompletionPercentChanged");
	}

	//
	// HEROES
	//
	public bool CanAddHeroToParty(string heroId) {
		FighterStats stats;
		// The party-size check counts heroes that are both unlocked and in the party; the id must
		// already have a stats entry and its record must be a hero.
		if (GetPartyHeroes().Count < MAX_PARTY_SIZE && m_heroes.TryGetValue(heroId, out stats) && stats.record.IsHero())
			return true;
		else
			return false;
	}

	public bool CanRemoveHeroFromParty(string heroId) {
		FighterStats stats;
		// Removal needs an existing hero entry that is currently flagged as in the party.
		if (m_heroes.TryGetValue(heroId, out stats) && stats.record.IsHero() && stats.isInParty)
			return true;
		else
			return false;
	}

	public bool IsHeroUnlocked(string heroId) {
		if (m_heroes.ContainsKey(heroId))
			return m_heroes[heroId].isUnlocked;
		else
			return false;
	}

	/// <summary>
	/// Loads the hero's resources, its combat resources when preloading is on, and its soundbank.
	/// Each call must be balanced by ReleaseHero: AddHeroToParty and Load add a reference,
	/// RemoveHeroFromParty releases one.
	/// </summary>
	public static void AddRefHero(FighterRecord hero) {
		hero.AddRefResources();
		
		if (GlobalVars.Instance.preloadHeroEffects) {
			hero.AddRefCombatResources();
		}

		// Soundbank ids are "sfx_hero_" plus the record id, except for redMonika, whose bank is
		// named without the prefix.
		string id = (hero.id == "redMonika") ? "sfx_hero_monika" : ("sfx_hero_" + hero.id);
		BattleChasersApplication.AddRefSoundbank(id);
	}

	public static void ReleaseHero(FighterRecord hero) {
		hero.ReleaseResources();

		if (GlobalVars.Instance.preloadHeroEffects) {
			hero.ReleaseCombatResources();
		}

		string id = (hero.id == "redMonika") ? "sfx_hero_monika" : ("sfx_hero_" + hero.id);
		BattleChasersApplication.ReleaseSoundbank(id);
	}

	public bool AddHeroToParty(string heroId, bool dispatchUpdate = true) {
		if (CanAddHeroToParty(heroId))
		{
			// Joining the party also unlocks the hero, and stats and perks are recalculated before
			// the resources are referenced.
			m_heroes[heroId].isUnlocked = true;
			m_heroes[heroId].isInParty = true;
			m_heroes[heroId].Calculate();
			m_heroes[heroId].CalculatePerks();
			AddRefHero(m_heroes[heroId].record);
			if (dispatchUpdate) {
				// Callers adding several heroes in a row can pass false and send a single
				// partyChanged event themselves.
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("partyChanged");
			}
			return true;
		}
		else
			return false;
	}

	public bool RemoveHeroFromParty(string heroId, bool dispatchUpdate = true) {
		if (CanRemoveHeroFromParty(heroId))
		{
			m_heroes[heroId].isInParty = false;
			ReleaseHero(m_heroes[heroId].record);
			
			if (dispatchUpdate) {
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("partyChanged");
			}
			return true;
		}
		else
			return false;
	}

	/// <summary>
	/// Only replaces an existing entry; unknown ids are ignored, so this cannot add new heroes.
	/// </summary>
	public void SetHeroStats(string heroId, FighterStats stats) {
		if (m_heroes.ContainsKey(heroId))
			m_heroes[heroId] = stats;
	}

	public void Reset() {
		// Party heroes are removed first so their resources are released before the hero
		// dictionary is cleared; GetPartyHeroes returns a new list, so removing while looping over
		// it is fine.
		foreach (FighterStats heroStats in GetPartyHeroes())
			RemoveHeroFromParty(heroStats.record.id);

		m_heroes.Clear();
		currFighterStats = null;

		m_currentSaveRef = null;
		lastLocationId = "region-01";
		m_flags.Clear();
		m_objectiveStates.Clear();

		inventory.Reset();

		// Day clock restarts at 1.0, i.e. day 1 with no portion elapsed.
		m_gameDayAndTime = 1;
		
		m_fishingGear = new Fishing();
		CraftingManager.Instance.Reset();
		Singleton<DungeonDirector>.Instance.Reset();
		Singleton<BestiaryManager>.Instance.Reset();
		Singleton<VendorsManager>.Instance.Reset();
		Singleton<LoreManager>.Instance.Reset();
		Singleton<PerkPointsManager>.Instance.Reset();
		DungeonMaster.Instance.Reset();
		TutorialManager.Instance.Reset();
		Singleton<AchievementManager>.Instance.Reset();
		gameplayCompletionPercent = 0f;

		m_heroLimitPool = 0f;
		// The burst pool cap comes back from global config; the pool itself restarts empty.
		maxHeroLimitPool = GlobalVars.Instance.combatMaxLimit;

		ClearMysteryBoxItem();

		m_worldMapState = new Dictionary<string, byte[]>();

		// Spawn all heroes
		foreach (FighterRecord hero in BaseRecord<FighterRecord>.FindByTag("hero")) {
			// GetFighterStats with its default createIfMissing creates a level-1, locked,
			// out-of-party entry for each hero record.
			GetFighterStats(hero.id);
		}
		
		// Runs after the flags are cleared so the codex totals are written back into the empty
		// flag set.
		ResetBaseDungeonCodexStats();

		Singleton<SimpleEventSystem>.Instance.NotifyEvent("partyChanged");
	}

	public void AddNewGameStartingHeroes(string listOfHeroIDs)
	{
		// Ids are split on commas only, so any spaces around an id stay part of it and the lookup
		// fails.
		string[] heroes = listOfHeroIDs.Split(',');
		foreach (string heroID in heroes)
		{
			// A hero that cannot be added or has no record halts the game through FatalError
			// instead of starting with a partial party.
			if (!AddHeroToParty(heroID))
			{
				FatalError.Halt(string.Format("Can't add hero id '{0}'", heroID));
			}

			FighterStats hero = GetFighterStats(heroID);
			if (hero == null)
			{
				FatalError.Halt(string.Format("Invalid Fighter id '{0}'", heroID));
			}

			// Starting level is the configured start level, capped at the maximum fighter level;
			// the hero is then given the starting XP, and its new flags are set for levels 0
			// through that level.
			int level = Mathf.Min(GlobalVars.Instance.newGameStartingHeroLevel, GlobalVars.Instance.maxFighterLevel);
			hero.ForceLevel(level);
			hero.isUnlocked = hero.isInParty = true;
			hero.AddXP(GlobalVars.Instance.newGameStartingHeroXP);
			hero.SetNewFlags(0, level);
		}

		Singleton<SimpleEventSystem>.Instance.NotifyEvent("partyChanged");
	}
	
	/// <summary>
	/// Produces the text GetDungeonStats parses, e.g. one dungeon "d1" with 12 monsters and 3 items
	/// gives "[MONSTERS]\nd1,12\n[ITEMS]\nd1,3\n".
	/// </summary>
	public static string FormatDungeonStats(Dictionary<string, int> monsters, Dictionary<string, int> items)
	{
		string result = string.Empty;
		result += "[MONSTERS]\n";
		foreach (KeyValuePair<string, int> kvp in monsters)
		{
			result += string.Format("{0},{1}\n", kvp.Key, kvp.Value);
		}
		
		result += "[ITEMS]\n";		
		foreach (KeyValuePair<string, int> kvp in items)
		{
			result += string.Format("{0},{1}\n", kvp.Key, kvp.Value);
		}
		
		return result;
	}
	
	/// <summary>
	/// Lines before any header are ignored, and lines with fewer than two comma parts are skipped.
	/// Headers must match the whole line exactly, so a header followed by a carriage return is
	/// treated as an ordinary line. A repeated id makes Dictionary.Add throw, and a count that is
	/// not an integer makes Convert.ToInt32 throw.
	/// </summary>
	public static void GetDungeonStats(string body, out Dictionary<string, int> monsters, out Dictionary<string,int> items)
	{
		monsters = new Dictionary<string, int>();
		items = new Dictionary<string,int>();
		
		// 0 means no section yet, 1 the monsters section and 2 the items section.
		int lastTag = 0;
		
		string[] lines = body.Split(new char[] { '\n' });
		foreach (string line in lines)
		{
			switch (line)
			{
			case "[MONSTERS]": lastTag = 1; break;
			case "[ITEMS]": lastTag = 2; break;
			default:
				switch (lastTag)
				{
				case 1:
					string[] monster = line.Split(new char[] { ',' });
					if (monster.Length > 1)
						monsters.Add(monster[0], System.Convert.ToInt32(monster[1]));
					break;
				case 2:
					string[] item = line.Split(new char[] { ',' });
					if (item.Length > 1)
						items.Add(item[0], System.Convert.ToInt32(item[1]));
					break;
				}
				break;
			}
		}
		
	}
	
	public void ResetBaseDungeonCodexStats()
	{
		// reset all totals
		SetFlag(GetStatKey("totalDungeons"), BaseRecord<DungeonRecord>.All.Count);
		SetFlag(GetStatKey("totalMonsters"), Singleton<BestiaryManager>.Instance.beastList.Count);
		SetFlag(GetStatKey("totalFish"), FishRecord.fishiaryList.Count);
		
		Dictionary<string, int> monsters = null;
		Dictionary<string, int> items = null;
		
		// If the stats asset is missing, empty dictionaries are used and every per-dungeon total
		// becomes 0, which means the flag is absent.
		object res = Resources.Load(DUNGEON_STATS_CONFIG_PATH, typeof(TextAsset));
		if (res != null)
		{
			TextAsset txt = res as TextAsset;
			GetDungeonStats(txt.text, out monsters, out items);
		}
		else
		{
			monsters = new Dictionary<string, int>();
			items = new Dictionary<string, int>();
		}

		foreach (DungeonRecord rec in BaseRecord<DungeonRecord>.All)
		{
			string dungeonId = rec.id;
			int numMonsters = 0;
			int numItems = 0;
			
			if (monsters.ContainsKey(dungeonId))
			{
				numMonsters = monsters[dungeonId];
			}
			if (items.ContainsKey(dungeonId))
			{
				numItems = items[dungeonId];
			}

			SetFlag(GetStatKey("totalMonsters", dungeonId), numMonsters);
			SetFlag(GetStatKey("totalItems", dungeonId), numItems);
		}
	}

	/// <summary>
	/// Each inventory item with a combat ability, the "useInCombat" tag and a quantity above zero
	/// becomes one AbilityInstance tied to the given fighter and to that item, appended to the
	/// caller's list.
	/// </summary>
	public void SpawnAbilityInstancesForItems(List<AbilityInstance> list, CombatFighter combatFighter) {
		foreach (ItemInstance item in m_inventory.items) {
			if (item.record.combatAbility != null && item.record.HasTag("useInCombat") && item.quantity > 0) {
				AbilityInstance abilityInstance = new AbilityInstance(combatFighter, item.record.combatAbility, item);
				list.Add(abilityInstance);
			}
		}
	}

	/// <summary>
	/// Returns the equipped rod to the inventory and reports whether there was one; the slot is
	/// cleared in either case.
	/// </summary>
	public bool UnequipRod() {
		ItemInstance rod = fishingGear.rod;
		fishingGear.rod = null;
		if (rod != null) {
			inventory.AddItem(rod, false, false);
			return true;
		}

		return false;
	}

	public bool UnequipLure() {
		ItemInstance lure = fishingGear.lure;
		fishingGear.lure = null;
		if (lure != null) {
			inventory.AddItem(lure, false, false);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Null or non-rod items are ignored. The new rod is taken out of the inventory first, then the
	/// old one goes back into it, then the new one is equipped, so the two never share the
	/// inventory.
	/// </summary>
	public void EquipRod(ItemInstance rod) {
		if (rod != null && rod.record.type == ItemRecord.Type.Rod) {
			inventory.RemoveItem(rod);
			UnequipRod();
			fishingGear.rod = rod;
		}
	}

	public void EquipLure(ItemInstance lure) {
		if (lure != null && lure.record.type == ItemRecord.Type.Lure) {
			inventory.RemoveItem(lure);
			UnequipLure();
			fishingGear.lure = lure;
		}
	}

	/// <summary>
	/// Creates a rod at the lead party hero's level and equips it only if none is equipped or its
	/// reel strength at that level beats the current rod's ReelStrength(0). Does nothing when the
	/// party is empty.
	/// </summary>
	public void TestEquipRod(ItemRecord rodRecord) {
		if (rodRecord != null && rodRecord.type == ItemRecord.Type.Rod) {
			List<FighterStats> party = GetPartyHeroes();
			if (party.Count > 0) {
				float testItemReelStrength = rodRecord.ReelStrength(party[0].level);
				if (fishingGear.rod == null || fishingGear.rod.ReelStrength(0) < testItemReelStrength) {
					ItemInstance rod = inventory.CreateItem(rodRecord, 1, false, true);
					rod.itemPowerLevel = party[0].level;
					EquipRod(rod);
				}
			}
		}
	}

	/// <summary>
	/// Same rule as TestEquipRod, comparing lure attract strength instead of reel strength.
	/// </summary>
	public void TestEquipLure(ItemRecord lureRecord) {
		if (lureRecord != null && lureRecord.type == ItemRecord.Type.Lure) {
			List<FighterStats> party = GetPartyHeroes();
			if (party.Count > 0) {
				int testItemLureAttractStrength = lureRecord.LureAttract(party[0].level);
				if (fishingGear.lure == null || fishingGear.lure.LureAttract(0) < testItemLureAttractStrength) {
					ItemInstance lure = inventory.CreateItem(lureRecord, 1, false, true);
					lure.itemPowerLevel = party[0].level;
					EquipLure(lure);
				}
			}
		}
	}

	/// <summary>
	/// True if some fish stack has a count j up to its quantity for which j times the trade-in
	/// value is a whole positive number. At value 0.25 this needs 4 fish, so a stack of 3 fails; at
	/// value 2 a single fish is enough.
	/// </summary>
	public bool HasEnoughFishToTurnIn() {
		foreach (ItemInstance item in inventory.items) {
			if (item.record.type == ItemRecord.Type.Fish && item.record.baseTradeInValue > 0) {
				float j = 0;
				while (++j <= item.quantity) {
					float fishEarnings = j * item.record.baseTradeInValue;
					if (fishEarnings > 0 && fishEarnings % 1 == 0)
						return true;
				}
			}
		}
		return false;
	}

	public void TurnInFish() {
		int shadowCoinEarned = 0;

		// count the fish
		Dictionary<ItemRecord, int> fish = new Dictionary<ItemRecord, int>();
		foreach (ItemInstance item in inventory.items) {
			if (item.record.type == ItemRecord.Type.Fish && item.record.baseTradeInValue > 0) {
				if (fish.ContainsKey(item.record))
					fish[item.record] += item.quantity;
				else
					fish.Add(item.record, item.quantity);
			}
		}
		// determine the max fish to trade in
		foreach (ItemRecord rec in fish.Keys) {
			// maxFish ends as the largest count up to the total whose earnings are whole: at value
			// 0.5 with 5 fish, counts 2 and 4 qualify, so 4 fish are traded for 2 coins and 1 fish
			// is kept.
			float i = 0;
			int maxFish = 0;
			while (++i <= fish[rec]) {
				float fishEarnings = i * rec.baseTradeInValue;
				if (fishEarnings > 0 && fishEarnings % 1 == 0)
					maxFish = (int)i;
			}

			if (maxFish > 0) {
				Debug.Log("Turned in " + maxFish + " " + rec.id + string.Empty);
				shadowCoinEarned += (int)(maxFish * rec.baseTradeInValue);
				inventory.RemoveItem(rec.id, maxFish);
			}
		}
		if (shadowCoinEarned > 0) {
			Debug.Log("Got " + shadowCoinEarned + " Shadow Coin!");
			inventory.AddCurrency(Inventory.Currency.ShadowCoin, shadowCoinEarned);
		} else {
			Debug.Log("Not enough fish to turn in!");
		}
	}

	/// <summary>
	/// The item is taken out of the inventory, or off a party hero, before being stored on the
	/// current dungeon's saved record through the mysteryBoxItem property.
	/// </summary>
	public void SetMysteryBoxItem(ItemInstance item) {
		RemoveFromEquipmentAndInventory(item);
		mysteryBoxItem = item;
	}

	public void ClearMysteryBoxItem() {
		mysteryBoxItem = null;
	}

	/// <summary>
	/// Gives the stored item back to the inventory and clears the slot; does nothing when the
	/// current dungeon holds no item.
	/// </summary>
	public void RetrieveMysteryBoxItem() {
		if (mysteryBoxItem != null) {
			inventory.AddItem(mysteryBoxItem, true, true);
			mysteryBoxItem = null;
		}
	}

	/// <summary>
	/// Returns null when there is no fighter record for the id. Otherwise a missing entry is
	/// created at level 1 by default; with createIfMissing false, an id that has no entry yet gives
	/// null.
	/// </summary>
	public FighterStats GetFighterStats(string heroID, bool createIfMissing = true) {
		FighterRecord record = BaseRecord<FighterRecord>.Find(heroID);
		if (record == null)
			return null;

		if (!m_heroes.ContainsKey(heroID))
		{
			if (createIfMissing)
			{
				m_heroes[heroID] = new FighterStats(record, 1);
			}
			else
			{
				return null;
			}
		}
		return m_heroes[heroID];
	}

	public List<FighterStats> GetAllHeroes() {
		return (from fs in m_heroes.Values select fs).ToList<FighterStats>();
	}

	public List<FighterStats> GetUnlockedHeroes() {
		return (from hs in m_heroes.Values
				where hs.isUnlocked
				select hs).ToList<FighterStats>();
	}

	public int GetTotalHeroesCount() {
		return m_heroes.Count;
	}

	public List<FighterStats> GetPartyHeroes() {
		// A new list is built on every call, ordered by heroPartySortOrder ascending, so callers
		// may change it freely; index 0 is the lead hero used by the fishing tests.
		List<FighterStats> list = (from hs in m_heroes.Values
									where hs.isUnlocked && hs.isInParty
									select hs).ToList<FighterStats>();
		
		list.Sort((fs1, fs2) => { return fs1.record.heroPartySortOrder - fs2.record.heroPartySortOrder; });
		return list;
	}
	
	public bool IsHeroInParty(FighterRecord fighterRecord)
	{
		if (fighterRecord == null || !fighterRecord.IsHero())
		{
			return false;
		}
		
		FighterStats fs = GetFighterStats(fighterRecord.id, false);
		return (fs != null && fs.isInParty);
	}

	public List<FighterStats> GetLivingPartyHeroes() {
		return (from x in GetPartyHeroes() where x.IsAlive() select x).ToList<FighterStats>();
	}

	public int GetPartySize() {
		return GetPartyHeroes().Count();
	}

	/// <summary>
	/// Five times the rest cost; since the rest cost is already capped at the gold held, this can
	/// be more than the party can pay.
	/// </summary>
	public int GetPartyRespawnCost() {
		return GetPartyRestCost() * 5;
	}

	/// <summary>
	/// Each hero adds level times goldToRestPerLevel, truncated per hero, and the total is capped
	/// at current gold: levels 10 and 12 at 2.5 per level give 25+30=55, and with 40 gold the cost
	/// is 40.
	/// </summary>
	public int GetPartyRestCost() {
		int cost = 0;
		foreach (FighterStats hero in GetPartyHeroes())
			cost += (int) (hero.level * GlobalVars.Instance.goldToRestPerLevel);
		cost = Mathf.Min(inventory.gold, cost);
		return cost;
	}

	// Retrieve level of highest level unlocked hero
	public int GetHighestUnlockedHeroLevel() {
		int highestLevel = 0;
		var list = (from hs in m_heroes.Values
					where hs.isUnlocked
					select hs).ToList<FighterStats>();
		foreach (FighterStats hero in list) {
			highestLevel = Mathf.Max(highestLevel, hero.level);
		}
		return highestLevel;
	}

	/// <summary>
	/// Averages adjustedLevel over the party as a float, reading the party through the singleton
	/// instance.
	/// </summary>
	public float GetAverageAdjustedPartyLevel() {
		float averageLevel = 0f;

		List<FighterStats> partyHeroes = GameState.Instance.GetPartyHeroes();
		foreach (FighterStats hero in partyHeroes) {
			averageLevel += hero.adjustedLevel;
		}
		averageLevel /= partyHeroes.Count;
		return averageLevel;
	}

	/// <summary>
	/// Integer average of plain levels, truncated: levels 10 and 11 give 10.
	/// </summary>
	public int GetAveragePartyLevel() {
		int totalLevel = 0;
		var list = (from hs in m_heroes.Values
					where hs.isUnlocked && hs.isInParty
					select hs).ToList<FighterStats>();

		foreach (FighterStats hero in list) {
			totalLevel += hero.level;
		}
		return totalLevel / list.Count;
	}

	/// <summary>
	/// True as soon as one unlocked party hero has health above zero.
	/// </summary>
	public bool IsPartyAlive() {
		foreach (FighterStats fi in m_heroes.Values)
			if (fi.isUnlocked && fi.isInParty && fi.health > 0)
				return true;
		return false;
	}

	/// <summary>
	/// Applies to every hero, not just the party: health and blue mana go to their maximum, red
	/// mana to zero, and skills are restored.
	/// </summary>
	public void RestoreParty() {
		foreach (FighterStats heroStats in GetAllHeroes()) {
			heroStats.health = heroStats.maxHealth;
			heroStats.blueMana = heroStats.maxBlueMana;
			heroStats.redMana = 0;
			heroStats.RestoreSkills();
		}
	}

	/// <summary>
	/// Inventory is tried first; if the item is not there, each party hero is asked to unequip it,
	/// and for the first hero that does, the item is also removed from the inventory.
	/// </summary>
	public void RemoveFromEquipmentAndInventory(ItemInstance item) {
		if (!inventory.RemoveItem(item))  {
			// try to unequip hero first
			foreach (FighterStats heroStats in GetPartyHeroes()) {
				if (heroStats.AttemptToUnequip(item))
				{
					inventory.RemoveItem(item);
					return;
				}
			}
		}
	}

	public FighterStats ItemInHeroEquipment(ItemInstance item) {
		// This check is needed because each slot scan ends on a null item, which would otherwise
		// match a null argument.
		if (item == null) {
			return null;
		}

		List<FighterStats> party = GetPartyHeroes();
		foreach (FighterStats heroStats in party) {
			foreach (ItemRecord.Type type in Enum.GetValues(typeof(ItemRecord.Type))) {
				int eqIndex = 0;
				// Slots of each item type are read by index until GetEquipped returns null; the
				// match is by reference, so only this exact instance counts.
				while (true) {
					ItemInstance testEqItem = heroStats.GetEquipped(type, eqIndex++);
					if (item == testEqItem) {
						return heroStats;
					}
					if (testEqItem == null) {
						break;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Inventory quantity plus one for every party equipment slot holding an item of the same
	/// record.
	/// </summary>
	public int FindNumInEquipmentAndInventory(ItemRecord record) {
		int num = inventory.GetQuantityContained(record);

		List<FighterStats> party = GetPartyHeroes();
		foreach (FighterStats heroStats in party) {
			foreach (ItemRecord.Type type in Enum.GetValues(typeof(ItemRecord.Type))) {
				int eqIndex = 0;
				while (true) {
					ItemInstance testEqItem = heroStats.GetEquipped(type, eqIndex++);
					if (testEqItem == null) {
						break;
					}
					if (testEqItem.record == record) {
						++num;
					}
				}
			}
		}
		return num;
	}

	public List<FighterRecord> GetPartyHeroRecords() {
		List<FighterRecord> list = (from fs in m_heroes.Values
									where fs.isUnlocked && fs.isInParty
									select fs.record).ToList<FighterRecord>();
		list.Sort((fr1, fr2) => { return fr1.heroPartySortOrder - fr2.heroPartySortOrder; });
		return list;
	}

	public int GetFlag(string name) {
		return (m_flags.ContainsKey(name) ? m_flags[name] : 0);
	}

	public bool FlagExists(string name) {
		return m_flags.ContainsKey(name);
	}

	/// <summary>
	/// Writing 0 removes the key, so FlagExists is false for zero values and an IncreaseFlag that
	/// sums to 0 also removes the flag.
	/// </summary>
	public void SetFlag(string name, int value) {
		if (value == 0) {
			m_flags.Remove(name);
		} else {
			m_flags[name] = value;
		}
	}

	public void IncreaseFlag(string name, int increment) {
		int flagVal = GetFlag(name) + increment;
		SetFlag(name, flagVal);
	}

	/// <summary>
	/// Ids with no matching record are skipped.
	/// </summary>
	public List<ObjectiveRecord> GetActiveObjectives() {
		List<ObjectiveRecord> list = new List<ObjectiveRecord>();
		foreach (KeyValuePair<string, ObjectiveRecord.State> entry in m_objectiveStates) {
			if (entry.Value == ObjectiveRecord.State.Active) {
				ObjectiveRecord record = BaseRecord<ObjectiveRecord>.Find(entry.Key);
				if (record != null)
					list.Add(record);
			}
		}
		return list;
	}

	public ObjectiveRecord.State GetObjectiveState(string objectiveID) {
		if (m_objectiveStates.ContainsKey(objectiveID)) {
			return m_objectiveStates[objectiveID];
		} else {
			return ObjectiveRecord.State.Locked;
		}
	}

	/// <summary>
	/// Besides storing the state, refreshes the objective's map node on the current world map, if
	/// there is one and the record names a node.
	/// </summary>
	public void SetObjectiveState(string objectiveID, ObjectiveRecord.State state) {
		if (state == ObjectiveRecord.State.Locked) {
			m_objectiveStates.Remove(objectiveID);
		} else {
			m_objectiveStates[objectiveID] = state;
		}
		if (BC.WorldMap.current != null) {
			ObjectiveRecord rec = BaseRecord<ObjectiveRecord>.Find(objectiveID);
			if (!string.IsNullOrEmpty(rec.mapNode))
			{
				MapNode node = BC.WorldMap.current.GetMapNodeByName(rec.mapNode);
				if (node != null)
				{
					BC.WorldMap.current.UpdateObjectiveNode(node);
				}
			}
		}
	}

	public void ClearDungeonObjectives(string dungeonId) {
		foreach (ObjectiveRecord objective in BaseRecord<ObjectiveRecord>.All) {
			if (objective.dungeonId == dungeonId) {
				SetObjectiveState(objective.id, ObjectiveRecord.State.Locked);
			}
		}
	}
	
	/// <summary>
	/// Conversations are shown in index order: the counter starts at 0, so the first one offered
	/// has index 1, and it is returned only if it has no required flag or that flag is positive.
	/// </summary>
	public RestConversationRecord GetReadyRestConversationRecord()
	{
		int lastIndex = GetFlag("lastShownRestConversationIndex");
		RestConversationRecord restRecord = null;
		foreach (RestConversationRecord rec in BaseRecord<RestConversationRecord>.All)
		{
			if (rec.index == lastIndex + 1)
			{
				restRecord = rec;
				break;
			}
		}
		
		if (restRecord != null)
		{
			if (restRecord.requiredSaveFlag.Blank() || GetFlag(restRecord.requiredSaveFlag) > 0)
			{
				return restRecord;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Advances the counter so the next lookup asks for the following index.
	/// </summary>
	public void PlayedRestConversation()
	{
		int lastIndex = GetFlag("lastShownRestConversationIndex");
		lastIndex++;
		SetFlag("lastShownRestConversationIndex", lastIndex);
	}

	/// <summary>
	/// Does nothing without a current world map. An existing buffer for this map name is zeroed and
	/// reused; otherwise a new 1 MiB array is made. The MemoryStream wraps that array at fixed
	/// capacity, so the map state must fit in 1 MiB.
	/// </summary>
	public void SaveWorldMapState() {
		if (WorldMap.current == null)
			return;

		byte[] data;
		if (m_worldMapState.ContainsKey(currentWorldMapName)) {
			data = m_worldMapState[currentWorldMapName];
			Array.Clear(data, 0, data.Length);
		} else {
			data = new byte[MAX_WORLD_MAP_STATE_SIZE];
		}

		Stream stream = new MemoryStream(data, true);
		SaveFileWriter writer = new SaveFileWriter(stream);
		WorldMap.current.Write(writer);
		writer.Close();

		m_worldMapState[currentWorldMapName] = data;
	}

	/// <summary>
	/// The map is always reset first, so when no blob exists for the current map name it stays
	/// reset and false is returned.
	/// </summary>
	public bool LoadWorldMapState() {
		WorldMap.current.Reset();
		if (m_worldMapState.ContainsKey(currentWorldMapName)) {
			byte[] data = m_worldMapState[currentWorldMapName];

			Stream stream = new MemoryStream(data, false);
			SaveFileReader reader = new SaveFileReader(stream);
			WorldMap.current.Read(reader);
			stream.Close();

			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Builds keys like "|monsterKilled|bossDestra". An empty objectID with a second id still keeps
	/// both separators, e.g. "|ev||x". The leading '|' is what SetNewGamePlus uses to keep stats.
	/// </summary>
	private string GetStatKey(string eventName, string objectID = null, string secondObjectID = null)
	{
		string key;
		if (!string.IsNullOrEmpty(secondObjectID))
		{
			key = ("|" + eventName + "|" + objectID + "|" + secondObjectID);
		}
		else if (!string.IsNullOrEmpty(objectID))
		{
			key = ("|" + eventName + "|" + objectID);
		}
		else
		{
			key = ("|" + eventName);
		}
		return key;
	}
	
	/// <summary>
	/// Raises three events: one named after the stat with the raw ids, a generic
	/// "gameplayStatIncreased" carrying the key, and one named after the full key, so listeners can
	/// subscribe at any of the three levels.
	/// </summary>
	private void DispatchIncreaseGameplayStatEvent(string eventName, string objectID, string secondObjectID, int increaseCount, int count)
	{
		string key = GetStatKey(eventName, objectID, secondObjectID);
		
		GenericContainer container = new GenericContainer();
		container.Set("objectID", objectID);
		container.Set("secondObjectID", secondObjectID);
		container.Set("increaseCount",  increaseCount);
		container.Set("count",  count);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent(eventName, container);
		
		GenericContainer container2 = new GenericContainer();
		container2.Set("key",  key);
		container2.Set("increaseCount",  increaseCount);
		container2.Set("count",  count);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("gameplayStatIncreased", container2);

		GenericContainer container3 = new GenericContainer();
		container3.Set("key",  key);
		container3.Set("increaseCount",  increaseCount);
		container3.Set("count",  count);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent(key, container3);
	}
	
	/// <summary>
	/// Set-style changes raise the stat-named event and "gameplayStatSet", but no event named after
	/// the key.
	/// </summary>
	private void DispatchSetGameplayStatEvent(string eventName, string objectID, string secondObjectID, int count)
	{
		GenericContainer container = new GenericContainer();
		container.Set("objectID", objectID);
		container.Set("secondObjectID", secondObjectID);
		container.Set("count",  count);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent(eventName, container);
		
		GenericContainer container2 = new GenericContainer();
		string key = GetStatKey(eventName, objectID, secondObjectID);
		container2.Set("key",  key);
		container2.Set("count",  count);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("gameplayStatSet", container2);
	}

	public void IncreaseGameplayStat(string eventName, string objectID, string secondObjectID, int count = 1) {
		if (!startupComplete) {
			return;
		}
		// The shorter overloads pass empty strings, which give a shorter key, so ("x") and ("x",
		// "") address the same stat.
		string key = GetStatKey(eventName, objectID, secondObjectID);
		
		IncreaseFlag(key, count);
		// The event carries the increment and the new total read back after storing it.
		DispatchIncreaseGameplayStatEvent(eventName, objectID, secondObjectID, count, GetFlag(key));
	}
	
	public void IncreaseGameplayStat(string eventName, string objectID, int count = 1) 
	{
		IncreaseGameplayStat(eventName, objectID, String.Empty, count);
	}
	
	public void IncreaseGameplayStat(string eventName, int count = 1)
	{
		IncreaseGameplayStat(eventName, String.Empty, count);
	}

	public void SetGameplayStat(string eventName, string objectID, string secondObjectID, int count) {
		if (!startupComplete) {
			return;
		}
		
		string key = GetStatKey(eventName, objectID, secondObjectID);
		
		SetFlag(key, count);
		DispatchSetGameplayStatEvent(eventName, objectID, secondObjectID, count);
	}
	
	public void SetGameplayStat(string eventName, string objectID, int count) 
	{
		SetGameplayStat(eventName, objectID, String.Empty, count);
	}
	
	public void SetGameplayStat(string eventName, int count)
	{
		SetGameplayStat(eventName, String.Empty, count);
	}
	
	public void SetMaxGameplayStat(string eventName, string objectID, string secondObjectID, int count) {
		if (!startupComplete) {
			return;
		}
		
		string key = GetStatKey(eventName, objectID, secondObjectID);

		// A missing stat counts as 0, so a count of zero or less is never stored here.
		int currVal = GetGameplayStatByKey(key);
		if (count <= currVal)
		{
			// Not enough to warrant update so skip it
			return;
		}
		
		SetFlag(key, count);
		DispatchSetGameplayStatEvent(eventName, objectID, secondObjectID, count);
	}
	
	public void SetMaxGameplayStat(string eventName, string objectID, int count) 
	{
		SetMaxGameplayStat(eventName, objectID, String.Empty, count);
	}
	
	public void SetMaxGameplayStat(string eventName, int count)
	{
		SetMaxGameplayStat(eventName, String.Empty, count);
	}

	public void SetMinGameplayStat(string eventName, string objectID, string secondObjectID, int count) {
		if (!startupComplete) {
			return;
		}

		string key = GetStatKey(eventName, objectID, secondObjectID);

		// A stat that is missing is always set. Since a stored 0 is removed again by SetFlag,
		// after setting 0 the next call still finds no key and accepts any value.
		if (!FlagExists(key))
		{
			SetFlag(key, count);
			DispatchSetGameplayStatEvent(eventName, objectID, secondObjectID, count);
			return;
		}
		
		int currVal = GetGameplayStatByKey(key);
		// Only strictly lower values replace the current minimum.
		if (count >= currVal)
		{
			// Not enough to warrant update so skip it
			return;
		}
		
		SetFlag(key, count);
		DispatchSetGameplayStatEvent(eventName, objectID, secondObjectID, count);
	}
	
	public void SetMinGameplayStat(string eventName, string objectID, int count) 
	{
		SetMinGameplayStat(eventName, objectID, String.Empty, count);
	}
	
	public void SetMinGameplayStat(string eventName, int count)
	{
		SetMinGameplayStat(eventName, String.Empty, count);
	}
	
	public int GetGameplayStatByKey(string fullKey)
	{
		return GetFlag(fullKey);
	}
	
	/// <summary>
	/// Empty strings are the defaults, so this matches the keys written by the one- and
	/// two-argument overloads.
	/// </summary>
	public int GetGameplayStat(string eventName, string objectID = "", string secondObjectID = "")
	{
		string key = GetStatKey(eventName, objectID, secondObjectID);
		return GetFlag(key);
	}
	
	/// <summary>
	/// Starts at 1 and adds each party hero's modifier: modifiers 0.1 and 0.25 give 1.35.
	/// </summary>
	public float GetGoldDropMultiplier()
	{
		float multiplier = 1f;
		foreach (FighterStats fs in GetPartyHeroes())
		{
			multiplier += fs.goldDropRateMod;
		}
		return multiplier;
	}
	
	/// <summary>
	/// The dungeon is saved first when that option is on. A full Save happens only when autosave is
	/// on or forced and a save is loaded; otherwise only the world map snapshot is refreshed in
	/// memory.
	/// </summary>
	public void Autosave(bool force = false)
	{
		if (GlobalVars.Instance.autosaveDungeons) {
			DungeonMaster.Instance.SaveCurrentDungeon();
		}
		if (GlobalVars.Instance.autoSave || force) {
			if (m_currentSaveRef != null) {
				Save(m_currentSaveRef);
				return;
			}
		}
		SaveWorldMapState();
	}

	/// <summary>
	/// Coroutine that waits frame by frame while a save is in progress, but only when
	/// stallUntilSaveComplete is set; otherwise it ends at once.
	/// </summary>
	public IEnumerator WaitForSaveComplete() {
		if (GlobalVars.Instance.stallUntilSaveComplete) {
			while (SaveIsInProgress) {
				yield return null;
			}
		} else {
			yield break;
		}
	}

	//
	// Methods
	//
	private void CreateSavesDirectory() {
		PlatformManager.Instance.GetSavegameFolder();
	}

	/// <summary>
	/// Loads the demo or the full config asset and runs it through GlobalVars; StartNewGame and
	/// Load call it before any game data is applied.
	/// </summary>
	private void RunGameConfig(bool demoMode) {
		TextAsset txtAsset = null;
		if (demoMode)
			txtAsset = (TextAsset)Resources.Load("Config/DemoConfig", typeof(TextAsset));
		else
			txtAsset = (TextAsset)Resources.Load("Config/FullGameConfig", typeof(TextAsset));

		GlobalVars.Instance.RunTextAsset(txtAsset);
	}

	/// <summary>
	/// Comparison that puts in-party heroes first and treats all others as equal; List.Sort is
	/// unstable, so order within each group is not kept.
	/// </summary>
	private static int SortHeroesByInParty(FighterStats a, FighterStats b) {
		if (a.isInParty && !b.isInParty)
			return -1;
		if (!a.isInParty && b.isInParty)
			return 1;
		return 0;
	}

	public void StartNewGame(int index) {
		// The config has to run before Reset, since Reset reads GlobalVars values such as
		// combatMaxLimit.
		RunGameConfig(GlobalVars.Instance.newGameStartsInDemoMode);

		Reset();
		AddNewGameStartingHeroes(GlobalVars.Instance.newGameStartingHeroes);

		GlobalVars.Instance.demoMode = GlobalVars.Instance.newGameStartsInDemoMode;
		SetFlag("demoMode", GlobalVars.Instance.demoMode ? 1 : 0);

		// The index must be a valid slot; it picks the save file name for this game.
		string saveName = PlatformManager.ProperSaveFileNames[index];
		
		TextAsset txt = (TextAsset)Resources.Load("Config/Loadouts/NewGameLoadout", typeof(TextAsset));
		GlobalVars.Instance.RunTextAsset(txt);
		
		SetFlag("newGame", 1);

		SaveFileRef saveRef = new SaveFileRef(saveName);
		
		// Marks now as the load point so the timePlayed written by the Save below counts only from
		// here.
		lastTimeGameLoadedOrSaved = (int) Time.unscaledTime;
		Save(saveRef);
	}

	public void SetNewGamePlus() {
		// Needs a loaded, valid save. Heroes keep their levels and unlocks but lose their
		// equipment and are fully restored.
		if (m_currentSaveRef != null && m_currentSaveRef.valid) {
			m_currentSaveRef.newGamePlus = true;
			m_currentSaveRef.storyCompleted = false;

			foreach (FighterStats fs in m_heroes.Values) {
				fs.StripEquipment();
				fs.health = fs.maxHealth;
				fs.blueMana = fs.maxBlueMana;
				fs.redMana = 0;
				fs.RestoreSkills();
			}

			m_fishingGear = new Fishing();

			//
			// Reset all objective flags and inventory items
			//

			List<ItemInstance> keptItems = new List<ItemInstance>();
			foreach (string itemID in NewGamePlusKeepItems)
			{
				ItemInstance inst = inventory.FindItem(itemID, Inventory.EStackState.None);
				if (inst != null)
				{
					keptItems.Add(inst);
				}
			}
			inventory.Reset();
			foreach (ItemInstance inst in keptItems)
			{
				inventory.AddItem(inst, false, false);
			}

			//
			// Run config loadout.
			//

			TextAsset txt = (TextAsset)Resources.Load("Config/Loadouts/NewGamePlusLoadout", typeof(TextAsset));
			GlobalVars.Instance.RunTextAsset(txt);

			lastLocationId = "region-01";

			// Flags are removed from a copied key list in reverse so the dictionary is not changed
			// while it is enumerated.
			List<string> removeFlags = m_flags.Keys.ToList();
			for (int i = removeFlags.Count - 1; i >= 0; --i) {
				string flagName = removeFlags[i];
				
				bool result = true;
				// Kept: gameplay stats (keys starting with '|'), progression, skin, code reward
				// and game option flags; everything else is removed.
				if (flagName[0] == '|' || flagName.Contains("ProgressionRecord:") || flagName.Contains(":skin") || flagName.Contains("CodeRewardsRecord:") || flagName.Contains("GameOptions:"))
				{
					result = false;
				}
				// An arena rewards level flag is removed even if it matched one of the kept
				// patterns above.
				if (!result && flagName.Contains("battleArenaRewardsLevel"))
				{
					result = true;
				}
				if (result) {
					m_flags.Remove(flagName);
				}
			}
			
			// Rewards from codes already claimed are granted again, since their items were cleared
			// with the inventory.
			foreach (CodeRewardsRecord codeRecord in BaseRecord<CodeRewardsRecord>.All)
			{
				if (codeRecord.IsClaimed())
				{
					codeRecord.TryClaimRewards(true);
				}
			}
			
			SetFlag("newGame", 1);
			SetFlag("newGamePlus", 1);

			m_objectiveStates.Clear();
			m_gameDayAndTime = 1;

			Singleton<DungeonDirector>.Instance.Reset();
			DungeonMaster.Instance.Reset();
			Singleton<VendorsManager>.Instance.Reset();
			CraftingManager.Instance.Reset();
			Singleton<PerkPointsManager>.Instance.Reset();
			// Only bestiary hunts are reset; lore, tutorial and achievement state carry over into
			// the new playthrough.
			Singleton<BestiaryManager>.Instance.ResetHunts();		// reset the bestiary object hunts

			Singleton<VendorsManager>.Instance.AddVendorTag("newGamePlus");
			Singleton<VendorsManager>.Instance.AddVendorTag("unlockedAlumon");
			Singleton<VendorsManager>.Instance.AddVendorTag("unlockedKnolan");
			Singleton<VendorsManager>.Instance.AddVendorTag("unlockedRedMonika");
			CraftingManager.Instance.UnlockCraftingTag("newGamePlus");

			maxHeroLimitPool = GlobalVars.Instance.combatMaxLimit;
			m_heroLimitPool = 0f;

			m_worldMapState = new Dictionary<string, byte[]>();
			
			Save(m_currentSaveRef);
		}
	}

	public bool SaveIsInProgress
	{
		get
		{
			return saveInProgress;
		}
	}

	/// <summary>
	/// Shared across instances; set by Save and cleared only by the OnSaveCompleted callback, so a
	/// save that never completes blocks all later saves.
	/// </summary>
	private static bool saveInProgress = false;

	public void Save(SaveFileRef saveRef)
	{
		// A request made while another save is running is dropped, not queued.
		if (saveInProgress)
		{
			Debug.Log("GameState.Save: save already in progress");
			return;
		}
		saveInProgress = true;
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("saveStart");

		m_currentSaveRef = saveRef;

		// The 4 MiB buffer is made on the first save and reused, zeroed each time, and handed to
		// SaveGame whole.
		if (tempSaveBuffer == null) {
			tempSaveBuffer = new byte[MAX_SAVE_FILE_SIZE];
		}

		Array.Clear(tempSaveBuffer, 0, (int) tempSaveBuffer.Length);
		MemoryStream stream = new MemoryStream(tempSaveBuffer);

		// Snapshots the current map before the world map blobs are written further down.
		SaveWorldMapState();

		SaveFileWriter sfw = new SaveFileWriter(stream);

		// Build hero list for metadata
		List<FighterStats> unlockedFighterStats = GetUnlockedHeroes();
		// In-party heroes come first, and the three metadata strings stay aligned by index, e.g.
		// heroes "gully,knolan", levels "5,7", inParty "1,0".
		unlockedFighterStats.Sort(SortHeroesByInParty);
		int count = unlockedFighterStats.Count;
		string[] heroes = new string[count];
		string[] heroLevels = new string[count];
		string[] inParty = new string[count];
		for(int i = 0; i < count; i++) {
			heroes[i] = unlockedFighterStats[i].record.id;
			heroLevels[i] = unlockedFighterStats[i].level.ToString();
			inParty[i] = unlockedFighterStats[i].isInParty ? "1" : "0";
		}
		m_currentSaveRef.heroes = string.Join(",", heroes);
		m_currentSaveRef.levels = string.Join(",", heroLevels);
		m_currentSaveRef.inParty = string.Join(",", inParty);
		m_currentSaveRef.timePlayed = timePlayed;
		m_currentSaveRef.mapRegionId = lastLocationId;
		m_currentSaveRef.demoMode = GlobalVars.Instance.newGameStartsInDemoMode;
		m_currentSaveRef.lastPlayed = DateTime.Now.ToFileTimeUtc();
		m_currentSaveRef.SaveMetaData(sfw);

		// Everything from here on must match the read order in Load(SaveFileReader); adding,
		// removing or reordering a field breaks older and newer saves.
		sfw.WriteInt(m_flags.Count);
		foreach (string name in m_flags.Keys) {
			int val = m_flags[name];
			sfw.WriteString(name);
			sfw.WriteInt(val);
		}

		sfw.WriteInt(m_objectiveStates.Count);
		foreach (string name in m_objectiveStates.Keys) {
			ObjectiveRecord.State state = m_objectiveStates[name];
			sfw.WriteString(name);
			sfw.WriteEnum(state);
		}
		
		sfw.WriteFloat(m_gameDayAndTime);

		sfw.WriteString(m_currentWorldMapName);

		sfw.WriteInt(m_worldMapState.Count);
		foreach (string name in m_worldMapState.Keys) {
			byte[] data = m_worldMapState[name];
			sfw.WriteString(name);
			sfw.WriteBytes(data);
		}
		inventory.Write(sfw);
		if (fishingGear.rod != null) {
			sfw.WriteBool(true);
			fishingGear.rod.Write(sfw);
		} else {
			sfw.WriteBool(false);
		}
		if (fishingGear.lure != null) {
			sfw.WriteBool(true);
			fishingGear.lure.Write(sfw);
		} else {
			sfw.WriteBool(false);
		}

		sfw.WriteInt(m_heroes.Count);
		foreach (FighterStats fs in m_heroes.Values) {
			fs.Write(sfw);
		}

		CraftingManager.Instance.Write(sfw);
		Singleton<DungeonDirector>.Instance.Write(sfw);
		Singleton<BestiaryManager>.Instance.Write(sfw);
		Singleton<VendorsManager>.Instance.Write(sfw);
		Singleton<LoreManager>.Instance.Write(sfw);
		Singleton<PerkPointsManager>.Instance.Write(sfw);
		DungeonMaster.Instance.Write(sfw);
		TutorialManager.Instance.Write(sfw);
		Singleton<AchievementManager>.Instance.Write(sfw);
		
		sfw.Close();

		saveRef.SaveGame(tempSaveBuffer, OnSaveCompleted);
		// The load/save mark moves as soon as the buffer is handed off, not when the write
		// completes.
		lastTimeGameLoadedOrSaved = (int)Time.unscaledTime;
	}

	public void OnSaveCompleted() {
		saveInProgress = false;
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("saveComplete");
	}

	public bool IsSaveLoaded() {
		return m_currentSaveRef != null;
	}

	public bool IsSaveLoaded(SaveFileRef saveRef) {
		// Saves are compared by saveName, not by reference.
		return IsSaveLoaded() && saveRef != null && m_currentSaveRef.saveName == saveRef.saveName;
	}

	public bool IsStoryCompleted() {
		return IsSaveLoaded() && m_currentSaveRef.storyCompleted;
	}

	public bool IsNewGamePlus() {
		return IsSaveLoaded() && m_currentSaveRef.newGamePlus;
	}

	public void CompleteStory() {
		if (IsSaveLoaded()) {
			m_currentSaveRef.storyCompleted = true;
			if (m_currentSaveRef.newGamePlus)
			{
				AchievementRecord record = BaseRecord<AchievementRecord>.Find("aFantasyFinalized");
				if (record != null) {
					Singleton<AchievementManager>.Instance.UnlockAchievement(record);
				}
			}

			
			Autosave(true);
		} else {
			Debug.Log("No save currently loaded!");
		}
	}

	public bool CanSave() {
		// Saving needs the autosave option, a loaded save, and the world map or a dungeon as the
		// current mode.
		return GlobalVars.Instance.autoSave && GameState.Instance.IsSaveLoaded() &&
			(instanceCurrentGameMode == CurrentGameMode.WorldMap || instanceCurrentGameMode == CurrentGameMode.Dungeon);
	}

	public void UnloadSave() {
		m_currentSaveRef = null;
		Reset();
	}

	public bool LoadSaveAtIndex(int index) {
		// The index must lie within the slot count; an empty slot gives false.
		SaveFileRef saveRef = GetSaveFileRefs()[index];
		if (saveRef != null)
			return Load(saveRef);
		return false;
	}

	public bool Load(SaveFileRef saveRef)
	{
		// Each platform save-info variant is tried in turn; every attempt starts from a full
		// Reset, and the first one that loads wins.
		foreach (string saveInfo in PlatformManager.Instance.GetSaveLoadInfo())
		{
			Reset();
			m_currentSaveRef = saveRef;
			
			if (m_currentSaveRef == null)
			{
				return false;
			}
			
			// Closes the stat gate so nothing is recorded or dispatched while the save data is
			// restored.
			startupComplete = false;

			bool loaded = false;
			
			SaveFileReader sfr = null;
			try
			{
				Stream stream = new MemoryStream(saveRef.LoadGame(saveInfo));
				sfr = new SaveFileReader(stream);
				m_currentSaveRef.LoadMetaData(sfr);
				
				// The config is chosen from the save's demo flag and must run before the game data
				// is read.
				RunGameConfig(m_currentSaveRef.demoMode);

				GlobalVars.Instance.demoMode = m_currentSaveRef.demoMode;
				SetFlag("demoMode", GlobalVars.Instance.demoMode ? 1 : 0);
				
				lastLocationId = m_currentSaveRef.mapRegionId;
				loaded = Load(sfr);
			}
			catch (Exception e)
			{
				Debug.LogFormat("Unable to load file {0} with saveInfo '{1}' for reason: {2}", m_currentSaveRef.saveName, saveInfo, e.Message);
			}
			
			if (loaded)
			{
				startupComplete = true;
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("partyChanged");
			}
			
			if (!loaded)
			{
				Reset();
			}
			else
			{
				// Completion is recomputed from the loaded stats, since the flags were restored
				// without raising events.
				UpdateGameplayCompletionPercent();
			}

			if (loaded)
			{
				Debug.LogFormat("Load save file {0} with saveInfo '{1}'", m_currentSaveRef.saveName, saveInfo);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Reads "&lt;pathToSave&gt;.sav" under the streaming assets folder. The metadata goes into a
	/// throwaway SaveFileRef with an empty name, so no save stays loaded and hasSaveGame remains
	/// false.
	/// </summary>
	public bool LoadStreamingSave(string pathToSave)
	{
		Reset();
		
		SaveFileReader sfr = null;

		try
		{
			Stream stream = new MemoryStream(PlatformManager.Instance.LoadGameAtPath((Application.streamingAssetsPath +"/"+pathToSave +".sav"), true));
			sfr = new SaveFileReader(stream);
			
			if (sfr != null)
			{
				SaveFileRef saveRef = new SaveFileRef(string.Empty);
				saveRef.LoadMetaData(sfr);
				
				GlobalVars.Instance.demoMode = saveRef.demoMode;
				SetFlag("demoMode", GlobalVars.Instance.demoMode ? 1 : 0);
				lastLocationId = saveRef.mapRegionId;
				
				bool loaded = Load(sfr);
				
				if (loaded)
				{
					return true;
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogFormat("Unable to load streaming save {0} for reason: {1}", pathToSave, e.Message);
		}
		finally
		{
			if (sfr != null)
			{
				sfr.Close();
			}
		}
		
		Reset();
		return false;
	}

	/// <summary>
	/// Reads in the same order Save writes, starting after the metadata the caller has already
	/// read. The reader is closed in every case, and any exception resets the game and returns
	/// false.
	/// </summary>
	public bool Load(SaveFileReader sfr) {
		bool loaded = false;
		try {
			if (sfr != null) {
				int dictSize = sfr.ReadInt();
				for (int i = 0; i < dictSize; ++i) {
					string flagName = sfr.ReadString();
					int flagVal = sfr.ReadInt();
					m_flags[flagName] = flagVal;
				}

				dictSize = sfr.ReadInt();
				for (int i = 0; i < dictSize; ++i) {
					string key = sfr.ReadString();
					ObjectiveRecord.State state = sfr.ReadEnum<ObjectiveRecord.State>();
					m_objectiveStates[key] = state;
				}

				m_gameDayAndTime = sfr.ReadFloat();

				m_currentWorldMapName = sfr.ReadString();
				dictSize = sfr.ReadInt();
				for (int i = 0; i < dictSize; ++i) {
					string key = sfr.ReadString();
					byte[] val = sfr.ReadBytes();
					m_worldMapState[key] = val;
				}

				inventory.Read(sfr);
				m_fishingGear = new Fishing();
				bool hasRod = sfr.ReadBool();
				if (hasRod) {
					fishingGear.rod = ItemInstance.Read(sfr);
				}
				bool hasLure = sfr.ReadBool();
				if (hasLure) {
					fishingGear.lure = ItemInstance.Read(sfr);
				}

				m_heroes.Clear();
				bool partyHeroLoaded = false;
				dictSize = sfr.ReadInt();
				while (dictSize-- > 0) {
					FighterStats thisHero = FighterStats.Read(sfr);
					// Dictionary.Add throws on a repeated hero id, which fails the whole load.
					m_heroes.Add(thisHero.record.id, thisHero);
					if (thisHero.isInParty) {
						// Party heroes get their resources referenced here directly;
						// AddHeroToParty is not used, so their stored stats are kept.
						AddRefHero(thisHero.record);
						partyHeroLoaded = true;
					}
				}
				// A save with no party hero gets gully added, without a partyChanged event.
				if (!partyHeroLoaded) {
					AddHeroToParty("gully", false);
				}

				// Only reader versions 73 through 83 have a mystery box entry at this point; for
				// other versions nothing is read here.
				if (sfr.version >= 73 && sfr.version < 84) {
					bool hasMysteryBoxItem = sfr.ReadBool();
					if (hasMysteryBoxItem) {
						mysteryBoxItem = ItemInstance.Read(sfr);
					}
				}
				
				CraftingManager.Instance.Read(sfr);
				Singleton<DungeonDirector>.Instance.Read(sfr);
				Singleton<BestiaryManager>.Instance.Read(sfr);
				Singleton<VendorsManager>.Instance.Read(sfr);
				Singleton<LoreManager>.Instance.Read(sfr);
				Singleton<PerkPointsManager>.Instance.Read(sfr);
				DungeonMaster.Instance.Read(sfr);
				TutorialManager.Instance.Read(sfr);
				Singleton<AchievementManager>.Instance.Read(sfr);

				// Perk buffs are applied only after the perk points manager and all other managers
				// have been read.
				foreach (FighterStats fs in m_heroes.Values) {
					fs.ApplyPerkBuffs();
				}
				
				// Reset out slightly older save
				ResetBaseDungeonCodexStats();

				lastTimeGameLoadedOrSaved = (int)Time.unscaledTime;
				// Options are stored as flags, so this one is copied into GlobalVars once the
				// flags are loaded.
				GlobalVars.Instance.altPortraits = Singleton<GameState>.Instance.GetFlag("GameOptions:altPortraits") != 0;
				
				HardCodedSaveFileFixes();
				
				loaded = true;
			}
		}
		catch (Exception ex) {
			Debug.LogFormat("Failed to load save:\n{0}", ex.Message);
			Reset();
		}
		finally
		{
			if (sfr != null)
			{
				sfr.Close();
			}
		}

		return loaded;
	}

	/// <summary>
	/// Adjusts specific saved states after load: a dungeon progress flag, Alumon's unlock, the
	/// perks unlock, one objective pair and the vendor tags for New Game Plus saves.
	/// </summary>
	private void HardCodedSaveFileFixes()
	{
		// Added so players with next patch saves don't get stuck 
		SavedDungeon savedDungeon = DungeonMaster.Instance.GetSavedDungeon("manaRifts1");
		if (savedDungeon != null && savedDungeon.flags.ContainsKey("df-mr-in-progress") && savedDungeon.flags["df-mr-in-progress"] == 1)
		{
			savedDungeon.flags["df-mr-in-progress"] = 0;
		}
			
		// Fix for Alumon not joining party
		if (GetFlag("sf-alumon-joined") != 0 && !IsHeroUnlocked("alumon"))
		{
			// Alumon is unlocked at level 17 and equipped through the console command with a fixed
			// item list.
			FighterStats alumonStats = GameState.Instance.GetFighterStats("alumon");
			if(alumonStats != null)
			{
				alumonStats.isUnlocked = true;
				alumonStats.ForceLevel(17);
				
				GameStateConsoleCommands.Command_EquipHero(new string[]{"alumon", "wep-shield-base", "arm-alum-base", "ring-off-t3-01", "neck-def-t3-01", "trinket-off-t3-01"});
			}
		}
		
		// The perks progression record is unlocked once any unlocked hero has reached the perk
		// level.
		foreach (FighterStats fs in m_heroes.Values)
		{
			if (IsHeroUnlocked(fs.record.id) && fs.level >= PerkPointsManager.PerksUnlockedLevel)
			{
				ProgressionRecord.UnlockRecord("perks");
				break;
			}
		}
		
		if (GetObjectiveState("obj-03-messenger") == ObjectiveRecord.State.Active)
		{
			// With the message item held, the objective moves on to the next; without it, the
			// trigger flag is cleared.
			if (inventory.ContainsItem("obj-bandit-message", 1))
			{
				SetObjectiveState("obj-03-messenger", ObjectiveRecord.State.Complete);
				SetObjectiveState("obj-04-return-letter", ObjectiveRecord.State.Active);		
			}
			else
			{
				SetFlag("bandit-triggered", 0);
			}
		}
		
		// For all you players waiting for the New Game + patch, you know who you are.
		if (IsNewGamePlus())
		{
			Singleton<VendorsManager>.Instance.AddVendorTag("unlockedAlumon");
			Singleton<VendorsManager>.Instance.AddVendorTag("unlockedKnolan");
			Singleton<VendorsManager>.Instance.AddVendorTag("unlockedRedMonika");
		}
	}

	public void ReloadCurrentSave() {
		if (m_currentSaveRef != null)
			Load(m_currentSaveRef);
	}

	/// <summary>
	/// Each slot is matched to the first file name containing that slot's proper name. Slots
	/// without a file stay null; a file whose metadata cannot be read under any save-info variant
	/// gets a SaveFileRef marked invalid.
	/// </summary>
	public SaveFileRef[] GetSaveFileRefs(bool forceReload = false) {
		if(currentSaveFileRefs != null && forceReload == false)
		{
			return currentSaveFileRefs;
		}
		currentSaveFileRefs = new SaveFileRef[MAX_SAVE_FILE_SLOTS];

		SaveFileReader sfr = null;
		List<string> fileNames = PlatformManager.Instance.GetSaveFileNames().ToList();
		for (int fileCount = 0; fileCount < currentSaveFileRefs.Length; fileCount++)
		{
            // Set to null by deafult
            currentSaveFileRefs[fileCount] = null;

            // Find the filename that matches this slot
            int indx = fileNames.FindIndex(f => f.Contains(PlatformManager.ProperSaveFileNames[fileCount]));
			if (indx != -1)
			{
				string saveName = PlatformManager.ProperSaveFileNames[fileCount];
				try
				{
					bool loaded = false;
					
					foreach (string saveInfo in PlatformManager.Instance.GetSaveLoadInfo())
					{
						try
						{
							Stream stream = new MemoryStream(PlatformManager.Instance.LoadGame(fileNames[indx], saveInfo, GlobalVars.Instance.debugLoadUnencryptedSaves));
							sfr = new SaveFileReader(stream);
							
							if (sfr != null)
							{
								SaveFileRef saveRef = new SaveFileRef(saveName);
								saveRef.LoadMetaData(sfr);
								
								currentSaveFileRefs[fileCount] = saveRef;
								loaded = true;
								
								Debug.LogFormat("Metadata for file {0} loaded! Save info: '{1}'", fileNames[indx], saveInfo);
								break;
							}
						}
						catch (Exception e)
						{
							Debug.LogFormat("Unable to load metadata for file {0} with saveInfo '{1}' for reason: {2}", fileNames[indx], saveInfo, e.Message);
						}
					}
					
					//Return empty
					if (!loaded)
					{
						SaveFileRef saveRef = new SaveFileRef(saveName);
						saveRef.valid = false;
						currentSaveFileRefs[fileCount] = saveRef;
					}
				
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					// An unexpected error replaces the whole array with empty slots, dropping the
					// slots already filled.
					currentSaveFileRefs = new SaveFileRef[MAX_SAVE_FILE_SLOTS];
				}
				finally
				{
					if (sfr != null)
					{
						sfr.Close();
					}
				}
			}
		}
		return currentSaveFileRefs;
	}

	/// <summary>
	/// An empty slot is ignored and onSaveDeleted is never called for it.
	/// </summary>
	public void DeleteSave(int index, Action OnSaveDeleted = null) {
		SaveFileRef saveRef = GetSaveFileRefs()[index];
		if (saveRef != null)
			DeleteSave(saveRef, OnSaveDeleted);
	}

	public void DeleteSave(SaveFileRef saveRef, Action onSaveDeleted = null) {
		saveRef.DeleteGame(onSaveDeleted);
	}

	public void ApplyDeathPenalty() {
		int goldNeeded = GetPartyRespawnCost();
		inventory.AttemptSpendGold(goldNeeded);
	}

	/// <summary>
	/// Autosave runs before the day advances. The fraction is dropped, so 3.7 becomes 4.0, and
	/// exactly one day-change notification follows.
	/// </summary>
	public void GoNextDay(bool completedDungeon = false) {
		Autosave();
		m_gameDayAndTime = Mathf.Floor(m_gameDayAndTime) + 1;
		NotifyNewDay(completedDungeon);
	}
	
	public void ProgressGameTime(float realTimePassed) {
		float oldGameTime = m_gameDayAndTime;
		
		// Real seconds become fractions of a day: with 600 seconds per day, 1.9 plus 900 seconds
		// gives 3.4.
		m_gameDayAndTime += (realTimePassed / GlobalVars.Instance.realSecondsPerGameDay);
		
		int intOld = Mathf.FloorToInt(oldGameTime);
		int intNew = Mathf.FloorToInt(m_gameDayAndTime);
		
		// One rest-day notification per whole day boundary crossed, e.g. 2 for the move from 1.9
		// to 3.4.
		int diff = intNew - intOld;
		while(diff-- > 0)
		{
			NotifyNewDay(false);
		}
	}

	private void NotifyNewDay(bool completedDungeon)
	{
		// A completed dungeon raises the game-time day-change pair of events; otherwise the rest
		// day-change pair is raised.
		if (completedDungeon)
		{
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("GametimeDayChange");
			PlayMakerFSM.BroadcastEvent("GAMETIME_DAY_CHANGE");
		}
		else
		{
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("RestDayChange");
			PlayMakerFSM.BroadcastEvent("REST_DAY_CHANGE");
		}
	}

	public float GetBestiaryCompletion() {
		return Singleton<BestiaryManager>.Instance.GetBestiaryProgress();
	}

	public float GetBurstsCompletion() {
		List<FighterStats> heroStats = GetAllHeroes();
		// Every hero counts as having 3 bursts: 4 heroes with 5 unlocked bursts among them give
		// 5/12, about 0.42.
		float totalBursts = heroStats.Count * 3;
		float bursts = 0;
		foreach (FighterStats fs in heroStats) {
			if (fs.isUnlocked) {
				foreach (AbilityRecord ab in fs.record.cards) {
					if (ab.cardType == AbilityRecord.CardType.BattleBurst && fs.HasUnlockedAbility(ab)) {
						bursts++;
					}
				}
			}
		}
		return bursts / totalBursts;
	}

	public float GetFishiaryCompletion() {
		// Unique fish caught divided by the fish list size.
		return (float)(FishRecord.GetUniqueFishCaught()) / FishRecord.fishiaryList.Count;
	}

	public float GetLoreCompletion() {
		// Completed lore chains, read from the "loreChainsCompleted" stat, divided by the number
		// of lore chain records.
		return (float)GameState.Instance.GetGameplayStat("loreChainsCompleted") / BaseRecord<LoreChainRecord>.All.Count;
	}
	
	//
	// Static members
	//
	private static int MAX_SAVE_FILE_SIZE = 4 * 1024 * 1024;
	private static byte[] tempSaveBuffer;
}

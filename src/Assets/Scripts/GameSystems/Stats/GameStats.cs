/*
 * Gathers gameplay statistics from SimpleEventSystem messages and, when sendAnalytics is true,
 * reports them as Unity Analytics custom events. The constructor registers every handler.
 * battleStart creates fresh combat state, wave, enemy and hero events add to it, and
 * battleComplete sends one session event plus one event per recorded fighter id. Dungeon tracking
 * follows the same pattern: dungeonStart creates DungeonSessionStats, three info events add to it,
 * and dungeonEnd reports it. The combat and dungeon handlers dereference state created by the
 * matching start event, so they expect that event to have fired first.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using BCDungeon;

namespace BC{
	public class GameStats : Singleton<GameStats> {

		/// <summary>
		/// Running totals for one fighter id within a combat, filled in by HeroFighterHandler;
		/// abilitiesUsed maps an ability id to its use count.
		/// </summary>
		public class FighterCombatStats{
			public string id;
			public int level;
			public float redManaGenerated;
			public float redManaSpent;
			public float blueManaSpent;
			public float damageTaken;
			public float damageDealt;
			public float damageHealed;
			public Dictionary<string,int> abilitiesUsed = new Dictionary<string,int>();
		}

		public class CombatSessionStats{
			public int waveNumber;
			/// <summary>
			/// Maps an enemy record id to how many fighters with that id were added during the
			/// current combat.
			/// </summary>
			public Dictionary<string,int> enemyIds = new Dictionary<string, int>();
		}

		public class DungeonSessionStats{
			public float sessionStartTimeSeconds;
			public string dungeonId = string.Empty;
			public int bossDefeated;
			public int numEncounters;
			public int numItemsCrafted;
			/// <summary>
			/// EndDungeon always replaces this default, because the maxHeroLevel lookup writes to
			/// it as an out argument.
			/// </summary>
			public int maxCharacterLevel = 1;
			public int numFishCaught;
			public int numRoomsExplored;
			/// <summary>
			/// Counts combats where the RIGHT faction won; EndCombat increments it only while
			/// sendAnalytics is true.
			/// </summary>
			public int playerWiped;

		}

		/// <summary>
		/// DungeonInfo handles three different events and only acts on the keys each message
		/// actually carries.
		/// </summary>
		void AddListeners(){
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("battleStart", StartCombat);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("battleComplete", EndCombat);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("combatFighterAdded", EnemyFighterAdded);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("heroFighterInfo", HeroFighterHandler);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("combatWaveSpawned", OnCombatWaveSpawned);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("dungeonStart", StartDungeon);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("dungeonEnd", EndDungeon);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("dungeonInfo", DungeonInfo);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("EncounterVictory", DungeonInfo);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("itemCrafted", DungeonInfo);
		}

		/// <summary>
		/// Must stay in step with AddListeners, using the same event names and handlers.
		/// </summary>
		void RemoveListeners(){
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("battleStart", StartCombat);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("battleComplete", EndCombat);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("combatFighterAdded", EnemyFighterAdded);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("heroFighterInfo", HeroFighterHandler);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("combatWaveSpawned", OnCombatWaveSpawned);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("dungeonStart", StartDungeon);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("dungeonEnd", EndDungeon);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("dungeonInfo", DungeonInfo);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("EncounterVictory", DungeonInfo);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("itemCrafted", DungeonInfo);
		}

		private CombatSessionStats combatSessionStats { get;set; }

		public DungeonSessionStats dungeonSessionStats{ get; private set; }

		private float combatStartTimeSeconds { get; set; }

		private float dungeonStartTimeSeconds {get;set;}

		Dictionary<string, FighterCombatStats> fighterCombatStats;

		/// <summary>
		/// Analytics are suppressed whenever debug keys are enabled, even if sendAnalytics is set
		/// in GlobalVars.
		/// </summary>
		public bool sendAnalytics {
			get {
				return Singleton<GlobalVars>.Instance.sendAnalytics && !Singleton<GlobalVars>.Instance.debugKeys;
			}
		}

		public GameStats(){
			AddListeners();
		}

		/// <summary>
		/// Deregistration happens only in the finalizer, so the handlers stay registered until the
		/// garbage collector finalizes the instance.
		/// </summary>
		~GameStats(){
			RemoveListeners();
		}

		void StartCombat(GenericContainer data){
			combatStartTimeSeconds = Time.realtimeSinceStartup;
			// Replacing both containers at each battle start throws away the previous combat's
			// totals.
			fighterCombatStats = new Dictionary<string, FighterCombatStats>();
			combatSessionStats = new CombatSessionStats();
		}

		void EndCombat(GenericContainer data){
			if(sendAnalytics){
				// A win by the RIGHT faction is treated as a party wipe and counted toward the
				// dungeon session.
				if(BattleManager.Instance != null && BattleManager.Instance.winningFaction == Team.Faction.RIGHT && dungeonSessionStats != null){
					dungeonSessionStats.playerWiped++;
				}
				// Builds an "id:count " list that becomes part of the event name; for enemies a×2
				// and b×1 the name is "endCombatSession::a:2 b:1 ".
				string wavesAndtypes = string.Empty;
				foreach(KeyValuePair<string,int> enemy in combatSessionStats.enemyIds){
					wavesAndtypes += enemy.Key + ":" + enemy.Value + " ";
				}
				Dictionary<string,object> endCombatSessionData = new Dictionary<string, object>{
					{"combatSessionTime", Time.realtimeSinceStartup - combatStartTimeSeconds},
					{"combatWaves", combatSessionStats.waveNumber},
					{"result", BattleManager.Instance != null && BattleManager.Instance.winningFaction == Team.Faction.LEFT}
				};
				// The value returned by CustomEvent is logged along with the event label.
				Debug.Log("endCombatSession: " + Analytics.CustomEvent("endCombatSession::" + wavesAndtypes, endCombatSessionData));
				foreach(KeyValuePair<string,FighterCombatStats> fighter in fighterCombatStats){
					// Each fighter gets its own event named by id and level, with its totals as
					// parameters.
					Debug.Log("combatFighterStats: " + Analytics.CustomEvent("endCombatFighterStats::" + fighter.Value.id+ "::" + fighter.Value.level, GetAnalyticsObjectForFighter(fighter.Value)));
				}
			}
		}

		void EnemyFighterAdded(GenericContainer data){
			CombatFighter enemyFighter;
			// The first fighter with a given id starts its count at 1, and later ones increment
			// it.
			if(data.Get<CombatFighter>("combatFighter",out enemyFighter)){
				if(!combatSessionStats.enemyIds.ContainsKey(enemyFighter.record.id)){
					combatSessionStats.enemyIds.Add(enemyFighter.record.id,1);
				}else{
					combatSessionStats.enemyIds[enemyFighter.record.id]++;
				}
			}
		}

		void OnCombatWaveSpawned(GenericContainer data){
			combatSessionStats.waveNumber++;
		}

		void HeroFighterHandler(GenericContainer data){
			string id;
			FighterCombatStats stats;
			if(data.Get<string>("id",out id)){
				// Level is recorded only when the entry is first created; level values in later
				// messages for the same id are ignored.
				if(!fighterCombatStats.TryGetValue(id, out stats)){
					stats = new FighterCombatStats();
					stats.id = id;
					fighterCombatStats.Add(id,stats);
					int lvl;
					if(data.Get<int>("level",out lvl)){
						stats.level = lvl;
					}
				}
			}else{
				//Can't do without an ID
				return;
			}
			// Every stat key is optional, and each value present is added to the total, so one
			// message can update several stats at once.
			float floatValue;
			if(data.Get<float>("redManaGenerated",out floatValue)){
				stats.redManaGenerated += floatValue;
			}

			if(data.Get<float>("redManaSpent",out floatValue)){
				stats.redManaSpent += floatValue;
			}

			if(data.Get<float>("blueManaSpent", out floatValue)){
				stats.blueManaSpent += floatValue;
			}

			if(data.Get<float>("damageTaken",out floatValue)){
				stats.damageTaken += floatValue;
			}

			if(data.Get<float>("damageDealt", out floatValue)){
				stats.damageDealt += floatValue;
			}

			// The "healed" key feeds damageHealed and is reported back under the same "healed"
			// name.
			if(data.Get<float>("healed",out floatValue)){
				stats.damageHealed += floatValue;
			}

			string abilityId;
			if(data.Get<string>("abilityUsed", out abilityId)){
				if(!stats.abilitiesUsed.ContainsKey(abilityId)){
					stats.abilitiesUsed.Add(abilityId, 1);
				}else{
					stats.abilitiesUsed[abilityId]++;
				}
			}
		}

		/// <summary>
		/// Abilities are flattened into a single "id:count " string, because the parameter
		/// dictionary holds one value per key.
		/// </summary>
		Dictionary<string,object> GetAnalyticsObjectForFighter(FighterCombatStats stats){
			Dictionary<string, object> sendObj = new Dictionary<string, object>();
			sendObj.Add("fighterLevel",stats.level);
			sendObj.Add("redManaGenerated",stats.redManaGenerated);
			sendObj.Add("redManaSpent",stats.redManaSpent);
			sendObj.Add("blueManaSpent",stats.blueManaSpent);
			sendObj.Add("damageTaken",stats.damageTaken);
			sendObj.Add("damageDealt",stats.damageDealt);
			sendObj.Add("healed",stats.damageHealed);
			string abilitiesUsedString = string.Empty;
			foreach(KeyValuePair<string,int> abilityIdCount in stats.abilitiesUsed){
				abilitiesUsedString += abilityIdCount.Key + ":" + abilityIdCount.Value +" ";
			}
			sendObj.Add("abilitiesUsed",abilitiesUsedString);
			return sendObj;
		}

		void StartDungeon(GenericContainer data){
			dungeonSessionStats = new DungeonSessionStats();
			dungeonSessionStats.sessionStartTimeSeconds = Time.realtimeSinceStartup;
			// Requires DungeonMaster to already have a current dungeon when dungeonStart fires.
			dungeonSessionStats.dungeonId = DungeonMaster.Instance.currentDungeon.dungeonId;
		}

		void EndDungeon(GenericContainer data){
			bool successful;
			// The completed flag decides whether a second dungeonCompletion event with the same
			// payload is sent.
			data.Get<bool>("completed",out successful);
			data.Get<int>("maxHeroLevel", out dungeonSessionStats.maxCharacterLevel);
			float sessionPlayTime = Time.realtimeSinceStartup - dungeonSessionStats.sessionStartTimeSeconds;
			// The session time covers only this play session, while the total comes from
			// DungeonMaster's accumulated playtime for the dungeon.
			float fullDungeonPlayTime = DungeonMaster.Instance.currentDungeonTotalPlaytime;
			if (sendAnalytics) {
				Dictionary<string, object> dungeonSessionData = new Dictionary<string, object>{
					{"dungeonSessionTimeSeconds", sessionPlayTime},
					{"totalDungeonTimeSeconds", fullDungeonPlayTime},
					{"maxHeroLevel", dungeonSessionStats.maxCharacterLevel},
					{"bossesDefeated", dungeonSessionStats.bossDefeated},
					{"encountersDefeated", dungeonSessionStats.numEncounters},
					{"itemsCrafted", dungeonSessionStats.numItemsCrafted},
					{"numRoomsExplored", dungeonSessionStats.numRoomsExplored},
					{"playerWipedCount", dungeonSessionStats.playerWiped}
				};
				Debug.Log("dungeonSession: " + Analytics.CustomEvent("dungeonSession::" + dungeonSessionStats.dungeonId + "::" + DungeonMaster.Instance.dungeonDifficulty.ToString(), dungeonSessionData));
				if (successful) {
					Debug.Log("dungeonCompletion: " + Analytics.CustomEvent("dungeonCompletion::" + dungeonSessionStats.dungeonId + "::" + DungeonMaster.Instance.dungeonDifficulty.ToString(), dungeonSessionData));
				}
			}
		}

		void DungeonInfo(GenericContainer data){
			// Messages that arrive with no current dungeon are ignored entirely.
			if(DungeonMaster.Instance.currentDungeon != null){
				int numFights;
				EEncounterType encounterType;
				// Both keys must be present. Normal and MiniBoss fights add to numEncounters, Boss
				// fights add to bossDefeated, and any other type is dropped.
				if(data.Get<int>("numFights",out numFights) && data.Get<EEncounterType>("encounterType",out encounterType)){
					switch(encounterType){
					case EEncounterType.Normal:
						dungeonSessionStats.numEncounters += numFights;
						break;
					case EEncounterType.MiniBoss:
						dungeonSessionStats.numEncounters += numFights;
						break;
					case EEncounterType.Boss:
						dungeonSessionStats.bossDefeated += numFights;
						break;
					}
				}

				bool roomDiscovered = false;
				// A room counts whenever the key is present, whatever its bool value is.
				if(data.Get<bool>("roomDiscovered",out roomDiscovered)){
					dungeonSessionStats.numRoomsExplored ++;
				}

				string itemId;
				// Only the presence of craftedItem matters; the item id itself is not used.
				if(data.Get<string>("craftedItem",out itemId)){
					dungeonSessionStats.numItemsCrafted ++;
				}
			}
		}
	}

}

/*
 * Fills generated dungeon rooms with encounters, shrines, an optional crafting station, loot
 * chests, resource nodes and lore, and records each room's features on its layout tile.
 * SetActiveDungeon must run first. It clears per-dungeon state, derives point budgets and
 * probability rates from the dungeon's director params, and builds encounter tables sorted by
 * point value. ApplyRoomAssignments is then called once per room. It relies on running state that
 * builds up in visit order: carried-over probabilities, point remainders and the room assignment
 * counter. Room, loot-table and tag-result usage statistics outlive a single dungeon through
 * Write, Read and Reset. GetLastDungeonStats replays the spawned fighters and resources into a
 * summary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BC;
using UnityEngine;

namespace BCDungeon
{
	public class DungeonDirector : Singleton<DungeonDirector>, ISaveState
	{
		/// <summary>
		/// Carries a fractional chest expectation from room to room. Each room turns whole units
		/// into guaranteed chests and rolls the fraction. Chests that could not be placed are added
		/// back, plus chestsPerRoom when the dungeon is behind its expected count.
		/// </summary>
		private float currentChestProbability;

		/// <summary>
		/// Number of consecutive failed selection attempts allowed within one priority level of
		/// resource or lore nodes before the node just tried is dropped from the candidates.
		/// </summary>
		private const int MAX_RETRY = 100;

		/// <summary>
		/// How many times each room name has been assigned; kept across dungeons by Write and Read.
		/// GetRandomRoomIndex favours names with lower counts.
		/// </summary>
		private Dictionary<string, int> m_roomUsageStats = new Dictionary<string, int>();

		/// <summary>
		/// One usage record per item entry, index-aligned with the table's itemEntries, keyed by
		/// table name with any "(Clone)" suffix removed.
		/// </summary>
		private Dictionary<string, DungeonDirector.TableUsage[]> m_lootTableUsageStats = new Dictionary<string, DungeonDirector.TableUsage[]>();

		/// <summary>
		/// How many times each table has had every entry exhausted; RecordLootTableUsage compares
		/// it with maxTableResets to decide whether the counts restart.
		/// </summary>
		private Dictionary<string, int> m_numberOfLootTableResets = new Dictionary<string, int>();

		/// <summary>
		/// Keyed by a hash of a sorted, concatenated tag list; marks which result indices of that
		/// query have been used, and is cleared once all have been.
		/// </summary>
		private Dictionary<ulong, bool[]> m_tagsResultsUsageStats = new Dictionary<ulong, bool[]>();

		/// <summary>
		/// Entry i is the chance that a rolled chest gets the loot type with underlying value i +
		/// 1. SetActiveDungeon puts all weight on entry 0, and UpdateLootTypeProbabilities moves
		/// weight toward later entries as distance grows.
		/// </summary>
		private float[] chestTypeProbabilities = new float[DungeonDirector.numLootTypes - 1];

		private float chestTypeProbabilityInterval = 1f / (float)(DungeonDirector.numLootTypes - 1);

		/// <summary>
		/// Tallies of fighters, chests, shrines and resource records spawned for the current
		/// dungeon. It is null between ClearDungeon and SetActiveDungeon, and during that time
		/// RecordItem and RecordResourceItem do nothing.
		/// </summary>
		private DirectorAssignmentStats dungeonAssignmentStats { get; set; }

		/// <summary>
		/// Scratch buffer reused by GetRandomRoomIndex; it is replaced only when a larger range
		/// than before is requested.
		/// </summary>
		private DungeonDirector.RoomSelectHelper[] roomSelectHelpers { get; set; }

		public Dungeon activeDungeon { get; private set; }

		private DungeonLayout activeDungeonLayout { get; set; }

		public GameObject dungeonAIPrefab { get; private set; }

		public DungeonDirectorParams directorParams { get; private set; }

		/// <summary>
		/// Same shape as encounterDB but built from requiredEncounterList with finite quantities;
		/// entries and tiers are removed as they are used up.
		/// </summary>
		private Dictionary<EEncounterType, List<DungeonDirector.EncounterDBHelper>> requiredEncounterDB { get; set; }

		/// <summary>
		/// For each encounter type, point tiers in ascending pointValue order, each holding every
		/// encounter with exactly that point value.
		/// </summary>
		private Dictionary<EEncounterType, List<DungeonDirector.EncounterDBHelper>> encounterDB { get; set; }

		/// <summary>
		/// Points added to a room budget per unit of the tile's encounter difficulty factor.
		/// </summary>
		private float linearDifficultyFactor { get; set; }

		private float encounterVarianceFactor { get; set; }

		/// <summary>
		/// Even share of totalEncounterPoints for each room that can carry encounters, set in
		/// SetActiveDungeon.
		/// </summary>
		private int startingPtValuePerRoom { get; set; }

		/// <summary>
		/// Subtracted from every room budget; GetEncounterPointBudgetForRoom shows how
		/// linearDifficultyFactor wins it back on deeper tiles.
		/// </summary>
		private int maxVariancePtValuePerRoom { get; set; }

		/// <summary>
		/// Total points of all encounters spawned since ClearDungeon, summed across rooms rather
		/// than per room.
		/// </summary>
		private int encounterPointsSpawned { get; set; }

		/// <summary>
		/// Unspent points carried into the next encounter group and into the next room's budget.
		/// </summary>
		private int encounterRoomPointsRemainder { get; set; }

		public int dungeonEncounterLevel
		{
			get
			{
				// Falls back to level 1 while no dungeon is active.
				return (this.directorParams == null) ? 1 : this.directorParams.encounterParams.encounterLevel;
			}
		}

		/// <summary>
		/// Built from lootList in SetActiveDungeon; Dictionary.Add throws if two entries share a
		/// type.
		/// </summary>
		private Dictionary<ELootType, LootTypeParams> lootDB { get; set; }

		/// <summary>
		/// Rise in upgrade probability per room of distance, set to 1 / (criticalPathLength - 2).
		/// </summary>
		private float lootTypeInterpFactor { get; set; }

		private int numChestsSpawned { get; set; }

		public static int numLootTypes
		{
			get
			{
				// One less than the number of ELootType values. RollLootType can yield the types
				// with underlying values 1 through numLootTypes - 1.
				return Enum.GetValues(typeof(ELootType)).Length - 1;
			}
		}

		/// <summary>
		/// Carried resource-node expectation, handled the same way as currentChestProbability.
		/// </summary>
		private float currentResourceProbability { get; set; }

		private int numResourceNodesSpawned { get; set; }

		/// <summary>
		/// Carried lore expectation, handled the same way as currentChestProbability.
		/// </summary>
		private float currentLoreNodeProability { get; set; }

		private int numLoreNodesSpawned { get; set; }

		/// <summary>
		/// Rooms that finished ApplyRoomAssignments; FindInEncounterList checks required-encounter
		/// schedules against it.
		/// </summary>
		private int roomAssignmentCount { get; set; }

		/// <summary>
		/// Shrines placed in this dungeon; placement stops once shrineParams.numShrinesToPlace is
		/// reached.
		/// </summary>
		private int numShrinesPlaced { get; set; }

		/// <summary>
		/// Limits random crafting stations to one per dungeon until ClearDungeon.
		/// </summary>
		private bool hasSpawnedOptionalStation { get; set; }

		public DungeonDirector()
		{
			// The prefab is loaded once, when the director is constructed. The as-cast leaves it
			// null if the loaded asset is not a GameObject.
			this.dungeonAIPrefab = (Resources.Load("Encounters/DungeonAI", typeof(GameObject)) as GameObject);
		}

		/// <summary>
		/// Adds the room name with a count of 1 the first time, and increments its count on later
		/// calls.
		/// </summary>
		public void LogAssignedRoom(string roomName)
		{
			if (this.m_roomUsageStats.ContainsKey(roomName))
			{
				Dictionary<string, int> roomUsageStats;
				string key;
				(roomUsageStats = this.m_roomUsageStats)[key = roomName] = roomUsageStats[key] + 1;
			}
			else
			{
				this.m_roomUsageStats.Add(roomName, 1);
			}
		}

		/// <summary>
		/// Names that were never logged count as zero.
		/// </summary>
		public int GetRoomUsageCount(string roomName)
		{
			if (this.m_roomUsageStats.ContainsKey(roomName))
			{
				return this.m_roomUsageStats[roomName];
			}
			return 0;
		}

		/// <summary>
		/// Tiers are kept in ascending order, so the last tier has the largest point value. A type
		/// with no table gives 0.
		/// </summary>
		public int GetMaxPointEncounter(EEncounterType type)
		{
			if (this.encounterDB.ContainsKey(type))
			{
				List<DungeonDirector.EncounterDBHelper> pointTiers = this.encounterDB[type];
				return pointTiers[pointTiers.Count - 1].pointValue;
			}
			return 0;
		}

		/// <summary>
		/// The first tier has the smallest point value; a type with no table gives 0.
		/// </summary>
		public int GetMinPointEncounter(EEncounterType type)
		{
			if (this.encounterDB.ContainsKey(type))
			{
				List<DungeonDirector.EncounterDBHelper> pointTiers = this.encounterDB[type];
				return pointTiers[0].pointValue;
			}
			return 0;
		}

		/// <summary>
		/// Returns an index in the range from minRange up to maxRange, favouring rooms that were
		/// logged less often. Each room gets weight max(1, maxUsage - usage). For usages 0, 2 and 1
		/// the weights are 2, 1 and 1, with a total of 4. If no room in the range has any usage,
		/// the pick is a plain uniform draw.
		/// </summary>
		public int GetRandomRoomIndex(DungeonRoomParams[] rooms, int minRange, int maxRange)
		{
			int roomCount = maxRange - minRange;
			if (this.roomSelectHelpers == null || this.roomSelectHelpers.Length < roomCount)
			{
				this.roomSelectHelpers = new DungeonDirector.RoomSelectHelper[roomCount];
			}
			int helperIdx = 0;
			int maxUsageCount = 0;
			for (int i = minRange; i < maxRange; i++)
			{
				int roomUsageCount = this.GetRoomUsageCount(rooms[i].roomName);
				if (roomUsageCount > maxUsageCount)
				{
					maxUsageCount = roomUsageCount;
				}
				// The first pass stores the negated usage, so the second pass can add
				// maxUsageCount without looking the name up again.
				this.roomSelectHelpers[helperIdx++].weight = -roomUsageCount;
			}
			if (maxUsageCount > 0)
			{
				helperIdx = 0;
				int totalWeight = 0;
				for (int j = minRange; j < maxRange; j++)
				{
					this.roomSelectHelpers[helperIdx].index = j;
					// Clamping to at least one keeps the most-used rooms selectable.
					this.roomSelectHelpers[helperIdx].weight = Mathf.Max(1, this.roomSelectHelpers[helperIdx].weight + maxUsageCount);
					totalWeight += this.roomSelectHelpers[helperIdx].weight;
					helperIdx++;
				}
				// The roll is compared with the weight left after subtracting each helper in turn.
				// With weights 2, 1, 1: after helper 0 the remainder is 2, so rolls 2 and 3 pick
				// it. After helper 1 the remainder is 1, so roll 1 picks it. After helper 2 the
				// remainder is 0, so roll 0 picks it.
				int weightRoll = DungeonMaster.Instance.random.Next(0, totalWeight);
				int remainingWeight = totalWeight;
				for (int k = 0; k < roomCount; k++)
				{
					remainingWeight -= this.roomSelectHelpers[k].weight;
					if (weightRoll >= remainingWeight)
					{
						return this.roomSelectHelpers[k].index;
					}
				}
			}
			// Reached when nothing in the range has any usage history.
			return DungeonMaster.Instance.random.Next(minRange, maxRange);
		}

		/// <summary>
		/// Resets only per-dungeon state. The usage dictionaries that Write saves are kept, and the
		/// chest type probabilities are reset by SetActiveDungeon instead.
		/// </summary>
		public void ClearDungeon()
		{
			this.roomAssignmentCount = 0;
			this.encounterRoomPointsRemainder = 0;
			this.encounterPointsSpawned = 0;
			this.encounterDB = new Dictionary<EEncounterType, List<DungeonDirector.EncounterDBHelper>>();
			this.requiredEncounterDB = new Dictionary<EEncounterType, List<DungeonDirector.EncounterDBHelper>>();
			this.activeDungeon = null;
			this.directorParams = null;
			this.activeDungeonLayout = null;
			this.lootDB = null;
			this.dungeonAssignmentStats = null;
			this.numChestsSpawned = 0;
			this.numResourceNodesSpawned = 0;
			this.numLoreNodesSpawned = 0;
			this.numShrinesPlaced = 0;
			this.hasSpawnedOptionalStation = false;
		}

		/// <summary>
		/// Must run before any ApplyRoomAssignments call. Example: 11 rooms, totalEncounterPoints
		/// 300, no encounter nodes in the end room, difficultyAggressiveness 2 and
		/// criticalPathLength 10. These give startingPtValuePerRoom 300 / 9 = 33 and
		/// maxVariancePtValuePerRoom round(2 * 300 / 10) = 60. linearDifficultyFactor is then 1 / 5
		/// * 60 = 12.
		/// </summary>
		public void SetActiveDungeon(Dungeon dungeon)
		{
			this.ClearDungeon();
			this.dungeonAssignmentStats = new DirectorAssignmentStats();
			this.activeDungeon = dungeon;
			this.directorParams = dungeon.m_dungeonDirectorParams;
			// Sorts the params' own list in place.
			this.directorParams.encounterParams.encounterList.Sort();
			this.activeDungeonLayout = dungeon.dungeonLayout;
			this.encounterVarianceFactor = this.directorParams.encounterParams.encounterPercentagePointVariance / 100f;
			// Divides by the room count minus one, or minus two when the end room has no encounter
			// nodes. A single-room dungeon gets the whole total.
			this.startingPtValuePerRoom = ((this.activeDungeonLayout.numRoomsGenerated > 1) ? (this.directorParams.encounterParams.totalEncounterPoints / (this.activeDungeonLayout.numRoomsGenerated - ((!this.directorParams.encounterParams.endRoomHasEncounterNodes) ? 2 : 1))) : this.directorParams.encounterParams.totalEncounterPoints);
			this.maxVariancePtValuePerRoom = Mathf.RoundToInt((float)this.directorParams.encounterParams.difficultyAggressiveness * (float)this.directorParams.encounterParams.totalEncounterPoints / (float)this.activeDungeonLayout.criticalPathLength);
			// For a path length L above 1 this is maxVariance divided by L / 2. A tile with
			// difficulty factor L / 2 therefore gets back exactly what maxVariancePtValuePerRoom
			// subtracts.
			this.linearDifficultyFactor = ((this.activeDungeonLayout.criticalPathLength <= 1) ? ((float)this.maxVariancePtValuePerRoom) : (1f / ((float)this.activeDungeonLayout.criticalPathLength * 0.5f) * (float)this.maxVariancePtValuePerRoom));
			this.lootDB = new Dictionary<ELootType, LootTypeParams>();
			foreach (LootTypeParams lootTypeParams in this.directorParams.lootParams.lootList)
			{
				this.lootDB.Add(lootTypeParams.type, lootTypeParams);
			}
			this.currentChestProbability = this.directorParams.lootParams.chestsPerRoom;
			// Every rolled chest starts as the first type until distance shifts weight upward.
			this.chestTypeProbabilities[0] = 1f;
			for (int i = 1; i < DungeonDirector.numLootTypes - 1; i++)
			{
				this.chestTypeProbabilities[i] = 0f;
			}
			this.lootTypeInterpFactor = 1f / (float)(this.activeDungeonLayout.criticalPathLength - 2);
			this.currentResourceProbability = this.directorParams.resourceSpawningParams.resourceNodesPerRoom;
			this.currentLoreNodeProability = this.directorParams.loreParams.lorePerRoom;
			// General encounters get quantity int.MaxValue, so they are never used up and their
			// schedule interval is close to zero.
			foreach (EncounterSpawnParams encounter in this.directorParams.encounterParams.encounterList)
			{
				this.AddEncounterToDB(this.encounterDB, encounter, int.MaxValue);
			}
			// Required encounters get their configured quantity, and AddEncounterToDB spaces their
			// uses across the dungeon.
			foreach (DungeonDirectorParams.EncounterParams.RequiredEncounterParams requiredEncounterParams in this.directorParams.encounterParams.requiredEncounterList)
			{
				this.AddEncounterToDB(this.requiredEncounterDB, requiredEncounterParams.encounter, requiredEncounterParams.quantity);
			}
			// GetMinPointEncounter and GetMaxPointEncounter read the first and last tier, so every
			// type's tiers must stay in ascending point order.
			foreach (KeyValuePair<EEncounterType, List<DungeonDirector.EncounterDBHelper>> keyValuePair in this.encounterDB)
			{
				keyValuePair.Value.Sort();
			}
			foreach (KeyValuePair<EEncounterType, List<DungeonDirector.EncounterDBHelper>> keyValuePair2 in this.requiredEncounterDB)
			{
				keyValuePair2.Value.Sort();
			}
		}

		/// <summary>
		/// Puts the encounter into the tier with the same point value, or creates a tier at its
		/// sorted position, and returns that tier. It also sets up the entry's use schedule.
		/// </summary>
		private DungeonDirector.EncounterDBHelper AddEncounterToDB(Dictionary<EEncounterType, List<DungeonDirector.EncounterDBHelper>> _encounterDB, EncounterSpawnParams encounter, int quantity)
		{
			if (!_encounterDB.ContainsKey(encounter.encounterType))
			{
				_encounterDB.Add(encounter.encounterType, new List<DungeonDirector.EncounterDBHelper>());
			}
			List<DungeonDirector.EncounterDBHelper> pointTiers = _encounterDB[encounter.encounterType];
			bool entryPlaced = false;
			DungeonDirector.EncounterDBHelper encounterDBHelper = null;
			DungeonDirector.EncounterEntry encounterEntry = new DungeonDirector.EncounterEntry(encounter, quantity);
			// Spreads an entry's uses evenly over the rooms. With 10 rooms, an end room that has
			// encounter nodes and quantity 2, the interval is 8 / 2 = 4. FindInEncounterList then
			// treats the first use as certain from room count 4 and the second from 8.
			encounterEntry.separationInterval = 1f * (float)Mathf.Max(1, this.activeDungeonLayout.numRoomsGenerated - ((!this.directorParams.encounterParams.endRoomHasEncounterNodes) ? 1 : 2)) / (float)quantity;
			encounterEntry.nextUse = encounterEntry.separationInterval;
			// The scan stops at the first tier with an equal or higher point value, which keeps
			// the tiers ascending.
			for (int i = 0; i < pointTiers.Count; i++)
			{
				if (pointTiers[i].pointValue == encounter.encounterPointValue)
				{
					entryPlaced = true;
					pointTiers[i].encounters.Add(encounterEntry);
					encounterDBHelper = pointTiers[i];
					break;
				}
				if (pointTiers[i].pointValue > encounter.encounterPointValue)
				{
					entryPlaced = true;
					pointTiers.Insert(i, new DungeonDirector.EncounterDBHelper(encounterEntry));
					encounterDBHelper = pointTiers[i];
					break;
				}
			}
			// The point value is larger than every existing tier, so the new tier is appended.
			if (!entryPlaced)
			{
				pointTiers.Add(new DungeonDirector.EncounterDBHelper(encounterEntry));
				encounterDBHelper = pointTiers[pointTiers.Count - 1];
			}
			return encounterDBHelper;
		}

		/// <summary>
		/// If the room already had its encounters assigned, every other step is skipped. The order
		/// matters. AssignShrineForRoom clears tile.hasCraftingStation before
		/// AssignCraftingStationForRoom may set it. RecordPortals runs after the shrines and
		/// rebuilds the portal flags whenever it finds Portal components under the room.
		/// </summary>
		public void ApplyRoomAssignments(DungeonLayout.TileData tile, Room room)
		{
			if (!this.AssignEncountersForRoom(tile, room))
			{
				return;
			}
			this.AssignShrineForRoom(tile, room);
			this.AssignCraftingStationForRoom(tile, room);
			this.AssignLootForRoom(tile, room);
			this.AssignResourcesForRoom(tile, room);
			this.AssignLoreForRoom(tile, room);
			this.RecordRoomObjectives(tile, room);
			this.RecordCellars(tile, room);
			this.RecordPortals(tile, room);
			this.RecordFishing(tile, room);
			// Advances the counter that schedules required encounters in FindInEncounterList.
			this.roomAssignmentCount++;
		}

		/// <summary>
		/// Moves chest-type weight from entry 0 toward later entries as distance grows. Example: a
		/// three-entry array (step 1/3), criticalPathLength 6 (interp 1/4) and distance 3. roomNum
		/// becomes 2 and upgrade 0.5. Entry 0 gets 0.5, entry 1 gets min(0.5, 1/3) = 1/3, and the
		/// remaining 1/6 lands in the last entry.
		/// </summary>
		private void UpdateLootTypeProbabilities(int roomNum)
		{
			// Distances 0 and 1 both give zero upgrade.
			roomNum--;
			roomNum = Mathf.Max(roomNum, 0);
			float probabilityStep = 1f / (float)(DungeonDirector.numLootTypes - 1);
			float upgradeProbability = this.lootTypeInterpFactor * (float)roomNum;
			this.chestTypeProbabilities[0] = 1f - upgradeProbability;
			// Each middle entry takes at most one step of probability; whatever is left goes to
			// the last entry.
			for (int i = 1; i < DungeonDirector.numLootTypes - 2; i++)
			{
				this.chestTypeProbabilities[i] = Mathf.Min(upgradeProbability, probabilityStep);
				upgradeProbability -= probabilityStep;
				if (upgradeProbability <= 0f)
				{
					upgradeProbability = 0f;
					break;
				}
			}
			this.chestTypeProbabilities[DungeonDirector.numLootTypes - 2] = upgradeProbability;
		}

		private ELootType RollLootType()
		{
			float roll = (float)DungeonMaster.Instance.random.NextDouble();
			float threshold = 1f;
			// Thresholds fall from 1 by each entry's chance. With entries 0.5, 1/3 and 1/6 the
			// thresholds are 0.5, 1/6 and 0. A roll of 0.7 gives type 1, 0.3 gives type 2 and 0.1
			// gives type 3.
			for (int i = 1; i < DungeonDirector.numLootTypes; i++)
			{
				threshold -= this.chestTypeProbabilities[i - 1];
				if (roll >= threshold)
				{
					return (ELootType)i;
				}
			}
			return ELootType.Small;
		}

		/// <summary>
		/// Gold scales with the encounter level plus the difficulty's integer value, using the
		/// global per-level percentage and variance settings. A type that is not in lootList gives
		/// 0.
		/// </summary>
		private int GetGoldForLootType(ELootType lootType)
		{
			foreach (LootTypeParams lootTypeParams in this.directorParams.lootParams.lootList)
			{
				if (lootTypeParams.type == lootType)
				{
					return GameplayUtil.GetGoldValue(this.dungeonEncounterLevel + (int)DungeonMaster.Instance.dungeonDifficulty, lootTypeParams.baseGoldValue, Singleton<GlobalVars>.Instance.goldChestPercentageIncreasePerLevel, Singleton<GlobalVars>.Instance.goldChestVariancePercentage);
				}
			}
			return 0;
		}

		/// <summary>
		/// Chooses eligible containers, hides them all, and works out a chest count from Required
		/// containers plus the carried probability. It then fills containers from the highest
		/// priority down with one rolled loot type, may turn leftovers into mimics, and carries
		/// unplaced chests forward.
		/// </summary>
		private void AssignLootForRoom(DungeonLayout.TileData tile, Room room)
		{
			// The start tile is the one at distance 0.
			if (!this.directorParams.lootParams.hasLootInStartRoom && tile.distanceFromStartTile == 0)
			{
				return;
			}
			tile.numUnopenedChests = 0;
			GameObject gameObject = room.gameObject;
			// Inactive containers are included so that Required ones under exits or room options
			// can still be considered.
			LootContainer[] componentsInChildren = gameObject.GetComponentsInChildren<LootContainer>(true);
			List<LootContainer> validContainers = null;
			if (componentsInChildren != null)
			{
				validContainers = new List<LootContainer>(componentsInChildren);
				for (int i = 0; i < validContainers.Count; i++)
				{
					LootContainer lootContainer = validContainers[i];
					bool removeContainer = false;
					// An inactive container is kept only if it is Required, has no locally
					// assigned loot, and also either has no RoomExit or RoomOption parent or lies
					// under an active child of its exit or under the option's selectedOption. When
					// an option applies, its verdict can override the exit's.
					if (!lootContainer.gameObject.activeInHierarchy)
					{
						removeContainer = true;
						if (lootContainer.priority == ESpawnPriority.Required && !lootContainer.hasLocallyAssignedLoot)
						{
							RoomOption[] parentOptions = lootContainer.cachedTransform.GetComponentsInParent<RoomOption>(true);
							RoomExit[] parentExits = lootContainer.cachedTransform.GetComponentsInParent<RoomExit>(true);
							if (parentExits != null && parentExits.Length > 0 && parentExits[0].gameObject.activeInHierarchy)
							{
								int childCount = parentExits[0].cachedTransform.childCount;
								if (childCount <= 0)
								{
									removeContainer = false;
								}
								else
								{
									for (int j = 0; j < childCount; j++)
									{
										Transform child = parentExits[0].cachedTransform.GetChild(j);
										if (child.gameObject.activeInHierarchy)
										{
											// FindChildByName matches by name, so the identity
											// comparison makes sure it found this container and
											// not a same-named object.
											GameObject exitChildMatch = child.gameObject.FindChildByName(lootContainer.gameObject.name, true);
											if (exitChildMatch == lootContainer.gameObject)
											{
												removeContainer = false;
												// Setting j to childCount ends the loop.
												j = childCount;
											}
										}
									}
								}
							}
							if ((parentExits == null || parentExits.Length == 0 || !removeContainer) && parentOptions != null && parentOptions.Length > 0 && parentOptions[0].gameObject.activeInHierarchy)
							{
								GameObject selectedOption = parentOptions[0].selectedOption;
								if (selectedOption != null)
								{
									GameObject optionMatch = selectedOption.gameObject.FindChildByName(lootContainer.gameObject.name, true);
									removeContainer = (optionMatch != lootContainer.gameObject);
								}
							}
							if ((parentExits == null || parentExits.Length == 0) && (parentOptions == null || parentOptions.Length == 0))
							{
								removeContainer = false;
							}
						}
					}
					else if (lootContainer.priority == ESpawnPriority.Required && lootContainer.hasLocallyAssignedLoot)
					{
						removeContainer = true;
					}
					// Removal by swapping in the last element; i-- re-examines the element moved
					// into slot i.
					if (removeContainer)
					{
						int index = validContainers.Count - 1;
						validContainers[i] = validContainers[index];
						validContainers.RemoveAt(index);
						i--;
					}
				}
			}
			if (validContainers == null || validContainers.Count <= 0 || componentsInChildren.Length <= 0)
			{
				return;
			}
			// Every remaining container is cleared and hidden; only those picked below are
			// reactivated by AssignLootToNode. Each Required container adds one chest to the
			// room's count.
			Dictionary<ESpawnPriority, List<LootContainer>> nodeDB = this.GetNodeDB<LootContainer>(validContainers.ToArray());
			int roomChestsToSpawn = 0;
			foreach (KeyValuePair<ESpawnPriority, List<LootContainer>> keyValuePair in nodeDB)
			{
				foreach (LootContainer validContainer in keyValuePair.Value)
				{
					if (validContainer.priority == ESpawnPriority.Required)
					{
						roomChestsToSpawn++;
					}
					validContainer.SetLoot(null);
					validContainer.directorAssignedLoot = false;
					validContainer.gameObject.SetActive(false);
				}
			}
			// Whole units of the carried probability become guaranteed chests. The fraction is the
			// chance of one more, and winning it zeroes the carry. Example: chestsPerRoom 1.5 in
			// the first room gives one sure chest and a 0.5 chance of a second.
			while (this.currentChestProbability > 1f)
			{
				roomChestsToSpawn++;
				this.currentChestProbability -= 1f;
			}
			if (DungeonMaster.Instance.random.NextDouble() <= (double)this.currentChestProbability)
			{
				roomChestsToSpawn++;
				this.currentChestProbability = 0f;
			}
			this.UpdateLootTypeProbabilities(tile.distanceFromStartTile);
			// One type is rolled per room, and every chest filled from the budget below gets it.
			ELootType lootType = this.RollLootType();
			LootTypeParams rolledLootParams = this.lootDB[lootType];
			ESpawnPriority esp = ESpawnPriority.Required;
			int roomChestsSpawned = 0;
			// Walks priorities down from Required to Optional by decrementing the enum, skipping
			// values that have no containers.
			while (esp >= ESpawnPriority.Optional)
			{
				if (!nodeDB.ContainsKey(esp))
				{
					esp--;
				}
				else
				{
					List<LootContainer> priorityContainers = nodeDB[esp];
					// Minor containers always receive Minor loot, outside the chest budget. k--
					// rechecks the element swapped in, because AssignLootToNode removes the node
					// from the list.
					for (int k = 0; k < priorityContainers.Count; k++)
					{
						if (priorityContainers[k].type == ELootType.Minor)
						{
							this.AssignLootToNode(priorityContainers, k, this.lootDB[ELootType.Minor]);
							k--;
						}
					}
					while (roomChestsSpawned < roomChestsToSpawn && priorityContainers.Count > 0)
					{
						int randomIdx = DungeonMaster.Instance.random.Next(0, priorityContainers.Count);
						this.AssignLootToNode(priorityContainers, randomIdx, rolledLootParams);
						roomChestsSpawned++;
						tile.numUnopenedChests++;
					}
					// Containers left empty may each become a mimic with mimicSpawnProbability.
					// The mimic is placed beside the container under the same parent and counts as
					// an unopened chest.
					if (priorityContainers.Count > 0 && this.activeDungeon != null && this.activeDungeon.canSpawnMimics)
					{
						foreach (LootContainer unassignedContainer in priorityContainers)
						{
							if (unassignedContainer.canBeMimic && DungeonMaster.Instance.random.NextDouble() <= (double)this.activeDungeon.mimicSpawnProbability)
							{
								Transform cachedTransform = unassignedContainer.cachedTransform;
								GameObject mimicInstance = UnityEngine.Object.Instantiate<GameObject>(this.activeDungeon.mimicPrefab, cachedTransform.position, cachedTransform.rotation);
								mimicInstance.transform.SetParent(cachedTransform.parent);
								tile.numUnopenedChests++;
							}
						}
					}
					esp--;
				}
			}
			// Chests that found no container carry into the next room's probability.
			this.currentChestProbability += (float)(roomChestsToSpawn - roomChestsSpawned);
			this.numChestsSpawned += roomChestsSpawned;
			// Catch-up rule: if the chests so far are at or below chestsPerRoom * (distance + 1),
			// truncated, the carry grows by another chestsPerRoom. Example: chestsPerRoom 1.5 at
			// distance 2 expects 4, so a running total of 4 adds 1.5.
			int expectedChestCount = (int)((float)this.directorParams.lootParams.chestsPerRoom * ((float)tile.distanceFromStartTile + 1f));
			if (this.numChestsSpawned <= expectedChestCount)
			{
				this.currentChestProbability += this.directorParams.lootParams.chestsPerRoom;
			}
		}

		/// <summary>
		/// Fills the container at idxToAssign and then removes it from the list by swapping in the
		/// last element. If the loot type has a visualPrefab, a replacement container is
		/// instantiated in the same place, linked back to the original, and put in its slot. All
		/// later settings then go to the replacement. The gold is added to any gold the container
		/// already has.
		/// </summary>
		private void AssignLootToNode(List<LootContainer> nodeList, int idxToAssign, LootTypeParams lootToAssign)
		{
			ELootType type = lootToAssign.type;
			if (lootToAssign.visualPrefab != null)
			{
				nodeList[idxToAssign].visualReplaced = true;
				Transform cachedTransform = nodeList[idxToAssign].cachedTransform;
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(lootToAssign.visualPrefab, cachedTransform.position, cachedTransform.rotation, cachedTransform.parent);
				LootContainer replacementContainer = gameObject.GetComponent<LootContainer>();
				replacementContainer.originalLootNode = nodeList[idxToAssign];
				nodeList[idxToAssign] = replacementContainer;
				nodeList[idxToAssign].isReplacementVisual = true;
			}
			nodeList[idxToAssign].gameObject.SetActive(lootToAssign != null);
			nodeList[idxToAssign].SetLoot(lootToAssign.loot);
			nodeList[idxToAssign].gold += this.GetGoldForLootType(type);
			nodeList[idxToAssign].SetLootType(type);
			nodeList[idxToAssign].directorAssignedLoot = true;
			DungeonDirector.CountSpawned(this.dungeonAssignmentStats.chestsSpawned, type);
			nodeList[idxToAssign] = nodeList[nodeList.Count - 1];
			nodeList.RemoveAt(nodeList.Count - 1);
		}

		/// <summary>
		/// Returns false only when the room already has encounters, and ApplyRoomAssignments then
		/// skips the room. Otherwise it spends the room's point budget over its encounter nodes in
		/// groups of up to three. For each node it rolls a point value, picks the nearest encounter
		/// tier, and adds levels to narrow the gap.
		/// </summary>
		private bool AssignEncountersForRoom(DungeonLayout.TileData tile, Room room)
		{
			if (room.encountersAssigned)
			{
				return false;
			}
			tile.numActiveNormalEncounters = 0;
			tile.numActiveMinibossEncounters = 0;
			tile.numActiveBossEncounters = 0;
			// The previous room's leftover points are added once and then cleared.
			int roomEncounterPointBudget = this.GetEncounterPointBudgetForRoom(tile) + this.encounterRoomPointsRemainder;
			this.encounterRoomPointsRemainder = 0;
			// Only active nodes are found, because includeInactive is not passed.
			EncounterNode[] componentsInChildren = room.gameObject.GetComponentsInChildren<EncounterNode>();
			if (componentsInChildren == null)
			{
				return true;
			}
			int nodeCount = componentsInChildren.Length;
			// Override nodes that have not spawned count toward the tile totals; other unused
			// nodes are hidden until SpawnEncounter reactivates them.
			foreach (EncounterNode encounterNode in componentsInChildren)
			{
				if (encounterNode.hasOverride && !encounterNode.hasSpawned)
				{
					if (!encounterNode.isNPC)
					{
						switch (encounterNode.encounterType)
						{
						case EEncounterType.Normal:
							tile.numActiveNormalEncounters++;
							break;
						case EEncounterType.MiniBoss:
							tile.numActiveMinibossEncounters++;
							break;
						case EEncounterType.Boss:
							tile.numActiveBossEncounters++;
							break;
						}
					}
				}
				else if (!encounterNode.isUsed)
				{
					encounterNode.gameObject.SetActive(false);
				}
			}
			// Returns true without setting room.encountersAssigned, so a later call on this room
			// tries again.
			if (componentsInChildren.Length <= 0 || this.encounterDB.Count <= 0)
			{
				Debug.Log("Unable to place encounters in: " + room.name + ". Nothing to assign.");
				return true;
			}
			int maxPointEncounter = this.GetMaxPointEncounter();
			int minPointEncounter = this.GetMinPointEncounter();
			int almostMinNormalEncounter = this.GetAlmostMinNormalEncounter();
			// Example: a budget of 100 over 6 nodes gives 16.67 points per node, and a group of 3
			// gets 50.
			float pointsPerNode = 1f * (float)roomEncounterPointBudget / (float)nodeCount;
			// Each extra level multiplies encounter points by 1.25.
			float levelScale = 1.25f;
			float inverseLevelScale = 1f / levelScale;
			Dictionary<ESpawnPriority, List<EncounterNode>> nodeDB = this.GetNodeDB<EncounterNode>(componentsInChildren);
			ESpawnPriority esp = ESpawnPriority.Required;
			int nodesProcessed = 0;
			List<DungeonDirector.EncounterDBHelper> normalEncounters = this.encounterDB[EEncounterType.Normal];
			int normalCount = normalEncounters.Count;
			int length = componentsInChildren.Length;
			// Usage caps shrink toward the more expensive normal tiers. 6 nodes and 3 tiers give
			// usagePerTier 2 and caps of 6, 4 and 2 for tiers 0, 1 and 2. RequestEncounterPrefab
			// steps down a tier when the cap is reached.
			float usagePerTier = 1f * (float)length / (float)normalCount;
			byte[] usageLimits = new byte[normalCount];
			byte[] usageCounts = new byte[normalCount];
			for (int j = 0; j < normalCount; j++)
			{
				usageLimits[j] = (byte)Mathf.CeilToInt(usagePerTier * (float)(normalCount - j));
			}
			while (nodesProcessed < nodeCount)
			{
				int groupSize = Mathf.Min(3, nodeCount - nodesProcessed);
				int groupPoints = (int)((float)groupSize * pointsPerNode + 0.5f) + this.encounterRoomPointsRemainder;
				this.encounterRoomPointsRemainder = 0;
				for (int k = 0; k < groupSize; k++)
				{
					// Moves to the next lower priority that still has nodes. If Optional is also
					// empty, it marks every node as processed so the outer loop ends.
					while (!nodeDB.ContainsKey(esp) || nodeDB[esp].Count <= 0)
					{
						if (esp == ESpawnPriority.Optional)
						{
							Debug.LogWarning("Unable to place encounters in: " + room.name + ". No EncounterNodes located.");
							nodesProcessed = nodeCount;
							break;
						}
						esp--;
					}
					List<EncounterNode> nodes = nodeDB[esp];
					int count = nodes.Count;
					// Takes a random node by swapping in the last element. A node that is already
					// used still counts as processed.
					int index = DungeonMaster.Instance.random.Next(0, count);
					EncounterNode node = nodes[index];
					nodes[index] = nodes[count - 1];
					nodes.RemoveAt(count - 1);
					nodesProcessed++;
					if (node.isUsed)
					{
						continue;
					}
					// Leaves at least the minimum encounter cost for each remaining node in the
					// group. With 50 group points, a minimum of 5 and three nodes, the first node
					// rolls from 10 up to 40. maxPoints never drops below the second-cheapest
					// normal tier.
					int maxPoints = Mathf.Max(almostMinNormalEncounter, groupPoints - (groupSize - k - 1) * minPointEncounter);
					int minPoints = Mathf.Max(minPointEncounter, Mathf.Min(maxPoints, (groupSize - k - 1) * minPointEncounter));
					int pointValue = DungeonMaster.Instance.random.Next(minPoints, maxPoints);
					int extraLevels = 0;
					int maxExtraLevels = -1;
					// maxExtraLevels stays -1, meaning no cap, when no budget entry matches the
					// current difficulty.
					foreach (DungeonDirectorParams.EncounterParams.DifficultyEncounterBudget difficultyEncounterBudget in this.directorParams.encounterParams.totalEncounterPointsPerDifficulty)
					{
						if (difficultyEncounterBudget.difficulty == DungeonMaster.Instance.dungeonDifficulty)
						{
							maxExtraLevels = difficultyEncounterBudget.maxExtraEncounterLevels;
							break;
						}
					}
					// The encounter is chosen against the rolled value before any level scaling
					// changes it.
					EncounterSpawnParams encounterSpawnParams = this.RequestEncounterPrefab(node.encounterType, pointValue, ref usageLimits, ref usageCounts);
					if (encounterSpawnParams == null)
					{
						continue;
					}
					// Lowers pointValue by a factor of 1.25 per extra level until it is below the
					// largest encounter. With a largest encounter of 40, a roll of 60 goes to 48
					// and then 38, giving two levels.
					while (pointValue >= maxPointEncounter)
					{
						if (maxExtraLevels < 0 || extraLevels < maxExtraLevels)
						{
							extraLevels++;
							pointValue = (int)((float)pointValue * inverseLevelScale);
						}
						else
						{
							break;
						}
					}
					// For a positive pointValue this holds exactly when extraLevels is above 1,
					// and it then removes one level, for example 2 becomes 1.
					if ((float)pointValue * Mathf.Pow(levelScale, (float)extraLevels) > levelScale * (float)pointValue)
					{
						extraLevels--;
					}
					float scaleStep = levelScale - 1f;
					// Adds levels while the encounter's scaled points fall short of pointValue by
					// at least a quarter of pointValue. Example: pointValue 38 and an encounter of
					// 30 with one level gives 37 spawned points, a threshold of 9 and a gap of 1,
					// so no level is added.
					int spawnedPoints = (int)((float)encounterSpawnParams.encounterPointValue * Mathf.Pow(levelScale, (float)extraLevels));
					int pointThreshold = (int)(scaleStep * (float)pointValue);
					while (pointValue - spawnedPoints >= pointThreshold)
					{
						if (maxExtraLevels < 0 || extraLevels < maxExtraLevels)
						{
							extraLevels++;
							spawnedPoints = (int)((float)spawnedPoints * levelScale);
						}
						else
						{
							break;
						}
					}
					// The final level is the dungeon's base level plus the extra levels plus the
					// difficulty's integer value.
					int encounterLevel = this.directorParams.encounterParams.encounterLevel + extraLevels + (int)DungeonMaster.Instance.dungeonDifficulty;
					this.encounterPointsSpawned += spawnedPoints;
					groupPoints -= spawnedPoints;
					this.SpawnEncounter(node, encounterSpawnParams, encounterLevel);
					if (!node.isNPC)
					{
						switch (node.encounterType)
						{
						case EEncounterType.Normal:
							tile.numActiveNormalEncounters++;
							break;
						case EEncounterType.MiniBoss:
							tile.numActiveMinibossEncounters++;
							break;
						case EEncounterType.Boss:
							tile.numActiveBossEncounters++;
							break;
						}
					}
				}
				// Unspent group points, never negative, roll into the next group.
				this.encounterRoomPointsRemainder += Mathf.Max(0, groupPoints);
			}
			room.encountersAssigned = true;
			// encounterPointsSpawned is the running total since ClearDungeon, so this remainder
			// compares the room budget with every point spawned so far in the dungeon.
			this.encounterRoomPointsRemainder = Mathf.Max(0, roomEncounterPointBudget - this.encounterPointsSpawned);
			Debug.Log(string.Concat(new object[]
			{
				tile.roomName,
				": Room Point budget: ",
				roomEncounterPointBudget,
				" Total encounter points spawned: ",
				this.encounterPointsSpawned.ToString()
			}));
			return true;
		}

		/// <summary>
		/// Groups nodes by their priority, keeping input order within each list. Each call builds
		/// new lists that callers may consume by removing items.
		/// </summary>
		private Dictionary<ESpawnPriority, List<NodeType>> GetNodeDB<NodeType>(NodeType[] nodes) where NodeType : IDirectedNode
		{
			Dictionary<ESpawnPriority, List<NodeType>> nodesByPriority = new Dictionary<ESpawnPriority, List<NodeType>>();
			int nodeCount = nodes.Length;
			for (int i = 0; i < nodeCount; i++)
			{
				NodeType node = nodes[i];
				if (!nodesByPriority.ContainsKey(node.priority))
				{
					nodesByPriority.Add(node.priority, new List<NodeType>());
				}
				nodesByPriority[node.priority].Add(node);
			}
			return nodesByPriority;
		}

		/// <summary>
		/// Largest point value across all types; 0 when there are no tables.
		/// </summary>
		private int GetMaxPointEncounter()
		{
			int maxPoints = 0;
			foreach (KeyValuePair<EEncounterType, List<DungeonDirector.EncounterDBHelper>> keyValuePair in this.encounterDB)
			{
				int maxPointEncounter = this.GetMaxPointEncounter(keyValuePair.Key);
				if (maxPointEncounter > maxPoints)
				{
					maxPoints = maxPointEncounter;
				}
			}
			return maxPoints;
		}

		/// <summary>
		/// Smallest point value across all types; int.MaxValue when there are no tables.
		/// </summary>
		private int GetMinPointEncounter()
		{
			int minPoints = int.MaxValue;
			foreach (KeyValuePair<EEncounterType, List<DungeonDirector.EncounterDBHelper>> keyValuePair in this.encounterDB)
			{
				int minPointEncounter = this.GetMinPointEncounter(keyValuePair.Key);
				if (minPointEncounter < minPoints)
				{
					minPoints = minPointEncounter;
				}
			}
			return minPoints;
		}

		/// <summary>
		/// Uses the second-cheapest normal tier, or the only one if there is just one. Without a
		/// normal table it falls back to the overall minimum.
		/// </summary>
		private int GetAlmostMinNormalEncounter()
		{
			if (this.encounterDB.ContainsKey(EEncounterType.Normal))
			{
				List<DungeonDirector.EncounterDBHelper> normalTiers = this.encounterDB[EEncounterType.Normal];
				return (normalTiers.Count <= 1) ? normalTiers[0].pointValue : normalTiers[1].pointValue;
			}
			return this.GetMinPointEncounter();
		}

		/// <summary>
		/// Drops the spawn point onto the first Ground, Obstacle, VisualObstacle or Default hit
		/// below the node and lifts it by 0.1. With no hit it uses the node position. The node
		/// keeps its own instantiated copy of the params. The AI receives that copy, and its
		/// selectedFighterIDs are tallied. The AI object is then parented under the node.
		/// </summary>
		private void SpawnEncounter(EncounterNode node, EncounterSpawnParams encounterPrefab, int encounterLevel)
		{
			int groundLayerMask = LayerMask.GetMask(new string[]
			{
				"Ground",
				"Obstacle",
				"VisualObstacle",
				"Default"
			});
			Vector3 spawnPosition = node.cachedTransform.position;
			RaycastHit raycastHit;
			if (Physics.Raycast(spawnPosition, Vector3.down, out raycastHit, float.PositiveInfinity, groundLayerMask))
			{
				spawnPosition = raycastHit.point;
				spawnPosition.y += 0.1f;
			}
			node.gameObject.SetActive(true);
			node.isUsed = true;
			node.encounterSpawnParams = UnityEngine.Object.Instantiate<EncounterSpawnParams>(encounterPrefab);
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.dungeonAIPrefab, spawnPosition, node.cachedTransform.rotation);
			DungeonAI dungeonAI = gameObject.GetComponent<DungeonAI>();
			dungeonAI.SetSpawnParams(node.encounterSpawnParams, encounterLevel);
			dungeonAI.encounterType = node.encounterType;
			foreach (string fighterId in node.encounterSpawnParams.selectedFighterIDs)
			{
				DungeonDirector.CountSpawned(this.dungeonAssignmentStats.fightersSpawned, fighterId);
			}
			Transform transform = gameObject.transform;
			transform.SetParent(node.cachedTransform);
		}

		/// <summary>
		/// Uses the numbers from SetActiveDungeon: starting 33, linear 12, max variance 60.
		/// Difficulty factor 0 gives -27, factor 5 gives 33, and factor 10 gives 93. Only a
		/// positive factor clamps the budget to at least 1.
		/// </summary>
		private int GetEncounterPointBudgetForRoom(DungeonLayout.TileData tile)
		{
			int pointBudget = (int)((float)this.startingPtValuePerRoom + tile.encounterDifficultyFactor * this.linearDifficultyFactor - (float)this.maxVariancePtValuePerRoom);
			if (tile.encounterDifficultyFactor > 0)
			{
				pointBudget = Mathf.Max(pointBudget, 1);
			}
			return pointBudget;
		}

		/// <summary>
		/// Required entries that are due are tried first, and the general table only when none is
		/// chosen. A Normal pick from the general table counts against the tier caps. If its tier
		/// is full, it steps down to the nearest cheaper tier with room, or to tier 0, and picks a
		/// random entry there without advancing that entry's schedule.
		/// </summary>
		private EncounterSpawnParams RequestEncounterPrefab(EEncounterType type, int pointValue, ref byte[] usageLimits, ref byte[] usageCounts)
		{
			EncounterSpawnParams result = null;
			if (this.requiredEncounterDB.ContainsKey(type))
			{
				List<DungeonDirector.EncounterDBHelper> requiredTiers = this.requiredEncounterDB[type];
				this.FindInEncounterList(requiredTiers, pointValue, true, out result);
			}
			if (result == null && this.encounterDB.ContainsKey(type))
			{
				List<DungeonDirector.EncounterDBHelper> encounterTiers = this.encounterDB[type];
				int tierIdx = this.FindInEncounterList(encounterTiers, pointValue, false, out result);
				if (type == EEncounterType.Normal && tierIdx >= 0)
				{
					bool tierDowngraded = false;
					while (usageCounts[tierIdx] >= usageLimits[tierIdx] && tierIdx > 0)
					{
						tierDowngraded = true;
						tierIdx--;
					}
					if (tierDowngraded)
					{
						result = encounterTiers[tierIdx].encounters[DungeonMaster.Instance.random.Next(0, encounterTiers[tierIdx].encounters.Count)].encounter;
					}
					usageCounts[tierIdx] += 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Picks the tier nearest pointValue by absolute difference; ties go to the earlier,
		/// cheaper tier. Returns that tier's index, or -1 when nothing is selected.
		/// </summary>
		private int FindInEncounterList(List<DungeonDirector.EncounterDBHelper> pointTiers, int pointValue, bool limitedUse, out EncounterSpawnParams selectedEncounter)
		{
			DungeonDirector.EncounterDBHelper closestTier = null;
			int closestDiff = int.MaxValue;
			int result = -1;
			for (int i = 0; i < pointTiers.Count; i++)
			{
				DungeonDirector.EncounterDBHelper candidateTier = pointTiers[i];
				int pointDiff = Mathf.Abs(candidateTier.pointValue - pointValue);
				if (pointDiff < closestDiff)
				{
					closestDiff = pointDiff;
					closestTier = candidateTier;
					result = i;
				}
			}
			if (closestTier == null)
			{
				selectedEncounter = null;
				return -1;
			}
			List<DungeonDirector.EncounterEntry> candidateEntries;
			// An entry is eligible when a random point between lastUsed + 1 and nextUse is at most
			// roomAssignmentCount. With lastUsed 0 and nextUse 4, room count 2 gives a 1/3 chance,
			// and from count 4 on it always qualifies.
			if (limitedUse)
			{
				candidateEntries = new List<DungeonDirector.EncounterEntry>();
				foreach (DungeonDirector.EncounterEntry encounterEntry in closestTier.encounters)
				{
					if (DungeonMaster.Instance.random.NextDouble() * (double)(encounterEntry.nextUse - (encounterEntry.lastUsed + 1f)) + (double)(encounterEntry.lastUsed + 1f) <= (double)this.roomAssignmentCount)
					{
						candidateEntries.Add(encounterEntry);
					}
				}
				if (candidateEntries.Count <= 0)
				{
					selectedEncounter = null;
					return -1;
				}
			}
			else
			{
				candidateEntries = closestTier.encounters;
			}
			DungeonDirector.EncounterEntry chosenEntry = candidateEntries[DungeonMaster.Instance.random.Next(0, candidateEntries.Count)];
			// The chosen entry's schedule moves forward by one interval. Used-up entries are
			// removed, and a tier with no entries left is removed from the list.
			chosenEntry.lastUsed = chosenEntry.nextUse;
			chosenEntry.nextUse += chosenEntry.separationInterval;
			if (++chosenEntry.numUsed >= chosenEntry.quantity)
			{
				closestTier.encounters.Remove(chosenEntry);
				if (closestTier.encounters.Count <= 0)
				{
					pointTiers.Remove(closestTier);
				}
			}
			selectedEncounter = chosenEntry.encounter;
			return result;
		}

		/// <summary>
		/// Creates usage data for a table the first time. It rebuilds the data when the entry count
		/// or modifier layout no longer matches the stored data, which also zeroes the table's
		/// reset counter.
		/// </summary>
		public void RegisterItemLootTable<RecordType>(RecordSelectionTable<RecordType> selectionTable) where RecordType : BaseRecord<RecordType>
		{
			string tableName = selectionTable.name;
			// Clones share statistics with their source table by dropping the "(Clone)" suffix.
			if (tableName.EndsWith("(Clone)"))
			{
				tableName = tableName.Substring(0, tableName.LastIndexOf("(Clone)"));
			}
			bool resetUsageData = false;
			if (!this.m_lootTableUsageStats.ContainsKey(tableName))
			{
				resetUsageData = true;
			}
			else
			{
				DungeonDirector.TableUsage[] usageStats = this.m_lootTableUsageStats[tableName];
				if (usageStats.Length != selectionTable.itemEntries.Length)
				{
					resetUsageData = true;
				}
				if (!resetUsageData)
				{
					for (int i = 0; i < selectionTable.itemEntries.Length; i++)
					{
						ItemEntry itemEntry = selectionTable.itemEntries[i];
						// Resets when the modifier layouts disagree. That is the case when the
						// entry has null modifiers while the stats have some, when the stats have
						// none while the entry has some, or when the lengths differ. An entry with
						// zero modifiers matches stats with a null array, which is how Read
						// restores them.
						if (((itemEntry.probability.chanceModifiers != null && itemEntry.probability.chanceModifiers.Length != 0) || (usageStats[i].modifierUsageCounts != null && usageStats[i].modifierUsageCounts.Length > 0)) && (itemEntry.probability.chanceModifiers == null || (usageStats[i].modifierUsageCounts == null && itemEntry.probability.chanceModifiers.Length > 0) || (usageStats[i].modifierUsageCounts != null && usageStats[i].modifierUsageCounts.Length != itemEntry.probability.chanceModifiers.Length)))
						{
							resetUsageData = true;
							break;
						}
					}
				}
				if (resetUsageData)
				{
					this.m_lootTableUsageStats.Remove(tableName);
					this.m_numberOfLootTableResets.Remove(tableName);
				}
			}
			if (resetUsageData)
			{
				this.m_lootTableUsageStats.Add(tableName, this.GetNewTableUsageData<RecordType>(selectionTable));
				this.m_numberOfLootTableResets.Add(tableName, 0);
			}
		}

		/// <summary>
		/// Wraps the stored array without copying it. TableUsage is a class, so callers see later
		/// changes. An unregistered table makes the dictionary indexer throw.
		/// </summary>
		public ReadOnlyCollection<DungeonDirector.TableUsage> GetUsageStats<RecordType>(RecordSelectionTable<RecordType> selectionTable) where RecordType : BaseRecord<RecordType>
		{
			string tableName = selectionTable.name;
			if (tableName.EndsWith("(Clone)"))
			{
				tableName = tableName.Substring(0, tableName.LastIndexOf("(Clone)"));
			}
			return new ReadOnlyCollection<DungeonDirector.TableUsage>(this.m_lootTableUsageStats[tableName]);
		}

		/// <summary>
		/// Records that entry idxUsed, and optionally its modifier, was picked. When every entry
		/// has reached its weight, the table's counts restart until the table has been reset more
		/// than maxTableResets times. A negative maxTableResets means the counts always restart.
		/// </summary>
		public void RecordLootTableUsage<RecordType>(RecordSelectionTable<RecordType> selectionTable, int idxUsed, int modifierIdxUsed = -1) where RecordType : BaseRecord<RecordType>
		{
			string tableName = selectionTable.name;
			if (tableName.EndsWith("(Clone)"))
			{
				tableName = tableName.Substring(0, tableName.LastIndexOf("(Clone)"));
			}
			DungeonDirector.TableUsage[] usageStats = this.m_lootTableUsageStats[tableName];
			usageStats[idxUsed].usageCount++;
			// The count is capped at the entry's weight, so an exhausted entry stays exactly at
			// its weight.
			usageStats[idxUsed].usageCount = Mathf.Min(usageStats[idxUsed].usageCount, selectionTable.itemEntries[idxUsed].probability.weight);
			int exhaustedEntries = 0;
			int entryCount = usageStats.Length;
			for (int i = 0; i < usageStats.Length; i++)
			{
				if (usageStats[i].usageCount == selectionTable.itemEntries[i].probability.weight)
				{
					exhaustedEntries++;
				}
			}
			if (modifierIdxUsed >= 0)
			{
				int exhaustedModifiers = 0;
				int modifierCount = usageStats[idxUsed].modifierUsageCounts.Length;
				usageStats[idxUsed].modifierUsageCounts[modifierIdxUsed]++;
				for (int j = 0; j < modifierCount; j++)
				{
					if (usageStats[idxUsed].modifierUsageCounts[j] == selectionTable.itemEntries[idxUsed].probability.chanceModifiers[j].weight)
					{
						exhaustedModifiers++;
					}
				}
				// Once every modifier of this entry reaches its own weight, the modifier counts
				// start over.
				if (exhaustedModifiers == modifierCount)
				{
					usageStats[idxUsed].modifierUsageCounts = new int[modifierCount];
				}
			}
			// Example with maxTableResets 1: the first full exhaustion reads a reset count of 0,
			// which is below 1, so the counts are zeroed. The second reads 1 and leaves the
			// entries exhausted. The counter increases each time either way.
			if (exhaustedEntries == entryCount)
			{
				Dictionary<string, int> numberOfLootTableResets;
				Dictionary<string, int> dictionary = numberOfLootTableResets = this.m_numberOfLootTableResets;
				string key;
				string key2 = key = tableName;
				int resetCount = numberOfLootTableResets[key];
				dictionary[key2] = resetCount + 1;
				if (resetCount < selectionTable.maxTableResets || selectionTable.maxTableResets < 0)
				{
					for (int k = 0; k < usageStats.Length; k++)
					{
						usageStats[k].usageCount = 0;
					}
				}
			}
		}

		/// <summary>
		/// New all-zero usage records, with each modifier array sized from that entry's
		/// chanceModifiers.
		/// </summary>
		private DungeonDirector.TableUsage[] GetNewTableUsageData<RecordType>(RecordSelectionTable<RecordType> selectionTable) where RecordType : BaseRecord<RecordType>
		{
			DungeonDirector.TableUsage[] usageData = new DungeonDirector.TableUsage[selectionTable.itemEntries.Length];
			for (int i = 0; i < usageData.Length; i++)
			{
				usageData[i] = new DungeonDirector.TableUsage();
				int modifierCount = selectionTable.itemEntries[i].probability.chanceModifiers.Length;
				usageData[i].modifierUsageCounts = new int[modifierCount];
			}
			return usageData;
		}

		/// <summary>
		/// Marks result idxUsed for this tag set. The caller's list is sorted in place, and the key
		/// hashes the tags joined with no separator. Example with three results: after indices 0
		/// and 2 are marked, marking 1 completes the set and clears all three marks.
		/// </summary>
		public void RecordTagsResultUsage(List<string> tags, int numTagResults, int idxUsed)
		{
			if (tags != null && tags.Count > 0 && idxUsed >= 0 && idxUsed < numTagResults)
			{
				tags.Sort();
				string joinedTags = string.Empty;
				foreach (string tag in tags)
				{
					joinedTags += tag;
				}
				ulong key = Util.Hash(joinedTags);
				if (!this.m_tagsResultsUsageStats.ContainsKey(key))
				{
					this.m_tagsResultsUsageStats.Add(key, new bool[numTagResults]);
				}
				else if (this.m_tagsResultsUsageStats[key].Length != numTagResults)
				{
					this.m_tagsResultsUsageStats[key] = new bool[numTagResults];
				}
				this.m_tagsResultsUsageStats[key][idxUsed] = true;
				int usedResultCount = 0;
				for (int i = 0; i < this.m_tagsResultsUsageStats[key].Length; i++)
				{
					usedResultCount += ((!this.m_tagsResultsUsageStats[key][i]) ? 0 : 1);
				}
				if (usedResultCount == this.m_tagsResultsUsageStats[key].Length)
				{
					this.m_tagsResultsUsageStats[key] = new bool[numTagResults];
				}
			}
		}

		/// <summary>
		/// Returns null for an empty tag list or for a tag set that was never recorded.
		/// </summary>
		public ReadOnlyCollection<bool> GetRecordTagsResultUsage(List<string> tags)
		{
			if (tags != null && tags.Count > 0)
			{
				tags.Sort();
				string joinedTags = string.Empty;
				foreach (string tag in tags)
				{
					joinedTags += tag;
				}
				ulong key = Util.Hash(joinedTags);
				if (this.m_tagsResultsUsageStats.ContainsKey(key))
				{
					return new ReadOnlyCollection<bool>(this.m_tagsResultsUsageStats[key]);
				}
			}
			return null;
		}

		/// <summary>
		/// Forgets the marks for this tag set; the caller's list is sorted in place.
		/// </summary>
		public void ClearTagsResultUsage(List<string> tags)
		{
			if (tags != null && tags.Count > 0)
			{
				tags.Sort();
				string joinedTags = string.Empty;
				foreach (string tag in tags)
				{
					joinedTags += tag;
				}
				ulong key = Util.Hash(joinedTags);
				if (this.m_tagsResultsUsageStats.ContainsKey(key))
				{
					this.m_tagsResultsUsageStats.Remove(key);
				}
			}
		}

		/// <summary>
		/// Only active ResourceNodes are found, and nodes that cannot spawn the tags of any
		/// spawn-table entry are dropped. The budget comes from the carried probability, the same
		/// way as for chests. Required nodes that spawn do not use up the budget. As long as the
		/// budget is at least one, every Required node is tried before the Optional ones.
		/// </summary>
		private void AssignResourcesForRoom(DungeonLayout.TileData tile, Room room)
		{
			tile.numUnclaimedResources = 0;
			if (this.directorParams == null || this.directorParams.resourceSpawningParams.resourceSpawnTable == null)
			{
				return;
			}
			GameObject gameObject = room.gameObject;
			ResourceNode[] componentsInChildren = gameObject.GetComponentsInChildren<ResourceNode>();
			if (componentsInChildren == null || componentsInChildren.Length <= 0)
			{
				return;
			}
			Dictionary<ESpawnPriority, List<ResourceNode>> nodeDB = this.GetNodeDB<ResourceNode>(componentsInChildren);
			foreach (KeyValuePair<ESpawnPriority, List<ResourceNode>> keyValuePair in nodeDB)
			{
				List<ResourceNode> candidateNodes = keyValuePair.Value;
				for (int i = 0; i < candidateNodes.Count; i++)
				{
					bool canSpawnAny = false;
					foreach (ItemEntry itemEntry in this.directorParams.resourceSpawningParams.resourceSpawnTable.itemEntries)
					{
						if (candidateNodes[i].CanSpawnTags(itemEntry.tags))
						{
							canSpawnAny = true;
							break;
						}
					}
					if (!canSpawnAny)
					{
						candidateNodes[i] = candidateNodes[candidateNodes.Count - 1];
						candidateNodes.RemoveAt(candidateNodes.Count - 1);
						i--;
					}
				}
			}
			int nodesToSpawn = 0;
			while (this.currentResourceProbability > 1f)
			{
				nodesToSpawn++;
				this.currentResourceProbability -= 1f;
			}
			if (DungeonMaster.Instance.random.NextDouble() <= (double)this.currentResourceProbability)
			{
				nodesToSpawn++;
				this.currentResourceProbability = 0f;
			}
			int nodesSpawned = 0;
			ESpawnPriority espawnPriority = ESpawnPriority.Required;
			while (espawnPriority >= ESpawnPriority.Optional)
			{
				if (!nodeDB.ContainsKey(espawnPriority))
				{
					espawnPriority--;
				}
				else
				{
					List<ResourceNode> priorityNodes = nodeDB[espawnPriority];
					int failedAttempts = 0;
					// A successful assignment resets the failure counter. After MAX_RETRY failures
					// in a row, the node just tried is dropped. A node is activated before the
					// attempt and is not deactivated if the attempt fails.
					while (nodesSpawned < nodesToSpawn && priorityNodes.Count > 0)
					{
						int randomIdx = DungeonMaster.Instance.random.Next(0, priorityNodes.Count);
						ResourceNode resourceNode = priorityNodes[randomIdx];
						resourceNode.gameObject.SetActive(true);
						if (resourceNode.AssignSelection(this.directorParams.resourceSpawningParams.resourceSpawnTable, null))
						{
							failedAttempts = 0;
							if (espawnPriority != ESpawnPriority.Required)
							{
								nodesSpawned++;
							}
							tile.numUnclaimedResources++;
							DungeonDirector.CountSpawned(this.dungeonAssignmentStats.resourceRecordsSpawned, resourceNode.selectionTable.record);
							priorityNodes[randomIdx] = priorityNodes[priorityNodes.Count - 1];
							priorityNodes.RemoveAt(priorityNodes.Count - 1);
						}
						else if (++failedAttempts >= DungeonDirector.MAX_RETRY)
						{
							priorityNodes[randomIdx] = priorityNodes[priorityNodes.Count - 1];
							priorityNodes.RemoveAt(priorityNodes.Count - 1);
							failedAttempts = 0;
						}
					}
					espawnPriority--;
				}
			}
			// Unspawned nodes carry forward. Catch-up adds another resourceNodesPerRoom when the
			// running total is at or below resourceNodesPerRoom * (distance + 1), truncated.
			this.currentResourceProbability += (float)(nodesToSpawn - nodesSpawned);
			this.numResourceNodesSpawned += nodesSpawned;
			int expectedNodeCount = (int)(this.directorParams.resourceSpawningParams.resourceNodesPerRoom * ((float)tile.distanceFromStartTile + 1f));
			if (this.numResourceNodesSpawned <= expectedNodeCount)
			{
				this.currentResourceProbability += this.directorParams.resourceSpawningParams.resourceNodesPerRoom;
			}
		}

		/// <summary>
		/// Works like AssignResourcesForRoom but also considers inactive nodes. Eligible Required
		/// nodes are added to the budget and count as spawned. A node qualifies if it can spawn the
		/// tags of an entry's record or the entry's own tags.
		/// </summary>
		private void AssignLoreForRoom(DungeonLayout.TileData tile, Room room)
		{
			tile.numUnclaimedLore = 0;
			if (this.directorParams == null || this.directorParams.loreParams.loreTable == null)
			{
				return;
			}
			GameObject gameObject = room.gameObject;
			LoreNode[] componentsInChildren = gameObject.GetComponentsInChildren<LoreNode>(true);
			if (componentsInChildren == null || componentsInChildren.Length <= 0)
			{
				return;
			}
			List<LoreNode> validLoreNodes = new List<LoreNode>(componentsInChildren);
			// Keeps an inactive Required node if it lies under an active child of an active exit,
			// under the option's selectedOption when the exit check did not keep it, or has
			// neither parent type. Active nodes are always kept.
			for (int i = 0; i < validLoreNodes.Count; i++)
			{
				LoreNode loreNode = validLoreNodes[i];
				bool removeNode = false;
				if (!loreNode.gameObject.activeInHierarchy)
				{
					removeNode = true;
					if (loreNode.priority == ESpawnPriority.Required)
					{
						RoomOption[] parentOptions = loreNode.cachedTransform.GetComponentsInParent<RoomOption>(true);
						RoomExit[] parentExits = loreNode.cachedTransform.GetComponentsInParent<RoomExit>(true);
						if (parentExits != null && parentExits.Length > 0 && parentExits[0].gameObject.activeInHierarchy)
						{
							int childCount = parentExits[0].cachedTransform.childCount;
							if (childCount <= 0)
							{
								removeNode = false;
							}
							else
							{
								for (int j = 0; j < childCount; j++)
								{
									Transform child = parentExits[0].cachedTransform.GetChild(j);
									if (child.gameObject.activeInHierarchy)
									{
										GameObject exitChildMatch = child.gameObject.FindChildByName(loreNode.gameObject.name, true);
										if (exitChildMatch == loreNode.gameObject)
										{
											removeNode = false;
										}
									}
								}
							}
						}
						if (removeNode && parentOptions != null && parentOptions.Length > 0 && parentOptions[0].gameObject.activeInHierarchy)
						{
							GameObject selectedOption = parentOptions[0].selectedOption;
							if (selectedOption != null)
							{
								GameObject optionMatch = selectedOption.gameObject.FindChildByName(loreNode.gameObject.name, true);
								removeNode = (optionMatch != loreNode.gameObject);
							}
						}
						if ((parentExits == null || parentExits.Length == 0) && (parentOptions == null || parentOptions.Length == 0))
						{
							removeNode = false;
						}
					}
				}
				if (removeNode)
				{
					int index = validLoreNodes.Count - 1;
					validLoreNodes[i] = validLoreNodes[index];
					validLoreNodes.RemoveAt(index);
					i--;
				}
			}
			if (validLoreNodes.Count <= 0)
			{
				return;
			}
			RecordSelectionTable<LoreRecord> loreTable = this.directorParams.loreParams.loreTable.GetComponent<RecordSelectionTable<LoreRecord>>();
			Dictionary<ESpawnPriority, List<LoreNode>> nodeDB = this.GetNodeDB<LoreNode>(validLoreNodes.ToArray());
			int requiredLoreCount = 0;
			foreach (KeyValuePair<ESpawnPriority, List<LoreNode>> keyValuePair in nodeDB)
			{
				List<LoreNode> candidateNodes = keyValuePair.Value;
				for (int k = 0; k < candidateNodes.Count; k++)
				{
					bool canSpawnAny = false;
					foreach (ItemEntry itemEntry in loreTable.itemEntries)
					{
						if ((!itemEntry.itemId.Blank() && candidateNodes[k].CanSpawnTags(BaseRecord<LoreRecord>.Find(itemEntry.itemId).tags)) || candidateNodes[k].CanSpawnTags(itemEntry.tags))
						{
							canSpawnAny = true;
							break;
						}
					}
					if (!canSpawnAny)
					{
						candidateNodes[k] = candidateNodes[candidateNodes.Count - 1];
						candidateNodes.RemoveAt(candidateNodes.Count - 1);
						k--;
					}
					else if (candidateNodes[k].priority == ESpawnPriority.Required)
					{
						requiredLoreCount++;
					}
				}
			}
			// Every eligible Required node adds one to the lore budget.
			int loreToSpawn = requiredLoreCount;
			while (this.currentLoreNodeProability > 1f)
			{
				loreToSpawn++;
				this.currentLoreNodeProability -= 1f;
			}
			if (DungeonMaster.Instance.random.NextDouble() <= (double)this.currentLoreNodeProability)
			{
				loreToSpawn++;
				this.currentLoreNodeProability = 0f;
			}
			int loreSpawned = 0;
			ESpawnPriority espawnPriority = ESpawnPriority.Required;
			while (espawnPriority >= ESpawnPriority.Optional)
			{
				if (!nodeDB.ContainsKey(espawnPriority))
				{
					espawnPriority--;
				}
				else
				{
					List<LoreNode> priorityNodes = nodeDB[espawnPriority];
					int failedAttempts = 0;
					while (loreSpawned < loreToSpawn && priorityNodes.Count > 0)
					{
						int randomIdx = DungeonMaster.Instance.random.Next(0, priorityNodes.Count);
						LoreNode candidateNode = priorityNodes[randomIdx];
						candidateNode.gameObject.SetActive(true);
						if (candidateNode.AssignSelection(loreTable, null))
						{
							failedAttempts = 0;
							loreSpawned++;
							tile.numUnclaimedLore++;
							priorityNodes[randomIdx] = priorityNodes[priorityNodes.Count - 1];
							priorityNodes.RemoveAt(priorityNodes.Count - 1);
						}
						else if (++failedAttempts >= DungeonDirector.MAX_RETRY)
						{
							priorityNodes[randomIdx] = priorityNodes[priorityNodes.Count - 1];
							priorityNodes.RemoveAt(priorityNodes.Count - 1);
							failedAttempts = 0;
						}
					}
					espawnPriority--;
				}
			}
			// Carry-over and catch-up work as for resources, with lorePerRoom as the rate.
			this.currentLoreNodeProability += (float)(loreToSpawn - loreSpawned);
			this.numLoreNodesSpawned += loreSpawned;
			int expectedLoreCount = (int)(this.directorParams.loreParams.lorePerRoom * ((float)tile.distanceFromStartTile + 1f));
			if (this.numLoreNodesSpawned <= expectedLoreCount)
			{
				this.currentLoreNodeProability += this.directorParams.loreParams.lorePerRoom;
			}
		}

		/// <summary>
		/// Skips tiles closer than the minimum percentage of generated rooms. With 20 rooms and 25,
		/// every tile below distance 5 is skipped. After a random roll, it places one Large station
		/// per dungeon at an unused node, instantiating the spawn table object and storing the
		/// record it selects.
		/// </summary>
		private void AssignCraftingStationForRoom(DungeonLayout.TileData tile, Room room)
		{
			if ((float)tile.distanceFromStartTile < this.directorParams.craftingStationParams.minPercentDistToSpawnCraftingStation * 0.01f * (float)this.activeDungeonLayout.numRoomsGenerated)
			{
				return;
			}
			if (DungeonMaster.Instance.random.NextDouble() <= (double)this.directorParams.craftingStationParams.randomCraftinStationProbability && !this.hasSpawnedOptionalStation)
			{
				CraftingStationNode[] componentsInChildren = room.gameObject.GetComponentsInChildren<CraftingStationNode>();
				if (componentsInChildren != null && componentsInChildren.Length > 0)
				{
					int startingIdx = DungeonMaster.Instance.random.Next(0, componentsInChildren.Length);
					CraftingStationNode unusedCraftingStationNode = this.getUnusedCraftingStationNode(componentsInChildren, DungeonDirectorParams.ShrineParams.EShrineSize.Large, startingIdx);
					if (unusedCraftingStationNode == null)
					{
						return;
					}
					unusedCraftingStationNode.isUsed = true;
					unusedCraftingStationNode.DeactivatePlaceholderVisuals();
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.directorParams.craftingStationParams.craftingStationRandomSpawnTable.gameObject, unusedCraftingStationNode.cachedTransform.position, unusedCraftingStationNode.cachedTransform.rotation);
					gameObject.SetActive(true);
					gameObject.transform.SetParent(unusedCraftingStationNode.cachedTransform);
					ResourceSpawnTable stationSpawnTable = gameObject.GetComponent<ResourceSpawnTable>();
					stationSpawnTable.Select();
					unusedCraftingStationNode.craftingStationRecordId = stationSpawnTable.record.id;
					this.hasSpawnedOptionalStation = true;
					tile.hasCraftingStation = true;
				}
			}
		}

		/// <summary>
		/// Scans every node once, circularly from startingIdx: with 4 nodes and start 2 the order
		/// is 2, 3, 0, 1. Returns null when no unused node of the size exists.
		/// </summary>
		private CraftingStationNode getUnusedCraftingStationNode(CraftingStationNode[] nodes, DungeonDirectorParams.ShrineParams.EShrineSize size, int startingIdx = 0)
		{
			for (int i = 0; i < nodes.Length; i++)
			{
				if (!nodes[startingIdx].isUsed && nodes[startingIdx].size == size)
				{
					return nodes[startingIdx];
				}
				startingIdx++;
				if (startingIdx >= nodes.Length)
				{
					startingIdx = 0;
				}
			}
			return null;
		}

		/// <summary>
		/// Clears the tile's crafting, shrine and event markers, then tries once for each index in
		/// tile.shrineIndicesToAssign. Each attempt asks shrineParams for a definition and spawns
		/// it at an unused node of that size. The dungeon-wide cap is checked only before the loop.
		/// </summary>
		private void AssignShrineForRoom(DungeonLayout.TileData tile, Room room)
		{
			tile.hasCraftingStation = false;
			tile.numShrines = 0;
			tile.numEvents = 0;
			if (this.numShrinesPlaced >= this.directorParams.shrineParams.numShrinesToPlace)
			{
				return;
			}
			int count = tile.shrineIndicesToAssign.Count;
			if (count > 0)
			{
				CraftingStationNode[] componentsInChildren = room.gameObject.GetComponentsInChildren<CraftingStationNode>();
				if (componentsInChildren != null && componentsInChildren.Length > 0)
				{
					for (int i = 0; i < count; i++)
					{
						DungeonDirectorParams.ShrineParams.ShrineDefinition nextShrineAssignment = this.directorParams.shrineParams.GetNextShrineAssignment(tile);
						if (nextShrineAssignment != null)
						{
							int startingIdx = DungeonMaster.Instance.random.Next(0, componentsInChildren.Length);
							CraftingStationNode unusedCraftingStationNode = this.getUnusedCraftingStationNode(componentsInChildren, nextShrineAssignment.size, startingIdx);
							if (!(unusedCraftingStationNode == null))
							{
								Debug.Log("Assigned " + nextShrineAssignment.prefab.name + " to room: " + tile.roomName);
								unusedCraftingStationNode.shrineDefName = nextShrineAssignment.prefab.name;
								unusedCraftingStationNode.isUsed = true;
								unusedCraftingStationNode.DeactivatePlaceholderVisuals();
								GameObject gameObject = unusedCraftingStationNode.SpawnPrefab(nextShrineAssignment.prefab);
								DungeonObjectiveIndicator[] objectiveIndicators = gameObject.GetComponentsInChildren<DungeonObjectiveIndicator>();
								foreach (DungeonObjectiveIndicator dungeonObjectiveIndicator in objectiveIndicators)
								{
									tile.AddDungeonObjective(dungeonObjectiveIndicator.objectiveId);
								}
								this.numShrinesPlaced++;
								DungeonDirector.CountSpawned(this.dungeonAssignmentStats.shrinesSpawned, nextShrineAssignment.prefab.name);
								if (nextShrineAssignment.type == DungeonDirectorParams.EShrineType.CraftingStation)
								{
									tile.hasCraftingStation = true;
								}
								else if (nextShrineAssignment.type == DungeonDirectorParams.EShrineType.Portal)
								{
									Portal shrinePortal = gameObject.GetComponentInChildren<Portal>();
									shrinePortal.occupiedRoom = room;
									// Selection portals are made unusable here. The bit test lets
									// any target type that contains the Unstable flag count as
									// unstable.
									if (shrinePortal.portalTargetType == Portal.EPortalTarget.Selection)
									{
										shrinePortal.isUsable = false;
										tile.hasSelectionPortals = true;
									}
									else if ((shrinePortal.portalTargetType & Portal.EPortalTarget.Unstable) == Portal.EPortalTarget.Unstable)
									{
										tile.hasUnstablePortals = true;
										tile.hasActiveUnstablePortals = true;
									}
									else if (shrinePortal.portalTargetType == Portal.EPortalTarget.Linked)
									{
										tile.hasLinkedPortals = true;
										tile.hasActiveLinkedPortals = true;
									}
								}
								else if (nextShrineAssignment.type == DungeonDirectorParams.EShrineType.Event)
								{
									tile.numEvents++;
								}
								else
								{
									tile.numShrines++;
								}
							}
						}
					}
				}
			}
		}

		public void RecordCellars(DungeonLayout.TileData tile, Room room)
		{
			Cellar componentInChildren = room.GetComponentInChildren<Cellar>();
			// True when any Cellar is found under the room.
			tile.hasCellar = (componentInChildren != null);
		}

		/// <summary>
		/// Adds every objective indicator found under the room to the tile.
		/// </summary>
		public void RecordRoomObjectives(DungeonLayout.TileData tile, Room room)
		{
			DungeonObjectiveIndicator[] componentsInChildren = room.GetComponentsInChildren<DungeonObjectiveIndicator>();
			foreach (DungeonObjectiveIndicator dungeonObjectiveIndicator in componentsInChildren)
			{
				tile.AddDungeonObjective(dungeonObjectiveIndicator.objectiveId);
			}
		}

		/// <summary>
		/// When the room has portals, the six portal flags are cleared and rebuilt. A linked portal
		/// whose partner is in the same room sets no flags. Selection portals never set an active
		/// flag. Every portal is still recorded with PortalManager.
		/// </summary>
		public void RecordPortals(DungeonLayout.TileData tile, Room room)
		{
			Portal[] componentsInChildren = room.gameObject.GetComponentsInChildren<Portal>();
			if (componentsInChildren != null && componentsInChildren.Length > 0)
			{
				tile.hasSelectionPortals = false;
				tile.hasUnstablePortals = false;
				tile.hasLinkedPortals = false;
				tile.hasActiveSelectionPortals = false;
				tile.hasActiveUnstablePortals = false;
				tile.hasActiveLinkedPortals = false;
				foreach (Portal portal in componentsInChildren)
				{
					if (portal.portalTargetType != Portal.EPortalTarget.Linked || portal.linkedPortal == null || portal.occupiedRoom != portal.linkedPortal.occupiedRoom)
					{
						switch (portal.portalTargetType)
						{
						case Portal.EPortalTarget.Selection:
							tile.hasSelectionPortals = true;
							break;
						case Portal.EPortalTarget.Unstable:
						case Portal.EPortalTarget.UnstableAny:
							tile.hasUnstablePortals = true;
							break;
						case Portal.EPortalTarget.Linked:
							tile.hasLinkedPortals = true;
							break;
						}
					}
					Singleton<PortalManager>.Instance.RecordPortal(portal, tile);
					if (portal.portalTargetType != Portal.EPortalTarget.Selection && (portal.portalTargetType != Portal.EPortalTarget.Linked || portal.linkedPortal == null || portal.occupiedRoom != portal.linkedPortal.occupiedRoom))
					{
						switch (portal.portalTargetType)
						{
						case Portal.EPortalTarget.UnstableAny:
						case Portal.EPortalTarget.Unstable:
							tile.hasActiveUnstablePortals = true;
							break;
						case Portal.EPortalTarget.Linked:
							tile.hasActiveLinkedPortals = true;
							break;
						}
					}
				}
			}
		}

		public void RecordFishing(DungeonLayout.TileData tile, Room room)
		{
			FishingHole[] componentsInChildren = room.gameObject.GetComponentsInChildren<FishingHole>();
			// True when the room contains at least one FishingHole.
			tile.hasFishing = (componentsInChildren.Length > 0);
		}

		/// <summary>
		/// Adds quantity to an item's loot total; ignored while there are no stats or the id is
		/// blank.
		/// </summary>
		private void RecordItem(string itemId, int quantity)
		{
			if (this.dungeonAssignmentStats == null || itemId.Blank())
			{
				return;
			}
			if (!this.dungeonAssignmentStats.lootSpawned.ContainsKey(itemId))
			{
				this.dungeonAssignmentStats.lootSpawned.Add(itemId, 0);
			}
			this.dungeonAssignmentStats.lootSpawned[itemId] += quantity;
		}

		/// <summary>
		/// TryGetValue leaves count at 0 for a missing key, so the first sighting stores 1.
		/// </summary>
		private static void CountSpawned<T>(Dictionary<T, int> counts, T key)
		{
			int count;
			counts.TryGetValue(key, out count);
			counts[key] = count + 1;
		}

		/// <summary>
		/// Adds quantity to a resource item's total, with the same guards as RecordItem.
		/// </summary>
		public void RecordResourceItem(string itemId, int quantity)
		{
			if (this.dungeonAssignmentStats == null || itemId.Blank())
			{
				return;
			}
			if (!this.dungeonAssignmentStats.resourcesSpawned.ContainsKey(itemId))
			{
				this.dungeonAssignmentStats.resourcesSpawned.Add(itemId, 0);
			}
			this.dungeonAssignmentStats.resourcesSpawned[itemId] += quantity;
		}

		/// <summary>
		/// Meant to be run as a coroutine; the summary object is the last value yielded. Each
		/// distinct fighter id adds its xp once and generates its loot once, whatever its spawn
		/// count. Each resource record generates loot once per spawn. It waits for that record's
		/// loot prefab to finish loading before using it.
		/// </summary>
		public IEnumerator GetLastDungeonStats()
		{
			if (this.dungeonAssignmentStats != null)
			{
				foreach (KeyValuePair<string, int> keyValuePair in this.dungeonAssignmentStats.fightersSpawned)
				{
					FighterRecord fighterRecord = BaseRecord<FighterRecord>.Find(keyValuePair.Key);
					if (fighterRecord != null)
					{
						if (fighterRecord.lootPrefab != null)
						{
							ItemLoot component = fighterRecord.lootPrefab.asset.GetComponent<ItemLoot>();
							component.GenerateLoot(null);
							foreach (ItemInstance itemInstance in component.items)
							{
								string itemId = itemInstance.record.id;
								this.RecordItem(itemId, itemInstance.quantity);
							}
							this.dungeonAssignmentStats.totalGoldGained += component.gold;
						}
						this.dungeonAssignmentStats.totalExpGained += fighterRecord.xpValue;
					}
				}
				foreach (KeyValuePair<ResourceRecord, int> resourceRecordStats in this.dungeonAssignmentStats.resourceRecordsSpawned)
				{
					for (int i = 0; i < resourceRecordStats.Value; i++)
					{
						while (!resourceRecordStats.Key.lootPrefab.isLoaded)
						{
							yield return null;
						}
						GameObject resourceLoot = resourceRecordStats.Key.lootPrefab.asset;
						ItemLoot resourceLootTable = resourceLoot.GetComponent<ItemLoot>();
						resourceLootTable.GenerateLoot(null);
						foreach (ItemInstance item in resourceLootTable.items)
						{
							this.RecordResourceItem(item.record.id, item.quantity);
						}
					}
				}
				yield return this.dungeonAssignmentStats;
			}
			yield break;
		}

		/// <summary>
		/// Writes room usage, then loot table usage, then reset counts, then tag results, each as a
		/// count followed by entries; Read must consume them in the same order.
		/// </summary>
		public void Write(SaveFileWriter sfw)
		{
			sfw.WriteInt(this.m_roomUsageStats.Count);
			foreach (KeyValuePair<string, int> keyValuePair in this.m_roomUsageStats)
			{
				sfw.WriteString(keyValuePair.Key);
				sfw.WriteInt(keyValuePair.Value);
			}
			sfw.WriteInt(this.m_lootTableUsageStats.Count);
			foreach (KeyValuePair<string, DungeonDirector.TableUsage[]> keyValuePair2 in this.m_lootTableUsageStats)
			{
				sfw.WriteString(keyValuePair2.Key);
				sfw.WriteInt(keyValuePair2.Value.Length);
				foreach (DungeonDirector.TableUsage tableUsage in keyValuePair2.Value)
				{
					sfw.WriteInt(tableUsage.usageCount);
					// A null modifier array is written as length 0.
					sfw.WriteInt((tableUsage.modifierUsageCounts != null) ? tableUsage.modifierUsageCounts.Length : 0);
					if (tableUsage.modifierUsageCounts != null)
					{
						foreach (int value in tableUsage.modifierUsageCounts)
						{
							sfw.WriteInt(value);
						}
					}
				}
			}
			sfw.WriteInt(this.m_numberOfLootTableResets.Count);
			foreach (KeyValuePair<string, int> keyValuePair3 in this.m_numberOfLootTableResets)
			{
				sfw.WriteString(keyValuePair3.Key);
				sfw.WriteInt(keyValuePair3.Value);
			}
			sfw.WriteInt(this.m_tagsResultsUsageStats.Count);
			foreach (KeyValuePair<ulong, bool[]> keyValuePair4 in this.m_tagsResultsUsageStats)
			{
				sfw.WriteULong(keyValuePair4.Key);
				sfw.WriteInt(keyValuePair4.Value.Length);
				for (int j = 0; j < keyValuePair4.Value.Length; j++)
				{
					sfw.WriteBool(keyValuePair4.Value[j]);
				}
			}
		}

		/// <summary>
		/// Rebuilds the saved dictionaries in Write's order. A modifier count of 0 leaves the array
		/// null, which RegisterItemLootTable accepts for entries without modifiers.
		/// </summary>
		public void Read(SaveFileReader sfr)
		{
			this.m_roomUsageStats = new Dictionary<string, int>();
			int roomCount = sfr.ReadInt();
			for (int i = 0; i < roomCount; i++)
			{
				string roomName = sfr.ReadString();
				int roomUsageCount = sfr.ReadInt();
				this.m_roomUsageStats.Add(roomName, roomUsageCount);
			}
			this.m_lootTableUsageStats = new Dictionary<string, DungeonDirector.TableUsage[]>();
			int tableCount = sfr.ReadInt();
			for (int j = 0; j < tableCount; j++)
			{
				string tableName = sfr.ReadString();
				int entryCount = sfr.ReadInt();
				DungeonDirector.TableUsage[] tableUsages = new DungeonDirector.TableUsage[entryCount];
				for (int k = 0; k < entryCount; k++)
				{
					tableUsages[k] = new DungeonDirector.TableUsage();
					tableUsages[k].usageCount = sfr.ReadInt();
					int modifierCount = sfr.ReadInt();
					if (modifierCount > 0)
					{
						tableUsages[k].modifierUsageCounts = new int[modifierCount];
						for (int l = 0; l < modifierCount; l++)
						{
							tableUsages[k].modifierUsageCounts[l] = sfr.ReadInt();
						}
					}
				}
				this.m_lootTableUsageStats.Add(tableName, tableUsages);
			}
			this.m_numberOfLootTableResets = new Dictionary<string, int>();
			int resetEntryCount = sfr.ReadInt();
			for (int m = 0; m < resetEntryCount; m++)
			{
				string resetTableName = sfr.ReadString();
				int resetCount = sfr.ReadInt();
				this.m_numberOfLootTableResets.Add(resetTableName, resetCount);
			}
			// Saves older than version 69 have no tag data, so the current tag dictionary is kept.
			if (sfr.version >= 69)
			{
				this.m_tagsResultsUsageStats = new Dictionary<ulong, bool[]>();
				int tagsEntryCount = sfr.ReadInt();
				for (int n = 0; n < tagsEntryCount; n++)
				{
					ulong tagsHash = sfr.ReadULong();
					int resultCount = sfr.ReadInt();
					bool[] resultsUsed = new bool[resultCount];
					for (int resultIdx = 0; resultIdx < resultCount; resultIdx++)
					{
						resultsUsed[resultIdx] = sfr.ReadBool();
					}
					this.m_tagsResultsUsageStats.Add(tagsHash, resultsUsed);
				}
			}
		}

		/// <summary>
		/// Clears only the saved statistics, not the per-dungeon state.
		/// </summary>
		public void Reset()
		{
			this.m_lootTableUsageStats = new Dictionary<string, DungeonDirector.TableUsage[]>();
			this.m_roomUsageStats = new Dictionary<string, int>();
			this.m_numberOfLootTableResets = new Dictionary<string, int>();
			this.m_tagsResultsUsageStats = new Dictionary<ulong, bool[]>();
		}

		/// <summary>
		/// One schedulable encounter. lastUsed and nextUse bound the random due point that
		/// FindInEncounterList tests against the room count, and each use advances them by
		/// separationInterval.
		/// </summary>
		private class EncounterEntry
		{
			public EncounterSpawnParams encounter;

			public int quantity;

			public int numUsed;

			public float lastUsed;

			public float nextUse;

			public float separationInterval;

			public EncounterEntry(EncounterSpawnParams _encounter, int _quantity)
			{
				this.encounter = _encounter;
				this.quantity = _quantity;
			}
		}

		/// <summary>
		/// One point tier. CompareTo orders tiers by point value and places null before any tier.
		/// </summary>
		private class EncounterDBHelper : IComparable<DungeonDirector.EncounterDBHelper>
		{
			public EncounterDBHelper(DungeonDirector.EncounterEntry encounterPrefab)
			{
				this.encounters = new List<DungeonDirector.EncounterEntry>();
				this.pointValue = encounterPrefab.encounter.encounterPointValue;
				this.encounters.Add(encounterPrefab);
			}

			public List<DungeonDirector.EncounterEntry> encounters { get; private set; }

			public int pointValue { get; private set; }

			public int CompareTo(DungeonDirector.EncounterDBHelper other)
			{
				if (other == null)
				{
					return 1;
				}
				return this.pointValue.CompareTo(other.pointValue);
			}
		}

		/// <summary>
		/// Usage of one loot table entry: picks so far, capped at its weight, plus a count for each
		/// chance modifier.
		/// </summary>
		public class TableUsage
		{
			public int usageCount;

			public int[] modifierUsageCounts;
		}

		/// <summary>
		/// Candidate room index with its selection weight for GetRandomRoomIndex.
		/// </summary>
		private struct RoomSelectHelper
		{
			public int index;

			public int weight;
		}
	}
}

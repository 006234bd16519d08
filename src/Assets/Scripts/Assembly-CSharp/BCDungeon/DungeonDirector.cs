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
		private float currentChestProbability;

		private const int MAX_RETRY = 100;

		private Dictionary<string, int> m_roomUsageStats = new Dictionary<string, int>();

		private Dictionary<string, DungeonDirector.TableUsage[]> m_lootTableUsageStats = new Dictionary<string, DungeonDirector.TableUsage[]>();

		private Dictionary<string, int> m_numberOfLootTableResets = new Dictionary<string, int>();

		private Dictionary<ulong, bool[]> m_tagsResultsUsageStats = new Dictionary<ulong, bool[]>();

		private float[] chestTypeProbabilities = new float[DungeonDirector.numLootTypes - 1];

		private float chestTypeProbabilityInterval = 1f / (float)(DungeonDirector.numLootTypes - 1);

		private DirectorAssignmentStats dungeonAssignmentStats { get; set; }

		private DungeonDirector.RoomSelectHelper[] roomSelectHelpers { get; set; }

		public Dungeon activeDungeon { get; private set; }

		private DungeonLayout activeDungeonLayout { get; set; }

		public GameObject dungeonAIPrefab { get; private set; }

		public DungeonDirectorParams directorParams { get; private set; }

		private Dictionary<EEncounterType, List<DungeonDirector.EncounterDBHelper>> requiredEncounterDB { get; set; }

		private Dictionary<EEncounterType, List<DungeonDirector.EncounterDBHelper>> encounterDB { get; set; }

		private float linearDifficultyFactor { get; set; }

		private float encounterVarianceFactor { get; set; }

		private int startingPtValuePerRoom { get; set; }

		private int maxVariancePtValuePerRoom { get; set; }

		private int encounterPointsSpawned { get; set; }

		private int encounterRoomPointsRemainder { get; set; }

		public int dungeonEncounterLevel
		{
			get
			{
				return (this.directorParams == null) ? 1 : this.directorParams.encounterParams.encounterLevel;
			}
		}

		private Dictionary<ELootType, LootTypeParams> lootDB { get; set; }

		private float lootTypeInterpFactor { get; set; }

		private int numChestsSpawned { get; set; }

		public static int numLootTypes
		{
			get
			{
				return Enum.GetValues(typeof(ELootType)).Length - 1;
			}
		}

		private float currentResourceProbability { get; set; }

		private int numResourceNodesSpawned { get; set; }

		private float currentLoreNodeProability { get; set; }

		private int numLoreNodesSpawned { get; set; }

		private int roomAssignmentCount { get; set; }

		private int numShrinesPlaced { get; set; }

		private bool hasSpawnedOptionalStation { get; set; }

		public DungeonDirector()
		{
			this.dungeonAIPrefab = (Resources.Load("Encounters/DungeonAI", typeof(GameObject)) as GameObject);
		}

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

		public int GetRoomUsageCount(string roomName)
		{
			if (this.m_roomUsageStats.ContainsKey(roomName))
			{
				return this.m_roomUsageStats[roomName];
			}
			return 0;
		}

		public int GetMaxPointEncounter(EEncounterType type)
		{
			if (this.encounterDB.ContainsKey(type))
			{
				List<DungeonDirector.EncounterDBHelper> list = this.encounterDB[type];
				return list[list.Count - 1].pointValue;
			}
			return 0;
		}

		public int GetMinPointEncounter(EEncounterType type)
		{
			if (this.encounterDB.ContainsKey(type))
			{
				List<DungeonDirector.EncounterDBHelper> list = this.encounterDB[type];
				return list[0].pointValue;
			}
			return 0;
		}

		public int GetRandomRoomIndex(DungeonRoomParams[] rooms, int minRange, int maxRange)
		{
			int num = maxRange - minRange;
			if (this.roomSelectHelpers == null || this.roomSelectHelpers.Length < num)
			{
				this.roomSelectHelpers = new DungeonDirector.RoomSelectHelper[num];
			}
			int num2 = 0;
			int num3 = 0;
			for (int i = minRange; i < maxRange; i++)
			{
				int roomUsageCount = this.GetRoomUsageCount(rooms[i].roomName);
				if (roomUsageCount > num3)
				{
					num3 = roomUsageCount;
				}
				this.roomSelectHelpers[num2++].weight = -roomUsageCount;
			}
			if (num3 > 0)
			{
				num2 = 0;
				int num4 = 0;
				for (int j = minRange; j < maxRange; j++)
				{
					this.roomSelectHelpers[num2].index = j;
					this.roomSelectHelpers[num2].weight = Mathf.Max(1, this.roomSelectHelpers[num2].weight + num3);
					num4 += this.roomSelectHelpers[num2].weight;
					num2++;
				}
				int num5 = DungeonMaster.Instance.random.Next(0, num4);
				int num6 = num4;
				for (int k = 0; k < num; k++)
				{
					num6 -= this.roomSelectHelpers[k].weight;
					if (num5 >= num6)
					{
						return this.roomSelectHelpers[k].index;
					}
				}
			}
			return DungeonMaster.Instance.random.Next(minRange, maxRange);
		}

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

		public void SetActiveDungeon(Dungeon dungeon)
		{
			this.ClearDungeon();
			this.dungeonAssignmentStats = new DirectorAssignmentStats();
			this.activeDungeon = dungeon;
			this.directorParams = dungeon.m_dungeonDirectorParams;
			this.directorParams.encounterParams.encounterList.Sort();
			this.activeDungeonLayout = dungeon.dungeonLayout;
			this.encounterVarianceFactor = this.directorParams.encounterParams.encounterPercentagePointVariance / 100f;
			this.startingPtValuePerRoom = ((this.activeDungeonLayout.numRoomsGenerated > 1) ? (this.directorParams.encounterParams.totalEncounterPoints / (this.activeDungeonLayout.numRoomsGenerated - ((!this.directorParams.encounterParams.endRoomHasEncounterNodes) ? 2 : 1))) : this.directorParams.encounterParams.totalEncounterPoints);
			this.maxVariancePtValuePerRoom = Mathf.RoundToInt((float)this.directorParams.encounterParams.difficultyAggressiveness * (float)this.directorParams.encounterParams.totalEncounterPoints / (float)this.activeDungeonLayout.criticalPathLength);
			this.linearDifficultyFactor = ((this.activeDungeonLayout.criticalPathLength <= 1) ? ((float)this.maxVariancePtValuePerRoom) : (1f / ((float)this.activeDungeonLayout.criticalPathLength * 0.5f) * (float)this.maxVariancePtValuePerRoom));
			this.lootDB = new Dictionary<ELootType, LootTypeParams>();
			foreach (LootTypeParams lootTypeParams in this.directorParams.lootParams.lootList)
			{
				this.lootDB.Add(lootTypeParams.type, lootTypeParams);
			}
			this.currentChestProbability = this.directorParams.lootParams.chestsPerRoom;
			this.chestTypeProbabilities[0] = 1f;
			for (int i = 1; i < DungeonDirector.numLootTypes - 1; i++)
			{
				this.chestTypeProbabilities[i] = 0f;
			}
			this.lootTypeInterpFactor = 1f / (float)(this.activeDungeonLayout.criticalPathLength - 2);
			this.currentResourceProbability = this.directorParams.resourceSpawningParams.resourceNodesPerRoom;
			this.currentLoreNodeProability = this.directorParams.loreParams.lorePerRoom;
			foreach (EncounterSpawnParams encounter in this.directorParams.encounterParams.encounterList)
			{
				this.AddEncounterToDB(this.encounterDB, encounter, int.MaxValue);
			}
			foreach (DungeonDirectorParams.EncounterParams.RequiredEncounterParams requiredEncounterParams in this.directorParams.encounterParams.requiredEncounterList)
			{
				this.AddEncounterToDB(this.requiredEncounterDB, requiredEncounterParams.encounter, requiredEncounterParams.quantity);
			}
			foreach (KeyValuePair<EEncounterType, List<DungeonDirector.EncounterDBHelper>> keyValuePair in this.encounterDB)
			{
				keyValuePair.Value.Sort();
			}
			foreach (KeyValuePair<EEncounterType, List<DungeonDirector.EncounterDBHelper>> keyValuePair2 in this.requiredEncounterDB)
			{
				keyValuePair2.Value.Sort();
			}
		}

		private DungeonDirector.EncounterDBHelper AddEncounterToDB(Dictionary<EEncounterType, List<DungeonDirector.EncounterDBHelper>> _encounterDB, EncounterSpawnParams encounter, int quantity)
		{
			if (!_encounterDB.ContainsKey(encounter.encounterType))
			{
				_encounterDB.Add(encounter.encounterType, new List<DungeonDirector.EncounterDBHelper>());
			}
			List<DungeonDirector.EncounterDBHelper> list = _encounterDB[encounter.encounterType];
			bool flag = false;
			DungeonDirector.EncounterDBHelper encounterDBHelper = null;
			DungeonDirector.EncounterEntry encounterEntry = new DungeonDirector.EncounterEntry(encounter, quantity);
			encounterEntry.separationInterval = 1f * (float)Mathf.Max(1, this.activeDungeonLayout.numRoomsGenerated - ((!this.directorParams.encounterParams.endRoomHasEncounterNodes) ? 1 : 2)) / (float)quantity;
			encounterEntry.nextUse = encounterEntry.separationInterval;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].pointValue == encounter.encounterPointValue)
				{
					flag = true;
					list[i].encounters.Add(encounterEntry);
					encounterDBHelper = list[i];
					break;
				}
				if (list[i].pointValue > encounter.encounterPointValue)
				{
					flag = true;
					list.Insert(i, new DungeonDirector.EncounterDBHelper(encounterEntry));
					encounterDBHelper = list[i];
					break;
				}
			}
			if (!flag)
			{
				list.Add(new DungeonDirector.EncounterDBHelper(encounterEntry));
				encounterDBHelper = list[list.Count - 1];
			}
			return encounterDBHelper;
		}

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
			this.roomAssignmentCount++;
		}

		private void UpdateLootTypeProbabilities(int roomNum)
		{
			roomNum--;
			roomNum = Mathf.Max(roomNum, 0);
			float num = 1f / (float)(DungeonDirector.numLootTypes - 1);
			float num2 = this.lootTypeInterpFactor * (float)roomNum;
			this.chestTypeProbabilities[0] = 1f - num2;
			for (int i = 1; i < DungeonDirector.numLootTypes - 2; i++)
			{
				this.chestTypeProbabilities[i] = Mathf.Min(num2, num);
				num2 -= num;
				if (num2 <= 0f)
				{
					num2 = 0f;
					break;
				}
			}
			this.chestTypeProbabilities[DungeonDirector.numLootTypes - 2] = num2;
		}

		private ELootType RollLootType()
		{
			float num = (float)DungeonMaster.Instance.random.NextDouble();
			float num2 = 1f;
			for (int i = 1; i < DungeonDirector.numLootTypes; i++)
			{
				num2 -= this.chestTypeProbabilities[i - 1];
				if (num >= num2)
				{
					return (ELootType)i;
				}
			}
			return ELootType.Small;
		}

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

		private void AssignLootForRoom(DungeonLayout.TileData tile, Room room)
		{
			if (!this.directorParams.lootParams.hasLootInStartRoom && tile.distanceFromStartTile == 0)
			{
				return;
			}
			tile.numUnopenedChests = 0;
			GameObject gameObject = room.gameObject;
			LootContainer[] componentsInChildren = gameObject.GetComponentsInChildren<LootContainer>(true);
			List<LootContainer> list = null;
			if (componentsInChildren != null)
			{
				list = new List<LootContainer>(componentsInChildren);
				for (int i = 0; i < list.Count; i++)
				{
					LootContainer lootContainer = list[i];
					bool flag = false;
					if (!lootContainer.gameObject.activeInHierarchy)
					{
						flag = true;
						if (lootContainer.priority == ESpawnPriority.Required && !lootContainer.hasLocallyAssignedLoot)
						{
							RoomOption[] componentsInParent = lootContainer.cachedTransform.GetComponentsInParent<RoomOption>(true);
							RoomExit[] componentsInParent2 = lootContainer.cachedTransform.GetComponentsInParent<RoomExit>(true);
							if (componentsInParent2 != null && componentsInParent2.Length > 0 && componentsInParent2[0].gameObject.activeInHierarchy)
							{
								int childCount = componentsInParent2[0].cachedTransform.childCount;
								if (childCount <= 0)
								{
									flag = false;
								}
								else
								{
									for (int j = 0; j < childCount; j++)
									{
										Transform child = componentsInParent2[0].cachedTransform.GetChild(j);
										if (child.gameObject.activeInHierarchy)
										{
											GameObject gameObject2 = child.gameObject.FindChildByName(lootContainer.gameObject.name, true);
											if (gameObject2 == lootContainer.gameObject)
											{
												flag = false;
												j = childCount;
											}
										}
									}
								}
							}
							if ((componentsInParent2 == null || componentsInParent2.Length == 0 || !flag) && componentsInParent != null && componentsInParent.Length > 0 && componentsInParent[0].gameObject.activeInHierarchy)
							{
								GameObject selectedOption = componentsInParent[0].selectedOption;
								if (selectedOption != null)
								{
									GameObject gameObject3 = selectedOption.gameObject.FindChildByName(lootContainer.gameObject.name, true);
									flag = (gameObject3 != lootContainer.gameObject);
								}
							}
							if ((componentsInParent2 == null || componentsInParent2.Length == 0) && (componentsInParent == null || componentsInParent.Length == 0))
							{
								flag = false;
							}
						}
					}
					else if (lootContainer.priority == ESpawnPriority.Required && lootContainer.hasLocallyAssignedLoot)
					{
						flag = true;
					}
					if (flag)
					{
						int index = list.Count - 1;
						list[i] = list[index];
						list.RemoveAt(index);
						i--;
					}
				}
			}
			if (list == null || list.Count <= 0 || componentsInChildren.Length <= 0)
			{
				return;
			}
			Dictionary<ESpawnPriority, List<LootContainer>> nodeDB = this.GetNodeDB<LootContainer>(list.ToArray());
			int num = 0;
			foreach (KeyValuePair<ESpawnPriority, List<LootContainer>> keyValuePair in nodeDB)
			{
				foreach (LootContainer lootContainer2 in keyValuePair.Value)
				{
					if (lootContainer2.priority == ESpawnPriority.Required)
					{
						num++;
					}
					lootContainer2.SetLoot(null);
					lootContainer2.directorAssignedLoot = false;
					lootContainer2.gameObject.SetActive(false);
				}
			}
			while (this.currentChestProbability > 1f)
			{
				num++;
				this.currentChestProbability -= 1f;
			}
			if (DungeonMaster.Instance.random.NextDouble() <= (double)this.currentChestProbability)
			{
				num++;
				this.currentChestProbability = 0f;
			}
			this.UpdateLootTypeProbabilities(tile.distanceFromStartTile);
			ELootType lootType = this.RollLootType();
			LootTypeParams lootType2 = this.lootDB[lootType];
			ESpawnPriority esp = ESpawnPriority.Required;
			int num2 = 0;
			while (esp >= ESpawnPriority.Optional)
			{
				if (!nodeDB.ContainsKey(esp))
				{
					esp--;
				}
				else
				{
					List<LootContainer> list2 = nodeDB[esp];
					for (int k = 0; k < list2.Count; k++)
					{
						if (list2[k].type == ELootType.Minor)
						{
							this.AssignLootToNode(list2, k, this.lootDB[ELootType.Minor]);
							k--;
						}
					}
					while (num2 < num && list2.Count > 0)
					{
						int num3 = DungeonMaster.Instance.random.Next(0, list2.Count);
						this.AssignLootToNode(list2, num3, lootType2);
						num2++;
						tile.numUnopenedChests++;
					}
					if (list2.Count > 0 && this.activeDungeon != null && this.activeDungeon.canSpawnMimics)
					{
						foreach (LootContainer lootContainer3 in list2)
						{
							if (lootContainer3.canBeMimic && DungeonMaster.Instance.random.NextDouble() <= (double)this.activeDungeon.mimicSpawnProbability)
							{
								Transform cachedTransform = lootContainer3.cachedTransform;
								GameObject prefab = UnityEngine.Object.Instantiate<GameObject>(this.activeDungeon.mimicPrefab, cachedTransform.position, cachedTransform.rotation);
								prefab.transform.SetParent(cachedTransform.parent);
								tile.numUnopenedChests++;
							}
						}
					}
					esp--;
				}
			}
			this.currentChestProbability += (float)(num - num2);
			this.numChestsSpawned += num2;
			int num4 = (int)((float)this.directorParams.lootParams.chestsPerRoom * ((float)tile.distanceFromStartTile + 1f));
			if (this.numChestsSpawned <= num4)
			{
				this.currentChestProbability += this.directorParams.lootParams.chestsPerRoom;
			}
		}

		private void AssignLootToNode(List<LootContainer> nodeList, int idxToAssign, LootTypeParams lootToAssign)
		{
			ELootType type = lootToAssign.type;
			if (lootToAssign.visualPrefab != null)
			{
				nodeList[idxToAssign].visualReplaced = true;
				Transform cachedTransform = nodeList[idxToAssign].cachedTransform;
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(lootToAssign.visualPrefab, cachedTransform.position, cachedTransform.rotation, cachedTransform.parent);
				LootContainer component = gameObject.GetComponent<LootContainer>();
				component.originalLootNode = nodeList[idxToAssign];
				nodeList[idxToAssign] = component;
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

		private bool AssignEncountersForRoom(DungeonLayout.TileData tile, Room room)
		{
			if (room.encountersAssigned)
			{
				return false;
			}
			tile.numActiveNormalEncounters = 0;
			tile.numActiveMinibossEncounters = 0;
			tile.numActiveBossEncounters = 0;
			int roomEncounterPointBudget = this.GetEncounterPointBudgetForRoom(tile) + this.encounterRoomPointsRemainder;
			this.encounterRoomPointsRemainder = 0;
			EncounterNode[] componentsInChildren = room.gameObject.GetComponentsInChildren<EncounterNode>();
			if (componentsInChildren == null)
			{
				return true;
			}
			int nodeCount = componentsInChildren.Length;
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
			if (componentsInChildren.Length <= 0 || this.encounterDB.Count <= 0)
			{
				Debug.Log("Unable to place encounters in: " + room.name + ". Nothing to assign.");
				return true;
			}
			int maxPointEncounter = this.GetMaxPointEncounter();
			int minPointEncounter = this.GetMinPointEncounter();
			int almostMinNormalEncounter = this.GetAlmostMinNormalEncounter();
			float pointsPerNode = 1f * (float)roomEncounterPointBudget / (float)nodeCount;
			float levelScale = 1.25f;
			float inverseLevelScale = 1f / levelScale;
			Dictionary<ESpawnPriority, List<EncounterNode>> nodeDB = this.GetNodeDB<EncounterNode>(componentsInChildren);
			ESpawnPriority esp = ESpawnPriority.Required;
			int nodesProcessed = 0;
			List<DungeonDirector.EncounterDBHelper> normalEncounters = this.encounterDB[EEncounterType.Normal];
			int normalCount = normalEncounters.Count;
			int length = componentsInChildren.Length;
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
					int index = DungeonMaster.Instance.random.Next(0, count);
					EncounterNode node = nodes[index];
					nodes[index] = nodes[count - 1];
					nodes.RemoveAt(count - 1);
					nodesProcessed++;
					if (node.isUsed)
					{
						continue;
					}
					int maxPoints = Mathf.Max(almostMinNormalEncounter, groupPoints - (groupSize - k - 1) * minPointEncounter);
					int minPoints = Mathf.Max(minPointEncounter, Mathf.Min(maxPoints, (groupSize - k - 1) * minPointEncounter));
					int pointValue = DungeonMaster.Instance.random.Next(minPoints, maxPoints);
					int extraLevels = 0;
					int maxExtraLevels = -1;
					foreach (DungeonDirectorParams.EncounterParams.DifficultyEncounterBudget difficultyEncounterBudget in this.directorParams.encounterParams.totalEncounterPointsPerDifficulty)
					{
						if (difficultyEncounterBudget.difficulty == DungeonMaster.Instance.dungeonDifficulty)
						{
							maxExtraLevels = difficultyEncounterBudget.maxExtraEncounterLevels;
							break;
						}
					}
					EncounterSpawnParams encounterSpawnParams = this.RequestEncounterPrefab(node.encounterType, pointValue, ref usageLimits, ref usageCounts);
					if (encounterSpawnParams == null)
					{
						continue;
					}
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
					if ((float)pointValue * Mathf.Pow(levelScale, (float)extraLevels) > levelScale * (float)pointValue)
					{
						extraLevels--;
					}
					float scaleStep = levelScale - 1f;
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
				this.encounterRoomPointsRemainder += Mathf.Max(0, groupPoints);
			}
			room.encountersAssigned = true;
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

		private Dictionary<ESpawnPriority, List<NodeType>> GetNodeDB<NodeType>(NodeType[] nodes) where NodeType : IDirectedNode
		{
			Dictionary<ESpawnPriority, List<NodeType>> dictionary = new Dictionary<ESpawnPriority, List<NodeType>>();
			int num = nodes.Length;
			for (int i = 0; i < num; i++)
			{
				NodeType item = nodes[i];
				if (!dictionary.ContainsKey(item.priority))
				{
					dictionary.Add(item.priority, new List<NodeType>());
				}
				dictionary[item.priority].Add(item);
			}
			return dictionary;
		}

		private int GetMaxPointEncounter()
		{
			int num = 0;
			foreach (KeyValuePair<EEncounterType, List<DungeonDirector.EncounterDBHelper>> keyValuePair in this.encounterDB)
			{
				int maxPointEncounter = this.GetMaxPointEncounter(keyValuePair.Key);
				if (maxPointEncounter > num)
				{
					num = maxPointEncounter;
				}
			}
			return num;
		}

		private int GetMinPointEncounter()
		{
			int num = int.MaxValue;
			foreach (KeyValuePair<EEncounterType, List<DungeonDirector.EncounterDBHelper>> keyValuePair in this.encounterDB)
			{
				int minPointEncounter = this.GetMinPointEncounter(keyValuePair.Key);
				if (minPointEncounter < num)
				{
					num = minPointEncounter;
				}
			}
			return num;
		}

		private int GetAlmostMinNormalEncounter()
		{
			if (this.encounterDB.ContainsKey(EEncounterType.Normal))
			{
				List<DungeonDirector.EncounterDBHelper> list = this.encounterDB[EEncounterType.Normal];
				return (list.Count <= 1) ? list[0].pointValue : list[1].pointValue;
			}
			return this.GetMinPointEncounter();
		}

		private void SpawnEncounter(EncounterNode node, EncounterSpawnParams encounterPrefab, int encounterLevel)
		{
			int groundLayerMask = LayerMask.GetMask(new string[]
			{
				"Ground",
				"Obstacle",
				"VisualObstacle",
				"Default"
			});
			Vector3 vector = node.cachedTransform.position;
			RaycastHit raycastHit;
			if (Physics.Raycast(vector, Vector3.down, out raycastHit, float.PositiveInfinity, groundLayerMask))
			{
				vector = raycastHit.point;
				vector.y += 0.1f;
			}
			node.gameObject.SetActive(true);
			node.isUsed = true;
			node.encounterSpawnParams = UnityEngine.Object.Instantiate<EncounterSpawnParams>(encounterPrefab);
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.dungeonAIPrefab, vector, node.cachedTransform.rotation);
			DungeonAI component = gameObject.GetComponent<DungeonAI>();
			component.SetSpawnParams(node.encounterSpawnParams, encounterLevel);
			component.encounterType = node.encounterType;
			foreach (string fighterId in node.encounterSpawnParams.selectedFighterIDs)
			{
				DungeonDirector.CountSpawned(this.dungeonAssignmentStats.fightersSpawned, fighterId);
			}
			Transform transform = gameObject.transform;
			transform.SetParent(node.cachedTransform);
		}

		private int GetEncounterPointBudgetForRoom(DungeonLayout.TileData tile)
		{
			int num = (int)((float)this.startingPtValuePerRoom + tile.encounterDifficultyFactor * this.linearDifficultyFactor - (float)this.maxVariancePtValuePerRoom);
			if (tile.encounterDifficultyFactor > 0)
			{
				num = Mathf.Max(num, 1);
			}
			return num;
		}

		private EncounterSpawnParams RequestEncounterPrefab(EEncounterType type, int pointValue, ref byte[] usageLimits, ref byte[] usageCounts)
		{
			EncounterSpawnParams result = null;
			if (this.requiredEncounterDB.ContainsKey(type))
			{
				List<DungeonDirector.EncounterDBHelper> list = this.requiredEncounterDB[type];
				this.FindInEncounterList(list, pointValue, true, out result);
			}
			if (result == null && this.encounterDB.ContainsKey(type))
			{
				List<DungeonDirector.EncounterDBHelper> list2 = this.encounterDB[type];
				int num = this.FindInEncounterList(list2, pointValue, false, out result);
				if (type == EEncounterType.Normal && num >= 0)
				{
					bool flag = false;
					while (usageCounts[num] >= usageLimits[num] && num > 0)
					{
						flag = true;
						num--;
					}
					if (flag)
					{
						result = list2[num].encounters[DungeonMaster.Instance.random.Next(0, list2[num].encounters.Count)].encounter;
					}
					usageCounts[num] += 1;
				}
			}
			return result;
		}

		private int FindInEncounterList(List<DungeonDirector.EncounterDBHelper> list, int pointValue, bool limitedUse, out EncounterSpawnParams selectedEncounter)
		{
			DungeonDirector.EncounterDBHelper encounterDBHelper = null;
			int num = int.MaxValue;
			int result = -1;
			for (int i = 0; i < list.Count; i++)
			{
				DungeonDirector.EncounterDBHelper encounterDBHelper2 = list[i];
				int num2 = Mathf.Abs(encounterDBHelper2.pointValue - pointValue);
				if (num2 < num)
				{
					num = num2;
					encounterDBHelper = encounterDBHelper2;
					result = i;
				}
			}
			if (encounterDBHelper == null)
			{
				selectedEncounter = null;
				return -1;
			}
			List<DungeonDirector.EncounterEntry> list2;
			if (limitedUse)
			{
				list2 = new List<DungeonDirector.EncounterEntry>();
				foreach (DungeonDirector.EncounterEntry encounterEntry in encounterDBHelper.encounters)
				{
					if (DungeonMaster.Instance.random.NextDouble() * (double)(encounterEntry.nextUse - (encounterEntry.lastUsed + 1f)) + (double)(encounterEntry.lastUsed + 1f) <= (double)this.roomAssignmentCount)
					{
						list2.Add(encounterEntry);
					}
				}
				if (list2.Count <= 0)
				{
					selectedEncounter = null;
					return -1;
				}
			}
			else
			{
				list2 = encounterDBHelper.encounters;
			}
			DungeonDirector.EncounterEntry encounterEntry2 = list2[DungeonMaster.Instance.random.Next(0, list2.Count)];
			encounterEntry2.lastUsed = encounterEntry2.nextUse;
			encounterEntry2.nextUse += encounterEntry2.separationInterval;
			if (++encounterEntry2.numUsed >= encounterEntry2.quantity)
			{
				encounterDBHelper.encounters.Remove(encounterEntry2);
				if (encounterDBHelper.encounters.Count <= 0)
				{
					list.Remove(encounterDBHelper);
				}
			}
			selectedEncounter = encounterEntry2.encounter;
			return result;
		}

		public void RegisterItemLootTable<RecordType>(RecordSelectionTable<RecordType> selectionTable) where RecordType : BaseRecord<RecordType>
		{
			string text = selectionTable.name;
			if (text.EndsWith("(Clone)"))
			{
				text = text.Substring(0, text.LastIndexOf("(Clone)"));
			}
			bool flag = false;
			if (!this.m_lootTableUsageStats.ContainsKey(text))
			{
				flag = true;
			}
			else
			{
				DungeonDirector.TableUsage[] array = this.m_lootTableUsageStats[text];
				if (array.Length != selectionTable.itemEntries.Length)
				{
					flag = true;
				}
				if (!flag)
				{
					for (int i = 0; i < selectionTable.itemEntries.Length; i++)
					{
						ItemEntry itemEntry = selectionTable.itemEntries[i];
						if (((itemEntry.probability.chanceModifiers != null && itemEntry.probability.chanceModifiers.Length != 0) || (array[i].modifierUsageCounts != null && array[i].modifierUsageCounts.Length > 0)) && (itemEntry.probability.chanceModifiers == null || (array[i].modifierUsageCounts == null && itemEntry.probability.chanceModifiers.Length > 0) || (array[i].modifierUsageCounts != null && array[i].modifierUsageCounts.Length != itemEntry.probability.chanceModifiers.Length)))
						{
							flag = true;
							break;
						}
					}
				}
				if (flag)
				{
					this.m_lootTableUsageStats.Remove(text);
					this.m_numberOfLootTableResets.Remove(text);
				}
			}
			if (flag)
			{
				this.m_lootTableUsageStats.Add(text, this.GetNewTableUsageData<RecordType>(selectionTable));
				this.m_numberOfLootTableResets.Add(text, 0);
			}
		}

		public ReadOnlyCollection<DungeonDirector.TableUsage> GetUsageStats<RecordType>(RecordSelectionTable<RecordType> selectionTable) where RecordType : BaseRecord<RecordType>
		{
			string text = selectionTable.name;
			if (text.EndsWith("(Clone)"))
			{
				text = text.Substring(0, text.LastIndexOf("(Clone)"));
			}
			return new ReadOnlyCollection<DungeonDirector.TableUsage>(this.m_lootTableUsageStats[text]);
		}

		public void RecordLootTableUsage<RecordType>(RecordSelectionTable<RecordType> selectionTable, int idxUsed, int modifierIdxUsed = -1) where RecordType : BaseRecord<RecordType>
		{
			string text = selectionTable.name;
			if (text.EndsWith("(Clone)"))
			{
				text = text.Substring(0, text.LastIndexOf("(Clone)"));
			}
			DungeonDirector.TableUsage[] array = this.m_lootTableUsageStats[text];
			array[idxUsed].usageCount++;
			array[idxUsed].usageCount = Mathf.Min(array[idxUsed].usageCount, selectionTable.itemEntries[idxUsed].probability.weight);
			int num = 0;
			int num2 = array.Length;
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].usageCount == selectionTable.itemEntries[i].probability.weight)
				{
					num++;
				}
			}
			if (modifierIdxUsed >= 0)
			{
				int num3 = 0;
				int num4 = array[idxUsed].modifierUsageCounts.Length;
				array[idxUsed].modifierUsageCounts[modifierIdxUsed]++;
				for (int j = 0; j < num4; j++)
				{
					if (array[idxUsed].modifierUsageCounts[j] == selectionTable.itemEntries[idxUsed].probability.chanceModifiers[j].weight)
					{
						num3++;
					}
				}
				if (num3 == num4)
				{
					array[idxUsed].modifierUsageCounts = new int[num4];
				}
			}
			if (num == num2)
			{
				Dictionary<string, int> numberOfLootTableResets;
				Dictionary<string, int> dictionary = numberOfLootTableResets = this.m_numberOfLootTableResets;
				string key;
				string key2 = key = text;
				int num5 = numberOfLootTableResets[key];
				dictionary[key2] = num5 + 1;
				if (num5 < selectionTable.maxTableResets || selectionTable.maxTableResets < 0)
				{
					for (int k = 0; k < array.Length; k++)
					{
						array[k].usageCount = 0;
					}
				}
			}
		}

		private DungeonDirector.TableUsage[] GetNewTableUsageData<RecordType>(RecordSelectionTable<RecordType> selectionTable) where RecordType : BaseRecord<RecordType>
		{
			DungeonDirector.TableUsage[] array = new DungeonDirector.TableUsage[selectionTable.itemEntries.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = new DungeonDirector.TableUsage();
				int num = selectionTable.itemEntries[i].probability.chanceModifiers.Length;
				array[i].modifierUsageCounts = new int[num];
			}
			return array;
		}

		public void RecordTagsResultUsage(List<string> tags, int numTagResults, int idxUsed)
		{
			if (tags != null && tags.Count > 0 && idxUsed >= 0 && idxUsed < numTagResults)
			{
				tags.Sort();
				string text = string.Empty;
				foreach (string str in tags)
				{
					text += str;
				}
				ulong key = Util.Hash(text);
				if (!this.m_tagsResultsUsageStats.ContainsKey(key))
				{
					this.m_tagsResultsUsageStats.Add(key, new bool[numTagResults]);
				}
				else if (this.m_tagsResultsUsageStats[key].Length != numTagResults)
				{
					this.m_tagsResultsUsageStats[key] = new bool[numTagResults];
				}
				this.m_tagsResultsUsageStats[key][idxUsed] = true;
				int num = 0;
				for (int i = 0; i < this.m_tagsResultsUsageStats[key].Length; i++)
				{
					num += ((!this.m_tagsResultsUsageStats[key][i]) ? 0 : 1);
				}
				if (num == this.m_tagsResultsUsageStats[key].Length)
				{
					this.m_tagsResultsUsageStats[key] = new bool[numTagResults];
				}
			}
		}

		public ReadOnlyCollection<bool> GetRecordTagsResultUsage(List<string> tags)
		{
			if (tags != null && tags.Count > 0)
			{
				tags.Sort();
				string text = string.Empty;
				foreach (string str in tags)
				{
					text += str;
				}
				ulong key = Util.Hash(text);
				if (this.m_tagsResultsUsageStats.ContainsKey(key))
				{
					return new ReadOnlyCollection<bool>(this.m_tagsResultsUsageStats[key]);
				}
			}
			return null;
		}

		public void ClearTagsResultUsage(List<string> tags)
		{
			if (tags != null && tags.Count > 0)
			{
				tags.Sort();
				string text = string.Empty;
				foreach (string str in tags)
				{
					text += str;
				}
				ulong key = Util.Hash(text);
				if (this.m_tagsResultsUsageStats.ContainsKey(key))
				{
					this.m_tagsResultsUsageStats.Remove(key);
				}
			}
		}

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
				List<ResourceNode> value = keyValuePair.Value;
				for (int i = 0; i < value.Count; i++)
				{
					bool flag = false;
					foreach (ItemEntry itemEntry in this.directorParams.resourceSpawningParams.resourceSpawnTable.itemEntries)
					{
						if (value[i].CanSpawnTags(itemEntry.tags))
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						value[i] = value[value.Count - 1];
						value.RemoveAt(value.Count - 1);
						i--;
					}
				}
			}
			int num = 0;
			while (this.currentResourceProbability > 1f)
			{
				num++;
				this.currentResourceProbability -= 1f;
			}
			if (DungeonMaster.Instance.random.NextDouble() <= (double)this.currentResourceProbability)
			{
				num++;
				this.currentResourceProbability = 0f;
			}
			int num2 = 0;
			ESpawnPriority espawnPriority = ESpawnPriority.Required;
			while (espawnPriority >= ESpawnPriority.Optional)
			{
				if (!nodeDB.ContainsKey(espawnPriority))
				{
					espawnPriority--;
				}
				else
				{
					List<ResourceNode> list = nodeDB[espawnPriority];
					int num3 = 0;
					while (num2 < num && list.Count > 0)
					{
						int num4 = DungeonMaster.Instance.random.Next(0, list.Count);
						ResourceNode resourceNode = list[num4];
						resourceNode.gameObject.SetActive(true);
						if (resourceNode.AssignSelection(this.directorParams.resourceSpawningParams.resourceSpawnTable, null))
						{
							num3 = 0;
							if (espawnPriority != ESpawnPriority.Required)
							{
								num2++;
							}
							tile.numUnclaimedResources++;
							DungeonDirector.CountSpawned(this.dungeonAssignmentStats.resourceRecordsSpawned, resourceNode.selectionTable.record);
							list[num4] = list[list.Count - 1];
							list.RemoveAt(list.Count - 1);
						}
						else if (++num3 >= DungeonDirector.MAX_RETRY)
						{
							list[num4] = list[list.Count - 1];
							list.RemoveAt(list.Count - 1);
							num3 = 0;
						}
					}
					espawnPriority--;
				}
			}
			this.currentResourceProbability += (float)(num - num2);
			this.numResourceNodesSpawned += num2;
			int num5 = (int)(this.directorParams.resourceSpawningParams.resourceNodesPerRoom * ((float)tile.distanceFromStartTile + 1f));
			if (this.numResourceNodesSpawned <= num5)
			{
				this.currentResourceProbability += this.directorParams.resourceSpawningParams.resourceNodesPerRoom;
			}
		}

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
			List<LoreNode> list = new List<LoreNode>(componentsInChildren);
			for (int i = 0; i < list.Count; i++)
			{
				LoreNode loreNode = list[i];
				bool flag = false;
				if (!loreNode.gameObject.activeInHierarchy)
				{
					flag = true;
					if (loreNode.priority == ESpawnPriority.Required)
					{
						RoomOption[] componentsInParent = loreNode.cachedTransform.GetComponentsInParent<RoomOption>(true);
						RoomExit[] componentsInParent2 = loreNode.cachedTransform.GetComponentsInParent<RoomExit>(true);
						if (componentsInParent2 != null && componentsInParent2.Length > 0 && componentsInParent2[0].gameObject.activeInHierarchy)
						{
							int childCount = componentsInParent2[0].cachedTransform.childCount;
							if (childCount <= 0)
							{
								flag = false;
							}
							else
							{
								for (int j = 0; j < childCount; j++)
								{
									Transform child = componentsInParent2[0].cachedTransform.GetChild(j);
									if (child.gameObject.activeInHierarchy)
									{
										GameObject gameObject2 = child.gameObject.FindChildByName(loreNode.gameObject.name, true);
										if (gameObject2 == loreNode.gameObject)
										{
											flag = false;
										}
									}
								}
							}
						}
						if (flag && componentsInParent != null && componentsInParent.Length > 0 && componentsInParent[0].gameObject.activeInHierarchy)
						{
							GameObject selectedOption = componentsInParent[0].selectedOption;
							if (selectedOption != null)
							{
								GameObject gameObject3 = selectedOption.gameObject.FindChildByName(loreNode.gameObject.name, true);
								flag = (gameObject3 != loreNode.gameObject);
							}
						}
						if ((componentsInParent2 == null || componentsInParent2.Length == 0) && (componentsInParent == null || componentsInParent.Length == 0))
						{
							flag = false;
						}
					}
				}
				if (flag)
				{
					int index = list.Count - 1;
					list[i] = list[index];
					list.RemoveAt(index);
					i--;
				}
			}
			if (list.Count <= 0)
			{
				return;
			}
			RecordSelectionTable<LoreRecord> loreTable = this.directorParams.loreParams.loreTable.GetComponent<RecordSelectionTable<LoreRecord>>();
			Dictionary<ESpawnPriority, List<LoreNode>> nodeDB = this.GetNodeDB<LoreNode>(list.ToArray());
			int num = 0;
			foreach (KeyValuePair<ESpawnPriority, List<LoreNode>> keyValuePair in nodeDB)
			{
				List<LoreNode> value = keyValuePair.Value;
				for (int k = 0; k < value.Count; k++)
				{
					bool flag2 = false;
					foreach (ItemEntry itemEntry in loreTable.itemEntries)
					{
						if ((!itemEntry.itemId.Blank() && value[k].CanSpawnTags(BaseRecord<LoreRecord>.Find(itemEntry.itemId).tags)) || value[k].CanSpawnTags(itemEntry.tags))
						{
							flag2 = true;
							break;
						}
					}
					if (!flag2)
					{
						value[k] = value[value.Count - 1];
						value.RemoveAt(value.Count - 1);
						k--;
					}
					else if (value[k].priority == ESpawnPriority.Required)
					{
						num++;
					}
				}
			}
			int num2 = num;
			while (this.currentLoreNodeProability > 1f)
			{
				num2++;
				this.currentLoreNodeProability -= 1f;
			}
			if (DungeonMaster.Instance.random.NextDouble() <= (double)this.currentLoreNodeProability)
			{
				num2++;
				this.currentLoreNodeProability = 0f;
			}
			int k2 = 0;
			ESpawnPriority espawnPriority = ESpawnPriority.Required;
			while (espawnPriority >= ESpawnPriority.Optional)
			{
				if (!nodeDB.ContainsKey(espawnPriority))
				{
					espawnPriority--;
				}
				else
				{
					List<LoreNode> list2 = nodeDB[espawnPriority];
					int num3 = 0;
					while (k2 < num2 && list2.Count > 0)
					{
						int num4 = DungeonMaster.Instance.random.Next(0, list2.Count);
						LoreNode loreNode2 = list2[num4];
						loreNode2.gameObject.SetActive(true);
						if (loreNode2.AssignSelection(loreTable, null))
						{
							num3 = 0;
							k2++;
							tile.numUnclaimedLore++;
							list2[num4] = list2[list2.Count - 1];
							list2.RemoveAt(list2.Count - 1);
						}
						else if (++num3 >= DungeonDirector.MAX_RETRY)
						{
							list2[num4] = list2[list2.Count - 1];
							list2.RemoveAt(list2.Count - 1);
							num3 = 0;
						}
					}
					espawnPriority--;
				}
			}
			this.currentLoreNodeProability += (float)(num2 - k2);
			this.numLoreNodesSpawned += k2;
			int num5 = (int)(this.directorParams.loreParams.lorePerRoom * ((float)tile.distanceFromStartTile + 1f));
			if (this.numLoreNodesSpawned <= num5)
			{
				this.currentLoreNodeProability += this.directorParams.loreParams.lorePerRoom;
			}
		}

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
					ResourceSpawnTable component = gameObject.GetComponent<ResourceSpawnTable>();
					component.Select();
					unusedCraftingStationNode.craftingStationRecordId = component.record.id;
					this.hasSpawnedOptionalStation = true;
					tile.hasCraftingStation = true;
				}
			}
		}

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
								DungeonObjectiveIndicator[] componentsInChildren2 = gameObject.GetComponentsInChildren<DungeonObjectiveIndicator>();
								foreach (DungeonObjectiveIndicator dungeonObjectiveIndicator in componentsInChildren2)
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
									Portal componentInChildren = gameObject.GetComponentInChildren<Portal>();
									componentInChildren.occupiedRoom = room;
									if (componentInChildren.portalTargetType == Portal.EPortalTarget.Selection)
									{
										componentInChildren.isUsable = false;
										tile.hasSelectionPortals = true;
									}
									else if ((componentInChildren.portalTargetType & Portal.EPortalTarget.Unstable) == Portal.EPortalTarget.Unstable)
									{
										tile.hasUnstablePortals = true;
										tile.hasActiveUnstablePortals = true;
									}
									else if (componentInChildren.portalTargetType == Portal.EPortalTarget.Linked)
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
			tile.hasCellar = (componentInChildren != null);
		}

		public void RecordRoomObjectives(DungeonLayout.TileData tile, Room room)
		{
			DungeonObjectiveIndicator[] componentsInChildren = room.GetComponentsInChildren<DungeonObjectiveIndicator>();
			foreach (DungeonObjectiveIndicator dungeonObjectiveIndicator in componentsInChildren)
			{
				tile.AddDungeonObjective(dungeonObjectiveIndicator.objectiveId);
			}
		}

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
			tile.hasFishing = (componentsInChildren.Length > 0);
		}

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

		private static void CountSpawned<T>(Dictionary<T, int> counts, T key)
		{
			int count;
			counts.TryGetValue(key, out count);
			counts[key] = count + 1;
		}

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

		public void Read(SaveFileReader sfr)
		{
			this.m_roomUsageStats = new Dictionary<string, int>();
			int num = sfr.ReadInt();
			for (int i = 0; i < num; i++)
			{
				string text = sfr.ReadString();
				int value = sfr.ReadInt();
				this.m_roomUsageStats.Add(text, value);
			}
			this.m_lootTableUsageStats = new Dictionary<string, DungeonDirector.TableUsage[]>();
			int num2 = sfr.ReadInt();
			for (int j = 0; j < num2; j++)
			{
				string key = sfr.ReadString();
				int num3 = sfr.ReadInt();
				DungeonDirector.TableUsage[] array = new DungeonDirector.TableUsage[num3];
				for (int k = 0; k < num3; k++)
				{
					array[k] = new DungeonDirector.TableUsage();
					array[k].usageCount = sfr.ReadInt();
					int num4 = sfr.ReadInt();
					if (num4 > 0)
					{
						array[k].modifierUsageCounts = new int[num4];
						for (int l = 0; l < num4; l++)
						{
							array[k].modifierUsageCounts[l] = sfr.ReadInt();
						}
					}
				}
				this.m_lootTableUsageStats.Add(key, array);
			}
			this.m_numberOfLootTableResets = new Dictionary<string, int>();
			int num5 = sfr.ReadInt();
			for (int m = 0; m < num5; m++)
			{
				string key2 = sfr.ReadString();
				int value2 = sfr.ReadInt();
				this.m_numberOfLootTableResets.Add(key2, value2);
			}
			if (sfr.version >= 69)
			{
				this.m_tagsResultsUsageStats = new Dictionary<ulong, bool[]>();
				int num6 = sfr.ReadInt();
				for (int n = 0; n < num6; n++)
				{
					ulong num7 = sfr.ReadULong();
					int num8 = sfr.ReadInt();
					bool[] array2 = new bool[num8];
					for (int num9 = 0; num9 < num8; num9++)
					{
						array2[num9] = sfr.ReadBool();
					}
					this.m_tagsResultsUsageStats.Add(num7, array2);
				}
			}
		}

		public void Reset()
		{
			this.m_lootTableUsageStats = new Dictionary<string, DungeonDirector.TableUsage[]>();
			this.m_roomUsageStats = new Dictionary<string, int>();
			this.m_numberOfLootTableResets = new Dictionary<string, int>();
			this.m_tagsResultsUsageStats = new Dictionary<ulong, bool[]>();
		}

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

		public class TableUsage
		{
			public int usageCount;

			public int[] modifierUsageCounts;
		}

		private struct RoomSelectHelper
		{
			public int index;

			public int weight;
		}
	}
}

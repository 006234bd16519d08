/*
 * Holds the inspector-edited tuning data for building a dungeon: encounter budgets per difficulty,
 * loot, lore, resource, crafting, shrine and fishing settings, mostly plain fields. ShrineParams
 * is the part with behavior, and it picks the shrines for a dungeon. GenerateShrineCount must run
 * first. It resets the shared selection state, adds required shrines, then objective and
 * debug-forced shrines, then weighted random picks. For each pick it marks, as one bit in a
 * per-size array, which critical-path rooms may hold it. GetNextShrineAssignment then turns
 * indices stored on a room tile back into entries of that selection list.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using BC;

namespace BCDungeon {
	
	[System.Serializable]
	public class LootTypeParams {
		public GameObject visualPrefab;
		public ELootType type;
		public ItemLoot loot;
		public int baseGoldValue = 1;
		
		/// <summary>
		/// Only the type is set here, so prefab and loot stay null and baseGoldValue keeps its
		/// default of 1.
		/// </summary>
		public LootTypeParams(ELootType _type ) 
		{
			type = _type;
		}
	}
	
	[System.Serializable]
	public class PreloadEncounterParams {
		public string heroIdPresent;
		public EncounterSpawnParams encounter;	
	}
	
	[System.Serializable]
	public class DungeonDirectorParams {

		public EncounterParams encounterParams = new EncounterParams();
		public LootParms lootParams = new LootParms();
		public LoreParams loreParams = new LoreParams();
		public ResourceSpawningParams resourceSpawningParams = new ResourceSpawningParams();
		public CraftingStationParams craftingStationParams = new CraftingStationParams();
		public ShrineParams shrineParams = new ShrineParams();
		public FishingParams fishingParams = new FishingParams();
		
		[System.Serializable]
		public class EncounterParams {
			public List<RequiredEncounterParams> requiredEncounterList = new List<RequiredEncounterParams>();
			public PreloadedBossParams preloadedBossEncounterParams = new PreloadedBossParams();
			public List<EncounterSpawnParams> encounterList = new List<EncounterSpawnParams>();
			public int minEncounterPoints;
			
			[SerializeField]
			public DifficultyEncounterBudget[] totalEncounterPointsPerDifficulty = new DifficultyEncounterBudget[]{
				new DifficultyEncounterBudget(DungeonDifficulty.Difficulty1),
				new DifficultyEncounterBudget(DungeonDifficulty.Difficulty2),
				new DifficultyEncounterBudget(DungeonDifficulty.Difficulty3)
			};
			
			/// <summary>
			/// Returns the budget of the first entry whose difficulty matches DungeonMaster's
			/// current dungeonDifficulty. If no entry matches, or the array is empty, the budget is
			/// 0.
			/// </summary>
			public int totalEncounterPoints
			{
				get {
					foreach(DifficultyEncounterBudget currDiff in totalEncounterPointsPerDifficulty)
					{
						if(currDiff.difficulty == DungeonMaster.Instance.dungeonDifficulty)
							return currDiff.totalEncounterPoints;
					}
					return 0;
				}
			}
			
			[System.Serializable]
			public class RequiredEncounterParams
			{
				public EncounterSpawnParams encounter;
				public int quantity;
				
			}
			
			[System.Serializable]
			public class DifficultyEncounterBudget {
				public DungeonDifficulty difficulty;
				public int totalEncounterPoints;

				[Tooltip("How many additional levels from the dungeon setting encounters can spawn at. -1 denotes no limit.")]
				public int maxExtraEncounterLevels = 2;

				public DifficultyEncounterBudget(DungeonDifficulty _difficulty)
				{
					difficulty = _difficulty;
				}
			}
			
			[System.Serializable]
			public class PreloadedBossParams
			{		
				[Tooltip("Preload these encounter if the specified hero ID exists. Sets encounters in dungeon boss spawn list. If blank ID, will always load.")]
				public List<PreloadEncounterParams> conditionalPreloadedBossEncounters = new List<PreloadEncounterParams>();

				[Tooltip("If value is <= 0, use the dungeon specified encounter level.")]
				public DifficultyLevel[] encounterLevelPerDifficulty = new DifficultyLevel[]{
					new DifficultyLevel(DungeonDifficulty.Difficulty1,0),
					new DifficultyLevel(DungeonDifficulty.Difficulty2,0),
					new DifficultyLevel(DungeonDifficulty.Difficulty3,0)
				};
			}
			
			[Tooltip("The difficulty slope. 0.0 is flat difficulty. 1.0 is 0 to 2x average. Negative is reverse difficulty.")]
			public float difficultyAggressiveness = 1.0f;		
			
			[Tooltip("Percentage from [0, 100] allowed variance from point average per encounter in a room.")]
			public int encounterPercentagePointVariance = 10;			
			
			public int maxEncounterPoints = int.MaxValue;
			public int encounterLevel= 1;
			public bool endRoomHasEncounterNodes = true;
		}
		
		[System.Serializable]
		public class LootParms {
			public float chestsPerRoom = 1.0f;
			/// <summary>
			/// Defaults to one entry for each listed loot type, each built with only its type set.
			/// </summary>
			public LootTypeParams[] lootList = new LootTypeParams[] {
				new LootTypeParams(ELootType.Small),
				new LootTypeParams(ELootType.Medium),
				new LootTypeParams(ELootType.Large),
				new LootTypeParams(ELootType.Minor),			
			};
			public bool hasLootInStartRoom;
		}
		
		[System.Serializable]
		public class LoreParams {
			public float lorePerRoom = 1.0f;
			public GameObject loreTable;
		}
		
		[System.Serializable]
		public class ResourceSpawningParams {
			public float resourceNodesPerRoom = 1.0f;
			public ResourceSpawnTable resourceSpawnTable;
		}
		
		[System.Serializable]
		public class CraftingStationParams {
			public int minPercentDistToSpawnCraftingStation;
			public ResourceSpawnTable craftingStationRandomSpawnTable;
			public float randomCraftinStationProbability;
		}
		
		[System.Serializable]
		public class ShrineParams {
						
			[System.Serializable]
			public class ShrineCount {
				public int count;
				public int weight;
			}						
			
			/// <summary>
			/// Counts how often each source definition has been picked during the current
			/// GenerateShrineCount run, and GetRandomShrine compares this against maxUses to drop
			/// exhausted entries. It is replaced at the start of every run.
			/// </summary>
			private Dictionary<ShrineDefinition, int> shrineSelectionCount = new Dictionary<ShrineDefinition, int>();

			/// <summary>
			/// Result of a shrine run, made of three structures that share one index: entry i of
			/// shrineSelections, entry i of selectionRoomEligibilityCounts, and bit i in every flag
			/// array. assignmentFlagsPerSize holds one int per critical-path room for each shrine
			/// size, and the set bits in that int mark the selections allowed in that room.
			/// </summary>
			public class ShrineSelectionsInfo
			{
				public List<ShrineDefinition> shrineSelections = new List<ShrineDefinition>();
				public List<int> selectionRoomEligibilityCounts = new List<int>();
				public Dictionary<EShrineSize, int[]> assignmentFlagsPerSize = new Dictionary<EShrineSize, int[]>();
			}
			/// <summary>
			/// Stays null until GenerateShrineCount runs, and until then both count properties
			/// report 0.
			/// </summary>
			private ShrineSelectionsInfo selectionsInfo
			{
				get;
				set;
			}
			
			/// <summary>
			/// Counts every selection made in the last run, companion entries included.
			/// </summary>
			public int numUnassignedShrineSelections
			{
				get
				{
					return selectionsInfo != null ? selectionsInfo.shrineSelections.Count : 0;
				}
			}
			
			/// <summary>
			/// Same count as numUnassignedShrineSelections; GenerateShrineCount returns this value.
			/// </summary>
			public int numShrinesToPlace
			{
				get
				{
					return selectionsInfo != null ? selectionsInfo.shrineSelections.Count : 0;
				}
			}
					
			/// <summary>
			/// Removes the last index from the tile's shrineIndicesToAssign and returns that entry
			/// of shrineSelections. A tile holding [0, 3] yields selection 3, then 0, then null.
			/// The tile list is changed in place. GenerateShrineCount must have run first, because
			/// selectionsInfo is only set there.
			/// </summary>
			public ShrineDefinition GetNextShrineAssignment(DungeonLayout.TileData roomTile)
			{												
				int numPossibilities = roomTile.shrineIndicesToAssign.Count;
				if(numPossibilities > 0)
				{
					ShrineDefinition retVal = selectionsInfo.shrineSelections[roomTile.shrineIndicesToAssign[numPossibilities - 1]];
					roomTile.shrineIndicesToAssign.RemoveAt(numPossibilities - 1);
					return retVal;																																			
				}
				
				return null;
			}
			
			/// <summary>
			/// Builds a fresh selection for a critical path of dungeonCriticalLength rooms, writes
			/// it to _selectionsInfo and returns how many shrines it holds. Required shrines take
			/// nothing from the random budget. Debug-forced and awaiting-objective shrines each
			/// take one plus their companion count, and whatever budget remains is filled by
			/// weighted draws.
			/// </summary>
			public int GenerateShrineCount(out ShrineSelectionsInfo _selectionsInfo, int dungeonCriticalLength)
			{		
				shrineSelectionCount = new Dictionary<ShrineDefinition, int>();
				selectionsInfo = new ShrineSelectionsInfo();
				
				// Casts the loop index to EShrineSize, so it relies on the enum values running 0
				// to n-1. Each size gets its own array with one int per room.
				for(int i = 0; i < System.Enum.GetValues(typeof(EShrineSize)).Length; ++i)
				{
					selectionsInfo.assignmentFlagsPerSize.Add((EShrineSize)i, new int[dungeonCriticalLength]);
				}
				
				foreach(ShrineDefinition shrineDef in requiredShrineList)
				{													
					AddShrineDefinitionToSelectionList(selectionsInfo, shrineSelectionCount, shrineDef, dungeonCriticalLength);
				}
				
				//get the random count
				int numRandomShrines = GetRandomShrineCount();
								
				//filter out the bad ones
				List<ShrineDefinition> validShrineList = new List<ShrineDefinition>();
				foreach(ShrineDefinition shrineDef in randomShrineList)
				{
					// Once the random budget is spent the scan stops, so later list entries are
					// neither forced in nor offered to the weighted draw.
					if(numRandomShrines <= 0)
						break;
					
					bool addToValidList = true;
					
					//check to see if we have a shrine we want to force spawn (debug)
					if(!MyExtensionMethods.Blank(Singleton<GlobalVars>.Instance.forceSpawnDungeonShrine) && shrineDef.prefab.name.ToLower() == Singleton<GlobalVars>.Instance.forceSpawnDungeonShrine.ToLower())
					{
						// A debug-forced shrine skips the weighted draw and is kept out of
						// validShrineList.
						addToValidList = false;
						if(AddShrineDefinitionToSelectionList(selectionsInfo, shrineSelectionCount, shrineDef, dungeonCriticalLength))
						{
							--numRandomShrines;
							// Companions are added together with their parent, so they also come
							// out of the budget. With a budget of 2 and one companion, the budget
							// drops from 2 to 0.
							numRandomShrines -= shrineDef.companionShrines.Count;
						}						
					}
					//check if this shrine is tied to an objective
					else if(!MyExtensionMethods.Blank(shrineDef.objectiveID))
					{
						ObjectiveRecord.State state = Singleton<GameState>.Instance.GetObjectiveState(shrineDef.objectiveID);
						// An objective shrine is forced in only while its objective awaits
						// completion. In any other state it stays a normal candidate, and
						// AddShrineDefinitionToSelectionList still rejects it when the objective
						// is Complete or Active.
						if(state == ObjectiveRecord.State.AwaitingCompletion)
						{
							addToValidList = false;
							if(AddShrineDefinitionToSelectionList(selectionsInfo, shrineSelectionCount, shrineDef, dungeonCriticalLength))
							{
								--numRandomShrines;
								numRandomShrines -= shrineDef.companionShrines.Count;
							}
						}
					}
					
					if(addToValidList)
					{
						validShrineList.Add(shrineDef);
					}
				}
				
									
				//figure out the shrine placement randomly
				for(int i = 0; i < numRandomShrines; ++i)
				{
					// GetRandomShrine removes used-up entries from this list, so the list can
					// empty before the budget is spent.
					if(validShrineList.Count <= 0)
						break;
					
					ShrineDefinition randomDef = GetRandomShrine(validShrineList);																								
					
					// A null pick can happen when the target fell in the band of an entry that was
					// just removed as used up. The slot is then retried with the shorter list, and
					// the Count check above ends the loop if the list empties.
					if(randomDef != null)
						AddShrineDefinitionToSelectionList(selectionsInfo, shrineSelectionCount, randomDef, dungeonCriticalLength);
					else
						--i;
				}
				
				_selectionsInfo = selectionsInfo;
				
				return numShrinesToPlace;
			}
			
			/// <summary>
			/// Weighted pick over shrinelist, where each entry owns a band of targets and the first
			/// entry owns the highest band. With weights 5, 3 and 2 the total is 10, and currTotal
			/// falls to 5, 2 and 0 during the walk. So targets 5 to 9 pick the first entry, 2 to 4
			/// the second, and 0 to 1 the third. Entries whose pick count has reached maxUses are
			/// removed from the caller's list during the walk.
			/// </summary>
			private ShrineDefinition GetRandomShrine(List<ShrineDefinition> shrinelist)
			{
				//generate the random shrine we will assign
				int totalWeight = 0;
				foreach(ShrineDefinition shrineDef in shrinelist)
				{
					totalWeight += shrineDef.weight;
				}
												
				int target = DungeonMaster.Instance.random.Next(0, totalWeight);						
				int currTotal = totalWeight;
							
				//now find the element associated to our target value
				for(int i = 0; i < shrinelist.Count; ++i)
				{
					ShrineDefinition validDef = shrinelist[i];
					currTotal -= validDef.weight;							
					
					// A definition not yet picked in this run always has uses left.
					bool usesLeft = shrineSelectionCount.ContainsKey(validDef) ? shrineSelectionCount[validDef] < validDef.maxUses : true;
					
					//check if this shrine has any 'usesLeft'. If it doesn't, remove it from the selection list so we don't keep selecting it
					if(!usesLeft)
					{
						shrinelist.RemoveAt(i);
						--i;	//we should check the new element at i for validity next
					}
					else if(target >= currTotal)	//ignore used up shrines
					{
						return validDef; 
					}
				}	
				
				return null;
			}
			
			/// <summary>
			/// Appends copies of shrineDef and then each of its companions to selectionsInfo,
			/// unless the definition's objective is Complete or Active, and returns whether it did.
			/// Before each append it adds a 0 to selectionRoomEligibilityCounts, giving
			/// SetFlagsFromShrineDefinition a slot to write. The index passed is the selection
			/// count before the add, which keeps the three structures aligned. Only the parent is
			/// counted in shrineSelectionCount, and a null dictionary skips the counting.
			/// </summary>
			public static bool AddShrineDefinitionToSelectionList(ShrineSelectionsInfo selectionsInfo, Dictionary<ShrineDefinition, int> shrineSelectionCount, ShrineDefinition shrineDef, int dungeonLength)
			{
				Dictionary<EShrineSize, int[]> localAssignmentFlagsPerSize = selectionsInfo.assignmentFlagsPerSize;
				
				bool foundShrine = true;
				if(!MyExtensionMethods.Blank(shrineDef.objectiveID))
				{
					ObjectiveRecord.State state = Singleton<GameState>.Instance.GetObjectiveState(shrineDef.objectiveID);
					if(state == ObjectiveRecord.State.Complete || state == ObjectiveRecord.State.Active)
					{
						foundShrine = false;
					}
				}												
				
				if(foundShrine)
				{
					selectionsInfo.selectionRoomEligibilityCounts.Add(0);
					SetFlagsFromShrineDefinition(selectionsInfo, localAssignmentFlagsPerSize, shrineDef, dungeonLength, selectionsInfo.shrineSelections.Count);														
					
					selectionsInfo.shrineSelections.Add(new ShrineDefinition(shrineDef));
					
					// Companions get no objective check of their own; they are added whenever
					// their parent is.
					foreach(CompanionShrineParams companion in shrineDef.companionShrines)
					{
						selectionsInfo.selectionRoomEligibilityCounts.Add(0);
						SetFlagsFromShrineDefinition(selectionsInfo, localAssignmentFlagsPerSize, new ShrineDefinition(companion), dungeonLength, selectionsInfo.shrineSelections.Count);
						selectionsInfo.shrineSelections.Add(new ShrineDefinition(companion));
					}
					
					if(shrineSelectionCount != null)
					{
						if(!shrineSelectionCount.ContainsKey(shrineDef))
						{
							shrineSelectionCount.Add(shrineDef, 1);
						}
						else
						{
							++shrineSelectionCount[shrineDef];
						}
					}
				}
								
				return foundShrine;			
			}
			
			/// <summary>
			/// Maps the definition's percentage range onto room indices along the critical path,
			/// then sets bit shrineDefEntryNumber in those rooms of the array for its size. Example
			/// with dungeonLength 11, min 20 and max 60: minRoom = round(0.2 * 10) = 2, maxRoom =
			/// round(0.6 * 10) = 6, and for entry 3 the value 8 is ORed into rooms 2 to 6.
			/// Percentages must stay within 0 to 100 so the indices stay inside the array.
			/// </summary>
			private static void SetFlagsFromShrineDefinition(ShrineSelectionsInfo selectionsInfo, Dictionary<EShrineSize, int[]> assignmentFlagsPerSize, ShrineDefinition shrineDef, int dungeonLength, int shrineDefEntryNumber)
			{
				int minRoom = Mathf.RoundToInt(shrineDef.minPercentageOfCriticalPath * 0.01f * (dungeonLength - 1));
				int maxRoom = Mathf.RoundToInt(shrineDef.maxPercentageOfCriticalPath * 0.01f * (dungeonLength - 1));
				
				int flags = 1 << shrineDefEntryNumber;											
				
				int[] intArray = assignmentFlagsPerSize[shrineDef.size];
				
				//set the flags for all the entries in the critical path where it is allowed to be placed
				for(int i = minRoom; i <= maxRoom; ++i)
				{
					intArray[i] |= flags;
				}
				
				// Stores maxRoom - minRoom in the slot the caller reserved, which is 4 in the
				// example above.
				selectionsInfo.selectionRoomEligibilityCounts[shrineDefEntryNumber] = maxRoom - minRoom;		
			}
			
			/// <summary>
			/// Weighted pick of how many random shrines to place, walked the same way as
			/// GetRandomShrine. With entries (count 0, weight 1) and (count 2, weight 3) the total
			/// is 4, so target 3 gives 0 and targets 0 to 2 give 2. A null array yields 0.
			/// </summary>
			private int GetRandomShrineCount()
			{
				int retVal = 0;
				if(randomShrineCountParams == null)
					retVal = 0;
				else
				{
					int totalWeight = 0;
		      		foreach(ShrineCount shrineCount in randomShrineCountParams)
						totalWeight += shrineCount.weight;
		
					int target = DungeonMaster.Instance.random.Next(0, totalWeight);
					int currTotal = totalWeight;
					foreach(ShrineCount shrineCount in randomShrineCountParams)
					{
						currTotal -= shrineCount.weight;
						if(target >= currTotal)
						{
							retVal = shrineCount.count;
							break;
						}
					}
				}
		        
				return retVal;
			}
			
			/// <summary>
			/// Returns the first definition whose prefab is the same object as the given one, or
			/// null if there is none.
			/// </summary>
			private ShrineDefinition FindInList(List<ShrineDefinition> defList, GameObject prefab)
			{
				foreach(ShrineDefinition shrineDef in defList)
				{									
					if(shrineDef.prefab == prefab)
						return shrineDef;
				}
				
				return null;
			}
					
			/// <summary>
			/// Shrine picked together with its parent ShrineDefinition but placed under its own
			/// size and critical-path range. It has no weight or use limit of its own.
			/// </summary>
			[System.Serializable]
			public class CompanionShrineParams
			{
				public GameObject prefab;
                public string objectiveID;
				public EShrineSize size;
				public EShrineType type;
				public int minPercentageOfCriticalPath;
				public int maxPercentageOfCriticalPath = 100;
			}
			
			public enum EShrineSize
			{
				Large,
				Small	
			}						
			
			/// <summary>
			/// Candidate shrine. weight feeds the weighted draw and maxUses caps how often one run
			/// picks it. The two percentages bound where along the critical path it may go, where 0
			/// is the first room and 100 the last.
			/// </summary>
			[System.Serializable]
			public class ShrineDefinition
			{
				public GameObject prefab;
                public string objectiveID;
				public EShrineSize size;
				public EShrineType type;
				public int weight;
				public int maxUses = 1;
				public int minPercentageOfCriticalPath;
				public int maxPercentageOfCriticalPath = 100;

				[UnityEngine.HideInInspector]
				public int numUses;

				public List<CompanionShrineParams> companionShrines = new List<CompanionShrineParams>();

                public ShrineDefinition() {}

                /// <summary>
                /// Copies the settings for the selection list. The companion list is a new list
                /// holding the same elements, and numUses is not copied, so the copy starts at 0.
                /// </summary>
                public ShrineDefinition(ShrineDefinition other)
                { 
                    companionShrines.AddRange(other.companionShrines);
                    
                    prefab = other.prefab;
                    objectiveID = other.objectiveID;
                    size = other.size;
                    type = other.type;
                    weight = other.weight;
                    maxUses = other.maxUses;
                    minPercentageOfCriticalPath = other.minPercentageOfCriticalPath;
                    maxPercentageOfCriticalPath = other.maxPercentageOfCriticalPath;
                }
                
                /// <summary>
                /// Turns a companion into a full definition with weight 1, the default maxUses and
                /// no companions of its own.
                /// </summary>
                public ShrineDefinition(CompanionShrineParams companion)
                {
                    prefab = companion.prefab;
                    objectiveID = companion.objectiveID;
                    size = companion.size;
                    type = companion.type;
                    minPercentageOfCriticalPath = companion.minPercentageOfCriticalPath;
                    maxPercentageOfCriticalPath = companion.maxPercentageOfCriticalPath;
                    weight = 1;
                }
           }
			
			private enum EListType
			{
				Random,
				Required,
				Selection
			}
			
			/// <summary>
			/// FormerlySerializedAs lets data saved under the old field name load into this field.
			/// </summary>
			[FormerlySerializedAs("shrineCountParams")]
			public ShrineCount[] randomShrineCountParams;
			
			[FormerlySerializedAs("shrineList")]
			public List<ShrineDefinition> randomShrineList = new List<ShrineDefinition>();
            /// <summary>
            /// These are added on every run before any random pick, use none of the random budget,
            /// and still go through the objective check.
            /// </summary>
            public List<ShrineDefinition> requiredShrineList = new List<ShrineDefinition>();
		}
		
		public enum EShrineType
		{
			Shrine,
			Event,
			CraftingStation,
            Portal
		}
		
		
		[System.Serializable]
		public class FishingParams
		{
			public int minFishQuantity = 1;
			public int maxFishQuantity = 1;
			public FishSelectionTable fishSpawnTable;
		}
		
	}
}

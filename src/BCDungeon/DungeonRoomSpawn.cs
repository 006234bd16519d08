/*
 * Serializable settings for dungeon generation: DungeonRoomSpawn lists weighted candidate rooms
 * with a critical-path percentage range and a placement rule, and DungeonLayoutParams groups size,
 * branching, extra-room and island-region values. ProcessSpecificRooms first zeroes the use
 * counters of every candidate, then for each spawn entry draws a room by weight from
 * DungeonMaster.Instance.random and stores it in selectedRoom.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BCDungeon
{
	[Serializable]
	public class DungeonRoomSpawn
	{
		public List<SWeightedRoomParams> roomList = new List<SWeightedRoomParams>();

		[HideInInspector]
		public DungeonRoomParams selectedRoom;

		public int minPercentageOfCriticalPath;

		public int maxPercentageOfCriticalPath;

		public EValidRoomPlacement roomPlacement;
	}

	[Serializable]
	public class DungeonLayoutParams
	{
		[Serializable]
		public class IslandRegionParams
		{
			public int numberOfIslandRegions;
			public int numberOfUnstablePortals;
			public int maxIslandSizeToConvertToUnstablePortalOnlyRegion;

			public GameObject linkedPortalPrefab;

			public GameObject unstablePortalPrefab;
		}

		public List<DungeonRoomSpawn> specificRoomsToGenerate;

		public DungeonRoomParams startRoom;

		public DungeonRoomParams endRoom;

		public ECardinalDirection startDirection;

		public int randomSeedValue;

		public int dungeonWidth;

		public int dungeonLength;

		public int numRoomsToGenerate;

		public int minBranchRooms;

		public int maxBranchRooms;

		public int maxRoomBranches;

		public int maxBranchDepth;

		public float branchingProbability;

		public int maxExtraRoomDist;

		public float extraRoomMinPercentageDist;

		public float extraRoomMaxPercentageDist;

		public float allowExtraRoomConnectionProbability;

		public bool allowExtraRoomConnections;

		public IslandRegionParams islandParams = new IslandRegionParams();

		public void ProcessSpecificRooms()
		{
			if (specificRoomsToGenerate != null)
			{
				// Every counter is cleared before the first draw, so picks made earlier in the
				// selection loop are not erased by later resets.
				foreach (DungeonRoomSpawn roomSpawn in specificRoomsToGenerate)
				{
					foreach (SWeightedRoomParams roomParam in roomSpawn.roomList)
					{
						roomParam.roomParams.numberOfAnyFitUses = 0;
						roomParam.roomParams.numberOfPerfectFitUses = 0;
					}
				}

				foreach (DungeonRoomSpawn roomSpawn in specificRoomsToGenerate)
				{
					List<SWeightedRoomParams> validParams = new List<SWeightedRoomParams>(roomSpawn.roomList);

					roomSpawn.selectedRoom = null;
					while (validParams.Count > 0 && roomSpawn.selectedRoom == null)
					{
						int totalWeights = 0;
						foreach (SWeightedRoomParams roomParam in validParams)
						{
							totalWeights += roomParam.weight;
						}

						// Entries claim the top of the range first: weights 1 and 3 give a total
						// of 4, and the first entry wins for rVal 3 while the second wins for 0 to
						// 2.
						int rVal = DungeonMaster.Instance.random.Next(0, totalWeights);
						int currentVal = totalWeights;

						foreach (SWeightedRoomParams roomParamWeighted in validParams)
						{
							currentVal -= roomParamWeighted.weight;

							if (rVal >= currentVal)
							{
								// An entry over its use limit is dropped and the draw repeats over
								// the rest; if all are dropped, selectedRoom stays null.
								if (!roomParamWeighted.roomParams.m_useLimitedTimes || roomParamWeighted.roomParams.numberOfUses < roomParamWeighted.roomParams.m_maxNumberOfUses)
								{
									roomParamWeighted.roomParams.numberOfAnyFitUses++;
									roomSpawn.selectedRoom = roomParamWeighted.roomParams;
									break;
								}
								else
								{
									validParams.Remove(roomParamWeighted);
									break;
								}
							}
						}
					}
				}
			}
		}
	}
}

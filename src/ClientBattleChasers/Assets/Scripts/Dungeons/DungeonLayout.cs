/*
 * Keeps every tile twice: in a two-dimensional array for lookups by coordinate and in a flat list
 * whose order settles ties. A caller hands in params with SetLayoutParams, and GenerateLayout runs
 * the steps in a fixed order, stopping at the first one that fails. The steps share state through
 * dictionaries keyed by tile: the tile each one was grown from (which gives a room's entrance
 * side), branch counts, the room placed on each tile and each tile's critical path index. Two
 * tiles are joined only when both carry the exit bit toward each other, which GetLinkedTile checks
 * for the distance, path, neighbour and island walks.
 */
using System;
using System.Collections.Generic;
using BC;
using UnityEngine;

namespace BCDungeon
{
	/*
	 * The room grid of a dungeon.
	 * Dungeon sets the template's DungeonLayoutParams, initializes the grid (dungeonWidth x dungeonLength tiles)
	 * and calls GenerateLayout until it succeeds. One generation attempt:
	 *  - lays a critical path (a random walk from the start tile, which sits on the grid edge facing
	 *    startDirection) and branches off it (branchDepth/branchDir), optionally adding extra connections;
	 *  - links neighbouring tiles through requiredExitDirFlags (one bit per ECardinalDirection),
	 *    measures distanceFromStartTile breadth first and marks the critical path up to the end tile;
	 *  - picks a room (DungeonRoomParams) for every used tile whose exits fit the tile's links, honouring the
	 *    start/end/specific rooms of the params, and reserves the tiles for the selected shrines.
	 * A failed attempt is counted in failStats. Everything random comes from generators seeded with
	 * dungeonSeedValue, so the same seed (and the same data) gives the same dungeon.
	 * */
	public class DungeonLayout
	{
		/// <summary>
		/// Equality and the hash use both coordinates, so a location works as a dictionary key.
		/// </summary>
		[Serializable]
		public struct STileLocation : IEquatable<STileLocation>
		{
			public int width;
			public int length;

			public bool Equals(STileLocation other)
			{
				return width == other.width && length == other.length;
			}

			public override bool Equals(object obj)
			{
				return obj is STileLocation && Equals((STileLocation)obj);
			}

			public override int GetHashCode()
			{
				// For example (2,5) hashes to 794 ^ 5 = 799.
				return (width * 397) ^ length;
			}
		}

		// Number of generation attempts that failed, per reason.
		public class FailStats
		{
			/// <summary>
			/// leadTile counts a start room that does not fit, endTile an end room, requiredRoom a
			/// specific room with no tile, noSuitableRoomFit an ordinary tile with no room;
			/// noCriticalTiles is raised for a failed path, a failed branch or a failed island
			/// split, and craftingStation for a shrine that finds no room.
			/// </summary>
			public int leadTile;
			public int endTile;
			public int noCriticalTiles;
			public int noSuitableRoomFit;
			public int requiredRoom;
			public int craftingStation;
		}

		/// <summary>
		/// Grid cell: isUsed through regionNumber are written during generation, and the byte
		/// counters and flags describe the room's live contents, lowered by ApplyRoomInfoEvent and
		/// summed up by GetRoomInfo.
		/// </summary>
		public class TileData
		{
			public STileLocation tileCoord { get; private set; }

			public bool isUsed;
			public string roomName;
			public string wwiseEvents;
			/// <summary>
			/// One GetFlagForDir bit per side; a link exists only when the neighbour holds the
			/// opposite bit as well.
			/// </summary>
			public int requiredExitDirFlags;
			/// <summary>
			/// Set by ComputeDistances; a tile it does not reach keeps whatever value it had (0 on
			/// a fresh grid).
			/// </summary>
			public int distanceFromStartTile;
			/// <summary>
			/// 0 for rooms of the critical path; a new branch is one deeper than the room it starts
			/// from, and a continued branch keeps its depth.
			/// </summary>
			public int branchDepth;
			/// <summary>
			/// The side through which the branch left its parent room; continued rooms copy it.
			/// </summary>
			public ECardinalDirection branchDir = ECardinalDirection.DIR_NONE;
			/// <summary>
			/// Distance from the start clamped to 0..criticalPathLength by
			/// EvalulateCriticalPathRooms.
			/// </summary>
			public int encounterDifficultyFactor;
			/// <summary>
			/// Set by SplitIslandRegions; tiles of different regions are never linked afterwards.
			/// </summary>
			public byte regionNumber;

			public byte numActiveNormalEncounters;
			public byte numActiveMinibossEncounters;
			public byte numActiveBossEncounters;
			public byte numUnopenedChests;
			public byte numUnclaimedResources;
			public byte numUnclaimedLore;
			public byte numShrines;
			public byte numEvents;

			public bool hasBeenVisited;
			public bool hasCraftingStation;
			public bool hasCellar;
			public bool hasFishing;
			public bool hasSelectionPortals;
			public bool hasUnstablePortals;
			public bool hasLinkedPortals;
			public bool hasActiveSelectionPortals;
			public bool hasActiveUnstablePortals;
			public bool hasActiveLinkedPortals;

			// Used tiles this tile is connected to (both sides have the exit).
			public List<TileData> neighborTiles = new List<TileData>();
			// Indices into the shrine selections that the director places in this room.
			public List<int> shrineIndicesToAssign = new List<int>();
			public List<EncounterNode> usedEncounterNodes = new List<EncounterNode>();
			public List<string> fighterIds;

			public Room roomObj;
			public SavedRoom savedRoom;
			public int assetRequestNum;

			/// <summary>
			/// Objective ids tied to this room, without blanks or repeats; only GetRoomInfo reads
			/// them.
			/// </summary>
			private List<string> m_dungeonObjectives = new List<string>();

			public TileData(STileLocation coord)
			{
				tileCoord = coord;
			}

			public bool hasAnyEncounters
			{
				// The three bytes are added as ints, so full counters cannot wrap around in the
				// sum.
				get { return numActiveNormalEncounters + numActiveMinibossEncounters + numActiveBossEncounters > 0; }
			}

			public void AddDungeonObjective(string objectiveId)
			{
				if (!objectiveId.Blank() && !m_dungeonObjectives.Contains(objectiveId))
				{
					m_dungeonObjectives.Add(objectiveId);
				}
			}

			// A roomInfoEvent of this room: an enemy removed ("encounterTypeRemoved"), a chest ("lootType"),
			// a resource ("resourceLoot") or lore ("lore") taken.
			public void ApplyRoomInfoEvent(GenericContainer data)
			{
				EEncounterType encounterType;
				ELootType lootType;
				bool taken;
				// Each key is checked on its own, so one event can lower several counters; for
				// resourceLoot and lore only whether the read succeeds matters, not the value
				// read. Every counter stops at zero instead of wrapping the byte.
				if (data.Get("encounterTypeRemoved", out encounterType))
				{
					if (encounterType == EEncounterType.Normal && numActiveNormalEncounters > 0) numActiveNormalEncounters--;
					if (encounterType == EEncounterType.MiniBoss && numActiveMinibossEncounters > 0) numActiveMinibossEncounters--;
					if (encounterType == EEncounterType.Boss && numActiveBossEncounters > 0) numActiveBossEncounters--;
				}
				if (data.Get("lootType", out lootType) && numUnopenedChests > 0) numUnopenedChests--;
				if (data.Get("resourceLoot", out taken) && numUnclaimedResources > 0) numUnclaimedResources--;
				if (data.Get("lore", out taken) && numUnclaimedLore > 0) numUnclaimedLore--;
			}

			public SRoomInfo GetRoomInfo()
			{
				// Counters turn into booleans; numShrines and numEvents also give the combined
				// hasShrinesOrEvents.
				SRoomInfo info = new SRoomInfo();
				info.hasBeenVisited = hasBeenVisited;
				info.hasActiveEncounters = hasAnyEncounters;
				info.hasActiveMiniboss = numActiveMinibossEncounters > 0;
				info.hasActiveBoss = numActiveBossEncounters > 0;
				info.hasUnopenedChests = numUnopenedChests > 0;
				info.hasUnclaimedResources = numUnclaimedResources > 0;
				info.hasUnclaimedLore = numUnclaimedLore > 0;
				info.hasCraftingStation = hasCraftingStation;
				info.hasShrines = numShrines > 0;
				info.hasEvents = numEvents > 0;
				info.hasShrinesOrEvents = info.hasShrines || info.hasEvents;
				info.hasSelectionPortals = hasSelectionPortals;
				info.hasUnstablePortals = hasUnstablePortals;
				info.hasLinkedPortals = hasLinkedPortals;
				info.hasActiveSelectionPortals = hasActiveSelectionPortals;
				info.hasActiveUnstablePortals = hasActiveUnstablePortals;
				info.hasActiveLinkedPortals = hasActiveLinkedPortals;
				info.hasFishingSpot = hasFishing;
				info.hasCellar = hasCellar;
				// One objective that is Active or AwaitingCompletion is enough, so the loop stops
				// at the first one found.
				foreach (string objectiveId in m_dungeonObjectives)
				{
					ObjectiveRecord.State state = Singleton<GameState>.Instance.GetObjectiveState(objectiveId);
					if (state == ObjectiveRecord.State.Active || state == ObjectiveRecord.State.AwaitingCompletion)
					{
						info.hasActiveDungeonObjectives = true;
						break;
					}
				}
				return info;
			}
		}

		/// <summary>
		/// Fixed order North, South, East, West; random picks index into lists built in this order,
		/// so changing it changes the dungeon made from a given seed.
		/// </summary>
		private static readonly ECardinalDirection[] s_directions = new ECardinalDirection[]
		{
			ECardinalDirection.North,
			ECardinalDirection.South,
			ECardinalDirection.East,
			ECardinalDirection.West
		};

		private DungeonLayoutParams m_layoutParams;
		/// <summary>
		/// Indexed [width, length]; built by ResetTiles with the sizes read from the params.
		/// </summary>
		private TileData[,] m_tiles;
		/// <summary>
		/// Filled width first by ResetTiles, so a tile's index is width * dungeonLength + length;
		/// this order settles ties in the start, end and room assignment searches.
		/// </summary>
		private List<TileData> m_roomTiles = new List<TileData>();
		/// <summary>
		/// Every generation step draws from this generator in a fixed sequence, so adding, removing
		/// or moving a draw changes the layouts of existing seeds.
		/// </summary>
		private System.Random m_random;
		private int m_dungeonSeedValue;
		private TileData m_startTile;
		private TileData m_endTile;

		// Generation helpers: the tile each tile was grown from, branches started from a tile,
		// the room chosen for a tile, and the critical path position each tile belongs to.
		private Dictionary<TileData, TileData> m_parentTiles = new Dictionary<TileData, TileData>();
		/// <summary>
		/// A continued branch does not count here; only new branches started from a tile raise its
		/// count, which BuildBranches holds under maxRoomBranches.
		/// </summary>
		private Dictionary<TileData, int> m_branchCounts = new Dictionary<TileData, int>();
		private Dictionary<TileData, DungeonRoomParams> m_tileRooms = new Dictionary<TileData, DungeonRoomParams>();
		/// <summary>
		/// Filled by EvalulateCriticalPathRooms; read through GetPathIndex, which falls back to the
		/// tile's distance.
		/// </summary>
		private Dictionary<TileData, int> m_pathIndices = new Dictionary<TileData, int>();
		/// <summary>
		/// First the rooms laid by BuildCriticalPath, then rebuilt by EvalulateCriticalPathRooms
		/// from its walk back from the end tile.
		/// </summary>
		private HashSet<TileData> m_criticalTiles = new HashSet<TileData>();

		public FailStats failStats { get; private set; }

		/// <summary>
		/// GenerateLayout calls InitializeData only while this is false, so later attempts keep
		/// drawing from the same generator instead of reseeding it.
		/// </summary>
		public bool IsDataInitialized { get; private set; }

		public int dungeonWidth { get; private set; }

		public int dungeonLength { get; private set; }

		/// <summary>
		/// Counted by EvalulateCriticalPathRooms over the used tiles.
		/// </summary>
		public int numRoomsGenerated { get; private set; }

		// Number of tiles from the start tile to the end tile, both included.
		public int criticalPathLength { get; private set; }

		// All tiles of the grid, used or not.
		public List<TileData> roomTiles
		{
			get { return m_roomTiles; }
		}

		// The side of the start tile through which the dungeon is entered (None if there is none).
		public ECardinalDirection startDirection
		{
			get
			{
				// A params direction that is not one of the four sides reads as None, so
				// BuildCriticalPath then starts on a random tile and adds no entrance bit.
				if (m_layoutParams == null || GetFlagForDir(m_layoutParams.startDirection) == 0)
				{
					return ECardinalDirection.None;
				}
				return m_layoutParams.startDirection;
			}
		}

		public int dungeonSeedValue
		{
			get { return m_dungeonSeedValue; }
			set
			{
				m_dungeonSeedValue = value;
				// Setting the value restarts the layout generator, so setting the same seed again
				// replays the same draws.
				m_random = new System.Random(value);
				// the shrine selection and the director's room assignments draw from the dungeon master's generator
				DungeonMaster.Instance.random = new System.Random(value);
			}
		}

		public DungeonLayout()
		{
			failStats = new FailStats();
		}

		/// <summary>
		/// The bit is 1 shifted by the side's enum value, and any value that is not a side gives 0,
		/// which callers take to mean no side.
		/// </summary>
		public static int GetFlagForDir(ECardinalDirection dir)
		{
			switch (dir)
			{
			case ECardinalDirection.North:
			case ECardinalDirection.South:
			case ECardinalDirection.East:
			case ECardinalDirection.West:
				return 1 << (int)dir;
			default:
				return 0;
			}
		}

		/// <summary>
		/// A null argument is replaced through ref by default params, so the caller and the layout
		/// end up holding the same object.
		/// </summary>
		public void SetLayoutParams(ref DungeonLayoutParams layoutParams)
		{
			if (layoutParams == null)
			{
				layoutParams = new DungeonLayoutParams();
			}
			m_layoutParams = layoutParams;
		}

		public void InitializeData()
		{
			if (m_layoutParams == null)
			{
				m_layoutParams = new DungeonLayoutParams();
			}

			// Sizes are at least 1, so the grid always has a tile.
			dungeonWidth = Mathf.Max(1, m_layoutParams.dungeonWidth);
			dungeonLength = Mathf.Max(1, m_layoutParams.dungeonLength);
			// Reset only here, not per attempt, so the counters add up over all attempts of one
			// initialization.
			failStats = new FailStats();
			ResetTiles();

			int seed = m_layoutParams.randomSeedValue;
			// A randomSeedValue of 0 asks for a seed from an unseeded generator, in
			// 1..int.MaxValue - 1; that seed is then kept only in dungeonSeedValue.
			if (seed == 0)
			{
				seed = new System.Random().Next(1, int.MaxValue);
			}
			dungeonSeedValue = seed;

			IsDataInitialized = true;
		}

		public bool GenerateLayout(List<DungeonRoomParams> rooms, DungeonDirectorParams.ShrineParams.ShrineSelectionsInfo shrineSelectionsInfo)
		{
			if (!IsDataInitialized)
			{
				InitializeData();
			}

			// Each attempt starts on a fresh grid with zeroed use counters, so nothing from a
			// failed attempt carries over.
			ResetTiles();
			ResetRoomUses(rooms);
			// choose the room of each specific room spawn (counts as a use of that room)
			if (m_layoutParams.specificRoomsToGenerate != null && m_layoutParams.specificRoomsToGenerate.Count > 0)
			{
				m_layoutParams.ProcessSpecificRooms();
			}

			// Clamped to 1..grid size, e.g. 30 on a 5 x 4 grid gives 20. Branch rooms come from
			// min..max, both capped at numRooms - 1 so the start stays on the path: numRooms 12,
			// min 3, max 20 gives Next(3, 12), 3..11 branch rooms and 1..9 path rooms.
			int numRooms = Mathf.Clamp(m_layoutParams.numRoomsToGenerate, 1, dungeonWidth * dungeonLength);
			int numBranchRooms = 0;
			if (numRooms > 1 && m_layoutParams.maxRoomBranches > 0 && m_layoutParams.maxBranchDepth > 0)
			{
				int minBranchRooms = Mathf.Clamp(m_layoutParams.minBranchRooms, 0, numRooms - 1);
				int maxBranchRooms = Mathf.Clamp(m_layoutParams.maxBranchRooms, minBranchRooms, numRooms - 1);
				numBranchRooms = m_random.Next(minBranchRooms, maxBranchRooms + 1);
			}

			if (!BuildCriticalPath(numRooms - numBranchRooms))
			{
				failStats.noCriticalTiles++;
				return false;
			}

			if (!BuildBranches(numBranchRooms))
			{
				failStats.noCriticalTiles++;
				return false;
			}
			// AddExtraConnections needs the end tile set by BuildCriticalPath;
			// EvalulateCriticalPathRooms then fixes the end, critical path and path indices that
			// the island split and room placement read.
			AddExtraConnections();
			EvalulateCriticalPathRooms();
			PopulateTileChildren();

			if (!SplitIslandRegions())
			{
				failStats.noCriticalTiles++;
				return false;
			}

			// AssignRooms raises its own failure counter.
			if (!AssignRooms(rooms))
			{
				return false;
			}

			if (!AssignShrines(shrineSelectionsInfo))
			{
				failStats.craftingStation++;
				return false;
			}

			return true;
		}

		// Called once the tiles are laid out (or loaded): distances from the start tile, the end tile,
		// the critical path and the encounter difficulty of every room.
		public void EvalulateCriticalPathRooms()
		{
			// Layouts that come in without a start tile take the used tile with the smallest
			// stored distance, the first in list order on ties.
			if (m_startTile == null)
			{
				foreach (TileData tile in m_roomTiles)
				{
					if (tile.isUsed && (m_startTile == null || tile.distanceFromStartTile < m_startTile.distanceFromStartTile))
					{
						m_startTile = tile;
					}
				}
			}

			numRoomsGenerated = 0;
			foreach (TileData tile in m_roomTiles)
			{
				if (tile.isUsed)
				{
					numRoomsGenerated++;
				}
			}

			m_endTile = null;
			criticalPathLength = 0;
			m_criticalTiles.Clear();
			m_pathIndices.Clear();
			// Without a used tile the end, path and counts stay empty.
			if (m_startTile == null)
			{
				return;
			}

			ComputeDistances();

			// the end is the farthest room of the critical path (of any room if no room is marked critical)
			foreach (TileData tile in m_roomTiles)
			{
				// The strict comparison keeps the first tile in list order when two rooms are
				// equally far.
				if (tile.isUsed && tile.branchDepth == 0 && (m_endTile == null || tile.distanceFromStartTile > m_endTile.distanceFromStartTile))
				{
					m_endTile = tile;
				}
			}
			if (m_endTile == null)
			{
				foreach (TileData tile in m_roomTiles)
				{
					if (tile.isUsed && (m_endTile == null || tile.distanceFromStartTile > m_endTile.distanceFromStartTile))
					{
						m_endTile = tile;
					}
				}
			}
			// E.g. an end tile 7 links away gives a length of 8.
			criticalPathLength = m_endTile.distanceFromStartTile + 1;

			// walk back from the end to the start along decreasing distances
			Queue<TileData> queue = new Queue<TileData>();
			List<TileData> path = new List<TileData>();
			TileData current = m_endTile;
			path.Add(current);
			while (current != m_startTile)
			{
				TileData previous = null;
				foreach (ECardinalDirection dir in s_directions)
				{
					TileData neighbor = GetLinkedTile(current, dir);
					// Among linked neighbours one step closer, the first in N, S, E, W order is
					// kept, but a depth-0 neighbour replaces a branch one, so the path runs
					// through critical rooms where it can.
					if (neighbor != null && neighbor.distanceFromStartTile == current.distanceFromStartTile - 1 && (previous == null || (previous.branchDepth != 0 && neighbor.branchDepth == 0)))
					{
						previous = neighbor;
					}
				}
				// Without a closer linked neighbour the walk stops there, leaving a path that does
				// not reach the start.
				if (previous == null)
				{
					break;
				}
				current = previous;
				path.Add(current);
			}
			// Path tiles take their distance as index and are queued start first, so the flood
			// below hands out the nearer path positions first.
			for (int i = path.Count - 1; i >= 0; i--)
			{
				m_criticalTiles.Add(path[i]);
				m_pathIndices[path[i]] = Mathf.Max(0, path[i].distanceFromStartTile);
				queue.Enqueue(path[i]);
			}

			// every other room belongs to the critical path position it hangs off
			while (queue.Count > 0)
			{
				TileData tile = queue.Dequeue();
				foreach (ECardinalDirection dir in s_directions)
				{
					TileData neighbor = GetLinkedTile(tile, dir);
					// A tile takes the index of the tile that reaches it first; e.g. a branch room
					// two links off the path tile at index 3 also gets 3.
					if (neighbor != null && !m_pathIndices.ContainsKey(neighbor))
					{
						m_pathIndices[neighbor] = m_pathIndices[tile];
						queue.Enqueue(neighbor);
					}
				}
			}

			foreach (TileData tile in m_roomTiles)
			{
				if (tile.isUsed)
				{
					// Used tiles the flood never reached get their own distance, clamped to the
					// range of path indices.
					if (!m_pathIndices.ContainsKey(tile))
					{
						m_pathIndices[tile] = Mathf.Clamp(tile.distanceFromStartTile, 0, criticalPathLength - 1);
					}
					// Unlike the path index this can reach criticalPathLength, one past the last
					// path position.
					tile.encounterDifficultyFactor = Mathf.Clamp(tile.distanceFromStartTile, 0, criticalPathLength);
				}
			}
		}

		// Fills each used tile's neighborTiles with the used tiles it is connected to.
		public void PopulateTileChildren()
		{
			foreach (TileData tile in m_roomTiles)
			{
				// Cleared for unused tiles as well, so no neighbour list survives from an earlier
				// layout; lists are in N, S, E, W order.
				tile.neighborTiles.Clear();
				if (!tile.isUsed)
				{
					continue;
				}
				foreach (ECardinalDirection dir in s_directions)
				{
					TileData neighbor = GetLinkedTile(tile, dir);
					if (neighbor != null)
					{
						tile.neighborTiles.Add(neighbor);
					}
				}
			}
		}

		public TileData GetTileAt(int width, int length)
		{
			// Null outside the grid or before any grid exists.
			if (m_tiles == null || width < 0 || length < 0 || width >= m_tiles.GetLength(0) || length >= m_tiles.GetLength(1))
			{
				return null;
			}
			return m_tiles[width, length];
		}

		public TileData GetTileAt(STileLocation location)
		{
			return GetTileAt(location.width, location.length);
		}

		public TileData GetNextTileInDirection(TileData tile, ECardinalDirection dir)
		{
			// North raises length and East raises width, e.g. North of (2,0) is (2,1); sides off
			// the grid give null through GetTileAt.
			if (tile == null || GetFlagForDir(dir) == 0)
			{
				return null;
			}
			int width = tile.tileCoord.width;
			int length = tile.tileCoord.length;
			switch (dir)
			{
			case ECardinalDirection.North:
				length++;
				break;
			case ECardinalDirection.South:
				length--;
				break;
			case ECardinalDirection.East:
				width++;
				break;
			case ECardinalDirection.West:
				width--;
				break;
			}
			return GetTileAt(width, length);
		}

		public List<TileData> GetAllUsedTiles()
		{
			List<TileData> usedTiles = new List<TileData>();
			foreach (TileData tile in m_roomTiles)
			{
				if (tile.isUsed)
				{
					usedTiles.Add(tile);
				}
			}
			return usedTiles;
		}

		public TileData GetStartTile()
		{
			return m_startTile;
		}

		public void SetStartTile(TileData tile)
		{
			// EvalulateCriticalPathRooms searches for a start only while this is null.
			m_startTile = tile;
		}

		public TileData GetEndTile()
		{
			return m_endTile;
		}

		/************ GENERATION ************/

		private void ResetTiles()
		{
			// New TileData objects every time, so references held to old tiles no longer belong to
			// the layout.
			m_tiles = new TileData[dungeonWidth, dungeonLength];
			m_roomTiles.Clear();
			for (int i = 0; i < dungeonWidth; i++)
			{
				for (int j = 0; j < dungeonLength; j++)
				{
					TileData tile = new TileData(new STileLocation() { width = i, length = j });
					m_tiles[i, j] = tile;
					m_roomTiles.Add(tile);
				}
			}
			m_startTile = null;
			m_endTile = null;
			numRoomsGenerated = 0;
			criticalPathLength = 0;
			m_parentTiles.Clear();
			m_branchCounts.Clear();
			m_tileRooms.Clear();
			m_pathIndices.Clear();
			m_criticalTiles.Clear();
		}

		private void ResetRoomUses(List<DungeonRoomParams> rooms)
		{
			if (rooms != null)
			{
				foreach (DungeonRoomParams room in rooms)
				{
					if (room != null)
					{
						// SetTileRoom raises these counters, so after this they count only the
						// uses of the current attempt.
						room.numberOfAnyFitUses = 0;
						room.numberOfPerfectFitUses = 0;
					}
				}
			}
			if (m_layoutParams.startRoom != null)
			{
				m_layoutParams.startRoom.numberOfAnyFitUses = 0;
				m_layoutParams.startRoom.numberOfPerfectFitUses = 0;
			}
			if (m_layoutParams.endRoom != null)
			{
				m_layoutParams.endRoom.numberOfAnyFitUses = 0;
				m_layoutParams.endRoom.numberOfPerfectFitUses = 0;
			}
		}

		private bool BuildCriticalPath(int length)
		{
			ECardinalDirection entranceDir = startDirection;
			// Both coordinates are drawn even when the entrance side then fixes one, so the number
			// of draws does not depend on the side; e.g. West on a 6 x 4 grid gives width 0 and a
			// length of 0..3.
			int startWidth = m_random.Next(0, dungeonWidth);
			int startLength = m_random.Next(0, dungeonLength);
			switch (entranceDir)
			{
			case ECardinalDirection.North:
				startLength = dungeonLength - 1;
				break;
			case ECardinalDirection.South:
				startLength = 0;
				break;
			case ECardinalDirection.East:
				startWidth = dungeonWidth - 1;
				break;
			case ECardinalDirection.West:
				startWidth = 0;
				break;
			}

			TileData current = GetTileAt(startWidth, startLength);
			current.isUsed = true;
			// The start tile gets an exit on its entrance side, which faces off the grid; no tile
			// links there, but the start room must have that exit to fit.
			current.requiredExitDirFlags |= GetFlagForDir(entranceDir);
			m_startTile = current;
			m_criticalTiles.Add(current);

			// length counts rooms, so a length of 1 places only the start, which is then also the
			// end.
			for (int i = 1; i < length; i++)
			{
				List<ECardinalDirection> freeDirs = GetFreeDirections(current);
				// The walk does not backtrack; a room boxed in by used tiles or the grid edge
				// fails the attempt.
				if (freeDirs.Count == 0)
				{
					return false;
				}
				ECardinalDirection dir = freeDirs[m_random.Next(0, freeDirs.Count)];
				TileData next = GetNextTileInDirection(current, dir);
				AddTile(current, next, dir);
				m_criticalTiles.Add(next);
				current = next;
			}

			m_endTile = current;
			return true;
		}

		// Branch rooms either continue the current branch or, with branchingProbability (or when the
		// branch is stuck), start a new branch from a room that may still branch. False when no room is left
		// to branch from before all branch rooms are placed.
		private bool BuildBranches(int numBranchRooms)
		{
			TileData current = null;
			for (int placed = 0; placed < numBranchRooms; placed++)
			{
				TileData next = null;
				// current is null on the first pass, which forces a new branch and skips the draw;
				// otherwise a draw at or above branchingProbability continues the branch, e.g.
				// about 70% of the time for 0.3.
				if (current != null && m_random.NextDouble() >= m_layoutParams.branchingProbability)
				{
					List<ECardinalDirection> freeDirs = GetFreeDirections(current);
					if (freeDirs.Count > 0)
					{
						ECardinalDirection dir = freeDirs[m_random.Next(0, freeDirs.Count)];
						next = GetNextTileInDirection(current, dir);
						AddTile(current, next, dir);
						next.branchDepth = current.branchDepth;
						next.branchDir = current.branchDir;
					}
				}

				if (next == null)
				{
					List<TileData> parents = new List<TileData>();
					foreach (TileData tile in m_roomTiles)
					{
						int branchCount;
						m_branchCounts.TryGetValue(tile, out branchCount);
						// A parent must be used, not the end tile, below maxBranchDepth, under
						// maxRoomBranches new branches and next to a free tile; rooms of the
						// critical path and of earlier branches all qualify.
						if (tile.isUsed && tile != m_endTile && tile.branchDepth < m_layoutParams.maxBranchDepth
							&& branchCount < m_layoutParams.maxRoomBranches && GetFreeDirections(tile).Count > 0)
						{
							parents.Add(tile);
						}
					}
					if (parents.Count == 0)
					{
						return false;
					}

					TileData parent = parents[m_random.Next(0, parents.Count)];
					List<ECardinalDirection> freeDirs = GetFreeDirections(parent);
					ECardinalDirection dir = freeDirs[m_random.Next(0, freeDirs.Count)];
					next = GetNextTileInDirection(parent, dir);
					AddTile(parent, next, dir);
					// A new branch is one deeper than its parent, so with maxBranchDepth 2 a
					// branch off a branch can start no further branches.
					next.branchDepth = parent.branchDepth + 1;
					next.branchDir = dir;
					int parentBranches;
					m_branchCounts.TryGetValue(parent, out parentBranches);
					m_branchCounts[parent] = parentBranches + 1;
				}

				current = next;
			}
			return true;
		}

		// Connects further neighbouring rooms (loops) when the params allow it, never shortening the way to the end.
		private void AddExtraConnections()
		{
			if (!m_layoutParams.allowExtraRoomConnections || m_layoutParams.allowExtraRoomConnectionProbability <= 0f)
			{
				return;
			}

			// Distances must be current before they are compared.
			ComputeDistances();
			int endDistance = m_endTile.distanceFromStartTile;
			float minFraction = GetFraction(m_layoutParams.extraRoomMinPercentageDist);
			float maxFraction = GetFraction(m_layoutParams.extraRoomMaxPercentageDist);
			// A maximum of 0 puts no upper bound on the range.
			if (maxFraction <= 0f)
			{
				maxFraction = 1f;
			}

			foreach (TileData tile in m_roomTiles)
			{
				if (!tile.isUsed)
				{
					continue;
				}
				// Only North and East are tried from each tile, so each pair of neighbouring rooms
				// is looked at once.
				for (int i = 0; i < 2; i++)
				{
					ECardinalDirection dir = (i == 0) ? ECardinalDirection.North : ECardinalDirection.East;
					TileData neighbor = GetNextTileInDirection(tile, dir);
					if (neighbor == null || !neighbor.isUsed || GetLinkedTile(tile, dir) != null)
					{
						continue;
					}
					if (Mathf.Abs(tile.distanceFromStartTile - neighbor.distanceFromStartTile) > m_layoutParams.maxExtraRoomDist)
					{
						continue;
					}
					// Positions as fractions of the end distance; e.g. end 10, tile 3, neighbour 4
					// give 0.3 and 0.4, inside a range of 20..50 (0.2..0.5).
					float tileFraction = endDistance > 0 ? (float)tile.distanceFromStartTile / endDistance : 0f;
					float neighborFraction = endDistance > 0 ? (float)neighbor.distanceFromStartTile / endDistance : 0f;
					if (tileFraction < minFraction || tileFraction > maxFraction || neighborFraction < minFraction || neighborFraction > maxFraction)
					{
						continue;
					}
					if (m_random.NextDouble() >= m_layoutParams.allowExtraRoomConnectionProbability)
					{
						continue;
					}

					int tileFlag = GetFlagForDir(dir);
					int neighborFlag = GetFlagForDir(dir.Flip());
					tile.requiredExitDirFlags |= tileFlag;
					neighbor.requiredExitDirFlags |= neighborFlag;
					// The link is kept only if the end's distance stays the same; e.g. if it would
					// drop from 10 to 6 through the shortcut, both bits are cleared and distances
					// are computed again.
					ComputeDistances();
					if (m_endTile.distanceFromStartTile != endDistance)
					{
						tile.requiredExitDirFlags &= ~tileFlag;
						neighbor.requiredExitDirFlags &= ~neighborFlag;
						ComputeDistances();
					}
				}
			}
		}

		private bool AssignRooms(List<DungeonRoomParams> rooms)
		{
			// Start and end rooms are placed before the specific rooms, which are placed before
			// all others, so the forced rooms always get their tiles first.
			if (!AssignRoom(m_startTile, m_layoutParams.startRoom, rooms))
			{
				failStats.leadTile++;
				return false;
			}

			// A single-room dungeon has the same start and end tile and uses only the start room.
			if (m_endTile != m_startTile && !AssignRoom(m_endTile, m_layoutParams.endRoom, rooms))
			{
				failStats.endTile++;
				return false;
			}

			if (!AssignSpecificRooms())
			{
				failStats.requiredRoom++;
				return false;
			}

			List<TileData> tilesByDistance = GetAllUsedTiles();
			// List.Sort is not stable, so the list index breaks ties and keeps the order, and with
			// it the draws, the same for a seed.
			tilesByDistance.Sort((TileData a, TileData b) =>
			{
				int compare = a.distanceFromStartTile.CompareTo(b.distanceFromStartTile);
				return compare != 0 ? compare : m_roomTiles.IndexOf(a).CompareTo(m_roomTiles.IndexOf(b));
			});
			foreach (TileData tile in tilesByDistance)
			{
				if (!m_tileRooms.ContainsKey(tile) && !AssignRoom(tile, null, rooms))
				{
					failStats.noSuitableRoomFit++;
					return false;
				}
			}
			return true;
		}

		// Puts the given room on the tile if it fits, or else a random fitting room of the list.
		// Rooms whose exits match the tile exactly weigh 1 + m_perfectFitProbabilityMultiplier.
		private bool AssignRoom(TileData tile, DungeonRoomParams forcedRoom, List<DungeonRoomParams> rooms)
		{
			bool isPerfectFit;
			if (forcedRoom != null)
			{
				// A forced room that does not fit fails the tile; no other room is tried.
				if (!RoomFitsTile(forcedRoom, tile, out isPerfectFit))
				{
					return false;
				}
				SetTileRoom(tile, forcedRoom, isPerfectFit);
				return true;
			}

			if (rooms == null)
			{
				return false;
			}

			List<DungeonRoomParams> candidates = new List<DungeonRoomParams>();
			List<bool> perfectFits = new List<bool>();
			List<int> weights = new List<int>();
			int totalWeight = 0;
			foreach (DungeonRoomParams room in rooms)
			{
				// Rooms that have reached their use limit are left out.
				if (room == null || (room.m_useLimitedTimes && room.numberOfUses >= room.m_maxNumberOfUses))
				{
					continue;
				}
				if (RoomFitsTile(room, tile, out isPerfectFit))
				{
					// E.g. a multiplier of 3 weighs a perfect fit 4 and any other fit 1.
					int weight = isPerfectFit ? 1 + Mathf.Max(0, room.m_perfectFitProbabilityMultiplier) : 1;
					candidates.Add(room);
					perfectFits.Add(isPerfectFit);
					weights.Add(weight);
					totalWeight += weight;
				}
			}
			if (candidates.Count == 0)
			{
				return false;
			}

			// Weighted pick: with weights 1, 4, 1 (total 6) a draw of 0 picks the first room, 1..4
			// the second and 5 the third.
			int pick = m_random.Next(0, totalWeight);
			for (int i = 0; i < candidates.Count; i++)
			{
				pick -= weights[i];
				if (pick < 0)
				{
					SetTileRoom(tile, candidates[i], perfectFits[i]);
					return true;
				}
			}
			return false;
		}

		private void SetTileRoom(TileData tile, DungeonRoomParams room, bool isPerfectFit)
		{
			// Each placement counts either as a perfect or as an any fit use, never both.
			if (isPerfectFit)
			{
				room.numberOfPerfectFitUses++;
			}
			else
			{
				room.numberOfAnyFitUses++;
			}
			PlaceRoom(tile, room);
		}

		private void PlaceRoom(TileData tile, DungeonRoomParams room)
		{
			// Writes the room without counting a use; specific rooms come here directly.
			m_tileRooms[tile] = room;
			tile.roomName = room.roomName;
			tile.wwiseEvents = room.wwiseEvents;
		}

		// Places the room chosen for each specific room spawn on a free tile of the wanted path type,
		// within the spawn's percentage range of the critical path.
		private bool AssignSpecificRooms()
		{
			if (m_layoutParams.specificRoomsToGenerate == null)
			{
				return true;
			}

			foreach (DungeonRoomSpawn roomSpawn in m_layoutParams.specificRoomsToGenerate)
			{
				DungeonRoomParams room = roomSpawn.selectedRoom;
				if (room == null)
				{
					continue;
				}

				int maxPercentage = roomSpawn.maxPercentageOfCriticalPath;
				// A spawn with no percentages set may go anywhere along the path.
				if (maxPercentage <= 0 && roomSpawn.minPercentageOfCriticalPath <= 0)
				{
					maxPercentage = 100;
				}
				// E.g. criticalPathLength 11 with 20 and 60 percent gives path indices round(2.0)
				// = 2 to round(6.0) = 6.
				int minIndex = Mathf.RoundToInt(roomSpawn.minPercentageOfCriticalPath * 0.01f * (criticalPathLength - 1));
				int maxIndex = Mathf.RoundToInt(maxPercentage * 0.01f * (criticalPathLength - 1));
				// Placement 0 is treated as Any.
				EValidRoomPlacement placement = roomSpawn.roomPlacement == 0 ? EValidRoomPlacement.Any : roomSpawn.roomPlacement;

				List<TileData> candidates = new List<TileData>();
				foreach (TileData tile in m_roomTiles)
				{
					if (!tile.isUsed || m_tileRooms.ContainsKey(tile))
					{
						continue;
					}
					// Marked path tiles count as CriticalPath, all others as BranchPath, and the
					// spawn's placement is tested against that kind as a bit mask.
					EValidRoomPlacement tilePlacement = m_criticalTiles.Contains(tile) ? EValidRoomPlacement.CriticalPath : EValidRoomPlacement.BranchPath;
					int pathIndex = GetPathIndex(tile);
					bool isPerfectFit;
					if ((placement & tilePlacement) != 0 && pathIndex >= minIndex && pathIndex <= maxIndex && RoomFitsTile(room, tile, out isPerfectFit))
					{
						candidates.Add(tile);
					}
				}
				if (candidates.Count == 0)
				{
					return false;
				}
				// Spawns go in list order, so later spawns only see the tiles still free.
				PlaceRoom(candidates[m_random.Next(0, candidates.Count)], room);
			}
			return true;
		}

		// Island regions (islandParams): the critical path is cut into numberOfIslandRegions + 1 regions numbered
		// from the start, each room in the region of the path position it hangs off; no exit joins two regions.
		private bool SplitIslandRegions()
		{
			// E.g. criticalPathLength 9 with 2 island regions gives 3 regions: path indices 0..2
			// go to region 0, 3..5 to 1 and 6..8 to 2.
			int numRegions = 1 + Mathf.Max(0, m_layoutParams.islandParams.numberOfIslandRegions);
			if (numRegions > criticalPathLength)
			{
				// Each region needs at least one path position.
				return false;
			}
			List<TileData> usedTiles = GetAllUsedTiles();
			foreach (TileData tile in usedTiles)
			{
				// Path indices stay below criticalPathLength, so the region number stays below
				// numRegions; branch rooms share the region of their path position.
				tile.regionNumber = (byte)(GetPathIndex(tile) * numRegions / criticalPathLength);
			}
			foreach (TileData tile in usedTiles)
			{
				foreach (ECardinalDirection dir in s_directions)
				{
					TileData neighbor = GetLinkedTile(tile, dir);
					if (neighbor != null && neighbor.regionNumber != tile.regionNumber)
					{
						// Both bits are cleared, so the tiles are no longer linked and room
						// fitting no longer asks for that exit.
						tile.requiredExitDirFlags &= ~GetFlagForDir(dir);
						neighbor.requiredExitDirFlags &= ~GetFlagForDir(dir.Flip());
					}
				}
			}
			// Neighbour lists are rebuilt without the links across regions.
			PopulateTileChildren();
			return true;
		}

		// The portal shrines of the island regions, as shrine selections: a pair joins each region to the next (linked
		// portals, or unstable ones into a region of at most maxIslandSizeToConvertToUnstablePortalOnlyRegion rooms),
		// and numberOfUnstablePortals go anywhere. Gives the region each portal selection must be placed in (-1: any).
		private Dictionary<int, int> AddIslandPortals(DungeonDirectorParams.ShrineParams.ShrineSelectionsInfo info)
		{
			DungeonLayoutParams.IslandRegionParams islandParams = m_layoutParams.islandParams;
			Dictionary<int, int> portalRegions = new Dictionary<int, int>();
			List<TileData> usedTiles = GetAllUsedTiles();
			// E.g. 2 island regions give two pairs: one portal in region 0 and one in 1, then one
			// in 1 and one in 2.
			for (int region = 1; region <= islandParams.numberOfIslandRegions; region++)
			{
				int regionSize = usedTiles.FindAll((TileData tile) => tile.regionNumber == region).Count;
				// The unstable prefab is used only when it is set and the region is at most the
				// size limit; otherwise the linked prefab.
				GameObject prefab = (islandParams.unstablePortalPrefab != null && regionSize <= islandParams.maxIslandSizeToConvertToUnstablePortalOnlyRegion)
					? islandParams.unstablePortalPrefab : islandParams.linkedPortalPrefab;
				AddPortalSelection(info, portalRegions, prefab, region - 1);
				AddPortalSelection(info, portalRegions, prefab, region);
			}
			for (int i = 0; i < islandParams.numberOfUnstablePortals; i++)
			{
				AddPortalSelection(info, portalRegions, islandParams.unstablePortalPrefab, -1);
			}
			return portalRegions;
		}

		private static void AddPortalSelection(DungeonDirectorParams.ShrineParams.ShrineSelectionsInfo info, Dictionary<int, int> portalRegions, GameObject prefab, int region)
		{
			// A missing prefab adds no selection.
			if (prefab == null)
			{
				return;
			}
			// The key is the index the new selection gets; its eligibility count of 0 sorts it
			// ahead of selections with higher counts in AssignShrines.
			portalRegions[info.shrineSelections.Count] = region;
			info.selectionRoomEligibilityCounts.Add(0);
			info.shrineSelections.Add(new DungeonDirectorParams.ShrineParams.ShrineDefinition
			{
				minPercentageOfCriticalPath = 0,
				maxPercentageOfCriticalPath = 100,
				prefab = prefab,
				type = DungeonDirectorParams.EShrineType.Portal,
				maxUses = 99
			});
		}

		// Reserves, for every selected shrine, a room with a free shrine node of its size at an allowed
		// position of the critical path (a portal: in its region); the most constrained selections are placed first.
		private bool AssignShrines(DungeonDirectorParams.ShrineParams.ShrineSelectionsInfo info)
		{
			// Portals are appended before the empty check, so island regions alone can make the
			// list non-empty.
			Dictionary<int, int> portalRegions = info != null ? AddIslandPortals(info) : new Dictionary<int, int>();
			if (info == null || info.shrineSelections == null || info.shrineSelections.Count == 0)
			{
				return true;
			}

			List<int> order = new List<int>();
			for (int i = 0; i < info.shrineSelections.Count; i++)
			{
				order.Add(i);
			}
			// Fewest eligible rooms first, selections without a count last, ties by index.
			order.Sort((int a, int b) =>
			{
				int compare = GetEligibilityCount(info, a).CompareTo(GetEligibilityCount(info, b));
				return compare != 0 ? compare : a.CompareTo(b);
			});

			// Shrine nodes reserved so far per tile and size, so a room is never given more
			// shrines of a size than it has nodes.
			Dictionary<TileData, Dictionary<DungeonDirectorParams.ShrineParams.EShrineSize, int>> usedNodes =
				new Dictionary<TileData, Dictionary<DungeonDirectorParams.ShrineParams.EShrineSize, int>>();
			foreach (int selectionIndex in order)
			{
				DungeonDirectorParams.ShrineParams.ShrineDefinition shrineDef = info.shrineSelections[selectionIndex];
				if (shrineDef == null)
				{
					continue;
				}

				int[] eligibilityFlags = null;
				if (info.assignmentFlagsPerSize != null)
				{
					info.assignmentFlagsPerSize.TryGetValue(shrineDef.size, out eligibilityFlags);
				}
				// This selection's bit in the per-slot eligibility masks.
				int selectionFlag = 1 << selectionIndex;

				List<TileData> candidates = new List<TileData>();
				foreach (TileData tile in m_roomTiles)
				{
					DungeonRoomParams room;
					if (!tile.isUsed || !m_tileRooms.TryGetValue(tile, out room))
					{
						continue;
					}
					int used = 0;
					Dictionary<DungeonDirectorParams.ShrineParams.EShrineSize, int> tileNodes;
					if (usedNodes.TryGetValue(tile, out tileNodes))
					{
						tileNodes.TryGetValue(shrineDef.size, out used);
					}
					// Rooms whose nodes of this size are all taken are skipped.
					if (GetShrineNodeCount(room, shrineDef.size) <= used)
					{
						continue;
					}
					int portalRegion;
					// A portal selection looks only at its region (-1 allows any); any other
					// selection needs its bit in the mask of the tile's path slot, and no masks
					// for its size means every room with a free node qualifies.
					if (portalRegions.TryGetValue(selectionIndex, out portalRegion)
						? portalRegion >= 0 && tile.regionNumber != portalRegion
						: eligibilityFlags != null && eligibilityFlags.Length > 0 && (eligibilityFlags[GetShrineSlot(tile, eligibilityFlags.Length)] & selectionFlag) == 0)
					{
						continue;
					}
					candidates.Add(tile);
				}
				if (candidates.Count == 0)
				{
					return false;
				}

				// Selections pick in order, so an early pick can take the last fitting node a
				// later selection needed and make that one fail.
				TileData chosen = candidates[m_random.Next(0, candidates.Count)];
				chosen.shrineIndicesToAssign.Add(selectionIndex);
				if (!usedNodes.ContainsKey(chosen))
				{
					usedNodes.Add(chosen, new Dictionary<DungeonDirectorParams.ShrineParams.EShrineSize, int>());
				}
				int count;
				usedNodes[chosen].TryGetValue(shrineDef.size, out count);
				usedNodes[chosen][shrineDef.size] = count + 1;
			}
			return true;
		}

		private static int GetEligibilityCount(DungeonDirectorParams.ShrineParams.ShrineSelectionsInfo info, int selectionIndex)
		{
			if (info.selectionRoomEligibilityCounts != null && selectionIndex < info.selectionRoomEligibilityCounts.Count)
			{
				return info.selectionRoomEligibilityCounts[selectionIndex];
			}
			// Selections without a count sort after all others.
			return int.MaxValue;
		}

		private static int GetShrineNodeCount(DungeonRoomParams room, DungeonDirectorParams.ShrineParams.EShrineSize size)
		{
			int count = 0;
			if (room.m_shrineNodeCounts != null)
			{
				foreach (DungeonRoomParams.ShrineNodeParams nodeParams in room.m_shrineNodeCounts)
				{
					if (nodeParams != null && nodeParams.size == size)
					{
						// Quantities below zero add nothing.
						count += Mathf.Max(0, nodeParams.quantity);
					}
				}
			}
			return count;
		}

		// The entry of a per-critical-path-position array (of the given length) that a tile falls in.
		private int GetShrineSlot(TileData tile, int slotCount)
		{
			// E.g. criticalPathLength 11, path index 5 and 3 slots: 5 / 10 = 0.5, times 2 gives
			// slot 1; the clamp keeps tiles beyond the path end in the last slot.
			float fraction = criticalPathLength > 1 ? (float)GetPathIndex(tile) / (criticalPathLength - 1) : 0f;
			return Mathf.Clamp(Mathf.RoundToInt(fraction * (slotCount - 1)), 0, slotCount - 1);
		}

		private int GetPathIndex(TileData tile)
		{
			int pathIndex;
			if (m_pathIndices.TryGetValue(tile, out pathIndex))
			{
				return pathIndex;
			}
			// Tiles that EvalulateCriticalPathRooms did not index fall back to their distance.
			return tile.distanceFromStartTile;
		}

		// Whether the room has an exit for every connection of the tile (entrance and exits used as the
		// exit usage allows) and uses all of its required exits; perfect when its exits are exactly the tile's.
		private bool RoomFitsTile(DungeonRoomParams room, TileData tile, out bool isPerfectFit)
		{
			isPerfectFit = false;
			int neededFlags = tile.requiredExitDirFlags;
			// Tiles without a parent or start side get None, so no EntranceOnly exit is usable
			// there and every ExitOnly exit is.
			ECardinalDirection entranceDir = GetEntranceDirection(tile);
			int exitFlags = 0;
			int requiredFlags = 0;
			int usableFlags = 0;
			if (room.m_exitDirections != null)
			{
				foreach (SExitParams exitParams in room.m_exitDirections)
				{
					int flag = GetFlagForDir(exitParams.exitDirection);
					if (flag == 0)
					{
						continue;
					}
					exitFlags |= flag;
					if (exitParams.required)
					{
						requiredFlags |= flag;
					}
					bool isEntrance = exitParams.exitDirection == entranceDir;
					// Any works on every side, EntranceOnly only on the entrance side and ExitOnly
					// only on the other sides.
					if (exitParams.usage == EExitUsage.Any
						|| (isEntrance && exitParams.usage == EExitUsage.EntranceOnly)
						|| (!isEntrance && exitParams.usage == EExitUsage.ExitOnly))
					{
						usableFlags |= flag;
					}
				}
			}
			// Every check writes the room's exit masks back onto the room.
			room.exitFlags = exitFlags;
			room.requiredExits = requiredFlags;

			// Fails when the tile needs a side the room cannot use, or the room requires a side
			// the tile does not need; e.g. tile N|E and room exits N, E, S with S not required
			// fits, not perfectly, and is taken only if m_useForAnyFit.
			if ((neededFlags & ~usableFlags) != 0 || (requiredFlags & ~neededFlags) != 0)
			{
				return false;
			}
			isPerfectFit = exitFlags == neededFlags;
			return isPerfectFit || room.m_useForAnyFit;
		}

		private ECardinalDirection GetEntranceDirection(TileData tile)
		{
			// The start tile enters through the dungeon's start side, any other tile through the
			// side facing the tile it was grown from.
			if (tile == m_startTile)
			{
				return startDirection;
			}
			TileData parent;
			if (m_parentTiles.TryGetValue(tile, out parent))
			{
				foreach (ECardinalDirection dir in s_directions)
				{
					if (GetNextTileInDirection(tile, dir) == parent)
					{
						return dir;
					}
				}
			}
			return ECardinalDirection.None;
		}

		private void AddTile(TileData from, TileData to, ECardinalDirection dir)
		{
			to.isUsed = true;
			// Bits on both sides make the tiles linked; the parent is kept for the entrance side.
			from.requiredExitDirFlags |= GetFlagForDir(dir);
			to.requiredExitDirFlags |= GetFlagForDir(dir.Flip());
			m_parentTiles[to] = from;
		}

		private List<ECardinalDirection> GetFreeDirections(TileData tile)
		{
			List<ECardinalDirection> freeDirs = new List<ECardinalDirection>();
			foreach (ECardinalDirection dir in s_directions)
			{
				TileData neighbor = GetNextTileInDirection(tile, dir);
				// Free means inside the grid and unused, whatever the links.
				if (neighbor != null && !neighbor.isUsed)
				{
					freeDirs.Add(dir);
				}
			}
			return freeDirs;
		}

		// The used tile in that direction if both tiles have the exit towards each other.
		private TileData GetLinkedTile(TileData tile, ECardinalDirection dir)
		{
			TileData neighbor = GetNextTileInDirection(tile, dir);
			// Off-grid and unused neighbours give null even when the bit is set, as on the start
			// tile's entrance side.
			if (neighbor != null && neighbor.isUsed && (tile.requiredExitDirFlags & GetFlagForDir(dir)) != 0
				&& (neighbor.requiredExitDirFlags & GetFlagForDir(dir.Flip())) != 0)
			{
				return neighbor;
			}
			return null;
		}

		// Breadth-first distances from the start tile over the connected tiles.
		private void ComputeDistances()
		{
			if (m_startTile == null)
			{
				return;
			}
			HashSet<TileData> visited = new HashSet<TileData>();
			Queue<TileData> queue = new Queue<TileData>();
			// Tiles not reached keep their old distance; visited.Add is false on repeats, so each
			// tile keeps the first, shortest distance found.
			m_startTile.distanceFromStartTile = 0;
			visited.Add(m_startTile);
			queue.Enqueue(m_startTile);
			while (queue.Count > 0)
			{
				TileData tile = queue.Dequeue();
				foreach (ECardinalDirection dir in s_directions)
				{
					TileData neighbor = GetLinkedTile(tile, dir);
					if (neighbor != null && visited.Add(neighbor))
					{
						neighbor.distanceFromStartTile = tile.distanceFromStartTile + 1;
						queue.Enqueue(neighbor);
					}
				}
			}
		}

		// Percentages may be given as 0..1 or as 0..100.
		private static float GetFraction(float value)
		{
			// E.g. 0.4 stays 0.4 and 40 becomes 0.4; exactly 1 stays 1, that is 100%.
			return value > 1f ? value * 0.01f : value;
		}
	}
}

using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace BC {
	public class DungeonSavePoint : MonoBehaviour, ISaveable {
		Transform m_cachedTransform;

		static DungeonSavePoint currentSavePoint { get; set; }

		/// <summary>
		/// 131072 bytes. A MemoryStream over a fixed buffer cannot grow, so writing a party larger
		/// than this throws.
		/// </summary>
		const int MAX_FIGHTER_STATS_SIZE = 32 * 1024 * 4; // size max hero size * 4 heroes.

		List<FighterStats> m_savedFighterStats = new List<FighterStats>();

		public Transform cachedTransform {
			get {
				if (m_cachedTransform == null) {
					m_cachedTransform = transform;
				}
				return m_cachedTransform;
			}
		}

		/// <summary>
		/// occupiedRoom stays null when the save point is not under a Room.
		/// </summary>
		void Start() {
			// Store the room that this save point belongs to.
			occupiedRoom = gameObject.GetComponentInParent<Room>();
		}

		/// <summary>
		/// The 3-unit arrow matches where MoveToSavePoint places the player. Its two 0.4-unit head
		/// strokes angle back at 45 degrees.
		/// </summary>
		void OnDrawGizmos() {
			// Draw direction the player spawns.
			var pos = cachedTransform.position;
			var forward = cachedTransform.forward;
			var right = cachedTransform.right;
			var left = (-forward + right).normalized;
			var leftEnd = (-forward - right).normalized;

			var arrowPos = pos + forward * 3.0f;
			Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.75f);

			Gizmos.DrawLine(pos, arrowPos);
			Gizmos.DrawLine(arrowPos, arrowPos + left * 0.4f);
			Gizmos.DrawLine(arrowPos, arrowPos + leftEnd * 0.4f);
		}

		public int savedFighterCount { get; private set; }
		public byte[] savedFightersBuffer { get; private set; }
		public List<FighterStats> savedFighterStats { get { return m_savedFighterStats; } }

		// Tile Location in the dungeon that this save point was placed at, stored so that we know which dead end it was placed.
		public BCDungeon.DungeonLayout.STileLocation tileLocation { get; private set; }

		public Room occupiedRoom { get; private set; }

		// Save current party.
		public void Save() {
			// Each save gets a fresh buffer. savedFighterCount counts heroes written, and Load
			// reads exactly that many.
			savedFightersBuffer = new byte[MAX_FIGHTER_STATS_SIZE];
			savedFighterCount = 0;
			Stream stream = new MemoryStream(savedFightersBuffer, true);
			SaveFileWriter sfw = new SaveFileWriter(stream);
			foreach(var stats in Singleton<GameState>.Instance.GetPartyHeroes()) {
				savedFighterCount++;
				stats.Write(sfw);
			}
			sfw.Close();

			// Set this as current save point for loading into this dungeon directly and also store current tile location in dungeon.
			BCDungeon.DungeonMaster.Instance.currentDungeon.currentDungeonSavePoint = this;
			tileLocation = BCDungeon.DungeonMaster.Instance.currentDungeon.currRoomLocation;

			currentSavePoint = this;
		}

		/// <summary>
		/// Needs an earlier Save, because the buffer and count are not part of the save state.
		/// </summary>
		public void Load() {
			m_savedFighterStats.Clear();

			Stream stream = new MemoryStream(savedFightersBuffer, false);
			SaveFileReader sfr = new SaveFileReader(stream);
			for (int i = 0; i < savedFighterCount; i++) {
				var stats = FighterStats.Read(sfr);
				m_savedFighterStats.Add(stats);
			}
			stream.Close();

			BCDungeon.DungeonMaster.Instance.LoadDungeonSavePoint(this);
		}

		public void MoveToSavePoint() {
			BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position = (cachedTransform.position + (cachedTransform.forward * 3.0f));
		}

		public GameObject visual {
			get {
				return gameObject;
			}
		}


		public class SaveState : BaseSaveState {
			public SaveState(MonoBehaviour beh) : base(beh) {
			}
			public SaveState(string id) : base(id) {
			}

			// Only store tile location for current save point.
			public int tileLocationWidth;
			public int tileLocationLength;

			public bool isCurrentDungeonSavePoint;

			/// <summary>
			/// Must read in the same order Write writes. The tile ints are present only when the
			/// flag is set.
			/// </summary>
			public override void Read (SaveFileReader sfr)
			{
				base.Read (sfr);
				isCurrentDungeonSavePoint = sfr.ReadBool();
				if (isCurrentDungeonSavePoint) {
					tileLocationWidth = sfr.ReadInt();
					tileLocationLength = sfr.ReadInt();
				}
			}

			public override void Write (SaveFileWriter sfw)
			{
				base.Write (sfw);
				sfw.WriteBool(isCurrentDungeonSavePoint);
				if (isCurrentDungeonSavePoint) {
					sfw.WriteInt(tileLocationWidth);
					sfw.WriteInt(tileLocationLength);
				}
			}
			public override void Reset ()
			{
				base.Reset ();
				isCurrentDungeonSavePoint = false;
				tileLocationLength = 0;
				tileLocationWidth = 0;
			}
		}

		// Save and Load to/from save state, only save/load the current, last dungeon save point.
		public BaseSaveState ToSaveState() {
			// Tile location is filled for every save point, but Write keeps it only for the
			// current one.
			return new SaveState(this) { isCurrentDungeonSavePoint = currentSavePoint == this, tileLocationWidth = tileLocation.width, tileLocationLength = tileLocation.length };
		}

		public void FromSaveState(BaseSaveState bss) {
			var state = bss as SaveState;
			if (state != null) {
				// If this was the current save point, overwrite the current save point and tile location.
				if (state.isCurrentDungeonSavePoint) {
					currentSavePoint = this;
					tileLocation = new BCDungeon.DungeonLayout.STileLocation(){ width = state.tileLocationWidth, length = state.tileLocationLength };

					BCDungeon.DungeonMaster.Instance.currentDungeon.currRoomLocation = tileLocation;
				}
			}
		}

	}
}

using System.Collections.Generic;
using UnityEngine;

namespace BC
{
	/// <summary>
	/// One line of the dungeon codex (CodexUI): a number, a progress bar or an event, read from the gameplay
	/// stats that GameState keeps ("dungeonEntered", "containersLooted", "totalMonsters", ...).
	/// Summary entries read the stat over the whole game ("|stat|statObjectId"); SingleDungeon entries read
	/// it for the dungeon shown ("|stat|dungeonId|statObjectId").
	/// Loaded from records|DungeonCodexRecords; the order of the table is the order of the codex.
	/// </summary>
	public class DungeonCodexRecord : BaseRecord<DungeonCodexRecord>
	{
		public enum ECodexEntryType
		{
			Stat,		///< A name and a number
			Bar,		///< A name, "value / max" and a progress bar
			Event		///< Unknown until its stat is non zero, then its name and flavour text
		}

		public enum ECodexEntryCategory
		{
			Summary,		///< The codex page of the whole game
			SingleDungeon	///< The codex page of one dungeon
		}

		public LocString name;
		public LocString flavorText;

		public ECodexEntryCategory category;
		public ECodexEntryType type;
		public string dungeonId;		///< SingleDungeon entries: only on this dungeon's page; blank = on every dungeon's page

		public string statName;			///< The gameplay stat shown (GameState.GetGameplayStat event name)
		public string statObjectId;		///< Optional object id within the stat (e.g. a monster id)
		public string maxStatName;		///< Bar entries: the gameplay stat holding the maximum (e.g. totalMonsters)
		public int maxValue;			///< Bar entries: the maximum when maxStatName is blank
		public bool isTime;				///< The stat is in seconds and shown as time played
		public bool hideIfZero;			///< Show nothing (not even "unknown") while the stat is zero

		public DungeonCodexRecord()
		{}

		public override void OnCreationComplete()
		{
			name = CreateLocString("name");
			flavorText = CreateLocString("flavorText");
		}

		/// <summary>
		/// The entries of the given type on a codex page, in table order. dungeonId is the dungeon of a
		/// SingleDungeon page (ignored for the Summary page).
		/// </summary>
		public static List<DungeonCodexRecord> GetCodexEntries(ECodexEntryCategory category, string dungeonId, ECodexEntryType type)
		{
			List<DungeonCodexRecord> entries = new List<DungeonCodexRecord>();

			foreach (DungeonCodexRecord record in All)
			{
				if (record.category != category || record.type != type)
				{
					continue;
				}

				if (category == ECodexEntryCategory.SingleDungeon && !record.dungeonId.Blank() && record.dungeonId != dungeonId)
				{
					continue;
				}

				entries.Add(record);
			}

			return entries;
		}

		/// <summary>
		/// The stat's current value, for the given dungeon (blank = over the whole game).
		/// </summary>
		public int GetValue(string dungeonId)
		{
			return GetStat(statName, dungeonId, statObjectId);
		}

		/// <summary>
		/// The value a Bar entry is measured against, for the given dungeon (blank = over the whole game); at least 1.
		/// </summary>
		public int GetMaxValue(string dungeonId)
		{
			int max = maxStatName.Blank() ? maxValue : GetStat(maxStatName, dungeonId, string.Empty);
			return Mathf.Max(1, max);
		}

		/// <summary>
		/// The value as shown: "value" for a Stat, "value / max" for a Bar; empty when hideIfZero and the value is zero.
		/// </summary>
		public string GetStatText(string dungeonId)
		{
			int value = GetValue(dungeonId);
			if (hideIfZero && value == 0)
			{
				return string.Empty;
			}

			string valueText = FormatValue(value);
			if (type == ECodexEntryType.Bar)
			{
				return string.Format("{0} / {1}", valueText, FormatValue(GetMaxValue(dungeonId)));
			}

			return valueText;
		}

		private string FormatValue(int value)
		{
			if (isTime)
			{
				return Singleton<Localization>.Instance.GetTimePlayed(value);
			}

			return value.ToString();
		}

		private static int GetStat(string eventName, string dungeonId, string objectId)
		{
			if (eventName.Blank())
			{
				return 0;
			}

			if (dungeonId.Blank())
			{
				return Singleton<GameState>.Instance.GetGameplayStat(eventName, objectId, string.Empty);
			}

			return Singleton<GameState>.Instance.GetGameplayStat(eventName, dungeonId, objectId);
		}
	}
}

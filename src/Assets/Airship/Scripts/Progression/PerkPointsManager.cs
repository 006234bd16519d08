using UnityEngine;
using System.Collections.Generic;

namespace BC
{
	/// <summary>
	/// Tracks which awardable perk point records are unlocked and saves them as a list of ids. The
	/// per-level perk point table is static and shared by all instances.
	/// </summary>
	public class PerkPointsManager : Singleton<PerkPointsManager>, ISaveState
	{
		private List<AwardablePerkPointRecord> m_unlockedAwardablePerkPoints = new List<AwardablePerkPointRecord>();

		private static LocString perkPointUnlockedLocStr { get; set; }
		private static LocString multiplePerkPointsUnlockedLocStr { get; set; }

		public PerkPointsManager() : base()
		{
			// The strings are static and built only once, so later instances reuse them.
			if (perkPointUnlockedLocStr == null)
				perkPointUnlockedLocStr = new LocString("Toast/HeroSinglePerkPointUnlocked");
			if (multiplePerkPointsUnlockedLocStr == null)
				multiplePerkPointsUnlockedLocStr = new LocString("Toast/HeroMultiplePerkPointsUnlocked");
		}

		static public int PerksUnlockedLevel { get; set; }

		static public int[] PerkLevels { get; private set; }

		/// <summary>
		/// levels is indexed by hero level. PerksUnlockedLevel becomes the first index with a
		/// nonzero entry, e.g. {0,0,1,...} gives 2. If every entry is zero, it keeps its previous
		/// value.
		/// </summary>
		static public void SetPerkLevels(int[] levels)
		{
			PerkLevels = levels;

			// calculate first level that unlocks perks
			for (int i = 0; i < PerkLevels.Length; ++i)
			{
				if (PerkLevels[i] != 0)
				{
					PerksUnlockedLevel = i;
					break;
				}
			}
		}

		~PerkPointsManager()
		{
			m_unlockedAwardablePerkPoints = null;
		}

		public void Reset()
		{
			m_unlockedAwardablePerkPoints.Clear();
		}

		public void Write(SaveFileWriter sfw)
		{
			// The format is an int count followed by one id string per record. Read expects the
			// same order.
			sfw.WriteInt(m_unlockedAwardablePerkPoints.Count);

			foreach(var rec in m_unlockedAwardablePerkPoints)
			{
				sfw.WriteString(rec.id);
			}
		}

		public void Read(SaveFileReader sfr)
		{
			m_unlockedAwardablePerkPoints.Clear();

			// Saves before version 45 hold no perk point data, so the list stays empty for them.
			if (sfr.version >= 45)
			{
				// get the count of unlocked awardable perk points
				int count = sfr.ReadInt();

				// read each of the unlocked perk point records
				for (int i = 0; i < count; i++)
				{
					// get the id
					string id = sfr.ReadString();
					// Ids with no matching record are skipped, and a duplicated id is added only
					// once.
					AwardablePerkPointRecord rec = BaseRecord<AwardablePerkPointRecord>.Find(id);

					if (rec != null)
					{
						// As a safety for shipping (for now), make sure it only gets added once.
						if (m_unlockedAwardablePerkPoints.IndexOf(rec) == -1)
						{
							m_unlockedAwardablePerkPoints.Add(rec);
						}
					}
				}
			}
		}

		public bool IsPerkPointUnlocked(AwardablePerkPointRecord rec)
		{
			return rec != null && m_unlockedAwardablePerkPoints.IndexOf(rec) != -1;
		}

		public bool IsPerkPointUnlocked(string id)
		{
			AwardablePerkPointRecord rewardPointRecord = BaseRecord<AwardablePerkPointRecord>.Find(id);
			return IsPerkPointUnlocked(rewardPointRecord);
		}

		public void UnlockPerkPoint(AwardablePerkPointRecord rec)
		{
			// Null and already unlocked records are ignored, so toasts and perk recalculation
			// happen once per record.
			if (rec != null && !IsPerkPointUnlocked(rec))
			{
				m_unlockedAwardablePerkPoints.Add(rec);

				// now check to see if this reward point applies to any heroes, then show messages and see if that level needs to recalc available perks
				List<FighterStats> heroes = GameState.Instance.GetAllHeroes();
				foreach(FighterStats hero in heroes)
				{
					int pointRewardCount = rec.GetRewardPointsFor(hero.record.id);
					if (pointRewardCount > 0)
					{
						// Locked heroes get no toast but still have their perks recalculated.
						if (hero.isUnlocked)
						{
							string message = pointRewardCount > 1 ? multiplePerkPointsUnlockedLocStr.Format(hero.record.name, pointRewardCount) : perkPointUnlockedLocStr.Format(hero.record.name);
							ToastManager.Instance.AddEntry(hero.record.portrait, message, "loot_get_perk");
						}
						hero.CalculatePerks();
					}
				}
			}
		}

		public void UnlockPerkPoint(string id)
		{
			AwardablePerkPointRecord rewardPointRecord = BaseRecord<AwardablePerkPointRecord>.Find(id);
			UnlockPerkPoint(rewardPointRecord);
		}

		public int GetTotalPerkPointsForHero(FighterStats stats)
		{
			int pointCount = 0;

			// HP selectable perk points don't count towards HP goal
			// add points up to my level to goal
			int heroLevel = stats.level + Singleton<GlobalVars>.Instance.selectablePerkUnlockLevelModifier;
			for (int i = 1; i <= heroLevel && i < PerkLevels.Length; ++i)
			{
				pointCount += PerkLevels[i];
			}

			// then add unlocks from hero stats that influence the goal.
			foreach(AwardablePerkPointRecord rec in m_unlockedAwardablePerkPoints)
			{
				pointCount += rec.GetRewardPointsFor(stats.record.id);
			}

			return pointCount;
		}

		public int GetMinPerkPointsForLevel(int level)
		{
			// This method only returns the currently unlocked (not available) perk points.
			// Available points are calculated in FighterStats.CalculatePerks()
			int pointCount = 0;

			// HP selectable perk points don't count towards HP goal
			// add points up to my level to goal
			int perkUnlockLevelModifier = level + Singleton<GlobalVars>.Instance.selectablePerkUnlockLevelModifier;
			// Besides the shifted level and the table end, this sum is also capped at
			// maxFighterLevel.
			for (int i = 1; i <= perkUnlockLevelModifier && i <= Singleton<GlobalVars>.Instance.maxFighterLevel && i < PerkLevels.Length; ++i)
			{
				pointCount += PerkLevels[i];
			}

			//Add all points up to maxFighterLevel for NG+
			if (GameState.Exists && GameState.Instance.IsNewGamePlus() == true)
			{
				for (int i = 1; i <= Singleton<GlobalVars>.Instance.maxFighterLevel && i < PerkLevels.Length; ++i)
				{
					pointCount += PerkLevels[i];
				}
			}

			return pointCount;
		}

		public int GetPerkPointsBetweenLevels(int oldLevel, int newLevel)
		{
			int pointCount = 0;

			// point cost to go from old to new level
			int heroLevel = newLevel + Singleton<GlobalVars>.Instance.selectablePerkUnlockLevelModifier;
			// Sums the entries after the shifted old level up to the shifted new level, never
			// below index 1. E.g. old 2, new 4, modifier 0 sums entries 3 and 4. The result is 0
			// when newLevel <= oldLevel.
			for (int i = Mathf.Max(1, oldLevel + Singleton<GlobalVars>.Instance.selectablePerkUnlockLevelModifier + 1); i <= heroLevel && i < PerkLevels.Length; ++i)
			{
				pointCount += PerkLevels[i];
			}

			return pointCount;
		}
	}//class

	internal class PerkPointsConsoleCommands
	{
		[Tilde.ConsoleCommand("unlock_perk_point", "Unlock perk point reward record")]
		static public void Command_EquipRod(string[] vals)
		{
			// Takes exactly one argument, the reward record id.
			if (vals.Length != 1)
			{
				Debug.LogFormat("usage: unlock_perk_point [perk_point_reward_id]");
				return;
			}

			// get the reward id
			string rewardID = vals[0];
			// get the perk point reward record
			AwardablePerkPointRecord rec = BaseRecord<AwardablePerkPointRecord>.Find(rewardID);

			if (rec != null)
			{
				// unlock the perk point reward for all heroes
				PerkPointsManager.Instance.UnlockPerkPoint(rec);
			}
			else
			{
				Debug.LogFormat("No PerkPointRewardRecord found with id {0}", rewardID);
			}
		}
	}

}

/*
 * Tracks bestiary discovery, beast perk unlocks and beastmaster hunt quests by listening to
 * gameplay events from SimpleEventSystem. Seen, killed and ability-witnessed events mark bestiary
 * entries as new and record which kinds of combat knowledge changed, so the UI can show those new
 * tags and clear them later. Gameplay stat events unlock each perk whose threshold is reached,
 * show a toast for it and cast its buffs on the party heroes. A hunt quest moves from Incomplete
 * to Killed, on a matching kill event or a direct call, and then to Completed when its rewards are
 * paid. The new tags, the unlocked perks and the quest states are saved and restored through
 * ISaveState in a fixed order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;

namespace BC
{
	public class BestiaryManager : Singleton<BestiaryManager>, ISaveState
	{
		/// <summary>
		/// Static, so the icon and toast strings are shared by every instance; the constructor
		/// fills each one only while it is still null.
		/// </summary>
		private static ResourceRef<Sprite> perkIcon { get; set; }
		private static LocString perkUnlockedLocStr { get; set; }

		private static LocString beastEntryUnlockedStr { get; set; }

		/// <summary>
		/// Keyed by common bestiary id. A key's presence is that entry's new tag, and its list
		/// holds the knowledge kinds revealed since the tag was last cleared, possibly with
		/// repeats.
		/// </summary>
		private Dictionary<string, List<FighterRecord.CombatKnowledge>> m_updatedBeasts = new Dictionary<string, List<FighterRecord.CombatKnowledge>>();

		private List<BeastPerkRecord> m_unlockedBeastPerks = new List<BeastPerkRecord>();
		/// <summary>
		/// Hunt progress per quest record. A record with no key reads as None; Reset, ResetHunts
		/// and loading a newer save give every record an Incomplete entry.
		/// </summary>
		private Dictionary<BeastmasterQuestRecord, BeastmasterQuestState> m_beastmasterQuestStates = new Dictionary<BeastmasterQuestRecord, BeastmasterQuestState>();

		public ReadOnlyCollection<FighterRecord> beastList { get; private set; }

		public BestiaryManager()
		{
			if (perkIcon == null)
			{
				perkIcon = Singleton<ResourceSystem>.Instance.Load<Sprite>("ui_icons|UI_Perks_PageIconWhite");
				perkIcon.AddRef();
			}

			if (perkUnlockedLocStr == null)
			{
				perkUnlockedLocStr = new LocString("Toast/BeastPerkUnlocked");
			}
			
			if (beastEntryUnlockedStr == null)
			{
				beastEntryUnlockedStr = new LocString("Toast/BeastEntryUnlocked");
			}

			// The finalizer deregisters these handlers with the same delegates.
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("monsterSeen", OnMonsterSeen);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("monsterKilled", OnMonsterKilled);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("abilityWitnessed", OnAbilityWitnessed);

			beastList = FighterRecord.GetBestiaryList().AsReadOnly();

			// One registration per perk record, keyed by that record's unlock statistic, so the
			// stat events that perks depend on reach OnGameplayStatIncreased.
			foreach (var beastPerkRec in BeastPerkRecord.All)
			{
				Singleton<SimpleEventSystem>.Instance.RegisterEventListener(beastPerkRec.unlockStatistic, OnGameplayStatIncreased);
			}
		}

		~BestiaryManager()
		{
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("monsterSeen", OnMonsterSeen);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("monsterKilled", OnMonsterKilled);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("abilityWitnessed", OnAbilityWitnessed);
			
			foreach (var beastPerkRec in BeastPerkRecord.All)
			{
				Singleton<SimpleEventSystem>.Instance.DeregisterEventListener(beastPerkRec.unlockStatistic, OnGameplayStatIncreased);
			}
		}

		private void OnMonsterSeen(GenericContainer data)
		{
			string objectID;
			if (data.Get("objectID", out objectID) && !string.IsNullOrEmpty(objectID))
			{
				var fighterRec = FighterRecord.Find(objectID);
				// Only the first sighting tags the entry. It is skipped when the common entry is
				// already tagged or when HasBeastBeenSeen(1) reports it seen. A new tag starts
				// with an empty knowledge list.
				if (fighterRec != null && !m_updatedBeasts.Keys.Contains(fighterRec.commonBestiaryId) && !fighterRec.HasBeastBeenSeen(1))
				{
					m_updatedBeasts.Add(fighterRec.commonBestiaryId, new List<FighterRecord.CombatKnowledge>());

					if (BigBookUI.Instance.IsPageUnlocked(BigBookUI.Page.Bestiary) && GlobalVars.Instance.bestiaryToasts)
					{
						// The toast uses the common bestiary record, so variants announce the
						// shared entry's name and portrait. It appears only once the bestiary page
						// is unlocked and bestiary toasts are turned on.
						var useFighterRec = FighterRecord.Find(fighterRec.commonBestiaryId);
						var toastText = beastEntryUnlockedStr.Format(useFighterRec.name);

						ToastManager.Instance.AddEntry(useFighterRec.portrait, toastText);
					}
				}
			}
		}

		private void OnMonsterKilled(GenericContainer data)
		{
			string objectID;
			int count = 0;
			if (data.Get("objectID", out objectID) && !string.IsNullOrEmpty(objectID))
			{
				var fighterRec = FighterRecord.Find(objectID);
				if (fighterRec != null)
				{
					BeastmasterQuestRecord matchRec = null;
					// Scans every quest. If several incomplete quests target this fighter, the
					// last one enumerated is the one marked Killed, so at most one quest changes
					// per event.
					foreach (var quest in m_beastmasterQuestStates.Keys)
					{
						if (m_beastmasterQuestStates[quest] == BeastmasterQuestState.Incomplete && quest.target == fighterRec)
						{
							matchRec = quest;
						}
					}

					if (matchRec != null)
					{
						m_beastmasterQuestStates[matchRec] = BeastmasterQuestState.Killed;
						ToastManager.Instance.ShowQuestKillToast(matchRec);
					}
					
					data.Get("count", out count);

					// The knowledge change is computed over a kill range that starts at the
					// current tally and is extended by the event's count; with a tally of 3 and a
					// count of 2, the range is 3 to 5.
					int killsBegin = fighterRec.GetBeastNumberKilled();
					int killsEnd = killsBegin + count;
					List<FighterRecord.CombatKnowledge> change = fighterRec.GetChangedKnowledgeOnKill(killsBegin, killsEnd);
					
					// Changes are added to an existing tag's list, or they create the tag, so
					// several kills made before the entry is viewed accumulate.
					if (change.Count > 0)
					{
						if (m_updatedBeasts.Keys.Contains(fighterRec.commonBestiaryId))
						{
							m_updatedBeasts[fighterRec.commonBestiaryId].AddRange(change);
						}
						else
						{
							m_updatedBeasts.Add(fighterRec.commonBestiaryId, change);
						}
					}

					// Equality test against the common entry's threshold: with a threshold of 10,
					// the completion stat is raised when the tally reads exactly 10.
					if (fighterRec.GetBeastNumberKilled() == fighterRec.commonBestiaryFighterRec.numToKillForMaxCombatKnowledge)
					{
						Singleton<GameState>.Instance.IncreaseGameplayStat("monsterCompleted");
					}
				}
			}
		}

		private void OnAbilityWitnessed(GenericContainer data)
		{
			string objectID;
			string secondObjectID;
			// secondObjectID identifies the fighter whose entry is tagged, and objectID only takes
			// part in the stat lookup. Both must be present and non-empty.
			if (data.Get("objectID", out objectID) && !string.IsNullOrEmpty(objectID) && data.Get("secondObjectID", out secondObjectID)  && !string.IsNullOrEmpty(secondObjectID))
			{
				var fighterRec = FighterRecord.Find(secondObjectID);
				if (fighterRec != null && !fighterRec.IsHero() && fighterRec.unlockKnowledgeViaWitnessing)
				{
					// A stat of zero for this pair counts as the first sighting, which adds both
					// ability names and ability descriptions to the entry's changed knowledge.
					// Heroes and fighters without witnessing unlocks are ignored.
					int count = GameState.Instance.GetGameplayStat("abilityWitnessed", objectID, secondObjectID);
					bool firstAbilityWitnessed = count == 0;
					if (firstAbilityWitnessed)
					{
						if (!m_updatedBeasts.Keys.Contains(fighterRec.commonBestiaryId))
						{
							m_updatedBeasts.Add(fighterRec.commonBestiaryId, new List<FighterRecord.CombatKnowledge>());
						}

						m_updatedBeasts[fighterRec.commonBestiaryId].Add(FighterRecord.CombatKnowledge.CombatAbilityNames);
						m_updatedBeasts[fighterRec.commonBestiaryId].Add(FighterRecord.CombatKnowledge.CombatAbilityDescs);
					}
				}
			}
		}

		private void OnGameplayStatIncreased(GenericContainer data)
		{
			string key;
			int count;
			if (data.Get("key", out key) && !string.IsNullOrEmpty(key) && data.Get("count", out count))
			{
				var perks = BeastPerkRecord.FindPerksForStat(key);
				foreach (var perk in perks)
				{
					// A perk unlocks once the stat count reaches its unlockValue: with an
					// unlockValue of 10, a count of 10 unlocks it and a count of 9 does not. The
					// Contains check keeps an unlocked perk from showing its toast or casting its
					// buffs again.
					if (perk.unlockValue <= count && !m_unlockedBeastPerks.Contains(perk))
					{
						m_unlockedBeastPerks.Add(perk);
						ToastManager.Instance.AddEntry(perkIcon, perkUnlockedLocStr.Format(perk.name));
						Singleton<GameState>.Instance.IncreaseGameplayStat("uniqueBeastPerkUnlocked");
						// Each hero in the party casts every buff of the perk on itself, with Perk
						// as the cause.
						foreach (var stats in GameState.Instance.GetPartyHeroes())
						{
							foreach (var buff in perk.buffs)
							{
								stats.CastBuff(stats, buff, 0.0f, 0.0f, 1, CombatBuffInstance.Cause.Perk);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A read-only wrapper over the live list, so perks unlocked later also appear in it.
		/// </summary>
		public ReadOnlyCollection<BeastPerkRecord> GetUnlockedBeastPerks()
		{
			return m_unlockedBeastPerks.AsReadOnly();
		}

		public bool HasNewTag(string monsterID)
		{
			return m_updatedBeasts.Keys.Contains(monsterID);
		}
		
		/// <summary>
		/// True only if the entry is tagged and this knowledge kind is in its list; ClearNewTag
		/// removes both the tag and the list.
		/// </summary>
		public bool IsKnowledgeUpdated(string monsterID, FighterRecord.CombatKnowledge knowledge)
		{
			return m_updatedBeasts.Keys.Contains(monsterID) && m_updatedBeasts[monsterID].Contains(knowledge);
		}

		public void ClearNewTag(string monsterID)
		{
			m_updatedBeasts.Remove(monsterID);
		}

		public enum BeastmasterQuestState
		{
			None,
			Incomplete,
			Killed,
			Completed,
		}

		/// <summary>
		/// A record absent from the dictionary reports None instead of throwing.
		/// </summary>
		public BeastmasterQuestState GetBeastmasterQuestState(BeastmasterQuestRecord rec)
		{
			if (m_beastmasterQuestStates.ContainsKey(rec))
			{
				return m_beastmasterQuestStates[rec];
			}

			return BeastmasterQuestState.None;
		}

		/// <summary>
		/// Moves a quest from Incomplete to Killed and returns true; in any other state the quest
		/// is left alone and the call returns false.
		/// </summary>
		public bool KillBeastmasterQuestTarget(BeastmasterQuestRecord rec)
		{
			if (GetBeastmasterQuestState(rec) == BeastmasterQuestState.Incomplete)
			{
				m_beastmasterQuestStates[rec] = BeastmasterQuestState.Killed;
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Only a Killed quest pays out: the item if one is set, then gold and shadow coins if
		/// positive. The completion event then fires and the state becomes Completed, so a second
		/// call returns false without paying again.
		/// </summary>
		public bool CompleteBeastmasterQuest(BeastmasterQuestRecord rec)
		{
			if (GetBeastmasterQuestState(rec) == BeastmasterQuestState.Killed)
			{
				if (rec.itemReward != null)
				{
					Singleton<GameState>.Instance.inventory.CreateItem(rec.itemReward, 1, true, true);
				}
				
				if (rec.goldReward > 0)
				{
					Singleton<GameState>.Instance.inventory.AddCurrency(Inventory.Currency.Gold, rec.goldReward);
				}
				if (rec.shadowCoinReward > 0)
				{
					Singleton<GameState>.Instance.inventory.AddCurrency(Inventory.Currency.ShadowCoin, rec.shadowCoinReward);
				}
				
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("beastmasterQuestComplete");
				m_beastmasterQuestStates[rec] = BeastmasterQuestState.Completed;
				return true;
			}

			return false;
		}

		/// <summary>
		/// The number of completed monsters divided by the size of the bestiary; for example, 12 of
		/// 48 gives 0.25.
		/// </summary>
		public float GetBestiaryProgress()
		{
			var stat = GameState.Instance.GetGameplayStat("monsterCompleted", string.Empty, string.Empty);
			var total = beastList.Count;
			
			return stat/ (float)total;
		}
		
		/// <summary>
		/// Read must mirror this layout: the tag count, then for each tag its id, its knowledge
		/// count and each knowledge as an int; the perk count and the perk ids; the quest count,
		/// then each quest id and its state as an int.
		/// </summary>
		public void Write(SaveFileWriter sfw)
		{
			sfw.WriteInt(m_updatedBeasts.Count);
			foreach (var key in m_updatedBeasts.Keys)
			{
				sfw.WriteString(key);
				var count = m_updatedBeasts[key].Count;
				sfw.WriteInt(count);
				for (int i = 0; i < count; i++)
				{
					sfw.WriteInt((int)m_updatedBeasts[key][i]);
				}
			}

			sfw.WriteInt(m_unlockedBeastPerks.Count);
			foreach (var beastPerkRecord in m_unlockedBeastPerks)
			{
				sfw.WriteString(beastPerkRecord.id);
			}

			sfw.WriteInt(m_beastmasterQuestStates.Keys.Count);
			foreach (var rec in m_beastmasterQuestStates.Keys)
			{
				sfw.WriteString(rec.id);
				sfw.WriteInt((int)m_beastmasterQuestStates[rec]);
			}
		}

		public void Read(SaveFileReader sfr)
		{
			var count = sfr.ReadInt();
			m_updatedBeasts.Clear();
			for (int i = 0; i < count; i++)
			{
				List<FighterRecord.CombatKnowledge> knowledge = new List<FighterRecord.CombatKnowledge>();
				var key = sfr.ReadString();
				int knowledgeCount = sfr.ReadInt();
				for (int j = 0; j < knowledgeCount; j++)
				{
					knowledge.Add((FighterRecord.CombatKnowledge)sfr.ReadInt());
				}
				
				m_updatedBeasts.Add(key, knowledge);
			}

			count = sfr.ReadInt();
			m_unlockedBeastPerks.Clear();
			for (int i = 0; i < count; i++)
			{
				var id = sfr.ReadString();
				// Perk ids that no longer resolve to a record are dropped.
				var beastPerkRec = BeastPerkRecord.Find(id);
				if (beastPerkRec != null)
				{
					m_unlockedBeastPerks.Add(beastPerkRec);
				}
			}

			// Saves below version 89 carry no quest block, and in that case the quest dictionary
			// keeps its current contents.
			if (sfr.version >= 89)
			{
				count = sfr.ReadInt();
				m_beastmasterQuestStates.Clear();
				for (int i = 0; i < count; i++)
				{
					var id = sfr.ReadString();
					var val = (BeastmasterQuestState)sfr.ReadInt();
					var rec = BeastmasterQuestRecord.Find(id);
					if (rec != null)
					{
						m_beastmasterQuestStates.Add(rec, val);
					}
				}
				
				// Any quest record missing from the save is added as Incomplete, so every known
				// record has an entry.
				foreach (var rec in BeastmasterQuestRecord.All)
				{
					if (!m_beastmasterQuestStates.ContainsKey(rec))
					{
						m_beastmasterQuestStates.Add(rec, BeastmasterQuestState.Incomplete);
					}
				}
			}
		}

		/// <summary>
		/// Clears all progress and sets every hunt back to Incomplete; ResetHunts does only the
		/// hunt part.
		/// </summary>
		public void Reset()
		{
			m_updatedBeasts.Clear();
			m_unlockedBeastPerks.Clear();
			m_beastmasterQuestStates.Clear();
			foreach (var rec in BeastmasterQuestRecord.All)
			{
				m_beastmasterQuestStates.Add(rec, BeastmasterQuestState.Incomplete);
			}
		}

		public void ResetHunts()
		{
			m_beastmasterQuestStates.Clear();
			foreach (var rec in BeastmasterQuestRecord.All)
			{
				m_beastmasterQuestStates.Add(rec, BeastmasterQuestState.Incomplete);
			}
		}

		/// <summary>
		/// A console command that calls DebugUnlockAll on every bestiary record.
		/// </summary>
		[Tilde.ConsoleCommand("unlock_all_bestiary", "Unlocks all creatures in the Bestiary with all info")]
		public static void Command_UnlockAllBestiary(string[] vals)
		{
			foreach (var rec in Singleton<BestiaryManager>.Instance.beastList)
			{
				rec.DebugUnlockAll();
			}
		}
	}
}

/*
 * Describes a beast perk loaded from CSV through BaseRecord. A perk holds an unlock statistic and
 * its target value, the monster ids and tags it applies to, and its combat buffs. After loading,
 * OnCreationComplete files each perk under its statistic so that FindPerksForStat can list them.
 * FindPerksForFighter matches perks to a fighter, and GetProgress and IsUnlocked compare the
 * current gameplay stat with the target.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BC
{
    public class BeastPerkRecord : BaseRecord<BeastPerkRecord>
    {
        public LocString name;
        public LocString description;
        public string unlockStatistic;
        public int unlockValue;
        /// <summary>
        /// Shared by every perk and filled in OnCreationComplete, which BaseRecord calls only on a
        /// full load, so it stays null until then.
        /// </summary>
        private static Dictionary<string, List<BeastPerkRecord>> BeastPerksByStat { get; set; }
        public List<string> monsterIds = new List<string>();
        public List<CombatBuffRecord> buffs = new List<CombatBuffRecord>();


        public override void OnCreationComplete()
        {
            name = CreateLocString("name");
            description = CreateLocString("description");


            if (BeastPerksByStat == null)
                BeastPerksByStat = new Dictionary<string, List<BeastPerkRecord>>();

            // Perks that share a statistic go into one list, in load order.
            if (!BeastPerksByStat.ContainsKey(unlockStatistic))
                BeastPerksByStat.Add(unlockStatistic, new List<BeastPerkRecord>());

            BeastPerksByStat[unlockStatistic].Add(this);

        }

        public static ReadOnlyCollection<BeastPerkRecord> FindPerksForFighter(FighterRecord fighterRecord)
        {
            List<BeastPerkRecord> perkList = new List<BeastPerkRecord>();
            // Each perk is added at most once: first by an exact match of the fighter's id against
            // monsterIds, otherwise by its tags.
            foreach (BeastPerkRecord perkRec in BeastPerkRecord.m_cache["id"].Values)
            {
                bool found = false;
                if (!found)
                {
                    //First add all monster-specific perks.
                    foreach (string monsterId in perkRec.monsterIds)
                    {
                        if (fighterRecord.id == monsterId)
                        {
                            perkList.Add(perkRec);
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    // A perk with no tags and no matching monster id is never added. A tagged perk
                    // needs every one of its tags on the fighter, e.g. tags beast,flying match a
                    // fighter tagged beast,flying,large but not one tagged only beast.
                    if (perkRec.tags.Count > 0)
                    {
                        bool allMatch = true;
                        foreach (var perkTag in perkRec.tags)
                        {
                            if (!fighterRecord.HasTag(perkTag))
                            {
                                allMatch = false;
                                break;
                            }
                        }

                        if (allMatch)
                        {
                            perkList.Add(perkRec);
                            found = true;
                        }
                    }
                }
            }
            return new ReadOnlyCollection<BeastPerkRecord>(perkList);
        }

        public static List<BeastPerkRecord> FindPerksForStat(string key)
        {
            List<BeastPerkRecord> perkList = new List<BeastPerkRecord>();
            // Returns a copy, so callers can change it without touching the index; an unknown key
            // gives an empty list.
            if (BeastPerksByStat.ContainsKey(key))
                perkList.AddRange(BeastPerksByStat[key]);
            return perkList;
        }


        public float GetProgress()
        {

            var currentValue = GameState.Instance.GetGameplayStat(this.unlockStatistic);
            var desiredValue = unlockValue;

            // Clamped to 0..1, so overshooting the target still reads as complete: a stat of 12
            // against an unlockValue of 10 gives 1.
            return Mathf.Clamp(currentValue / desiredValue, 0f, 1f);
        }

        public bool IsUnlocked()
        {
            // The exact comparison works because the clamp turns any value at or over the target
            // into exactly 1.
            return GetProgress() == 1;
        }
    }
}

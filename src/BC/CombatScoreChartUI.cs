/*
 * Builds a score breakdown chart from hidden row templates. Populate first clears the previous
 * rows, then clones the templates in top-to-bottom order, and records each clone in entries so the
 * next Clear can destroy it. In an active battle arena it counts kills per fighter difficulty,
 * turns them into points with the arena's point value per tag, and applies the earned multiplier.
 * Otherwise it lists the kill XP, shared bonuses and per-hero bonuses from the AwardXPCalculator,
 * and totals the XP. Awake must run before Populate, because it creates entries and hides the
 * templates.
 */
using System.Collections.Generic;
using BC;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
    public class CombatScoreChartUI : UIBehaviour
    {
        /// <summary>
        /// These labels are static, so all instances share them; only the first Awake that finds
        /// one null creates it.
        /// </summary>
        private static LocString xpLocStr { get; set; }

        private static LocString pointsLocStr { get; set; }

        private static LocString enemiesSlainLocStr { get; set; }

        private static LocString totalXPLocStr { get; set; }

        private static LocString totalPointsLocStr { get; set; }

        /// <summary>
        /// Each template is a scene object hidden in Awake. A Create method clones it under the
        /// template's own parent, so new rows are appended after the existing children in the order
        /// the calls are made.
        /// </summary>
        [SerializeField]
        private GameObject m_scoreEntryTemplate;

        [SerializeField]
        private GameObject m_separatorTemplate;

        [SerializeField]
        private GameObject m_subtotalTemplate;

        [SerializeField]
        private GameObject m_multiplierTemplate;

        [SerializeField]
        private GameObject m_heroBonusTemplate;

        [SerializeField]
        private GameObject m_totalTallyTemplate;

        /// <summary>
        /// This holds every clone made by the Create methods, so Clear can remove them. The
        /// templates themselves are never added to it.
        /// </summary>
        private List<GameObject> entries { get; set; }

        protected override void Awake()
        {
            base.Awake();
            if (xpLocStr == null)
            {
                xpLocStr = new LocString("Stats/xp");
            }
            if (pointsLocStr == null)
            {
                pointsLocStr = new LocString("CombatUI/points");
            }
            if (enemiesSlainLocStr == null)
            {
                enemiesSlainLocStr = new LocString("CombatUI/EnemiesSlain");
            }
            if (totalXPLocStr == null)
            {
                totalXPLocStr = new LocString("CombatUI/TotalXP");
            }
            if (totalPointsLocStr == null)
            {
                totalPointsLocStr = new LocString("CombatUI/TotalScore");
            }
            // Hiding the templates keeps them out of the visible chart; each clone is switched on
            // individually in its Create method.
            entries = new List<GameObject>();
            m_scoreEntryTemplate.SetActive(false);
            m_separatorTemplate.SetActive(false);
            m_subtotalTemplate.SetActive(false);
            m_multiplierTemplate.SetActive(false);
            m_heroBonusTemplate.SetActive(false);
            m_totalTallyTemplate.SetActive(false);
        }

        /// <summary>
        /// This removes the rows of the previous Populate. Unity's Destroy takes effect at the end
        /// of the frame, so the old rows still exist while the new ones are being added in the same
        /// frame.
        /// </summary>
        private void Clear()
        {
            foreach (GameObject entryObject in entries)
            {
                Destroy(entryObject);
            }
            entries.Clear();
        }

        public void Populate(AwardXPCalculator xpCalculator)
        {
            Clear();
            // The arena branch scores in points, and the other branch scores in XP.
            if (BattleArenaManager.Instance.IsActive())
            {
                // Kills are tallied by difficulty name. For example, kills whose difficulty names
                // are A, A and B give {A: 2, B: 1}.
                Dictionary<string, int> enemiesKilledPerDifficulty = new Dictionary<string, int>();
                foreach (AwardXPCalculator.KillInfo kill in xpCalculator.kills)
                {
                    string fighterDifficultyName = kill.fr.GetFighterDifficultyName();
                    if (enemiesKilledPerDifficulty.ContainsKey(fighterDifficultyName))
                    {
                        enemiesKilledPerDifficulty[fighterDifficultyName]++;
                    }
                    else
                    {
                        enemiesKilledPerDifficulty.Add(fighterDifficultyName, 1);
                    }
                }
                int killPoints = 0;
                {
                    foreach (string difficultyTag in enemiesKilledPerDifficulty.Keys)
                    {
                        // Each difficulty gets one row, valued at its count times the arena's
                        // point value for that tag. For example, 2 kills at a value of 50 give
                        // 100. The rows follow the dictionary's enumeration order.
                        int difficultyPoints = enemiesKilledPerDifficulty[difficultyTag] * BattleArenaManager.Instance.GetPointValueForTag(difficultyTag);
                        killPoints += difficultyPoints;
                        CreateScoreEntry(Singleton<Localization>.Instance.Get("BattleArenaResults/EFighterDifficulty/" + difficultyTag), enemiesKilledPerDifficulty[difficultyTag].ToString(), difficultyPoints, pointsLocStr);
                    }
                }
                CreateSubtotal(killPoints, pointsLocStr);
                CreateSeparator();
                // The multiplier row and the multiplied subtotal are only shown above 1. For
                // example, 150 kill points with a multiplier of 3 show a second subtotal of 450.
                if (BattleArenaManager.Instance.currentEarnedMultiplier > 1)
                {
                    CreateMultiplier(Singleton<Localization>.Instance.Get("BattleArena/ScoreMultiplier"), BattleArenaManager.Instance.currentEarnedMultiplier);
                    CreateSubtotal(killPoints * BattleArenaManager.Instance.currentEarnedMultiplier, pointsLocStr);
                    CreateSeparator();
                }
                // The XP row is labelled as xp and is not added into the point total below.
                if (Singleton<BattleParams>.Instance.rewards.xp > 0)
                {
                    CreateScoreEntry(Singleton<Localization>.Instance.Get("CombatUI/xpEarned"), string.Empty, Singleton<BattleParams>.Instance.rewards.xp, xpLocStr);
                }
                // The total is the kill points times the multiplier, with or without the
                // multiplier row; at 1 it equals the first subtotal.
                CreateTotalTally(totalPointsLocStr, killPoints * BattleArenaManager.Instance.currentEarnedMultiplier, pointsLocStr);
            }
            else
            {
                // All kills share one row, which shows the kill count and the XP from GetKillsXP.
                int count = xpCalculator.kills.Count;
                int killsXP = xpCalculator.GetKillsXP();
                CreateScoreEntry(enemiesSlainLocStr, count.ToString(), killsXP, xpLocStr);
                int bonusXP = 0;
                // Copying into a HashSet lists each distinct bonus record once, and counts its XP
                // once, even if the calculator holds it several times.
                foreach (CombatBonusRecord bonus3 in new HashSet<CombatBonusRecord>(xpCalculator.bonuses))
                {
                    int xPForBonus = xpCalculator.GetXPForBonus(bonus3);
                    bonusXP += xPForBonus;
                    CreateScoreEntry(bonus3.name, string.Empty, xPForBonus, xpLocStr);
                }
                CreateSubtotal(killsXP + bonusXP, xpLocStr);
                CreateSeparator();
                bool addedHeroBonus = false;
                int heroBonusXP = 0;
                // Each hero key gets one row per distinct bonus. Each row is multiplied by the
                // number of that hero's bonus records that share the bonus id.
                foreach (string key in xpCalculator.heroSpecificBonuses.Keys)
                {
                    // Distinct records are picked with List.Contains, which uses the record's
                    // equality, while the counts below are matched by id.
                    List<CombatBonusRecord> uniqueBonuses = new List<CombatBonusRecord>();
                    foreach (CombatBonusRecord heroBonus in xpCalculator.heroSpecificBonuses[key])
                    {
                        if (!uniqueBonuses.Contains(heroBonus))
                        {
                            uniqueBonuses.Add(heroBonus);
                        }
                    }
                    foreach (CombatBonusRecord bonus in uniqueBonuses)
                    {
                        int xpBonus = bonus.GetXPBonus(killsXP);
                        // For example, a hero list [A, A, B] gives the rows "A x2" and "B". If A's
                        // bonus on the kill XP is 10, A adds 20.
                        int bonusCount = xpCalculator.heroSpecificBonuses[key].FindAll((CombatBonusRecord r) => r.id == bonus.id).Count;
                        string countSuffix = (bonusCount > 1) ? (" x" + bonusCount) : string.Empty;
                        heroBonusXP += xpBonus * bonusCount;
                        // The hero label is looked up under the localization key
                        // "FighterRecord/<key>/name".
                        CreateHeroScoreEntry(Singleton<Localization>.Instance.Get("FighterRecord/" + key + "/name"), bonus.name, countSuffix, bonus.GetXPBonus(killsXP) * bonusCount, xpLocStr);
                        addedHeroBonus = true;
                    }
                }
                // The hero subtotal and its separator appear only when at least one hero row was
                // made.
                if (addedHeroBonus)
                {
                    CreateSubtotal(heroBonusXP, xpLocStr);
                    CreateSeparator();
                }
                // The grand total is kill XP plus shared bonus XP plus hero bonus XP, which is the
                // sum of the subtotals shown above.
                CreateTotalTally(totalXPLocStr, killsXP + bonusXP + heroBonusXP, xpLocStr);
            }
        }

        /// <summary>
        /// The Create methods share one pattern: clone the template, activate it, set the texts of
        /// its children found by name, and add it to entries. Here statText fills the stat column,
        /// for example a kill count, or stays empty for bonuses.
        /// </summary>
        public void CreateScoreEntry(string text, string statText, int value, string valueStr)
        {
            GameObject gameObject = Instantiate(m_scoreEntryTemplate, m_scoreEntryTemplate.transform.parent, worldPositionStays: false);
            if (gameObject != null)
            {
                gameObject.SetActive(true);
                gameObject.FindChildByName("TextMeshPro_ScoreLabel").GetComponent<TMPro.TextMeshProUGUI>().text = text;
                gameObject.FindChildByName("TextMeshPro_Stat").GetComponent<TMPro.TextMeshProUGUI>().text = statText;
                gameObject.FindChildByName("TextMeshPro_PointsValue").GetComponent<TMPro.TextMeshProUGUI>().text = value.ToString();
                gameObject.FindChildByName("TextMeshPro_PointsLabel").GetComponent<TMPro.TextMeshProUGUI>().text = valueStr;
                entries.Add(gameObject);
            }
        }

        public void CreateSeparator()
        {
            GameObject gameObject = Instantiate(m_separatorTemplate, m_separatorTemplate.transform.parent, worldPositionStays: false);
            if (gameObject != null)
            {
                gameObject.SetActive(true);
                entries.Add(gameObject);
            }
        }

        public void CreateSubtotal(int value, string valueStr)
        {
            GameObject gameObject = Instantiate(m_subtotalTemplate, m_subtotalTemplate.transform.parent, worldPositionStays: false);
            if (gameObject != null)
            {
                gameObject.SetActive(true);
                gameObject.FindChildByName("TextMeshPro_PointsValue").GetComponent<TMPro.TextMeshProUGUI>().text = value.ToString();
                gameObject.FindChildByName("TextMeshPro_PointsLabel").GetComponent<TMPro.TextMeshProUGUI>().text = valueStr;
                entries.Add(gameObject);
            }
        }

        public void CreateMultiplier(string text, int multValue)
        {
            GameObject gameObject = Instantiate(m_multiplierTemplate, m_multiplierTemplate.transform.parent, worldPositionStays: false);
            if (gameObject != null)
            {
                gameObject.SetActive(true);
                gameObject.FindChildByName("TextMeshPro_MultLabel").GetComponent<TMPro.TextMeshProUGUI>().text = text;
                // The multiplier is shown with an "x" prefix, so 3 reads "x3".
                gameObject.FindChildByName("TextMeshPro_MultValue").GetComponent<TMPro.TextMeshProUGUI>().text = "x" + multValue;
                entries.Add(gameObject);
            }
        }

        public void CreateHeroScoreEntry(string heroName, string bonusName, string num, int value, string valueStr)
        {
            GameObject gameObject = Instantiate(m_heroBonusTemplate, m_heroBonusTemplate.transform.parent, worldPositionStays: false);
            if (gameObject != null)
            {
                gameObject.SetActive(true);
                gameObject.FindChildByName("TextMeshPro_HeroName").GetComponent<TMPro.TextMeshProUGUI>().text = heroName;
                // num is appended directly to the bonus name. It is either " x" plus a count or
                // empty.
                gameObject.FindChildByName("TextMeshPro_BonusName").GetComponent<TMPro.TextMeshProUGUI>().text = bonusName + num;
                gameObject.FindChildByName("TextMeshPro_PointsValue").GetComponent<TMPro.TextMeshProUGUI>().text = value.ToString();
                gameObject.FindChildByName("TextMeshPro_PointsLabel").GetComponent<TMPro.TextMeshProUGUI>().text = valueStr;
                entries.Add(gameObject);
            }
        }

        public void CreateTotalTally(string labelText, int value, string valueStr)
        {
            GameObject gameObject = Instantiate(m_totalTallyTemplate, m_totalTallyTemplate.transform.parent, worldPositionStays: false);
            if (gameObject != null)
            {
                gameObject.SetActive(true);
                gameObject.FindChildByName("TextMeshPro_TotalTitle").GetComponent<TMPro.TextMeshProUGUI>().text = labelText;
                gameObject.FindChildByName("TextMeshPro_TotalLabel").GetComponent<TMPro.TextMeshProUGUI>().text = valueStr;
                gameObject.FindChildByName("TextMeshPro_TotalValue").GetComponent<TMPro.TextMeshProUGUI>().text = value.ToString();
                entries.Add(gameObject);
            }
        }
    }
}

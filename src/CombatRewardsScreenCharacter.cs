/*
 * Animates one hero's XP award on the combat rewards screen. Awake finds the child widgets by name
 * and hides the reward tile template. Begin resets state, computes a counting rate and shows the
 * hero. Update waits out the start delay and fires the intro, then after a further delay feeds XP
 * into FighterStats a slice per frame. Every level gained queues unlock messages in UpdateLevel,
 * and Update turns these into tiles on the reward grid one at a time. Setting skip removes the
 * delays and counts twenty times faster, while SkipAndQuit awards the rest at once.
 */
using System.Collections.Generic;
using BC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CombatRewardsScreenCharacter : UIBehaviour
{
    /// <summary>
    /// This is the scaled time in seconds between two unlock tiles.
    /// </summary>
    private const float UnlockDelayTime = 0.4f;
    /// <summary>
    /// This is the extra scaled delay, after the intro starts, before the XP count begins.
    /// </summary>
    private const float WaitForXP = 0.8f;
    /// <summary>
    /// At most this many tiles show until ShowNextRewards resets the index; later messages stay
    /// queued.
    /// </summary>
    private const int MaxUnlockNum = 10;

    /// <summary>
    /// Both waits are measured from m_startTime. The first flag clears when the intro trigger
    /// fires, and the second clears when counting starts.
    /// </summary>
    private bool m_waitingToStart;
    private bool m_waitingToStartXP;
    private float m_startTime;
    private float m_timeToWait;

    private FighterStats m_fighterStats;

    /// <summary>
    /// The total feeds the "+N" label. The remaining amount drives the per-frame count and reaches
    /// 0 when the award is done.
    /// </summary>
    private int m_totalXPToAward;
    private int m_remainingXPToAward;
    private int m_xpPerSecond;

    /// <summary>
    /// This is the index of the next tile to fill. Tiles are reused, and the index is reset by
    /// Begin and ShowNextRewards.
    /// </summary>
    private int m_unlockIndex;

    private float m_lastUnlockMsgTime;

    private bool m_skip;

    public bool leveledUp { get; private set; }

    public bool started => !m_waitingToStartXP && m_fighterStats != null;

    public bool skip
    {
        get => m_skip;
        // Turning skip on also jumps every tile created so far to the end of its animation.
        set
        {
            m_skip = value;
            if (!m_skip) return;
            foreach (CombatRewardsScreenHeroUnlock reward in rewardsEntries) reward.Skip();
        }
    }

    /// <summary>
    /// All remaining XP is added in one AddXP call. The max level read beforehand lets UpdateLevel
    /// queue unlocks for every level crossed.
    /// </summary>
    public void SkipAndQuit()
    {
        skip = true;
        if (m_fighterStats != null)
        {
            int maxLevelAchieved = m_fighterStats.maxLevelAchieved;
            if (m_fighterStats.AddXP(m_remainingXPToAward)) UpdateLevel(justLeveled: true, maxLevelAchieved);
            UpdateXP();
        }
        m_remainingXPToAward = 0;
    }

    /// <summary>
    /// This stays false before the count starts, even when no XP is left, and while any XP remains
    /// to be counted.
    /// </summary>
    public bool isComplete => started && !(m_remainingXPToAward > 0);

    /// <summary>
    /// Disabling hides the grid and its tiles and drops pending messages. It does not reset the XP
    /// state set by Begin.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        rewardGrid.SetActive(false);
        rewardMessageQueue.Clear();
        foreach (CombatRewardsScreenHeroUnlock reward in rewardsEntries) reward.gameObject.SetActive(false);
    }

    protected override void Awake()
    {
        base.Awake();
        if (abilityUnlockedLocStr == null) abilityUnlockedLocStr = new LocString("Toast/HeroAbilityUnlocked");
        if (perkUnlockedLocStr == null) perkUnlockedLocStr = new LocString("Toast/HeroPerkUnlocked");
        if (perksFeatureUnlockedLocStr == null) perksFeatureUnlockedLocStr = new LocString("Toast/PerksFeatureUnlocked");
        if (perkPointUnlockedLocStr == null) perkPointUnlockedLocStr = new LocString("Toast/HeroSinglePerkPointUnlocked");
        if (multiplePerkPointsUnlockedLocStr == null) multiplePerkPointsUnlockedLocStr = new LocString("Toast/HeroMultiplePerkPointsUnlocked");
        if (xpLocStr == null) xpLocStr = new LocString("Stats/xp");
        if (maxLevelLocStr == null) maxLevelLocStr = new LocString("Global/maxLevel");
        heroBlock = this.gameObject.FindChildByName("HeroBlock");
        if (heroBlock != null)
        {
            animator = heroBlock.GetComponent<Animator>();
            rectTransform = heroBlock.GetComponent<RectTransform>();
        }
        GameObject childObject = this.gameObject.FindChildByName("TextMeshPro_Name");
        if (childObject != null) nameText = childObject.GetComponent<TMPro.TextMeshProUGUI>();
        childObject = this.gameObject.FindChildByName("TextMeshPro_XPIncrease");
        if (childObject != null) xpRewardText = childObject.GetComponent<TMPro.TextMeshProUGUI>();
        childObject = this.gameObject.FindChildByName("TextMeshPro_LevelNumber");
        if (childObject != null) levelText = childObject.GetComponent<TMPro.TextMeshProUGUI>();
        childObject = this.gameObject.FindChildByName("BarFill");
        if (childObject != null) xpProgressBar = childObject.GetComponent<ProgressBar>();
        childObject = this.gameObject.FindChildByName("TextMeshPro_XPValue");
        if (childObject != null) xpText = childObject.GetComponent<TMPro.TextMeshProUGUI>();
        childObject = this.gameObject.FindChildByName("HeroPortrait");
        if (childObject != null) portraitIcon = childObject.GetComponent<Image>();
        childObject = this.gameObject.FindChildByName("HeroPortrait_LevelUp");
        if (childObject != null) levelUpPortraitIcon = childObject.GetComponent<Image>();
        rewardMessageQueue = new Queue<UnlockMsg>();
        rewardsEntries = new List<CombatRewardsScreenHeroUnlock>();
        rewardGrid = this.gameObject.FindChildByName("RewardGrid");
        // Without a RewardGrid child, Awake stops here, so no tile template is set up for Update
        // to clone.
        if (!(rewardGrid != null)) return;
        rewardsEntryTemplate = rewardGrid.FindChildByName("RewardBlock").GetComponent<CombatRewardsScreenHeroUnlock>();
        rewardsEntryTemplate.gameObject.SetActive(value: false);
        rewardGrid.SetActive(value: false);
    }

    /// <summary>
    /// Awake must have run first, and fighterStats is dereferenced without a null check.
    /// </summary>
    public void Begin(FighterStats fighterStats, int awardXP, int numFightersAlive, float timeToWait)
    {
        skip = false;
        m_unlockIndex = 0;
        m_waitingToStart = true;
        m_waitingToStartXP = true;
        m_startTime = Time.time;
        m_timeToWait = timeToWait;
        leveledUp = false;
        m_totalXPToAward = m_remainingXPToAward = awardXP;
        // awardXP times numFightersAlive is divided by 3 as integers before the float division by
        // 200. For 600 XP and 3 fighters: 1800 / 3 = 600, then 600 / 200 = 3, and log2(3) ≈ 1.585,
        // which squares to ≈ 2.51 seconds on top of the minimum. The Max with 1 keeps the log at
        // least 0, so small awards take just the minimum time.
        float value = Mathf.Max(awardXP * numFightersAlive / 3 / 200f, 1f);
        float logScaledXP = Mathf.Log(value, 2f);
        float awardDurationSeconds = logScaledXP * logScaledXP + Singleton<GlobalVars>.Instance.xpAwardTimeSecondsMin;
        awardDurationSeconds = Mathf.Min(awardDurationSeconds, Singleton<GlobalVars>.Instance.xpAwardTimeSecondsMax);
        // The rate is truncated to an int. With a minimum of 1 second, the example above lasts
        // about 3.51 seconds at about 170 XP per second.
        m_xpPerSecond = (int)((float)awardXP / awardDurationSeconds);
        m_fighterStats = fighterStats;
        nameText.text = m_fighterStats.record.name;
        portraitIcon.sprite = m_fighterStats.record.xpRewardPortrait;
        levelUpPortraitIcon.sprite = m_fighterStats.record.levelUpPortrait;
        gameObject.SetActive(value: true);
        UpdateLevel(justLeveled: false);
        UpdateXP();
    }

    private void Update()
    {
        // The delays use Slomo's scaled-time check, and skip bypasses both of them.
        if (m_waitingToStart && (Slomo.HasTimePassedScaled(m_startTime, m_timeToWait) || skip))
        {
            m_waitingToStart = false;
            animator.SetTrigger("start");
        }
        if (m_waitingToStartXP && (Slomo.HasTimePassedScaled(m_startTime, m_timeToWait + WaitForXP) || skip))
        {
            m_waitingToStartXP = false;
            // The counting animation is only triggered when there is XP to award; a zero award
            // leaves m_remainingXPToAward at 0.
            if (m_totalXPToAward > 0) animator.SetTrigger("XPCount");
        }
        if (!m_waitingToStartXP && m_remainingXPToAward > 0 && m_fighterStats != null)
        {
            float speedMultiplier = skip ? 20f : 1f;
            // Each frame awards at least 1 XP and never more than remains. At 170 XP per second
            // and 60 fps this is 2.83, truncated to 2 per frame; with skip it becomes 56.
            int xpThisFrame = Mathf.Clamp((int)((float)m_xpPerSecond * speedMultiplier * Time.deltaTime), 1, m_remainingXPToAward);
            AkSoundEngine.PostEvent("exp_counter", gameObject);
            int maxLevelAchieved = m_fighterStats.maxLevelAchieved;
            // When AddXP returns true, UpdateLevel gets the max level from before the call, so it
            // can queue unlocks for each level just passed.
            if (m_fighterStats.AddXP(xpThisFrame)) UpdateLevel(justLeveled: true, maxLevelAchieved);
            m_remainingXPToAward -= xpThisFrame;
            UpdateXP();
            // While skipping, the skip trigger is fired again on every counting frame.
            if (skip) animator.SetTrigger("skip");
        }
        // Without skip, m_lastUnlockMsgTime is reset on each pass, so only one tile appears per
        // delay. With skip, every queued message up to the cap is shown in the same frame.
        while (AreRewardsStillQueued() && TimeHasPassedSinceLastUnlock() && m_unlockIndex < MaxUnlockNum)
        {
            if (!rewardGrid.activeSelf) rewardGrid.SetActive(value: true);
            m_lastUnlockMsgTime = Time.time;
            UnlockMsg unlockMsg = rewardMessageQueue.Dequeue();
            // The tile pool grows on demand; tiles created earlier are reused from index 0 after a
            // reset.
            while (m_unlockIndex >= rewardsEntries.Count)
            {
                CombatRewardsScreenHeroUnlock newRewardEntry = Instantiate(rewardsEntryTemplate, rewardsEntryTemplate.transform.parent, worldPositionStays: false);
                rewardsEntries.Add(newRewardEntry);
            }
            CombatRewardsScreenHeroUnlock rewardEntry = rewardsEntries[m_unlockIndex++];
            rewardEntry.Populate(unlockMsg.text, unlockMsg.color, unlockMsg.sprite);
        }
    }

    public bool AreRewardsStillQueued() => rewardMessageQueue.Count > 0;

    public bool TimeHasPassedSinceLastUnlock() => skip || Slomo.HasTimePassedScaled(m_lastUnlockMsgTime, UnlockDelayTime);

    /// <summary>
    /// This hides all tiles and restarts the index so the next batch of up to MaxUnlockNum queued
    /// messages can show. Setting skip makes that batch appear without delay.
    /// </summary>
    public void ShowNextRewards()
    {
        skip = true;
        m_unlockIndex = 0;
        foreach (CombatRewardsScreenHeroUnlock reward in rewardsEntries) reward.gameObject.SetActive(value: false);
    }

    private void QueueReward(string text, Color color, Sprite sprite = null)
    {
        rewardMessageQueue.Enqueue(new UnlockMsg {text = text, color = color, sprite = sprite});
    }

    private void UpdateLevel(bool justLeveled, int previousMaxLevel = -1)
    {
        animator.SetBool("LevelUp", justLeveled);
        if (justLeveled)
        {
            leveledUp = true;
            AkSoundEngine.PostEvent("level_up", gameObject);
            levelText.text = m_fighterStats.level.ToString();
            int lastLevel = m_fighterStats.maxLevelAchieved;
            // If the max level rose, each newly reached level is visited; for example, a rise from
            // 3 to 5 visits 4 and 5. Otherwise the loop makes one pass at the current max with
            // unlockLevel -1. No requiredLevel matches that pass, but the perk point check below
            // still runs.
            for (int lvl = previousMaxLevel < lastLevel ? previousMaxLevel + 1 : lastLevel; lvl <= lastLevel; lvl++)
            {
                int unlockLevel = previousMaxLevel < lastLevel ? lvl : -1;
                foreach (AbilityRecord card in m_fighterStats.record.cards)
                {
                    if (card.requiredLevel == unlockLevel && m_fighterStats.HasUnlockedAbility(card))
                    {
                        string abilityMsg = abilityUnlockedLocStr.Format(card.name.ToUpper());
                        UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.BookSection, "CombatAbilities");
                        UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.CombatAbility, card.id);
                        QueueReward(abilityMsg, Color.red, card.portrait);
                    }
                }
                foreach (SkillRecord skill in m_fighterStats.record.skills)
                {
                    if (skill.requiredLevel == unlockLevel)
                    {
                        string skillMsg = abilityUnlockedLocStr.Format(skill.name.ToUpper());
                        UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.BookSection, "DungeonAbilities");
                        UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.DungeonAbility, skill.id);
                        QueueReward(skillMsg, Color.green, skill.icon);
                    }
                }
                // The level is shifted back by how far lvl lies below the new max, then the perk
                // modifier is added. For example, level 5 with max 5, lvl 4 and modifier 0 gives
                // 4. This value indexes PerkLevels.
                int levelAdjustedForModifier = m_fighterStats.level - (lastLevel - lvl) + Singleton<GlobalVars>.Instance.selectablePerkUnlockLevelModifier;
                if (PerkPointsManager.PerkLevels[levelAdjustedForModifier] != 0)
                {
                    // For a newly reached level that is PerksUnlockedLevel, the feature unlock
                    // message replaces the perk point message, and perks learned at that level are
                    // tagged as new.
                    if (levelAdjustedForModifier == PerkPointsManager.PerksUnlockedLevel && unlockLevel > 0)
                    {
                        ProgressionRecord.UnlockRecord("perks");
                        UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.BookSection, "Perks");
                        foreach (PerkRecord perk in m_fighterStats.record.perks)
                        {
                            if (perk.levelLearned == levelAdjustedForModifier)
                            {
                                UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.Perk, perk.id);
                            }
                        }
                        QueueReward(perksFeatureUnlockedLocStr, new Color(1f, 0.4f, 0.1f));
                    }
                    else
                    {
                        int perkPoints = PerkPointsManager.PerkLevels[levelAdjustedForModifier];
                        string perkPointsMsg = (perkPoints > 1) ? multiplePerkPointsUnlockedLocStr.Format(perkPoints) : (string)perkPointUnlockedLocStr;
                        QueueReward(perkPointsMsg, Color.blue);
                    }
                }
                // For other newly reached levels, each perk learned at the level plus the modifier
                // gets its own message.
                if (levelAdjustedForModifier != PerkPointsManager.PerksUnlockedLevel && unlockLevel > 0)
                {
                    foreach (PerkRecord levelPerk in m_fighterStats.record.perks)
                    {
                        if (levelPerk.levelLearned == unlockLevel + Singleton<GlobalVars>.Instance.selectablePerkUnlockLevelModifier)
                        {
                            string perkMsg = perkUnlockedLocStr.Format(levelPerk.name.ToUpper());
                            UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.Perk, levelPerk.id);
                            QueueReward(perkMsg, Color.blue);
                        }
                    }
                }
            }
        }
        else
        {
            levelText.text = m_fighterStats.level.ToString();
        }
    }

    private void UpdateXP()
    {
        // At or above the max fighter level, the bar is shown full and the text reads as max level
        // instead of a count.
        if (m_fighterStats.level >= Singleton<GlobalVars>.Instance.maxFighterLevel)
        {
            xpProgressBar.percent = 1f;
            xpRewardText.text = string.Empty;
            xpText.text = maxLevelLocStr;
        }
        else
        {
            // The label shows the whole award from Begin, not the remaining amount.
            xpRewardText.text = $"+{m_totalXPToAward}{xpLocStr}";
            int xp = m_fighterStats.xp;
            // The bar shows progress within the current level. If level 5 starts at 1000 XP and
            // level 6 at 1500, then 1200 XP shows 200/500.
            int minXPForLevel = Singleton<LevelXP>.Instance.GetMinXPForLevel(m_fighterStats.level);
            int minXPForNextLevel = Singleton<LevelXP>.Instance.GetMinXPForLevel(m_fighterStats.level + 1);
            xpProgressBar.max = minXPForNextLevel - minXPForLevel;
            xpProgressBar.value = xp - minXPForLevel;
            xpText.text = $"{xp - minXPForLevel}/{minXPForNextLevel - minXPForLevel}";
        }
    }

    private static LocString maxLevelLocStr { get; set; }

    private static LocString perkPointUnlockedLocStr { get; set; }

    private static LocString multiplePerkPointsUnlockedLocStr { get; set; }

    private static LocString abilityUnlockedLocStr { get; set; }

    private static LocString perkUnlockedLocStr { get; set; }

    private static LocString perksFeatureUnlockedLocStr { get; set; }

    private static LocString xpLocStr { get; set; }

    private TMPro.TextMeshProUGUI nameText { get; set; }

    private TMPro.TextMeshProUGUI xpRewardText { get; set; }

    private TMPro.TextMeshProUGUI levelText { get; set; }

    private Image portraitIcon { get; set; }

    private Image levelUpPortraitIcon { get; set; }

    private ProgressBar xpProgressBar { get; set; }

    private TMPro.TextMeshProUGUI xpText { get; set; }

    private Queue<UnlockMsg> rewardMessageQueue { get; set; }

    private List<CombatRewardsScreenHeroUnlock> rewardsEntries { get; set; }

    private CombatRewardsScreenHeroUnlock rewardsEntryTemplate { get; set; }

    private GameObject rewardGrid { get; set; }

    private GameObject heroBlock { get; set; }

    private RectTransform rectTransform { get; set; }

    private Animator animator { get; set; }

    /// <summary>
    /// This holds one queued tile's content. The sprite is null unless QueueReward was given one.
    /// </summary>
    private struct UnlockMsg
    {
        public string text;
        public Color color;
        public Sprite sprite;
    }
}

/*
 * Displays one beastmaster quest as a list row. Populate stores the quest, shows or hides the row
 * by its unlocked flag, and fills the area art, title, required level and the claim and complete
 * animator flags. The level label is colored by how far the average party level sits from the
 * quest's target, and OnEnable refreshes the animator flags from BestiaryManager when the row is
 * shown again.
 */
namespace BC
{
    public class BeastmasterQuestEntryUI : UnityEngine.EventSystems.UIBehaviour
    {
        public AirshipButton button
        {
            get;
            private set;
        }

        public UnityEngine.Animator completeAnimator
        {
            get;
            private set;
        }

        public BeastmasterQuestRecord record
        {
            get;
            private set;
        }

        private UnityEngine.UI.Image areaBG;
        private TMPro.TextMeshProUGUI entryLabel;
        private TMPro.TextMeshProUGUI levelLabel;
        private static LocString levelLocStr
        {
            get;
            set;
        }

        protected override void Awake()
        {
            base.Awake();

            // The static level string is created once and shared by every row.
            if (levelLocStr == null) levelLocStr = new LocString("HeroItemDeltaUI/requiredLevel");

            button = GetComponent<AirshipButton>();
            completeAnimator = gameObject.FindChildByName("ListItemBase", true).GetComponent<UnityEngine.Animator>();
            areaBG = gameObject.FindChildByName("AreaBG", true).GetComponent<UnityEngine.UI.Image>();
            entryLabel = gameObject.FindChildByName("TextMeshPro_Name", true).GetComponent<TMPro.TextMeshProUGUI>();
            levelLabel = gameObject.FindChildByName("TextMeshPro_Level", true).GetComponent<TMPro.TextMeshProUGUI>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // record stays null until Populate runs, so an enable before then skips the refresh.
            if (record != null)
            {
                BestiaryManager.BeastmasterQuestState state = Singleton<BestiaryManager>.Instance.GetBeastmasterQuestState(record);
                // Killed shows as claimable and Completed as done; any other state clears both
                // flags.
                completeAnimator.SetBool("claim", (state == BestiaryManager.BeastmasterQuestState.Killed));
                completeAnimator.SetBool("complete", (state == BestiaryManager.BeastmasterQuestState.Completed));
            }
        }

        public void Populate(BeastmasterQuestRecord rec, bool unlocked, float avgPartyLevel)
        {
            // The record is kept even for a locked row.
            record = rec;
            gameObject.SetActive(unlocked);
            if (unlocked)
            {
                BestiaryManager.BeastmasterQuestState state = Singleton<BestiaryManager>.Instance.GetBeastmasterQuestState(record);
                completeAnimator.SetBool("claim", (state == BestiaryManager.BeastmasterQuestState.Killed));
                completeAnimator.SetBool("complete", (state == BestiaryManager.BeastmasterQuestState.Completed));

                areaBG.sprite = rec.areaBG;
                entryLabel.text = rec.title;
                levelLabel.text = levelLocStr.Format(rec.targetLevel);

                // Level1 stays as the default for a party more than 2 levels above the target.
                PlayerChallenge difficultyChallenge = PlayerChallenge.Level1;
                // Example: a party average of 8.0 against a target of 10 gives -2, which is above
                // -2.5 but at most -1.5, so the row gets Level4.
                float deltaFromTarget = avgPartyLevel - rec.targetLevel;
                if (deltaFromTarget <= -4)
                {
                    difficultyChallenge = PlayerChallenge.Level6;
                }
                else if (deltaFromTarget <= -2.5f)
                {
                    difficultyChallenge = PlayerChallenge.Level5;
                }
                else if (deltaFromTarget <= -1.5f)
                {
                    difficultyChallenge = PlayerChallenge.Level4;
                }
                else if (deltaFromTarget <= 1)
                {
                    difficultyChallenge = PlayerChallenge.Level3;
                }
                else if (deltaFromTarget <= 2)
                {
                    difficultyChallenge = PlayerChallenge.Level2;
                }
                // The color key ends with the integer value of the enum plus one.
                levelLabel.color = BehaviourSingleton<ColorManager>.Instance.GetColor("playerchallenge" + ((int)difficultyChallenge + 1));
            }
        }
    }

}

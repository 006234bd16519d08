/*
 * One difficulty entry in the Battle Arena list. Awake builds the shared localized formats and
 * finds the icon and label children. Populate fills the labels from a BattleArenaParams, shows the
 * completed icon from a game-state flag, stores the entry as data and sets the animator's
 * "unlocked" flag. Confirm plays the confirm animation.
 */
using BC;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BC {
    /// <summary>
    /// Controls an entry in the Battle Arena selection UI
    /// </summary>
    public class ArenaDifficultyEntryUI : UIBehaviour {

        public  Animator        animator     { get; private set; }
        public  AirshipButton button { get; private set; }
        public  BattleArenaParams data { get; private set; }

        private GameObject lockIcon    { get; set; }
        private GameObject completedIcon { get; set; }
        private TMPro.TextMeshProUGUI nameLabel { get; set; }
        private TMPro.TextMeshProUGUI levelLabel   { get; set; }
        private TMPro.TextMeshProUGUI multiplierLabel { get; set; }


        private static BC.LocString levelLocStr = null;
        private static BC.LocString scoreMultLocStr = null;

        protected override void Awake() {
            // Static and shared across entries, so each format is built only by the first Awake.
            if (levelLocStr == null) {
                levelLocStr = new LocString("BattleArena/MinLevel");
            }
            if (scoreMultLocStr == null) {
                scoreMultLocStr = new LocString("BattleArena/ScoreMultiplierValue");
            }

            base.Awake();

            animator   = GetComponent<Animator>();
            button  = GetComponent<AirshipButton>();

            lockIcon  = MyExtensionMethods.FindChildByName(gameObject, "ListEntry_LockIcon", true);
            completedIcon = MyExtensionMethods.FindChildByName(gameObject, "ListEntry_CompletedIcon", true);

            // Missing label children are tolerated here, but Populate writes to all three labels
            // and the completed icon without checks, so they must exist before it is called.
            var obj = MyExtensionMethods.FindChildByName(gameObject, "TextMeshPro_DifficultyTag", true);
            if (obj != null) {
                nameLabel = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            obj = MyExtensionMethods.FindChildByName(gameObject, "TextMeshPro_RequiredLevel", true);
            if (obj != null) {
                levelLabel = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            obj = MyExtensionMethods.FindChildByName(gameObject, "TextMeshPro_MultiplierValue", true);
            if (obj != null) {
                multiplierLabel = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }
 
        }


        public void Populate(BattleArenaParams entry) {
            // The flag name is "BattleArenaCompleted:" followed by the entry's name; any non-zero
            // value counts as completed.
            completedIcon.SetActive(Singleton<GameState>.Instance.GetFlag("BattleArenaCompleted:" + entry.name) != 0);
            nameLabel.text = Singleton<Localization>.Instance.Get(entry.m_locNameId);
            levelLabel.text = levelLocStr.Format(entry.m_startingLevel);
            multiplierLabel.text = scoreMultLocStr.Format(entry.m_startingMultiplier);

            data = entry;

            // The lock state is shown only through the animator's "unlocked" parameter.
            animator.SetBool("unlocked", entry.IsUnlocked());
        }



        /// <summary>
        /// Start the confirm animation by setting the "confirm" animator trigger
        /// </summary>
        public void Confirm() {
            animator.SetTrigger("confirm");
        }

    }

}

/*
 * One reward row in the Battle Arena rewards list. Awake builds the shared localized strings and
 * finds the children and components the row uses. Populate stores the entry, shows its required
 * points, records the unlocked flag as complete, fills the icon and name according to the reward
 * type, and sets the animator's "complete" flag.
 */
using BC;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BC {
    public class ArenaRewardListEntry : UIBehaviour {

        public  Animator    animator     { get; private set; }
        public  AirshipButton button { get; private set; }
        public BattleArenaRewardEntry data { get; private set; }
        public bool complete { get; private set; }

        private ItemIconUI itemIconUI { get; set; }
        private GameObject notCollectedMark     { get; set; }
        private GameObject collectedMark        { get; set; }
        private TMPro.TextMeshProUGUI itemNameText       { get; set; }
        private TMPro.TextMeshProUGUI requiredPointsText { get; set; }

        /// <summary>
        /// Static and shared across rows; each is created by the first Awake that finds it null.
        /// </summary>
        private static BC.LocString PerkNameLocString = null;
        private static BC.LocString battlePointLocStr = null;

        protected override void Awake() {
            if (PerkNameLocString == null) {
                PerkNameLocString = new LocString("BookUI/LoreUI/LoreRewardPerkName");
            }
            if (battlePointLocStr == null) {
                battlePointLocStr = new LocString("BattleArena/PointsValue");
            }



            base.Awake();

            animator   = GetComponent<Animator>();
            button  = GetComponent<AirshipButton>();
            // Populate uses this ItemIconUI on the same GameObject without a null check, so it
            // must be present.
            itemIconUI = GetComponent<ItemIconUI>();

            notCollectedMark = MyExtensionMethods.FindChildByName(gameObject, "RewardCheck_empty", true);
            collectedMark    = MyExtensionMethods.FindChildByName(gameObject, "RewardCheck_full", true);

            // A missing name label is tolerated here, but Populate writes to it for item and perk
            // rewards.
            var obj = MyExtensionMethods.FindChildByName(gameObject, "TextMeshPro_itemName", true);
            if (obj != null) {
                itemNameText = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            obj = MyExtensionMethods.FindChildByName(gameObject, "TextMeshPro_RequiredPoints", true);
            if (obj != null) {
                requiredPointsText = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }
 
        }


        public void Populate(BattleArenaRewardEntry entry, bool unlocked) {
            data = entry;
            requiredPointsText.text = battlePointLocStr.Format(entry.minPoints);
            complete = unlocked;

            // Only Item and AwardablePerkPoint rewards change the icon and name; for any other
            // type, and when a record lookup returns null, the row keeps what an earlier Populate
            // showed.
            switch (entry.type) {
                case BattleArenaRewardEntry.RewardType.Item:
                    var itemRecord = BaseRecord<ItemRecord>.Find(entry.id);
                    if (itemRecord != null) {
                        itemIconUI.data = itemRecord;
                        itemNameText.text = itemRecord.name;
                    }
                    break;

                case BattleArenaRewardEntry.RewardType.AwardablePerkPoint:
                    var perkRecord = BaseRecord<AwardablePerkPointRecord>.Find(entry.id);
                    if (perkRecord != null) {
                        // Perk rewards clear both icon sprites and show the generic localized perk
                        // name; the found record is used only to confirm that it exists.
                        itemIconUI.iconOutlineImage.sprite = null;
                        itemIconUI.iconImage.sprite = null;
                        itemNameText.text = PerkNameLocString;
                    }
                    break;
            }
            
            // Set whatever the reward type, so the completion look always matches the unlocked
            // argument.
            animator.SetBool("complete", unlocked);
        }
    }

}

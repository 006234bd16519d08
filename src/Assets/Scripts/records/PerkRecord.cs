/*
 * Defines a perk with its type, category, point costs, unlock level and combat buffs. IsLearned
 * uses a fighter's highest reached level to decide whether the perk is available.
 */
using System.Collections.Generic;
namespace BC
{
    public class PerkRecord : BaseRecord<PerkRecord>
    {
        public enum PerkType
        {
            Selectable,
            Bonus
        }

        public enum PerkCategory
        {
            Swordsman,
            Wanderer,
            Avenger,
            Guardian,
            Artillery,
            Nature,
            Elemental,
            Arcane,
            Skirmisher,
            Infiltrator,
            Shadow,
            Blood
        }

        public LocString name;
        public LocString description;
        public PerkType perkType;
        public PerkCategory category;

        public int selectPointCost;
        public int bonusPointCost;

        public int levelLearned;

        public List<CombatBuffRecord> buffs = new List<CombatBuffRecord>();
        
        public PerkRecord()
        { }

        /// <summary>
        /// Selectable perks add the global modifier to the fighter's level first. For example,
        /// levelLearned 10, maxLevelAchieved 8 and a modifier of 2 give 10 &lt;= 10, so the perk
        /// counts as learned. Bonus perks compare the raw level.
        /// </summary>
        public bool IsLearned(FighterStats fs)
        {
            int level = fs.maxLevelAchieved;

            if(perkType == PerkType.Selectable)
            {
                level += GlobalVars.Instance.selectablePerkUnlockLevelModifier;
            }

            return levelLearned <= level;
        }

        public override void OnCreationComplete()
        {
            // Unlike the other records here, this one calls the base OnCreationComplete before
            // creating its strings.
            base.OnCreationComplete();
            name = CreateLocString("name");
            description = CreateLocString("description");
        }
    }
}

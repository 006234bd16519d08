/*
 * Heals the dungeon player once at Start, either by a minimum-to-maximum percentage or by a flat
 * amount, optionally limited to the current hero.
 */
namespace BCDungeon
{
    using UnityEngine;

    public class SkillShotHeal : MonoBehaviour, ISkillShot
    {
        [SerializeField]
        private float m_healAmount;
        [SerializeField]
        private float m_minPercentage;
        [SerializeField]
        private float m_maxPercentage;
        [SerializeField]
        private bool m_currentHeroOnly;
        [SerializeField]
        private bool m_percentageHeal;
        [SerializeField]
        private bool m_scaleToSourceLevel;

        private float healAmount
        {
            get { return m_healAmount; }
        }
        #region Skill Shot
        public GameObject caster { get; set; }
        public int sourceLevel { get; set; }
        #endregion
        void Start()
        {
            if (DungeonPlayer.Instance != null)
            {
                if (m_percentageHeal)
                {
                    // Percentage mode ignores both the flat amount and the level scaling.
                    DungeonPlayer.Instance.ApplyPercentageHeal(m_minPercentage, m_maxPercentage, m_currentHeroOnly);
                }
                else
                {
                    float healAmount = this.healAmount;

                    if (m_scaleToSourceLevel)
                    {
                        // Multiplies by (1 + rate) raised to sourceLevel - 1, so level 1 is
                        // unchanged; with a rate of 0.1, an amount of 10 at level 3 becomes 10 ×
                        // 1.21 = 12.1.
                        healAmount *= Mathf.Pow(1 + BC.GlobalVars.Instance.combatScaleToLevelRate, sourceLevel - 1);
                    }
                    DungeonPlayer.Instance.ApplyHeal(healAmount, healAmount, m_currentHeroOnly);
                }
            }
        }
    }
}

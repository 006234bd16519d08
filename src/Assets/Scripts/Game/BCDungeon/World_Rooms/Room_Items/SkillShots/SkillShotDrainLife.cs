/*
 * Requires a DamageRegion on the same object and heals the caster's player with amounts supplied
 * by other code, scaled by m_healMultiplier. Start finds the caster's DungeonPlayer and DungeonAI
 * among its parents, and the heal methods do nothing without a player.
 */
namespace BC
{
    using UnityEngine;

    [RequireComponent(typeof(DamageRegion))]
    public class SkillShotDrainLife : MonoBehaviour, ISkillShot
    {
        #region Skill Shot
        public GameObject caster { get; set; }
        public int sourceLevel { get; set; }
        #endregion
        [SerializeField]
        private DamageRegion.ETargetScope targetScope = DamageRegion.ETargetScope.Party;
        [SerializeField]
        private float m_healMultiplier = 1.0f;

        public DungeonAI ai { get; set; }
        public DungeonPlayer player { get; set; }

        void Start()
        {
            ai = caster.GetComponentInParent<DungeonAI>();
            player = caster.GetComponentInParent<DungeonPlayer>();
        }

        public void AddHitPointsToCaster(float numHitPoints)
        {
            if (player != null)
            {
                // Both heal bounds get the scaled amount; for example, 20 points with a multiplier
                // of 0.5 heals 10. The final flag is true only for the ActiveFighter scope.
                player.ApplyHeal(numHitPoints * m_healMultiplier, numHitPoints * m_healMultiplier, targetScope == DamageRegion.ETargetScope.ActiveFighter);
            }
        }

        public void AddPercentageHitPointsToCaster(float minPercentage, float maxPercentage)
        {
            if (player != null)
            {
                // Percentages scale the same way: 10 to 20 percent with a multiplier of 2 becomes
                // 20 to 40.
                player.ApplyPercentageHeal(minPercentage * m_healMultiplier, maxPercentage * m_healMultiplier, targetScope == DamageRegion.ETargetScope.ActiveFighter);
            }
        }
    }
}

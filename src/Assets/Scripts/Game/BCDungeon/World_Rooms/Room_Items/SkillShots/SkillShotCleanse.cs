/*
 * Calls ApplyCleanse on the dungeon player once at Start, passing the per-fighter debuff limit and
 * the current-hero flag; it does nothing when there is no player instance.
 */
namespace BCDungeon
{
    using UnityEngine;

    public class SkillShotCleanse : MonoBehaviour, ISkillShot
    {
        [SerializeField]
        private bool m_currentHeroOnly;
        [SerializeField]
        private int m_maxDebuffsPerFighterToCleanse;

        #region Skill Shot
        public GameObject caster { get; set; }
        public int sourceLevel { get; set; }
        #endregion
        void Start()
        {
            if (DungeonPlayer.Instance != null)
            {
                DungeonPlayer.Instance.ApplyCleanse(m_maxDebuffsPerFighterToCleanse, m_currentHeroOnly);
            }
        }
    }
}

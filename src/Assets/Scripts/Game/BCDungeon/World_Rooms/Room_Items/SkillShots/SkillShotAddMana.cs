/*
 * Grants mana to the dungeon player once, at Start, if the player is within m_radius of this
 * object; the same amount is passed as both bounds, and m_currentHeroOnly is forwarded.
 */
namespace BCDungeon
{
    using UnityEngine;

    public class SkillShotAddMana : MonoBehaviour, ISkillShot
    {
        [SerializeField]
        private float m_manaAmount;
        [SerializeField]
        private bool m_currentHeroOnly;
        [SerializeField]
        private float m_radius = 1.0f;

        public Transform cachedTransform { get; private set; }

        private float manaAmount
        {
            get { return m_manaAmount; }
        }
        #region Skill Shot
        public GameObject caster { get; set; }
        public int sourceLevel { get; set; }
        #endregion
        void Start()
        {
            cachedTransform = transform;

            if (DungeonPlayer.Instance != null)
            {
                // Compares squared distance to squared radius to avoid a square root; with the
                // default radius of 1, a player 0.9 units away qualifies and one 1.1 units away
                // does not.
                if ((cachedTransform.position - DungeonPlayer.Instance.cachedTransform.position).sqrMagnitude <= m_radius * m_radius)
                {
                    DungeonPlayer.Instance.ApplyAddMana(manaAmount, manaAmount, m_currentHeroOnly);
                }
            }
        }
    }
}

/*
 * Adds the configured invulnerability time to the dungeon player once at Start, reading
 * InstanceNoCreate and doing nothing when it returns null.
 */
namespace BCDungeon
{
    using UnityEngine;

    public class SkillShotInvincibility : MonoBehaviour, ISkillShot
    {
        [SerializeField]
        private float m_invincibilityTimeGranted;

        private float invincibilityTimeGranted
        {
            get { return m_invincibilityTimeGranted; }
        }

        #region Skill Shot
        public GameObject caster { get; set; }
        public int sourceLevel { get; set; }
        #endregion
        void Start()
        {
            DungeonPlayer player = DungeonPlayer.InstanceNoCreate;
            if (player != null)
            {
                player.AddInvulnerabilityTime(invincibilityTimeGranted);
            }
        }
    }
}

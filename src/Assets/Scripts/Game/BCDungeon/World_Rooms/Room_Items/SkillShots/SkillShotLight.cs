/*
 * Reveals stealthed units near this object. Each frame it sets forceVisible on every
 * DungeonStealth in the current room according to whether the unit lies within m_radius. The unit
 * list is rescanned only when the current room changes or a dungeonAISpawned event clears the
 * cached room. Disabling the component turns forceVisible off for all cached units.
 */
namespace BC
{
    using UnityEngine;

    public class SkillShotLight : MonoBehaviour, ISkillShot
    {
        #region Skill Shot
        public Transform cachedTransform { get; set; }
        public GameObject caster { get; set; }
        public int sourceLevel { get; set; }
        #endregion

        [SerializeField] private float m_radius;

        private Room scannedRoom { get; set; }
        private BC.AI.DungeonStealth[] stealthedUnits { get; set; }

        void Awake()
        {
            cachedTransform = transform;

            // Registered in Awake and removed in OnDestroy, so the handler stays subscribed while
            // the object is disabled.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("dungeonAISpawned", AISpawnedHandler);
        }

        void OnDestroy()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("dungeonAISpawned", AISpawnedHandler);
        }

        /// <summary>
        /// Without this, units revealed by the light would stay visible after it is disabled.
        /// </summary>
        void OnDisable()
        {
            if (stealthedUnits != null && stealthedUnits.Length > 0)
            {
                foreach (var stealthUnit in stealthedUnits)
                {
                    if (stealthUnit == null) continue;

                    stealthUnit.forceVisible = false;
                }
            }
        }

        /// <summary>
        /// Draws the reveal radius in the scene view.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, m_radius);
        }

        void Update()
        {
            if (BCDungeon.DungeonMaster.Instance.currentDungeon != null)
            {
                float radiusSqr = m_radius * m_radius;

                // Only bother to refresh this data if we change rooms.
                if (BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom != this.scannedRoom)
                {
                    this.scannedRoom = BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom;
                    this.stealthedUnits = BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom.gameObject.GetComponentsInChildren<BC.AI.DungeonStealth>();
                }

                if (stealthedUnits != null && stealthedUnits.Length > 0)
                {
                    foreach (var unit in stealthedUnits)
                    {
                        if (unit == null) continue;

                        // Squared distances avoid a square root: a radius of 3 gives 9, so a unit
                        // 2.5 away (6.25) is revealed and one 3.5 away (12.25) is hidden.
                        if ((cachedTransform.position - unit.cachedTransform.position).sqrMagnitude <= radiusSqr)
                        {
                            unit.forceVisible = true;
                        }
                        else
                        {
                            unit.forceVisible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the cached room forces the next Update to rescan, which picks up newly spawned
        /// stealth units.
        /// </summary>
        private void AISpawnedHandler(GenericContainer data)
        {
            this.scannedRoom = null;
        }
    }
}

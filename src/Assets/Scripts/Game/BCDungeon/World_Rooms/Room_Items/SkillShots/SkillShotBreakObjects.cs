/*
 * Breaks each Breakable found within radius of this object once, at Start, using a physics sphere
 * overlap.
 */
namespace BCDungeon
{
    using UnityEngine;

    public class SkillShotBreakObjects : MonoBehaviour, ISkillShot
    {
        [SerializeField]
        private float m_radius = 3.0f;

        public Transform cachedTransform { get; private set; }
        public float radius 
        { 
            get { return m_radius; } 
        }

        #region Skill Shot
        public GameObject caster { get; set; }
        public int sourceLevel { get; set; }
        #endregion

        /// <summary>
        /// The transform is cached in Awake so it is set before Start reads the position.
        /// </summary>
        void Awake ()
        {
            cachedTransform = transform;
        }
        void Start()
        {
            Collider[] nearColliders = Physics.OverlapSphere(cachedTransform.position, radius);
            foreach (Collider col in nearColliders)
            {
                GameObject obj = col.gameObject;
                // Breakable must be on the same object as the collider that was hit; an object
                // with several colliders in range gets Break called once per collider.
                Breakable breakableObj = obj.GetComponent<Breakable>();
                if (breakableObj != null)
                {
                    breakableObj.Break();
                }
            }
        }
    }
}

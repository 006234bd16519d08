using UnityEngine;

namespace BC
{
    /**
     * Attach this to a game object you want to scale to make the particles scale with it
     */
    public class ParticleAutoScale : MonoBehaviour 
    {
        // Use this for initialization
        void Start()
        {
            ParticleScaler Parent = null;

            // Walks up from this object, itself included, and stops at the nearest ParticleScaler.
            // If none is found, nothing is scaled.
            for (Transform p = transform; p != null && Parent == null; p = p.parent)
                Parent = p.gameObject.GetComponent<ParticleScaler>();

            if (Parent != null)
            {
                foreach (ParticleSystem System in base.gameObject.GetComponentsInChildren<ParticleSystem>())
                {
                    // Applied once at Start, so later scale changes don't reach these systems. A
                    // scale of 2 doubles size, speed and gravity.
                    System.startSize *= Parent.uniformParticleScale;
                    System.startSpeed *= Parent.uniformParticleScale;
                    System.gravityModifier *= Parent.uniformParticleScale;
                }
            }
        }
    }

    /**
     * Attach this to a game object to make all children with a ParticleAutoScale component scaled appropriately
     */
    public class ParticleScaler : MonoBehaviour 
    {
        public float m_uniformParticleScale = 1;

        public float uniformParticleScale { get { return m_uniformParticleScale; } }
    }
}

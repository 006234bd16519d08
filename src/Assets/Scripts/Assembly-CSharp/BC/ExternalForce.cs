/*
 * Returns a random force vector where x, y and z are each drawn separately from the inspector-set
 * range between m_minForce and m_maxForce on that axis.
 */
using UnityEngine;

namespace BC
{
    public class ExternalForce : MonoBehaviour, IExternalForce
    {
        [SerializeField]
        private Vector3 m_minForce;
        [SerializeField]
        private Vector3 m_maxForce;

        public ExternalForce()
        {

        }

        /// <summary>
        /// Each call makes a new draw. An axis whose min and max are equal always gives that same
        /// value.
        /// </summary>
        public Vector3 GetForce()
        {
            Vector3 outVec = Vector3.zero;
            outVec.x = Random.Range(m_minForce.x, m_maxForce.x);
            outVec.y = Random.Range(m_minForce.y, m_maxForce.y);
            outVec.z = Random.Range(m_minForce.z, m_maxForce.z);
            return outVec;
        }
    }
}

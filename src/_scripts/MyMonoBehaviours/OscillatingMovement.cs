/*
 * Moves an object back and forth along each axis on a cosine curve while spinning it at a constant
 * rate. Start records a box around the starting position, in both world and local coordinates,
 * from the per-axis min/max offsets. Each Update maps a per-axis phase through cosine into that
 * box and applies position and rotation in local or world space. It then advances each phase by
 * its axis frequency.
 */
using UnityEngine;

namespace BC
{
    public class OscillatingMovement : MonoBehaviour
    {

        public Transform cachedTransform { get; private set; }

        private Vector3 minPos { get; set; }
        private Vector3 maxPos { get; set; }

        private Vector3 localMinPos { get; set; }
        private Vector3 localMaxPos { get; set; }

        /// <summary>
        /// Per-axis phase in radians. It starts at 0, where cos is 1, so the first frame places the
        /// object at its max offset rather than at its starting position.
        /// </summary>
        private Vector3 translationTimes = new Vector3();


        [SerializeField]
        private bool m_localSpace = true;
        private bool localSpace { get { return m_localSpace; } }

        [SerializeField]
        [Tooltip("Rotation speed in degree angles per second per axis.")]
        private Vector3 m_rotationalSpeed;
        private Vector3 rotationalSpeed { get { return m_rotationalSpeed; } }
        

        [SerializeField]
        [Tooltip("Min tranlational movement on X-axis.")]
        private float m_minTranslationX;
        private float minTranslationX { get { return m_minTranslationX; } }

        [SerializeField]
        [Tooltip("Max tranlational movement on X-axis.")]
        private float m_maxTranslationX;
        private float maxTranslationX { get { return m_maxTranslationX; } }

        [SerializeField]
        private float m_xOscillationsPerSecond;
        private float xOscillationsPerSecond { get { return m_xOscillationsPerSecond; } }
        

        [SerializeField]
        [Tooltip("Min tranlational movement on Y-axis.")]
        private float m_minTranslationY;
        private float minTranslationY { get { return m_minTranslationY; } }

        [SerializeField]
        [Tooltip("Max tranlational movement on Y-axis.")]
        private float m_maxTranslationY;
        private float maxTranslationY { get { return m_maxTranslationY; } }

        [SerializeField]
        private float m_yOscillationsPerSecond;
        private float yOscillationsPerSecond { get { return m_yOscillationsPerSecond; } }

        
        [SerializeField]
        [Tooltip( "Min tranlational movement on Z-axis." )]
        private float m_minTranslationZ;
        private float minTranslationZ { get { return m_minTranslationZ; } }

        [SerializeField]
        [Tooltip( "Max tranlational movement on Z-axis." )]
        private float m_maxTranslationZ;
        private float maxTranslationZ { get { return m_maxTranslationZ; } }

        [SerializeField]
        private float m_zOscillationsPerSecond;
        private float zOscillationsPerSecond { get { return m_zOscillationsPerSecond; } }


        
        #region Monobehaviour
        // Use this for initialization
        void Awake()
        {
            cachedTransform = transform;
        }

        void Start ()
        {
            // The box is relative to the position at Start; calling SetLocalRange again recentres
            // it on wherever the object currently is.
            SetLocalRange();
        }

        void Update ()
        {
            // calculate the time that's passed, converted to radians
            float passedTime   = Mathf.PI * 2 * Time.deltaTime;

            if( localSpace )
            {
                // x-axis
                float x = ((Mathf.Cos( translationTimes.x ) + 1) / 2) * (localMaxPos.x - localMinPos.x) + localMinPos.x;
                // y-axis
                float y = ((Mathf.Cos( translationTimes.y ) + 1) / 2) * (localMaxPos.y - localMinPos.y) + localMinPos.y;
                // z-axis
                float z = ((Mathf.Cos( translationTimes.z ) + 1) / 2) * (localMaxPos.z - localMinPos.z) + localMinPos.z;

                // The rotation speed is in degrees per second, scaled by deltaTime, about the
                // object's own axes.
                cachedTransform.Rotate( rotationalSpeed * Time.deltaTime, Space.Self );
                // Every axis is overwritten each frame, so other movement of this transform is
                // undone. An axis with equal min and max offsets stays fixed at start plus that
                // offset.
                cachedTransform.localPosition = new Vector3( x, y, z );
            }
            else
            {
                // x-axis
                float x = ((Mathf.Cos( translationTimes.x ) + 1 ) / 2) * (maxPos.x - minPos.x) + minPos.x;
                // y-axis
                float y = ((Mathf.Cos( translationTimes.y ) + 1) / 2) * (maxPos.y - minPos.y) + minPos.y;
                // z-axis
                float z = ((Mathf.Cos( translationTimes.z ) + 1) / 2) * (maxPos.z - minPos.z) + minPos.z;

                cachedTransform.Rotate( rotationalSpeed * Time.deltaTime, Space.World );
                cachedTransform.position = new Vector3( x, y, z );
            }

            
            // increment translation time by delta-time if
            // there exist oscillations in the direction
            translationTimes.x += passedTime * xOscillationsPerSecond;
            translationTimes.y += passedTime * yOscillationsPerSecond;
            translationTimes.z += passedTime * zOscillationsPerSecond;

        }

        /// <summary>
        /// Both world and local boxes are computed regardless of mode, so localSpace selects which
        /// one Update reads.
        /// </summary>
        public void SetLocalRange()
        {
            Vector3 position = cachedTransform.position;
            minPos = new Vector3( position.x + minTranslationX, position.y + minTranslationY, position.z + minTranslationZ );
            maxPos = new Vector3( position.x + maxTranslationX, position.y + maxTranslationY, position.z + maxTranslationZ );

            Vector3 localPosition = cachedTransform.localPosition;
            localMinPos = new Vector3( localPosition.x + minTranslationX, localPosition.y + minTranslationY, localPosition.z + minTranslationZ );
            localMaxPos = new Vector3( localPosition.x + maxTranslationX, localPosition.y + maxTranslationY, localPosition.z + maxTranslationZ );
        }
        #endregion
    }

}

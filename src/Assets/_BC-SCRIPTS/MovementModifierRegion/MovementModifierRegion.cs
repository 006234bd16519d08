/*
 * Applies a speed scaling and a short random stun to AI, the player or both when they are within a
 * radius of this object, repeating at random intervals. Update waits until Time.time reaches
 * timeValid. It then picks the next deadline between the minimum and maximum interval and affects
 * every matching target in range.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BCDungeon;

namespace BC
{
    public class MovementModifierRegion : MonoBehaviour
    {
        #region Member Classes
        [Serializable]
        public class StunParams
        {
            public float minStunTimePerInterval = 0;
            public float maxStunTimePerInterval = 0;
        }
        #endregion


        [SerializeField]
        private EValidTargetType m_targetType;
        /// <summary>
        /// Bit flags tested with &amp;. Player is 1, AI is 2, and Both is (1&lt;&lt;2)-1 = 3, which
        /// has both bits set.
        /// </summary>
        public enum EValidTargetType
        {
            Player      = 1<<0,
            AI          = 1<<1,
            Both        = (1<<2)-1,
        }


        [SerializeField]
        private float m_radius = 3f;
        [SerializeField]
        private float m_minTimeIntervalSecondsPerEffect = 1f;
        [SerializeField]
        private float m_maxTimeIntervalSecondsPerEffect = 3f;
        [SerializeField]
        private float m_speedFactor = 1f;
        [SerializeField]
        private StunParams m_stunParams = new StunParams();


        #region Members
        //recyclable for garbageless use
        private List<DungeonAI> nearbyAIs = new List<DungeonAI>();
        #endregion


        #region Properties
        public Transform cachedTransform { get; private set; }

        private float timeValid { get; set; }
        #endregion


        #region Unity Callbacks
        // Use this for initialization
        void Start()
        {
            timeValid = 0;
            cachedTransform = transform;
        }

        // Update is called once per frame
        void Update()
        {
            float curTime = Time.time;
            if (curTime >= timeValid)
            {
                // Returning before timeValid is advanced makes the check repeat every frame until
                // a dungeon exists. Because Start sets timeValid to 0, the first frame with a
                // dungeon applies the effect at once.
                if (BCDungeon.DungeonMaster.Instance.currentDungeon == null)
                {
                    return;
                }

                // With the defaults of 1 and 3 seconds, the next effect fires between 1 and 3
                // seconds from now.
                timeValid = curTime + UnityEngine.Random.Range(m_minTimeIntervalSecondsPerEffect, m_maxTimeIntervalSecondsPerEffect);

                if ((m_targetType & EValidTargetType.AI) != 0)
                {
                    // The reused list is passed to FindAIs to be filled with the AIs around this
                    // position within the radius.
                    BCDungeon.DungeonMaster.Instance.currentDungeon.FindAIs(nearbyAIs, cachedTransform.position, m_radius, false);
                    foreach (var ai in nearbyAIs)
                    {
                        ai.SetSpeedScaling(m_speedFactor);
                        ai.Stun(UnityEngine.Random.Range(m_stunParams.minStunTimePerInterval, m_stunParams.maxStunTimePerInterval));
                    }
                }

                if ((m_targetType & EValidTargetType.Player) != 0)
                {
                    var player = DungeonPlayer.InstanceNoCreate;
                    if (player != null)
                    {
                        // Comparing squared distances avoids a square root. With a radius of 3 the
                        // threshold is 9: a player at distance 2.5 (6.25) is affected, one at 3.5
                        // (12.25) is not.
                        if ((player.cachedTransform.position - cachedTransform.position).sqrMagnitude <= (m_radius * m_radius))
                        {
                            player.SetSpeedScaling(m_speedFactor);
                            // Each target gets its own stun duration, drawn between the minimum
                            // and maximum stun time.
                            player.Stun(UnityEngine.Random.Range(m_stunParams.minStunTimePerInterval, m_stunParams.maxStunTimePerInterval));
                        }
                    }
                }
            }
        }
        #endregion
    }
}

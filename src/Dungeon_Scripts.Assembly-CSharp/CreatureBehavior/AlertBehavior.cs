/*
 * Lets a creature that sees the player rally its neighbours. The first sighting schedules a random
 * activation delay. Once that delay and the cooldown have passed, and enough AIs are within
 * activationRadius, the behavior can run. UpdateBehavior either fires an animation trigger and
 * waits for the done flag, or acts at once. AlertAIs then applies the aggro range multiplier,
 * forces aggro toward the player's position and sets the player's combo encounter range for a
 * random time. EndBehavior starts the cooldown that CanExecuteBehavior checks next.
 */
namespace BC.AI
{
    using UnityEngine;
    using BCDungeon;
    using System.Collections.Generic;

    public class AlertBehavior : MonoBehaviour, ICreatureBehavior
    {
        [System.Serializable]
        public class ActivationParams
        {
            public GameObject effectPrefab;
            public string animationTrigger;
            public AIBehaviorTimer timer = new AIBehaviorTimer();
            public float activationRadius = 6.0f;
        }

        [System.Serializable]
        public class ComboEncounterModifierParams
        {
            /// <summary>
            /// Default read from GlobalVars when this params object is constructed, so that
            /// singleton must exist at that moment.
            /// </summary>
            public float radius = Singleton<GlobalVars>.Instance.dungeonMaxComboEncounterDistance;
            public float minDurationSeconds = 1.0f;
            public float maxDurationSeconds = 3.0f;
        }

        [System.Serializable]
        public class AggroModifierParams
        {
            public float aggroRangeMultiplier = 1.0f;
            public float minDurationSeconds = 1.0f;
            public float maxDurationSeconds = 3.0f;
        }

        [SerializeField]
        float m_aggroRadius = 6.0f;

        [SerializeField]
        ActivationParams m_activationParams = new ActivationParams();

        [SerializeField]
        ComboEncounterModifierParams m_comboEncounterModifierParams = new ComboEncounterModifierParams();

        [SerializeField]
        AggroModifierParams m_aggroModifierParams = new AggroModifierParams();

        [SerializeField]
        int m_minNearbyAIsToTrigger = 1;

        #region Properties

        /// <summary>
        /// Refilled by FindAIs in CanExecuteBehavior and read later by AlertAIs, so alerts go to
        /// the AIs found when the behavior was last checked.
        /// </summary>
        List<DungeonAI> nearbyAIs = new List<DungeonAI>();
        public Transform cachedTransform { get; private set; }

        AIBehavior behaviorController { get; set; }

        float defaultComboRange { get; set; }
        bool isAnimating { get; set; }
        /// <summary>
        /// Set on the first sighting and never reset in this class. The activation delay is drawn
        /// once per creature, and later runs are spaced by the cooldown alone.
        /// </summary>
        bool hasSetActivationTime { get; set; }
        #endregion

        #region Unity Callbacks

        void Awake()
        {
            hasSetActivationTime = false;
            isAnimating = false;
            cachedTransform = transform;
            behaviorController = gameObject.GetComponent<AIBehavior>();
            defaultComboRange = Singleton<GlobalVars>.Instance.dungeonMaxComboEncounterDistance;
        }

        #endregion

        #region ICreatureBehavior

        public string behaviorName { get { return "Alert Behavior"; } }

        public bool CanExecuteBehavior()
        {
            bool playerSpotted = behaviorController.CanSeePlayer(m_aggroRadius);
            
            if (playerSpotted && !hasSetActivationTime)
            {
                m_activationParams.timer.SetNextActivationTime();
                hasSetActivationTime = true;
            }

            if (playerSpotted && m_activationParams.timer.IsTime())
            {
                DungeonMaster.Instance.currentDungeon.FindAIs(nearbyAIs, cachedTransform.position, m_activationParams.activationRadius, false);
                // Needs one more entry than m_minNearbyAIsToTrigger: with the default of 1, at
                // least two AIs must be found.
                if (nearbyAIs != null && nearbyAIs.Count >= m_minNearbyAIsToTrigger + 1)
                {
                    return true;
                }
            }

            return false;
        }

        public void StartBehavior()
        {
        }

        public void PreUpdate()
        {
        }

        public EBehaviorUpdateStatus UpdateBehavior()
        {
            var animator            = behaviorController.controlledDungeonAI.visualAnimator;
            bool useAnimation       = animator.IsValid() && !m_activationParams.animationTrigger.Blank();

            // Calls made while animating wait for visualTriggers.aiBehaviorAnimationDone. The call
            // that sees it set alerts, clears the flag for the next use and finishes.
            if (isAnimating)
            {
                if (!behaviorController.controlledDungeonAI.visualTriggers.aiBehaviorAnimationDone)
                {
                    return EBehaviorUpdateStatus.CONTINUE;
                }

                AlertAIs(nearbyAIs);
                isAnimating = false;
                behaviorController.controlledDungeonAI.visualTriggers.aiBehaviorAnimationDone = false;
                return EBehaviorUpdateStatus.FINISHED;
            }

            if (!useAnimation)
            {
                // Without animation we need to trigger alert right away
                AlertAIs(nearbyAIs);
            }

            if(useAnimation)
            {
                // The animated path spawns no effect prefab; the alert waits until the animation
                // reports done.
                isAnimating = true;
                animator.SetTrigger(m_activationParams.animationTrigger);
                return EBehaviorUpdateStatus.CONTINUE;
            }
            else
            {
                if (m_activationParams.effectPrefab != null)
                {
                    GameObject effect = (GameObject)Instantiate(m_activationParams.effectPrefab
                        , cachedTransform.position, cachedTransform.rotation);
                    // Parented to the grandparent of this transform, which must exist.
                    effect.transform.SetParent(cachedTransform.parent.parent);
                }

                return EBehaviorUpdateStatus.FINISHED;
            }
        }

        public void EndBehavior()
        {
            // The cooldown starts whenever the behavior ends, including when AIBehavior ends it
            // early because CanExecuteBehavior turned false.
            m_activationParams.timer.SetNextCooldownTime();
            isAnimating = false;
        }
        #endregion
        

        void AlertAIs(List<DungeonAI> ais)
        {
            // One duration is drawn per alert and shared by every AI in the list.
            var aggroDuration = Random.Range(m_aggroModifierParams.minDurationSeconds, m_aggroModifierParams.maxDurationSeconds);
            foreach (var ai in ais)
            {
                ai.SetAggroRangeMultiplier(m_aggroModifierParams.aggroRangeMultiplier, aggroDuration);
                // Every listed AI gets the range multiplier, but only those with canAggro are
                // forced toward the player's position at this moment.
                if (ai.canAggro)
                {
                    ai.ForceAggro(BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position);
                }
            }

            float comboDuration = Random.Range(m_comboEncounterModifierParams.minDurationSeconds, m_comboEncounterModifierParams.maxDurationSeconds);
            BehaviourSingleton<DungeonPlayer>.Instance.SetComboEncounterRange(m_comboEncounterModifierParams.radius, comboDuration);
        }
    }
}

/*
 * Shows the battle arena HUD. Every frame it polls BattleArenaManager for points, multiplier,
 * their product and remaining time, and rewrites a label only when its value has changed since the
 * last frame. The animator's show flag follows whether the manager is in combat, and a
 * finalBossSpawned event replays the boss warning.
 */
using UnityEngine;

namespace BC
{
    public class BattleArenaCombatUI : UnityEngine.EventSystems.UIBehaviour
    {
        /// <summary>
        /// Starts at 0 rather than -1, so a first reading of 0 leaves the time labels as they are
        /// laid out in the scene.
        /// </summary>
        private int m_lastRemainingTime = 0;

        /// <summary>
        /// The -1 starts force the first Update to write these labels, since every count shown is
        /// compared against them.
        /// </summary>
        private int m_lastPoints = -1;
        private int m_lastMultiplier = -1;
        private int m_lastTotal = -1;

        private static LocString multiplierLocStr
        {
            get;
            set;
        }

        private Animator animator
        {
            get;
            set;
        }
        private Animator finalBossAnimator
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI timeLabel
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI timeValueLabel
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI pointsValueLabel
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI multValueLabel
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI totalValueLabel
        {
            get;
            set;
        }

        protected override void Awake()
        {
            if (multiplierLocStr == null) multiplierLocStr = new LocString("BattleArena/MultiplierVal");

            base.Awake();

            animator = GetComponent<Animator>();
            finalBossAnimator = gameObject.FindChildByName("BossIncoming", true).GetComponent<Animator>();

            timeLabel = gameObject.FindChildByName("TimeLabel", true).GetComponent<TMPro.TextMeshProUGUI>();
            timeValueLabel = gameObject.FindChildByName("TimeValueLabel", true).GetComponent<TMPro.TextMeshProUGUI>();
            pointsValueLabel = gameObject.FindChildByName("PointsValueLabel", true).GetComponent<TMPro.TextMeshProUGUI>();
            multValueLabel = gameObject.FindChildByName("MultiplierValueLabel", true).GetComponent<TMPro.TextMeshProUGUI>();
            totalValueLabel = gameObject.FindChildByName("TotalPointsValueLabel", true).GetComponent<TMPro.TextMeshProUGUI>();            

            // Registered in Awake and removed in OnDestroy, so the warning can fire while the HUD
            // is disabled too.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("finalBossSpawned", OnFinalBoss);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The boss warning stays hidden until the event fires.
            finalBossAnimator.gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("finalBossSpawned", OnFinalBoss);
        }

        private void OnFinalBoss(GenericContainer data)
        {
            // Turning the object off and then on restarts its animator from the default state, so
            // each boss event replays the warning.
            finalBossAnimator.gameObject.SetActive(false);
            finalBossAnimator.gameObject.SetActive(true);
        }

        private void Update()
        {
            // The HUD shows only while the manager reports the Combat state.
            animator.SetBool("show", BattleArenaManager.Instance.state == BattleArenaManager.BattleArenaState.Combat);

            int currentPoints = BattleArenaManager.Instance.currentEarnedPoints;
            if (m_lastPoints != currentPoints)
            {
                m_lastPoints = currentPoints;
                pointsValueLabel.text = m_lastPoints.ToString();
            }

            int multiplier = BattleArenaManager.Instance.currentEarnedMultiplier;
            if (m_lastMultiplier != multiplier)
            {
                m_lastMultiplier = multiplier;
                multValueLabel.text = multiplierLocStr.Format(multiplier);
            }

            // Example: 120 points at a multiplier of 3 shows a total of 360.
            int total = BattleArenaManager.Instance.currentEarnedPoints * BattleArenaManager.Instance.currentEarnedMultiplier;
            if (m_lastTotal != total)
            {
                m_lastTotal = total;
                totalValueLabel.text = total.ToString();
            }

            int remainingTime = BattleArenaManager.Instance.GetRemainingTime();
            if (m_lastRemainingTime != remainingTime)
            {
                m_lastRemainingTime = remainingTime;

                // If the time is < 0, just hide this. We aren't timed.
                if (m_lastRemainingTime < 0)
                {
                    timeLabel.gameObject.SetActive(false);
                    timeValueLabel.gameObject.SetActive(false);
                }
                else
                {
                    timeLabel.gameObject.SetActive(true);
                    timeValueLabel.gameObject.SetActive(true);
                    // Written only when the remaining time has changed, so the timestamp is
                    // formatted at most once per value.
                    timeValueLabel.text = Singleton<Localization>.Instance.GetTimestamp(m_lastRemainingTime);
                }
            }
        }
    }
}

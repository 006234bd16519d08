/*
 * Plays bonus callouts one at a time across all instances. Play sets the labels and adds the
 * instance to a static queue. Each instance's Update waits until it is at the head of the queue
 * and 0.25 unscaled seconds have passed since the last callout started, then dequeues itself and
 * fires the animator trigger. From then on it reports playing until, after at least 0.5 seconds,
 * the animator reaches the off state.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace BC
{
    [RequireComponent(typeof(Animator))]
    public class CombatBonusCallout : UnityEngine.EventSystems.UIBehaviour
    {
        #region Constants and Member Variables
        private static float LastShowTime = 0f;
        /// <summary>
        /// The queue is shared by every instance, and disabling any queued instance empties the
        /// whole queue.
        /// </summary>
        private static Queue<CombatBonusCallout> ShowQueue = new Queue<CombatBonusCallout>();

        private float m_playStartTime;
        private bool m_playing;
        #endregion

        #region Properties
        private Animator animator { get; set; }
        private TextMeshProUGUI titleLabel { get; set; }
        private TextMeshProUGUI subLabel { get; set; }
        #endregion

        protected override void Awake()
        {
            base.Awake();
            animator = GetComponent<Animator>();
            titleLabel = gameObject.FindChildByName("TextMeshPro_BonusName").GetComponent<TextMeshProUGUI>();
            subLabel = gameObject.FindChildByName("TextMeshPro_SubLabel").GetComponent<TextMeshProUGUI>();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (ShowQueue.Contains(this)) {
                ShowQueue.Clear();
            }
        }

        public void Play(string title, string subtext)
        {
            this.titleLabel.text = title;
            this.subLabel.text = subtext;
            m_playing = true;
            ShowQueue.Enqueue(this);
        }


        #region Update
        private void Update()
        {
            if (m_playing) {
                if (ShowQueue.Contains(this)) {
                    if (ShowQueue.Peek() == this && Slomo.HasTimePassedUnscaled(LastShowTime, 0.25f)) {
                        ShowQueue.Dequeue();
                        animator.SetTrigger("BonusTrigger");
                        // The shared LastShowTime spaces callouts apart; one that starts at 3.0
                        // lets the next start only after 3.25.
                        LastShowTime = m_playStartTime = Time.unscaledTime;
                    }

                } else if (Slomo.HasTimePassedUnscaled(m_playStartTime, 0.50f)) {
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("UI_CombatBonusCalloutOff")) {
                        m_playing = false;
                    }
                }
            }
        }
        #endregion
        #region Accessors
        public bool IsPlaying()
        {
            return m_playing;
        }
        #endregion
    }
}

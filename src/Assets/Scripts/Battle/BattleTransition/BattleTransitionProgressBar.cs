/*
 * While doingLoad is set, fills the progress bar once Slomo.HasTimePassedUnscaled reports 1.5
 * seconds since startLoadingTime, then hides it once doingLoad clears.
 */
using UnityEngine;

namespace BC
{
    public class BattleTransitionProgressBar : MonoBehaviour
    {
        public float startLoadingTime { get; set; }
        public bool doingLoad { get; set; }

        private Animator progressBarAnimator { get; set; }
        private ProgressBar progressBar { get; set; }
        protected bool m_shown = false;

        void Awake()
        {
            doingLoad = false;
            startLoadingTime = 0.0f;

            progressBarAnimator = GetComponent<Animator>();
            progressBar = GetComponentInChildren<ProgressBar>();
        }

        void Update()
        {
            if (doingLoad)
            {
                // ResourceSystem reports 0 to 100, so 40 becomes 0.4 here; m_shown records that
                // the "show" bool was set.
                if (Slomo.HasTimePassedUnscaled(startLoadingTime, 1.5f))
                {
                    progressBarAnimator.SetBool("show", true);

                    progressBar.percent = ResourceSystem.Instance.percentComplete / 100.0f;

                    m_shown = true;
                }
            }
            else
            {
                // m_shown makes the hide run once, not on every frame without a load.
                if (m_shown)
                {
                    progressBarAnimator.SetBool("show", false);
                    m_shown = false;
                }
            }
        }
    }
}

/*
 * Shows a single symbol for a stat change: an up arrow when the delta is overall positive, a down
 * arrow when it is overall negative, and an equals sign when it is neither.
 */
using BC;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BC {
    public class SmallHeroStatDelta : HeroStatDeltaBase
    {
        private Image arrowUp { get; set; }
        private Image arrowDown { get; set; }
        private TextMeshProUGUI equals { get; set; }

        protected override void Awake()
        {
            base.Awake();
            arrowUp = gameObject.FindChildByName("arrow_up", true).GetComponent<Image>();
            arrowDown = gameObject.FindChildByName("arrow_down", true).GetComponent<Image>();
            equals = gameObject.FindChildByName("equals", true).GetComponent<TextMeshProUGUI>();
        }

        protected override void PopulateStats(StatDelta statDelta)
        {
            // Arrow colours are read from ColorManager on each populate, so a palette change takes
            // effect the next time stats are shown.
            arrowUp.gameObject.SetActive(statDelta.isOverallPositive);
            arrowUp.color = ColorManager.Instance.GetColor("increasecolor");
            arrowDown.gameObject.SetActive(statDelta.isOverallNegative);
            arrowDown.color = ColorManager.Instance.GetColor("decreasecolor");
            equals.gameObject.SetActive(!statDelta.isOverallNegative && !statDelta.isOverallPositive);
        }

        protected override void ClearStats()
        {
            // Hides all three symbols after the base clear, so a cleared delta shows nothing, not
            // even the equals sign.
            base.ClearStats();

            arrowUp.gameObject.SetActive(false);
            arrowDown.gameObject.SetActive(false);
            equals.gameObject.SetActive(false);
        }
    }
}

/*
 * Fills and animates one reward tile on the combat rewards screen. Awake caches the tile's
 * animator and its text, tinted background and icon children. Populate fills them, shows the tile
 * and fires the "start" trigger, and Skip fires "skip" to jump the animation ahead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
    public class CombatRewardsScreenHeroUnlock : UIBehaviour
    {
        public RectTransform rectTransform { get; private set; }

        private Animator animator { get; set; }

        private TMPro.TextMeshProUGUI rewardText { get; set; }

        private Image bg { get; set; }

        private Image icon { get; set; }

        protected override void Awake()
        {
            base.Awake();
            rectTransform = GetComponent<RectTransform>();
            animator = GetComponent<Animator>();
            rewardText = gameObject.FindChildByName("TextMeshPro_RewardText").GetComponent<TMPro.TextMeshProUGUI>();
            bg = gameObject.FindChildByName("RewardBG_tintable").GetComponent<Image>();
            icon = gameObject.FindChildByName("icon").GetComponent<Image>();
        }

        public void Populate(string text, Color color, Sprite sprite)
        {
            // A clone of an inactive template has not run Awake yet, so rewardText is still null;
            // the lookups are run here before any child is touched.
            if (rewardText == null) Awake();
            rewardText.text = text;
            bg.color = color;
            gameObject.SetActive(value: true);
            icon.sprite = sprite;
            icon.gameObject.SetActive(value: false);
            animator.SetTrigger("start");
        }

        public void Skip()
        {
            animator.SetTrigger("skip");
        }
    }
}

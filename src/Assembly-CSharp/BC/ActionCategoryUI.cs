/*
 * A category tab in the ability menu that exposes its serialized category, its button, and an
 * optional "BurstGraphic" child. The graphic starts hidden in Awake and is toggled through
 * ShowBurstGraphic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC {
    public class ActionCategoryUI : UIBehaviour {
        [SerializeField]
        private AbilitiesUI.AbilitiesCategory m_category = AbilitiesUI.AbilitiesCategory.Special;

        public AbilitiesUI.AbilitiesCategory category { get { return m_category; } }

        public AirshipButton button { get; private set; }
        private GameObject   burstGraphic { get; set; }

        protected override void Awake() {
            base.Awake();

            button = GetComponent<AirshipButton>();
            burstGraphic = MyExtensionMethods.FindChildByName(gameObject, "BurstGraphic", true);

            ShowBurstGraphic(false);
        }

        public void ShowBurstGraphic(bool show) {
            // A prefab without the BurstGraphic child is tolerated, and the call does nothing.
            if (burstGraphic != null) {
                burstGraphic.gameObject.SetActive(show);
            }
        }

    }
}

/*
 * Shows one reward item. Awake caches the ItemIconUI on the same object and a child Name text. The
 * write-only record and rarity setters push values straight into them: record sets the icon data
 * and name, and rarity sets the icon rarity and a rarity-based name color from ColorManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
    public class RewardSlotUI : UIBehaviour
    {
        protected ItemIconUI iconUI { get; set; }
        protected TextMeshProUGUI nameText { get; set; }

        protected override void Awake()
        {
            base.Awake();

            iconUI = GetComponent<ItemIconUI>();
            nameText = gameObject.FindChildByName("Name", true).GetComponent<TextMeshProUGUI>();
        }

        public ItemRecord record
        {
            set
            {
                iconUI.data = value;
                // A null record clears the name text.
                nameText.text = value != null ? value.name : string.Empty;
            }
        }

        public ItemRarity rarity
        {
            set
            {
                iconUI.rarity = value;
                nameText.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(value);
            }
        }
    }
}

/*
 * Displays one crafting recipe as an icon tile. Assigning recipeInstance pushes the resulting item
 * or enchantment into the ItemIconUI on the same object straight away and marks the tile dirty.
 * LateUpdate then calls UpdateVisual once to fill the name, type and level labels and the new-item
 * flag. The valid setter sends the disabled look to the button and icon at once. Awake caches the
 * sibling components and the child labels found by name, and the recipeInstance setter and
 * UpdateVisual use them, so Awake has to run first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Events;

namespace BC
{
    public class RecipeIconUI : UIBehaviour
    {
        CraftingRecipeInstance m_recipeInstance = null;
        /// <summary>
        /// Starts true, so Awake draws the button enabled unless valid was set to false before
        /// Awake ran.
        /// </summary>
        bool m_isValid = true;

        ItemIconUI icon { get; set; }
        AirshipButton button { get; set; }
        TMPro.TextMeshProUGUI label { get; set; }

        TMPro.TextMeshProUGUI typeLabel { get; set; }
        TMPro.TextMeshProUGUI levelLabel { get; set; }
        NewFlagVisibilityToggle newFlagToggle { get; set;}

        bool isDirty { get; set; }

        protected override void Awake()
        {
            base.Awake();

            newFlagToggle = GetComponent<NewFlagVisibilityToggle>();
            isDirty = true;

            icon = GetComponent<ItemIconUI>();
            button = GetComponent<AirshipButton>();
            // Applies a valid value that was assigned before the button was cached.
            button.drawAsDisabled = !m_isValid;

            GameObject tempObject = this.gameObject.FindChildByName("ItemName", true);            
            if (tempObject != null)
            {
                label = tempObject.GetComponent<TextMeshProUGUI>();
            }

            tempObject = this.gameObject.FindChildByName("ItemType", true);
            if (tempObject != null)
            {
                typeLabel = tempObject.GetComponent<TextMeshProUGUI>();
            }

            tempObject = this.gameObject.FindChildByName("LevelNumber", true);
            if (tempObject != null)
            {
                levelLabel = tempObject.GetComponent<TextMeshProUGUI>();
            }
        }

        public bool valid
        {
            set
            {
                // A button that is not cached yet picks up m_isValid later, in Awake.
                isDirty = true;
                m_isValid = value;
                if (button != null)
                {
                    button.drawAsDisabled = !m_isValid;
                }
                if (icon != null)
                {
                    icon.valid = m_isValid;
                }
            }

            get
            {
                return m_isValid;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        public CraftingRecipeInstance recipeInstance
        {
            set
            {
                m_recipeInstance = value;
                isDirty = true;
                // Item results are checked first, so a recipe with both an item and an enchantment
                // shows only the item. In both cases the rarity is reset to Rarity0.
                if (m_recipeInstance != null)
                {
                    if (m_recipeInstance.recipeRecord.resultingItemRecord != null)
                    {
                        ItemRecord itemRecord = m_recipeInstance.recipeRecord.resultingItemRecord;
                        icon.data = itemRecord;
                        icon.rarity = ItemRarity.Rarity0;
                    }
                    else if (m_recipeInstance.recipeRecord.resultingEnchantmentRecord != null)
                    {
                        EnchantmentRecord enchantmentRecord = m_recipeInstance.recipeRecord.resultingEnchantmentRecord;
                        icon.data = enchantmentRecord;
                        icon.rarity = ItemRarity.Rarity0;
                    }
                }
                else
                {
                    // Clearing the recipe blanks the icon now. UpdateVisual blanks the labels and
                    // disables the new flag on the next LateUpdate.
                    icon.data = null;
                }
            }

            get
            {
                return m_recipeInstance;
            }
        }

        private void LateUpdate()
        {
            if (isDirty)
            {
                UpdateVisual();
                isDirty = false;
            }
        }

        void UpdateVisual()
        {
            if (m_recipeInstance != null)
            {
                newFlagToggle.enabled = true;
                // Ties the new flag to this recipe's record id under the Recipe category.
                newFlagToggle.Set(TutorialManager.NewItemType.Recipe, m_recipeInstance.recipeRecord.id);

                // If the recipe has neither a resulting item nor an enchantment, the labels keep
                // their previous text.
                if (m_recipeInstance.recipeRecord.resultingItemRecord != null)
                {
                    ItemRecord itemRecord = m_recipeInstance.recipeRecord.resultingItemRecord;

                    typeLabel.text = Singleton<Localization>.Instance.Get("ItemType/" + itemRecord.type.ToString());
                    label.text = itemRecord.name;
                    // Gear shows its minimum equip level. Anything else shows its minimum item
                    // power level cast to int, so a fractional 12.7 would show as 12.
                    int levelNumber = itemRecord.IsGear() ? itemRecord.minEquipLevel : (int)itemRecord.minItemPowerLevel;
                    // A level of 0 leaves the label empty rather than printing 0.
                    levelLabel.text = (levelNumber == 0) ? string.Empty : levelNumber.ToString();
                }
                else if (m_recipeInstance.recipeRecord.resultingEnchantmentRecord != null)
                {
                    EnchantmentRecord enchantmentRecord = m_recipeInstance.recipeRecord.resultingEnchantmentRecord;
                    
                    // Enchantments use their own localization key prefix and minPowerLevel, and 0
                    // is again shown as blank.
                    typeLabel.text = Singleton<Localization>.Instance.Get("EEnchantType/" + enchantmentRecord.type.ToString());
                    label.text = enchantmentRecord.name;
                    levelLabel.text = (enchantmentRecord.minPowerLevel == 0) ? string.Empty : enchantmentRecord.minPowerLevel.ToString();
                }
            }
            else
            {
                newFlagToggle.enabled = false;
                typeLabel.text = string.Empty;
                label.text = string.Empty;
                levelLabel.text = string.Empty;
            }
        }
    }
}

/*
 * Draws one ingredient slot in a crafting view. Its data can be a specific ItemInstance, an
 * ItemRecord or an ItemRecord.Type category. Owners set data, needsQty, usedQty, canCraft and
 * maxedRecipe, which mark the slot dirty, and LateUpdate or Refresh redraws it once. The redraw
 * sets the icon, name, owned and used counts, the spinner arrows and a background sprite. The
 * background comes from per-state sprites that all slots share and that InitLoads loads once. Data
 * of any other kind, including null, deactivates the whole GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;


namespace BC
{
    public class RecipeIngredientUI : UIBehaviour
    {
        /// <summary>
        /// Indexes the shared background sprites. InitLoads loads one sprite per value by appending
        /// the value's name to a fixed resource path, so a new value needs a matching sprite.
        /// </summary>
        enum IngredientState
        {
            None,
            Enough,
            NotEnough,
        }

        int m_quantityUsed;
        bool m_maxedRecipe;
        int m_quantityNeeded;
        bool m_canCraft;
        protected object m_data;
        bool m_isDirty;

        /// <summary>
        /// The recipe colors tint the used/needed text by whether enough is assigned. The inventory
        /// colors tint the owned count by whether the bag holds at least needsQty.
        /// </summary>
        private static readonly Color EnoughRecipeColor = Color.white;
        private static readonly Color NotEnoughRecipeColor = Color.grey;
        private static readonly Color EnoughInventoryColor = Color.white;
        private static readonly Color NotEnoughInventoryColor = Color.red;

        /// <summary>
        /// Static, so every slot shares it. It is filled once, and each sprite gets one AddRef when
        /// it is loaded.
        /// </summary>
        static Dictionary<IngredientState, ResourceRef<Sprite>> bgStateIcons { get; set; }

        static LocString SelectItemLocStr { get; set; }
        static LocString SelectLocStr { get; set; }

        Image bg { get; set; }
        Image icon { get; set; }
        TextMeshProUGUI usedText { get; set; }
        TextMeshProUGUI inventoryQuantityText { get; set; }
        TextMeshProUGUI ingredientName { get; set; }
        GameObject quantitySpinner { get; set; }
        GameObject bagCountGroup { get; set; }
        GameObject selectItemPrompt { get; set; }

        public AirshipButton button { get; private set; }

        public AirshipButton upButton { get; private set; }
        public AirshipButton downButton { get; private set; }

        public bool showBagCount { get; set; }

        /// <summary>
        /// Counts the inventory for the record behind an instance or a record. A category, or null
        /// data, gives 0.
        /// </summary>
        public int hasQty
        {
            get
            {
                ItemRecord itemRecord = null;

                if (data is ItemInstance)
                {
                    itemRecord = (data as ItemInstance).record;
                }
                else if (data is ItemRecord)
                {
                    itemRecord = data as ItemRecord;
                }
                return itemRecord != null? Singleton<GameState>.Instance.inventory.GetQuantityContained(itemRecord) : 0;
            }
        }

        public int usedQty
        {
            get
            {
                return m_quantityUsed;
            }
            set
            {
                // Values outside 0..hasQty are ignored. For example, with 3 owned, setting 5 keeps
                // the old value and does not mark the slot dirty.
                if (value >= 0 && value <= hasQty)
                {
                    m_quantityUsed = value;
                    m_isDirty = true;
                }
            }
        }

        public bool maxedRecipe
        {
            get
            {
                return m_maxedRecipe;
            }
            set
            {
                // Only a real change marks the slot dirty, unlike the other setters.
                if (m_maxedRecipe != value)
                {
                    m_maxedRecipe = value;
                    m_isDirty = true;
                }
            }
        }

        public int needsQty
        {
            get
            {
                return m_quantityNeeded;
            }
            set
            {
                m_quantityNeeded = value;
                m_isDirty = true;
            }
        }

        public bool canCraft
        {
            get
            {
                return m_canCraft;
            }
            set
            {
                m_canCraft = value;
                // Enables the button immediately, so Awake must already have cached it. canCraft
                // also decides whether the spinner is shown on the next redraw.
                button.SetUIEnabled(canCraft);
                m_isDirty = true;
            }
        }

        public object data
        {
            get { return m_data; }
            set
            {
                m_isDirty = true;
                m_data = value;
            }
        }

        /// <summary>
        /// Each static member is created only while it is still null, so calling this from every
        /// slot's Awake loads the sprites and strings just once.
        /// </summary>
        static public void InitLoads()
        {
            // bg icons
            if (bgStateIcons == null)
            {
                bgStateIcons = new Dictionary<IngredientState, ResourceRef<Sprite>>();
                foreach (IngredientState state in System.Enum.GetValues(typeof(IngredientState)))
                {
                    bgStateIcons.Add(state, Singleton<ResourceSystem>.Instance.Load<Sprite>(string.Format("ui_crafting|UI_Crafting_IngredientBacking{0}", state.ToString())));
                    bgStateIcons[state].AddRef();
                }
            }

            if (SelectItemLocStr == null)
            {
                SelectItemLocStr = new LocString("ItemSelectorUI/SelectItem");
            }
            if (SelectLocStr == null)
            {
                SelectLocStr = new LocString("BookUI/Select");
            }
        }

        protected override void Awake()
        {
            base.Awake();

            InitLoads();
            m_isDirty = true;

            button = GetComponent<AirshipButton>();
            // Focus changes show or hide the select prompt between redraws.
            button.onFocusUpdate.AddListener(OnFocusUpdate);

            quantitySpinner = gameObject.FindChildByName("QuantitySpinner", true);

            // The prefab must contain each of these named children, because the lookup results are
            // dereferenced directly.
            bg = gameObject.FindChildByName("SlotBG", true).GetComponent<Image>();
            icon = gameObject.FindChildByName("Icon", true).GetComponent<Image>();

            usedText = gameObject.FindChildByName("QuantityText", true).GetComponent<TextMeshProUGUI>();
            inventoryQuantityText = gameObject.FindChildByName("BagQuantityText", true).GetComponent<TextMeshProUGUI>();

            ingredientName = gameObject.FindChildByName("Name", true).GetComponent<TextMeshProUGUI>();
            bagCountGroup = gameObject.FindChildByName("BagCountGroup", true);
            selectItemPrompt = gameObject.FindChildByName("SelectItemPrompt", true);

            upButton = gameObject.FindChildByName("SpinnerArrowUp", true).GetComponent<AirshipButton>();
            downButton = gameObject.FindChildByName("SpinnerArrowDown", true).GetComponent<AirshipButton>();
        }

        // Update is called once per frame
        void LateUpdate()
        {
            if (m_isDirty)
            {

                UpdateVisual();
                m_isDirty = false;
            }
        }

        /// <summary>
        /// Lets a caller redraw before the end of the frame. It clears the dirty flag, so the
        /// following LateUpdate does nothing unless something changes again.
        /// </summary>
        public void Refresh()
        {
            if (m_isDirty)
            {
                UpdateVisual();
                m_isDirty = false;
            }
        }

        void OnFocusUpdate()
        {
            if (button.IsFocused())
            {
                // Only instances and categories show the prompt on focus; a plain ItemRecord never
                // does.
                if (data is ItemInstance || data is ItemRecord.Type)
                {
                    selectItemPrompt.SetActive(true);
                }
            }
            else
            {
                selectItemPrompt.SetActive(false);
            }
        }

        void UpdateVisual()
        {
            IngredientState state = IngredientState.None;
            ItemRecord itemRecord = null;
            ItemRecord.Type categoryType = ItemRecord.Type.None;
            // The spinner arrows can show only when crafting is allowed; an ItemInstance turns
            // them off below.
            bool showSpinners = canCraft;

            usedText.gameObject.SetActive(true);
            selectItemPrompt.SetActive(false);

            bagCountGroup.SetActive(showBagCount);

            if (data is ItemInstance)
            {
                itemRecord = (data as ItemInstance).record;
                // An instance always counts as exactly one used. The value is written to the field
                // directly, so the hasQty range check in usedQty does not apply.
                m_quantityUsed = 1; // always use one of these
                showSpinners = false;
                usedText.gameObject.SetActive(false);
                selectItemPrompt.SetActive(button.IsFocused());
            }
            else if (data is ItemRecord)
            {
                itemRecord = data as ItemRecord;
            }
            else if (data is ItemRecord.Type)
            {
                categoryType = (ItemRecord.Type)data;
            }

            int quantity = hasQty;

            if (itemRecord != null)
            {
                icon.gameObject.SetActive(true);
                icon.sprite = itemRecord.icon;
                quantitySpinner.gameObject.SetActive(canCraft);
                // The up arrow shows while more can be added. For example, 2 used of 5 owned with
                // the recipe not maxed shows it, while 5 used, or maxedRecipe set, hides it. The
                // down arrow shows while at least one is used.
                upButton.gameObject.SetActive(showSpinners && usedQty < quantity && !maxedRecipe);
                downButton.gameObject.SetActive(showSpinners && usedQty > 0);

                inventoryQuantityText.text = quantity.ToString();

                usedText.text = string.Format("<size=22>{0}</size>/{1}", usedQty, needsQty);
                ingredientName.text = itemRecord.name;
                inventoryQuantityText.text = quantity.ToString();

                // Example: 2 used of 3 needed is NotEnough, and 3 of 3 is Enough.
                state = ((usedQty == -1) || (usedQty >= needsQty) ? IngredientState.Enough : IngredientState.NotEnough);
            }
            else if (categoryType != ItemRecord.Type.None)
            {
                icon.gameObject.SetActive(true);
                icon.sprite = CraftingUI.ItemCategoryIcons[categoryType];
                quantitySpinner.gameObject.SetActive(canCraft);
                upButton.gameObject.SetActive(false);
                downButton.gameObject.SetActive(false);

                inventoryQuantityText.text = quantity.ToString();
                usedText.text = string.Empty;
                selectItemPrompt.SetActive(button.IsFocused());
                // The category's localization key is uppercased before lookup, and the result is
                // inserted into the select-item string.
                ingredientName.text = SelectItemLocStr.Format(Singleton<Localization>.Instance.Get(string.Format("ItemType/{0}", categoryType.ToString()).ToUpper()));

                // Replaces the count written above, so categories show no owned count.
                inventoryQuantityText.text = string.Empty;

                state = IngredientState.NotEnough;
            }
            else
            {
                // Unrecognised or null data hides the whole slot. While it is inactive, LateUpdate
                // no longer runs, so later changes are not drawn until it is reactivated.
                gameObject.SetActive(false);
                return;
            }

            // Compares the bag count with needsQty regardless of what is assigned. For a category
            // the quantity is 0, so the color is red whenever needsQty is positive.
            inventoryQuantityText.color = quantity >= needsQty ? EnoughInventoryColor : NotEnoughInventoryColor;
            usedText.color = state == IngredientState.Enough ? EnoughRecipeColor : NotEnoughRecipeColor;

            bg.sprite = bgStateIcons[state];
        }
    }
}

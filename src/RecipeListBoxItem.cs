/*
 * Shows a recipe as a toggle row in a list, with the result's icon and name and up to six
 * ingredient icons with quantities. Setting recipeRecord only stores it; Update notices that it
 * differs from the last recipe shown and redraws. An itemAddedToInventory event also triggers a
 * redraw, so the name color follows craftability. Clicking a row makes its recipe the
 * CraftingManager's selected recipe. The event listener is added in Awake and removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using BC;
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Pairs one ingredient slot's icon image with the quantity text found on or under it.
/// </summary>
public class IngredientInfo 
{
    public IngredientInfo(Image _icon, TextMeshProUGUI _quantity)
    {
        icon = _icon;
        quantity = _quantity;
    }

    public Image icon { get; set; }
    public TextMeshProUGUI quantity { get; set; }
}

public class RecipeListBoxItem : Toggle 
{
    RecipeRecord m_recipeRecord;
    /// <summary>
    /// The last recipe drawn. Update compares it by reference with m_recipeRecord, so each change
    /// redraws once. A change to null draws nothing and leaves the old visuals in place.
    /// </summary>
    RecipeRecord m_shownRecipe;

    Image recipeIcon { get; set;}
    Image craftingStationIcon { get; set; }
    TextMeshProUGUI m_nameText;

    List<IngredientInfo> m_ingredientIconList = new List<IngredientInfo>();
    List<IngredientInfo> ingredientIconList 
    {
        get { return m_ingredientIconList; }
    }

    Color defaultTextColor { get; set; }

    protected override void Awake()
    {
        Singleton<global::BC.SimpleEventSystem>.Instance.RegisterEventListener("itemAddedToInventory", processEvent);

        
        m_nameText = gameObject.FindChildByName("Name", true).GetComponent<TextMeshProUGUI>();
        defaultTextColor = m_nameText.color;
        recipeIcon = gameObject.FindChildByName("RecipeIcon", true).GetComponent<UnityEngine.UI.Image>();
        craftingStationIcon = gameObject.FindChildByName("CraftingStationIcon", true).GetComponent<UnityEngine.UI.Image>();

        // The six slots are added in order, so list index i matches the recipe's i-th ingredient
        // and its quantity.
        GameObject iconObject = gameObject.FindChildByName("Ingredient01Icon", true);
        ingredientIconList.Add(new IngredientInfo(iconObject.GetComponent<Image>(), iconObject.GetComponentInChildren<TextMeshProUGUI>()));
        iconObject = gameObject.FindChildByName("Ingredient02Icon", true);
        ingredientIconList.Add(new IngredientInfo(iconObject.GetComponent<Image>(), iconObject.GetComponentInChildren<TextMeshProUGUI>()));
        iconObject = gameObject.FindChildByName("Ingredient03Icon", true);
        ingredientIconList.Add(new IngredientInfo(iconObject.GetComponent<Image>(), iconObject.GetComponentInChildren<TextMeshProUGUI>()));
        iconObject = gameObject.FindChildByName("Ingredient04Icon", true);
        ingredientIconList.Add(new IngredientInfo(iconObject.GetComponent<Image>(), iconObject.GetComponentInChildren<TextMeshProUGUI>()));
        iconObject = gameObject.FindChildByName("Ingredient05Icon", true);
        ingredientIconList.Add(new IngredientInfo(iconObject.GetComponent<Image>(), iconObject.GetComponentInChildren<TextMeshProUGUI>()));
        iconObject = gameObject.FindChildByName("Ingredient06Icon", true);
        ingredientIconList.Add(new IngredientInfo(iconObject.GetComponent<Image>(), iconObject.GetComponentInChildren<TextMeshProUGUI>()));
    }

    protected override void OnDestroy()
    {
        Singleton<global::BC.SimpleEventSystem>.Instance.DeregisterEventListener("itemAddedToInventory", processEvent);
    }

    public RecipeRecord recipeRecord
    {
        get
        {
            return m_recipeRecord;
        }
        set
        {
            m_recipeRecord = value;
        }
    }

    void Update()
    {
        if (m_shownRecipe != m_recipeRecord)
        {
            UpdateVisual();
            m_shownRecipe = m_recipeRecord;
        }
    }

    void UpdateVisual()
    {
        if (m_recipeRecord != null)
        {
            // Without a resulting item, the icon and name keep whatever was shown before.
            if (m_recipeRecord.resultingItemRecord != null)
            {
                recipeIcon.sprite = m_recipeRecord.resultingItemRecord.icon;
                m_nameText.text = m_recipeRecord.resultingItemRecord.name;
            }

            // Highlight with red if all ingredients are not present in inventory
            System.Collections.ObjectModel.ReadOnlyCollection<CraftingRecipeInstance> recipeList = Singleton<CraftingManager>.Instance.GetCraftableRecipes();
            bool isCraftable = false;
            foreach (CraftingRecipeInstance recipeInstance in recipeList)
            {
                // Passes the recipe id to each craftable instance's Equals; the first match ends
                // the scan.
                if (recipeInstance.Equals(m_recipeRecord.id))
                {
                    // it's craftable
                    isCraftable = true;
                    break;
                }
            }

            // The name turns red when the recipe is not in the craftable list; otherwise the color
            // captured in Awake is restored.
            if (!isCraftable)
            {
                m_nameText.color = Color.red;
            }
            else
            {
                m_nameText.color = defaultTextColor;
            }

            IngredientInfo info;
            int slotCount = 0;
            foreach (ItemRecord itemRecord in m_recipeRecord.itemRecordIngredients)
            {
                // Assumes at most six ingredients, since slotCount indexes both the slot list and
                // ingredientQuantities in step.
                info = ingredientIconList[slotCount];
                info.icon.sprite = itemRecord.icon;
                info.icon.gameObject.SetActive(true);
                info.quantity.text = m_recipeRecord.ingredientQuantities[slotCount].ToString();
                slotCount++;
            }

            // Disable slots not being used
            for (int i=slotCount; i<ingredientIconList.Count; ++i)
            {
                // For example, a three-ingredient recipe hides slots 3 to 5. The quantity text
                // sits on or under the icon object, so it hides along with it.
                ingredientIconList[i].icon.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Handles the click without calling the base Toggle handler, so selection goes through
    /// CraftingManager.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("Selected recipe: " + m_recipeRecord.id);
        Singleton<CraftingManager>.Instance.selectedRecipeRecord = m_recipeRecord;
    }

    /// <summary>
    /// An inventory change can alter craftability and therefore the name color, so the row redraws
    /// even when the recipe has not changed.
    /// </summary>
    void processEvent(GenericContainer data)
    {
        UpdateVisual();
    }
}

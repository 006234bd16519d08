/*
 * Displays one ability as a selectable button showing its name, portrait, category frame and a
 * cost label, and tints the cost red when the selected fighter cannot pay it. Awake caches child
 * widgets found by name and builds the shared localized cost formats. Assigning a different
 * abilityInstance runs SpawnVisual, which fills those widgets, or deactivates the whole object
 * when the instance is null. LateUpdate then recolors the cost text every frame from the button's
 * disabled look and the combat UI's selected fighter. The selected property and LateUpdate both go
 * through the button, so they must not run before Awake has assigned it.
 */
using BC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// AbilityUI
/// </summary>
public class AbilityUI
    : MonoBehaviour
{
    
    /// <summary>
    /// Found on the same GameObject in Awake; selected and LateUpdate dereference it without a null
    /// check.
    /// </summary>
    private BC.AirshipButton  button { get; set; }

    // Not automatically used in code. 
    // Manually triggered from button component events
    [HideInInspector]
    public UnityEvent onPointerDown;
    [HideInInspector]
    public UnityEvent onPointerClick;
    [HideInInspector]
    public UnityEvent onPointerEnter;
    [HideInInspector]
    public UnityEvent onPointerExit;

    /// <summary>
    /// Shared by every instance and built by the first Awake to run; only manaCostLoc is tested
    /// there, so all four are always assigned together.
    /// </summary>
    private static BC.LocString manaCostLoc = null;
    private static BC.LocString burstCostLoc = null;
    private static BC.LocString itemChargesLoc = null;
    private static BC.LocString itemQuantityLoc = null;

    [HideInInspector]
    public string hotkey = null;

    private Shadow             shadow { get; set; }
    private Image              abilityIcon { get; set; }
    public  Animator           animator { get; private set; }
    private GameObject         manaCostContainer { get; set; }
    private Image              categoryIcon { get; set; }
    private TMPro.TextMeshProUGUI nameText { get; set; }
    private TMPro.TextMeshProUGUI manaText { get; set; }
    private Image              castingIcon { get; set; }

    // if the button is selected
    public bool                selected {
        get {
            return button.selected;
        }

        set {
            button.selected = value;
        }
    }


    public bool choosingTarget { get; set; }


    private CombatFighter m_fighter = null;

    private void Awake()
    {
        if (manaCostLoc == null) {
            manaCostLoc = new BC.LocString("CombatUI/ManaCost");
            burstCostLoc = new BC.LocString("CombatUI/BurstCost");
            itemChargesLoc = new BC.LocString("CombatUI/ItemCharges");
            itemQuantityLoc = new BC.LocString("CombatUI/ItemQuantity");
        }

        button    = GetComponent<BC.AirshipButton>();
        animator  = GetComponent<Animator>();


        // Named "ManaCostContainer" from when it only displayed Mana costs;
        // it now also shows Burst and item costs in its place
        manaCostContainer = MyExtensionMethods.FindChildByName(gameObject, "ManaCostContainer", true);

        nameText       = MyExtensionMethods.FindChildByName(gameObject, "Text_ActionName", true).GetComponent<TMPro.TextMeshProUGUI>();
        manaText       = MyExtensionMethods.FindChildByName(gameObject, "Text_ManaCost",   true).GetComponent<TMPro.TextMeshProUGUI>();
        // Keeps the authored cost color so that LateUpdate can restore it after a red tint; this
        // overwrites the white default on the field below.
        m_manaTextColor = manaText.color;
        abilityIcon    = MyExtensionMethods.FindChildByName(gameObject, "icon", true).GetComponent<Image>();
        categoryIcon   = MyExtensionMethods.FindChildByName(gameObject, "CatIcon", true).GetComponent<Image>();
    }

    private void Start()
    {

        var cardObj = MyExtensionMethods.FindChildByName(gameObject, "Card", true);
        if (cardObj != null) {
            // The "Card" child is optional here, whereas the Awake lookups call GetComponent on
            // their results directly and so need those children to exist.
            cardObj.SetActive(false);
        }

        m_mouseOver = false;
    }

    public void PlayCardActivate() {
    }

    public CombatFighter fighter {
        get { return m_fighter; }
        set { m_fighter = value; }
    }

    private AbilityInstance m_abilityInstance = null;
    public AbilityInstance abilityInstance {
        get { return m_abilityInstance; }
        set { SetAbilityInstance(value); }
    }

    public void SetAbilityInstance(AbilityInstance abilityInstance) {
        // Assigning the same instance again does nothing, so a repeat assignment will not refresh
        // the widgets. Because the field starts as null, assigning null first leaves the object's
        // active state as it was.
        if (abilityInstance != m_abilityInstance) {
            m_abilityInstance = abilityInstance;
            SpawnVisual();
        }
    }

    private void SpawnVisual()
    {
        if (m_abilityInstance != null) {
            gameObject.SetActive(true);

            nameText.text      = m_abilityInstance.name;
            abilityIcon.sprite = m_abilityInstance.record.portrait;
            abilityIcon.gameObject.SetActive(abilityIcon.sprite != null);

            // Ability Category icon
            categoryIcon.sprite = m_abilityInstance.record.frameSprite;
            categoryIcon.gameObject.SetActive(categoryIcon.sprite != null);



            // Only one cost is shown, in this priority: energy first, then limitCost, then a
            // consumable item's count; with none of these the cost container is hidden.
            if (m_abilityInstance.record.energyCost > 0) { // show Mana cost 
                manaCostContainer.SetActive(true);
                manaText.text = string.Format(manaCostLoc, m_abilityInstance.record.energyCost);
            } else if (m_abilityInstance.record.limitCost > 0) { // show Burst cost
                manaCostContainer.SetActive(true);
                // limitCost is shown in hundreds and truncated toward zero: a limitCost of 250
                // gives 2.5 and displays 2.
                int cost = (int)(m_abilityInstance.record.limitCost / 100f);
                manaText.text = string.Format(burstCostLoc, cost);
            } else if (m_abilityInstance.consumableItem != null) {
                manaCostContainer.SetActive(true);
                // Items with a positive maxCharges show their remaining charges, and all other
                // items show their quantity.
                if (m_abilityInstance.consumableItem.record.maxCharges > 0) { // show Charges count
                    manaText.text = string.Format(itemChargesLoc, m_abilityInstance.consumableItem.charges);
                } else { // show remaining quantity count
                    manaText.text = string.Format(itemQuantityLoc, m_abilityInstance.consumableItem.quantity);
                }
            } else {
                manaCostContainer.SetActive(false);
            }


            // The Shadow is optional and is looked up again on every refresh; when present, its
            // color follows the ability's color.
            shadow = GetComponent<Shadow>();
            if (shadow != null) {
                shadow.effectColor = m_abilityInstance.record.GetAbilityColor();
            }

        } else {
            gameObject.SetActive(false);
        }

    }

    private bool m_mouseOver = false;
    private Color m_manaTextColor = Color.white;

    void LateUpdate()
    {
        Color costColor = m_manaTextColor;
        // The cost turns red only when the button draws as disabled, a fighter is selected, and
        // that fighter lacks the resources. In every other case the cached color is written back
        // each frame.
        if (button.drawAsDisabled) {
            var cdatUiFighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();
            if (cdatUiFighter != null && !cdatUiFighter.HasResourcesToCast(m_abilityInstance)) {
                costColor = new Color(1f, 0f, 0f);
            }
        }
        manaText.color = costColor;
    }
}

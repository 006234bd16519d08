/*
 * A preview panel showing the ability selected in AbilitiesUI: title, cast speed text, portrait,
 * cost and computed description. Start subscribes to the AbilitiesUI selection event. Both that
 * event and SetAbilityInstance only store the instance and mark the panel dirty. LateUpdate
 * applies the change at most once per frame and toggles the animator's "on" flag to show or hide
 * the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BC {
/// <summary>
/// Attach to ability preview panel UI to display the selected ability
/// </summary>
public class AbilityPreview : UIBehaviour
{
    private AbilityInstance m_abilityInstance = null;

    /// <summary>
    /// Unlike the cost formats in AbilityUI, these are built per instance in Awake.
    /// </summary>
    private BC.LocString manaCostLoc  { get; set; }
    private BC.LocString burstCostLoc { get; set; }

    private Animator           animator         { get; set; }
    private Image              abilityIcon      { get; set; }
    private TMPro.TextMeshProUGUI titleText        { get; set; }
    private TMPro.TextMeshProUGUI manaText         { get; set; }
    private TMPro.TextMeshProUGUI speedText        { get; set; }
    private TMPro.TextMeshProUGUI descriptionText  { get; set; }
    public  BC.AirshipUIScrollableBox abilityDescScroll { get; private set; }

    private bool isDirty { get; set; }



    protected override void Awake()
    {
        base.Awake();

        manaCostLoc  = new BC.LocString("CombatUI/ManaCost");
        burstCostLoc = new BC.LocString("CombatUI/BurstCost");

        animator         = GetComponent<Animator>();
        abilityIcon      = MyExtensionMethods.FindChildByName(gameObject, "icon", true).GetComponent<Image>();
        titleText        = MyExtensionMethods.FindChildByName(gameObject, "Text_ActionName", true).GetComponent<TMPro.TextMeshProUGUI>();
        manaText         = MyExtensionMethods.FindChildByName(gameObject, "Mana", true).GetComponent<TMPro.TextMeshProUGUI>();
        speedText        = MyExtensionMethods.FindChildByName(gameObject, "SpeedText", true).GetComponent<TMPro.TextMeshProUGUI>();
        descriptionText  = MyExtensionMethods.FindChildByName(gameObject, "Description", true).GetComponent<TMPro.TextMeshProUGUI>();
        abilityDescScroll = MyExtensionMethods.FindChildByName(gameObject, "DescScrollingList", true).GetComponent<BC.AirshipUIScrollableBox>();
    }

    protected override void Start()
    {
        base.Start();

        // The AbilitiesUI singleton must already exist when Start runs.
        UIBehaviourSingleton<AbilitiesUI>.Instance.onAbilitySelect.AddListener(() =>
        {
            OnCardSelect();
        });

        // Marking dirty here makes the first LateUpdate hide the panel unless an instance was set
        // beforehand.
        isDirty = true;
    }

    private void OnCardSelect() {
        // A null selection hides the panel on the next LateUpdate.
        if (UIBehaviourSingleton<AbilitiesUI>.Instance.selectedAbilityInstance == null){
            SetAbilityInstance(null);
        } else {
            SetAbilityInstance(UIBehaviourSingleton<AbilitiesUI>.Instance.selectedAbilityInstance);
        }
    }


    public void SetAbilityInstance(AbilityInstance abilityInstance) {
        m_abilityInstance = abilityInstance;
        isDirty = true;
    }

    void LateUpdate() {
        if (isDirty) {
            // An instance without a record is treated like no instance and hides the panel.
            if (m_abilityInstance != null && m_abilityInstance.record != null) {

                animator.SetBool("on", true);

                titleText.text = m_abilityInstance.name;
                // The record's castTime is formatted into the localization key itself, giving
                // "CombatUI/AbilityCastTime/" followed by that value.
                speedText.text = Singleton<Localization>.Instance.Get(string.Format("CombatUI/AbilityCastTime/{0}", m_abilityInstance.record.castTime)); 

                // A null portrait keeps whatever sprite was shown before.
                if (m_abilityInstance.record.portrait != null) {
                    abilityIcon.sprite = m_abilityInstance.record.portrait;
                }

                // Here burst is checked before mana, and there is no item case. A limitCost of 150
                // displays 1, and with no cost the text is cleared.
                if (m_abilityInstance.record.limitCost > 0) { // show Burst cost
                    int cost = (int)(m_abilityInstance.record.limitCost / 100f);
                    manaText.text = string.Format(burstCostLoc, cost);
                } else if (m_abilityInstance.record.energyCost > 0) { // show Mana cost 
                    manaText.text = string.Format(manaCostLoc, m_abilityInstance.record.energyCost);
                } else {
                    manaText.text = string.Empty;
                }

                descriptionText.text = m_abilityInstance.CalculateDescription(null);
                // The scroll is reset so that each new description starts at the top.
                abilityDescScroll.ResetScroll();

            } else {
                // hide card if no instance assigned
                animator.SetBool("on", false);
            }

            // Cleared after either branch, so nothing refreshes until the next change.
            isDirty = false;
        }
    }

}

}

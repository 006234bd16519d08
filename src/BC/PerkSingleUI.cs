/*
 * Shows one perk slot the player can toggle on or off. A filled slot shows the name, the cost, a
 * category icon and a selection background; an empty slot shows a 'locked' look. SetPerk binds a
 * perk instance (or null), makes the slot read-only through the button's drawAsDisabled flag
 * unless editing is allowed, copies the perk's active state into the selection and redraws at
 * once. Clicks and the Select action both go to OnButtonToggleUpdate. It flips the selection and
 * raises onSelectUpdate only when the slot is editable. The selected property keeps the local flag
 * and the button's state in step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BC
{
    public class PerkSingleUI : UIBehaviour
    {
        /// <summary>
        /// Raised after every accepted toggle; listeners read selected and perkInstance to learn
        /// what changed.
        /// </summary>
        [HideInInspector] public UnityEvent onSelectUpdate = new UnityEvent();
        bool m_isDirty;
        /// <summary>
        /// Mirrors button.selected; SetPerk writes it directly and then pushes it to the button.
        /// </summary>
        bool m_selected;

        public PerkInstance perkInstance { get; private set; }
        public AirshipButton button { get; private set; }
        private TextMeshProUGUI label { get; set; }
        private NewFlagVisibilityToggle newFlagToggle { get; set; }
        private Image categoryIcon { get; set; }
        private Image perkBGSelected { get; set; }
        private TextMeshProUGUI costLabel { get; set; }
        //  Sets off the 'locked' image for a perk
        private GameObject disabledLabel { get; set; }
        private GameObject disabledBG { get; set; }

        public bool selected
        {
            get { return m_selected; }
            // Updating both sides keeps the logical choice and the button's drawn state from
            // drifting apart.
            set { m_selected = value; button.selected = value; }
        }

        protected override void Awake()
        {
            base.Awake();

            newFlagToggle = GetComponent<NewFlagVisibilityToggle>();
            button = GetComponent<AirshipButton>();
            // Mouse clicks and the Select action share one handler, so both toggle the same way.
            button.onSelectedUpdateViaClick.AddListener(OnButtonToggleUpdate);
            button.AddInputCallback(RewiredConsts.Action.Select, UIKeyState.Pressed, OnButtonToggleUpdate);

            //  Locked perk UI visual
            disabledLabel = gameObject.FindChildByName("PerkTextUnknown");
            disabledBG = gameObject.FindChildByName("PerkUnknownBG");

            var _entry = gameObject.FindChildByName("CategoryIcon");
            if (_entry != null)
            {
                categoryIcon = _entry.GetComponent<Image>();
            }

            _entry = gameObject.FindChildByName("PerkBG_Selected");
            if (_entry != null)
            {
                perkBGSelected = _entry.GetComponent<Image>();
            }

            
            _entry = gameObject.FindChildByName("PerkText_Name");
            if (_entry != null)
            {
                label = _entry.GetComponent<TextMeshProUGUI>();
            }

            _entry = gameObject.FindChildByName("PerkCost");
            if (_entry != null)
            {
                costLabel = _entry.GetComponent<TextMeshProUGUI>();
            }
        }

        private void OnButtonToggleUpdate()
        {
            // drawAsDisabled is set by SetPerk when canEdit is false, so read-only slots ignore
            // toggles and never raise onSelectUpdate.
            if (!button.drawAsDisabled)
            {
                selected = !selected;
                onSelectUpdate.Invoke();
            }
        }

        public void SetPerk(PerkInstance _perk, bool canEdit = false)
        {
            perkInstance = _perk;

            if(perkInstance != null)
            {
                newFlagToggle.enabled = true;
                // The "new" marker is keyed by the perk record's id under the Perk item type.
                newFlagToggle.Set(TutorialManager.NewItemType.Perk, _perk.record.id);

                //  Update the visuals
                var _color = BehaviourSingleton<ColorManager>.Instance.GetPerkCategoryColor(_perk.record.category);
                // Category sprite and color both come from the perk's record category, so the icon
                // and the selected background match.
                categoryIcon.sprite = CharacterSectionPerks.perkCategorySprites[_perk.record.category];
                perkBGSelected.color = _color;
                button.SetUIEnabled(true);
                // canEdit defaults to false, so SetPerk(perk) with no second argument shows the
                // perk as read-only.
                button.drawAsDisabled = !canEdit;
                m_selected = perkInstance.active;
                button.selected = this.selected;
            }
            else
            {
                // An empty slot hides its "new" marker, disables the button and clears the
                // selection.
                newFlagToggle.enabled = false;
                button.SetUIEnabled(false);
                m_selected = false;
            }
            // Runs for both branches; for an empty slot it pushes the cleared selection to the
            // button.
            button.selected = this.selected;
            // Redraws at once rather than waiting for LateUpdate, so the slot is current right
            // after SetPerk returns.
            UpdateVisual();
        }

        private void UpdateVisual()
        {
            // The locked objects and the text labels are used without null checks, so the prefab
            // needs all four children.
            if(perkInstance != null)
            {
                //  Turn off the locked perk visual
                disabledLabel.SetActive(false);
                disabledBG.SetActive(false);
                //  Update relevant visual aspects
                label.text = perkInstance.record.name;
                // The slot shows the select-point cost; PerksBonusUI uses the separate bonus-point
                // cost.
                costLabel.text = perkInstance.record.selectPointCost.ToString();
            }
            else
            {
                // With no perk bound, the locked overlay is shown and both texts are blanked, so
                // no stale name or cost remains from an earlier perk.
                disabledBG.SetActive(true);
                disabledLabel.SetActive(true);
                label.text = string.Empty;
                costLabel.text = string.Empty;
            }
        }

        private void LateUpdate()
        {
            if (m_isDirty)
            {
                UpdateVisual();
                m_isDirty = false;
            }
        }
    }
}

/*
 * Flask section of the character page: on wake it collects its numbered flask detail children, and
 * it shows or hides itself by toggling its GameObject. Focus and the page input hooks do nothing
 * here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Events;

namespace BC
{
    public class CharacterSectionFlasks : UIBehaviour, ICharacterPageSection
    {
        public AirshipUIContainer uiContainer { get; private set; }
        private List<FlaskSlotDetailUI> flaskSlots { get; set; }

        public bool visible
        {
            get
            {
                return this.gameObject.activeSelf;
            }
            set
            {
                this.gameObject.SetActive(value);
            }
        }

        public CharacterPageUI.CharacterPageSection section
        {
            get
            {
                return CharacterPageUI.CharacterPageSection.Flasks;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            this.uiContainer = this.GetComponent<AirshipUIContainer>();

            this.flaskSlots = new List<FlaskSlotDetailUI>();

            // Looks up "FlaskSlotDetailUI 1", then 2, and so on, stopping at the first missing
            // number. A gap in the numbering cuts off every later slot.
            int flaskCount = 1;
            while(true)
            {
                GameObject child = this.gameObject.FindChildByName(string.Format("FlaskSlotDetailUI {0}", flaskCount++), true);
                if (child == null)
                    break;

                var flask = child.GetComponent<FlaskSlotDetailUI>();
                this.flaskSlots.Add(flask);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

        }

        public void TakeFocus()
        {

        }

        public void RegisterPageInputEvents(AirshipUIContainer container)
        {

        }

        public void DeegisterPageInputEvents(AirshipUIContainer container)
        {

        }
    } // CharacterSectionFlasks
} // BC

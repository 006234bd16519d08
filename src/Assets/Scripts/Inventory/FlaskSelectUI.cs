/*
 * A flask selection panel, registered as the singleton instance and linked through serialized
 * references to an equipped-flask button group, the flask inventory view, item details and an
 * unequip button. Awake registers the instance and Start deactivates the object, so the panel
 * begins closed. isShown reports whether its GameObject is active.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using BC;

namespace BC
{
    public class FlaskSelectUI : UIBehaviourSingleton<FlaskSelectUI>
    {
        [SerializeField]
        AirshipButtonGroup m_equippedFlasksGroup;
        [SerializeField]
        FlaskSelectInventory m_flaskInventoryView;
        [SerializeField]
        ItemDetailsUI m_itemDetailsUI;
        [SerializeField]
        AirshipButton m_unequipButton;

        int m_currentFlaskIndex;
        bool m_isDirty;

        AirshipUIRoot uiRoot { get; set; }
        List<ItemInventoryUI> flaskItemUIs { get; set; }
        public bool isShown
        {
            get
            {
                return gameObject.activeSelf;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            RegisterSingletonInstance(this);
        }

        protected override void OnDestroy()
        {
            DeregisterSingletonInstance(this);
            base.OnDestroy();
        }

        protected override void Start()
        {
            base.Start();
            gameObject.SetActive(false);
        }
    }
}

/*
 * An inventory view for choosing a flask, registered as the single instance of its type while it
 * exists; it exposes events that carry the selected or focused ItemInstance.
 */
using UnityEngine;
using UnityEngine.Events;
using BC;
using TMPro;

namespace BC
{
    public class FlaskSelectEvent : UnityEvent<ItemInstance> { }

    public class FlaskSelectInventory : InventoryUIBase<FlaskSelectInventory>
    {
        public FlaskSelectEvent onSelectFlask = new FlaskSelectEvent();
		
		public FlaskSelectEvent onFocusFlask = new FlaskSelectEvent();
		
		protected override void Awake()
        {
            base.Awake();

            RegisterSingletonInstance(this);
        }

        protected override void OnDestroy()
        {
            // Deregisters before the base teardown, the reverse of the order in Awake.
            DeregisterSingletonInstance(this);
            base.OnDestroy();
        }

        protected override void Start()
        {
            base.Start();
        }
    }
}

/*
 * Registers this item selector as the CraftingItemSelectorUI singleton after base Awake, and
 * deregisters it after base OnDestroy.
 */
namespace BC
{
	public class CraftingItemSelectorUI : InventoryItemSelectorUI<CraftingItemSelectorUI>
	{
		protected override void Awake()
		{
			base.Awake();
			
			UIBehaviourSingleton<CraftingItemSelectorUI>.RegisterSingletonInstance(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			UIBehaviourSingleton<CraftingItemSelectorUI>.DeregisterSingletonInstance(this);
		}
	}

}

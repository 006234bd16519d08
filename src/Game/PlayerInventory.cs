/*
 * Keeps a player's gold, shadow coins, item stacks and fish stacks, and raises onChanged after
 * most changes so listeners can refresh. Items enter through AddItem, which fills the smallest
 * compatible stack (same record, vendor entry and rarity) up to the record's maximum stack size
 * and splits any rest into new stacks. For each new stack it activates the item's quest and
 * generates container loot. Removal works per stack or by id across stacks, with a quantity of -1
 * meaning a whole stack. Write and Read store currencies, then items, then fish in a fixed order,
 * and Read runs Cleanup to merge the loaded stacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Inventory : ISaveState
{
    private const string GetGoldSound = "loot_get_gold";
    private const string GetShadowCoinSound = "loot_get_shadow_coin";
    private const string GetFishSound = "loot_get_fish";

    public class OnItemAdded : UnityEvent<ItemInstance> {}

    public enum Currency
    {
        Gold,
        ShadowCoin
    }

    public enum EStackState
    {
        Highest,
        Lowest,
        None
    }

    /// <summary>
    /// Raised after currency, item and fish changes; RemoveCurrency and Cleanup do not raise it.
    /// </summary>
    public UnityEvent onChanged = new UnityEvent();

    /// <summary>
    /// A subclass returning true makes AddItem merge any amount into one stack, ignoring
    /// maxStackSize.
    /// </summary>
    public virtual bool canOverrideMaxStack { get { return false; } }

    private List<ItemInstance> m_items = new List<ItemInstance>();
    public List<ItemInstance> items { get { return m_items; } }

    private List<BC.FishInstance> m_fishes = new List<BC.FishInstance>();
    public List<BC.FishInstance> fishes { get { return m_fishes; } }

    private int m_gold;
    public int gold { get { return m_gold; } }

    private int m_shadowCoin;
    public int shadowCoin { get { return m_shadowCoin; } }

    /// <summary>
    /// Adds any amount, including zero or negative, and shows no toast.
    /// </summary>
    public void AddGoldNoStats(int quantity)
    {
        m_gold += quantity;
        onChanged.Invoke();
    }

    public void AddGold(int quantity, bool showToast = true)
    {
        AddCurrency(Currency.Gold, quantity, showToast);
    }

    public virtual bool AddCurrency(Currency currencyType, int quantity, bool showToast = true)
    {
        // Zero or negative amounts change nothing, show no toast, raise no event and return false.
        if (quantity > 0)
        {
            switch (currencyType)
            {
                case Currency.Gold:
                    m_gold += quantity;
                    break;
                case Currency.ShadowCoin:
                    m_shadowCoin += quantity;
                    break;
            }

            if (showToast && UIBehaviourSingleton<ToastManager>.Exists)
            {
                var text = string.Format("+{0}", quantity);

                switch (currencyType)
                {
                    case Currency.Gold:
                        UIBehaviourSingleton<ToastManager>.Instance.AddEntry(UIBehaviourSingleton<ToastManager>.Instance.GetGoldSprite(), text, GetGoldSound);
                        break;
                    case Currency.ShadowCoin:
                        UIBehaviourSingleton<ToastManager>.Instance.AddEntry(UIBehaviourSingleton<ToastManager>.Instance.GetShadowCoinSprite(), text, GetShadowCoinSound);
                        break;
                }
            }

            onChanged.Invoke();
            return true;
        }

        return false;
    }

    public bool AttemptSpendGold (int quantity)
    {
        return AttemptSpend(Currency.Gold, quantity);
    }

    public virtual bool AttemptSpend(Currency currencyType, int quantity)
    {
        // Spending exactly the balance succeeds and leaves zero; RemoveCurrency does the
        // subtraction.
        if (GetCurrency(currencyType) >= quantity)
        {
            RemoveCurrency(currencyType, quantity);
            onChanged.Invoke();
            return true;
        }

        return false;
    }

    public int GetCurrency(Currency currencyType)
    {
        switch (currencyType)
        {
            case Currency.Gold:
                return m_gold;
            case Currency.ShadowCoin:
                return m_shadowCoin;
        }

        // Reached only for a value outside the two declared currencies.
        return 0;
    }

    public void RemoveCurrency(Currency currencyType, int amount)
    {
        // Subtracts without checking the balance and without raising onChanged; AttemptSpend
        // raises the event itself after calling this.
        switch (currencyType)
        {
            case Currency.Gold:
                m_gold -= amount;
                break;
            case Currency.ShadowCoin:
                m_shadowCoin -= amount;
                break;
        }
    }

    /** Find first instance of an item in inventory. */
    public ItemInstance FindItem(string itemId, EStackState stackState = EStackState.None)
    {
        // With None the first match is returned at once; Highest and Lowest scan every match and
        // keep the earlier one on ties. Example: stacks of 5, 2 and 2 with Lowest give the first
        // 2; no match returns null.
        ItemInstance highestItem = null;

        foreach (ItemInstance item in items)
        {
            if (item.record.id == itemId)
            {
                if(highestItem == null)
                    highestItem = item;

                switch(stackState)
                {
                    case EStackState.Highest:
                        if(item.quantity > highestItem.quantity)
                            highestItem = item;
                        break;
                    case EStackState.Lowest:
                        if(item.quantity < highestItem.quantity)
                            highestItem = item;
                        break;
                    case EStackState.None:
                        return item;
                }
            }
        }
        return highestItem;
    }

    /** Find first instance of an item in inventory. */
    public ItemInstance FindItem(ItemInstance findItem, EStackState stackState = EStackState.None)
    {
        ItemInstance highestItem = null;

        foreach (ItemInstance item in items)
        {
            // All three must match, so AddItem never merges stacks of one record that differ in
            // vendor entry or rarity.
            if ((item.record == findItem.record) && (item.vendorEntry == findItem.vendorEntry) && (findItem.rarity == item.rarity))
            {
                if (highestItem == null)
                    highestItem = item;

                switch (stackState)
                {
                    case EStackState.Highest:
                        if (item.quantity > highestItem.quantity)
                            highestItem = item;
                        break;
                    case EStackState.Lowest:
                        if (item.quantity < highestItem.quantity)
                            highestItem = item;
                        break;
                    case EStackState.None:
                        return item;
                }
            }
        }
        return highestItem;
    }

    /** Find first instance of an item in inventory. */
    public ItemInstance FindItem(ItemRecord itemRecord, EStackState stackState = EStackState.None)
    {
        ItemInstance highestItem = null;

        foreach (ItemInstance item in items)
        {
            // Matches by record only, ignoring vendor entry and rarity.
            if (item.record == itemRecord)
            {
                if(highestItem == null)
                    highestItem = item;

                switch (stackState)
                {
                    case EStackState.Highest:
                        if (item.quantity > highestItem.quantity)
                            highestItem = item;
                        break;
                    case EStackState.Lowest:
                        if (item.quantity < highestItem.quantity)
                            highestItem = item;
                        break;
                    case EStackState.None:
                        return item;
                }
            }
        }
        return highestItem;
    }

    public ItemInstance CreateItem(ItemRecord itemRecord, int qty, bool showToast, bool flagAsNew = true)
    {
        // The new instance becomes a stack only if part of it is left after merging, so the
        // returned object may end at quantity zero and outside the list.
        ItemInstance newItem = new ItemInstance(itemRecord, qty, -1);
        AddItem(newItem, showToast, flagAsNew);

        return newItem;
    }

    public virtual int AddItem(ItemInstance itemInstance, bool showToast = false, bool flagAsNew = true)
    {
        // Kept for the return value and the toast, since the merging below reduces
        // itemInstance.quantity.
        int prevQuantity = itemInstance.quantity;
        // Lowest means the smallest compatible stack is filled first.
        ItemInstance otherInstance = FindItem(itemInstance, EStackState.Lowest);

        var itemAdded = false;

        if (otherInstance != null)
        {
            // An existing unlimited stack absorbs the incoming one: the incoming count is zeroed,
            // so no new stack is added.
            if (otherInstance.unlimited)
            {
                itemInstance.quantity = 0; // Keep the other one, it is unlimited!
            }

            if (itemInstance.unlimited)
            {
                otherInstance.quantity = -1;    // Overwrite, our new instance is unlimited!
                itemInstance.quantity = 0; // Keep the other one, it is unlimited!
            }
            else if (canOverrideMaxStack)
            {
                otherInstance.quantity += itemInstance.quantity;
                itemInstance.quantity = 0;
            }
            // Found item that already exists - add to it!
            else
            {
                // Example: maxStackSize 10, existing stack 7, adding 15. The space is 3, so the
                // stack becomes 10 and 12 remain for the split below.
                int remainingSpace = otherInstance.record.maxStackSize - otherInstance.quantity;
                int quantityAdded = Mathf.Min(remainingSpace, itemInstance.quantity);

                otherInstance.quantity += quantityAdded;
                itemInstance.quantity -= quantityAdded;
            }
        }

        if (itemInstance.quantity != 0)
        {
            if (!canOverrideMaxStack)
            {
                // If item has too many to fit into one stack then separate into several stacks
                while (itemInstance.quantity > itemInstance.record.maxStackSize)
                {
                    // Continuing the example, 12 exceeds 10, so a clone of 10 is added and 2
                    // remain. The loop stops once the rest fits, and that rest becomes its own
                    // stack. Each clone gets its quest activated and its container loot generated,
                    // like the main stack.
                    var extraInstance = itemInstance.Clone();
                    extraInstance.quantity = itemInstance.record.maxStackSize;
                    itemInstance.quantity -= itemInstance.record.maxStackSize;
                    items.Add(extraInstance);

                    itemAdded = true;

                    if (extraInstance.quest != null)
                    {
                        extraInstance.quest.Activate();
                    }
                    if (extraInstance.record.type == ItemRecord.Type.Container)
                    {
                        extraInstance.GenerateLoot();
                    }
                }
            }

            // The caller's instance is stored in the list, not a copy, so later changes to that
            // object change the inventory.
            items.Add(itemInstance);

            itemAdded = true;

            if (itemInstance.quest != null)
            {
                itemInstance.quest.Activate();
            }
            if (itemInstance.record.type == ItemRecord.Type.Container)
            {
                itemInstance.GenerateLoot();
            }
        }

        // Raised, and the event below sent, even when nothing was added.
        onChanged.Invoke();

        if (showToast && UIBehaviourSingleton<ToastManager>.Exists)
        {
            UIBehaviourSingleton<ToastManager>.Instance.ShowItemToast (itemInstance, prevQuantity);
        }

        var eventData = new BC.GenericContainer ();
        eventData.Set<string> ("itemId", itemInstance.record.id);
        BC.SimpleEventSystem.Instance.NotifyEvent ("itemAddedToInventory", eventData);

        if (flagAsNew && itemAdded)
        {
            // only add a new tag if a new stack was added
            UIBehaviourSingleton<BC.TutorialManager>.Instance.AddNewTag(BC.TutorialManager.NewItemType.Item, itemInstance.record.id);
        }

        // Returns the quantity before merging, not how much ended up in new stacks.
        return prevQuantity;
    }

    public bool RemoveItem(ItemInstance itemInstance, int quantity)
    {
        bool found = items.Contains(itemInstance);
        if (found)
        {
            // -1 removes the stack whatever its count or unlimited state; otherwise an unlimited
            // stack keeps its quantity.
            if (quantity == -1)
            {
                items.Remove(itemInstance);
            }
            else if (!itemInstance.unlimited)
            {
                // Taking the whole count or more removes the stack rather than leaving zero or a
                // negative count.
                if (itemInstance.quantity > quantity)
                {
                    itemInstance.quantity -= quantity;
                }
                else
                {
                    items.Remove(itemInstance);
                }
            }

            // Runs whenever the instance was found, whether the stack was removed or only reduced.
            if (itemInstance.quest != null)
            {
                itemInstance.quest.Deactivate();
            }
        }

        // Raised even when the instance was not in the list.
        onChanged.Invoke();
        return found;
    }

    public bool RemoveItem(ItemInstance itemInstance)
    {
        bool found = items.Remove(itemInstance);

        if (found && itemInstance.quest != null)
        {
            itemInstance.quest.Deactivate ();
        }

        onChanged.Invoke();
        return found;
    }

    public bool RemoveItem(string itemID, int quantity)
    {
        // All or nothing: if the stacks with this id hold less than asked, nothing is removed.
        if (!ContainsItem (itemID, quantity))
        {
            return false;
        }

        // Iterates a copy because RemoveItem can remove entries from the list.
        foreach (ItemInstance item in items.ToList())
        {
            if (quantity == 0)
            {
                break;
            }

            if (item.record.id == itemID)
            {
                int stackQuantity = item.quantity;
                RemoveItem(item, quantity);
                // With -1 only the first matching stack is removed; an unlimited stack also ends
                // the loop because it absorbs the whole request.
                if (quantity == -1 || item.unlimited)
                {
                    break;
                }
                // Example: stacks of 4 and 6, removing 7. The 4-stack is removed and 3 remain to
                // take; the 6-stack drops to 3 and quantity becomes 0, ending the loop.
                quantity = Mathf.Max(0, quantity - stackQuantity);
            }
        }
        // Drops any stacks left at zero by earlier operations.
        items.RemoveAll(x => x.quantity == 0);

        onChanged.Invoke();

        return true;
    }

    public void CleanupItem(ItemInstance itemInstance)
    {
        // Only a drained stack still in the list is removed, through RemoveItem so its quest is
        // deactivated.
        var remove = itemInstance.quantity == 0 && items.Contains(itemInstance);
        if (remove)
        {
            // Entire stack consumed - remove
            RemoveItem(itemInstance);
        }
    }

    public void Cleanup()
    {
        // Remove zeroed stacks
        items.RemoveAll(x => x.quantity == 0);

        // Compact stacks
        for (int i = items.Count - 1; i >= 0; --i)
        {
            // Walks from the last stack to the first. For each, it scans from index 0 for a
            // non-full stack with the same record id, vendor entry and rarity and pours quantity
            // into it, repeating until the scan reaches the stack itself or finds none. Example:
            // maxStackSize 10, stacks 7 then 5: the 5 pours 3 into the 7, giving 10 and 2.
            var item = items[i];

            int found = -1;
            while (found != i)
            {
                // A full stack fails its own filter, so its scan can pass its own index and pour
                // into later stacks before the search runs out.
                found = items.FindIndex(found + 1, x => x.record.id == item.record.id && x.quantity < x.record.maxStackSize && x.vendorEntry == item.vendorEntry && x.rarity == item.rarity);
                if (found == -1)
                {
                    found = i;
                }

                if (found != i)
                {
                    var otherItem = items[found];

                    var addQty = Mathf.Min(item.quantity, otherItem.record.maxStackSize - otherItem.quantity);
                    otherItem.quantity += addQty;
                    item.quantity -= addQty;

                    if (item.quantity == 0)
                    {
                        // Removing the emptied stack shifts only later indices, which the downward
                        // loop has already handled.
                        items.RemoveAt(i);
                        found = i;
                    }
                }
            }
        }
    }

    public BC.FishInstance FindFish (BC.FishRecord fishRecord)
    {
        if (fishRecord != null)
        {
            foreach (BC.FishInstance fish in fishes)
            {
                if (fish.record == fishRecord)
                {
                    return fish;
                }
            }
        }
        return null;
    }

    public BC.FishInstance FindFish (string fishId)
    {
        // Resolves the id to a record first; an unknown id returns null.
        var fishRecord = BaseRecord<BC.FishRecord>.Find(fishId);
        if (fishRecord != null)
        {
            return FindFish (fishRecord);
        }
        return null;
    }

    public BC.FishInstance FindFish(BC.FishInstance fishInstance)
    {
        if (fishInstance != null)
        {
            return FindFish (fishInstance.record);
        }
        return null;
    }

    public void AddFish (BC.FishRecord fishRecord, bool showToast)
    {
        if(fishRecord != null)
        {
            BC.FishInstance fishInstance = new BC.FishInstance(fishRecord, 1);

            AddFish(fishInstance, showToast);
        }
    }

    public void AddFish(BC.FishInstance fishInstance, bool showToast)
    {
        BC.FishInstance otherInstance = FindFish (fishInstance);

        // Matches by record only, so all catches of one fish record share an entry; a new fish
        // with quantity zero or less is not stored, though the toast and onChanged still run.
        if (otherInstance != null)
        {
            otherInstance.quantity += fishInstance.quantity;
        }
        else if (fishInstance.quantity > 0)
        {
            fishes.Add(fishInstance);
        }

        if (showToast &&  UIBehaviourSingleton<ToastManager>.Exists)
        {
            var text = string.Format("+{0}x {1}",  1, fishInstance.record.id);

            UIBehaviourSingleton<ToastManager>.Instance.AddEntry(fishInstance.record.portrait, text, GetFishSound);
        }

        onChanged.Invoke();
    }

    public void RemoveFish (BC.FishInstance fishInstance, int quantity = 1)
    {
        RemoveFish (fishInstance.record, quantity);
    }

    public void RemoveFish (string fishId, int quantity = 1)
    {
        var fishRecord = BaseRecord<BC.FishRecord>.Find(fishId);
        if (fishRecord != null)
        {
            RemoveFish (fishRecord, quantity);
        }
    }

    public void RemoveFish (BC.FishRecord fishRecord, int quantity = 1)
    {
        BC.FishInstance fishInstance = FindFish(fishRecord);
        if (fishInstance != null)
        {
            // The entry is removed once its count reaches zero or below; an unknown fish changes
            // nothing but still raises onChanged.
            fishInstance.quantity -= quantity;
            if (fishInstance.quantity <= 0)
            {
                fishes.Remove(fishInstance);
            }
        }

        onChanged.Invoke();
    }

    public virtual void Reset()
    {
        // Zeroes both currencies and empties both lists in one step, raising a single onChanged.
        m_shadowCoin = 0;
        m_gold = 0;

        items.Clear();
        fishes.Clear();

        onChanged.Invoke();
    }

    // Inventory helpers
    public bool ContainsItem(string itemID, int quantity)
    {
        // Any unlimited stack with this id satisfies any quantity; otherwise the counts of all
        // matching stacks are subtracted. Example: stacks 3 and 4 asked for 6 leave -1, so true; a
        // quantity of zero or less is true even with no stacks.
        foreach (ItemInstance item in items)
        {
            if (item.record.id == itemID)
            {
                if (item.unlimited)
                {
                    return true;
                }
                else
                {
                    quantity -= item.quantity;
                }
            }
        }
        return (quantity <= 0);
    }

    public bool ContainsItem (ItemInstance findItem)
    {
        // Compares entries with == against the given instance, unlike the id-based overload that
        // sums quantities.
        foreach (ItemInstance item in items)
        {
            if (item == findItem)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasItemWithTags (string[] tags)
    {
        // True if one single item carries every tag; an empty tag array matches any item, and an
        // empty inventory returns false.
        bool hasTags = false;
        foreach (ItemInstance item in items)
        {
            hasTags = true;
            foreach (string tag in tags)
            {
                if (!item.record.HasTag (tag))
                {
                    hasTags = false;
                    break;
                }
            }
            if (hasTags)
            {
                break;
            }
        }
        return hasTags;
    }

    // Returns true if the inventory has at least numToBeat of the ItemRecord
    public bool HasMoreThanOrEqualTo(ItemRecord ir, int numToBeat)  {
		// -1 from GetQuantityContained means an unlimited stack, which satisfies any count.
		int num = GetQuantityContained (ir);
		if (num == -1)
			return true;
		return num >= numToBeat;
	}

	public int GetQuantityContained(ItemRecord ir)  {
		// Sums stacks that share this record, returning -1 as soon as an unlimited one is seen.
		int result = 0;
		foreach (ItemInstance item in items)
		{
			if (item.record == ir)
			{
			    if (item.unlimited)
			    {
			        return -1;
			    }
			    
				result += item.quantity;
			}
		}
		return result;
	}

	public void AddRefCombatResources()
	{
		// Called once per stack, so a record held in several stacks gets several calls;
		// ReleaseCombatResources walks the same stacks, so calls pair up while the list is
		// unchanged.
		foreach(ItemInstance inst in items.Where(x => x.record.combatAbility != null))
		{
			inst.record.combatAbility.AddRefResources();
		}
	}

	public void ReleaseCombatResources()
	{
		foreach(ItemInstance inst in items.Where(x => x.record.combatAbility != null))
		{
			inst.record.combatAbility.ReleaseResources();
		}
	}

    public virtual void Write (SaveFileWriter sfw)
    {
        // Read expects exactly this order: gold, shadow coins, item count and items, fish count
        // and fish.
        sfw.WriteInt(m_gold);
        sfw.WriteInt(m_shadowCoin);
        sfw.WriteInt(items.Count);
        foreach (ItemInstance item in items)
        {
            item.Write(sfw);
        }

        sfw.WriteInt(fishes.Count);
        foreach (BC.FishInstance fish in fishes)
        {
            fish.Write(sfw);
        }
    }

    public virtual void Read (SaveFileReader sfr)
    {
        // The lists are emptied before the version check, so an older save leaves no items or fish
        // while the currencies keep their prior values and no event is raised.
        items.Clear();
        fishes.Clear();

        // Inventory was added in version 4. Ignore it if this is an older version.
        if (sfr.version >= 4)
        {
            m_gold = sfr.ReadInt();
            m_shadowCoin = sfr.ReadInt();

            int numItems = sfr.ReadInt();
            while (numItems-- > 0)
            {
                var item = ItemInstance.Read (sfr);
                // Entries that fail to read are skipped; quests of loaded items are activated, as
                // AddItem does for new stacks.
                if (item != null)
                {
                    if (item.quest != null)
                    {
                        item.quest.Activate ();
                    }

                    items.Add(item);
                }
            }

            int numFish = sfr.ReadInt();
            while (numFish-- > 0)
            {
                BC.FishInstance fish = BC.FishInstance.Read(sfr);
                if (fish != null)
                {
                    fishes.Add (fish);
                }
            }

            // Merges partial stacks that the saved data holds separately.
            Cleanup();

            onChanged.Invoke();
        }
    }
}

using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    public class VendorEntryRecord : BaseRecord<VendorEntryRecord>
    {
        public string vendorId;

        public RefreshInventoryInterval intervalToRefresh;

        /// <summary>
        /// A multiplier on purchase cost: for example, 1.2 makes a 100 gold item cost 120.
        /// </summary>
        public float purchasePriceAdjust = 1f; //scales the purchase cost of items for this vendor.

        public float salePriceAdjust = 0.75f; //as purchasePriceAdjust but for selling to vendor from player.

        /// <summary>
        /// The rarity threshold value for the vendor to buy the item from you.
        /// 
        /// If an item's rarity is = or < this value, vendor will pay gold for it.
        /// If > the this value it will be rejected.
        /// 
        /// i.e.
        /// Specifying ItemRarity.None means no items will ever be accepted.
        /// Specifying ItemRarity.Epic means that Epic or worse may be accepted.
        /// Specifying ItemRarity.Mythic will mean literally everything will be accepted.
        /// </summary>
        public ItemRarity sellAtRarity;

        /// <summary>
        /// The item level range that this vendor will have his item sold in
        /// 
        /// i.e. if two hero levels are listed "1,5", then any hero level inbetween and including +/- 1, resulting in a range of 0-6
        /// 
        /// Only one range is allowed per vendor record
        /// </summary>
        public List<int> level = new List<int>();

        public List<ItemRecord> itemList = new List<ItemRecord>();
        public List<int> itemSpawnChance = new List<int>();
        public List<int> itemSpawnNumRange = new List<int>();
        public List<int> salePriceChance = new List<int>();
        public List<string> thingsToSay = new List<string>();
        public List<string> thingsToSaySale = new List<string>();

        /// <summary>
        /// Several entry records may share one vendorId, and all of them are returned.
        /// </summary>
        public static List<VendorEntryRecord> FindAllForVendorId(string vendorId)
        {
            return BaseRecord<VendorEntryRecord>.All.FindAll(x => x.vendorId == vendorId);
        }

        public override void OnCreationComplete()
        {
            base.OnCreationComplete();
            // Zero or negative adjustments revert to the defaults of 1 and 0.75, so 0 cannot mean
            // free or worthless.
            if(purchasePriceAdjust <= 0f)
            {
                purchasePriceAdjust = 1f;
            }
            if(salePriceAdjust <= 0f)
            {
                salePriceAdjust = 0.75f;
            }
        }
    }
}

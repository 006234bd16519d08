/*
 * Declares the contract a vendor screen exposes, together with buy and sell modes, browse and
 * confirm states, tag groups and restock intervals.
 */
using System;
using UnityEngine;

namespace BC
{
    public interface IVendorUI
    {
        Inventory.Currency currencyType             { get; }
        VendorsUI.VendorType vendorType             { get; }
        bool isStatCompareShowing                   { get; }

        string vendorId                             { get; set; }
        bool visible                                { get; set; }

        void        TakeFocus();
    }

    public enum VendorMode
    {
        Buy,
        Sell
    }

    public enum VendorState
    {
        Browsing,
        Confirming
    }

    [Serializable] public struct STagEntry
    {
        public string[] tags;
    }

    public enum RefreshInventoryInterval
    {
        /// <summary>
        /// NONE is another name for NEVER, and both are 0, which is also the default value.
        /// </summary>
        NEVER = 0,
        DAILY = 1,
        EVERY_OTHER_DAY = 2,
        EVERY_THIRD_DAY = 3,
        NONE = NEVER
    }
}

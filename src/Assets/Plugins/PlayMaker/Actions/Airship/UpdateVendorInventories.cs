/*
 * When the vendors manager exists, advances inventories by numDays, which defaults to 1. A blank
 * vendorId advances every vendor; a set one advances only that vendor.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	public class UpdateVendorInventories : FsmStateAction
	{
		[Tooltip("If empty, this will update all vendor inventories")]
		public FsmString vendorId = string.Empty;
		public FsmInt numDays = 1;

		public override void OnEnter()
		{
			if (VendorsManager.Exists) {
                if (vendorId.Value.Blank())
                {
                    VendorsManager.Instance.UpdateAllVendorInventories(numDays.Value);
                }
                else
                {
                    VendorsManager.Instance.UpdateVendorInventory(vendorId.Value, numDays.Value);
                }
			}
			Finish();
		}
	}
}

/*
 * Splits a comma-separated string and passes each piece to VendorsManager.RemoveVendorTag.
 */
using UnityEngine;
using System;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Disable certain vendor tags.")]
	public class RemoveVendorTags : FsmStateAction
	{
		[Tooltip("Comma-separated list of vendor tags.")]
		public string vendorTags;

		public override void Reset()
		{
			vendorTags = string.Empty;
		}
		
		public override void OnEnter()
		{
			// Split does not trim, so "a, b" yields "a" and " b", and an empty string yields one
			// empty tag.
			string[] tags = vendorTags.Split(',');

			foreach (string tag in tags)
			{
				VendorsManager.Instance.RemoveVendorTag(tag);
			}

			Finish();
		}
	}
}

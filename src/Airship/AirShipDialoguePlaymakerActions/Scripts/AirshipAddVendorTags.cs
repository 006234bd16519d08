/*
 * Splits a comma-separated string and registers each piece as a vendor tag with VendorsManager.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Enable certain vendor tags.")]
	public class AddVendorTags : FsmStateAction
	{
		[Tooltip("Comma-separated list of vendor tags.")]
		public string vendorTags;
		
		public override void Reset()
		{
			vendorTags = string.Empty;
		}
		
		public override void OnEnter()
		{
			// Pieces are not trimmed or filtered. "a, b" yields "a" and " b", and an empty string
			// yields one empty tag.
			string[] tags = vendorTags.Split(',');
			foreach( string tag in tags )
			{
				Singleton<VendorsManager>.Instance.AddVendorTag( tag );
			}
			Finish();
		}
	}
}

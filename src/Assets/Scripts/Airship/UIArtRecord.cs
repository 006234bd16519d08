/*
 * Holds a control art type, two text fields and two sprite references, calling AddRefResources
 * when creation completes; GetReferencedResources yields the overlay art, then the base art.
 */
using System.Collections.Generic;
using UnityEngine;
using BC;

public class UIArtRecord : BaseRecord<UIArtRecord>
{
	public ControlArtType type;
	public string locText;
	public string text;

	public ResourceRef<Sprite> overlayArt;

	public ResourceRef<Sprite> baseArt;

	public override void OnCreationComplete()
	{
		base.OnCreationComplete();
		AddRefResources();
	}

	public override IEnumerable<ResourceRefBase> GetReferencedResources()
	{
		yield return overlayArt;
		yield return baseArt;
	}
}

/*
 * Shows this object's direct children, collected once in Awake, only while the global title-safe
 * scale is about 1, and hides them otherwise; this is checked every frame.
 */
using BC;
using System.Collections.Generic;
using UnityEngine;

public class AirshipTitleSafeToggle : MonoBehaviour
{
	private List<GameObject> children { get; set; }

	void Awake()
	{
		this.children = new List<GameObject>();
		// GetComponentInChildren returns this object's own Transform first, and enumerating a
		// Transform yields its direct children.
		foreach ( Transform child in GetComponentInChildren<Transform>() )
		{
			this.children.Add( child.gameObject );
		}
	}

	void Start()
	{
		this.Update();
	}

	void Update()
	{
		bool active = Mathf.Approximately( Singleton<GlobalVars>.Instance.titleSafeScale, 1 );
		foreach ( var child in this.children )
		{
			child.SetActive(active);
		}
	}
}

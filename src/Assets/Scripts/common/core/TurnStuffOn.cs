/*
 * Activates every non-null GameObject in m_stuff during Awake, unless the application's
 * EarlyOutFromAwake check returns true for this object.
 */
using System.Collections.Generic;
using UnityEngine;


public class TurnStuffOn : MonoBehaviour
{
	public List< GameObject > m_stuff = new List< GameObject >();

	void Awake()
	{
		if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
			return;

		foreach( GameObject g in m_stuff )
			if( g != null )
				g.SetActive( true );
	}
}

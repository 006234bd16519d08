/*
 * Hides its GameObject while a combat shatter plays and restores it afterwards. It listens for the
 * start and end events, registered in Start and removed in OnDestroy.
 */
using UnityEngine;
using BC;

public class HideOnScreenShatter : MonoBehaviour
{
	private bool wasShown;
	
	void Start()
	{
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "combatShatterStart", OnCombatShatterStart );
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "combatShatterEnd", OnCombatShatterEnd );
	}

	void OnDestroy()
	{
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "combatShatterStart", OnCombatShatterStart );
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "combatShatterEnd", OnCombatShatterEnd );
	}

	void OnCombatShatterStart( GenericContainer data )
	{
		// Only an object that was active when the shatter started is hidden and remembered, so one
		// that was already hidden stays hidden afterwards.
		if ( gameObject.activeSelf )
		{
			gameObject.SetActive( false );
			wasShown = true;
		}
	}

	void OnCombatShatterEnd( GenericContainer data )
	{
		if ( wasShown )
		{
			gameObject.SetActive( true );
			wasShown = false;
		}
	}
}

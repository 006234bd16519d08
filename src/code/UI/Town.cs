/*
 * Runs a town menu screen. On Start it disables its child Buttons, hooks up the exit button and
 * fades in from black. Clicking exit fades out, deactivates the parent hierarchy, activates an
 * optional target object and fades back in. While enabled with a joystick connected, it makes its
 * own EventSystem current and restores the previous one on disable.
 */
using System.Collections;

using HutongGames.PlayMaker;

using Rewired;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Town : BehaviourSingleton<Town> {
	private Button m_exitButton;

	private EventSystem townEventSystem { get; set; }
	private EventSystem prevEventSystem { get; set; }

	public GameObject sceneObjectToSwitchToOnExit { get; set; }

	private GameObject parentObj { get; set; }

	public Fsm fsm { get; private set; }

	private void Awake() {
		RegisterSingletonInstance( this );

		// Exit deactivates this parent, which also disables this component and so runs OnDisable,
		// restoring the earlier EventSystem.
		parentObj = transform.parent.gameObject;
	}

    void Start() {
        fsm = GetComponent<PlayMakerFSM>().Fsm;

		m_exitButton = gameObject.FindChildByName( "ExitButton", true ).GetComponent<Button>();
		if ( m_exitButton != null ) {
			m_exitButton.onClick.AddListener( OnExitClicked );
		}

		SetButtonsEnabled( false );
		StartCoroutine( StartSequence() );
    }

	private void OnDestroy() {
		DeregisterSingletonInstance( this );
	}

	void OnEnable() {
		// The swap happens only when Rewired reports at least one joystick.
		if ( ReInput.controllers != null && ReInput.controllers.joystickCount > 0 ) {
			if ( townEventSystem == null ) {
				townEventSystem = gameObject.GetComponent<EventSystem>();
			}

			prevEventSystem = EventSystem.current;
			EventSystem.current = townEventSystem;
		}
	}

	void OnDisable() {
		// Restores the earlier system only if this town's EventSystem is still current, so one set
		// elsewhere in the meantime is kept.
		if ( townEventSystem != null && EventSystem.current == townEventSystem ) {
			EventSystem.current = prevEventSystem;
		}
	}

	private void OnExitClicked() {
		StartCoroutine( ExitSequence() );
	}

	IEnumerator StartSequence() {
		ScreenFade.Instance.FadeFromBlack( 0.8f, 0.0f );
	    yield return new WaitForSeconds( 1.3f );
	}

	private void SetButtonsEnabled( bool enable ) {
		Button[] buttons = GetComponentsInChildren<Button>();
		foreach ( Button button in buttons ) {
			button.enabled = enable;
		}
	}

	private void EnableUI() {
		SetButtonsEnabled( true );
	}

	private void DisableUI() {
		SetButtonsEnabled( false );
	}

	IEnumerator ExitSequence() {
		SetButtonsEnabled( false );
		ScreenFade.Instance.FadeToBlack( 0.8f );
		yield return new WaitForSeconds( 0.8f );
		parentObj.SetActive( false );
		if ( sceneObjectToSwitchToOnExit != null ) {
			sceneObjectToSwitchToOnExit.SetActive( true );
		}
		ScreenFade.Instance.FadeFromBlack( 0.8f, 0.0f );
		yield return new WaitForSeconds( 0.8f );
	}

}

/*
 * Sends a configured event to the Town's PlayMaker FSM when this object's Button is clicked,
 * unless the event name is blank.
 */
using UnityEngine;
using UnityEngine.UI;

public class TownBuilding : MonoBehaviour {
	public string m_townFSMEventWhenClicked;

	private Button button { get; set; }

	private void Awake() {
		GetComponent<Button>().onClick.AddListener( OnClick );
	}

	private void OnClick() {
		if ( !m_townFSMEventWhenClicked.Blank() ) {
			Town.Instance.fsm.Event( m_townFSMEventWhenClicked );
		}
	}

}

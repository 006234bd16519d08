using BC;
using System.Linq;
using UnityEngine;

/* AnimatorStateSetter
	Script for setting a state value within an animation controller. It also can be used to 
 cycle states. This is useful for getting into different animations or having objects enter 
 "modes".
*/
public class AnimatorStateSetter : MonoBehaviour {
	[SerializeField] private bool m_updatePathfindingOnStateChange = false;

	private int startingState = -1;
	private int m_state = -1;
	
	private Animator animator {get; set;}
	
	private int state {
		get {
			if (animator.IsValid() && animator.isInitialized) {
				return m_state;
			}
			return -1;
		}
		set {
			if (animator.IsValid() && animator.isInitialized) {
				if (value != m_state) {
					m_state = value;
					animator.SetInteger("State", value);
					
					// Update pathfinding if we need to.
					if (m_updatePathfindingOnStateChange) {
						var parameters = new GenericContainer();
						parameters.Set("object", gameObject);
						
						// Get the length of the animation state we're transition to.
						AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
						parameters.Set("updateDelayTime", (clipInfo.Length > 0 ? clipInfo[0].clip.length : 0f) + 0.5f);
						Singleton<SimpleEventSystem>.Instance.NotifyEvent("UpdatePathfinding", parameters);
					}
				}
			}
		}
	}
	
	// Use this for initialization
	void Awake ()
	{
		animator = gameObject.GetComponent<Animator>();
	}
	
	void Start() {
		if (startingState >= 0)
		{
			m_state = animator.GetInteger("State");
			SetStateInt(startingState);
		}
		else {
			m_state = animator.GetInteger("State");
		}
	}
	
	void OnEnable() {
		if (startingState >= 0)
		{
			m_state = animator.GetInteger("State");
			SetStateInt(startingState);
		}
		else {
			m_state = animator.GetInteger("State");
		}
	}
	
	void OnDisable() {
		startingState = state;
	}
	
	public void SetStateInt(int value) {
		state = value;
	}
	
	public void ToggleStateInt() {
		Animator anim = gameObject.GetComponent<Animator>();
		if (anim.IsValid()) {
			int state = this.state;
			if (state == 0) {
				state = 1;
			} else {
				state = 0;
			}
			this.state = state;
		}
	}
	
	// This function expects a csv of a list of int, it then tries to cycle state through them in order.
	// If we are not in one, it sets to first value; if the last, it sets it back to the first.
	public void CycleState(string states) {
		int[] stateList = states.Split(new string[] {","}, System.StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s)).ToArray();
		int currState = state;
		int setIndex = 0;
		for (int i=0; i<stateList.Length; ++i) {
			if (currState == stateList[i]) {
				setIndex = i+1;
				if (setIndex >= stateList.Length) {
					setIndex = 0;
				}
				break;
			} 
		} 
		if (setIndex < stateList.Length) {
			state = stateList[setIndex];
		}
	}
}

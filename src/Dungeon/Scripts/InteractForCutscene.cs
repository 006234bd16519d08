/*
 * One-shot interactable that starts the cutscene panel the first time it is used without a skill,
 * then refuses every later attempt.
 */
using UnityEngine;

public class InteractForCutscene : MonoBehaviour, IInteractable
{
	private bool mReady = true;

	public GameObject visual
	{
		get { return gameObject; }
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public bool CanAttemptInteract(DungeonFighter f, SkillInstance	si) {
		return si == null && mReady;
	}
	
	public bool Interact(DungeonFighter f, SkillInstance si) {
		if(si == null && mReady) {
			// Cleared before Begin and never set back here, so each instance can start the
			// cutscene only once.
			mReady = false;
			BehaviourSingleton< CutscenePanelManager >.Instance.Begin();
			return true;
		}
		return false;
	}
	
	public bool StopInteract() { return true; }
	public void CancelInteract() {}
}

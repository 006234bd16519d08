/*
 * Drives one cutscene portrait through the Animator on a child named "Cutscene_Portrait_01". The
 * write-only active and on properties set its "Active" and "On" bools.
 */
using UnityEngine;

public class CutscenePanel : MonoBehaviour {
    private Animator mAnimator;

    public bool active { set { mAnimator.SetBool("Active", value); } }
    public bool on { set { mAnimator.SetBool("On", value); } }

	void Start () {
        var child = gameObject.FindChildByName("Cutscene_Portrait_01", true);
        mAnimator = child.GetComponent<Animator>();
	}
	
	void Update () {	
	}
}

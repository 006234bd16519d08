using UnityEngine;

public class GroundTarget : MonoBehaviour
{
	public GameObject source;
	public Vector3 targetPos;
	
	[HideInInspector]
	public UnityEngine.Events.UnityEvent onFire;
	
	public float maxLength = 2.0f;

	private GameObject mTargetIndicator;

	// Use this for initialization
	void Start ()
	{
		mTargetIndicator = gameObject.FindChildByName("TargetIndicator", true);
	}

	// Update is called once per frame
	void Update ()
	{
		// Needs the child "TargetIndicator" found in Start. It tracks targetPos every frame.
		mTargetIndicator.transform.position = targetPos;
	}
}

/*
 * Moves and rotates an object in a straight line from its pose at the time of the call to a target
 * pose over a given number of seconds. If the object has no Animatable, the static overload adds
 * one first.
 */
using UnityEngine;

public class Animatable : MonoBehaviour {
	public UnityEngine.Transform cachedTransform { get; set; }
	
	private Vector3 mSourcePosition;
	private Quaternion mSourceRotation;
	private Vector3 mDestPosition;
	private Quaternion mDestRotation;
	private float mTransitionTime;
	private float mTransitionI;
	
	/// <summary>
	/// The current pose becomes the start and progress resets. A transitionTime of 0 or less leaves
	/// Update idle.
	/// </summary>
	public void AnimateTo(float transitionTime, Vector3 destPosition, Quaternion destRotation)
	{
		mSourcePosition = cachedTransform.position;
		mSourceRotation = cachedTransform.rotation;
		
		mTransitionTime = transitionTime;
		mTransitionI = 0;
		mDestPosition = destPosition;
		mDestRotation = destRotation;
	}
	
	public static void AnimateTo(GameObject obj, float transitionTime, Vector3 destPosition, Quaternion destRotation) {
		Animatable animatable = obj.GetComponent<Animatable>();
		if (animatable == null) {
			animatable = obj.AddComponent<Animatable>();
		}
		animatable.AnimateTo(transitionTime, destPosition, destRotation);
	}
	
	void Awake() {
		cachedTransform = transform;
	}
	
	void Update()
	{
		if (mTransitionTime > 0f)
		{
			if (mTransitionI < 1f)
			{
				// With transitionTime 2 and a deltaTime of 0.02, progress grows by 0.01 each frame
				// and reaches 1 after 2 seconds. After that, the destination is written every
				// frame.
				mTransitionI += Time.deltaTime / mTransitionTime;
				mTransitionI = Mathf.Min(1f, mTransitionI);
			}
			
			cachedTransform.position = Vector3.Lerp(mSourcePosition, mDestPosition, mTransitionI);
			cachedTransform.rotation = Quaternion.Lerp(mSourceRotation, mDestRotation, mTransitionI);
		}
	}
}

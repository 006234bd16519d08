using UnityEngine;

public class ParallaxLayer : MonoBehaviour {
    
    public float percentOfCameraMovement;
    public Transform cachedTransform { get; set; }
    Transform combatCameraTransform { get; set; }

    // This is the middle of the screen. If the camera isn't there there is no actual parallax.
    Vector3 mCameraStartPos;
    Vector3 mStartPos;

    void Awake()
    {
        cachedTransform = base.transform;
    }

	// Use this for initialization
	void Start () {
        // Captured once. All later positions are this start plus a scaled camera offset, so moving
        // the layer elsewhere is overwritten every frame.
        mStartPos = cachedTransform.position;

        if( CombatCamera.Instance == null )
            return;

        combatCameraTransform = CombatCamera.Instance.transform;
        mCameraStartPos = CombatCamera.Instance.startPosition;
    }
	
	// Update is called once per frame
	void Update () {
        // Don't bother doing this stuff if we don't have a camera. Which happens
        // sometimes during loading levels.

        if( CombatCamera.Instance == null )
            return;

        if( combatCameraTransform == null )
            combatCameraTransform = CombatCamera.Instance.transform;

        // Zero stands for "not fetched yet", so a camera that really starts at the origin is
        // re-read every frame.
        if( mCameraStartPos == Vector3.zero )
        {
            // It's possible that the camera in CombatCamera.Instance isn't initialized when Start() is
            // called, so fetch its start position again here.
            mCameraStartPos = CombatCamera.Instance.startPosition;
        }

	    // We want to find the difference between where we are now, and where we want to be.
        Vector3 difference = combatCameraTransform.position - mCameraStartPos;

        // Next we want to set the new position.  We want to keep the Z value as is, but
        // update the X and Y values.  We also will move the parallax based on how we want it to scroll.
        Vector3 position = mStartPos;
        // With percentOfCameraMovement 0.5, a camera moving 10 units right moves the layer 5. At 0
        // the layer stays fixed in the world, at 1 it moves with the camera. Z is left at its
        // start value.
        position.x += (difference.x * percentOfCameraMovement);
        position.y += (difference.y * percentOfCameraMovement);
        cachedTransform.position = position;
	}
}

/*
 * Moves a projectile from a source fighter to a target, either along a straight interpolated path
 * or a lobbed arc under gravity, optionally turning toward the target. Launch records start
 * position and rotation, resolves named source and target nodes and precomputes speeds; Update
 * then moves it each frame, calls hit once on arrival to raise onImpact, holds it for
 * lifeAfterImpact seconds and destroys it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ProjectileEffect : MonoBehaviour {

	public enum Destination { 
		TargetFighter,
		StraightAhead
	};

	public Transform cachedTransform { get; private set; }
	
	public Destination m_destination = ProjectileEffect.Destination.TargetFighter;
	
	public float velocity;

    public float lifeAfterImpact = 0.0f; // THe projectile will sit still after impact

	[HideInInspector]
	public UnityEvent onImpact;

	public string sourceNode;
	public string targetNode;

	public bool randomizeTarget = false;

	// 0 means no rotation, 100 we will look at target the whole time. Anything else is a percentage.
	public float rotateTowardsTargetPercent = 0;

    public float damagePercent = 100.0f; // 100 percent of damage

	public float rotateLerpTime = 0.5f;

	private CombatFighter mSource;
	private CombatFighter mTarget;

	private Transform mTargetTransform;

	// Try to reduce the number of vectors we construct at runtime, reduces GC and tends towards smoother FPS
	private Vector3 m_launchVelocity;
	private Vector3 mStartPos;
    private float timeInFlight { get; set; }
    private float timeToHit { get; set; }

	private Quaternion mStartRot;

	private float mLerpI;
	private float mLerpIPerSecond;

	// Rotation lerps to a specific quaternion, then stop.
	private float mRotLerpI;
	private float mRotLerpIPerSecond;

    [SerializeField]
    private bool m_lobbedProjectile;

    [SerializeField]
    private float m_gravity = -10.0f;

	private float mLifetimeLeft;
	private bool mImpacted = false;

	public void Launch( CombatFighter source, CombatFighter target )
	{	
		// Reads cachedTransform, which Awake sets, so Launch must come after Awake.
		mStartPos = cachedTransform.position;
		mStartRot = cachedTransform.rotation;
		mSource = source;

		if( source && !(sourceNode.Blank()) )
		{
			GameObject sourceNodeObj = source.gameObject.FindChildByName( sourceNode, true );

			if( sourceNodeObj != null )
			{
				mStartPos = cachedTransform.position = sourceNodeObj.transform.position;
			}
			else
			{
				Debug.LogError( "Can't find projectile sourcenode " + sourceNode );
			}
		}

		mTarget = target;
		mTargetTransform = target.transform;

		if( !(targetNode.Blank()) )
		{
			GameObject targetNodeObj = target.gameObject.FindChildByName( targetNode, true );

			if( targetNodeObj != null )
			{
				mTargetTransform = targetNodeObj.transform;
			}
			else
			{
				Debug.Log( "ERROR: Can't find projectile targetnode " + targetNode );
			}
		}

		mImpacted = false;

		mLerpI = mRotLerpI = 0.0f;

		float distance = Vector3.Distance( mStartPos, GetTargetPos() );

        m_launchVelocity = (GetTargetPos() - mStartPos).normalized * velocity;
        timeToHit = distance / velocity;
        timeInFlight = 0.0f;
        // The upward boost of -0.5·t·gravity cancels gravity's drop at the flight time t; e.g.
        // distance 20, velocity 10, gravity -10 gives t = 2 and +10 vertical speed, and 10·2 −
        // 0.5·10·2² = 0.
        m_launchVelocity.y += -0.5f * timeToHit * m_gravity;

		// Fraction of the straight path covered per second; e.g. distance 20 at velocity 10 gives
		// 0.5, so the hit comes after 2 seconds.
		mLerpIPerSecond = velocity / distance;

		mRotLerpIPerSecond = 0.0f;

		if( rotateTowardsTargetPercent > 0.0f )
		{
			if( rotateLerpTime > 0.0f )
			{
				mRotLerpIPerSecond = 1.0f / rotateLerpTime;
			}
			else
			{
				// just snap to final
				mRotLerpI = 1.0f;
			}
		}
	}

	private Vector3 GetTargetPos()
	{
		if( m_destination == Destination.TargetFighter )
		{
			return mTargetTransform.position;
		}
		else if( m_destination == Destination.StraightAhead )
		{
			// forward of source, but otherwise same height
			return new Vector3( mTargetTransform.position.x, mStartPos.y, mStartPos.z );
		}

		return Vector3.zero;
	}
	
	private Quaternion GetRotationTowardTarget()
	{
		Vector3 targetDir = GetTargetPos() - mStartPos;
		// Faces along the negated start-to-target direction, blended by
		// rotateTowardsTargetPercent; e.g. 50 percent with mRotLerpI at 1 turns halfway.
		Quaternion desiredRot = Quaternion.LookRotation( -targetDir );
		
		float rotSlowdown = mRotLerpI * (rotateTowardsTargetPercent / 100.0f);
		
		return Quaternion.Lerp( mStartRot, desiredRot, rotSlowdown );
	}
	
	void Awake()
	{
		cachedTransform = transform;
	}

	void Start () {
		// Unparenting keeps the projectile's world motion independent of whatever spawned it.
		cachedTransform.parent = null;
	}
	
	void Update () {
		// Nothing moves until Launch has set a target.
		if( mTarget == null )
			return;

		if( mImpacted )
		{
			// sit still
			mLifetimeLeft -= Time.deltaTime;

			if( mLifetimeLeft < 0.0f )
			{
				// we're done
				GameObject.Destroy( gameObject );
				return;
			}
		}

		mLerpI += mLerpIPerSecond * Time.deltaTime;


        if (m_lobbedProjectile)
        {
            if (!mImpacted)
            {
                m_launchVelocity.y += m_gravity * Time.deltaTime;
                // The lobbed path uses the velocity fixed at launch, so it does not follow a
                // target that moves in flight.
                cachedTransform.position += m_launchVelocity * Time.deltaTime;
            }
            timeInFlight += Time.deltaTime;

            if (!mImpacted &&  timeInFlight >= timeToHit )                
            {
                hit();
            }

        }
        else
        {
            // Lerp position
            cachedTransform.position = MyExtensionMethods.Lerp(mStartPos, GetTargetPos(), Mathf.Min(mLerpI, 1.0f));

            // The straight path re-reads the target position every frame, so after impact the
            // projectile keeps following a moving target until destroyed.
            if (!mImpacted && mLerpI >= 1.0f)
            {
                hit();
            }
        }

        if( rotateTowardsTargetPercent > 0.0f )
		{
			mRotLerpI += mRotLerpIPerSecond * Time.deltaTime;
			cachedTransform.rotation = GetRotationTowardTarget();
		}
	}
	
	void hit()
	{
		mImpacted = true;

		// Tell anyone that cares that its time to spawn impact effect etc.
		onImpact.Invoke();

		// Set after onImpact so listeners run first; Update counts it down and destroys the object
		// once it drops below zero.
		mLifetimeLeft = lifeAfterImpact;
	}
}

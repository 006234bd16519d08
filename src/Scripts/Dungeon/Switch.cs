/*
 * Lever the player can use within m_usableDistance. Each Flip inverts the on state, updates the
 * Animator's On bool, sends PlayMaker events if a PlayMakerFSM sits on the same object, and
 * invokes onSwitch. With oneShot set, it flips only once.
 */
using UnityEngine;

public class Switch : MonoBehaviour, IInteractable
{
	private bool mOn;

	private Animator mAnimator;

	private HutongGames.PlayMaker.Fsm mFsm;

	private int mFiredCount;

	public bool oneShot;

	[SerializeField]
	private float m_usableDistance = 2.5f;

	public bool isUsable = true;
	
	public Transform cachedTransform { get; private set; }
	private float usableDistance { get { return m_usableDistance; } }
	
	public UnityEngine.Events.UnityEvent onSwitch;

	public GameObject visual { get { return this.gameObject; } }

		
	private void Awake()
	{
		cachedTransform = transform;
	}
	
	// Use this for initialization
	private void Start()
	{
		// Look for PlayMaker FSM
		PlayMakerFSM tFsm = gameObject.GetComponent<PlayMakerFSM>();
		if (tFsm != null)
		{
			mFsm = tFsm.Fsm;
		}

		mAnimator = gameObject.GetComponent<Animator>();
		// An Animator must be on the object; pushing the initial state keeps the visual in step
		// with mOn.
		mAnimator.SetBool("On", mOn);
	}

	public void Flip()
	{
		if(!oneShot || mFiredCount == 0) 
		{
			// Set the switch position
			mOn = !mOn;
			
			mAnimator.SetBool("On", mOn);
			
			// Send PlayMaker events
			if (mFsm != null)
			{
				// Order of events: Switched On or Switched Off first, then Switch Toggled.
				if (mOn)
				{
					mFsm.Event("Switched On");
				}
				else
				{
					mFsm.Event("Switched Off");
				}
				
				mFsm.Event("Switch Toggled");
			}
			
			// Send Unity event
			onSwitch.Invoke();
		
			mFiredCount++;
		}
	}

	public bool InRangeOfPlayer()
	{
		// Squared distances avoid a square root; 2.5 gives a threshold of 6.25, and the strict
		// less-than puts exactly 2.5 units out of range.
		float sqrDist = (BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position -
			cachedTransform.position).sqrMagnitude;
		return sqrDist < usableDistance * usableDistance;
	}

	public bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
	{
		// oneShot isn't checked here, so a spent one-shot switch still accepts the interaction and
		// Flip then does nothing.
		return isUsable && InRangeOfPlayer();
	}

	public bool Interact(DungeonFighter f, SkillInstance si)
	{
		Flip ();

		return true;
	}

	public bool StopInteract()
	{
		return true;
	}

	public void CancelInteract()
	{
	}
}

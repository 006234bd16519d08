/*
 * Animator-driven floor trap. After initialDelay, Update sets SteppedOn while something valid
 * stands on it, or, when it autofires, once the down-idle delay runs out. Trigger enter and exit
 * keep an occupant count by target type. Entering a state tagged IdleUpTimer starts a re-arm timer
 * that fires ReArm and restarts the down-idle delay. ApplyDamage hurts the player only while the
 * count is above zero.
 */
using UnityEngine;
using BC;

public class Trap : DungeonBehavior
{	
	public bool firesOnce;
	[Tooltip("If set, just fires on launch interval; doesn't wait for trigger entry.")]
	public bool autofires;
	public float reArmTime = 2.0f;
	public float downIdleDelay = 2.0f;
	public float initialDelay = 0.0f;
	
	private int mPrevAnimStateTagHash;

	private Animator mAnimator;
	
	private int mNumStandingOn;
	private Room mRoom;
	
	private int IDLE_UP_TIME_TAG_HASH;

	private float mInitialDelay;
	private float mDownIdleDelay;
	private float mTimeUntilReArm;

	[SerializeField]
	private ETrapTarget m_trapTargetType = ETrapTarget.PLAYER;
	private ETrapTarget trapTargetType { get { return m_trapTargetType; } }

	[HideInInspector]
	public UnityEngine.Events.UnityEvent onCollide = new UnityEngine.Events.UnityEvent();

	[HideInInspector]
	public UnityEngine.Events.UnityAction onClick { get; set; }
		
	
	protected override void Awake()
	{
		base.Awake();
		
		// Hashed once so it can be compared against the current state's tagHash every frame.
		IDLE_UP_TIME_TAG_HASH = Animator.StringToHash("IdleUpTimer");
	}
	
	// Use this for initialization
	protected override void Start()
	{
		base.Start();

		mAnimator = GetComponent<Animator>();
		
		mRoom = gameObject.GetComponentInParent(typeof(Room)) as Room;
	}

	/// <summary>
	/// Re-enabling restarts all timers and clears the occupant count, even if something is still
	/// inside.
	/// </summary>
	private void OnEnable()
	{
		mInitialDelay = initialDelay;
		mDownIdleDelay = downIdleDelay;
		mTimeUntilReArm = 0;
		mNumStandingOn = 0;
		mPrevAnimStateTagHash = 0;
	}
	
	// Update is called once per frame
	protected override void Update()
	{
		base.Update();
		
		mInitialDelay -= Time.deltaTime;
		// Clamping to exactly 0 makes the equality check below reliable.
		mInitialDelay = Mathf.Max(mInitialDelay, 0);

		if(mInitialDelay == 0)
		{
			mDownIdleDelay -= Time.deltaTime;
			mDownIdleDelay = Mathf.Max(mDownIdleDelay, 0);

			// In autofire, SteppedOn stays true once the delay hits zero, until a re-arm restores
			// downIdleDelay; without autofire, only the occupant count matters.
			if((autofires && mDownIdleDelay == 0) || (!autofires && mNumStandingOn > 0))
			{
				mAnimator.SetBool("SteppedOn", true);
			}
			else
			{
				mAnimator.SetBool("SteppedOn", false);
			}
		}
		
		AnimatorStateInfo state = mAnimator.GetCurrentAnimatorStateInfo(0);
		int curAnimStateTagHash = state.tagHash;
		// A change of tag hash marks the first frame in a state, so the re-arm timer starts once
		// per entry, not every frame.
		bool firstInState = mPrevAnimStateTagHash != curAnimStateTagHash;
		mPrevAnimStateTagHash = curAnimStateTagHash;
		
		if(!firesOnce && firstInState && curAnimStateTagHash == IDLE_UP_TIME_TAG_HASH)
		{
			// The 0.001 floor keeps the timer positive, so a reArmTime of 0 still fires ReArm on
			// the next pass.
			mTimeUntilReArm = Mathf.Max(reArmTime, 0.001f);
		}
		
		if(mTimeUntilReArm > 0)
		{
			mTimeUntilReArm -= Time.deltaTime;
			if(mTimeUntilReArm <= 0)
			{
				mAnimator.SetTrigger("ReArm");
				mTimeUntilReArm = 0;

				mDownIdleDelay = downIdleDelay;
			}
		}
	}
	
	private void OnTriggerEnter(Collider other)
	{
		// The player counts when the lowest bit of the target type is set; enemies count only when
		// the type is exactly ENEMIES. A collider with both components counts twice.
		if(((int)trapTargetType & 1) > 0 && other.gameObject.GetComponentInChildren<DungeonPlayer>() != null)
		{
			mNumStandingOn ++;
		}

		if(trapTargetType == ETrapTarget.ENEMIES && other.gameObject.GetComponentInChildren<DungeonAI>() != null)
		{
			mNumStandingOn ++;
		}

	}
	
	/// <summary>
	/// Mirrors OnTriggerEnter so each counted entry is uncounted on exit.
	/// </summary>
	private void OnTriggerExit(Collider other)
	{	
		if(((int)trapTargetType & 1) > 0 && other.gameObject.GetComponentInChildren<DungeonPlayer>() != null)
		{
			mNumStandingOn --;
		}

		if(trapTargetType == ETrapTarget.ENEMIES && other.gameObject.GetComponentInChildren<DungeonAI>() != null)
		{
			mNumStandingOn --;
		}
	}
	
	private void OnMouseDown()
	{
		// Clicks over UI elements are ignored.
		if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
		{
			if(onClick != null)
			{
				onClick();
			}
		}
	}

	public void Disarm()
	{
		mAnimator.SetTrigger("Disarm");
	}
	
	public void PlayFireSound()
	{
	}
	
	public void PlayDisarmSound()
	{
	}
	
	public void PlayRearmSound()
	{
	}
	
	public void ApplyDamage()
	{
		// The count only decides whether damage happens; the damage always goes to the
		// DungeonPlayer singleton, either to the current fighter or to all, in percentage or flat
		// form depending on two GlobalVars switches.
		if(mNumStandingOn > 0)
		{
			Debug.Log("Trap.ApplyDamage", this);

			if(Singleton<GlobalVars>.Instance.trapsAffectOnlyCurrentHero)
			{
				if(Singleton<GlobalVars>.Instance.trapsPercentileDamage)
				{
					BehaviourSingleton<DungeonPlayer>.Instance.AttemptApplyPercentageDamageCurrentFighter(5, 10, 0.1f, true);
				}
				else
				{
					BehaviourSingleton<DungeonPlayer>.Instance.AttemptApplyDamageCurrentFighter(25, 35, 0.1f, true);
				}
			}
			else
			{
				if(Singleton<GlobalVars>.Instance.trapsPercentileDamage)
				{
					BehaviourSingleton<DungeonPlayer>.Instance.AttemptApplyPercentageDamageAll(5, 10, 0.1f, true);
				}
				else
				{
					BehaviourSingleton<DungeonPlayer>.Instance.AttemptApplyDamageAll(25, 35, 0.1f, true);
				}
			}
		}
	}
}

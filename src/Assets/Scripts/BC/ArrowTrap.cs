/*
 * Fires a projectile from the trap toward a point launchDistance ahead, or at the last valid
 * object that entered its trigger. Awake picks the prefab by the dungeon star level. Update counts
 * down an initial delay, then fires once launchInterval has passed, either on autofire or while at
 * least one valid player or monster is inside the trigger, until ammo runs out.
 * ToggleAnimationActive is called on trigger entry and exit and by the optional on/off cycling; it
 * gates firing through the animator's Active flag and resets both timers.
 */
using UnityEngine;

/// <summary>
/// A simple trap that shoots a projectile in its forward direction. 
/// </summary>
public class ArrowTrap : MonoBehaviour
{
    /// <summary>
    /// Optional timing for switching the animator between active and inactive; Update reads it
    /// every frame when cycleActiveEnabled is set.
    /// </summary>
    [System.Serializable]
    public class CycleActiveStateParams {
        public bool cycleActiveEnabled = false;
        public float cycleActiveIntervalSeconds = 1f;
        public float cycleDeactiveIntervalSeconds = 1f;
    }

    /// <summary>
    /// One prefab for each dungeon star level from 1 to 5; assignArrowPrefab copies the matching
    /// one into arrowPrefab.
    /// </summary>
    public GameObject oneStarProjectile;
    public GameObject twoStarProjectile;
    public GameObject threeStarProjectile;
    public GameObject fourStarProjectile;
    public GameObject fiveStarProjectile;

	//
	// Serialized Data (Editor)
	//

	[SerializeField]
	[Tooltip("Negative ammo count means infinite ammo.")]
	private int m_ammoQuantity = -1;

	/// <summary>
	/// Compared with strict greater-than against mTimeSinceLaunch.
	/// </summary>
	[Tooltip("Minimum delay between trap firing off.")]
	public float launchInterval = 5;

	/// <summary>
	/// Copied into mInitialDelay in Start and on every ToggleAnimationActive call, so each
	/// reactivation waits this long again.
	/// </summary>
	[Tooltip("Minimum time before first time trap fires.")]
	public float initialDelay;

	[SerializeField]
	private float m_launchDistance = 5;

	[Tooltip("If set, just fires on launch interval; doesn't wait for trigger entry.")]
	public bool autofires;

    [SerializeField]
    private CycleActiveStateParams m_cycleActiveParams = new CycleActiveStateParams();

	/// <summary>
	/// isValidObj tests the PLAYER and MONSTERS bits of these flags separately.
	/// </summary>
	[SerializeField]
	private BC.EValidTriggerObjects m_triggerObjectTypes = BC.EValidTriggerObjects.BOTH;

	[SerializeField]
	private bool m_togglesAnimatorStateOnTrigger = true;

    [SerializeField]
    private bool m_hasAnimatedShoot = true;

    /// <summary>
    /// When true and a target is set, the trap aims at the target's current position instead of the
    /// forward point.
    /// </summary>
    public bool m_fireAtTarget = false;

	//
	// Private Data
	//

    private int mNumStandingOn = 0;
	/// <summary>
	/// LaunchArrow resets this to 0, and ToggleAnimationActive sets it to launchInterval so the
	/// next eligible frame fires at once.
	/// </summary>
	private float mTimeSinceLaunch = 0;
	private float mInitialDelay = 0;
    private GameObject arrowPrefab;

    /// <summary>
    /// Any valid exit clears this, even when other valid objects are still inside.
    /// </summary>
    private GameObject targetObject;

    /// <summary>
    /// The transform of the room the trap lives in; launched projectiles are parented to it.
    /// </summary>
    private Transform roomTransform { get; set; }
    /// <summary>
    /// The cached object transform.
    /// </summary>
    public Transform cachedTransform { get; private set; }
    /// <summary>
    /// The animator, optional...
    /// </summary>
    private Animator trapAnimator { get; set; }
    /// <summary>
    /// The shot count, how many times this trap has fired off
    /// </summary>
    private int shotCount { get; set; }
	/// <summary>
	/// Where it hits, valid distance to consider a "hit."
	/// </summary>
	private float launchDistance { get { return m_launchDistance; } }
    /// <summary>
    /// Seconds spent in the current cycle phase; it returns to 0 on each switch.
    /// </summary>
    private float cycleAnimationTimer { get; set; }
    /// <summary>
    /// A convenience property that stores whether the animator is currently set in the active state or not.
    /// Works only when <see cref="ArrowTrap.m_cycleActiveParams"/> has cycling enabled
    /// </summary>
    private bool animatorActive { get; set; }

    #region Monobehaviour
    /// <summary>
    /// Initialize component members
    /// </summary>
    private void Awake()
    {
        animatorActive = true;
        cachedTransform = transform;
        trapAnimator = gameObject.GetComponent<Animator>();
        assignArrowPrefab();
    }
		
    private void Start()
    {
        mInitialDelay = initialDelay;
        // Starting at the full interval lets the first shot fire as soon as the delay ends,
        // without waiting another interval.
        mTimeSinceLaunch = launchInterval;
        Transform hierarchyRootTransform = gameObject.transform.root;
        Room roomComponent = hierarchyRootTransform.gameObject.GetComponentInChildren<Room>();
        roomTransform = roomComponent.gameObject.transform;
        // The trap starts inactive; an autofiring trap keeps its animator flag unchanged.
        ToggleAnimationActive(false);
    }

    /// <summary>
    /// Performs bookkeeping on the timing of the trap...
    /// </summary>
    private void Update()
    {
        // With an active interval of 1 and an inactive interval of 2, the trap is on for 1 second,
        // off for 2 seconds, then on again.
        if(m_cycleActiveParams.cycleActiveEnabled) {
            cycleAnimationTimer += Time.deltaTime;
            if(animatorActive && cycleAnimationTimer >= m_cycleActiveParams.cycleActiveIntervalSeconds) {
                ToggleAnimationActive(!animatorActive);
                cycleAnimationTimer = 0f;
            }
            else if(!animatorActive && cycleAnimationTimer >= m_cycleActiveParams.cycleDeactiveIntervalSeconds) {
                ToggleAnimationActive(!animatorActive);
                cycleAnimationTimer = 0f;
            }
        }

        // An inactive trap with a valid animator also pauses the initial delay countdown.
        if(trapAnimator.IsValid() && !animatorActive) {
            return;
        }
        
        // Clamping at zero makes the exact equality test below reachable.
        mInitialDelay = Mathf.Max(mInitialDelay - Time.deltaTime, 0);
        if (mInitialDelay == 0)
        {
            mTimeSinceLaunch += Time.deltaTime;
            if (autofires || mNumStandingOn > 0)
            {
                if (mTimeSinceLaunch > launchInterval)
                {
                    // Negative ammo means unlimited shots. With an ammo count of 3, shots fire at
                    // shotCount 0, 1 and 2, then stop.
                    if (m_ammoQuantity < 0 || shotCount < m_ammoQuantity)
                    {
                        // The animated branch only sets the Shoot trigger; it neither resets
                        // mTimeSinceLaunch nor counts a shot itself.
                        if (trapAnimator == null || !m_hasAnimatedShoot) LaunchArrow();
                        else {
                            trapAnimator.SetTrigger("Shoot");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inactive objects and invalid colliders are not counted.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.activeInHierarchy && isValidObj(other))
        {
            if(m_togglesAnimatorStateOnTrigger) ToggleAnimationActive(true);
            targetObject = other.gameObject;
            mNumStandingOn++;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.activeInHierarchy && isValidObj(other))
        {
            mNumStandingOn = Mathf.Max(0, mNumStandingOn - 1);
            // The trap deactivates only after the last valid occupant leaves.
            if (m_togglesAnimatorStateOnTrigger && mNumStandingOn <= 0) ToggleAnimationActive(false);
            targetObject = null;
        }
    }

    /// <summary>
    /// The player check comes first, so an object with DungeonPlayer is judged by stealth alone
    /// when PLAYER is enabled.
    /// </summary>
    private bool isValidObj(Collider other) {
		DungeonPlayer dPlayer = other.gameObject.GetComponent<DungeonPlayer>();
		DungeonAI dAI = other.gameObject.GetComponent<DungeonAI>();
		if ((m_triggerObjectTypes & BC.EValidTriggerObjects.PLAYER) != 0 && dPlayer != null)
		{
			return !dPlayer.isStealthed;
		}
		else if ((m_triggerObjectTypes & BC.EValidTriggerObjects.MONSTERS) != 0 && dAI != null)
		{
			return true;
		}
		return false;
	}

	private void OnDrawGizmos()
	{
        // cachedTransform is null when Awake hasn't run, as in the editor.
        if(cachedTransform == null) {
            cachedTransform = transform;
        }
        Vector3 target = cachedTransform.position + cachedTransform.forward * launchDistance;

		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(cachedTransform.position, target);
		Gizmos.DrawSphere(target, 0.5f);
	}
    #endregion

    /// <summary>
    /// The timer and shot count update even when the spawned object has no IProjectile.
    /// </summary>
    private void LaunchArrow()
	{
        GameObject projObj = Effects.SpawnEffect(arrowPrefab, gameObject);
        projObj.transform.parent = roomTransform;
        IProjectile projComponent = projObj.GetComponent<IProjectile>();
        if (projComponent != null) {
            Vector3 target;
            if (targetObject != null && m_fireAtTarget) { target = targetObject.transform.position; }
            else {
                target = cachedTransform.position + cachedTransform.forward * launchDistance;
            }
            projComponent.Launch(gameObject, cachedTransform.position, target, null, true);
        }
		mTimeSinceLaunch = 0;
        shotCount++;
    }

    public void ToggleAnimationActive(bool isActive)
    {
        if (!autofires && trapAnimator.IsValid()) {
            animatorActive = isActive;
            trapAnimator.SetBool("Active", isActive);
        }
        mInitialDelay = initialDelay;
        mTimeSinceLaunch = launchInterval;
    }

    private void assignArrowPrefab()
    {
        // Star levels outside 1 to 5 leave arrowPrefab unassigned.
        switch(BCDungeon.DungeonMaster.Instance.dungeonStarLevel)
        {
            case 1:
                arrowPrefab = oneStarProjectile;
                break;
            case 2:
                arrowPrefab = twoStarProjectile;
                break;
            case 3:
                arrowPrefab = threeStarProjectile;
                break;
            case 4:
                arrowPrefab = fourStarProjectile;
                break;
            case 5:
                arrowPrefab = fiveStarProjectile;
                break;
        }
    }
}

/*
 * Sits on a character's visual object and passes calls on to the gameplay components above it.
 * DungeonPlayer or DungeonAI is looked up on the grandparent transform and cached on first use,
 * and FishingPlayer is found through GetComponentInParent. OnAnimatorMove turns the animator's
 * per-frame motion into a velocity for whichever of these exists. The class also keeps a freeze
 * timer that Update counts down, two flags for other code to read, and methods that spawn effects
 * or post sound and gameplay events.
 */
using UnityEngine;

public class DungeonCharacterTriggers : MonoBehaviour
{
    private DungeonPlayer dungeonPlayer
    {
        get;
        set;
    }

    private BC.FishingPlayer fishingPlayer
    {
        get;
        set;
    }

    private DungeonAI dungeonAI
    {
        get;
        set;
    }

    private Animator anim
    {
        get;
        set;
    }

    /// <summary>
    /// activateAISpawnObject and aiBehaviorAnimationDone are only ever set to true in this class;
    /// nothing here clears them.
    /// </summary>
    [HideInInspector]
    public bool activateAISpawnObject = false;

    [HideInInspector]
    public bool aiBehaviorAnimationDone = false;

    private float frozenTime
    {
        get;
        set;
    }

    /// <summary>
    /// True while frozenTime is not zero. Update never counts down a negative value set through
    /// SetFrozenTime, so the character stays frozen until the value is set again.
    /// </summary>
    public bool frozen
    {
        get
        {
            return Mathf.Abs(frozenTime) > float.Epsilon;
        }
    }
	
    public Color characterColor = Color.white;

	void Awake()
	{
		frozenTime = 0;
	}

    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();        
    }


	
	// Update is called once per frame
	void Update () 
	{
		// Counts down and clamps at 0, so after SetFrozenTime(0.5) frozen turns false after about
		// half a second of frame time.
		if( frozenTime > 0 )
		{
			frozenTime -= Time.deltaTime;
			frozenTime = Mathf.Max( frozenTime, 0 );
		}
	}

    /// <summary>
    /// Looks at the grandparent, not the direct parent. A failed lookup leaves the cache null, so
    /// the next call searches again.
    /// </summary>
    DungeonPlayer GetDungeonPlayer()
    {
        if(dungeonPlayer == null)
        {
            if(gameObject.transform.parent != null && gameObject.transform.parent.parent != null)
            {
                dungeonPlayer = gameObject.transform.parent.parent.gameObject.GetComponent<DungeonPlayer>();
            }
        }

        return dungeonPlayer;
    }

    /// <summary>
    /// Unlike the other lookups, this one searches this object and all of its ancestors.
    /// </summary>
    BC.FishingPlayer GetFishingPlayer()
    {
        if(fishingPlayer == null)
        {
            fishingPlayer = gameObject.GetComponentInParent<BC.FishingPlayer>();
        }

        return fishingPlayer;
    }

    DungeonAI GetDungeonAI()
    {
        if(dungeonAI == null)
        {
            if(gameObject.transform.parent != null && gameObject.transform.parent.parent != null)
            {
                dungeonAI = gameObject.transform.parent.parent.gameObject.GetComponent<DungeonAI>();
            }
        }

        return dungeonAI;
    }

    /// <summary>
    /// Skipped when deltaTime is 0, for example while paused, to avoid dividing by zero. If both
    /// components exist, the player takes precedence. The AI path reads ai.visualAnimator rather
    /// than this object's Animator. Example: a deltaPosition of 0.05 units over 0.02 s gives a
    /// velocity of 2.5 units per second.
    /// </summary>
    void OnAnimatorMove()
    {
        if(Time.deltaTime > 0)
        {
            DungeonPlayer player = GetDungeonPlayer();
            if(player != null)
            {
                // Fills the cache if Start has not set it yet.
                if(anim == null)
                {
                    anim = GetComponent<Animator>();
                }

                Vector3 vel = anim.deltaPosition / Time.deltaTime;
                player.OnVisualAnimationMotion(vel);
            }
            else
            {
                DungeonAI ai = GetDungeonAI();

                if(ai != null)
                {
                    Vector3 vel = ai.visualAnimator.deltaPosition / Time.deltaTime;
                    ai.OnVisualAnimationMotion(vel);
                }
            }
        }
    }
	       
    /// <summary>
    /// Posts the named Wwise event with this object as its emitter.
    /// </summary>
    public void FireWWiseEvent(string eventName)
    {
        AkSoundEngine.PostEvent(eventName, gameObject);
    }

    /// <summary>
    /// Does nothing when no FishingPlayer is found above this object.
    /// </summary>
    public void CastFishingLine()
    {
        BC.FishingPlayer player = GetFishingPlayer();
        if(player != null)
        {
            player.CastFishingLine();
        }
    }

    /// <summary>
    /// If both components are found, the AI's visual is scaled and the player's is not.
    /// </summary>
    public void SetUniformScaling(float scale = 1.0f)
    {
        DungeonAI ai = GetDungeonAI();
        DungeonPlayer player = GetDungeonPlayer();

        if(ai != null)
        {
            ai.visual.transform.localScale = new Vector3(scale, scale, scale);
        }
        else if(player != null)
        {
            player.visual.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
        
    public void ActivateAISpawnObject()
    {
        activateAISpawnObject = true;
    }

    public void SetAIBehaviorAnimationDone()
    {
        aiBehaviorAnimationDone = true;
    }

    /// <summary>
    /// Replaces any remaining freeze time instead of adding to it; 0 unfreezes.
    /// </summary>
    public void SetFrozenTime(float timeSeconds)
    {
        frozenTime = timeSeconds;
    }

    /// <summary>
    /// Adds 1 to the stepsTaken stat and broadcasts footfallEffect, with this object stored under
    /// the gameObject key for listeners to read.
    /// </summary>
    public void PlayFootstepEffects()
    {
        Singleton<GameState>.Instance.IncreaseGameplayStat("stepsTaken", 1);

        BC.GenericContainer c = new BC.GenericContainer();
        c.Set("gameObject", this.gameObject);
        Singleton<BC.SimpleEventSystem>.Instance.NotifyEvent("footfallEffect", c);
    }

    public void PlayStepSound()
    {
    }

    public void PlayGotHitSound()
    {
    }

    public void PlayDashSound()
    {
    }

    public void PlayFootstepSound()
    {
    }

    public void PlayEnemyAlertSound()
    {
    }

    public void VocSkillShotSound()
    {
    }

    /// <summary>
    /// This and the player calls below go to the DungeonPlayer on the grandparent and do nothing
    /// when it is absent.
    /// </summary>
    public void PlayerInteract()
    {
        DungeonPlayer player = GetDungeonPlayer();

        if(player != null)
        {
            player.Interact();
        }
    }


    public void PlaySkillShot()
    {
        DungeonPlayer player = GetDungeonPlayer();

        if(player != null)
        {
            player.PlayCurrentSkill();
        }
    }

    public void EndSkillShot()
    {
        DungeonPlayer player = GetDungeonPlayer();

        if(player != null)
        {
            player.EndCurrentSkill();
        }
    }

    public void SavePlayerMaterials()
    {
        DungeonPlayer player = GetDungeonPlayer();

        if(player != null)
        {
            player.SaveCurrentMaterials();
        }
    }

    public void LoadPlayerMaterials()
    {
        DungeonPlayer player = GetDungeonPlayer();

        if(player != null)
        {
            player.LoadPrevMaterials();
        }
    }

    public void ResetPlayerMaterials()
    {
        DungeonPlayer player = GetDungeonPlayer();

        if(player != null)
        {
            player.ResetMaterials();
        }
    }


    public void SetPlayerMaterials(Material materialToSet)
    {
        DungeonPlayer player = GetDungeonPlayer();

        if(player != null)
        {
            player.SetMaterial(materialToSet);
        }
    }

	public void SetCharacterShader( Shader shader )
	{
		// A null shader is ignored and the current materials stay as they are.
		if( shader != null )
		{
			gameObject.SetMaterialShader( shader );
		}
	}

    public void ServoSound01()
    {
    }

    public void ServoSound02()
    {
    }
        
    public void ServoSound03()
    {
    }

    public void CalibrettoFootstepSound()
    {
    }


    public void WarGolemWarningSound01()
    {
    }

    public void WarGolemIdleSound01()
    {
    }

    public void SwordFallSound()
    {
    }

    public void SkeletonAttackSound01()
    {
    }

    public void SkeletonPainSound01()
    {
    }

    public void SkeletonPainSound02()
    {
    }

    public void SkeletonRoarSound01()
    {
    }

    public void SkeletonIdleSound01()
    {
    }

    public void SkeletonBodyFallSound01()
    {
    }


    /// <summary>
    /// Spawns at this object's world position and rotation without a parent, so the effect stays in
    /// place when the character moves on.
    /// </summary>
    public void PlayEffect(GameObject effectPrefab)
    {        
        GameObject.Instantiate(effectPrefab, this.gameObject.transform.position, this.gameObject.transform.rotation);
    }

    /// <summary>
    /// Parents with worldPositionStays false, so the prefab's own local position and rotation
    /// become offsets from this object and the effect moves with it.
    /// </summary>
    public void PlayEffectAttached(GameObject effectPrefab)
    {
        GameObject vfx = GameObject.Instantiate(effectPrefab);
        vfx.transform.SetParent(this.gameObject.transform, false);
    }

    /// <summary>
    /// These aggro and pathfinding calls need a DungeonAI on the grandparent.
    /// </summary>
    public void EnableAggro()
    {
        GetDungeonAI().EnableAggro();
    }

    public void DisableAggro()
    {
        GetDungeonAI().DisableAggro();
    }

    public void DisableAggroForDurationSeconds( float durationSeconds )
    {
        GetDungeonAI().DisableAggro( durationSeconds );
    }

    public void EnablePathfinding()
    {
        GetDungeonAI().EnablePathfinding();
    }

    public void DisablePathfinding()
    {
        GetDungeonAI().DisablePathfinding();
    }
}

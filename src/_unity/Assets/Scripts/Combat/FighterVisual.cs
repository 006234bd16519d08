/*
 * Drives a combat fighter's visual child object. It forwards mouse input to the parent fighter,
 * scales itself, and advances a dissolve effect. Public entry points run camera pans, zooms,
 * custom cameras, slow motion, shakes, sounds and effects. Most calls resolve the parent's
 * CombatFighter and its current casting on every call, and return early when either is missing.
 * The custom camera, pan and death dissolve each keep state between calls: a flag on the
 * BattleManager, mDidPan, and a per-second dissolve rate that Update reads every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class FighterVisual : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is only valid from then on; Update and SetUniformScaling read it every
    /// frame.
    /// </summary>
    public Transform cachedTransform { get; private set; }
    private System.Collections.Generic.List<Renderer> visualRenderers { get; set; }

    /// <summary>
    /// When true, Update keeps the transform's uniform scale equal to visualScale; when false,
    /// visualScale is ignored.
    /// </summary>
    public bool useVisualScaling = false;
    /// <summary>
    /// Awake overwrites this with the transform's current x scale, so scaling only changes once
    /// something assigns a new value.
    /// </summary>
    public float visualScale = 1;

    /// <summary>
    /// Dissolve units added per second; zero, as set in Awake, means no dissolve is running.
    /// </summary>
    float deathShaderApplyPerSecond { get; set; }
    private Material deathShaderMaterial { get; set; }
    /// <summary>
    /// Fetched lazily by ApplyDeathShader. Update only touches it when the rate is above zero, and
    /// only ApplyDeathShader sets that rate, so it is looked up before it is first used.
    /// </summary>
    private BC.AirshipRenderMaterialsManager materialsManager { get; set; }

    /// <summary>
    /// True between a StartCameraPan that fired a trigger and the next StartCameraPanReturn, so
    /// each pan gets exactly one return trigger.
    /// </summary>
    bool mDidPan = false;
    
    #region Events

    void Awake() 
    {
        cachedTransform = transform;
        deathShaderApplyPerSecond = 0;
        visualScale = this.cachedTransform.localScale.x;
    }

    void OnDestroy() 
    {
        if( deathShaderMaterial != null) 
        {
            // A Material created at runtime is not released when its GameObject is destroyed, so
            // the instance this component holds is destroyed explicitly.
            Destroy(deathShaderMaterial);
        }
    }

    void Update() 
    {
        // Advances dissolve linearly: ApplyDeathShader(2) gives 0.5 per second, so at 60 frames
        // per second about 0.0083 is added each frame and the value rises by 1 over two seconds.
        // No upper clamp is applied here.
        if( deathShaderApplyPerSecond > 0) 
        {
            float dissolve = materialsManager.dissolve;
            materialsManager.SetDissolve( dissolve + (Time.deltaTime * deathShaderApplyPerSecond) );
        }
        if(useVisualScaling)
        {
            // Only the x axis is compared, because SetUniformScaling always writes the same value
            // to all three axes. The float.Epsilon test avoids rewriting the transform every frame
            // once it matches.
            if(Mathf.Abs(visualScale - this.cachedTransform.localScale.x) > float.Epsilon)
            {
                SetUniformScaling(visualScale);
            }
        }
    }

    void OnMouseDown() 
    {
        // Clicks that land on a UI element are not forwarded. Otherwise the event goes to the
        // parent object, which holds the CombatFighter, by message name.
        if( !EventSystem.current.IsPointerOverGameObject() ) 
        {
            gameObject.transform.parent.gameObject.SendMessage("OnMouseDown");
        }
    }

    void OnMouseEnter() 
    {
        if( !EventSystem.current.IsPointerOverGameObject() ) 
        {
            gameObject.transform.parent.gameObject.SendMessage("OnMouseEnter");
        }
    }

    void OnMouseExit() 
    {
        if( !EventSystem.current.IsPointerOverGameObject() ) 
        {
            gameObject.transform.parent.gameObject.SendMessage("OnMouseExit");
        }
    }
    
    #endregion

    #region Internal

    /// <summary>
    /// Looks the component up on the parent each time instead of caching it, so callers that use it
    /// several times repeat the lookup.
    /// </summary>
    CombatFighter GetFighter() 
    {
        return gameObject.transform.parent.gameObject.GetComponent<CombatFighter>();
    }
    
    /// <summary>
    /// Returns the record of the parent fighter's current cast, or null when there is no fighter or
    /// nothing is being cast; the card-effect and sound methods rely on this null to do nothing.
    /// </summary>
    AbilityRecord GetCasting() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            return GetFighter().casting.record;
        }
        return null;
    }
    
    #endregion
    
    #region Interface
    
    public void ApplyDeathShader(float timeSeconds)
    {
        if( materialsManager == null ) 
        {
            materialsManager = GetComponent<BC.AirshipRenderMaterialsManager>();
        }
        
        // A timeSeconds of 0 gives positive infinity in float arithmetic, and a negative value
        // gives a negative rate that Update never applies because it only runs above zero.
        deathShaderApplyPerSecond = (1.0f / timeSeconds);
    }

    public void SetMaterialShader( Shader shader )
    {
        if( shader != null ) 
        {
            this.gameObject.SetMaterialShader(shader);
        }
    }

    public void SetRotateTowardTargetPercent(float percent) 
    {
        // Converts a 0 to 100 percentage to a 0 to 1 fraction, for example 25 becomes 0.25; this
        // method and the next two do not check for a missing fighter.
        GetFighter().rotateTowardTargetPercent = percent / 100.0f;
    }
    
    public void SetRotateTowardApproachPercent(float percent) 
    {
        GetFighter().rotateTowardApproachPercent = percent / 100.0f;
    }
    
    public void SetVelocity(float vel) 
    {
        GetFighter().approachAndReturnVelocity = vel;
    }
    
    public void PlayCombatEffect(string combatEffectName) 
    {
        if( GetFighter() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), combatEffectName );
        }
    }

    public void PlayEffect( GameObject effectPrefab ) 
    {
    }
    
    public void PlayEffectOnTarget( GameObject effectPrefab ) 
    {
    }
    
    public void StartCameraPan() 
    {
        // Pans only once until StartCameraPanReturn, and never while the UI has a fighter
        // selected. A fighter on the LEFT faction pans right, and any other faction pans left.
        if( false == mDidPan && null == CombatUI.Instance.GetSelectedFighter() ) 
        {
            mDidPan = true;
            if( GetFighter().team.faction == Team.Faction.LEFT ) 
            {
                CombatCamera.Instance.SetAnimTrigger("PanRight");
            }
            else 
            {
                CombatCamera.Instance.SetAnimTrigger("PanLeft");
            }
        }
    }
    
    public void StartCameraPanReturn() 
    {
        // Fires PanReturn only if a pan actually happened, so an unmatched return call does
        // nothing.
        if( mDidPan ) 
        {
            CombatCamera.Instance.SetAnimTrigger("PanReturn");
            mDidPan = false;
        }
    }
    
    public void StartCameraZoom() 
    {
        // Like the pan, zooming is skipped while a fighter is selected in the UI. Zoom and return
        // carry no flag, so a return call can fire without an earlier zoom.
        if( null == CombatUI.Instance.GetSelectedFighter() ) 
        {
            CombatCamera.Instance.SetAnimTrigger("ZoomOut");
        }
    }
    
    public void StartCameraZoomReturn()
    {
        if( null == CombatUI.Instance.GetSelectedFighter() ) 
        {
            CombatCamera.Instance.SetAnimTrigger("ZoomReturn");
        }
    }

    public void FadeLimitBreakBackgroundIn() 
    {
        CombatCamera.Instance.FadeBackgroundIn(0.5f);
    }

    private void SetCombatEnvironmentActive(bool active) 
    {
        CombatCamera.Instance.SetCombatEnvironmentActive(active);
    }

    public void StartCustomCamera(int hideMode)  
    {
        // The flag is set here, not in StartSpecificCustomCamera; StopCustomCamera clears it along
        // with undoing each step below.
        BattleManager.Instance.usingCustomCamera = true;
        
        StartSpecificCustomCamera("Node_Camera");
        
        HideFighters(hideMode);
    }

    public void StartSpecificCustomCamera(string cameraNodeName) 
    {
        // Searches this object's children for the named camera node. If none is found, only a log
        // line is written, but the environment, UI, background and renderers are still switched
        // below.
        GameObject cameraNode = gameObject.FindChildByName(cameraNodeName, true);
        if (cameraNode) 
        {
            CombatCamera.Instance.SetOverrideCamera(cameraNode.transform);
        } 
        else 
        {
            Debug.Log("Couldn't find " + cameraNodeName);
        }

        SetCombatEnvironmentActive(false);
        CombatUI.Instance.SetVisible(false);
        CombatCamera.Instance.FadeBackgroundIn(0.5f);
        // Hides the objects tagged Ground Blocker and Shadow Plane while the custom camera is
        // active; StopCustomCamera turns the same two back on.
        GameObject.FindGameObjectWithTag("Ground Blocker").SetRendererEnabled(false);
        GameObject.FindGameObjectWithTag("Shadow Plane").SetRendererEnabled(false);

    }

    public void HideFighters(int hideMode)
    {
        // hideMode picks who stays visible. 0 keeps this fighter and its target. 1 hides this
        // fighter's teammates but keeps this fighter and the other team. 2 keeps only this
        // fighter. 3 keeps this fighter's whole team. Any other value changes no visibility.
        List<CombatFighter> fighters = BattleManager.Instance.GetFighters();
        foreach (CombatFighter fighter in fighters) 
        {
            if (hideMode == 0) 
            {
                if (fighter != GetFighter() && fighter != GetFighter().target) 
                {
                    fighter.ShowVisual(false);
                } 
                else 
                {
                    fighter.ShowVisual(true);
                }
            } else if (hideMode == 1) 
            {
                // Hack -- it *should* be an == check, not a reference check
                if (fighter != GetFighter() && (object)fighter.team == (object)GetFighter().team) 
                {
                    fighter.ShowVisual(false);
                } 
                else 
                {
                    fighter.ShowVisual(true);
                }
            } else if (hideMode == 2) 
            {
                if (fighter != GetFighter()) 
                {
                    fighter.ShowVisual(false);
                } 
                else 
                {
                    fighter.ShowVisual(true);
                }
            } else if (hideMode == 3) 
            {
                // Hack -- it *should* be an == check, not a reference check
                if ((object)fighter.team != (object)GetFighter().team) 
                {
                    fighter.ShowVisual(false);
                } 
                else 
                {
                    fighter.ShowVisual(true);
                }
            }
        }
    }
    
    public void UnhideAllFighters() 
    {
        // Used by StopCustomCamera to undo any HideFighters mode, since every fighter is simply
        // shown again.
        List<CombatFighter> fighters = BattleManager.Instance.GetFighters();
        foreach (CombatFighter fighter in fighters) 
        {
            fighter.ShowVisual(true);
        }
    }
    
    public void StopCustomCamera() 
    {
        // Undoes StartSpecificCustomCamera step by step: null clears the override camera, then
        // fighters, environment, UI, background and the two tagged renderers come back before the
        // flag is cleared.
        CombatCamera.Instance.SetOverrideCamera(null);    
        UnhideAllFighters();
        SetCombatEnvironmentActive(true);
        CombatUI.Instance.SetVisible(true);
        CombatCamera.Instance.FadeBackgroundOut(0.5f);
        GameObject.FindGameObjectWithTag("Ground Blocker").SetRendererEnabled(true);
        GameObject.FindGameObjectWithTag("Shadow Plane").SetRendererEnabled(true);

        BattleManager.Instance.usingCustomCamera = false;
    }

    public void CameraSlomo() 
    {
        // Each slow-motion variant runs as a coroutine, so it returns at once and the restore
        // happens later; calls are not guarded against one another.
        StartCoroutine(CameraSlomoSequence());
    }

    public void CameraSlomoLong() 
    {
        StartCoroutine(CameraSlomoSequenceLong());
    }

    public void CameraSlomoMedium() 
    {
        StartCoroutine(CameraSlomoSequenceMedium());
    }


    IEnumerator CameraSlomoSequence() 
    {
        // Drops the time scale, holds it for 0.6 seconds, then lerps back toward 1. The long and
        // medium variants hold for 2.0 and 1.2 seconds.
        Slomo.Instance.LerpTimeScale(0.05f, 0.05f);
        yield return new WaitForRealSeconds(0.6f);
        Slomo.Instance.LerpTimeScale(0.01f, 1.0f);
    }
    
    IEnumerator CameraSlomoSequenceLong() 
    {
        Slomo.Instance.LerpTimeScale(0.01f, 0.01f);
        yield return new WaitForRealSeconds(2.0f);
        Slomo.Instance.LerpTimeScale(0.01f, 1.0f);
    }

    IEnumerator CameraSlomoSequenceMedium() 
    {
        Slomo.Instance.LerpTimeScale(0.01f, 0.01f);
        yield return new WaitForRealSeconds(1.2f);
        Slomo.Instance.LerpTimeScale(0.01f, 1.0f);
    }


    public void StopEmitters(string objectName )
    {
        // The named object is searched for among all descendants. If it is absent, nothing
        // happens.
        GameObject go = gameObject.FindChildByName( objectName, true );
        if( go != null ) 
        {
            ParticleSystem[] emitters = go.GetComponentsInChildren<ParticleSystem>();
            if( emitters != null ) 
            {
                foreach( ParticleSystem emitter in emitters ) 
                {
                    // EmissionModule is a struct view onto the particle system, so setting enabled
                    // on this local copy still changes the emitter. Particles already alive keep
                    // playing out; only new emission stops.
                    ParticleSystem.EmissionModule emission = emitter.emission;
                    emission.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Sets one value on all three axes. Update calls it when useVisualScaling is on and
    /// visualScale has changed.
    /// </summary>
    public void SetUniformScaling( float scale = 1 ) 
    {
        this.cachedTransform.localScale = new Vector3( scale, scale, scale );
    }

    public void StartCharacterLerp14Frames() 
    {
        if( GetFighter() != null ) 
        {
            // Starts the parent fighter's approach with a fixed argument. The one-frame variant
            // below passes 0.001 instead.
            GetFighter().ForceStartApproach(0.46666666f);
        }
    }
    
    public void StartCharacterLerp1Frames() 
    {
        if( GetFighter() != null ) 
        {
            GetFighter().ForceStartApproach(0.001f);
        }
    }
    
    public void PlayAbilityWwiseEvent01() 
    {
        // Posts the cast ability's first sound event on this object through AkSoundEngine. It is
        // skipped when nothing is being cast or the event name is Blank. The 02 to 04 variants
        // differ only in which event field they read.
        if( GetCasting() != null && false == GetCasting().wwiseEvent01.Blank() ) 
        {
            AkSoundEngine.PostEvent(GetCasting().wwiseEvent01, gameObject);
        }
    }

    public void PlayAbilityWwiseEvent02() 
    {
        if( GetCasting() != null && false == GetCasting().wwiseEvent02.Blank() ) 
        {
            AkSoundEngine.PostEvent(GetCasting().wwiseEvent02, gameObject);
        }
    }

    public void PlayAbilityWwiseEvent03() 
    {
        if( GetCasting() != null && false == GetCasting().wwiseEvent03.Blank() ) 
        {
            AkSoundEngine.PostEvent(GetCasting().wwiseEvent03, gameObject);
        }
    }
    
    public void PlayAbilityWwiseEvent04() 
    {
        if( GetCasting() != null && false == GetCasting().wwiseEvent04.Blank() ) 
        {
            AkSoundEngine.PostEvent(GetCasting().wwiseEvent04, gameObject);
        }
    }
    
    public void PlayCardEffectAtNode( string nodeName ) 
    {
        if( GetCasting() != null ) 
        {
            // Plays the cast ability's main card effect on the parent fighter with null and false
            // as the extra arguments. nodeName is not used in choosing what plays.
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect, null, false);
        }
    }
    
    public void PlayCardEffect() 
    {
        if( GetCasting() != null ) 
        {
            // Same call as the numbered variants below, each of which reads the matching
            // cardEffect field and does nothing when no cast is active.
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect, null, false);
        }
    }

    public void PlayCardEffect02() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect02, null, false);
        }
    }
    
    public void PlayCardEffect03() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect03, null, false);
        }
    }
    
    public void PlayCardEffect04() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect04, null, false);
        }
    }
    
    public void PlayCardEffect05() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect05, null, false);
        }
    }
    
    public void PlayCardEffect06() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect06, null, false);
        }
    }
    
    public void PlayCardEffect07() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect07, null, false);
        }
    }
    
    public void PlayCardEffect08() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect08, null, false);
        }
    }
    
    public void PlayCardEffect09() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect09, null, false);
        }
    }
    
    public void PlayCardEffect10() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect10, null, false);
        }
    }
    
    public void PlayCardEffect11() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect11, null, false);
        }
    }
    
    public void PlayCardEffect12() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect12, null, false);
        }
    }
    
    public void PlayCardDashEffect() 
    {
        if( GetCasting() != null ) 
        {
            // Plays the cast ability's dash effect using the same argument pattern as the card
            // effects.
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().dashEffect, null, false);
        }
    }
    
    public void LimitBannerActivate() 
    {
        // The banner is found by name across the whole scene. Its image is only swapped and
        // animated when the fighter's record has a banner asset.
        GameObject banner = GameObject.Find("CombatBanner");
        if (this.GetFighter()) 
        {
            FighterRecord fr = this.GetFighter().record;
            if (fr.banner != null) 
            {
                GameObject image = banner.gameObject.FindChildByName("CharacterImage", true);
                UnityEngine.UI.Image img = image.GetComponent<UnityEngine.UI.Image>();
                // The banner asset is cast to Sprite before assignment, so it must hold a Sprite
                // for the image to update.
                img.sprite = (Sprite)fr.banner;
                Animator animator = banner.GetComponent<Animator>();
                animator.SetTrigger("LimitActivate");
            }
        }
    }

    public void CallAnimationControllerTriggerInAllies(string trigger)
    {
        
        CombatFighter fighter = this.GetFighter();
        if (fighter != null) 
        {
            
            // Walks this fighter's own team and skips this fighter itself. A teammate only gets
            // the trigger if its Animator passes the HasParameter check for that name.
            foreach (CombatFighter f in fighter.team.fighters) 
            {
                if (f != fighter) 
                {
                    Animator anim = f.visual.GetComponent<Animator>();
                    if (anim != null && anim.HasParameter(trigger)) 
                    {
                        anim.SetTrigger(trigger);
                    }
                }
            }
        }
        
    }
    
    public void SetTargetRandom() 
    {
    }

    public void SetTargetAllEnemies() 
    {
    }
    
    public void OnAbilityTrigger01() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            // Passes the numbered trigger to the active cast only when there is both a fighter and
            // a cast, so a call outside a cast does nothing. Trigger and target-selection variants
            // below follow the same pattern.
            GetFighter().casting.OnAbilityTrigger01();
        }
    }
    
    public void OnAbilityTrigger02() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger02();
        }
    }
    
    public void OnAbilityTrigger03() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger03();
        }
    }
    
    public void OnAbilityTrigger04() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger04();
        }
    }
    
    public void OnAbilityTrigger05() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger05();
        }
    }
    
    public void OnAbilityTrigger06() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger06();
        }
    }
    
    public void OnAbilityTrigger07() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger07();
        }
    }
    
    public void OnAbilityTrigger08() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger08();
        }
    }
    
    public void OnAbilityTrigger09() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger09();
        }
    }
    
    public void OnAbilityTrigger10() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger10();
        }
    }
    
    public void OnAbilityTrigger11() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger11();
        }
    }
    
    public void OnAbilityTrigger12() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnAbilityTrigger12();
        }
    }
    
    public void OnSelectTarget01() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnSelectTarget01();
        }
    }
    
    public void OnSelectTarget02() 
    {
        if( GetFighter() != null && GetFighter().casting != null ) 
        {
            GetFighter().casting.OnSelectTarget02();
        }
    }

    public void MediumCameraShake() 
    {
        // Light, medium and heavy shakes differ only in the first two arguments, 0.15/0.1,
        // 0.30/0.2 and 0.50/0.5, and share 1.0 as the third.
        CombatCamera.Instance.Shake(0.30f, 0.2f, 1.0f);
    }
    
    public void HeavyCameraShake() 
    {
        CombatCamera.Instance.Shake(0.50f, 0.5f, 1.0f);
    }
    
    public void LightCameraShake() 
    {
        CombatCamera.Instance.Shake(0.15f, 0.1f, 1.0f);
    }

    public void FireWWiseEvent(string eventName) 
    {
        // Posts any named sound event on this object with no check of the name or of a current
        // cast, unlike the PlayAbilityWwiseEvent methods.
        AkSoundEngine.PostEvent(eventName, gameObject);
    }

    public void PlaySwordHitSound()
    {
    }

    public void PlayGotHitSound()
    {
        // Plays the fighter record's impact effect; this method and PlayGotHitSound02 do not check
        // for a missing fighter.
        CombatEffectRecord.PlayCombatEffect( GetFighter(), GetFighter().record.impactEffectName );
    }

    public void PlayGotHitSound02()
    {
        CombatEffectRecord.PlayCombatEffect( GetFighter(), GetFighter().record.impactEffectName );
    }

    public void PlayDeathSound()
    {
    }

    public void PlayShoutSound()
    {
    }    

    public void PlayWhooshSound()
    {
    }

    public void PlayWhooshSound02()
    {
    }

    public void PlayWhooshSound03()
    {
    }

    public void PlayStepSound()
    {
    }

    public void SlamSound()
    {
    }

    public void DashSound()
    {
    }

    public void GruntSound01()
    {
    }

    public void GruntSound02()
    {
    }

    public void SwordFleshSound01()
    {
    }

    public void SwordFleshSound02()
    {
    }

    public void VocJumpSound()
    {
    }

    public void SwordFallSound()
    {
    }

    public void SwordRingSound()
    {
    }

    public void SwordRingSound02()
    {
    }

    public void BodyFallSound()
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
        
    public void MetalDragSound01()
    {
    }
        
    public void MetalFloorStrikeSound01()
    {
    }
        
    public void SwordSweetenerSound01()
    {
    }
        
    public void WhooshEnergyInSound01()
    {
    }
        
    public void BigErrorSound01()
    {
    }
        
    public void ArrowShootSound01()
    {
    }
        
    public void BowLimitSound01()
    {
    }
        
    public void CannonBuildUpSound01()
    {
    }
        
    public void CannonFireSound01()
    {
    }
        
    public void CannonFireSound02()
    {
    }
        
    public void CannonSpinSound01()
    {
    }
        
    public void CannonSpinSound02()
    {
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
        
    public void ServoSound04()
    {
    }
        
    public void ServoSound05()
    {
    }
        
    public void ServoSound06()
    {
    }
            
    public void ServoClickSound01()
    {
    }

    public void WarGolemWarningSound01()
    {
    }

    public void WarGolemIdleSound01()
    {
    }

    public void PlayCardEffectOnTarget() 
    {
        if( GetCasting() != null ) 
        {
            // Passes the same arguments as PlayCardEffect, so these target-named variants play on
            // the parent fighter just as the numbered PlayCardEffect methods do.
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect, null, false);
        }
    }

    public void PlayCardEffectOnTarget02() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect02, null, false);
        }
    }

    public void PlayCardEffectOnTarget03() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect03, null, false);
        }
    }

    public void PlayCardEffectOnTarget04() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect04, null, false);
        }
    }

    public void PlayCardEffectOnTarget05() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect05, null, false);
        }
    }

    public void PlayCardEffectOnTarget06() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect06, null, false);
        }
    }

    public void PlayCardEffectOnTarget07() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect07, null, false);
        }
    }

    public void PlayCardEffectOnTarget08() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect08, null, false);
        }
    }

    public void PlayCardEffectOnTarget09() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect09, null, false);
        }
    }

    public void PlayCardEffectOnTarget10() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect10, null, false);
        }
    }

    public void PlayCardEffectOnTarget11() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect11, null, false);
        }
    }

    public void PlayCardEffectOnTarget12() 
    {
        if( GetCasting() != null ) 
        {
            CombatEffectRecord.PlayCombatEffect( GetFighter(), GetCasting().cardEffect12, null, false);
        }
    }

    public void LycelotStandardBearerDoYourThing() 
    {
        // Looks for the named banner model among this object's children and fires StartBuff03 on
        // its Animator. No null checks are made on the search or the Animator.
        GameObject banner = gameObject.FindChildByName("Lycelot_Banner_Model", true);
        Animator animator = banner.GetComponent<Animator>();
        animator.SetTrigger("StartBuff03");
    }


    public void CombatBuffAnimTrigger() 
    {
        if (GetFighter() != null) 
        {
            // Forwards to the parent fighter's own buff animation trigger when a fighter exists.
            GetFighter().CallCombatBuffAnimTrigger();
        }
    }
    #endregion
}

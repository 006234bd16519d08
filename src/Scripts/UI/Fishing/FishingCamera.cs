/*
 * Manages the fishing camera's output, post effects and screen shake. Start finds or creates a
 * RenderTextureArea canvas with a RawImage beside the camera, creates a render target sized from
 * global settings, and routes the camera either into it or straight to the screen. FixedUpdate
 * applies any active shake around the camera's base local position and re-syncs each post effect's
 * enabled state with the global disable flags. Shake stores new shake values and broadcasts a
 * cameraShake event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.PostProcessing;
using BC;

public class FishingCamera : MonoBehaviour {

    public static FishingCamera current { get; private set; }

    public Camera mCamera { get; private set; }

    /// <summary>
    /// Recorded on the first access to cachedTransform; every shake offset is applied relative to
    /// it.
    /// </summary>
    Vector3 mBasePosition = new Vector3();
    Transform m_cachedTransform;
    /// <summary>
    /// While this is above zero, ApplyShake jitters the camera; it and the amount both decay by
    /// deltaTime times the decrease factor.
    /// </summary>
    float m_shake = 0.0f;
    float m_shakeAmount = 0.7f;
    float m_shakeDecreaseFactor = 1.0f;

    SSAOPro ssao { get; set; }
    UnityStandardAssets.ImageEffects.Bloom bloom { get; set; }
    UnityStandardAssets.ImageEffects.DepthOfField dof { get; set; }
    PostProcessingBehaviour singleStackPostProcess { get; set; }

    public RenderTexture currentRenderTarget { get; private set; }

    RawImage rawImage { get; set; }
    Canvas canvas { get; set; }
    
    public Transform cachedTransform
    {
        get {
            // The first access also captures the base local position, so it must happen before any
            // shake moves the camera.
            if( m_cachedTransform == null )
            {
                m_cachedTransform = transform;
                mBasePosition = m_cachedTransform.localPosition;
            }

            return m_cachedTransform;
        }
    }

    int qualityLevel { get; set; }
    bool forceDisablePostEffects { get; set; }

    void Start() {
        // This first access to cachedTransform records the base position ApplyShake returns to.
        Vector3 camPos = cachedTransform.position;
        mCamera = GetComponent<Camera>();
        ssao = GetComponent<SSAOPro>();
        bloom = GetComponent<UnityStandardAssets.ImageEffects.Bloom>();
        dof = GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>();
        singleStackPostProcess = GetComponent<PostProcessingBehaviour>();
        
        // grab canvas gameObject if put in scene, otherwise create it
        GameObject renderTextureAreaGo = cachedTransform.parent.gameObject.FindChildByName( "RenderTextureArea", true );
        // Searches the camera's parent; a found area supplies both the image and the canvas.
        if( renderTextureAreaGo != null )
        {
            rawImage = renderTextureAreaGo.GetComponentInChildren<RawImage>();
            canvas = renderTextureAreaGo.GetComponentInChildren<Canvas>();
        }

        // Built when no RawImage was found: a screen-space overlay canvas under the camera's
        // parent, with the image hidden until EnableRenderTexture runs.
        if( rawImage == null ) {
            Transform canvasParent = cachedTransform.parent;
            GameObject go = new GameObject( "RenderTextureArea" );
            go.transform.SetParent( canvasParent );

            canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            rawImage = go.AddComponent<RawImage>();
            rawImage.enabled = false; // start disabled
        }

        canvas.sortingOrder = 0;
        
        // start by resizing
        if( Singleton<GlobalVars>.Instance.dungeonCameraRenderHeight > 0 ) {
            // Width is set for 16:9 using integer division: a height of 720 gives 720/9*16 = 1280,
            // while 1000 gives 111*16 = 1776.
            ResizeRenderTarget( ( Singleton<GlobalVars>.Instance.dungeonCameraRenderHeight / 9 ) * 16, Singleton<GlobalVars>.Instance.dungeonCameraRenderHeight );
        }
        else {
            ResizeRenderTarget( 1920, 1080 );
        }

        // enable/disable render to texture, or to screen
        if( Singleton<GlobalVars>.Instance.dungeonCameraRenderToTexture ) {
            EnableRenderTexture();
        }
        else {
            DisableRenderTexture();
        }
        
        // enable/disable post effects, based on global vars
        UpdateQualityLevel();
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so shake decays per physics
    /// step.
    /// </summary>
    void FixedUpdate() {
        ApplyShake();
        UpdateQualityLevel();
    }

    /// <summary>
    /// Polls the global flags every fixed step, logging and toggling a component only when its
    /// state changes.
    /// </summary>
    void UpdateQualityLevel() {
        qualityLevel = QualitySettings.GetQualityLevel();

        forceDisablePostEffects = Singleton<GlobalVars>.Instance.forceDisablePostEffects;

        // The master flag overrides the per-effect flags for SSAO, bloom and DOF. The single-stack
        // processor ignores it and is optional here, being null-checked.
        bool ssaoState = !forceDisablePostEffects && !Singleton<GlobalVars>.Instance.forceDisableSSAO;
        if( ssaoState != ssao.enabled ) {
            Debug.Log( "SSAO: " + ssaoState );
            ssao.enabled = ssaoState;
        }

        bool bloomState = !forceDisablePostEffects && !Singleton<GlobalVars>.Instance.forceDisableBloom;
        if( bloomState != bloom.enabled ) {
            Debug.Log( "Bloom: " + bloomState );
            bloom.enabled = bloomState;
        }
        
        bool dofState = !forceDisablePostEffects && !Singleton<GlobalVars>.Instance.forceDisableDOF;
        if( dofState != dof.enabled ) {
            Debug.Log( "DOF: " + dofState );
            dof.enabled = dofState;
        }

        bool singleStackState = !Singleton<GlobalVars>.Instance.forceDisableSingleStackPostProcessing;
        if( singleStackPostProcess != null && singleStackState != singleStackPostProcess.enabled ) {
            Debug.Log( "Single stack post process: " + singleStackState );
            singleStackPostProcess.enabled = singleStackState;
        }
    }

    /// <summary>
    /// Replaces any shake in progress rather than adding to it; the event carries only the amount.
    /// </summary>
    public void Shake( float shake, float shakeAmount, float shakeDecreaseFactor )
    {
        m_shake = shake;
        m_shakeAmount = shakeAmount;
        m_shakeDecreaseFactor = shakeDecreaseFactor;

        GenericContainer eventData = new GenericContainer();
        eventData.Set<float>( "shakeAmount", m_shakeAmount );
        Singleton<SimpleEventSystem>.Instance.NotifyEvent( "cameraShake", eventData );
    }

    void ApplyShake()
    {
        Vector3 mPosition = cachedTransform.localPosition;

        if (m_shake > 0)
        {
            // For example, a shake of 0.5 with amount 0.7 and factor 1 lasts 0.5 seconds, while
            // the amount shrinks to 0.2.
            m_shake -= Time.deltaTime * m_shakeDecreaseFactor;
            m_shakeAmount -= Time.deltaTime * m_shakeDecreaseFactor;

            // When either value runs out, both reset to zero, so this last step offsets by zero
            // and the camera lands back on its base position.
            if( m_shakeAmount <= 0 || m_shake <= 0 ) {
                m_shakeAmount = 0;
                m_shake = 0;
            }

            mPosition = mBasePosition + UnityEngine.Random.insideUnitSphere * m_shakeAmount;
        }

        // Written every step, so the camera holds its current local position when no shake is
        // active.
        cachedTransform.localPosition = mPosition;
    }

    public void ResizeRenderTarget( int width, int height )
    {
        // Releases the previous texture before replacing it. The camera and image keep whatever
        // was last assigned until EnableRenderTexture runs again.
        if( currentRenderTarget != null )
        {
            currentRenderTarget.Release();
        }

        // Allocated with a 16-bit depth buffer.
        currentRenderTarget = new RenderTexture( width, height, 16 );
    }

    void EnableRenderTexture()
    {
        // The sorting order is reset only when the image was previously hidden.
        if( !rawImage.enabled ) {
            rawImage.enabled = true;
            canvas.sortingOrder = 0;
        }

        rawImage.texture = currentRenderTarget;
        mCamera.targetTexture = currentRenderTarget;
    }

    void DisableRenderTexture()
    {
        // A null target texture sends the camera's output back to the screen.
        mCamera.targetTexture = null;
        rawImage.enabled = false;
    }
}

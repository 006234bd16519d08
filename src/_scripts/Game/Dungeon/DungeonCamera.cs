/*
 * Drives the dungeon camera and its child NoDepthCamera. Each LateUpdate picks a follow mode from
 * the static trackingState (follow the player, move to a target and hold, follow a player offset,
 * or return), eases the static offsetPos toward that goal through UpdateOffset, then adds shake
 * and localOffset. Start finds or builds two screen-overlay RawImage areas so that, when
 * GlobalVars asks for it, both cameras render into textures shown on those canvases, and
 * OnPostRender re-applies that choice each frame. Tracking state, stiffness and offset are static
 * and so are shared by every instance, while current points at the last instance enabled or
 * updated.
 */
using System.Collections;
using BC;
using UnityEngine;
using PostProcessing = UnityEngine.PostProcessing;
using UnityStandardAssets.ImageEffects;
using VolumetricFogAndMist;
using UnityEngine.UI;

public class DungeonCamera : MonoBehaviour
{
	/// <summary>
	/// Recreates the full-screen texture that OnDisable released, but only after Start has found
	/// fullRawImage; on the first enable it is still null and Start builds it instead.
	/// </summary>
	void OnEnable() {
		current = this;

		if (camera != null) {
			camera.enabled = true;
		}
		if (noDepthCamera != null) {
			noDepthCamera.enabled = true;
		}

		if (currentFullRenderTarget == null && fullRawImage != null) {
			currentFullRenderTarget = new RenderTexture(Screen.width, Screen.height, 4);
			fullRawImage.texture = currentFullRenderTarget;
		}
	}

	void OnDisable() {
		if (camera != null) {
			camera.enabled = false;
		}
		if (noDepthCamera != null) {
			noDepthCamera.enabled = false;
		}

		if (currentFullRenderTarget != null) {
			currentFullRenderTarget.Release();
			currentFullRenderTarget = null;
		}

		if (current == this) {
			current = null;
		}
	}

	void Awake() {
		// trackingState is static, so a new camera discards any target or offset left by an
		// earlier one.
		qualityLevel = -1;
		forceDisablePostEffects = false;
		trackingState = ECameraTargetState.None;
		holdSnapCamera = false;
	}
	
	/// <summary>
	/// Runs as a coroutine so opaque fog rendering can be restored one frame after setup.
	/// </summary>
	private IEnumerator Start() {
		// The first read of cachedTransform also records mBasePosition, the rest position that
		// every tracked position is added to.
		Vector3 pos = cachedTransform.position;
		mCamera = GetComponent<Camera>();

		GameObject noDepthCameraObj = gameObject.FindChildByName("NoDepthCamera", true);
		if (noDepthCameraObj != null) {
			noDepthCamera = noDepthCameraObj.GetComponent<Camera>();
		}

		fog = GetComponent<VolumetricFog>();
		ssao = GetComponent<SSAOPro>();
		bloom = GetComponent<Bloom>();
		dof = GetComponent<DepthOfField>();
		singleStackPostProcess = GetComponent<PostProcessing.PostProcessingBehaviour>();

		// Opaque fog is switched off during setup and switched back on after the yield at the end.
		bool setFogOpaque = false;
		if (fog != null && fog.renderOpaque) {
			fog.renderOpaque = false;
			setFogOpaque = true;
		}
		
		AcquirePlayerTransform();

		// Hide Model Viewer Objects
		SetLayerVisible("ModelViewer", false);
		
		UpdateQualityLevel();

		// cachedTransform.parent must not be null; the render areas are looked up and created as
		// its children.
		GameObject go = cachedTransform.parent.gameObject.FindChildByName("RenderTextureArea", true);
		if (go != null) {
			rawImage = go.GetComponentInChildren<RawImage>();
			canvas = go.GetComponentInChildren<Canvas>();
		}
		// With no existing area, a new overlay canvas is made whose image stays hidden until
		// EnableRenderTexture shows it.
		if (rawImage == null) {
			Transform parentTransform = cachedTransform.parent;
			GameObject rawImageObject = new GameObject("RenderTextureArea");
			rawImageObject.transform.SetParent(parentTransform);

			canvas = rawImageObject.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			
			rawImage = rawImageObject.AddComponent<RawImage>();
			rawImage.enabled = false;
		}

		go = cachedTransform.parent.gameObject.FindChildByName("FullRenderTextureArea", true);
		if (go != null) {
			fullRawImage = go.GetComponentInChildren<RawImage>();
			fullCanvas = go.GetComponentInChildren<Canvas>();
		}
		if (fullRawImage == null) {
			Transform parentTransform = cachedTransform.parent;
			GameObject fullRawImageObject = new GameObject("FullRenderTextureArea");
			fullRawImageObject.transform.SetParent(parentTransform);

			fullCanvas = fullRawImageObject.AddComponent<Canvas>();
			fullCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
			
			fullRawImage = fullRawImageObject.AddComponent<RawImage>();
			fullRawImage.enabled = false;

			if (currentFullRenderTarget == null) {
				currentFullRenderTarget = new RenderTexture(Screen.width, Screen.height, 4);
			}
			fullRawImage.texture = currentFullRenderTarget;
		}

		// The full-screen image draws above the scaled one.
		canvas.sortingOrder = 0;
		fullCanvas.sortingOrder = 1;

		if (GlobalVars.Instance.dungeonCameraRenderHeight > 0) {
			// Width is derived for 16:9 with integer division first; e.g. height 720 gives
			// 720/9*16 = 1280, while 1000 gives 111*16 = 1776.
			ResizeRenderTarget(GlobalVars.Instance.dungeonCameraRenderHeight / 9 * 16, GlobalVars.Instance.dungeonCameraRenderHeight);
		} else {
			ResizeRenderTarget(m_renderWidth, m_renderHeight);
		}

		if (GlobalVars.Instance.dungeonCameraRenderToTexture) {
			EnableRenderTexture();
		} else {
			DisableRenderTexture();
		}

		yield return null;

		
		if (setFogOpaque) {
			fog.renderOpaque = true;
		}
	}
	
	
	private void OnDestroy() {
		if (currentRenderTarget != null) {
			currentRenderTarget.Release();
			currentRenderTarget = null;
		}
		if (currentFullRenderTarget != null) {
			currentFullRenderTarget.Release();
			currentFullRenderTarget = null;
		}
	}

	/// <summary>
	/// Checks the GlobalVars flag after every render, so a change takes effect from the next frame;
	/// disabling only runs while a target texture is still bound.
	/// </summary>
	void OnPostRender() {
		if (GlobalVars.Instance.dungeonCameraRenderToTexture) {
			EnableRenderTexture();
		} else if (camera != null && camera.targetTexture != null) {
			DisableRenderTexture();
		}
	}

	private void EnableRenderTexture() {
		// Does nothing until Start has set up both images.
		if (rawImage == null || fullRawImage == null) {
			return;
		}
		if (rawImage.enabled == false) {
			rawImage.enabled = true;
			canvas.sortingOrder = 0;
		}
		if (fullRawImage.enabled == false) {
			fullRawImage.enabled = true;
			fullCanvas.sortingOrder = 1;
		}
		// The main camera renders at the ResizeRenderTarget size into rawImage, while
		// noDepthCamera renders at screen size into fullRawImage over a transparent clear, so the
		// lower image shows through.
		rawImage.texture = currentRenderTarget;
		camera.targetTexture = currentRenderTarget;
		
		fullRawImage.texture = currentFullRenderTarget;
		noDepthCamera.targetTexture = currentFullRenderTarget;
		noDepthCamera.clearFlags = CameraClearFlags.SolidColor;
		noDepthCamera.backgroundColor = Color.clear;
	}
	
	private void DisableRenderTexture() {
		noDepthCamera.targetTexture = null;
		camera.targetTexture = null;
		rawImage.enabled = false;
		fullRawImage.enabled = false;
		// Clearing only depth lets noDepthCamera draw straight over the main camera's output on
		// screen.
		noDepthCamera.clearFlags = CameraClearFlags.Depth;
	}

	void LateUpdate() {
		current = this;
		// Keeps the overlay camera switched on or off together with the main camera.
		noDepthCamera.enabled = mCamera.enabled;

		// While the big book or pause menu is open, tracking, shake, quality checks and the snap
		// timer are all frozen.
		if ((UIBehaviourSingleton<BigBookUI>.Exists && UIBehaviourSingleton<BigBookUI>.Instance.isOpen) ||
			(UIBehaviourSingleton<PauseMenu>.Exists && UIBehaviourSingleton<PauseMenu>.Instance.IsShown())) {
			return;
		}
		
		// A free camera skips tracking but still gets shake and localOffset.
		if (!GlobalVars.Instance.freeCamera)
		{
			if (trackingState == ECameraTargetState.Offset || trackingState == ECameraTargetState.Resetting) {
				TrackOffset();
			}
			else if (trackingState != ECameraTargetState.None) {
				TrackTarget();
			}
			else {
				TrackPlayer();
			}
		}
		
		ApplyShake();
		UpdateQualityLevel();
		
		if (m_snapCameraTimeSeconds > 0)
			m_snapCameraTimeSeconds -= Time.deltaTime;
	}


	/// <summary>
	/// Replaces both textures; the new ones are bound to images and cameras only by the next
	/// EnableRenderTexture.
	/// </summary>
	public void ResizeRenderTarget(int width, int height) {
		if (currentRenderTarget != null) {
			currentRenderTarget.Release();
		}
		currentRenderTarget = new RenderTexture(width, height, 16);

		if (currentFullRenderTarget != null) {
			currentFullRenderTarget.Release();
		}
		currentFullRenderTarget = new RenderTexture(Screen.width, Screen.height, 4);
	}

	/// <summary>
	/// Static, so every instance's UpdateOffset jumps straight to its goal until that time passes.
	/// </summary>
	public static void SnapAllCamerasInstantly(float durationSeconds = 0.1f) {
		s_snapAllCamerasUntilTime = Time.time + durationSeconds;
	}
	
	public void SnapCameraOnce() {
		snapCameraStiffness = stiffness;
		// Lasts just long enough for snapCameraStiffness, starting at stiffness and growing by
		// deltaTime per update, to reach 1; e.g. stiffness 0.2 gives 0.801 s.
		m_snapCameraTimeSeconds = 1 - stiffness + 0.001f;
	}
	
	public void SnapCameraHoldStart() {
		snapCameraStiffness = stiffness;
		holdSnapCamera = true;
	}
	
	/// <summary>
	/// Also restores the default player stiffness, dropping any stiffness set by TargetTransform or
	/// TrackOffset.
	/// </summary>
	public void SnapCameraHoldStop() {
		holdSnapCamera = false;
		stiffness = GlobalVars.Instance.dungeonPlayerCameraStiffness;
	}
	
	/// <summary>
	/// An unknown layer name gives a mask of 0 and is ignored.
	/// </summary>
	public void SetLayerVisible(string layerName, bool visible) {
		var mask = LayerMask.GetMask(layerName);
		if (mask != 0)
		{
			if (visible)
				mCamera.cullingMask |= mask;
			else
				mCamera.cullingMask &= ~mask;
		}
	}
	
	/// <summary>
	/// Runs every frame; an effect is toggled, and logged, only when its wanted state differs from
	/// its current one. Fog and single-stack post processing ignore forceDisablePostEffects.
	/// </summary>
	private void UpdateQualityLevel() {
		qualityLevel = QualitySettings.GetQualityLevel();
		forceDisablePostEffects = GlobalVars.Instance.forceDisablePostEffects;

		bool ssaoEnabled = !forceDisablePostEffects && !GlobalVars.Instance.forceDisableSSAO;
		if (ssao != null && ssaoEnabled != ssao.enabled) {
			Debug.Log("SSAO: " + ssaoEnabled);
			ssao.enabled = ssaoEnabled;
		}

		bool bloomEnabled = !forceDisablePostEffects && !GlobalVars.Instance.forceDisableBloom;
		if (bloom != null && bloomEnabled != bloom.enabled) {
			Debug.Log("Bloom: " + bloomEnabled);
			bloom.enabled = bloomEnabled;
		}

		bool dofEnabled = !forceDisablePostEffects && !GlobalVars.Instance.forceDisableDOF;
		if (dof != null && dofEnabled != dof.enabled) {
			Debug.Log("DOF: " + dofEnabled);
			dof.enabled = dofEnabled;
		}

		bool singleStackPostProcessEnabled = !GlobalVars.Instance.forceDisableSingleStackPostProcessing;
		if (singleStackPostProcess != null && singleStackPostProcessEnabled != singleStackPostProcess.enabled) {
			Debug.Log("Single stack post process: " + singleStackPostProcessEnabled);
			singleStackPostProcess.enabled = singleStackPostProcessEnabled;
		}

		bool fogEnabled = !GlobalVars.Instance.forceVolumetricFogDisabled;
		if (fog != null && fogEnabled != fog.enabled) {
			Debug.Log("Fog: " + fogEnabled);
			fog.enabled = fogEnabled;
		}
	}
	
	/// <summary>
	/// Replaces any running shake rather than adding to it, then broadcasts cameraShake with the
	/// amount.
	/// </summary>
	public void Shake(float shake, float shakeAmount, float shakeDecreaseFactor) {
		m_shake = shake;
		m_shakeAmount = shakeAmount;
		m_shakeDecreaseFactor = shakeDecreaseFactor;

		GenericContainer param = new GenericContainer();
		param.Set<float>("shakeAmount", m_shakeAmount);
		SimpleEventSystem.Instance.NotifyEvent("cameraShake", param);
	}
	
	/// <summary>
	/// Both values fall by shakeDecreaseFactor per second and are cleared together once either
	/// reaches zero; e.g. shake 0.3 with factor 1 jitters for 0.3 s. The offsets go onto
	/// localPosition after tracking has set this frame's position.
	/// </summary>
	private void ApplyShake() {
		Vector3 t = cachedTransform.localPosition;
		if (m_shake > 0)
		{
			m_shake -= Time.deltaTime * m_shakeDecreaseFactor;
			m_shakeAmount -= Time.deltaTime * m_shakeDecreaseFactor;
			if (m_shakeAmount <= 0 || m_shake <= 0)
			{
				m_shakeAmount = 0;
				m_shake = 0;
			}
			
			t += Random.insideUnitSphere * m_shakeAmount;
		}
		t += localOffset;
		
		cachedTransform.localPosition = t;
	}
	
	/// <summary>
	/// Sets the shared offset directly, so later tracking eases on from this point.
	/// </summary>
	public void SetCameraLookPos(Vector3 pos) {
		offsetPos = pos;
		cachedTransform.position = mBasePosition + pos;
	}
	
	private void TrackPlayer() {
		if (playerTransform != null)
		{
			stiffness = GlobalVars.Instance.dungeonPlayerCameraStiffness;
			Vector3 dir = playerTransform.position - offsetPos;
			float distSq = dir.sqrMagnitude;
			UpdateOffset(dir, distSq);
			cachedTransform.position = mBasePosition + offsetPos;
		}
	}

	/// <summary>
	/// Tracking eases toward the target until within about 0.707 units (squared 0.5), then snaps
	/// once and holds; Holding counts down, then Returning eases back to the player and sets None
	/// so TrackPlayer takes over. A target that turns null while tracking goes straight to
	/// Returning.
	/// </summary>
	private void TrackTarget() {
		if (trackingState == ECameraTargetState.Holding)
		{
			holdOnTargetTimeSecondsRemaining -= Time.deltaTime;
			if (holdOnTargetTimeSecondsRemaining <= 0)
			{
				trackingState = ECameraTargetState.Returning;
			}
		}
		else if (trackingState == ECameraTargetState.Tracking)
		{
			if (targetTransform != null)
			{
				Vector3 dir = targetTransform.position - offsetPos;
				float distSq = dir.sqrMagnitude;
				if (distSq > 0.5f)
				{
					UpdateOffset(dir, distSq);
				}
				else
				{
					SnapCameraOnce();
					trackingState = ECameraTargetState.Holding;
				}
			}
			else
			{
				trackingState = ECameraTargetState.Returning;
			}
		}
		else if (trackingState == ECameraTargetState.Returning)
		{
			Vector3 dir = playerTransform.position - offsetPos;
			float distSq = dir.sqrMagnitude;
			if (distSq > 0.5f)
			{
				UpdateOffset(dir, distSq);
			}
			else
			{
				SnapCameraOnce();
				trackingState = ECameraTargetState.None;
				// The position is not written on the frame the return finishes.
				return;
			}
		}

		cachedTransform.position = mBasePosition + offsetPos;
	}

	/// <summary>
	/// In Offset state this follows the player plus targetOffset with no end; in Resetting the
	/// offset is zero and the state clears to None once within about 0.316 units.
	/// </summary>
	void TrackOffset() {
		Vector3 pos = playerTransform.position + targetOffset;
		Vector3 dir = pos - offsetPos;
		float distSq = dir.sqrMagnitude;
		if (distSq > 0.1f)
		{
			UpdateOffset(dir, distSq);
		}
		else if (trackingState == ECameraTargetState.Resetting)
		{
			trackingState = ECameraTargetState.None;
		}
		cachedTransform.position = mBasePosition + offsetPos;
	}

	/// <summary>
	/// Moves offsetPos a fraction of the gap along dir. Normally the fraction is stiffness times
	/// deltaTime*60, so stiffness is per 60 fps frame; e.g. 0.1 at 60 fps closes 10% of the gap
	/// each frame. Snapping uses snapCameraStiffness instead.
	/// </summary>
	void UpdateOffset(Vector3 dir, float distSq) {
		dir.Normalize();
		float dist = Mathf.Sqrt(distSq);
		
		bool snapCamera = (m_snapCameraTimeSeconds > 0 || s_snapAllCamerasUntilTime > Time.time || holdSnapCamera);
		
		if (snapCamera)
		{
			// Grows by deltaTime per call, capped at 1, a full jump.
			snapCameraStiffness = Mathf.Min(snapCameraStiffness += Time.deltaTime, 1);
			if (s_snapAllCamerasUntilTime > Time.time) {
				snapCameraStiffness = 1;
			}
		}
		// Gaps of 0.01 or less are closed at once, and larger ones move at least 0.01 per call so
		// the approach cannot stall.
		float dist2 = dist <= 0.01f ? dist : dist * (snapCamera ? snapCameraStiffness : (stiffness * Time.deltaTime * 60));
		if (dist2 < 0.01f && 0.01f <= dist)
			dist2 = 0.01f;

		Vector3 newOffset = dir * dist2;
		offsetPos += newOffset;
	}

	/// <summary>
	/// A null target is ignored and the current state kept.
	/// </summary>
	public void TargetTransform(Transform _targetTransform, float _stiffness, float _timeToHoldOnTargetSeconds) {
		if (_targetTransform != null)
		{
			targetTransform = _targetTransform;
			stiffness = _stiffness;
			holdOnTargetTimeSecondsRemaining = _timeToHoldOnTargetSeconds;
			trackingState = ECameraTargetState.Tracking;
		}
	}

	/// <summary>
	/// Starts Offset mode; the parameterless TrackOffset applies it each frame.
	/// </summary>
	public void TrackOffset(Vector3 _targetOffset, float _stiffness) {
		targetOffset = _targetOffset;
		stiffness = _stiffness;
		trackingState = ECameraTargetState.Offset;
	}

	/// <summary>
	/// Eases back to the player with zero offset, then returns to None.
	/// </summary>
	public void ResetCamera() {
		trackingState = ECameraTargetState.Resetting;
		stiffness = GlobalVars.Instance.dungeonPlayerCameraStiffness;
		targetOffset = Vector3.zero;
	}

	public void AcquirePlayerTransform() {
		GameObject playerInstance = GameObject.FindGameObjectWithTag("Player");
		if (playerInstance != null) {
			playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
		} else {
			playerTransform = null;
		}
	}

	public static DungeonCamera current {
		get; private set;
	}

	private Transform m_cachedTransform = null;
	/// <summary>
	/// The first access also captures mBasePosition, so it holds the position from before tracking
	/// moved the camera.
	/// </summary>
	public Transform cachedTransform
	{
		get
		{
			if (m_cachedTransform == null)
			{
				m_cachedTransform = transform;
				
				mBasePosition = m_cachedTransform.position;
			}
			return m_cachedTransform;
		}
	}

	public RenderTexture currentRenderTarget {
		get; private set;
	}
	
	public RenderTexture currentFullRenderTarget {
		get; private set;
	}
	
	private RawImage rawImage {
		get; set;
	}
	
	private RawImage fullRawImage {
		get; set;
	}
	
	private Canvas canvas {
		get; set;
	}
	
	private Canvas fullCanvas {
		get; set;
	}
	
	private VolumetricFog fog {
		get; set;
	}
	
	private byte currentTargetIdx {
		get; set;
	}
	
	private SSAOPro ssao {
		get; set;
	}

	private Bloom bloom {
		get; set;
	}

	private DepthOfField dof {
		get; set;
	}

	private PostProcessing.PostProcessingBehaviour singleStackPostProcess {
		get; set;
	}

	private static Transform targetTransform {
		get; set;
	}

	private static Vector3 targetOffset {
		get; set;
	}

	public static Vector3 offsetPos {
		get; private set;
	}

	static float stiffness {
		get; set;
	}

	static float holdOnTargetTimeSecondsRemaining {
		get; set;
	}

	public static ECameraTargetState trackingState {
		get; private set;
	}

	private float snapCameraStiffness {
		get; set;
	}

	private int qualityLevel {
		get; set;
	}

	private bool forceDisablePostEffects {
		get; set;
	}

	private bool holdSnapCamera {
		get; set;
	}

	private Camera mCamera {
		get; set;
	}

	public Camera camera { get { return mCamera; } }
	
	public Camera noDepthCamera {
		get; set;
	}

	private float m_shakeAmount = 0.7f;
	private float m_shakeDecreaseFactor = 1f;
	
	private float m_shake;
	private float m_snapCameraTimeSeconds;

	private static float s_snapAllCamerasUntilTime = 0;

	[HideInInspector]
	public Transform playerTransform;
	
	[HideInInspector]
	public Vector3 localOffset;
	
	Vector3 mBasePosition;
	
	/// <summary>
	/// Instance and InstanceNoCreate both just return current and can be null.
	/// </summary>
	public static DungeonCamera Instance {
		get { return current; }
	}
	
	public static DungeonCamera InstanceNoCreate {
		get { return current; }
	}
	
	public static bool Exists {
		get { return current != null; }	
	}

	/// <summary>
	/// Fallback size used when dungeonCameraRenderHeight is not above zero.
	/// </summary>
	[SerializeField]
	private int m_renderWidth = 1920;
	[SerializeField]
	private int m_renderHeight = 1080;
}

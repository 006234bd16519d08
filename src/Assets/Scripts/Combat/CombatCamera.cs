/*
 * Drives the combat camera: Awake records the starting pose, Start forces an orthographic view,
 * and each LateUpdate rebuilds the position from that pose or from an override transform before
 * adding editor pan, the inspector offset and any decaying shake. The most recently enabled
 * instance is published through Instance. Background fades run as coroutines on a MaterialColor
 * alpha. SetOverrideCamera switches this camera and the optional no-depth child camera between
 * orthographic and perspective.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using BC;

public class CombatCamera : MonoBehaviour
{
	public UnityEvent onShake = new UnityEvent();

	public string playIntroTrigger = string.Empty;

	public Vector3 offset = Vector3.zero;
	Vector3 mArrowKeysOffset = Vector3.zero;
	public float minX;
	public float maxX;
	public float minY;
	public float maxY;

	/// <summary>
	/// Remaining shake time; while it is above zero, LateUpdate lowers it and m_shakeAmount by
	/// deltaTime times m_shakeDecreaseFactor.
	/// </summary>
	float m_shake;
	float m_shakeAmount = 0.7f;
	float m_shakeDecreaseFactor = 1f;

	public Vector3 startPosition { get { return mStartPosition; } }
	Vector3 mStartPosition;
	Quaternion mStartRotation;

	Animator mAnimator;

	Transform mCustomCameraTransform;

	Camera mCamera;
	Camera mNoDepthCamera;
	GameObject mBackground;
	MaterialColor mBackgroundColor;
	GameObject mBackgroundEffect;
	GameObject m_combatEnvironment;

	static CombatCamera s_current;

	public static CombatCamera Instance { get { return s_current; } }
	public static bool Exists { get { return Instance != null; } }

	public bool isCustomCamera { get { return mCustomCameraTransform != null; } }

	public Camera camera { get { return mCamera; } }

	public void AmbientSound() { }

	public void CombatMusic() { }

	void Awake()
	{
		if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
		{
			return;
		}

		mStartPosition = transform.position;
		mStartRotation = transform.rotation;

		mAnimator = GetComponent<Animator>();
		// Awake needs a child named Background and a parent holding a CombatEnvironment child; the
		// Background's x scale is forced to 13 on every Awake.
		mBackground = MyExtensionMethods.FindChildByName(gameObject, "Background", true);
		Vector3 bgScale = mBackground.transform.localScale;
		bgScale.x = 13;
		mBackground.transform.localScale = bgScale;

		m_combatEnvironment = MyExtensionMethods.FindChildByName(gameObject.transform.parent.gameObject, "CombatEnvironment", true);
	}

	void OnEnable()
	{
		// Whichever instance was enabled last becomes Instance; OnDisable clears it only if it
		// still points here, so an older camera being disabled can't unset a newer one.
		s_current = this;

		if (!MyExtensionMethods.Blank(playIntroTrigger))
		{
			mAnimator.SetTrigger(playIntroTrigger);
		}
	}

	void OnDisable()
	{
		if (s_current == this)
		{
			s_current = null;
		}
	}

	void Start()
	{
		mCamera = GetComponent<Camera>();
		mCamera.orthographic = true;
		mCamera.transparencySortMode = TransparencySortMode.Orthographic;
		GameObject noDepthCameraObj = MyExtensionMethods.FindChildByName(gameObject, "NoDepthCamera", true);
		if (noDepthCameraObj != null)
		{
			mNoDepthCamera = noDepthCameraObj.GetComponent<Camera>();
		}
		// Disables the camera tagged main when it isn't this one, so the combat camera is the one
		// left rendering.
		if (Camera.main != mCamera)
		{
			Camera.main.enabled = false;
		}

		// enable it temporarily (we can't disable it after start, or it stops alphing in) so that the animation component starts it at 0 opacity
		mBackground.SetActive(true);
		mBackground.SetRendererEnabled(false);

		mBackgroundColor = mBackground.GetComponent<MaterialColor>();
		mBackgroundColor.color.a = 0f;
		mBackgroundEffect = MyExtensionMethods.FindChildByName(gameObject, "Background Effect", true);
		mBackgroundEffect.SetActive(false);

		SetLayerVisible("ModelViewer", false);

		AmbientSound();
		CombatMusic();
	}

	public void Shake(float shake, float shakeAmount, float shakeDecreaseFactor)
	{
		m_shake = shake;
		m_shakeAmount = shakeAmount;
		m_shakeDecreaseFactor = shakeDecreaseFactor;

		// Listeners of combatCameraShake receive only the amount; duration and decay stay local to
		// LateUpdate.
		GenericContainer container = new GenericContainer();
		container.Set<float>("shakeAmount", m_shakeAmount);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatCameraShake", container);
		onShake.Invoke();
	}

	public void SetLayerVisible(string layerName, bool visible)
	{
		// GetMask returns 0 for an unknown layer name, which leaves the culling mask untouched;
		// otherwise the layer's bit is set or cleared.
		int mask = LayerMask.GetMask(layerName);
		if (mask != 0)
		{
			if (visible)
				mCamera.cullingMask |= mask;
			else
				mCamera.cullingMask &= ~mask;
		}
	}

	// Turn all combat stuff on or off, used by scry
	public void SetCombatEnvironmentActive(bool active)
	{
		m_combatEnvironment.SetActive(active);
	}

	public void FadeBackgroundOut(float fadeTime)
	{
		mBackgroundEffect.SetActive(false);
		// Coroutines can't start on an inactive object, so when inactive the end alpha and
		// renderer state are applied at once.
		if (gameObject.activeInHierarchy)
			StartCoroutine(PerformBackgroundFade(1f, 0f, fadeTime));
		else
		{
			Debug.Log("FadeBackgroundOut: we're not active, jumping ahead");
			mBackgroundColor.color.a = 0f;
			mBackground.SetRendererEnabled(false);
		}
	}

	public void FadeBackgroundIn(float fadeTime)
	{
		mBackgroundEffect.SetActive(true);
		if (gameObject.activeInHierarchy)
			StartCoroutine(PerformBackgroundFade(0f, 1f, fadeTime));
		else
		{
			Debug.Log("FadeBackgroundIn: we're not active, jumping ahead");
			mBackgroundColor.color.a = 1f;
			mBackground.SetRendererEnabled(true);
		}
	}

	IEnumerator PerformBackgroundFade(float a1, float a2, float fadeTime)
	{
		// Alpha advances with scaled deltaTime while the remaining time counts down with
		// unscaledDeltaTime; e.g. 0 to 1 over 0.5 s gives 2 per second, which ends near 1 at
		// timeScale 1 and over- or undershoots at other scales until the assignment after the loop
		// sets a2. A fadeTime of zero or less skips the loop entirely.
		float perSecond = (a2 - a1) / fadeTime;
		float alpha = a1;

		while (fadeTime > 0f)
		{
			// A fade-in stops early once an override has made the view perspective, and the
			// background then jumps to full alpha.
			if (a2 == 1f && !mCamera.orthographic)
				break;

			alpha += perSecond * Time.deltaTime;
			mBackgroundColor.color.a = alpha;
			mBackground.SetRendererEnabled(alpha > 0f);
			fadeTime -= Time.unscaledDeltaTime;

			yield return null;
		}
		mBackgroundColor.color.a = a2;
		mBackground.SetRendererEnabled(a2 > 0f);
	}

	public void SetAnimTrigger(string trigger)
	{
		mAnimator.SetTrigger(trigger);
	}

	void LateUpdate()
	{
		// The pose is reset every frame before the offsets are added, so pan, offset and shake
		// never build up from one frame to the next.
		if (mCustomCameraTransform != null)
		{
			transform.position = mCustomCameraTransform.position;
			transform.rotation = mCustomCameraTransform.rotation;
		}
		else
		{
			transform.position = mStartPosition;
			transform.rotation = mStartRotation;
		}

		// editor only: pan with shift held
		if (UnityEngine.Application.isEditor)
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				float yVal = Input.GetAxis("Vertical") * Time.unscaledDeltaTime * 2f;
				float xVal = Input.GetAxis("Horizontal") * Time.unscaledDeltaTime * 2f;

				mArrowKeysOffset.x += xVal;
				mArrowKeysOffset.x = Mathf.Max(minX, mArrowKeysOffset.x);
				mArrowKeysOffset.x = Mathf.Min(maxX, mArrowKeysOffset.x);

				mArrowKeysOffset.y += yVal;
				mArrowKeysOffset.y = Mathf.Max(minY, mArrowKeysOffset.y);
				mArrowKeysOffset.y = Mathf.Min(maxY, mArrowKeysOffset.y);

			}
			else
			{
				mArrowKeysOffset = Vector2.zero;
			}
		}


		Vector3 newLocalPos = transform.localPosition + mArrowKeysOffset;
		if (!Singleton<GlobalVars>.Instance.combatSupressCameraAnimation)
		{
			newLocalPos += offset; //Either we let the animation control the camera or we do not which is why this conditional is here
		}

		// If we're shaking it!
		if (m_shake > 0)
		{
			// Both values fall at the same rate, and the shake ends when either reaches zero; e.g.
			// shake 0.5, amount 0.7 and factor 1 end after 0.5 s with the jitter radius down to
			// about 0.2. The jitter is a random point inside a sphere of that radius.
			m_shake -= Time.deltaTime * m_shakeDecreaseFactor;
			m_shakeAmount -= Time.deltaTime * m_shakeDecreaseFactor;
			if (m_shakeAmount <= 0f || m_shake <= 0f)
			{
				m_shakeAmount = 0f;
				m_shake = 0f;
			}
			newLocalPos += Random.insideUnitSphere * m_shakeAmount;
		}

		transform.localPosition = newLocalPos;
	}

	public void SetOverrideCamera(Transform t)
	{
		// A non-null transform switches to perspective, and LateUpdate then copies that
		// transform's pose every frame; the no-depth camera takes the main camera's field of view
		// so both project the same way.
		if (t != null)
		{
			mCamera.orthographic = false;
			mCamera.transparencySortMode = TransparencySortMode.Perspective;
			if (mNoDepthCamera != null)
			{
				mNoDepthCamera.orthographic = false;
				mNoDepthCamera.transparencySortMode = TransparencySortMode.Perspective;
				mNoDepthCamera.fieldOfView = mCamera.fieldOfView;
			}
		}
		else
		{
			mCamera.orthographic = true;
			mCamera.transparencySortMode = TransparencySortMode.Orthographic;
			if (mNoDepthCamera != null)
			{
				mNoDepthCamera.orthographic = true;
				mNoDepthCamera.transparencySortMode = TransparencySortMode.Orthographic;
			}
			transform.position = mStartPosition;
			transform.rotation = mStartRotation;
		}
		mCustomCameraTransform = t;
	}
}

/// <summary>
/// A concrete subclass of the generic UnityEvent, which Unity needs before it can serialize the
/// event.
/// </summary>
public class CombatFighterHoverEvent : UnityEvent<CombatFighter>
{
	public CombatFighterHoverEvent() { }
}

/*
 * Renders one prefab model through its own camera into a render texture for UI display, scales it
 * to fit a pixel box, and lets the player spin it. The UpdateModel overloads first clear any
 * previous model. They then either show a prefab at once or store a resource reference and enter
 * the Waiting load state. Update counts down defaultLoadTimeWait while the resource system is
 * idle, requests loads, and calls ShowModel once the reference reports loaded. ShowModel builds
 * the visual under the ModelView child; LateUpdate turns it about Y from axis input or click-drag.
 * OnDisable clears the scene through ClearExistingScene and releases the render texture.
 */
using Rewired;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	/// <summary>
	/// Shows an enemy fighter configured by FighterStats
	/// </summary>
	[ExecuteInEditMode]
	internal class ModelViewer : UIBehaviour
	{
		/// <summary>
		/// Target on-screen size; ShowModel picks the largest scale at which the model's projected
		/// bounds fit within both this width and the height.
		/// </summary>
		[SerializeField] float m_modelHeightInPixels = 100.0f;
		[SerializeField] float m_modelWidthInPixels = 100.0f;
		[SerializeField] Vector3 m_startRotation = Vector3.zero;
		[SerializeField] bool m_clickAndDragToRotate = true;
		/// <summary>
		/// Event posted on the visual just before it is destroyed; an empty string skips the post.
		/// </summary>
		public string m_stopAudioEvent = "stop_combat_fighter_idle";

		[SerializeField] Camera m_camera;
		[SerializeField] GameObject m_debugEditorModel;

		private GameObject visual { get; set; }
		private Transform visualCachedTransform { get; set; }

		private GameObject modelView { get; set; }
		private Player playerInput { get; set; }
		private Vector2 mouseClickHoldPos { get; set; }

		private FighterStats m_stats;

		/// <summary>
		/// When false in play mode, ShowModel negates the X scale, mirroring the model.
		/// </summary>
		private bool m_flipModel;
		private Vector3 m_offset;

		// Used to shrink/expand fighter visual sizes.
		private float m_scale;

		/// <summary>
		/// Kept separately from the transform and written back to it every LateUpdate.
		/// </summary>
		private Quaternion m_currentRotation;
		/// <summary>
		/// Smoothed turn rate in full turns per frame; reset to zero whenever the scene is cleared.
		/// </summary>
		private float m_rotateSpeed;

		private ResourceRef<GameObject> m_resourceRequest;
		/// <summary>
		/// Unscaled seconds to wait before RequestLoads is issued; counted down only while the
		/// resource system is not loading.
		/// </summary>
		protected float m_defaultLoadTimeWait;

		public float defaultLoadTimeWait
		{
			get { return m_defaultLoadTimeWait; }
			set { m_defaultLoadTimeWait = value; }
		}

		private RenderTexture m_texture;
		public Texture texture
		{
			get { return m_texture; }
		}

		private enum LoadState
		{
			None,
			Waiting,
			Pending,
			Complete
		}

		private LoadState loadState { get; set; }

		private float loadWaitTimeLeft { get; set; }
		public bool loadPending
		{
			get { return loadState == LoadState.Waiting || loadState == LoadState.Pending; }
		}

		public bool loadComplete
		{
			get { return m_resourceRequest != null && m_resourceRequest.isLoaded; }
		}

		protected override void Awake()
		{
			base.Awake();

			// Parent under which every shown model is instantiated.
			modelView = gameObject.FindChildByName("ModelView", true);
			m_resourceRequest = null;
		}

		protected override void Start()
		{
			base.Start();

			if (Application.isPlaying)
			{
				playerInput = ReInput.players.GetPlayer(GlobalVars.Instance.currentPlayerId);
			}
		}

		/// <summary>
		/// Only acts in play mode: it releases any held resource reference, posts the stop event,
		/// destroys the visual, and resets rotation speed, stats and load state, so a single model
		/// is held at a time.
		/// </summary>
		protected void ClearExistingScene()
		{
			if (Application.isPlaying)
			{
				if (m_resourceRequest != null)
				{
					m_resourceRequest.Release();
					m_resourceRequest = null;
				}

				if (visual != null)
				{
					if (!string.IsNullOrEmpty(m_stopAudioEvent))
					{
						AkSoundEngine.PostEvent(m_stopAudioEvent, visual);
					}

					Destroy(visual);
					visual = null;
					visualCachedTransform = null;
				}
				m_rotateSpeed = 0.0f;
				m_stats = null;

				loadState = LoadState.None;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			m_camera.enabled = true;
			// A new 1024 by 1024 target on each enable; OnDisable releases it.
			m_texture = new RenderTexture(1024, 1024, 2);
			m_camera.targetTexture = m_texture;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			ClearExistingScene();

			m_camera.enabled = false;
			m_texture.Release();
			m_camera.targetTexture = null;
		}

		// returns a Rect in GUI point space of the bounding box of the supplied Renderer in world space
		public Rect GUIRectWithObject(Renderer renderer)
		{
			Vector3 center = renderer.bounds.center;
			Vector3 extents = renderer.bounds.extents;

			// All eight corners of the world-space box are projected, because after perspective
			// projection any corner may be the extreme one on screen.
			Vector2[] screenPoints = new Vector2[8] {
				WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z)),
				WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z)),
				WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z)),
				WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z)),
				WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z)),
				WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z)),
				WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z)),
				WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z))
			};

			Vector2 min = screenPoints[0];
			Vector2 max = screenPoints[0];
			for (int i = 0; i < screenPoints.Length; i++)
			{
				min = Vector2.Min(min, screenPoints[i]);
				max = Vector2.Max(max, screenPoints[i]);
			}
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}

		public Vector2 WorldToGUIPoint(Vector3 world)
		{
			Vector2 screenPoint = m_camera.WorldToScreenPoint(world);
			// Screen points count Y up from the bottom, while GUI space counts Y down from the
			// top.
			screenPoint.y = Screen.height - screenPoint.y;
			return screenPoint;
		}

		/// <summary>
		/// Returns the smallest rect holding both; for example (0,0,10,10) with (5,5,10,10) gives
		/// (0,0,15,15).
		/// </summary>
		public Rect EncapulateRect(Rect originalRect, Rect encapsulateRect)
		{
			return new Rect()
			{
				x = originalRect.x < encapsulateRect.x ? originalRect.x : encapsulateRect.x,
				y = originalRect.y < encapsulateRect.y ? originalRect.y : encapsulateRect.y,
				width = Mathf.Max(originalRect.xMax, encapsulateRect.xMax) - Mathf.Min(originalRect.x, encapsulateRect.x),
				height = Mathf.Max(originalRect.yMax, encapsulateRect.yMax) - Mathf.Min(originalRect.y, encapsulateRect.y)
			};
		}

		private void ShowModel(GameObject prefab)
		{
			if (prefab != null)
			{
				visual = Instantiate(prefab, modelView.transform.position, Quaternion.identity, modelView.transform);
				visualCachedTransform = visual.transform;

				var dissolveEffect = visual.GetComponent<DissolveEffect>();
				if (dissolveEffect != null)
				{
					dissolveEffect.enabled = false;
				}

				var materialManager = visual.GetComponent<AirshipRenderMaterialsManager>();
				if (materialManager != null)
				{
					materialManager.SetAlpha(1.0f);
					materialManager.SetDissolve(0.0f);
				}

				foreach (var light in visual.GetComponentsInChildren<Light>())
				{
					Destroy(light.gameObject);
				}

				if (m_stats != null)
				{
					m_stats.UpdateFighterVisual(visual);
				}

				// Unit scale before measuring, so the bounds reflect the prefab's own size rather
				// than any earlier scale.
				visualCachedTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				Vector2 origin = WorldToGUIPoint(visualCachedTransform.position);
				// Starts as a zero-size rect at the model's pivot, so the pivot always lies inside
				// the measured area.
				Rect rect = new Rect(origin.x, origin.y, 0.0f, 0.0f);

				foreach (var r in visual.GetComponentsInChildren<SkinnedMeshRenderer>())
				{
					rect = EncapulateRect(rect, GUIRectWithObject(r));
				}

				foreach (var r in visual.GetComponentsInChildren<MeshRenderer>())
				{
					rect = EncapulateRect(rect, GUIRectWithObject(r));
				}

				// Example: with a 100 by 100 target and bounds of 200 by 50 pixels the ratios are
				// 0.5 and 2; the smaller, 0.5, is then multiplied by m_scale.
				float scale = Math.Abs(Math.Min(m_modelWidthInPixels / rect.width, m_modelHeightInPixels / rect.height)) * m_scale;
				if (Application.isPlaying)
				{
					// In play mode Z is always negated; X is negated only when m_flipModel is
					// false.
					visualCachedTransform.localScale = new Vector3(m_flipModel ? scale : -scale, scale, -scale);
				}
				else
				{
					visualCachedTransform.localScale = new Vector3(scale, scale, scale);
				}

				visualCachedTransform.localPosition = m_offset;

				var anim = visual.gameObject.GetComponent<Animator>();
				anim.updateMode = AnimatorUpdateMode.UnscaledTime; // force this for editor stuffs and attack animations
				anim.SetBool("ForceReturnToIdle", true);
				anim.CrossFadeInFixedTime("Idle", 0.0f, 0);
				// Advancing a full second at once leaves the model posed in Idle before its first
				// rendered frame.
				anim.Update(1.0f); // Updates the animator by one full second

				m_currentRotation = Quaternion.Euler(m_startRotation);
				visualCachedTransform.localRotation = m_currentRotation;

				// Move the visual and its children onto this object's layer
				visual.layer = gameObject.layer;
				foreach (GameObject child in visual.GetChildren())
				{
					child.layer = gameObject.layer;
				}
			}
		}

		void Update()
		{
			switch (loadState)
			{
				case LoadState.Waiting:
#pragma warning disable 162
					if (loadPending)
					{
						if (!ResourceSystem.Instance.isLoading)
						{
							// The countdown pauses while the resource system reports it is
							// loading, so only idle time counts.
							loadWaitTimeLeft -= Time.unscaledDeltaTime;
							if (loadWaitTimeLeft <= 0.0f)
							{
								loadWaitTimeLeft = 0.0f;
								loadState = LoadState.Pending;
								ResourceSystem.Instance.RequestLoads();
							}
						}
					}
					else if (loadComplete)
					{
						loadState = LoadState.Pending;
					}
#pragma warning restore 162
					break;
				case LoadState.Pending:
					if (loadComplete)
					{
						loadState = LoadState.Complete;
						// Complete stops further transitions until the next UpdateModel or clear.
						ShowModel(m_resourceRequest.asset);
					}
					break;
			}

			// Debug preview of a model in the editor.
			if (!Application.isPlaying)
			{
				if (m_debugEditorModel != null)
				{
					// Edit-mode preview: shows the assigned model once with default offset, flip
					// and scale, then clears the field so it is not rebuilt every frame.
					ClearExistingScene();
					m_offset = Vector3.zero;
					m_flipModel = false;
					m_scale = 1.0f;
					ShowModel(m_debugEditorModel);
					m_debugEditorModel = null;
				}
			}
			// Setting the prefab in play mode should only happen for debugging.
			else if (m_debugEditorModel != null)
			{
				// In play mode an assigned debug model is never shown; the field and scene are
				// just cleared.
				m_debugEditorModel = null;
				ClearExistingScene();
			}
		}

		private void LateUpdate()
		{
			// playerInput is only set in play mode, so the model never rotates in the editor.
			if (visual != null && playerInput != null)
			{
				// Axis input, inverted and scaled into turns per frame.
				float rotate = -playerInput.GetAxis(RewiredConsts.Action.Rotate_Model_Horizontal) * Time.unscaledDeltaTime * 0.5f;
				if (m_clickAndDragToRotate && playerInput.GetButtonDown(RewiredConsts.Action.Cursor_Select))
				{
					mouseClickHoldPos = GameKey.GetCursorScreenPos(playerInput);
				}

				if (m_clickAndDragToRotate && playerInput.GetButtonTimePressed(RewiredConsts.Action.Cursor_Select) > 0.0f)
				{
					// While select is held, drag overrides the axis: 200 pixels left of the press
					// point at 60 fps gives 2 × 1/60 × 0.5 ≈ 0.0167 turns, about 6 degrees per
					// frame before smoothing.
					rotate = (mouseClickHoldPos.x - GameKey.GetCursorScreenPos(playerInput).x) / 100.0f * Time.unscaledDeltaTime * 0.5f;
				}
				rotate = Mathf.Clamp(rotate, -1.0f, 1.0f);
				// Eases toward the target; at 60 fps it closes about 6.7% of the gap each frame,
				// so rotation also coasts to a stop after input ends.
				m_rotateSpeed = Mathf.Lerp(m_rotateSpeed, rotate, Time.unscaledDeltaTime * 4.0f);

				if (m_rotateSpeed != 0.0f)
				{
					Vector3 euler = m_currentRotation.eulerAngles;

					// Rotate it!
					euler.y = euler.y + m_rotateSpeed * 360.0f;

					// Keep our rotation values squarely within 360 degrees.
					if (euler.y <= 0.0f)
					{
						euler.y += 360.0f;
					}
					else if (euler.y >= 360.0f)
					{
						euler.y -= 360.0f;
					}

					m_currentRotation = Quaternion.Euler(euler);
				}
				// Written every frame, even at zero speed, so the transform always matches
				// m_currentRotation.
				visualCachedTransform.localRotation = m_currentRotation;
			}
		}

		public void ClearModel()
		{
			ClearExistingScene();
		}

		/// <summary>
		/// Starts a load by path and leaves the showing to Update once the reference is loaded.
		/// </summary>
		public void UpdateModel(string path, bool flip, Vector2 offset, float scale = 1.0f)
		{
			ClearExistingScene();
			m_flipModel = flip;
			m_offset = offset;
			m_scale = scale;
			m_resourceRequest = ResourceSystem.Instance.Load<GameObject>(path);
			// Each AddRef in the UpdateModel overloads is paired with the Release in
			// ClearExistingScene.
			m_resourceRequest.AddRef();
			loadWaitTimeLeft = defaultLoadTimeWait;
			loadState = LoadState.Waiting;
		}

		/// <summary>
		/// A null reference leaves the viewer empty after clearing.
		/// </summary>
		public void UpdateModel(ResourceRef<GameObject> prefabReference, bool flip, Vector2 offset, float scale = 1.0f)
		{
			ClearExistingScene();

			if (prefabReference != null)
			{
				m_flipModel = flip;
				m_offset = offset;
				m_scale = scale;
				m_resourceRequest = prefabReference;
				m_resourceRequest.AddRef();
				loadWaitTimeLeft = defaultLoadTimeWait;
				loadState = LoadState.Waiting;
			}
		}

		/// <summary>
		/// Shows the prefab immediately; no load wait and no resource reference is held.
		/// </summary>
		public void UpdateModel(GameObject prefab, bool flip, Vector2 offset, float scale = 1.0f)
		{
			ClearExistingScene();

			if (prefab != null)
			{
				m_flipModel = flip;
				m_offset = offset;
				m_scale = scale;
				ShowModel(prefab);
			}
		}

		/// <summary>
		/// Flip, offset and scale come from the fighter record, and the stats are kept so ShowModel
		/// can apply UpdateFighterVisual; a record without a prefab leaves the viewer empty.
		/// </summary>
		public void UpdateModel(FighterStats stats)
		{
			ClearExistingScene();

			if (stats.record.prefab != null)
			{
				m_stats = stats;
				m_flipModel = m_stats.record.modelledOnRight;
				m_offset = m_stats.record.bestiaryOffset;
				m_scale = m_stats.record.bestiaryScale;
				m_resourceRequest = stats.record.prefab;
				m_resourceRequest.AddRef();
				loadWaitTimeLeft = defaultLoadTimeWait;
				loadState = LoadState.Waiting;
			}
		}
	}
}

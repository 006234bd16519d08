/*
 * Switches a character's materials to an x-ray shader with a fading rim color when colliders hide
 * it from the main camera. An Initialize overload must run first to gather the visual object's
 * renderers and material instances. Update then casts 11 rays from the camera at points around the
 * character's center, smooths the share that fail to reach it into shaderLimit, and lets
 * ToggleVisibleThroughWall switch shaders from the hit count. Two named events turn this on and
 * off, and the DungeonCharacterTriggers color, when present, goes to SetMaterialColor.
 */
using System;
using System.Collections.Generic;
using Pathfinding.RVO;
using UnityEngine;
using UnityEngine.Events;

namespace BC
{
	public class DungeonFighterMaterialManager : MonoBehaviour
	{
		private const int centerTests = 3;

		private RaycastHit[] hitInfos = new RaycastHit[5];

		/// <summary>
		/// Material instances read from the renderers in initialize, kept at the same indices as
		/// m_renderers; ResetMaterials puts them back and OnDestroy destroys them.
		/// </summary>
		private List<Material> m_visualMaterials = new List<Material>();

		private List<Renderer> m_renderers = new List<Renderer>();

		[SerializeField]
		private Color m_characterXrayColor = new Color(0.7255f, 0.35686f, 0.419608f, 0.72157f);

		[SerializeField]
		private float m_xrayFadeInTimeSeconds = 0.25f;

		[SerializeField]
		private bool m_characterShaderEnabled = true;

		public Transform cachedTransform { get; private set; }

		private DungeonCharacterTriggers visualTriggers { get; set; }

		private string visualObjName { get; set; }

		private Shader defaultShader { get; set; }

		private Shader characterShader { get; set; }

		private Vector3 centerOffset { get; set; }

		private Color prevColor { get; set; }

		private float characterShaderFadeTime { get; set; }

		private float shaderFadeTimeMultiplier { get; set; }

		private float heightInterval { get; set; }

		private float widthInterval { get; set; }

		private float shaderLimit { get; set; }

		private int shaderTestHits { get; set; }

		private bool usingCharShader { get; set; }

		private bool isInit { get; set; }

		private bool isUsable { get; set; }

		private void Awake()
		{
			cachedTransform = base.transform;
			isUsable = m_characterShaderEnabled;
			characterShader = Shader.Find("Airship/CharacterShader");
			shaderFadeTimeMultiplier = 1f / m_xrayFadeInTimeSeconds;
			shaderLimit = 1f;

			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("DisableCharacterShaders", disableEvent);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("EnableCharacterShaders", enableEvent);
		}

		private void OnDestroy()
		{
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("DisableCharacterShaders", disableEvent);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("EnableCharacterShaders", enableEvent);

			for (int i = 0; i < m_visualMaterials.Count; i++)
			{
				if (m_visualMaterials[i] != null)
				{
					UnityEngine.Object.Destroy(m_visualMaterials[i]);
				}
			}
		}

		private void Update()
		{
			if (!Singleton<GlobalVars>.Instance.disableDungeonCharacterShader && m_characterShaderEnabled && isInit)
			{
				UpdateCharacterVisibility();
			}
		}

		private void disableEvent(GenericContainer data)
		{
			// While the global disable flag is set the event is ignored; otherwise the saved
			// materials and default shader go back on and visibility updates stop until
			// enableEvent.
			if (!Singleton<GlobalVars>.Instance.disableDungeonCharacterShader)
			{
				ResetMaterials();
				isUsable = false;
			}
		}

		private void enableEvent(GenericContainer data)
		{
			if (!Singleton<GlobalVars>.Instance.disableDungeonCharacterShader)
			{
				isUsable = m_characterShaderEnabled;
			}
		}

		public void Initialize(CharacterController charController, GameObject visualObj)
		{
			initialize(charController.height, charController.radius, charController.center, visualObj);
		}

		public void Initialize(RVOController charController, GameObject visualObj)
		{
			initialize(charController.height, charController.radius, charController.center, visualObj);
		}

		private void initialize(float height, float radius, Vector3 _centerOffset, GameObject visualObj)
		{
			// Grid spacing for the rays: height 2 and radius 0.5 give rows 0.667 apart and columns
			// 0.167 apart.
			heightInterval = height / 3f;
			widthInterval = radius / 3f;
			centerOffset = _centerOffset;
			visualObjName = visualObj.gameObject.name;

			visualTriggers = visualObj.GetComponent<DungeonCharacterTriggers>();

			MeshRenderer[] meshRenderers = visualObj.GetComponentsInChildren<MeshRenderer>();
			SkinnedMeshRenderer[] skinnedMeshRenderers = visualObj.GetComponentsInChildren<SkinnedMeshRenderer>();

			m_renderers.Clear();
			m_renderers.AddRange(skinnedMeshRenderers);
			m_renderers.AddRange(meshRenderers);

			// Drops renderers without a material by moving the last entry into the slot and
			// decrementing i so the moved entry is checked too; list order is not kept.
			for (int i = 0; i < m_renderers.Count; i++)
			{
				if (m_renderers[i] == null || m_renderers[i].material == null)
				{
					int lastIndex = m_renderers.Count - 1;
					m_renderers[i] = m_renderers[lastIndex];
					m_renderers.RemoveAt(lastIndex);
					i--;
				}
			}

			// At least one renderer with a material must remain or this indexing throws; the first
			// remaining renderer's shader is the one ResetMaterials later puts on every material.
			defaultShader = m_renderers[0].material.shader;
			m_visualMaterials.Clear();
			usingCharShader = false;

			foreach (Renderer renderer in m_renderers)
			{
				Material mat = renderer.material;

				if (mat != null)
				{
					m_visualMaterials.Add(mat);
				}
			}

			isInit = true;
		}

		public void ResetMaterials()
		{
			// Relies on the index pairing from initialize, and undoes both SetMaterial and the
			// x-ray shader on the renderers.
			for (int i = 0; i < m_renderers.Count; i++)
			{
				m_renderers[i].material = m_visualMaterials[i];
				m_renderers[i].material.shader = defaultShader;
			}
		}

		public void SetMaterial(Material materialToSet)
		{
			if (materialToSet == null)
			{
				return;
			}

			// Null is ignored. m_visualMaterials is untouched, so later x-ray changes still go to
			// the saved materials rather than this one.
			foreach (Renderer renderer in m_renderers)
			{
				renderer.material = materialToSet;
			}
		}

		public void UpdateCharacterVisibility()
		{
			if (!isUsable)
			{
				return;
			}

			Vector3 trayPos = cachedTransform.position + centerOffset;
			Camera mainCamera = Camera.main;

			if (mainCamera != null)
			{
				int blockingLayer = LayerMask.NameToLayer("Blocking");
				int groundLayer = LayerMask.NameToLayer("Ground");
				int blockingMask = 1 << blockingLayer;
				int groundMask = 1 << groundLayer;
				int collidableMask = ~blockingMask;
				collidableMask &= ~groundMask;

				Transform camTrans = mainCamera.gameObject.transform;
				Vector3 camPos = camTrans.position;

				int hits = 0;
				int heightTests = 1;
				int widthTestOnside = 1;
				int totalTests = 0;

				// Three rows at -1, 0 and +1 heightInterval; the outer rows cast 3 rays and the
				// middle row 5, spread along the camera's right vector, so totalTests ends at 11.
				for (int k = -heightTests; k <= heightTests; k++)
				{
					Vector3 testPos = trayPos;
					testPos.y += k * heightInterval;

					int widthTestMax = 0;
					if (k >= -widthTestOnside && k <= widthTestOnside)
					{
						widthTestMax = widthTestOnside;
					}
					if (k == 0)
					{
						widthTestMax++;
					}

					Vector3 camRight = camTrans.right;

					for (int j = -widthTestMax; j <= widthTestMax; j++)
					{
						Vector3 testPoint = testPos;
						testPoint += j * widthInterval * camRight;

						Vector3 adjustedTestPoint = testPoint - camPos;

						// Each ray reaches 1 unit past its test point, so a collider on the
						// character there can still be hit.
						int raycastHits = Physics.RaycastNonAlloc(camPos, adjustedTestPoint.normalized, hitInfos, adjustedTestPoint.magnitude + 1f, collidableMask);
						totalTests++;

						if (raycastHits > 0)
						{
							RaycastHit closesetHit = hitInfos[0];
							float minDist = float.PositiveInfinity;

							for (int i = 0; i < raycastHits; i++)
							{
								RaycastHit hit = hitInfos[i];

								if (hit.distance < minDist)
								{
									closesetHit = hit;
									minDist = hit.distance;
								}
							}

							if (!float.IsInfinity(minDist))
							{
								GameObject hitObj = closesetHit.collider.gameObject;

								// A ray counts as reaching the character when its nearest
								// collider's GameObject is named like this object or the visual
								// object.
								if (hitObj.name == gameObject.name || hitObj.name == visualObjName)
								{
									hits++;
									continue;
								}
							}
						}
					}
				}

				// With 11 rays this is (int)3.3 = 3.
				int shaderVisibilityThreshold = (int)(0.3f * totalTests);

				float singleRayToAlpha = 1f / totalTests;
				// Share of blocked rays: 4 hits of 11 give 7/11, about 0.64, which shaderLimit
				// approaches at rate deltaTime times shaderFadeTimeMultiplier.
				float hitsToAlpha = singleRayToAlpha * (totalTests - hits);
				shaderLimit = Mathf.Lerp(shaderLimit, hitsToAlpha, Time.deltaTime * shaderFadeTimeMultiplier);
				
				if(shaderLimit <= 0.0000001f || hits == totalTests)
				{
					shaderLimit = 0f;
				}

				// shaderTestHits holds the hit count from the last switch and starts at 0: x-ray
				// turns on only when hits drop below it with at least 4 rays blocked, and off when
				// hits rise above it; otherwise the current state is passed back and only the fade
				// advances.
				if (totalTests - hits > shaderVisibilityThreshold && hits < shaderTestHits)
				{
					ToggleVisibleThroughWall(true);
					shaderTestHits = hits;
				}
				else if (hits > shaderTestHits)
				{
					ToggleVisibleThroughWall(false);
					shaderTestHits = hits;
				}
				else
				{
					ToggleVisibleThroughWall(usingCharShader);
				}
			}

			if (visualTriggers != null)
			{
				SetMaterialColor(visualTriggers.characterColor);
			}
		}

		private void ToggleVisibleThroughWall(bool isVisible)
		{
			bool visibleThroughWall = isVisible && Singleton<GlobalVars>.Instance.characterXrayRenderEnabled;

			Shader newShader = null;
			float fadeDir = 1f;
			if (visibleThroughWall && !usingCharShader)
			{
				usingCharShader = true;
				newShader = characterShader;
				characterShaderFadeTime = 0f;
				fadeDir = 1f;
			}
			else if (!visibleThroughWall && usingCharShader)
			{
				usingCharShader = false;
				newShader = defaultShader;
				characterShaderFadeTime = m_xrayFadeInTimeSeconds;
				fadeDir = -1f;
			}

			// The x-ray shader and rim color are applied only when switching on; on switching off
			// the shader stays until the fade below reaches zero.
			if (newShader != null && visibleThroughWall)
			{
				foreach (Material mat in m_visualMaterials)
				{
					if (mat.shader != newShader)
					{
						mat.SetColor("_RimCol", m_characterXrayColor);
						mat.shader = newShader;
					}
				}
			}

			// Each call moves the fade by deltaTime times the rate, about 0.067 at 60 frames per
			// second with the default 0.25 s, then clamps it to at most shaderLimit when rising or
			// at least shaderLimit on the switch-off call; once it reaches 1 this block no longer
			// runs.
			if (characterShaderFadeTime < 1f)
			{
				characterShaderFadeTime += fadeDir * shaderFadeTimeMultiplier * Time.deltaTime;
				if (fadeDir > 0)
				{
					characterShaderFadeTime = Mathf.Min(shaderLimit, characterShaderFadeTime);
				}
				else
				{
					characterShaderFadeTime = Mathf.Max(shaderLimit, characterShaderFadeTime);
				}
				

				foreach (Material mat in m_visualMaterials)
				{
					if (mat.shader == characterShader)
					{
						mat.SetColor("_RimCol", m_characterXrayColor * characterShaderFadeTime);

						if (characterShaderFadeTime <= float.Epsilon && !visibleThroughWall)
						{
							mat.shader = defaultShader;
						}
					}
				}
			}
		}

		private void SetMaterialColor(Color color)
		{
			// prevColor starts as the default Color with all channels 0; materials are written
			// only when some channel differs from it by more than float.Epsilon, and the write
			// goes to whatever material each renderer currently holds.
			if (Mathf.Abs(color.r - prevColor.r) > float.Epsilon
				|| Mathf.Abs(color.g - prevColor.g) > float.Epsilon
				|| Mathf.Abs(color.b - prevColor.b) > float.Epsilon
				|| Mathf.Abs(color.a - prevColor.a) > float.Epsilon)
			{
				foreach (Renderer renderer in m_renderers)
				{
					renderer.material.color = color;
				}
				prevColor = color;
			}
		}
	}
}

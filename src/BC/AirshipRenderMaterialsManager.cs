/*
 * Finds every MeshRenderer and SkinnedMeshRenderer under this object, skipping omitted objects and
 * renderers that share an object with a ParticleSystem, and records each one's materials, layer
 * and "_Mode" values. Each LateUpdate, while alpha is below 1, dissolve is above 0 or the outline
 * material is on, it swaps in copies of those materials, building each copy only when it is first
 * needed. Once none of these is active, it puts the originals back one time. The public setters
 * clamp their input and raise a dirty flag, and a dirty frame pushes colour and dissolve values
 * and moves the objects onto the "Outline" layer and into the shared OutlinedObjects list. A
 * parent DungeonFighterMaterialManager is disabled while this runs and enabled again in OnDestroy.
 */
using BC;
using System.Collections.Generic;
using UnityEngine;

/* AirshipRenderMaterialsManager
	Sets alpha and outline on an object and all its children.
 Attach this object to the root of an object you want to set material values on.
  If you wish to omit specific objects then move them out of the root object.
*/
namespace BC
{
	public class AirshipRenderMaterialsManager : MonoBehaviour {
		/// <summary>
		/// Static defaults are shared by every instance. The first Start that finds one null fills
		/// it in, and any instance whose own field is null falls back to it.
		/// </summary>
		public static Shader DefaultStandardShader { get; set; }
		public static Shader DefaultOutlineShader { get; set; }
		public static Material DefaultDissolveShaderMaterial { get; set; }
		
		/// <summary>
		/// Objects in this list are added in LateUpdate while the post outline is shown. They are
		/// removed when it is turned off, in OnDisable and in OnDestroy.
		/// </summary>
		public static List<GameObject> OutlinedObjects = new List<GameObject>(); //!< Objects w/ outlines
		public UnityEngine.Transform cachedTransform { get; private set; }
	
		/// <summary>
		/// Start fills this from GetComponentInParent. ReloadMaterials disables it and OnDestroy
		/// enables it again.
		/// </summary>
		public DungeonFighterMaterialManager dungeonMaterialManager { get; private set; }
							
		/// <summary>
		/// When these are still null at Start, they are filled from the static defaults.
		/// GetModdedMaterials reads them only when it first builds an array.
		/// </summary>
		public Shader standardShader { get; set; }
		public Shader outlineShader { get; set; }
		public Material dissolveShaderMaterial { get; set; }
		/// <summary>
		/// Each renderer has one RenderInfo. The alpha, outline and dissolve arrays start null and
		/// are built lazily, each the same length as defaultMaterials and indexed by sub-material.
		/// </summary>
		private class RenderInfo
		{
			public RenderInfo(MeshRenderer renderer)
			{
				meshRenderer = renderer;
				gameObject = renderer.gameObject;
				originalLayer = gameObject.layer;
				defaultMaterials = renderer.materials;
				isSkinnedMesh = false;
			}
			
			public RenderInfo(SkinnedMeshRenderer renderer)
			{
				skinnedMeshRenderer = renderer;
				gameObject = renderer.gameObject;
				originalLayer = gameObject.layer;
				defaultMaterials = renderer.materials;
				isSkinnedMesh = true;
			}
			
			/// <summary>
			/// This uses Unity's overloaded null test, so it turns false once the renderer is
			/// destroyed, and that triggers the reload in UpdateDefault.
			/// </summary>
			public bool valid { get { return isSkinnedMesh ? skinnedMeshRenderer != null : meshRenderer != null; } }
			public MeshRenderer meshRenderer { get; set; }
			public SkinnedMeshRenderer skinnedMeshRenderer { get; set; }
			public Material[] defaultMaterials { get; set; }
			public Material[] alphaMaterials { get; set; }
			public Material[] outlineMaterials { get; set; }
			public Material[] dissolveMaterials { get; set; }
			/// <summary>
			/// This holds the "_Mode" value for each sub-material. It stays 0 where the material
			/// has no such property.
			/// </summary>
			public float[] originalModes { get; set; }
			/// <summary>
			/// LateUpdate restores this layer when the post outline is turned off.
			/// </summary>
			public int originalLayer { get; set; }
			public GameObject gameObject { get; set; }
			public bool isSkinnedMesh { get; set; }
		};
		private List<RenderInfo> renderInfos { get; set; } //!< MeshRenderer pointers for new materials

		[System.Serializable]
		public class NormalMapParams
		{
			public Texture2D normalMap;
			public float normalMapValue = 1.0f;
			public float xScrollSpeed;
			public float yScrollSpeed;
		}

		[System.Serializable]
		public class SpecularParams
		{
			public Color specularColor = Color.clear;
			public float smoothness = 1.0f;
		}

		/// <summary>
		/// A renderer is skipped only when its own GameObject is in this list. Children of a listed
		/// object are still collected.
		/// </summary>
		[SerializeField] private List<GameObject> m_omitRenderers = new List<GameObject>(); //!< The renderers to ignore (treat as all transparent or all opaque)
		[SerializeField] private Vector3 m_scaleOverride = Vector3.zero; //!< Scale passed to the materials; zero uses the renderer's own scale
		
		private NormalMapParams m_normalMapParams = new NormalMapParams();
		private SpecularParams m_specularParams = new SpecularParams();
	
		/// <summary>
		/// This is the accumulated main-texture offset. It advances only on frames where
		/// UpdateModified runs, so xScrollSpeed 0.5 held for 2 seconds gives x = 1.0.
		/// </summary>
		private Vector2 m_scrollSecondsElapsed = new Vector2();

		/// <summary>
		/// The flag starts true so the first LateUpdate applies the layer state. It is cleared at
		/// the end of every LateUpdate.
		/// </summary>
		private bool m_isDirty = true;
		private float m_alpha = 1.0f;
		
		public float alpha
		{
			get{ return m_alpha; }
		}
		
		private Color m_outlineMaterialColor = new Color();
		private float m_dissolve = 0.0f;

		public float dissolve
		{
			get{ return m_dissolve; }
		}

		private bool m_showOutlineMaterial = false;
		private bool m_showOutlinePost = false;

		/// <summary>
		/// This flag makes LateUpdate reassign the original materials only once after effects end,
		/// not every frame.
		/// </summary>
		private bool isDefaultMaterial { get; set; }

		protected virtual void Awake()
		{
			isDefaultMaterial = false;
			cachedTransform = transform;
			// The list is created here so that OnDisable and OnDestroy can loop over it even
			// before Start has run.
			renderInfos = new List<RenderInfo>();
		}
				
		// Use this for initialization
		protected virtual void Start ()
		{
			if (DefaultStandardShader == null) {
				DefaultStandardShader = Shader.Find("Standard (Specular setup)");
			}

			if (DefaultOutlineShader == null) {
				DefaultOutlineShader = Shader.Find("Airship/DungeonOutlineShader");
			}
			
			if (DefaultDissolveShaderMaterial == null) {
				// The dissolve material is loaded once and shared, so enabling the keyword changes
				// it for every user.
				DefaultDissolveShaderMaterial = Singleton<GlobalResources>.Instance.GetAsset<Material>("fx_dissolve_test");
				DefaultDissolveShaderMaterial.EnableKeyword("_BaseColor");
			}
			
			if (standardShader == null) {
				standardShader = DefaultStandardShader;
			}
			if (outlineShader == null) {
				outlineShader = DefaultOutlineShader;
			}
			if (dissolveShaderMaterial == null) {
				dissolveShaderMaterial = DefaultDissolveShaderMaterial;
			}
						
			if (dungeonMaterialManager == null) {
				dungeonMaterialManager = gameObject.GetComponentInParent<DungeonFighterMaterialManager>();
			}
			
			// ReloadMaterials runs after the parent manager has been looked up, so it can disable
			// that manager before collecting renderers.
			ReloadMaterials();
		}
		
		private void ReloadMaterials()
		{
			// This runs from Start and from UpdateDefault when a renderer has been destroyed.
			renderInfos.Clear();

			if (dungeonMaterialManager != null){
				dungeonMaterialManager.enabled = false;
			}

			{
				// Passing true includes inactive children, so renderers that are switched off are
				// managed too.
				MeshRenderer[] rendererList = gameObject.GetComponentsInChildren<MeshRenderer>(true);
				
				if (rendererList != null) {
					foreach (MeshRenderer renderer in rendererList)
					{
						if (!m_omitRenderers.Contains(renderer.gameObject) && renderer.GetComponent<ParticleSystem>() == null)
						{
							RenderInfo info = new RenderInfo(renderer);
							initialize(info);
							renderInfos.Add(info);
						}
						
					}
				}
			}

			{
				SkinnedMeshRenderer[] rendererList = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				
				if (rendererList != null) {
					foreach (SkinnedMeshRenderer renderer in rendererList)
					{
						if (!m_omitRenderers.Contains(renderer.gameObject))
						{
							RenderInfo info = new RenderInfo(renderer);
							initialize(info);
							renderInfos.Add(info);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Removing the objects here stops the post effect from drawing them. Setting the dirty
		/// flag makes the next LateUpdate after re-enabling add them back and set the layers again.
		/// </summary>
		private void OnDisable()
		{
			if (m_showOutlinePost){
				foreach (RenderInfo renderInfo in renderInfos){
					if (renderInfo.gameObject != null) {
						OutlinedObjects.Remove (renderInfo.gameObject);
					}
				}
			}
			
			m_isDirty = true;
		}
		
		/// <summary>
		/// Reading renderer.materials in RenderInfo made instanced copies. This destroys those
		/// copies and every variant array built for them, then hands control back to the parent
		/// manager.
		/// </summary>
		protected virtual void OnDestroy()
		{
			foreach (RenderInfo info in renderInfos)
			{
				for (int subMaterialIndex = 0; subMaterialIndex < info.defaultMaterials.Length; subMaterialIndex++ )
				{
					if (m_showOutlinePost) {
						OutlinedObjects.Remove(info.gameObject);
					}
					
					info.gameObject = null;

					if (info.defaultMaterials != null) {
						Destroy (info.defaultMaterials[subMaterialIndex]);
					}
					
					if (info.alphaMaterials != null) {
						Destroy (info.alphaMaterials[subMaterialIndex]);
					}

					if (info.outlineMaterials != null) {
						Destroy (info.outlineMaterials[subMaterialIndex]);
					}
				
					if (info.dissolveMaterials != null) {
						Destroy (info.dissolveMaterials[subMaterialIndex]);
					}
				}
			}
			if (dungeonMaterialManager != null){
				dungeonMaterialManager.enabled = true;
			}
		}

		// Update is called once per frame
		protected virtual void LateUpdate()
		{
			if (ArePropertiesModified()) {
				isDefaultMaterial = false;
				UpdateModified ();
			} else if (!isDefaultMaterial) {
				UpdateDefault();
				isDefaultMaterial = true;
			}

			if (m_isDirty)
			{
				for (int index = 0; index < renderInfos.Count; index++) {

					if (m_showOutlinePost) {
						if (renderInfos[index].gameObject != null) {
							if (!OutlinedObjects.Contains(renderInfos[index].gameObject)) {
								OutlinedObjects.Add (renderInfos[index].gameObject);
							}
							renderInfos[index].gameObject.layer = LayerMask.NameToLayer("Outline");
						}
					}
					else {
						OutlinedObjects.Remove (renderInfos[index].gameObject);
						
						if (renderInfos[index].gameObject != null) {
							renderInfos[index].gameObject.layer = renderInfos[index].originalLayer;
						}
					}
				}
			}
			// The flag is cleared only here, so both UpdateModified and the layer loop see the
			// same dirty state in a frame.
			m_isDirty = false;
		}
		
		// retrieves and stores mode for original material in info
		private void initialize (RenderInfo info)
		{
			int numMaterials = info.defaultMaterials.Length;
			info.originalModes = new float[numMaterials];
			
			for (int index = 0; index < numMaterials; index++)
			{
				if (info.defaultMaterials[index].HasProperty ("_Mode"))
				{
					info.originalModes[index] = info.defaultMaterials[index].GetFloat("_Mode");
				}
			}
		}
		
		// makes a copy of each of the original materials for info setup for transparent mode
		private Material[] CreateMaterialsForInfo (RenderInfo info, Shader shader, ERenderModes mode)
		{
			int numMaterials = info.defaultMaterials.Length;
			Material[] materials = new Material[numMaterials];
			
			for (int index = 0; index < numMaterials; index++)
			{
				materials[index] = new Material(info.defaultMaterials[index] as Material);
				
			    materials[index].shader = shader;
				
				if (mode == ERenderModes.Original)
				{
					RenderUtil.SetupMaterialWithBlendMode (ref materials[index], (ERenderModes) info.originalModes[index]);
				}
				else
				{
					RenderUtil.SetupMaterialWithBlendMode (ref materials[index], mode);
				}
				
				materials[index].SetColor("_SpecColor", m_specularParams.specularColor);
				materials[index].SetFloat("_Glossiness", m_specularParams.smoothness);

				if (m_normalMapParams.normalMap != null) {
					materials[index].SetTexture("_BumpMap", m_normalMapParams.normalMap);
					materials[index].SetFloat("_BumpScale", m_normalMapParams.normalMapValue);
				}
			}

			return materials;
		}

		/// <summary>
		/// This clones the given material once per sub-material and puts each original's
		/// mainTexture on "_BaseColor", so the dissolve keeps the renderer's look.
		/// </summary>
		private Material[] CreateMaterialsForInfo (RenderInfo info, Material materialToClone)
		{
			int numMaterials = info.defaultMaterials.Length;
			Material[] materials = new Material[numMaterials];

			for (int index = 0; index < numMaterials; index++)
			{
				materials[index] = Instantiate(materialToClone);

				Texture texture = info.defaultMaterials[index].mainTexture;
				materials[index].SetTexture("_BaseColor", texture);
			}

			return materials;
		}

		/// <summary>
		/// The order of the checks sets the priority: alpha, then dissolve, then outline. With
		/// alpha 0.5 and dissolve 0.3, the fade materials are returned. It returns null when no
		/// effect is on, and UpdateModified then leaves that renderer unchanged.
		/// </summary>
		private Material[] GetModdedMaterials( int index )
		{
			if (alpha != 1)
			{
				if (renderInfos[index].alphaMaterials == null) {
					renderInfos[index].alphaMaterials = CreateMaterialsForInfo (renderInfos[index], standardShader, ERenderModes.Fade);
				}
				return renderInfos[index].alphaMaterials;
			}
			else if (dissolve != 0)
			{
				if (renderInfos[index].dissolveMaterials == null)
				{
					renderInfos[index].dissolveMaterials = CreateMaterialsForInfo (renderInfos[index], dissolveShaderMaterial);
				}
				return renderInfos[index].dissolveMaterials; 
			}
			else if (m_showOutlineMaterial)
			{
				if (renderInfos[index].outlineMaterials == null)
				{
					renderInfos[index].outlineMaterials = CreateMaterialsForInfo (renderInfos[index], outlineShader, ERenderModes.Opaque);
				}
				return renderInfos[index].outlineMaterials; 
			}
			return null;
		}

		private bool ArePropertiesModified()
		{
			return m_alpha != 1.0f || m_showOutlineMaterial || dissolve != 0.0f;
		}

		/// - Public methods -

		public void SetMapParams(NormalMapParams normals, SpecularParams specular)
		{
			m_normalMapParams = normals;
			m_specularParams = specular;
			m_isDirty = true;
		}

		public void SetAlpha(float value)
		{
			// The value is clamped, so 1.2 becomes 1.0, which turns the fade off. The dirty flag
			// is set only when the stored value changes.
			value = Mathf.Clamp (value, 0.0f, 1.0f);
			if (m_alpha != value) {
				m_alpha = value;
				m_isDirty = true;
			}
		}

		public void SetDissolve(float value)
		{
			value = Mathf.Clamp(value, 0.0f, 1.0f);
			if (m_dissolve != value) {
				m_dissolve = value;
				m_isDirty = true;
			}
		}

		public void SetOutlineMaterial(bool show)
		{
			SetOutlineMaterial(show, Color.white);
		}
			
		/// <summary>
		/// While the combat outline setting is on, this stores the request and the colour, and the
		/// request is forced false while hideUI is set. While the setting is off, a call can only
		/// turn the outline off.
		/// </summary>
		public void SetOutlineMaterial(bool show, Color color)
		{	
			if (Singleton<GlobalVars>.Instance.showCombatOutline) {
				if (show != m_showOutlineMaterial || color != m_outlineMaterialColor) {
					m_showOutlineMaterial = show && !Singleton<GlobalVars>.Instance.hideUI;
					m_outlineMaterialColor = color;
					m_isDirty = true;
				}
			}
			else if (m_showOutlineMaterial) {
				m_showOutlineMaterial = false;
				m_isDirty = true;
			}
		}

		/// <summary>
		/// There are three paths. With the interact outline off, both outline kinds are cleared.
		/// With the post effect on, the layer and list route is used and the outline material is
		/// dropped. Otherwise it falls back to the white outline material.
		/// </summary>
		public void SetOutlinePost(bool show)
		{
			if (Singleton<GlobalVars>.Instance.showInteractOutline) {
				if (Singleton<GlobalVars>.Instance.useOutlinePostEffect) {		
					if (show != m_showOutlinePost) {
						SetOutlineMaterial(false);
						m_showOutlinePost = show && !Singleton<GlobalVars>.Instance.hideUI;
						m_isDirty = true;
					}
				} else {
					SetOutlineMaterial(show);
				}
			} else {
				if (m_showOutlinePost) {
					SetOutlineMaterial(false);
					m_showOutlinePost = false;
					m_isDirty = true;
				}
			}
		}

		/// <summary>
		/// Texture offset and "_Scale" are written every frame, colour and dissolve only on dirty
		/// frames, and then the arrays are assigned to the renderer.
		/// </summary>
		private void UpdateModified()
		{
			m_scrollSecondsElapsed.x += Time.deltaTime * m_normalMapParams.xScrollSpeed;
			m_scrollSecondsElapsed.y += Time.deltaTime * m_normalMapParams.yScrollSpeed;

			for (int index = 0; index < renderInfos.Count; index++)
			{
				RenderInfo info = renderInfos[index];
				Material[] materials = GetModdedMaterials(index);
				
				if (info.valid)
				{
					if (materials != null)
					{
						for (int subMaterialIndex = 0; subMaterialIndex < materials.Length; subMaterialIndex++)
						{
							materials[subMaterialIndex].SetTextureOffset("_MainTex", m_scrollSecondsElapsed);

							// A zero override means the renderer object's lossyScale is used. For
							// example, a child with local scale 1.5 under a root scaled 2 gives
							// (3,3,3).
							Vector3 s = m_scaleOverride;
							if (s.x == 0f && s.y == 0f && s.z == 0f) {
								if (info.gameObject == this.gameObject) {
									s = transform.lossyScale;
								} else {
									s = info.gameObject.transform.lossyScale;
								}
							}
							materials[subMaterialIndex].SetVector("_Scale", s);
							
							if (m_isDirty) {

								if (m_showOutlineMaterial) {
									materials[subMaterialIndex].SetColor ("_OutlineColor", m_outlineMaterialColor);
								}

								// Only alpha is replaced. A colour of (1,0.5,0.5,1) with alpha 0.4
								// becomes (1,0.5,0.5,0.4).
								Color color = materials[subMaterialIndex].color;
								color.a = m_alpha;
								materials[subMaterialIndex].SetColor("_Color", color);
								materials[subMaterialIndex].SetFloat("_dissolveamount", m_dissolve);
							}
						}

						if (info.isSkinnedMesh)
						{
							info.skinnedMeshRenderer.materials = materials;
						}
						else
						{
							info.meshRenderer.materials = materials;
						}
					}
				}
				else
				{
					// UpdateDefault rebuilds renderInfos, so this loop returns instead of going on
					// over the rebuilt list.
					UpdateDefault ();
					return;
				}
			}
		}

		/// <summary>
		/// The originals are reassigned to every valid renderer. The reload waits until after the
		/// foreach because changing the list during it would throw.
		/// </summary>
		private void UpdateDefault()
		{
			bool reload = false;
			foreach (RenderInfo info in renderInfos)
			{
				if (info.valid)
				{
					if (info.isSkinnedMesh)
					{
						info.skinnedMeshRenderer.materials = info.defaultMaterials;
					}
					else
					{
						info.meshRenderer.materials = info.defaultMaterials;
					}
				}
				else
				{
					reload = true;
				}
			}
			if (reload)
			{
				ReloadMaterials ();
			}
		}

	}
}

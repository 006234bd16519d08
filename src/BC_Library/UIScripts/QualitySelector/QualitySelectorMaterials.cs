namespace BC
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    // This script is meant to be applied to a parent GameObject who's MeshRenderer and SkinnedMeshRenderer(s)
    // will be serialized into a List in Start()

    // The default Material is serialized for each renderer

    // Update() keeps track of quality changes & swaps Material references on the renderers if appropriate
    public class QualitySelectorMaterials : MonoBehaviour
    {
        [SerializeField]
        private Material m_defaultMaterial;
        [SerializeField]
        private MaterialQualityParams[] m_materialQualityParams = new MaterialQualityParams[] { new MaterialQualityParams(1), new MaterialQualityParams(2), new MaterialQualityParams(3) };

        private List<Renderer> renderers { get; set; }
        private int lastKnownQualitySetting
        {
            get { return _lastKnownQualitySetting; }
            set { _lastKnownQualitySetting = value; }
        }
        /// <summary>
        /// -1 never equals a quality level, so the first Update always applies a material.
        /// </summary>
        private int _lastKnownQualitySetting = -1;


        /// <summary>
        /// Renderers are gathered once, so children added later are never swapped. Without a
        /// default material the component does nothing and renderers stays null.
        /// </summary>
        private void Start()
        {
            if (m_defaultMaterial == null) return;

            renderers = new List<Renderer>();

            MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            SkinnedMeshRenderer[] skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

            if (meshRenderers != null && meshRenderers.Length > 0)
            {
                renderers.AddRange(meshRenderers);
            }
            if (skinnedMeshRenderers != null && skinnedMeshRenderers.Length > 0)
            {
                renderers.AddRange(skinnedMeshRenderers);
            }

            for (int i = 0; i < renderers.Count; i++)
            {
                if (renderers[i] == null || renderers[i].material == null) // if (renderers[i] is not a valid Renderer with a Material, because it's been destroyed otherwise)
                {
                    // Swap-remove: with 5 renderers and index 1 invalid, entry 4 moves to index 1
                    // and is checked next because i steps back. List order is not kept.
                    int lastIndex = renderers.Count - 1;
                    renderers[i] = renderers[lastIndex]; // overwrite the instance we want to destroy with the last one in the list
                    renderers.RemoveAt(lastIndex); // remove the last one
                    --i; // and account for the fact that we've deferred a new set of refs to check
                    continue;
                }
            }
        }

        private void Update()
        {
            if (m_defaultMaterial == null) return;

            // Materials are touched only when the global level changes, not every frame.
            if (lastKnownQualitySetting != Singleton<GlobalVars>.Instance.qualitySelectorLevel)
            {
                lastKnownQualitySetting = Singleton<GlobalVars>.Instance.qualitySelectorLevel;

                foreach (MaterialQualityParams qualityParams in m_materialQualityParams)
                {
                    // The first entry with a matching level and a material wins. An entry with no
                    // material falls through to later entries and then to the default.
                    if(qualityParams.qualityLevel == lastKnownQualitySetting && qualityParams.material != null) // if (quality setting is valid & material is valid)
                    {
                        for(int i = 0; i < renderers.Count; i++)
                        {
                            if(renderers[i].material != qualityParams.material) // if (renderer[i]'s material reference mismatches the qualityParams material reference)
                            {
                                renderers[i].material = qualityParams.material; // assign it to the material reference from qualityParams
                            }
                        }
                        return; // nothing left to do
                    }
                }

                // if we get here, there was no valid qualityParams for our quality setting, default to m_defaultMaterial
                for(int i = 0; i < renderers.Count; i++)
                {
                    if(renderers[i].material != m_defaultMaterial) // if (renderer[i]'s material reference mismatches the original material)
                    {
                        renderers[i].material = m_defaultMaterial; // assign it to the original material reference
                    }
                }
            }
            return;
        }

        [Serializable]
        public class MaterialQualityParams
        {
            public Material material;
            public int qualityLevel = 1;

            public MaterialQualityParams(int _qualityLevel)
            {
                qualityLevel = _qualityLevel;
            }
        }
    }
}

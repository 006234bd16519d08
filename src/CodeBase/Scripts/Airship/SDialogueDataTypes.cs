/*
 * Declares rendering helpers: material render mode choices ending in Original, and an internal
 * struct holding one full set of scene lighting, reflection and fog values.
 */
using System;
using UnityEngine;

namespace BC
{
    public enum ERenderModes
    {
        Opaque,
        Cutout,
        Fade,
        Transparent,
        Original
    }

    /// <summary>
    /// Material and Cubemap are references, so copying this struct shares those assets rather than
    /// duplicating them.
    /// </summary>
    [Serializable]
    internal struct SLightParams
    {
        public Material skybox;
        public UnityEngine.Rendering.AmbientMode ambientSource;
        public Color ambientSkyColor;
        public Color ambientEquatorColor;
        public Color ambientGroundColor;
        public Color ambientLightColor;
        public float ambientIntensity;
        public UnityEngine.Rendering.DefaultReflectionMode reflectionSource;
        public Cubemap reflectionCustomCubemap;
        public float reflectionIntensity;
        public int reflectionBounces;
        public bool usesFog;
        public Color fogColor;
        public FogMode fogMode;
        public float fogDensity;
        public float fogStartDistance;
        public float fogEndDistance;
        public float haloStrength;
        public float flareFadeSpeed;
        public float flareStrength;
    }
}

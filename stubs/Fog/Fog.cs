// Stand-in for Kronnect's Volumetric Fog & Mist (namespace VolumetricFogAndMist: VolumetricFog, FogVolume) and
// Dynamic Fog & Mist (namespace DynamicFogAndMist: DynamicFog). Nothing is drawn; the components keep what is set on them,
// and DynamicFog keeps a real fog-of-war alpha grid. (DynamicFogAndMist.FOG_TYPE / FOG_PRESET live in src.)
using System;
using UnityEngine;

namespace VolumetricFogAndMist
{
    [RequireComponent(typeof(Camera))]
    public class VolumetricFog : MonoBehaviour
    {
        /// <summary>The player object the fog follows / clears around (older API: a GameObject).</summary>
        public GameObject character;
        /// <summary>Whether the fog is rendered before transparent objects.</summary>
        public bool renderOpaque = true;
    }

    /// <summary>A trigger volume that changes the fog while targetCollider is inside it.</summary>
    public class FogVolume : MonoBehaviour
    {
        public Collider targetCollider;
    }
}

namespace DynamicFogAndMist
{
    [RequireComponent(typeof(Camera))]
    public class DynamicFog : MonoBehaviour
    {
        /// <summary>World centre of the fog-of-war area.</summary>
        public Vector3 fogOfWarCenter;
        /// <summary>World size of the fog-of-war area (x and z are used).</summary>
        public Vector3 fogOfWarSize = new Vector3(1024, 0, 1024);
        /// <summary>Cells per side of the fog-of-war grid.</summary>
        public int fogOfWarTextureSize = 256;

        float[] alpha;
        int alphaSize;

        void EnsureGrid()
        {
            int n = Math.Max(1, fogOfWarTextureSize);
            if (alpha != null && alphaSize == n) return;
            alphaSize = n;
            alpha = new float[n * n];
            for (int i = 0; i < alpha.Length; i++) alpha[i] = 1f;
        }

        /// <summary>Lowers the fog alpha to at most fogNewAlpha in a circle of the given world radius.</summary>
        public void SetFogOfWarMinValue(Vector3 worldPosition, float radius, float fogNewAlpha)
        {
            EnsureGrid();
            float sx = fogOfWarSize.x, sz = fogOfWarSize.z;
            if (sx <= 0f || sz <= 0f) return;
            float cellX = sx / alphaSize, cellZ = sz / alphaSize;
            float minX = fogOfWarCenter.x - sx * 0.5f, minZ = fogOfWarCenter.z - sz * 0.5f;
            int x0 = Mathf.Max(0, Mathf.FloorToInt((worldPosition.x - radius - minX) / cellX));
            int x1 = Mathf.Min(alphaSize - 1, Mathf.FloorToInt((worldPosition.x + radius - minX) / cellX));
            int z0 = Mathf.Max(0, Mathf.FloorToInt((worldPosition.z - radius - minZ) / cellZ));
            int z1 = Mathf.Min(alphaSize - 1, Mathf.FloorToInt((worldPosition.z + radius - minZ) / cellZ));
            float r2 = radius * radius;
            float v = Mathf.Clamp01(fogNewAlpha);
            for (int z = z0; z <= z1; z++)
            {
                float dz = minZ + (z + 0.5f) * cellZ - worldPosition.z;
                for (int x = x0; x <= x1; x++)
                {
                    float dx = minX + (x + 0.5f) * cellX - worldPosition.x;
                    if (dx * dx + dz * dz > r2) continue;
                    int i = z * alphaSize + x;
                    if (v < alpha[i]) alpha[i] = v;
                }
            }
        }
    }
}

/*
 * Declares the DynamicFogAndMist fog enums: three fog render types and eight fog presets, ending
 * with Custom.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DynamicFogAndMist
{
    public enum FOG_TYPE
    {
        DesktopFogWithSkyHaze,
        MobileFogWithSkyHaze,
        MobileFogOnlyGround
    }

    public enum FOG_PRESET
    {
        Clear,
        Mist,
        WindyMist,
        GroundFog,
        Fog,
        HeavyFog,
        SandStorm,
        Custom
    }
}

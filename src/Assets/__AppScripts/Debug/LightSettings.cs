/*
 * Pushes a serialized set of skybox, ambient, reflection, fog and flare values into Unity's global
 * RenderSettings. Components share static state: lastApplied stops a component from reapplying
 * every frame once it was the last to apply. overrideActive is raised by a component marked to
 * override all, and while it is set, components without that flag do not apply.
 */
using UnityEngine;
using BC;
using UnityEngine.Rendering;

namespace BC
{
	internal class LightSettings : MonoBehaviour
	{
		public SLightParams m_lightParams;
		[SerializeField] private bool m_overrideAllLightParams = false;
		
		private static LightSettings lastApplied { get; set; }

		public static bool overrideActive { get; set; }


		private void OnEnable()
		{
			if (m_overrideAllLightParams)
			{
				overrideActive = true;
			}
		}

		private void OnDisable()
		{
			if (m_overrideAllLightParams)
			{
				overrideActive = false;
			}
			// Clearing lastApplied makes this component apply its settings again when it is
			// re-enabled.
			if (lastApplied == this)
			{
				lastApplied = null;
			}
		}

		private void LateUpdate()
		{
			if (lastApplied != this)
			{
				// A component with the override flag still applies while the override is active.
				if (!overrideActive || m_overrideAllLightParams)
				{
					loadLightParams(ref m_lightParams);
					lastApplied = this;
				}
			}
		}

		/// <summary>
		/// Only the fields that match the chosen ambient, reflection and fog modes are written, and
		/// the rest of RenderSettings keeps its earlier values. For example, fog density is left
		/// unchanged in Linear mode.
		/// </summary>
		private void loadLightParams(ref SLightParams lightParams)
		{
			//custom skybox
			RenderSettings.skybox = lightParams.skybox;

			//ambient lighting
			RenderSettings.ambientMode = lightParams.ambientSource;
			if (lightParams.ambientSource == AmbientMode.Trilight)
			{
				RenderSettings.ambientSkyColor = lightParams.ambientSkyColor;
				RenderSettings.ambientEquatorColor = lightParams.ambientEquatorColor;
				RenderSettings.ambientGroundColor = lightParams.ambientGroundColor;
			}
			else if (lightParams.ambientSource == AmbientMode.Skybox || lightParams.ambientSource == AmbientMode.Flat)
			{
				RenderSettings.ambientLight = lightParams.ambientLightColor;
			}
			RenderSettings.ambientIntensity = lightParams.ambientIntensity;

			//reflections and reflected light
			RenderSettings.defaultReflectionMode = lightParams.reflectionSource;
			if (lightParams.reflectionSource == DefaultReflectionMode.Custom)
			{
				RenderSettings.customReflection = lightParams.reflectionCustomCubemap;
			}
			RenderSettings.reflectionIntensity = lightParams.reflectionIntensity;
			RenderSettings.reflectionBounces = lightParams.reflectionBounces;

			//fog
			RenderSettings.fog = lightParams.usesFog;
			if (lightParams.usesFog == true)
			{
				RenderSettings.fogColor = lightParams.fogColor;
				RenderSettings.fogMode = lightParams.fogMode;
				if (lightParams.fogMode == FogMode.Exponential || lightParams.fogMode == FogMode.ExponentialSquared)
				{
					RenderSettings.fogDensity = lightParams.fogDensity;
				}
				else if (lightParams.fogMode == FogMode.Linear)
				{
					RenderSettings.fogStartDistance = lightParams.fogStartDistance;
					RenderSettings.fogEndDistance = lightParams.fogEndDistance;
				}
			}

			//sun and such
			RenderSettings.haloStrength = lightParams.haloStrength;
			RenderSettings.flareFadeSpeed = lightParams.flareFadeSpeed;
			RenderSettings.flareStrength = lightParams.flareStrength;
		}
	}
}

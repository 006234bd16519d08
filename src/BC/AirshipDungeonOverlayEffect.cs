/*
 * Moves this object and all its children between the "Default" and "OverlayFX" layers to follow
 * the global dungeonCameraRenderToTexture flag. Layers change only when the flag differs from the
 * cached value. The transforms are gathered once in Start, so children added later are not
 * switched.
 */
using UnityEngine;

namespace BC
{
	public class AirshipDungeonOverlayEffect : MonoBehaviour
	{
		bool m_dungeonTextureEffectOn = false;
		Transform[] transforms { get; set; }

		void Start()
		{
			transforms = GetComponentsInChildren<Transform>();
		}

		void Update()
		{
			if(m_dungeonTextureEffectOn != Singleton<GlobalVars>.Instance.dungeonCameraRenderToTexture
				&& transforms != null)
			{
				m_dungeonTextureEffectOn = Singleton<GlobalVars>.Instance.dungeonCameraRenderToTexture;
				
				var layer = (LayerMask)LayerMask.NameToLayer(m_dungeonTextureEffectOn ? "Default" : "OverlayFX");
				foreach(Transform t in transforms)
				{
					t.gameObject.layer = layer;
				}
			}
		}
	}
}

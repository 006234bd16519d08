/*
 * Fades the world map to night: it plays the tavern rest sound, enables the camera colour effect
 * and eases its blend from 0 up to 0.7 in a coroutine before finishing.
 */
using BC;
using System.Collections;
using UnityEngine.PostProcessing;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Fade worldmap from day to night.")]
	public class FadeToNight : FsmStateAction
	{
		public override void OnEnter()
		{
			BattleChasersApplication.Instance.StartCoroutine(Go());
		}

		private IEnumerator Go()
		{
			WorldMapCamera camera = BC.WorldMap.current.camera;

			AkSoundEngine.PostEvent("wm_harmsway_tavern_rest", base.Owner);

			float blend = 0f;
			camera.colorEffect.enabled = true;
			
			while (blend < 0.7f)
			{
				blend = Mathf.Lerp(blend, 0.7f, Time.deltaTime * 4f);
				
				// Easing only approaches 0.7, so the blend snaps to it once within 0.05, which
				// ends the loop.
				if (0.7f - blend <= 0.05f)
				{
					blend = 0.7f; 
				}
				
				camera.colorEffect.BlendAmount = blend; 
				
				yield return null;
			}
			
			base.Finish();
		}
	}
}

/*
 * Fades the world map from night to day by easing the camera colour effect's blend from 0.9 down
 * to 0 in a coroutine run on the application object, then plays the daybreak sound and finishes.
 */
using BC;
using System.Collections;
using UnityEngine.PostProcessing;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Fade worldmap from night to day.")]
	public class FadeToDay : FsmStateAction
	{
		public override void OnEnter()
		{
			BattleChasersApplication.Instance.StartCoroutine(Go());
		}
		
		private IEnumerator Go()
		{
			WorldMapCamera camera = BC.WorldMap.current.camera;

			float blend = 0.9f;

			while (blend > 0f)
			{
				// Each frame closes deltaTime × 4 of the remaining gap; at 60 fps that is about
				// 6.7%, so 0.9 becomes about 0.84.
				blend = Mathf.Lerp(blend, 0f, Time.deltaTime * 4f);

				if (blend <= 0.05f)
				{
					camera.colorEffect.enabled = false;
					blend = 0f; 
				}

				camera.colorEffect.BlendAmount = blend;

				yield return null;
			}

			camera.colorEffect.enabled = false;

			AkSoundEngine.PostEvent("day_break", base.Owner);

			base.Finish();
		}
	}
}

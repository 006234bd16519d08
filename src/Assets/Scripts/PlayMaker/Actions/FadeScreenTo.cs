/*
 * Starts a screen fade out to a colour over fadeTime seconds, then either finishes immediately or,
 * with waitUntilFinished, holds the state until that many unscaled seconds pass.
 */
using UnityEngine;

using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Fades the screen out into a color.")]
	public class FadeScreenTo : FsmStateAction
	{
		public override void Reset()
		{
			color = Color.black;
			fadeTime = 0.5f;
			waitUntilFinished = false;
			m_fadeTimeStart = 0f;
		}
		
		public override void OnEnter()
		{
			m_fadeTimeStart = Time.unscaledTime;
			BehaviourSingleton<ScreenFade>.Instance.FadeTo(this.color, this.fadeTime);
			if (!this.waitUntilFinished)
			{
				base.Finish();
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			// The wait uses unscaled time, so slowing or pausing the time scale does not lengthen
			// it; a fadeTime of 0 finishes on the first update.
			if (Slomo.HasTimePassedUnscaled(m_fadeTimeStart, fadeTime))
			{
				base.Finish();
			}
		}

		
		[Tooltip("Map Node to teleport to")]
		public Color color;
		
		[Tooltip("Time to fade out over")]
		public float fadeTime;
		
		[Tooltip("Wait to finish fade to move on to next action")]
		public bool waitUntilFinished;
		
		private float m_fadeTimeStart;
	}
}

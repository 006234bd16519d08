/*
 * Starts a screen fade in from a colour over fadeTime seconds. It finishes at once unless
 * waitUntilFinished is set, in which case it finishes once that many unscaled seconds have passed.
 */
using UnityEngine;

using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Fades the screen in from a color.")]
	public class FadeScreenFrom : FsmStateAction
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
			// The start time is taken here so OnUpdate measures the same span; for example,
			// fadeTime 0.5 started at 2.0 s ends the wait at 2.5 s.
			m_fadeTimeStart = Time.unscaledTime;
			BehaviourSingleton<ScreenFade>.Instance.FadeFrom(this.color, this.fadeTime, 0f);
			if (!this.waitUntilFinished)
			{
				base.Finish();
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
	
			if (Slomo.HasTimePassedUnscaled(m_fadeTimeStart, fadeTime))
			{
				base.Finish();
			}
			
		}	
		
		[Tooltip("Color to fade in from")]
		public Color color;
		
		[Tooltip("Time to fade in over")]
		public float fadeTime;
		
		[Tooltip("Wait to finish fade to move on to next action")]
		public bool waitUntilFinished;

		
		private float m_fadeTimeStart;		
	}
}

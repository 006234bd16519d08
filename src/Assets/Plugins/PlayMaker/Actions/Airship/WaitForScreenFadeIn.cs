/*
 * Finishes on the first update where the loading screen is hidden, the fade alpha is exactly 0 and
 * no movie is playing. A missing singleton counts as satisfied.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Wait for screen fo fade in.")]
	public class WaitForScreenFadeIn : FsmStateAction
	{
		public override void OnUpdate()
		{
			base.OnUpdate();

			bool isLoadingHidden = !BehaviourSingleton<LoadingScreen>.Exists || !BehaviourSingleton<LoadingScreen>.Instance.IsShown();
			// This is an exact comparison, so an alpha such as 0.001 keeps the action waiting.
			bool isFaded = !BehaviourSingleton<ScreenFade>.Exists || BehaviourSingleton<ScreenFade>.Instance.alpha == 0f;
            // This is true when no movie is playing or no movie player exists.
            bool isMoviePlaying = !BehaviourSingleton<MoviePlayer>.Exists || !BehaviourSingleton<MoviePlayer>.Instance.IsPlaying();

			if (isFaded && isLoadingHidden && isMoviePlaying) {
				Finish();
			}
		}
    }
}

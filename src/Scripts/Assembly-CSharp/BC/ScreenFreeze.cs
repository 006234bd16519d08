/*
 * Freezes the screen by copying the last rendered frame into a static texture shown on this
 * object's RawImage, then fades that image toward gray and dark. FreezeScreen acts only when the
 * requested state differs from the current one. Freezing starts a coroutine that captures the
 * frame, may turn off the main camera, shows the image and runs the callback before the fade.
 * Unfreezing, like disabling the component, goes through ClearFreeze, which stops the fade,
 * destroys the texture, turns back on any camera it turned off and hides the image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
	[RequireComponent(typeof(RawImage))] 
    public class ScreenFreeze : MonoBehaviour
    {
		const float MAX_DARKEN_EFFECT = 0.7f;

		private RawImage imageTexture {get; set;}
		private Camera queuedCamera {get; set;}

		[SerializeField]
		bool m_fadeToGray = true, m_darken = true;

		/// <summary>
		/// Static, so one capture is held for all instances; each freeze or clear replaces or
		/// destroys it.
		/// </summary>
		static Texture2D s_screenTexture;
		bool frozen {get; set;}

		// Use this for initialization
		void Awake ()
		{
			frozen = false;

			imageTexture = GetComponent<RawImage>();
			imageTexture.enabled = false;	
		}

		void OnDisable()
		{
			ClearFreeze ();
		}

		void ClearFreeze()
		{
			StopAllCoroutines ();
			frozen = false;
			if (s_screenTexture != null) {
				Destroy (s_screenTexture);
				s_screenTexture = null;
			}

			if (queuedCamera != null) {
				queuedCamera.enabled = true;
				queuedCamera = null;
			}

			imageTexture.enabled = false;
		}


		public bool ShouldShutOffCamera()
		{
			return !BehaviourSingleton<MoviePlayer>.Instance.IsPlaying();
		}

		System.Collections.IEnumerator doFreezeScreen(UnityEngine.Events.UnityAction onCompleteFreeze)
		{


			// ReadPixels copies from the frame being rendered, so the capture waits until
			// rendering of this frame has finished.
			yield return new WaitForEndOfFrame ();
			
			// in some circumstances we might double freeze so a quick fix is to just destroy the old texture
			if (s_screenTexture != null) {
				DestroyImmediate(s_screenTexture);
			}

			s_screenTexture = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, true);
			s_screenTexture.ReadPixels (new Rect (0, 0, Screen.width, Screen.height),0,0);
			s_screenTexture.Apply ();
			imageTexture.texture = s_screenTexture;

			// Set to nothing for maximum performance
			imageTexture.material.SetFloat ("_EffectAmount", 0);

			// The main camera stays on while a movie is playing; otherwise it is turned off and
			// remembered so ClearFreeze can turn it back on.
			if (ShouldShutOffCamera ()) {
				queuedCamera = Camera.main;
				if (queuedCamera != null) {
					queuedCamera.enabled = false;
				}
			}

			imageTexture.enabled = true;
			if (onCompleteFreeze != null) 
			{
				onCompleteFreeze ();
			}

			

			if (Singleton<GlobalVars>.Instance.immediateScreenFreeze) {
				if (m_fadeToGray) {
					imageTexture.material.SetFloat ("_EffectAmount", 1f);
				}
				if (m_darken) {
					imageTexture.color = new Color (0.3f, 0.3f, 0.3f, 1f);
				}
			}
			else {
				float effect = 0;
				while (effect < 1.0f) {
					// Uses unscaled time, so the fade takes about one real second even when the
					// time scale is zero.
					effect = Mathf.Min (1.0f, effect + Time.unscaledDeltaTime);
					if (m_fadeToGray) {
						imageTexture.material.SetFloat ("_EffectAmount", effect);
					}

					if (m_darken) {
						// Darkening stops updating once effect reaches 0.7, so the tint settles
						// near the last value below it, about 0.3 gray, the same as the immediate
						// path.
						if (effect < MAX_DARKEN_EFFECT) {
							imageTexture.color = new Color (1f - effect, 1f - effect, 1f - effect, 1f);
						}
					}
					
					yield return null;
				}
			}
		}

		public void FreezeScreen (bool freeze, UnityEngine.Events.UnityAction onCompleteFreeze = null)
		{
			if (frozen != freeze) {
				if (freeze) {
					frozen = true;
					StartCoroutine (doFreezeScreen (onCompleteFreeze));
				} else {
					ClearFreeze ();
				}
			}
		}
	}

}

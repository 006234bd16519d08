/*
 * Pushes the alpha field onto the object's materials whenever it changes, and can fade it linearly
 * in or out over a given time.
 */
using UnityEngine;
using System.Collections;

public class MaterialAlpha : MonoBehaviour
{
	private float mPreviousAlpha = 1f;

	public float alpha = 1f;

	private void Start ()
	{
		Apply();
	}

	private void Apply ()
	{
		mPreviousAlpha = alpha;
		gameObject.SetMaterialAlpha(alpha);
	}

	private void Update ()
	{
		if (mPreviousAlpha != alpha)
		{
			Apply();
		}
	}

	public void FadeOut (float time)
	{
		StartCoroutine(PerformFade(1f, 0f, time));
	}

	public void FadeIn (float time)
	{
		StartCoroutine(PerformFade(0f, 1f, time));
	}

	IEnumerator PerformFade (float a1, float a2, float fadeTime)
	{
		var perSecond = (a2 - a1) / fadeTime;
		alpha = a1;

		while (fadeTime > 0f)
		{
			// Unscaled time is used while timeScale is 0, so fades still complete while the game
			// is paused.
			var deltaTime = Time.timeScale == 0f ? Time.unscaledDeltaTime : Time.deltaTime;

			alpha += perSecond * deltaTime;
			fadeTime -= deltaTime;
			yield return null;
		}

		// Lands exactly on the target even if the last step overshot or fell short. A zero
		// duration skips the loop and sets the target directly.
		alpha = a2;
	}
}

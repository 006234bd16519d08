/*
 * Plays a list of logo objects one after another, fading each in, holding it and fading it out. It
 * steps a global loading phase shared through BattleChasersApplication. Each logo waits for that
 * phase to advance before fading in and before its hold, so whatever raises the phase decides when
 * each step may continue. UI input is suppressed every frame while this component exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
	[System.Serializable]
	public class Logos
	{
		public GameObject logoObject;
		public float fadeInTimeSeconds;
		public float showTimeSeconds;
		public float fadeOutTimeSeconds;
	}

	public class LogoSplash : MonoBehaviour
	{
		[SerializeField] List<Logos> m_logos = new List<Logos>();
		public static LogoSplash current { get; set; }
		public static bool isDone { get; private set; }

		private void Awake()
		{
			current = this;
			isDone = false;

			foreach (var entry in m_logos)
			{
				entry.logoObject.SetActive(false);
			}
		}

		private void OnDestroy()
		{
			if (current == this)
			{
				current = null;
			}
		}

		IEnumerator waitForPhase(int phaseNum)
		{
			while(BattleChasersApplication.Instance.globalSceneLoadingPhase < phaseNum)
			{
				yield return null;
			}
		}

		private IEnumerator Start()
		{
			SimpleTimer timer = new SimpleTimer();
			Logos currentEntry = null;
			// Waiting for phase + 1 means the first fade-in starts only after the phase is raised
			// from 0 to 1.
			BattleChasersApplication.Instance.globalSceneLoadingPhase = 0;
			int waitPhaseNum = BattleChasersApplication.Instance.globalSceneLoadingPhase + 1;

			foreach (var entry in m_logos)
			{
				currentEntry = entry;
				currentEntry.logoObject.SetActive(true);
				CanvasGroup currentCanvasGroup = currentEntry.logoObject.GetComponent<CanvasGroup>();

				currentCanvasGroup.alpha = 0f;
				yield return StartCoroutine(waitForPhase(waitPhaseNum));
				// Alpha rises linearly: with a 2 second fade, 0.5 seconds in gives 0.25. A zero
				// fade time skips the loop, and alpha is then set straight to 1.
				float alphaPerSecond = 1f / currentEntry.fadeInTimeSeconds;

				timer.Reset();
				while (timer.elapsedSeconds < currentEntry.fadeInTimeSeconds)
				{
					yield return null;
					currentCanvasGroup.alpha = (float)timer.elapsedSeconds * alphaPerSecond;
				}
				currentCanvasGroup.alpha = 1f;

				timer.Reset();
				BattleChasersApplication.Instance.globalSceneLoadingPhase++;
				waitPhaseNum = BattleChasersApplication.Instance.globalSceneLoadingPhase + 1;

				yield return StartCoroutine(waitForPhase(waitPhaseNum));
				
				while (timer.elapsedSeconds < currentEntry.showTimeSeconds)
				{
					yield return null;
				}

				alphaPerSecond = 1f / currentEntry.fadeOutTimeSeconds;
				timer.Reset();
				while (timer.elapsedSeconds < currentEntry.fadeOutTimeSeconds)
				{
					yield return null;
					currentCanvasGroup.alpha = 1f - (float)timer.elapsedSeconds * alphaPerSecond;
				}
				currentCanvasGroup.alpha = 0f;

				if (currentEntry != null)
					currentEntry.logoObject.SetActive(false);
			}

			isDone = true;
			// Setting the phase to int.MaxValue lets any waitForPhase loop still running finish.
			BattleChasersApplication.Instance.globalSceneLoadingPhase = int.MaxValue;
		}

		public void Update()
		{
			AirshipUIManager.Instance.SuppressUIInput();
		}
	}
}

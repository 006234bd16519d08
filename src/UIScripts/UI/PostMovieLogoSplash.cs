/*
 * Plays a sequence of logo screens, fading each in, holding it and fading it out in turn, then
 * sets the static isDone flag. Awake publishes the instance as current, hides every logo and
 * deactivates its own object, so the Start coroutine runs only once something activates it; while
 * active, Update suppresses UI input every frame.
 */
namespace BC
{
    using System.Collections.Generic;
    using UnityEngine;

    public class PostMovieLogoSplash : MonoBehaviour
    {
        [SerializeField]
        private List<Logos> m_logos = new List<Logos>();

        public static PostMovieLogoSplash current { get; set; }
        public static bool isDone { get; private set; }

        private void Awake()
        {
            current = this;
            isDone = false;

            foreach (Logos l in m_logos)
            {
                l.logoObject.SetActive(false);
            }

            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if( current == this )
            {
                current = null;
            }
        }

        /// <summary>
        /// Yields each frame until the application's global scene loading phase reaches phaseNum.
        /// </summary>
        private System.Collections.IEnumerator waitForPhase( int phaseNum )
        {
            while( BattleChasersApplication.Instance.globalSceneLoadingPhase < phaseNum )
            {
                yield return null;
            }
        }

        private System.Collections.IEnumerator Start()
        {
            Logos currentEntry = null;
            foreach (Logos entry in m_logos)
            {
                currentEntry = entry;
                currentEntry.logoObject.SetActive(true);

                CanvasGroup currentCanvasGroup = currentEntry.logoObject.GetComponent<CanvasGroup>();
                currentCanvasGroup.alpha = 0;
                float startTime = Time.time;
                // Alpha rises linearly over the fade time; e.g. a 0.5 second fade gives 2 per
                // second, so alpha is 0.5 after 0.25 seconds.
                float alphaPerSecond = 1.0f / currentEntry.fadeInTimeSeconds;
                float secondsElapsed = 0;

                while (secondsElapsed < currentEntry.fadeInTimeSeconds)
                {
                    yield return null;
                    secondsElapsed = Time.time - startTime;
                    currentCanvasGroup.alpha = secondsElapsed * alphaPerSecond;
                }
                // Set exactly, since the last frame of the fade can stop short of or past 1.
                currentCanvasGroup.alpha = 1;
                yield return new WaitForSeconds(currentEntry.showTimeSeconds);

                startTime = Time.time;
                secondsElapsed = 0;
                // The fade-out reuses fadeInTimeSeconds and the same rate, so both fades take
                // equal time.
                while (secondsElapsed < currentEntry.fadeInTimeSeconds)
                {
                    yield return null;
                    secondsElapsed = Time.time - startTime;
                    currentCanvasGroup.alpha = 1 - (secondsElapsed * alphaPerSecond);
                }
                currentCanvasGroup.alpha = 0;

                if (currentEntry != null)
                {
                    currentEntry.logoObject.SetActive(false);
                }

            }

            isDone = true;
        }

        public void Update()
        {
            Singleton<AirshipUIManager>.Instance.SuppressUIInput((int)AirshipUIManager.eUIInputSuppressionReason.LogoSplash);
        }
    }
}

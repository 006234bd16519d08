/*
 * Runs the first startup screen and moves on to the main menu. Awake finds the child UI objects
 * and registers listeners that show or hide the remote connect warning. The Start coroutine resets
 * the UI, waits for the global resources to load, and begins loading MainMenu. It sets isDone once
 * that load has started, and holds scene activation until LogoSplash reports done. Meanwhile
 * Update shows load progress, optional status text and elapsed time, and keeps the pause menu
 * suppressed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BC;
using System.Collections.Generic;
using TMPro;

namespace BC
{
    // A loading screen that is displayed the first time that the game starts up.
    public class InitialLoadingScreen : BehaviourSingleton<InitialLoadingScreen>
    {
        /// <summary>
        /// Static, so the string is created by the first instance only and reused by any later one.
        /// </summary>
        static private LocString loadingLocString { get; set; }

        private GameObject remoteConnectWarning { get; set; }

        private SimpleTimer timer { get; set; }

        private GameObject progressBarParent { get; set; }

        private ProgressBar progressBar { get; set; }

        private GameObject spinner { get; set; }

        private Animator spinnerAnimator { get; set; }

        private TextMeshProUGUI m_loadingText;
        private TextMeshProUGUI m_timerText;

        // Whether the startup has finished.
        static public bool isDone { get; set; }

        // Whether this object is available and is visible in the hierarchy.
        static public bool showing { get { return BehaviourSingleton<InitialLoadingScreen>.Exists && BehaviourSingleton<InitialLoadingScreen>.Instance.gameObject.activeInHierarchy; } }

        #region Initialization
        private void Awake()
        {
            // Reset before Start begins loading; other code can poll it to learn when the MainMenu
            // load has started.
            isDone = false;
            BehaviourSingleton<InitialLoadingScreen>.RegisterSingletonInstance(this);

            if (loadingLocString == null)
            {
                loadingLocString = new LocString("Global/loading");
            }

            // This is the only child lookup that is null-checked; the other children below are
            // expected to exist.
            remoteConnectWarning = gameObject.FindChildByName("RemoteConnectWarning");
            if (remoteConnectWarning != null)
            {
                remoteConnectWarning.gameObject.SetActive(false);
            }

            m_loadingText = gameObject.FindChildByName("LoadingText").GetComponent<TextMeshProUGUI>();
            m_timerText = gameObject.FindChildByName("TimerText").GetComponent<TextMeshProUGUI>();
            spinner = gameObject.FindChildByName("Spinner");
            spinnerAnimator = spinner.GetComponent<Animator>();
            progressBarParent = gameObject.FindChildByName("Progress");
            progressBar = progressBarParent.GetComponentInChildren<ProgressBar>();
            // Created in Awake, so both the logged load time and the on-screen timer count from
            // here.
            timer = new SimpleTimer();

            // Both listeners are removed in OnDestroy; the warning stays hidden until a
            // showTSSWarning event arrives.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("showTSSWarning", ShowRemoteConnectWarning);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("TSSLoaded", HideRemoteConnectWarning);
        }

        // Use this for initialization
        IEnumerator Start()
        {
            // Exactly one of the progress bar and the spinner is shown, depending on
            // showLoadingBar.
            progressBarParent.SetActive(Singleton<GlobalVars>.Instance.showLoadingBar);
            spinner.SetActive(!Singleton<GlobalVars>.Instance.showLoadingBar);

            var txt = gameObject.FindChildByName("AutoSaveText");
            if (txt != null)
            {
                // The visible text and the helper's key are set to the same string.
                txt.GetComponent<TextMeshProUGUI>().text = "GameIntro/AutoSavePC";
                txt.GetComponent<TextUIHelper>().key = "GameIntro/AutoSavePC";
            }

            TextMeshProUGUI versionText = gameObject.FindChildByName("VersionText").GetComponent<TextMeshProUGUI>();
            versionText.text = string.Empty;
            m_timerText.text = string.Empty;
            progressBar.percent = 0.0f;
            m_loadingText.text = string.Empty;
            spinnerAnimator.SetBool("Show", true);

            // Waiting one frame lets the reset UI render before the global load begins.
            yield return null;

            // Load code global to each scene.
            yield return StartCoroutine(BattleChasersApplication.Instance.LoadGlobalResources());

            UnityEngine.Debug.LogFormat("Initial Load: {0:0.0} seconds", timer.elapsedSeconds);

            // Set the status so that we know what was happening when the sidebar was active.
            Singleton<SimpleResourceProfiler>.Instance.SetStatus("Load MainMenu");

            // Very important: this must happen after the common UI asset bundle has been loaded.
            SceneLoadInfo loadInfo = new SceneLoadInfo("MainMenu", "global");
            // The scene load runs as its own coroutine, so this one polls isLoading instead of
            // waiting for it.
            StartCoroutine(loadInfo.LoadScene(LoadSceneMode.Single));

            // Wait until the scene has started loading.
            while (!loadInfo.isLoading)
            {
                yield return null;
            }

            // Set as soon as loading has begun, not when the main menu is active.
            isDone = true;

            // Adjust the settings of the main menu scene.
            if (!LogoSplash.isDone)
            {
                // Activation is held back so the main menu cannot replace this scene while the
                // logo splash is still running.
                loadInfo.asyncOperation.allowSceneActivation = false;
            }

            // Wait until the logo is done.
            while (!LogoSplash.isDone)
            {
                yield return null;
            }

            // Releases the held activation; if LogoSplash was already done, activation was never
            // blocked and this changes nothing.
            loadInfo.asyncOperation.allowSceneActivation = true;
        }

        private void OnDestroy()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("showTSSWarning", ShowRemoteConnectWarning);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("TSSLoaded", HideRemoteConnectWarning);

            BehaviourSingleton<InitialLoadingScreen>.DeregisterSingletonInstance(this);
        }
        #endregion Initialization

        #region Update
        private void Update()
        {
            // Suppress the pause menu until we're done.
            Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();

            // Update the text for this screen.
            if (Singleton<GlobalVars>.Instance.showLoadDetails)
            {
                m_loadingText.text = BattleChasersApplication.Instance.initDebugStatus;
            }
            else
            {
                m_loadingText.text = string.Empty;
            }

            // initPercentDone runs from 0 to 100 and the bar takes 0 to 1, so 45 becomes 0.45.
            progressBar.percent = BattleChasersApplication.Instance.initPercentDone / 100f;

            if (m_timerText != null && timer != null && Singleton<GlobalVars>.Instance.showLoadingTime)
            {
                // Whole seconds split into minutes and a two-digit remainder: 125.7 seconds gives
                // 125, which shows as 2:05.
                int seconds = (int)timer.elapsedSeconds % 60;
                int minutes = (int)timer.elapsedSeconds / 60;

                m_timerText.text = minutes.ToString() + ":" + seconds.ToString("00");
            }
        }
        #endregion Update

        #region Event callbacks
        private void ShowRemoteConnectWarning(GenericContainer data)
        {
            if (remoteConnectWarning != null)
            {
                remoteConnectWarning.SetActive(true);
            }
        }

        private void HideRemoteConnectWarning(GenericContainer data)
        {
            if (remoteConnectWarning != null)
            {
                remoteConnectWarning.SetActive(false);
            }
        }
        #endregion Event callbacks

        #region Scene switch preperation
        public void DisableBackground()
        {
            // Disables every Canvas under the top-level root, so canvases that belong to other
            // objects under the same root are hidden too.
            GameObject root = gameObject.transform.root.gameObject;
            Canvas[] canvases = root.GetComponentsInChildren<Canvas>();
            for (int i = 0; i < canvases.Length; ++i)
            {
                canvases[i].enabled = false;
            }
        }
        #endregion Scene switch preperation
    }
}

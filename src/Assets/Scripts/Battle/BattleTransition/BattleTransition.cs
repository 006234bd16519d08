/*
 * Plays the screen-shatter transition into a battle while a caller-supplied Callbacks object loads
 * it. Go starts Sequence as a coroutine on the application singleton. Sequence clones three hidden
 * template children (the shatter, the combo intro and the progress bar), takes a screenshot and
 * switches to this object's camera. It then calls the Callbacks in a fixed order: EarlyCallback,
 * LoadBattleCallback, IsLoadComplete polled each frame, FinalCallback, and later
 * PostCombatCallback through PostCombat. The clones follow the main camera, are detached while the
 * load runs, and are reattached to whichever camera is main afterwards before
 * BattleTransitionSelfDestruct removes them. loadingCombat blocks overlapping runs and is cleared
 * only when Sequence finishes.
 */
using System;
using BC;
using BCDungeon;
using UnityEngine;
using System.Collections;

public class BattleTransition : BehaviourSingleton<BattleTransition>
{
    public bool loadingCombat { get; set; }
    public Callbacks callbacks { get; private set; }

    private Camera m_battleStartCamera = null;
    private float m_startLoadingTime = 0.0f;
    private bool m_doingLoad = false;

    private bool m_battleManagerReady = false;
    private bool m_instancesCreated = false;

    private GameObject m_battleStartShatterGO;
    private GameObject m_battleStartComboGO;
    private GameObject m_progressBarGO;

    private GameObject m_battleStartShatterInstanceGO;
    private GameObject m_battleStartComboInstanceGO;
    private GameObject m_progressBarInstanceGO;

    private Animator breakAnimator = null;
    private Animator comboAnimator = null;
    private BattleTransitionProgressBar progressBar;

    private static Texture2D s_screenTexture = null;

    /// <summary>
    /// Finds the three templates by child name and hides them; the templates stay inactive and only
    /// their clones are ever shown.
    /// </summary>
    private void Awake()
    {
        BattleTransition.RegisterSingletonInstance(this);

        loadingCombat = false;

        m_battleStartShatterGO = this.gameObject.FindChildByName("BattleStart_Shatter", true);
        m_battleStartShatterGO.SetActive(false);
        m_battleStartShatterGO.SetRendererEnabled(false);

        m_battleStartComboGO = this.gameObject.FindChildByName("ComboIntro", true);
        m_battleStartComboGO.SetActive(false);
        m_battleStartComboGO.SetRendererEnabled(false);

        m_progressBarGO = this.gameObject.FindChildByName("StandaloneProgressBar", true);
        m_progressBarGO.SetActive(false);
        m_progressBarGO.SetRendererEnabled(false);
    }

    /// <summary>
    /// The camera on this object stays disabled except between the camera swap in Sequence and the
    /// end of the load.
    /// </summary>
    private void Start()
    {
        m_battleStartCamera = this.GetComponent<Camera>();
        m_battleStartCamera.enabled = false;
    }

    /// <summary>
    /// Destroys only the clones still referenced; after ClearInstances the references are null, so
    /// clones handed to BattleTransitionSelfDestruct are left to destroy themselves.
    /// </summary>
    private void OnDestroy()
    {
        if (m_battleStartComboInstanceGO != null) { Destroy(m_battleStartComboInstanceGO); }
        if (m_battleStartShatterInstanceGO != null) { Destroy(m_battleStartShatterInstanceGO); }
        if (m_progressBarInstanceGO != null) { Destroy(m_progressBarInstanceGO); }

        BattleTransition.DeregisterSingletonInstance(this);
    }

    /// <summary>
    /// Clones all three templates within one frame; m_instancesCreated makes repeat calls do
    /// nothing until ClearInstances resets it.
    /// </summary>
    private void CreateInstances()
    {
        if (!m_instancesCreated)
        {
            m_battleStartComboInstanceGO = Instantiate(m_battleStartComboGO) as GameObject;
            m_battleStartComboInstanceGO.SetActive(true);
            m_battleStartComboInstanceGO.SetRendererEnabled(false);
            comboAnimator = m_battleStartComboInstanceGO.GetComponent<Animator>();

            m_battleStartShatterInstanceGO = Instantiate(m_battleStartShatterGO) as GameObject;
            m_battleStartShatterInstanceGO.SetActive(true);
            m_battleStartShatterInstanceGO.SetRendererEnabled(false);
            breakAnimator = m_battleStartShatterInstanceGO.GetComponent<Animator>();

            m_progressBarInstanceGO = Instantiate(m_progressBarGO) as GameObject;
            m_progressBarInstanceGO.SetActive(true);
            m_progressBarInstanceGO.SetRendererEnabled(false);
            progressBar = m_progressBarInstanceGO.GetComponent<BattleTransitionProgressBar>();

            m_instancesCreated = true;
        }
    }

    /// <summary>
    /// Same cloning as CreateInstances, but it yields one frame after each clone, so the work
    /// spreads over three frames and the flag is set only after the last yield.
    /// </summary>
    private System.Collections.IEnumerator CreateInstancesSequence()
    {
        if (!m_instancesCreated)
        {
            m_battleStartComboInstanceGO = Instantiate(m_battleStartComboGO) as GameObject;
            m_battleStartComboInstanceGO.SetActive(true);
            m_battleStartComboInstanceGO.SetRendererEnabled(false);
            comboAnimator = m_battleStartComboInstanceGO.GetComponent<Animator>();

            yield return null;

            m_battleStartShatterInstanceGO = Instantiate(m_battleStartShatterGO) as GameObject;
            m_battleStartShatterInstanceGO.SetActive(true);
            m_battleStartShatterInstanceGO.SetRendererEnabled(false);
            breakAnimator = m_battleStartShatterInstanceGO.GetComponent<Animator>();

            yield return null;

            m_progressBarInstanceGO = Instantiate(m_progressBarGO) as GameObject;
            m_progressBarInstanceGO.SetActive(true);
            m_progressBarInstanceGO.SetRendererEnabled(false);
            progressBar = m_progressBarInstanceGO.GetComponent<BattleTransitionProgressBar>();

            yield return null;

            m_instancesCreated = true;
        }
    }

    /// <summary>
    /// Drops references without destroying anything, so the next Sequence creates fresh clones
    /// while the old ones finish on their own.
    /// </summary>
    private void ClearInstances()
    {
        m_battleStartComboInstanceGO = null; comboAnimator = null;
        m_battleStartShatterInstanceGO = null; breakAnimator = null;
        m_progressBarInstanceGO = null; progressBar = null;
        m_instancesCreated = false;
    }

    /// <summary>
    /// A call made while a transition is running is ignored, and its callbacks are discarded.
    /// </summary>
    public void Go(int fightsNum, Callbacks _callbacks)
    {
        if (!loadingCombat)
        {
            loadingCombat = true;
            callbacks = _callbacks;

            BattleChasersApplication.Instance.StartCoroutine(Sequence(fightsNum));
        }
    }

    /// <summary>
    /// fightsNum above 1 selects the combo variant; for example, 3 sets the "Combo" bool and the
    /// "Global/combo" label, while 1 gives "Global/battle".
    /// </summary>
    public IEnumerator Sequence(int fightsNum)
    {
		m_doingLoad = false;
        m_battleManagerReady = false;

        // The listener is registered before any yield, so a "battleManagerReady" event raised at
        // any point during the transition still sets the flag checked later.
        SimpleEventSystem.Instance.RegisterEventListener("battleManagerReady",
            OnBattleManagerReady);

        yield return StartCoroutine(CreateInstancesSequence());

        if (comboAnimator != null)
        {
            try
            {
                comboAnimator.SetBool("Combo", fightsNum > 1);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message + ex.StackTrace);
            }
        }

        TMPro.TextMeshProUGUI text = m_battleStartComboInstanceGO.gameObject.FindChildByName("TextMeshPro Text", true).GetComponent<TMPro.TextMeshProUGUI>();
        text.text = Localization.Instance.Get(fightsNum > 1 ? "Global/combo" : "Global/battle");

        // These take place in other scenes so don't wait if their not in a dungeon
        if (DungeonMaster.Instance.currentDungeon != null) {
            // Wait for the combat scene to exist.
            while(!DungeonMaster.Instance.CombatSceneExists()) { yield return null; }
        }

        // The texture is static, so only the newest screenshot is kept across transitions; the
        // previous one is destroyed before its replacement is allocated.
        if (s_screenTexture != null)
        {
            Destroy(s_screenTexture);
        }
        s_screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
        // Waiting for the end of the frame lets ReadPixels copy the fully rendered frame; the
        // texture is allocated even when screenshots are turned off.
        yield return new WaitForEndOfFrame();

        if (GlobalVars.Instance.useShatterScreenshot)
        {
            s_screenTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
            s_screenTexture.Apply();

            // sharedMaterial is changed in place, so every renderer that uses this material shows
            // the screenshot.
            m_battleStartShatterInstanceGO.GetComponent<Renderer>().sharedMaterial.mainTexture = s_screenTexture;
        }

        // All cameras under the main camera's object are disabled and remembered, so the same set
        // can be re-enabled after the load.
        Camera oldCamera = Camera.main;
        Camera[] oldCameras = null;
        if (oldCamera != null)
        {
            oldCameras = oldCamera.gameObject.GetComponentsInChildren<Camera>();
            foreach (var camera in oldCameras)
            {
                camera.enabled = false;
            }
        }

        m_battleStartCamera.enabled = true;

        // Camera.main is read again after the old cameras were disabled, so the overlays attach to
        // whichever enabled camera is main at that point.
        GameObject mc = Camera.main.gameObject;

        GameObject inputSuppressorObj = new GameObject("BattleTransitionInputSuppressor");
        inputSuppressorObj.AddComponent<BattleTransitionInputSuppressor>();

        // With worldPositionStays false, each clone keeps its template's local offset and
        // therefore sits in front of that camera.
        m_battleStartShatterInstanceGO.transform.SetParent(mc.transform, false);
        m_battleStartShatterInstanceGO.SetRendererEnabled(true);

        m_battleStartComboInstanceGO.transform.SetParent(mc.transform, false);
        m_battleStartComboInstanceGO.SetRendererEnabled(true);

        m_progressBarInstanceGO.transform.SetParent(mc.transform, false);
        m_progressBarInstanceGO.SetRendererEnabled(true);

        inputSuppressorObj.transform.SetParent(mc.transform, false);

        yield return null;

        // EarlyCallback runs one frame after the overlays become visible.
        callbacks.EarlyCallback();

        SimpleEventSystem.Instance.NotifyEvent("DisableCharacterShaders");
        SimpleEventSystem.Instance.NotifyEvent("combatShatterStart");

        if(breakAnimator != null)
        {
            breakAnimator.SetTrigger("Start");
        }

        if (comboAnimator != null)
        {
            comboAnimator.SetTrigger("Start");
            AkSoundEngine.PostEvent("battle_combo", this.gameObject);
        }

        if (breakAnimator != null)
        {
            // Loading waits until layer 0 of the shatter animator enters a state tagged
            // "LoadTheBattle"; without a shatter animator it starts at once.
            while (!breakAnimator.GetCurrentAnimatorStateInfo(0).IsTag("LoadTheBattle"))
            {
                yield return null;
            }
        }

        // remember the relative position of these game objects and detach them from the camera
        Vector3 pos = m_battleStartShatterInstanceGO.transform.localPosition;
        // The saved local poses are reapplied to the new main camera after the load;
        // SetParent(null, true) keeps each world pose meanwhile.
        Quaternion rot = m_battleStartShatterInstanceGO.transform.localRotation;
        m_battleStartShatterInstanceGO.transform.SetParent(null, true);

        Vector3 comboPos = m_battleStartComboInstanceGO.transform.localPosition;
        Quaternion comboRot = m_battleStartComboInstanceGO.transform.localRotation;
        m_battleStartComboInstanceGO.transform.SetParent(null, true);

        Vector3 progressPos = m_progressBarInstanceGO.transform.localPosition;
        Quaternion progressRot = m_progressBarInstanceGO.transform.localRotation;
        m_progressBarInstanceGO.transform.SetParent(null, true);

        inputSuppressorObj.transform.SetParent(null, true);

        {
            // The progress bar gets the start time so that it can delay showing itself.
            callbacks.LoadBattleCallback();
            progressBar.doingLoad = true;
            progressBar.startLoadingTime = Time.unscaledTime;
        }

        // Polled once per frame; the coroutine stays here until the Callbacks report completion.
        while (!callbacks.IsLoadComplete())
        {
            yield return null;
        }

        callbacks.FinalCallback();

        if (oldCameras != null)
        {
            foreach (var cam in oldCameras)
            {
                cam.enabled = true;
            }
        }

        // Any of the remembered cameras destroyed during the load are no longer in the scene,
        // which is why the loop below waits until some camera becomes main.
        m_battleStartCamera.enabled = false;

        if (Camera.main == null)
        {
            Debug.Log("Yielding due to null main camera.");
        }

        while (Camera.main == null)
        {
            yield return null;
        }

        mc = Camera.main.gameObject;

        {
            // Reattaching with the saved local rotation and position puts each overlay where it
            // was relative to the old camera.
            m_battleStartShatterInstanceGO.transform.SetParent(mc.transform, false);
            m_battleStartShatterInstanceGO.transform.localRotation = rot;
            m_battleStartShatterInstanceGO.transform.localPosition = pos;

            m_battleStartComboInstanceGO.transform.SetParent(mc.transform, false);
            m_battleStartComboInstanceGO.transform.localRotation = comboRot;
            m_battleStartComboInstanceGO.transform.localPosition = comboPos;

            m_progressBarInstanceGO.transform.SetParent(mc.transform, false);
            m_progressBarInstanceGO.transform.localRotation = progressRot;
            m_progressBarInstanceGO.transform.localPosition = progressPos;
        }

        // Set by OnBattleManagerReady, which may already have run during the earlier waits.
        while (!m_battleManagerReady)
        {
            yield return null;
        }

        if (breakAnimator != null)
        {
            breakAnimator.SetTrigger("BattleLoaded");
        }

        BattleTransitionSelfDestruct selfDestruct = m_battleStartShatterInstanceGO.AddComponent<BattleTransitionSelfDestruct>();
        // Only the shatter's self-destruct raises "combatShatterEnd", so that event fires once for
        // each transition.
        selfDestruct.notifyEvent = true; // have this one start the event

        if (comboAnimator != null)
        {
            comboAnimator.SetTrigger("BattleLoaded");
        }

        selfDestruct = m_battleStartComboInstanceGO.AddComponent<BattleTransitionSelfDestruct>();
        selfDestruct.notifyEvent = false;

        selfDestruct = m_progressBarInstanceGO.AddComponent<BattleTransitionSelfDestruct>();
        selfDestruct.notifyEvent = false;

        // The input suppressor is reattached and self-destructs like the overlays, so input stays
        // suppressed until their timers expire.
        inputSuppressorObj.transform.SetParent(mc.transform, false);
        selfDestruct = inputSuppressorObj.AddComponent<BattleTransitionSelfDestruct>();
        selfDestruct.notifyEvent = false;

        // Clearing doingLoad makes the progress bar hide itself on its next Update.
        progressBar.doingLoad = false;

        ClearInstances();

        // Cleared last so that Go accepts a new transition only after every step above has run.
        loadingCombat = false;
    }

    /// <summary>
    /// Removes itself after the first event; each Sequence registers it again.
    /// </summary>
    private void OnBattleManagerReady(GenericContainer data)
    {
        m_battleManagerReady = true;

        SimpleEventSystem.Instance.DeregisterEventListener("battleManagerReady",
            OnBattleManagerReady);
    }

    /// <summary>
    /// callbacks is nulled after use, so PostCombatCallback runs at most once for each Go, and
    /// calls made before Go do nothing.
    /// </summary>
    public void PostCombat()
    {
        if (callbacks != null)
        {
            callbacks.PostCombatCallback();

            callbacks = null;
        }
    }

    /// <summary>
    /// Implemented by the caller of Go; Sequence requires IsLoadComplete to become true eventually,
    /// or the transition never ends.
    /// </summary>
    public abstract class Callbacks
    {
        public abstract void EarlyCallback();
        public abstract void LoadBattleCallback();
        public abstract bool IsLoadComplete();
        public abstract void FinalCallback();
        public abstract void PostCombatCallback();
    }
}

/*
 * Boots and runs the game's persistent application object. Before the first scene loads, a static
 * hook reads layered config files, creates one DontDestroyOnLoad GameObject carrying this
 * component and caches it as Instance. Awake then registers patch tables and, unless the first
 * scene is named "loading", starts LoadGlobalResources. That coroutine runs InitGameData, loads
 * the global UI scenes in stages gated by globalSceneLoadingPhase, and finally waits on the
 * resource system while the intro movie plays. Afterwards the object pumps manager updates and
 * volume changes each frame, and offers settings switching, scene patch lookups, credits and the
 * return-to-main-menu teardown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using BC;
using BCDungeon;
using AssetBundles;
using Rewired;

using SybeNix.MutliplatformLib;


public class BattleChasersApplication : MonoBehaviour
{
    /// <summary>
    /// Set from the EventSystem child of the persistent GlobalCommon root in InitGlobalCommonScene;
    /// null until then, or when that child is missing.
    /// </summary>
    public UnityEngine.EventSystems.EventSystem defaultEventSystem { get; set; }

    /// <summary>
    /// Captured in OnBeforeSceneLoad as the scene active at launch; startingSceneName lowercases
    /// its name so every comparison against it is case-insensitive.
    /// </summary>
    public static Scene startingScene { get; private set; }
    public static string startingSceneName
    {
        get { return startingScene.name.ToLower(); }
    }

    /// <summary>
    /// True whenever the launch scene is not named "loading" in any case. It makes phase waits
    /// return at once, skips the RequestLoad pass in LoadRecords, and skips the intro movie and the
    /// post-movie splash.
    /// </summary>
    public static bool editorPlayHackMode { get; private set; }
    /// <summary>
    /// Reset to false at startup; LoadResourcesAndPlayIntroMovie plays the movie in the foreground
    /// only when this has since been set to true and the debug skip flag is off.
    /// </summary>
    public static bool firstTimeIn { get; set; }

    /// <summary>
    /// Sound bank refs keyed by bank id, created in Awake and ticked every Update; AddRefSoundbank
    /// and ReleaseSoundbank need Awake to have run first, since the dictionary is null before that.
    /// </summary>
    private static Dictionary<string, SoundBankRef> DynamicSoundbanks { get; set; }

    public Rewired.Player playerInput { get; private set; }

    /// <summary>
    /// True when the active scene at Awake is "loading"; then Awake does not start
    /// LoadGlobalResources and OnGUI hides the init status label.
    /// </summary>
    private bool suppressAutoInit { get; set; }

    private bool firstUpdateAfterGlobalScenesLoaded { get; set; }

    /// <summary>
    /// initComplete is set at the end of LoadResourcesAndPlayIntroMovie, globalResourcesLoaded
    /// after the global scenes and preloaded bundles; either one makes LoadGlobalResources return
    /// immediately, so a call after loading does nothing.
    /// </summary>
    public bool initComplete { get; set; }
    public bool globalResourcesLoaded { get; set; }
    /// <summary>
    /// Progress text and a percent from 0 to 100, written through SetInitStatus; OnGUI draws the
    /// text, while the percent is only stored.
    /// </summary>
    public string initDebugStatus { get; set; }
    public float initPercentDone { get; set; }

    /// <summary>
    /// Last values pushed to the sound engine; Update compares them against GlobalVars each frame
    /// and sends only the ones that changed.
    /// </summary>
    public float lastVolumeMaster { get; private set; }
    public float lastVolumeMusic { get; private set; }
    public float lastVolumeSfx { get; private set; }
    public float lastVolumeVoice { get; private set; }

    /// <summary>
    /// Gate counter for LoadGlobalResources: the coroutine raises it once per stage and then waits
    /// for it to reach one more, so each later stage proceeds only after this public setter raises
    /// it again. Ignored when editorPlayHackMode is true.
    /// </summary>
    public int globalSceneLoadingPhase { get; set; }

    public bool loadingCredits { get; private set; }
    /// <summary>
    /// True only while UnloadUnusedAssets is waiting on Resources.UnloadUnusedAssets.
    /// </summary>
    public static bool isUnloadingUnusedAssets { get; private set; }

    public int debugLoadLoopCycleNum { get; set; }

    /// <summary>
    /// Resources path of the text asset whose contents GetBuildString returns.
    /// </summary>
    public const string CHANGELIST_NUMBER_PATH = "Config/BuildSettings/Changelist";
    
    /// <summary>
    /// Always returns false, whatever object is passed.
    /// </summary>
    public bool EarlyOutFromAwake(GameObject go)
    {
        return false;
    }

    /// <summary>
    /// Polls each frame until the resource system, the fighter combat resource manager and scene
    /// loading are all idle, then yields on Unity's unload so callers can wait on this coroutine
    /// for completion. If any of them stays busy, this keeps waiting.
    /// </summary>
    public static IEnumerator UnloadUnusedAssets()
    {
        while (ResourceSystem.Instance.isLoading || FighterCombatResourceManager.Instance.isLoading || SceneLoadInfo.loadInProgress)
        {
            // can't unload while anything is loading
            yield return null;
        }

        isUnloadingUnusedAssets = true;
        yield return Resources.UnloadUnusedAssets();
        isUnloadingUnusedAssets = false;
    }

    /// <summary>
    /// Records a status message and percent for the loading label; the text is reassigned only when
    /// it differs, while the percent is always overwritten.
    /// </summary>
    private void SetInitStatus(string statusMsg, float percent)
    {
        if (statusMsg != initDebugStatus)
            initDebugStatus = statusMsg;

        initPercentDone = percent;
    }



    /// <summary>
    /// Runs once before the first scene loads, so config, logging setup and the persistent
    /// application object exist before any scene object wakes. Any exception in the setup goes to
    /// FatalError.Halt instead of propagating.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void OnBeforeSceneLoad()
    {
        firstTimeIn = false;

        SimpleResourceProfiler.Instance.SetStatus("Startup");

        startingScene = SceneManager.GetActiveScene();

        // Launching from any scene other than "loading" switches on the shortcut mode checked
        // throughout loading.
        editorPlayHackMode = startingSceneName != "loading";

        try
        {
            // Load in shared config file if it exists.
            GlobalVars.Instance.RunTextAsset("Config/SharedConfig");

            // Also load in Windows shared config file
            GlobalVars.Instance.RunTextAsset("Config/SharedConfig-Windows");

            // The retail file and the BCDev file below are gated by flags read only after the
            // preceding config files have run, so those earlier files decide whether the later
            // ones load.
            if (GlobalVars.Instance.loadRetailConfig)
                GlobalVars.Instance.RunTextAsset("Config/SharedConfig-RETAIL");

            // Load debug BC.cfg GlobalVars config file if it exists.
            string debugConfigFileName = Application.dataPath + "/../BC.cfg";
            // The path is built from Application.dataPath plus "/..", so BC.cfg is looked up
            // beside the data folder rather than inside it.
            GlobalVars.Instance.RunFile(debugConfigFileName, true);

            // Allow BCDev config overriding the normal one
            if (GlobalVars.Instance.debugAllowBCDevCfgFile)
            {
                // Load a Dev config file if it exists.
                debugConfigFileName = Application.dataPath + "/../BCDev.cfg";
                GlobalVars.Instance.RunFile(debugConfigFileName);
            }

            // Both branches keep full stack traces for exceptions; the flag only decides whether
            // asserts, errors, logs and warnings carry script-only traces or none.
            if (GlobalVars.Instance.alwaysLogStackTrace == true)
            {
                Application.SetStackTraceLogType(LogType.Assert, StackTraceLogType.ScriptOnly);
                Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.ScriptOnly);
                Application.SetStackTraceLogType(LogType.Exception, StackTraceLogType.Full);
                Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.ScriptOnly);
                Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.ScriptOnly);
            }
            else
            {
                Application.SetStackTraceLogType(LogType.Assert, StackTraceLogType.None);
                Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.None);
                Application.SetStackTraceLogType(LogType.Exception, StackTraceLogType.Full);
                Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
                Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
            }

            // AddComponent on this new active object runs the component's Awake immediately, so
            // Awake executes before mInstance is assigned below and cannot rely on Instance.
            GameObject go = new GameObject("BattleChasersApplication");

            go.AddComponent<BattleChasersApplication>();
            go.AddComponent<BC.TitleSafeAreaDisplay>();
            go.AddComponent<QualitySelectorManager>();
            // When SteamManager support is enabled but it reports not initialized, the app quits
            // and returns before the object is marked persistent or stored as Instance.
            if (GlobalVars.Instance.enableSteam == true)
            {
                go.AddComponent<SteamManager>();
                if (!SteamManager.Initialized)
                {
                    Debug.LogError("Steam not initialized; exiting.");
                    Application.Quit();
                    return;
                }
                go.AddComponent<SteamStatsAndAchievements>();
            }
            DontDestroyOnLoad(go);

            // Instance becomes available from here on; OnAfterSceneLoad dereferences it.
            mInstance = go.GetComponent<BattleChasersApplication>();

            // Player settings load last, after the application object and its companion components
            // exist.
            BCPlayerSettings.Instance.LoadSettings();
        }
        catch (Exception e)
        {
            BC.FatalError.Halt(e);
        }
    }
    /// <summary>
    /// Runs after the first scene has loaded and forwards to the instance, which verifies that
    /// scene.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void OnAfterSceneLoad()
    {
        Instance.AfterSceneLoad();
    }

    private static BattleChasersApplication mInstance;
    public static BattleChasersApplication Instance
    {
        get
        {
            return mInstance;
        }
    }

    /// <summary>
    /// Loads all data needed before any global scene, in order: the bundle directory and manifest,
    /// frame rate, localization, level and stat tables, fighter effect dependencies, the reflected
    /// record load, fonts, preloaded fighters and finally configs. Each nested coroutine is
    /// awaited, so every step starts only after the previous one finished.
    /// </summary>
    private IEnumerator InitGameData()
    {
        AssetBundleManager.SetSourceAssetBundleDirectory("/AssetBundles/" + AssetBundles.Utility.GetPlatformName() + "/");

        // should be the first thing ever, since it loads the asset bundle manifests.
        AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
        // A null request leaves nothing to wait on, and loading continues without yielding.
        if (request != null)
        {
            yield return StartCoroutine(request);
            Debug.Log("Done loading manifest, initializing ABM");
        }

        Application.targetFrameRate = GlobalVars.Instance.targetFrameRate;

        // Update overwrites this every frame, keeping the app running in the background only while
        // a loading screen is showing.
        Application.runInBackground = true;

        Coroutine co;
        co = StartCoroutine(Localization.Instance.Initialize());
        if (co != null)
            yield return co;

        //Pre-load LevelUp XP Table
        LevelXP.Instance.Load();


        // Enemy level progression based on party
        EnemyStatsModifierByLevel.Instance.Load();

        // Adjustment to XP based on Level Difference between fighter and enemy levels.
        XPAdjustmentForLevelDifference.Instance.Load();

        // Adjustment to Damage based on Level Difference between attacker and defender levels.
        DamageAdjustmentForLevelDifference.Instance.Load();

        FighterRecord.LoadFighterEffectDependencies();

        Debug.Log(GetSystemInfoString(true));

        // Percent values passed to SetInitStatus climb through the whole startup: 3 and 6 here, 9
        // to 23 for the global scenes and bundles, then 25 to 100 for the resource system.
        SetInitStatus("Load Records", 3.0f);
        co = StartCoroutine(LoadRecords());
        if (co != null)
            yield return co;

        LocalizationFontManager.Instance.Initialize();

        Debug.Log("Preloading fighters");
        // preloadFighters is a comma-separated id list; an id with no matching record returns null
        // and is skipped.
        foreach (string fighterId in GlobalVars.Instance.preloadFighters.Split(','))
        {
            FighterRecord fighter = BaseRecord<FighterRecord>.Find(fighterId);
            if (fighter != null)
            {
                fighter.AddRefResources();
                fighter.AddRefCombatResources();
            }
        }

        SetInitStatus("Load Configs", 6.0f);

        LoadConfigs();
    }

    /// <summary>
    /// Sets up the instance: sentinel volumes, the sound bank map, the platform manager, event
    /// listeners and the resource and scene patch tables, all before LoadGlobalResources is started
    /// here, so the patches are registered before any load this object starts.
    /// </summary>
    private void Awake()
    {
        // Starting from -1 makes the first Update comparison differ for master, music and sfx
        // unless GlobalVars also holds -1, so those volumes get pushed to the sound engine.
        lastVolumeSfx = lastVolumeMusic = lastVolumeMaster = -1;

        DynamicSoundbanks = new Dictionary<string, SoundBankRef>();

        if (PlatformManager.Instance == null)
            PlatformManager.Initialize();

        suppressAutoInit = SceneManager.GetActiveScene().name.ToLower() == "loading";

        // OnDestroy removes these listeners again with the same delegates.
        SimpleEventSystem.Instance.RegisterEventListener("LoadConfig", LoadConfigHandler);
        SimpleEventSystem.Instance.RegisterEventListener("saveFailed", this.OnSaveFailed);

        LoadResourcePatchConfig();
        LoadScenePatchConfig();
        SetNeverUnloadAssetBundles();

        if (!suppressAutoInit)
            StartCoroutine(LoadGlobalResources());

        GameStats.Init();
    }

    /// <summary>
    /// Set flag to an asset bundle never be unloaded
    /// </summary>
    private void SetNeverUnloadAssetBundles()
    {
        // Bundle names must match exactly; "global" is also the bundle that LoadGlobalScene and
        // loadCreditsSequence take scenes from.
        AssetBundleInfo.Instance.NeverUnload("dn_templates");
        AssetBundleInfo.Instance.NeverUnload("global");
        AssetBundleInfo.Instance.NeverUnload("tutorials");
        AssetBundleInfo.Instance.NeverUnload("records");
        AssetBundleInfo.Instance.NeverUnload("gamemanual");
        AssetBundleInfo.Instance.NeverUnload("fishing");
        AssetBundleInfo.Instance.NeverUnload("menuassets");
    }

    /// <summary>
    /// Unity runs Start as a coroutine: it polls until a CombatCommonManager exists, calls Init
    /// once, then waits until that manager reports initialized.
    /// </summary>
    private IEnumerator Start()
    {
        while (CombatCommonManager.current == null)
            yield return null;

        CombatCommonManager.current.Init();
        while (!CombatCommonManager.current.isInit)
            yield return null;
    }

    /// <summary>
    /// Mirrors Awake: cleans up the platform manager if present and removes both event listeners so
    /// the event system keeps no delegates to a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (PlatformManager.Instance != null)
            PlatformManager.Instance.Cleanup();

        SimpleEventSystem.Instance.DeregisterEventListener("LoadConfig", LoadConfigHandler);
        SimpleEventSystem.Instance.DeregisterEventListener("saveFailed", this.OnSaveFailed);
    }

    /// <summary>
    /// Runs the switch as a coroutine on this persistent object because it spans two frames.
    /// </summary>
    public void SwitchToVideoSettings(VideoSettings settings)
    {
        StartCoroutine(switchVideoSettings(settings));
    }

    /// <summary>
    /// Applies video settings over two frames: first a fullscreen 800x600, then one frame later the
    /// requested size and fullscreen mode. The monitor index is written to PlayerPrefs under
    /// UnitySelectMonitor before each step.
    /// </summary>
    private IEnumerator switchVideoSettings(VideoSettings settings)
    {
        // Title-safe scale takes effect at once through GlobalVars, independent of the resolution
        // change.
        GlobalVars.Instance.titleSafeScale = settings.titleSafe;
        
        PlayerPrefs.SetInt("UnitySelectMonitor", settings.screenIndex);

        // Set to go FireFly sloppy res to get around a problem where we can only go fullscreen at 
        // non-standard resolutions
        Screen.SetResolution(800, 600, true);

        // Set the V-Sync
        QualitySettings.vSyncCount = settings.vsyncEnabled ? 1 : 0;

        // Wait a frame to let the renderers settle
        yield return null;

        // Now set the real request
        PlayerPrefs.SetInt("UnitySelectMonitor", settings.screenIndex);
        Screen.SetResolution(settings.screenWidth, settings.screenHeight, settings.fullscreen);
    }


    /// <summary>
    /// Applies post-processing, the Unity quality level and the game's own quality selector level,
    /// then reapplies vsync from the stored video settings, because switching a Unity quality level
    /// also applies that level's vsync count.
    /// </summary>
    public void SwitchToGraphicsSettings(GraphicsSettings settings)
    {
        if (settings.postEffectsQuality == GraphicsSettings.PostFXQuality.Off)
        {
            // force OFF with global var
            GlobalVars.Instance.forceDisableSingleStackPostProcessing = true;
        }
        else
        {
            GlobalVars.Instance.forceDisableSingleStackPostProcessing = false;

            // On Direct3D 9 any request other than Off is lowered to LowQuality before being
            // stored as the integer quality.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Direct3D9)
                settings.postEffectsQuality = GraphicsSettings.PostFXQuality.LowQuality;

            GlobalVars.Instance.singleStackPostProcessingQuality = (int)settings.postEffectsQuality;
        }

        //Set unity quality level
        for (int i = 0; i < QualitySettings.names.Length; i++)
        {
            // Unity level names are compared with spaces removed against the enum name, so a level
            // named "Medium Quality" matches MediumQuality. With no match the current level stays;
            // the true argument also applies expensive changes.
            if (QualitySettings.names[i].Replace(" ", string.Empty) == settings.quality.ToString())
            {
                QualitySettings.SetQualityLevel(i, true);
                break;
            }
        }
        // Maps the three named qualities to selector levels 1 to 3; any other enum value leaves
        // qualitySelectorLevel as it was.
        switch (settings.quality)
        {
            case GraphicsSettings.GraphicsQuality.LowQuality:
                GlobalVars.Instance.qualitySelectorLevel = 1;
                break;
            case GraphicsSettings.GraphicsQuality.MediumQuality:
                GlobalVars.Instance.qualitySelectorLevel = 2;
                break;
            case GraphicsSettings.GraphicsQuality.HighestQuality:
                GlobalVars.Instance.qualitySelectorLevel = 3;
                break;
        }
        QualitySettings.vSyncCount = BCPlayerSettings.Instance.Video.vsyncEnabled ? 1 : 0;
    }

    public void SwitchToGameSettings(GameSettings settings)
    {
        GlobalVars.Instance.enableTutorials = settings.tutorialsEnabled;
        GlobalVars.Instance.enableSubtitles = settings.subtitlesEnabled;
    }

    /// <summary>
    /// Each volume is multiplied by 10 and written as text, e.g. masterVolume 7 becomes "70".
    /// Update then sees the changed GlobalVars values and forwards them to the sound engine.
    /// </summary>
    public void SwitchToAudioSettings(BC.AudioSettings settings)
    {
        GlobalVars.Instance.Set("volumeMaster", (settings.masterVolume * 10.0f).ToString());
        GlobalVars.Instance.Set("volumeMusic", (settings.musicVolume * 10.0f).ToString());
        GlobalVars.Instance.Set("volumeSfx", (settings.sfxVolume * 10.0f).ToString());
        GlobalVars.Instance.Set("volumeVoice", (settings.voiceVolume * 10.0f).ToString());
    }

    public void SwitchToLanguageSettings(LanguageSettings settings)
    {
        // A non-blank debugForceLanguage wins: the chosen text and audio languages are then
        // ignored.
        if (MyExtensionMethods.Blank(GlobalVars.Instance.debugForceLanguage))
        {
            Localization.Instance.SetLanguage(settings.language);
            Localization.Instance.SetAudioLanguage(settings.audioLanguage);
        }
    }



    /// <summary>
    /// Returns at once when editorPlayHackMode is true; otherwise polls each frame until
    /// globalSceneLoadingPhase reaches phaseNum. Passing int.MaxValue waits until the counter is
    /// set to that value.
    /// </summary>
    private IEnumerator waitForPhase(int phaseNum)
    {
        if (!editorPlayHackMode)
        {
            while (globalSceneLoadingPhase < phaseNum)
                yield return null;
        }
    }

    /// <summary>
    /// Drives global startup as stages separated by phase gates: InitGameData, then GlobalCommon,
    /// then BigBookUI and VendorUI, then full loads of preloaded bundles, then the final gate.
    /// After each increment it waits for the counter to reach one more, e.g. after raising it from
    /// 0 to 1 it waits for 2, which nothing in this coroutine sets.
    /// </summary>
    public IEnumerator LoadGlobalResources()
    {
        if (initComplete || globalResourcesLoaded)
            yield break;

        SimpleResourceProfiler.Instance.SetStatus("InitGameData");
        Coroutine co = StartCoroutine(InitGameData());
        if (co != null)
            yield return co;

        string error;
        AssetBundleManager.GetLoadedAssetBundle("dn_templates", out error);

        globalSceneLoadingPhase++;
        if (!editorPlayHackMode)
            yield return StartCoroutine(waitForPhase(globalSceneLoadingPhase+1));


        SimpleResourceProfiler.Instance.SetStatus("GlobalCommon");
        SetInitStatus("Load GlobalCommon", 9.0f);
        co = StartCoroutine(LoadGlobalScene("GlobalCommon"));
        if (co != null)
            yield return co;

        yield return null; // give the scene time to fully initialize.
        SetInitStatus("Init GlobalCommon", 12.0f);
        // Runs before suppression starts, so InputSchemeManager has already been initialized with
        // the player when StartSuppressingSchemes is called. The suppression lasts until
        // LoadResourcesAndPlayIntroMovie ends it.
        InitGlobalCommonScene();
        InputSchemeManager.Instance.StartSuppressingSchemes(this, InputSchemeType.ALL);

        globalSceneLoadingPhase++;
        if (!editorPlayHackMode)
            yield return StartCoroutine(waitForPhase(globalSceneLoadingPhase+1));

        SimpleResourceProfiler.Instance.SetStatus("BigBookUI");
        SetInitStatus("Load BigBookUI", 15.0f);
        co = StartCoroutine(LoadGlobalScene("BigBookUI"));
        if (co != null)
            yield return co;

        yield return null; // give the scene time to fully initialize.
        SetInitStatus("Init BigBookUI", 18.0f);
        // BigBookUI and VendorUI share one phase: both load and initialize before the next gate.
        InitGlobalScene("BigBookUI");

        SimpleResourceProfiler.Instance.SetStatus("VendorUI");
        SetInitStatus("Load VendorUI", 21.0f);
        co = StartCoroutine(LoadGlobalScene("VendorUI"));
        if (co != null)
            yield return co;

        yield return null; // give the scene time to fully initialize.
        SetInitStatus("Init VendorUI", 22.0f);
        InitGlobalScene("VendorUI");


        globalSceneLoadingPhase++;
        if (!editorPlayHackMode)
            yield return StartCoroutine(waitForPhase(globalSceneLoadingPhase+1));


        // preloadAssetBundles is a comma-separated list; entries are trimmed and blank ones
        // skipped, e.g. "a, ,b" loads a and b. Each bundle finishes its full load before the next
        // is requested.
        string[] assetBundles = GlobalVars.Instance.preloadAssetBundles.Split(',');
        if (assetBundles.Length > 0)
        {
            var timer = new SimpleTimer();

            foreach (var _assetBundle in assetBundles)
            {
                string assetBundle = _assetBundle.Trim();
                if (assetBundle.Blank()) continue;

                SimpleResourceProfiler.Instance.SetStatus("Fully Load " + assetBundle);

                SetInitStatus("Fully Load " + assetBundle, 23.0f);
                // A frame passes before each request so the new status text can be drawn.
                yield return null;
                var req = ResourceSystem.Instance.FullyLoadAssetBundleAsync(assetBundle);

                while (!req.isDone)
                {
                    yield return null;
                }
            }
            Debug.LogFormat("BattleChasersApplication full asset bundle loads - took {0}ms", timer.elapsedMS);
        }

        // Final gate: in normal launches this waits until globalSceneLoadingPhase is set to
        // int.MaxValue.
        if (!editorPlayHackMode)
            yield return StartCoroutine(waitForPhase(int.MaxValue));

        globalResourcesLoaded = true;

        // If we're not playing the intro movie at the main menu start, do it here.
        if (!GlobalVars.Instance.playIntroMovieAtMainMenuStart)
        {
            // Only when the intro is not deferred to the main menu does this coroutine load
            // resources, play the movie and set initComplete here.
            yield return StartCoroutine(LoadResourcesAndPlayIntroMovie());
        }
        // Shows the post-movie splash and waits until it reports done, then drops the initial
        // loading background and hides the splash.
        if (!editorPlayHackMode)
        {
            PostMovieLogoSplash.current.gameObject.SetActive(true);
            while (!PostMovieLogoSplash.isDone)
            {
                yield return null;
            }
            InitialLoadingScreen.Instance.DisableBackground();

            PostMovieLogoSplash.current.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Requests the resource system's queued loads, waits two seconds, starts the intro movie and
    /// reports progress until the loads finish. It then applies the saved language, waits for
    /// fonts, loads GlobalResources, sets initComplete and ends input suppression, returning only
    /// once the movie stops playing.
    /// </summary>
    public IEnumerator LoadResourcesAndPlayIntroMovie()
    {
        if (initComplete)
        {
            yield break;
        }

        SimpleResourceProfiler.Instance.SetStatus("ResourceSystem");
        SetInitStatus("ResourceSystem", 25.0f);

        var loadTimer = new SimpleTimer();

        ResourceSystem.Instance.RequestLoads();

        // this is to ensure we don't see the fade to black too quickly and that the loops
        //          have started to spin at a decent speed so it looks peppy. If the loops start up
        //          *after* they have been playing on the platform logo they start off all slow and
        //          then gradually speed up while visible.
        yield return new WaitForSeconds(2.0f);

        // Play intro movie
        if (!editorPlayHackMode)
        {
            ScreenFade.Instance.FadeFromBlack(0.5f);
            // Play it in the foreground if they have never watched it and aren't skipping it, otherwise just start the background
            bool playInBackground = !firstTimeIn || GlobalVars.Instance.debugDoNotForceWatchIntro;
            MoviePlayer.Instance.PlayMovie("Video/2d-intro-1080.mp4", false, "cut_intro_2d", false, playInBackground);
            // When the movie is not deferred to the main menu, the logo splash is hidden now that
            // the movie has started.
            if (!GlobalVars.Instance.playIntroMovieAtMainMenuStart)
            {
                LogoSplash.current.gameObject.SetActive(false);
            }
        }

        // wait until the global resources are done loading, while updating the debug text
        while (ResourceSystem.Instance.isLoading)
        {
            int resourcePercent = (int)ResourceSystem.Instance.percentComplete;
            // Maps resource progress onto the remaining 25 to 100 range of the init bar, e.g. 40
            // percent complete gives 25 + 75*40/100 = 55.
            float overallPercent = 25.0f + (((75.0f * ResourceSystem.Instance.percentComplete) / 100.0f));
            string assetBundle = ResourceSystem.Instance.loadingFromAssetBundle;
            string assetPath = ResourceSystem.Instance.loadingAsset;

            SetInitStatus(string.Format("ResourceSystem {0}% -- {1} {2}", resourcePercent, assetBundle, assetPath), overallPercent);
            yield return null;
        }
        SimpleResourceProfiler.Instance.SetStatus("Fonts/Language");
        // The saved language is applied only if player settings loaded; its fonts must then finish
        // loading before GlobalResources loads.
        if (BCPlayerSettings.Instance.settingsLoaded)
        {
            LanguageSettings.SwitchToSettings(BCPlayerSettings.Instance.Language);
            while (!LocalizationFontManager.Instance.fontsLoaded)
            {
                // make sure the fonts are fully loaded before continuing.
                yield return null;
            }
        }
        SimpleResourceProfiler.Instance.SetStatus("GlobalResources");
        GlobalResources.Instance.Load();
        

        // From here both LoadGlobalResources and this coroutine return immediately if called
        // again.
        initComplete = true;
        SetInitStatus(string.Empty, 100.0f);

        Debug.LogFormat("BattleChasersApplication.LoadGlobalResources - ResourceSystem load took {0}ms", loadTimer.elapsedMS);

        // Ends the suppression started after GlobalCommon initialized, before waiting on the
        // movie, so input schemes are active while it plays.
        InputSchemeManager.Instance.EndSuppressAllSchemes();

        while (MoviePlayer.isPlaying)
        {
            yield return null;
        }
        
    }

    #region GlobalScene Stuff
    /// <summary>
    /// Loads a scene additively from the global bundle and polls the operation until done. A null
    /// request logs an error and returns, and InitGlobalScene then halts when the scene's root
    /// object is missing.
    /// </summary>
    private IEnumerator LoadGlobalScene(string sceneName)
    {
        SimpleTimer timer = new SimpleTimer();
        AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync("global", sceneName, true);
        if (request == null)
        {
            Debug.LogErrorFormat("Failed to load {0}", sceneName);
            yield break;
        }

        while (!request.IsDone())
        {
            yield return null;
        }
    }

    // We make the global scene persistent to reduce sequences where we need to unload global assets (which
    // can proc resource reloads).
    private GameObject InitGlobalScene(string sceneName)
    {
        // The leading slash limits the search to root objects, so each global scene's root must be
        // named exactly after the scene.
        GameObject go = GameObject.Find("/" + sceneName);
        if (go != null)
        {
            // The build index is read before DontDestroyOnLoad, which moves the object out of its
            // scene and changes go.scene.
            int buildIndex = go.scene.buildIndex;
            DontDestroyOnLoad(go);

            // Scenes outside the build list, such as those loaded from asset bundles, have a
            // negative index and are left loaded; otherwise the emptied scene is unloaded by
            // index.
            if ( buildIndex >= 0 )
            {
                SceneManager.UnloadScene(buildIndex);
            }
        }
        else
        {
            FatalError.Halt(string.Format("Couldn't find root object named '{0}'. Did the {1} scene not load?", sceneName, sceneName));
        }
        return go;
    }

    /// <summary>
    /// Finishes GlobalCommon setup: persists its root, picks up its EventSystem, disables its
    /// PlayMaker GUI, then creates the input player and initializes the input, airship UI,
    /// slow-motion, callback and localization audio systems in order. playerInput stays null until
    /// this runs, which Update checks.
    /// </summary>
    private void InitGlobalCommonScene()
    {
        GameObject globalCommonGO = InitGlobalScene("GlobalCommon");
        if (globalCommonGO != null)
        {
            GameObject defaultEventSystemGO = globalCommonGO.FindChildByName("EventSystem", true);
            if (defaultEventSystemGO != null)
                defaultEventSystem = defaultEventSystemGO.GetComponent<EventSystem>();
            else
                defaultEventSystem = null;

            SquashPlayMakerGUI(globalCommonGO);
        }

        // Setup our input system
        playerInput = ReInput.players.GetPlayer(GlobalVars.Instance.currentPlayerId);
        InputSchemeManager.Instance.Initialize(playerInput);

        AirshipUIManager.Instance.Initialize();

        Slomo.Instance.Initialize();

        CallbackManager.Init();
        Localization.Instance.InitializeAudio();
    }
    #endregion // GlobalScene stuff

    /// <summary>
    /// Skips verification when launched straight into GlobalCommon or CombatCommon; any other
    /// starting scene goes to FatalError.VerifyScene.
    /// </summary>
    private void AfterSceneLoad()
    {
        if (startingScene.name.ToLower() == "globalcommon" || startingScene.name.ToLower() == "combatcommon")
            return;

        FatalError.VerifyScene(startingScene);
    }

    /// <summary>
    /// Log callback that halts the game on exceptions only, appending the stack trace; every other
    /// log type is ignored.
    /// </summary>
    public static void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            FatalError.Halt(logString + "\n\nSTACK TRACE:\n\n" + stackTrace.ToString());
        }
    }

    /// <summary>
    /// Reads the changelist text asset: undecorated returns the raw text even if blank, decorated
    /// prefixes "v.", e.g. text 1234 gives "v.1234". A missing asset, or blank text when decorated,
    /// yields an empty string.
    /// </summary>
    public static string GetBuildString(bool decorated = true)
    {
        string buildString = string.Empty;

        // load changelist info from Resources
        var asset = Resources.Load(CHANGELIST_NUMBER_PATH, typeof(TextAsset));
        if (asset != null)
        {
            TextAsset text = asset as TextAsset;
            string line = text.ToString();
            if (!decorated) return line;
            if (!line.Blank())
                buildString = string.Format("v.{0}", line);
        }

        return buildString;
    }

    /// <summary>
    /// Disables every PlayMakerGUI in all loaded scenes, including components on inactive objects,
    /// then the static instance, which can live in the DontDestroyOnLoad scene that
    /// SceneManager.GetSceneAt does not enumerate.
    /// </summary>
    public void SquashPlayMakerGUIs()
    {
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (scene.isLoaded && scene.rootCount > 0)
            {
                foreach (GameObject rootObject in scene.GetRootGameObjects())
                {
                    var scripts = rootObject.GetComponentsInChildren<PlayMakerGUI>(true).Select(x => x.gameObject);

                    foreach (var name in scripts)
                        SquashPlayMakerGUI(name);
                }
            }
        }

        if (PlayMakerGUI.Instance != null)
            SquashPlayMakerGUI(PlayMakerGUI.Instance.gameObject);
    }

    /// <summary>
    /// Turns off the component and each of its drawing and cursor options; objects without a
    /// PlayMakerGUI are ignored.
    /// </summary>
    public void SquashPlayMakerGUI(GameObject go)
    {
        PlayMakerGUI g = go.GetComponent<PlayMakerGUI>();
        if (g != null)
        {
            g.enabled = false;
            g.controlMouseCursor = false;
            g.drawStateLabels = false;
            g.enableGUILayout = false;
            g.filterLabelsWithDistance = false;
            g.GUITextStateLabels = false;
            g.GUITextureStateLabels = false;
        }
    }

    /// <summary>
    /// Creates the bank ref on first use of an id, then calls AddRef, so repeated calls for one id
    /// all go to the same entry.
    /// </summary>
    public static void AddRefSoundbank(string bankId)
    {
        if (!DynamicSoundbanks.ContainsKey(bankId))
        {
            DynamicSoundbanks[bankId] = new SoundBankRef(bankId);
        }

        DynamicSoundbanks[bankId].AddRef();
    }

    /// <summary>
    /// Releases one reference on a known bank; unknown ids are ignored. The entry stays in the
    /// dictionary and keeps being updated each frame.
    /// </summary>
    public static void ReleaseSoundbank(string bankId)
    {
        if (DynamicSoundbanks.ContainsKey(bankId))
        {
            DynamicSoundbanks[bankId].Release();
        }
    }

    /// <summary>
    /// Builds a multi-line hardware report; expanded adds device identity and feature support.
    /// Every "@" is replaced with "at" at the end, including any inside device or GPU names, e.g.
    /// the CPU line reads "Cores: 8 at 3200MHz".
    /// </summary>
    public static string GetSystemInfoString(bool expanded = false)
    {
        string info = "SYSTEM INFO\n---------\n";

        if (expanded)
        {
            info += string.Format("Device:\n  {0} {1}: {2}\n", SystemInfo.deviceType, SystemInfo.deviceModel, SystemInfo.deviceName);
            info += "--------\n";
        }

        info += "OS:\n   " + SystemInfo.operatingSystem + "\n";
        info += "--------\n";

        info += string.Format("CPU:\n   {0}, Cores: {1} @ {2}MHz\n", SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.processorFrequency);
        info += "--------\n";

        info += string.Format("GPU:\n   {0} - {1}\n", SystemInfo.graphicsDeviceType, SystemInfo.graphicsDeviceName);
        info += string.Format("    {0} {1}\n", SystemInfo.graphicsDeviceVersion, SystemInfo.graphicsMemorySize);
        info += "--------\n";

        info += string.Format("Memory:\n   {0}MB\n", SystemInfo.systemMemorySize);
        info += "--------\n";

        if (expanded)
        {
            info += string.Format("     RenderTargetCount: {0}\n", SystemInfo.supportedRenderTargetCount);
            info += string.Format("     Compute Shaders?: {0}\n", SystemInfo.supportsComputeShaders);
            info += string.Format("     Cubemap Arr Textures?: {0}\n", SystemInfo.supportsCubemapArrayTextures);
            info += string.Format("     Image Effects?: {0}\n", SystemInfo.supportsImageEffects);
            info += string.Format("     Shadows?: {0}\n", SystemInfo.supportsShadows);
            info += string.Format("     Sparse Textures?: {0}\n", SystemInfo.supportsSparseTextures);
            info += "--------\n";
        }

        info = info.Replace("@", "at");
        return info;
    }

    /// <summary>
    /// Per-frame pump: keeps the app running in the background only during loading screens, ticks
    /// the singletons and every sound bank, mirrors console visibility into input suppression,
    /// forwards changed volumes and applies Unity's listener volume.
    /// </summary>
    private void Update()
    {
        Application.runInBackground = InitialLoadingScreen.showing || LoadingScreen.showing;

        AssetBundleInfo.Instance.Update();
        CallbackManager.Instance.DoUpdate();
        ResourceSystem.Instance.DoUpdate();
        Slomo.Instance.Update();
        AirshipUIManager.Instance.Update();
        
        foreach (var soundBank in DynamicSoundbanks.Values)
        {
            soundBank.Update();
        }

        bool consoleVisible = false;
        if (Tilde.DrawerConsole.Exists)
        {
            consoleVisible = Tilde.DrawerConsole.InstanceNoCreate.Visible;
        }
        // Console visibility reaches input only once playerInput exists, that is after
        // GlobalCommon initialization.
        if (playerInput != null)
            if (consoleVisible)
            {
                InputSchemeManager.Instance.debugSuppressGameInput = true;
            }
            else
            {
                InputSchemeManager.Instance.debugSuppressGameInput = false;
            }

        // Each volume goes to the sound engine only after it is initialized and only when it
        // differs from the last value sent.
        if (AkSoundEngine.IsInitialized())
        {
            if (lastVolumeMaster != GlobalVars.Instance.volumeMaster)
            {
                AkSoundEngine.SetRTPCValue("volume_master", GlobalVars.Instance.volumeMaster);
                lastVolumeMaster = GlobalVars.Instance.volumeMaster;
            }
            if (lastVolumeMusic != GlobalVars.Instance.volumeMusic)
            {
                AkSoundEngine.SetRTPCValue("volume_music", GlobalVars.Instance.volumeMusic);
                lastVolumeMusic = GlobalVars.Instance.volumeMusic;
            }
            if (lastVolumeSfx != GlobalVars.Instance.volumeSfx)
            {
                AkSoundEngine.SetRTPCValue("volume_sfx", GlobalVars.Instance.volumeSfx);
                lastVolumeSfx = GlobalVars.Instance.volumeSfx;
            }
            if (lastVolumeVoice != GlobalVars.Instance.volumeVoice)
            {
                AkSoundEngine.SetRTPCValue("volume_vo", GlobalVars.Instance.volumeVoice);
                lastVolumeVoice = GlobalVars.Instance.volumeVoice;
            }
        }
        // unityVolume is divided by 100, e.g. 80 gives AudioListener.volume 0.8.
        AudioListener.volume = GlobalVars.Instance.unityVolume / 100.0f;

        PlatformManager.Instance.OnUpdate();
    }

    /// <summary>
    /// Input scheme updates run after all Update calls, and only once the manager exists.
    /// </summary>
    private void LateUpdate()
    {
        if(InputSchemeManager.Exists)
        {
            InputSchemeManager.Instance.Update();
        }
    }

    /// <summary>
    /// Draws the init status text in a 200x60 box at the bottom-right corner while it is non-blank,
    /// unless the launch was from the "loading" scene; also forwards OnGUI to the airship UI.
    /// </summary>
    private void OnGUI()
    {
        if (!suppressAutoInit)
        {
            string curDebugLabel = initDebugStatus;
            if (!curDebugLabel.Blank())
            {
                GUI.color = Color.white;
                GUI.Label(new Rect(Screen.width - 200, Screen.height - 60, 200, 60), curDebugLabel);
            }
        }

        if (AirshipUIManager.Exists)
        {
            AirshipUIManager.Instance.OnGUI();
        }
    }

    #region Records stuff

    /// <summary>
    /// Set once every record class has loaded from data.
    /// </summary>
    public bool recordsDoneLoading { get; set; }

    /// <summary>
    /// Loads every record type by reflection: unless editorPlayHackMode is on, each class first
    /// queues its data via RequestLoad and the resource system loads it all; then each class parses
    /// with LoadFromData(All) and logs its Count. Every listed type needs public static
    /// RequestLoad, LoadFromData and Count, possibly inherited, or the lookup returns null and the
    /// call throws.
    /// </summary>
    private IEnumerator LoadRecords()
    {
        SimpleTimer timer = new SimpleTimer();

        SimpleTimer totalTimer = new SimpleTimer();

        // Both passes follow this order, so reordering changes which records are already loaded
        // when each LoadFromData runs.
        var recordClasses = new[]
        {
            typeof(CombatEffectRecord),
            typeof(CombatBuffRecord),
            typeof(CombatPhaseRecord),
            typeof(EnchantmentRecord),
            typeof(AbilityRecord),
            typeof(PerkRecord),
            typeof(BeastPerkRecord),
            typeof(DungeonEffectRecord),
            typeof(SkillRecord),
            typeof(ItemRecord),
            typeof(FighterRecord),
            typeof(ObjectiveRecord),
            typeof(StoryActorRecord),
            typeof(ResourceRecord),
            typeof(RecipeRecord),
            typeof(CombatCalloutRecord),
            typeof(FishRecord),
            typeof(CraftingStationTypeRecord),
            typeof(MapRegionRecord),
            typeof(UIArtRecord),
            typeof(VendorEntryRecord),
            typeof(LoreRecord),
            typeof(LoreChainRecord),
            typeof(DungeonCodexRecord),
            typeof(AwardablePerkPointRecord),
            typeof(ProgressionRecord),
            typeof(CombatBonusRecord),
            typeof(DungeonRecord),
            typeof(AchievementRecord),
            typeof(BeastmasterQuestRecord),
            typeof(TutorialRecord),
            typeof(FontRecord),
            typeof(TipRecord),
            typeof(CodeRewardsRecord),
            typeof(RestConversationRecord),
        };
        if (!editorPlayHackMode)
        {
            foreach (var recClass in recordClasses)
            {
                timer.Reset();
                var requestLoad = recClass.GetMethod("RequestLoad", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                requestLoad.Invoke(null, new object[] { });
            }

            ResourceSystem.Instance.RequestLoads();

            while (ResourceSystem.Instance.isLoading)
            {
                yield return null;
            }
        }

        foreach (var recClass in recordClasses)
        {
            try
            {
                timer.Reset();
                var loadFromData = recClass.GetMethod("LoadFromData", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                loadFromData.Invoke(null, new object[] { ELoadRecordFlag.All });
                Debug.LogFormat("Loaded {0} {1}s - {2}ms", recClass.GetProperty("Count", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null), recClass.Name, timer.elapsedMS);
            }
            catch (TargetInvocationException tie)
            {
                // Reflection wraps exceptions thrown by LoadFromData; the inner one is rethrown so
                // the coroutine fails with the real error type.
                throw tie.InnerException;
            }
        }

        recordsDoneLoading = true;

        Debug.LogFormat("All Records loaded - {0}ms", totalTimer.elapsedMS);
    }

    #endregion

    /// <summary>
    /// Builds a 101-entry table of perk points earned per level from Config/perks. Each line is
    /// "min-max,points" or "level,points", e.g. "10-12,2" sets levels 10, 11 and 12 to 2 and "5,1"
    /// sets level 5 to 1. Unlisted levels stay 0, a missing file passes a table of zeros, and a
    /// level outside 0 to 100 throws IndexOutOfRangeException.
    /// </summary>
    private void LoadPerksConfig()
    {
        Debug.Log("Loading Perks Config");

        int[] perkLevels = new int[101];
        TextAsset perkResource = Resources.Load<TextAsset>("Config/perks");
        if (perkResource != null)
        {
            string[] lines = perkResource.text.Split('\n');
            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];
                line = line.TrimStart(" \t".ToCharArray());
                line = line.TrimEnd(" \t\r".ToCharArray());

                // A dash anywhere marks a range line, so this test comes before the plain comma
                // case; lines with neither, such as blank lines, are skipped.
                if (line.IndexOf('-') != -1)
                {
                    string[] split = line.Split(',');
                    string[] range = split[0].Split('-');
                    int min = Convert.ToInt32(range[0]);
                    int max = Convert.ToInt32(range[1]);
                    int earned = Convert.ToInt32(split[1]);

                    for (int levelIdx = min; levelIdx <= max; levelIdx++)
                        perkLevels[levelIdx] = earned;
                }
                else if (line.IndexOf(',') != -1)
                {
                    string[] split = line.Split(',');
                    int level = Convert.ToInt32(split[0]);
                    int earned = Convert.ToInt32(split[1]);

                    perkLevels[level] = earned;
                }
            }
        }

        PerkPointsManager.SetPerkLevels(perkLevels);
    }

    /// <summary>
    /// Reads Config/ResourcePatch into a map of "from,to" pairs handed to the resource system;
    /// blank and # lines are skipped. The whole line is lowercased, values included, and a
    /// duplicate key throws from Dictionary.Add.
    /// </summary>
    private void LoadResourcePatchConfig()
    {
        Debug.Log("Loading Resources Patch Config");

        var result = new Dictionary<string, string>();
        TextAsset configResource = Resources.Load<TextAsset>("Config/ResourcePatch");
        if (configResource != null)
        {
            string[] lines = configResource.text.Split('\n');
            foreach (var _line in lines)
            {
                string line = _line.Trim().ToLower();
                if (line.Blank() || line.StartsWith("#"))
                    continue;

                var split = line.Split(',');

                result.Add(split[0], split[1]);
            }
        }

        ResourceSystem.Instance.SetPatches(result);
    }

    /// <summary>
    /// Reads Config/ScenePatch into m_scenePatches; only the room key is lowercased, the value
    /// keeps its case. Values are split on "|" later, e.g. "Cave01,dungeon2|Cave01b" maps cave01 to
    /// room Cave01b in bundle dungeon2. A duplicate key throws.
    /// </summary>
    private void LoadScenePatchConfig()
    {
        // Clearing first means the table holds only this file's entries after each call.
        m_scenePatches.Clear();
        TextAsset configResource = Resources.Load<TextAsset>("Config/ScenePatch");
        if (configResource != null)
        {
            string[] lines = configResource.text.Split('\n');
            foreach (var _line in lines)
            {
                string line = _line.Trim();
                if (line.Blank() || line.StartsWith("#"))
                    continue;

                var split = line.Split(',');
                Debug.LogFormat("Replacing room {0} in asset bundle {1}", split[0], split[1]);
                m_scenePatches.Add(split[0].ToLower(), split[1]);
            }
        }
    }

    /// <summary>
    /// Scene configs keyed by asset name and scene patches keyed by lowercase room name, both kept
    /// for the object's lifetime.
    /// </summary>
    private Dictionary<string, TextAsset> m_sceneConfigs = new Dictionary<string, TextAsset>();
    private Dictionary<string, string> m_scenePatches = new Dictionary<string, string>();
    /// <summary>
    /// Loads the perk table, then indexes every text asset under Config/Scene by name; when two
    /// assets share a name, the first one returned is kept.
    /// </summary>
    private void LoadConfigs()
    {
        LoadPerksConfig();

        Debug.Log("Loading Scene Configs");
        TextAsset[] configs = Resources.LoadAll<TextAsset>("Config/Scene");
        if (configs != null)
        {
            foreach (var textAsset in configs)
            {
                string configName = textAsset.name;
                if (!m_sceneConfigs.ContainsKey(configName))
                {
                    m_sceneConfigs.Add(configName, textAsset);
                }
            }
        }

        Debug.Log("Done loading configs");
    }

    /// <summary>
    /// Handler for the "LoadConfig" event: runs the named scene config only when the event data
    /// carries LoadConfigName.
    /// </summary>
    private void LoadConfigHandler(GenericContainer data)
    {
        string sceneConfigName;
        if (data.Get("LoadConfigName", out sceneConfigName))
            LoadConfig(sceneConfigName);
    }

    /// <summary>
    /// Runs a cached scene config through GlobalVars; names match case-sensitively and unknown
    /// names are ignored.
    /// </summary>
    public void LoadConfig(string sceneConfigName)
    {
        if (m_sceneConfigs.ContainsKey(sceneConfigName))
        {
            GlobalVars.Instance.RunTextAsset(m_sceneConfigs[sceneConfigName]);
        }
    }

    /// <summary>
    /// Case-insensitive, since keys were lowercased when loaded.
    /// </summary>
    public bool IsScenePatched(string roomName)
    {
        string key = roomName.ToLower();

        return m_scenePatches.ContainsKey(key);
    }

    /// <summary>
    /// Outputs default to the inputs; a patched room replaces both from the "bundle|room" value. A
    /// value without "|" throws at split[1].
    /// </summary>
    public void GetPatchedSceneAndAssetBundle(string roomName, string assetBundleName, out string newRoomName, out string newAssetBundleName)
    {
        newRoomName = roomName;
        newAssetBundleName = assetBundleName;
        string key = roomName.ToLower();
        if (m_scenePatches.ContainsKey(key))
        {
            Debug.LogFormat("Loading patched room {0} as {1} instead.", key, m_scenePatches[key]);

            string[] split = m_scenePatches[key].Split('|');
            newAssetBundleName = split[0];
            newRoomName = split[1];
        }
    }

    /// <summary>
    /// Same lookup as GetPatchedSceneAndAssetBundle, but only the room part of the value replaces
    /// the name.
    /// </summary>
    public void GetPatchedScene(string roomName, out string newRoomName)
    {
        newRoomName = roomName;
        string key = roomName.ToLower();
        if (m_scenePatches.ContainsKey(key))
        {
            Debug.LogFormat("Loading patched room {0} as {1} instead.", key, m_scenePatches[key]);

            string[] split = m_scenePatches[key].Split('|');
            newRoomName = split[1];
        }
    }

    /// <summary>
    /// The load runs as a coroutine on this persistent object, and callers get no handle to wait
    /// on.
    /// </summary>
    public void LoadScene(string sceneName, string assetBundleName, LoadSceneMode loadMode)
    {
        var sceneLoadInfo = new SceneLoadInfo(sceneName, assetBundleName);
        StartCoroutine(sceneLoadInfo.LoadScene(loadMode));      // load up our level.
    }

    #region credits
    /// <summary>
    /// loadingCredits stays true until loadCreditsSequence finishes.
    /// </summary>
    public void LoadCredits(bool fadeOut, bool autoStart = true)
    {
        loadingCredits = true;
        StartCoroutine(loadCreditsSequence(fadeOut, autoStart));
    }

    /// <summary>
    /// Starts the optional two-second fade without waiting for it, loads Credits additively from
    /// the global bundle, then starts the credits if asked and the scene's root object was found.
    /// </summary>
    private IEnumerator loadCreditsSequence(bool fadeOut, bool autoStart = true)
    {
        var sli = new SceneLoadInfo("Credits", "global");

        if (fadeOut)
        {
            ScreenFade.Instance.FadeToBlack(2.0f);
        }
        yield return sli.LoadScene(LoadSceneMode.Additive);

        if ( autoStart && sli.rootObject != null)
        {
            sli.rootObject.GetComponentInChildren<Credits>().StartCredits();
        }
        loadingCredits = false;
    }
    #endregion // credits

    #region Save Failed

    /// <summary>
    /// Handler for "saveFailed": shows an OK popup whose confirmation quits the application.
    /// </summary>
    protected void OnSaveFailed(GenericContainer data)
    {
        UIBehaviourSingleton<PopUpManager>.Instance.ShowOKPopup(
            "Popup/SaveErrorHeader", 
            "Popup/SaveErrorBody",
            OnSaveFailedOK);
    }

    private void OnSaveFailedOK()
    {
        Application.Quit();
    }


    #endregion // Save Failed

    #region User management handling

        #region Message boxes

    public enum UserManagementMessageBox
    {
        None,
        PlayerSignedOut,
        ControllerDisconnected
    }

    private UserManagementMessageBox ActiveMessageBox;

        #endregion // MessageBoxes

        #region Sign in 

        private bool SignInPopupActive = false;


        #endregion // Sign in 

    #endregion // User management handling

    #region return to main menu
    /// <summary>
    /// Runs the teardown as a coroutine on this persistent object so it survives the scene changes
    /// it performs.
    /// </summary>
    public void ReturnToMainMenu(bool doFade = true, bool skipAutosave = false)
    {
        StartCoroutine(_returnToMainMenuSequence(doFade, skipAutosave));
    }

    /// <summary>
    /// Tears down the session and loads MainMenu: ends the platform session, lets combat unwind,
    /// suppresses input, closes menus and popups, autosaves unless skipped and waits for the save,
    /// unloads the current scene and unused assets, then loads MainMenu under a timed progress bar
    /// before restoring input.
    /// </summary>
    private IEnumerator _returnToMainMenuSequence(bool doFade, bool skipAutosave = false)
    {
        if (GameState.Instance.inGameSession)
        {
            PlatformManager.Instance.PlayerSessionEnd();
        }

        if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat)
        {
            // If we're in combat, bail and give them a couple of frames to roll out
            SimpleEventSystem.Instance.NotifyEvent("heroFled");
            yield return null;
            yield return null;
        }


        // suppress all schemes because we're exiting.
        InputSchemeManager.Instance.StartSuppressingSchemes(this, InputSchemeType.ALL);

        // then go to the loading screen
        if (doFade)
        {
            ScreenFade.Instance.FadeToBlack(1.0f);
        }

        // The timer starts with the fade, so the wait below brings the total to at least one
        // second even if saving was quick.
        SimpleTimer timer = new SimpleTimer();

        // clear the world map scene. we don't technically have to do this but for coherency
        // purposes let's reset it.
        DungeonMaster.Instance.worldMapSceneName = string.Empty;

        if (UIBehaviourSingleton<PauseMenu>.Exists)
        {
            UIBehaviourSingleton<PauseMenu>.Instance.ShowMenu(false);
        }

        if (MoviePlayer.Exists)
        {
            MoviePlayer.Instance.Clear();
        }

        if (UIBehaviourSingleton<BigBookUI>.Exists)
        {
            UIBehaviourSingleton<BigBookUI>.Instance.Suppress();
        }

        if (UIBehaviourSingleton<TutorialManager>.Exists)
        {
            UIBehaviourSingleton<TutorialManager>.Instance.TerminateTutorialEarly();
            if (UIBehaviourSingleton<TutorialManager>.Instance.PopupsShown())
            {
                UIBehaviourSingleton<TutorialManager>.Instance.HideTutorialPopups(true);
            }
        }

        if (StoryPopupManager.Exists)
        {
            StoryPopupManager.Instance.ClearAndClose();
            StoryPopupManager.Instance.SuppressNewLinesForFrame();
        }

        if (LorePopupManager.Exists)
        {
            LorePopupManager.Instance.Hide();
        }
        
        // Autosaves only when the game allows saving and the caller did not ask to skip; the wait
        // for save completion runs either way.
        if (GameState.Instance.CanSave() && skipAutosave == false)
        {
            Debug.Log("Autosave from back to menu. Skip: " + skipAutosave);
            GameState.Instance.Autosave(false);
        }

        // Wait until the save has finished before unloading the save data
        yield return StartCoroutine(GameState.Instance.WaitForSaveComplete());

        // then go to the loading screen
        if (doFade)
        {
            // During this wait BigBookUI and story popups are suppressed again every frame, not
            // just once.
            while (timer.elapsedSeconds < 1.0f)
            {
                yield return null;

                if (UIBehaviourSingleton<BigBookUI>.Exists)
                {
                    UIBehaviourSingleton<BigBookUI>.Instance.Suppress();
                }

                if (StoryPopupManager.Exists)
                {
                    StoryPopupManager.Instance.SuppressNewLinesForFrame();
                }
            }
        }

        BattleArenaManager.Instance.GoInactive();

        // fade from black only if taking too long!!
        ScreenFade.Instance.FadeFromBlack(0.0f, 0.0f);

        LoadingScreen.Instance.Show(true);
        LoadingScreen.Instance.SetStatus("Load main menu", 20.0f);

        yield return null; // let the loading screen settle first

        // Load the main menu so the transition is smooth (this makes us a bit snappier too)
        Scene currScene = SceneManager.GetActiveScene();

        // An empty temporary scene becomes active so the current scene can be unloaded; Unity will
        // not unload the last loaded scene.
        Scene tempScene = SceneManager.CreateScene("TempLoadToMainMenuScene");
        SceneManager.SetActiveScene(tempScene);

        // Scene changes shouldnt interfere with the important stuff since its still running!!
        // Most destroy functions merely remove the gameobjects and leaves script references intact for possible
        // reuse later.

        // actually get rid of our child scene!
        if (currScene.IsValid())
        {
            yield return SceneManager.UnloadSceneAsync(currScene.name);
        }

        // With the scene gone, all combat resources are released, and unused assets are unloaded
        // only when UnloadUnwanted returns true.
        FighterCombatResourceManager.Instance.ReleaseEverything(true);

        if (ResourceSystem.Instance.UnloadUnwanted())
        {
            Coroutine co = StartCoroutine(UnloadUnusedAssets());
            if (co != null)
                yield return co;
        }

        if (UIBehaviourSingleton<VendorsUI>.Exists)
        {
            UIBehaviourSingleton<VendorsUI>.Instance.OnCancelVendor(null);
        }

        AkSoundEngine.PostEvent("stop_all", this.gameObject);

        // Swap scenes
        SceneManager.LoadScene("MainMenu");
        // The bar is time-driven, not tied to the load: from 20 it gains 40 per real second, so it
        // reaches 100 after about two seconds regardless of time scale.
        float percent = 20.0f;
        while (percent < 100.0f)
        {
            yield return null;
            percent += (80.0f * Time.unscaledDeltaTime) / 2.0f;     // careful of timescale! we don't really want to rely on this
            // anyway once the load is actually finished because its buggy :(
            LoadingScreen.Instance.SetStatus("Waiting", percent);
        }

        // Input and the loading screen come back only after the bar fills.
        InputSchemeManager.Instance.EndSuppressAllSchemes();

        LoadingScreen.Instance.Show(false);
    }
    #endregion
}

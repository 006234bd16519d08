/*
 * Unity developer console commands for loading configs and scenes, switching text and audio
 * language, inspecting localized strings, PlayMaker FSM states and the scene hierarchy, posting
 * Wwise events, and forcing memory and menu actions. Each command method receives its typed
 * arguments as a string array, and most return silently when a required argument is missing. The
 * only shared state is the static fighter-stats list, which grows by one entry per
 * leak_fighterstats call and is never cleared here.
 */
using System.Collections.Generic;
using Tilde;
using UnityEngine;
using UnityEngine.SceneManagement;
using BC;
using System.Text;
using HutongGames.PlayMaker;

public class GlobalConsoleCommands
{
    //----------------------------------
    private static List<FighterStats> s_leakedFighterStats = new List<FighterStats>();
    //----------------------------------
    [ConsoleCommand("load_config", "Execute a config file immediately.")]
    public static void Command_LoadConfig(string[] vals)
    {
        if (vals.Length <= 0)
            return;

        // The name is looked up under a Config folder of Resources, so "startup" loads
        // Resources/Config/startup.
        string configPath = "Config/" + vals[0];

        TextAsset configTxtAsset = Resources.Load<TextAsset>( configPath );

        if (configTxtAsset == null)
        {
            Debug.LogErrorFormat("load_config: Can't load script '{0}'", configPath);
            return;
        }
            
        GlobalVars.Instance.RunTextAsset( configTxtAsset, false );
    }


    [ConsoleCommand("load_level", "Load scene. Usage: load_level [scene name] [asset bundle name]")]
    public static void Command_LoadLevel(string[] vals)
    {
        if (vals.Length <= 0)
            return;

        string sceneName = vals[0];
        // With only a scene name given, an empty bundle name is passed on to LoadScene.
        string assetBundleName = string.Empty;

        if (vals.Length > 1)
        {
            assetBundleName = vals[1];
        }

        // Nothing loads when Blank() reports the scene name or when no application instance
        // exists.
        if (!sceneName.Blank() && BattleChasersApplication.Instance != null)
        {
            BattleChasersApplication.Instance.LoadScene(sceneName, assetBundleName, LoadSceneMode.Single);
        }
    }
        
    [ConsoleCommand("set_language", "Set current game language")]
    public static void Command_SetLanguage(string[] vals)
    {
        if (vals.Length > 0)
        {
            // capitalize string
            string language = char.ToUpper(vals[0][0]) + vals[0].Substring(1);
            // The first letter is upper-cased before the lookup, so "french" is tried as "French";
            // SetLanguage's false result is reported as an invalid language.
            bool exists = Localization.Instance.SetLanguage(language);

            if (exists)
                return;

            // With no argument the command only reports the current language.
            Debug.LogFormat("Invalid language {0}", language);
            return;
        }

        Debug.LogFormat("Current language: {0}", Localization.Instance.GetLanguage());
    }

    [ConsoleCommand("set_audio_language", "Set current audio language")]
    public static void Command_SetAudioLanguage(string[] vals)
    {
        if (vals.Length > 0)
        {
            // capitalize string
            string language = char.ToUpper(vals[0][0]) + vals[0].Substring(1);
            bool exists = Localization.Instance.SetAudioLanguage(language);

            if (exists)
                return;

            Debug.LogFormat("Invalid language {0}", language);
            return;
        }

        Debug.LogFormat("Current audio language: {0}", Localization.Instance.GetAudioLanguage());
    }

    [ConsoleCommand("reload_loc", "Reload all loc strings")]
    public static void Command_ReloadLoc(string[] vals)
    {
        // ReloadStrings runs as a coroutine on the application object, so the reload can finish on
        // later frames, after this command returns.
        BattleChasersApplication.Instance.StartCoroutine(Localization.Instance.ReloadStrings());
    }

    [ConsoleCommand("get_string", "Show a localized string, given its key")]
    public static void Command_GetString(string[] vals)
    {
        if (vals.Length > 0)
        {
            string str = Localization.Instance.Get( vals[0] );
            Debug.LogFormat("In {0} key '{1}' is '{2}'", Localization.Instance.GetLanguage(), vals[0], str);
        }
    }

    [ConsoleCommand("debug_fsms", "Show all FSMs currently running and what state they're in")]
    public static void Command_DebugFsms(string[] vals)
    {
        string str = "FSMs Active:\n";
        var rootGameObjects = SceneManager.GetActiveScene().GetRootGameObjects();

        foreach( GameObject go in rootGameObjects )
        {
            if (go != null && go.activeInHierarchy)
            {
                // Inactive children are not returned by GetComponentsInChildren's default
                // overload, and FSMs that are disabled are filtered out below.
                var components = go.GetComponentsInChildren<PlayMakerFSM>();

                foreach( PlayMakerFSM fsm in components )
                {
                    if (fsm.gameObject.activeInHierarchy && fsm.enabled)
                    {
                        string actionName = string.Empty;
                        string actionIndex = string.Empty;

                        // Only the first active state is reported; an FSM with no active state is
                        // listed with an empty state and no action text.
                        foreach( FsmState state in fsm.FsmStates )
                        {
                            if (state.Active)
                            {
                                actionName = state.Name;
                                actionIndex = (state.ActiveAction != null ? " --- ACTION INDEX: " + state.ActiveActionIndex : " --- NO ACTION");
                                break;
                            }
                        }

                        str += string.Format("     NAME: {0} --- STATE: {1}{2}\n", fsm.gameObject.name, actionName, actionIndex);
                    }
                }
            }
        }

        Debug.Log(str);
    }

    [ConsoleCommand("unload_unused_assets", "")]
    public static void Command_UnloadUnusedAssets(string[] vals)
    {
        Resources.UnloadUnusedAssets();
    }

    [ConsoleCommand("wwise_event", "Post a wwise event")]
    public static void Command_WwiseEvent(string[] vals)
    {
        if (vals.Length > 0)
        {
            string eventStr = vals[0];
            AkSoundEngine.PostEvent(eventStr, BattleChasersApplication.Instance.gameObject);

            Debug.LogFormat("Posted Wwise Event '{0}'", eventStr);
        }
    }

    #region Test features
    [ConsoleCommand("leak_fighterstats", "")]
    public static void Command_LeakFighterStats(string[] vals)
    {
        // Builds stats for the "gully" record at the fixed value 30 and keeps them in the static
        // list, so memory grows with each call.
        FighterRecord record = BaseRecord<FighterRecord>.Find("gully");
        FighterStats stats = new FighterStats(record, 30);

        s_leakedFighterStats.Add(stats);
    }

    [ConsoleCommand("report_scene_hierarchy", "")]
    public static void Command_ReportSceneHierarchy(string[] vals)
    {
        ReportSceneHierarchy();
    }

	[ConsoleCommand("gc", "")]
	public static void Command_GarbageCollect(string[] vals)
	{
		System.GC.Collect();
	}

    [ConsoleCommand("force_to_main_menu", "")]
    public static void Command_ForceToMainMenu(string[] vals)
    {
        BattleChasersApplication.Instance.ReturnToMainMenu(true, true);
    }

    private static void ReportSceneHierarchy()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        // Every scene in the scene manager is listed by name, but only loaded scenes with root
        // objects have their contents walked.
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
        {
            var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
            sb.AppendFormat("SCENE {0}:\n", scene.name);

            if (scene.isLoaded && scene.rootCount > 0)
            {
                var roots = scene.GetRootGameObjects();
                foreach (var root in roots)
                {
                    ReportObjectRecursively(sb, root, 1);
                }
            }
        }

        Debug.Log("** SCENE HIERARCHY: **\n");

        // Break log output into a number of chunks less the max length supported by Unity.
        const int kLogOutputMaxLength = 64512;
        // The report is logged in slices of at most 64512 characters; a 150000-character report is
        // written as 64512, 64512 and 20976 characters.
        for (int start = 0; start < sb.Length; )
        {
            int count = Mathf.Min(kLogOutputMaxLength, sb.Length - start);
            string blockStr = sb.ToString(start, count);
            Debug.Log(blockStr);
            start += count;
        }
    }

    private static void ReportObjectRecursively(StringBuilder sb, GameObject go, int indent)
    {
        string activeTxt = string.Empty;
        // The object's own disabled flag wins over an inactive parent, so an object that is off
        // itself under an inactive parent shows only [disabled].
        if (!go.activeSelf)
        {
            activeTxt = " [disabled]";
        }
        else if (!go.activeInHierarchy)
        {
            activeTxt = " [parent disabled]";
        }

        // Four spaces per depth level: scene roots start at depth 1 with 4 spaces, their children
        // get 8, and so on.
        sb.AppendFormat("{0}{1}{2}\n", new string(' ', indent * 4), go.name, activeTxt);

        // Enumerating a Transform yields its direct children, so the recursion walks the whole
        // subtree depth first.
        foreach (Transform childTrans in go.transform)
        {
            ReportObjectRecursively(sb, childTrans.gameObject, indent + 1);
        }
    }

    #endregion
}

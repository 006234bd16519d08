using System.Text;
using System;
using BC;
using Steamworks;
using UnityEngine;

// Only one SteamManager per game object
[DisallowMultipleComponent]
class SteamManager : MonoBehaviour {

	// Our global singleton
	static SteamManager s_instance;

	// This is used to verify we never initialize Steamworks.NET twice, as that breaks things
	static bool s_EverInialized;

	/// <summary>
	/// Stays false when Steam is disabled or Init fails. Update, OnDestroy and the warning hook all
	/// check it before calling Steam.
	/// </summary>
	bool m_bInitialized = false;

	// We hook into the SteamAPIWarningMessageHook because it's called synchronously, so if the game
	// crashes in the engine, a break point in VS can give see the call stack and figure out if it's our
	// fault, or the engine's.
	SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	// Accessor to Instance. From this point forward it is safe to use SteamManager.Initialized
	static SteamManager Instance {
		// AddComponent runs Awake right away, so reading Initialized before any SteamManager
		// exists creates one and attempts init.
		get {
			if( s_instance != null ) {
				return s_instance;
			} else {
				GameObject go = new GameObject( "SteamManager" );
				return go.AddComponent<SteamManager>();
			}
		}
	}

	public static bool Initialized {
		get {
			return Instance.m_bInitialized;
		}
	}

	static void SteamAPIDebugTextHook( int nSeverity, System.Text.StringBuilder pchDebugText ) {
		Debug.LogWarning( pchDebugText );
	}

	void Awake() {
		// Singleton
		if( s_instance != null ) {
			// A duplicate destroys its whole GameObject, and the first instance stays registered.
			UnityEngine.Object.Destroy( gameObject );
			return;
		}
		s_instance = this;

        // Check global variables, do not intialize steam stuff if disabled
        if (!BC.GlobalVars.Instance.enableSteam) {
            m_bInitialized = false;
            return;
        }

		// The flag is set only after a successful Init, so a failed Init does not block a later
		// attempt.
		if( s_EverInialized ) {
			// This is almost always an error.
			// The most common case where this happens is the SteamManager getting desteroyed via Application.Quit() and having some code in some OnDestroy which gets called afterwards, creating a new SteamManager.
			throw new System.Exception( "Tried to Initialize the SteamAPI twice in one session!" );
		}

		// We want our SteamManager Instance to persist across scenes.
		DontDestroyOnLoad( gameObject );

		// These checks only log; initialisation continues after a failure.
		if( !Steamworks.Packsize.Test() )
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if( !Steamworks.DllCheck.Test() )
		{
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

        bool launchThroughSteam = BC.GlobalVars.Instance.requireLaunchThroughSteam;
        if (launchThroughSteam) {
            try {
                // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
                // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
                // Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
                // remove steam_appid.txt from the game depot.
                if (SteamAPI.RestartAppIfNecessary(new AppId_t(0u))) { // Your Steam AppID goes here
                    // Steam relaunches the game itself, so this copy quits without calling Init.
                    Application.Quit();
                    return;
                }
            }
            catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
                Application.Quit();
                return;
            }
        }

        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        m_bInitialized = SteamAPI.Init();
		if( !m_bInitialized ) {
			Debug.LogError( "[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this );
			return;
		}

		// Marked only on success, which guards the throw above.
		s_EverInialized = true;
	}

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	void OnEnable() {
		// An assembly reload clears static fields, so the surviving instance registers itself
		// again here.
		if( s_instance == null ) {
			s_instance = this;
		}

		if( !m_bInitialized ) {
			return;
		}

		// The delegate is kept in a field so it is not garbage collected while native code still
		// holds it.
		if( m_SteamAPIWarningMessageHook == null ) {
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	void OnDestroy() {
		// Only the registered instance shuts Steam down. Duplicates destroyed in Awake end here.
		if( s_instance != this ) {
			return;
		}

		s_instance = null;

		if( !m_bInitialized ) {
			return;
		}

		SteamAPI.Shutdown();
	}

	void Update() {
		if( !m_bInitialized ) {
			return;
		}

		// Steam callbacks, including those in SteamStatsAndAchievements, are dispatched only from
		// this call, once per frame.
		SteamAPI.RunCallbacks();
	}
}

/*
 * Syncs achievements with the Steam user-stats service. Update keeps asking for the current stats
 * until a request is accepted. It writes nothing until OnUserStatsReceived reports a successful
 * fetch for this game. After that, any change flagged by UnlockAchievement or ClearAchievement is
 * written out by StoreStats on a later frame. Callbacks are registered in OnEnable only when
 * SteamManager has initialized.
 */
using UnityEngine;
using Steamworks;

internal class SteamStatsAndAchievements : BehaviourSingleton<SteamStatsAndAchievements> {
    private CGameID m_GameID;
    /// <summary>
    /// True once RequestCurrentStats has returned success, which stops further requests.
    /// </summary>
    private bool m_bRequestedStats;
    /// <summary>
    /// Set only by a successful stats-received callback for this game; until then, pending stores
    /// wait.
    /// </summary>
    private bool m_bStatsValid;
    /// <summary>
    /// Pending-write flag. It stays set until StoreStats returns true, so a failed store is retried
    /// every frame.
    /// </summary>
    private bool m_bStoreStats;

    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> m_UserStatsStored;
    protected Callback<UserAchievementStored_t> m_UserAchievementStored;

    void Awake() {
        Debug.Log("SteamStatsAndAchievements.Awake");
        RegisterSingletonInstance(this);
    }

    void OnDestroy() {
        DeregisterSingletonInstance(this);
    }

	private void OnEnable() {
        if (!SteamManager.Initialized)
            return;

        Debug.Log("SteamStatsAndAchievements.OnEnable");
        
        // The app id is captured so callbacks can be matched against this game.
        m_GameID = new CGameID(SteamUtils.GetAppID());

        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        // These need to be reset to get the stats upon an Assembly reload in the Editor.
        m_bRequestedStats = false;
        // Until stats arrive again, Update will not write anything.
        m_bStatsValid = false;
    }

    private void Update() {
        if (!SteamManager.Initialized) {
            return;
        }
        if (!m_bRequestedStats) {
            m_bRequestedStats = SteamUserStats.RequestCurrentStats();
        }

        if (!m_bStatsValid) {
            return;
        }

        if (m_bStoreStats) {
            bool bSuccess = SteamUserStats.StoreStats();
            // On failure the flag stays true and the write is attempted again next frame.
            m_bStoreStats = !bSuccess;
        }
    }

    public void UnlockAchievement(string id) {
        SteamUserStats.SetAchievement(id);
        m_bStoreStats = true;
    }

    public void ClearAchievement(string id) {
        SteamUserStats.ClearAchievement(id);
        m_bStoreStats = true;
    }
    
    public void ClearAllStatsAndAchievements() {
        // The argument also resets achievements, not only stats. A new request is made only if
        // none has succeeded yet.
        SteamUserStats.ResetAllStats(true);
        if (!m_bRequestedStats) {
            m_bRequestedStats = SteamUserStats.RequestCurrentStats();
        }
    }

	// This callback is usually fired after you call RequestCurrentStats
	private void OnUserStatsReceived(UserStatsReceived_t pCallback) {
        if (!SteamManager.Initialized)
            return;

        // Callbacks for other game ids are ignored.
        if ((ulong) m_GameID == pCallback.m_nGameID) {
			if (pCallback.m_eResult == EResult.k_EResultOK) {
				m_bStatsValid = true;
			} else {
				Debug.LogError("SteamStatsAndAchievements: RequestStats() failed: " + pCallback.m_eResult);
			}
		}
	}

	// This callback is fired after you call StoreStats()
	private void OnUserStatsStored(UserStatsStored_t pCallback) {
        if ((ulong) m_GameID == pCallback.m_nGameID) {
			if (pCallback.m_eResult == EResult.k_EResultOK) {
				Debug.Log("SteamStatsAndAchievements: StoreStats - success");
			} else if (pCallback.m_eResult == EResult.k_EResultInvalidParam) {
				Debug.LogError("SteamStatsAndAchievements: StoreStats - some failed to validate");
			} else {
				Debug.LogError("SteamStatsAndAchievements: StoreStats - failed: " + pCallback.m_eResult);
			}
		}
	}

    // This callback is fired after achievements are stored
    private void OnAchievementStored(UserAchievementStored_t pCallback) {
        if ((ulong)m_GameID == pCallback.m_nGameID) {
            // We may get callbacks for other games' stats arriving, ignore them
            if (pCallback.m_nMaxProgress == 0) {
                Debug.Log("SteamStatsAndAchievements: Achievement '" + pCallback.m_rgchAchievementName + "' unlocked");
            } else {
                Debug.Log("SteamStatsAndAchievements: Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }
}

// Stand-in for Steamworks.NET (Riley Labrecque) bindings of the Steam API: SteamAPI, SteamClient, SteamUtils, SteamUserStats,
// Callback<T>, CGameID, AppId_t, the callback structs and EResult. There is no Steam client here: SteamAPI.Init fails,
// and the Steam calls report failure (false) while the API is not initialised.
using System;
using System.Text;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultNoConnection = 3,
        k_EResultInvalidPassword = 5,
        k_EResultLoggedInElsewhere = 6,
        k_EResultInvalidProtocolVer = 7,
        k_EResultInvalidParam = 8,
        k_EResultFileNotFound = 9,
        k_EResultBusy = 10,
        k_EResultInvalidState = 11,
        k_EResultAccessDenied = 15,
        k_EResultTimeout = 16,
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public struct AppId_t : IEquatable<AppId_t>
    {
        public static readonly AppId_t Invalid = new AppId_t(0x0);
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() { return m_AppId.ToString(); }
        public override bool Equals(object other) { return other is AppId_t && this == (AppId_t)other; }
        public override int GetHashCode() { return m_AppId.GetHashCode(); }
        public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
        public static bool operator ==(AppId_t x, AppId_t y) { return x.m_AppId == y.m_AppId; }
        public static bool operator !=(AppId_t x, AppId_t y) { return !(x == y); }
    }

    /// <summary>A game id: for a plain Steam app it is the app id (type "app", no mod).</summary>
    public struct CGameID : IEquatable<CGameID>
    {
        public ulong m_GameID;
        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId & 0xFFFFFFUL; }
        public override string ToString() { return m_GameID.ToString(); }
        public override bool Equals(object other) { return other is CGameID && this == (CGameID)other; }
        public override int GetHashCode() { return m_GameID.GetHashCode(); }
        public bool Equals(CGameID other) { return m_GameID == other.m_GameID; }
        public static bool operator ==(CGameID x, CGameID y) { return x.m_GameID == y.m_GameID; }
        public static bool operator !=(CGameID x, CGameID y) { return !(x == y); }
        public static explicit operator ulong(CGameID that) { return that.m_GameID; }
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    /// <summary>A registered handler for one kind of Steam callback. It keeps the delegate; with no Steam client no callback is ever dispatched.</summary>
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        DispatchDelegate m_Func;
        bool registered;

        /// <summary>
        /// bGameServer is ignored; this stub has no separate game-server callbacks.
        /// </summary>
        public Callback(DispatchDelegate func, bool bGameServer = false)
        {
            m_Func = func;
            Register(func);
        }

        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }

        public void Register(DispatchDelegate func)
        {
            if (func == null) throw new Exception("Callback function must not be null.");
            m_Func = func;
            registered = true;
        }

        public void Unregister() { registered = false; }
        public void Dispose() { Unregister(); }
    }

    public static class SteamAPI
    {
        internal static bool initialized;

        /// <summary>No Steam client here: always fails.</summary>
        public static bool Init() { initialized = false; return false; }
        /// <summary>
        /// Returns false whatever the app id, while in Steamworks.NET a true result tells the
        /// caller to quit so Steam can relaunch the game.
        /// </summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }
        public static void RunCallbacks() { }
        public static void Shutdown() { initialized = false; }
    }

    public static class SteamClient
    {
        /// <summary>
        /// The hook is dropped here, so no Steam warning text ever reaches it.
        /// </summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
    }

    public static class SteamUtils
    {
        /// <summary>
        /// Always the invalid id (0), while the real call returns the running game's app id.
        /// </summary>
        public static AppId_t GetAppID() { return AppId_t.Invalid; }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() { return SteamAPI.initialized; }
        public static bool StoreStats() { return SteamAPI.initialized; }
        public static bool SetAchievement(string pchName) { return SteamAPI.initialized; }
        public static bool ClearAchievement(string pchName) { return SteamAPI.initialized; }
        public static bool ResetAllStats(bool bAchievementsToo) { return SteamAPI.initialized; }
    }

    public static class Packsize
    {
        public static bool Test() { return true; }
    }

    public static class DllCheck
    {
        public static bool Test() { return true; }
    }
}

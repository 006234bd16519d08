// Stand-in for the Wwise (Audiokinetic) Unity integration: AkSoundEngine, AKRESULT, AkCallbackType, AkCallbackManager, AkBankManager. No audio: calls are accepted and what is set (RTPCs, states, switches, banks, listener positions, playing events) is kept.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public enum AKRESULT
{
    AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2, AK_PartialSuccess = 3, AK_NotCompatible = 4, AK_AlreadyConnected = 5,
    AK_InvalidFile = 7, AK_IDNotFound = 15, AK_InvalidParameter = 31, AK_BankAlreadyLoaded = 42
}

[Flags]
public enum AkCallbackType
{
    AK_EndOfEvent = 0x0001, AK_EndOfDynamicSequenceItem = 0x0002, AK_Marker = 0x0004, AK_Duration = 0x0008,
    AK_SpeakerVolumeMatrix = 0x0010, AK_Starvation = 0x0020, AK_MusicPlaylistSelect = 0x0040, AK_MusicPlayStarted = 0x0080,
    AK_MusicSyncBeat = 0x0100, AK_MusicSyncBar = 0x0200, AK_MusicSyncEntry = 0x0400, AK_MusicSyncExit = 0x0800,
    AK_MusicSyncGrid = 0x1000, AK_MusicSyncUserCue = 0x2000, AK_MusicSyncPoint = 0x4000, AK_MusicSyncAll = 0x7f00,
    AK_MIDIEvent = 0x10000, AK_CallbackBits = 0xfffff, AK_EnableGetSourcePlayPosition = 0x100000,
    AK_EnableGetMusicPlayPosition = 0x200000, AK_EnableGetSourceStreamBuffering = 0x400000, AK_Monitoring = 0x20000000,
    AK_Bank = 0x40000000, AK_AudioInterruption = 0x22000000, AK_AudioSourceChange = 0x23000000
}

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);
    public delegate void BankCallback(uint in_bankID, IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, object in_Cookie);
}

/// <summary>
/// The Wwise sound engine, without sound. Events "play" with no length: a posted event gets a fresh playing id and is
/// kept as playing until StopPlayingID/StopAll; an AK_EndOfEvent callback, if asked for, is called right away.
/// </summary>
public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;
    public const uint AK_INVALID_GAME_OBJECT = unchecked((uint)-1);
    public const float AK_DEFAULT_RTPC_VALUE = 0f;

    private static bool s_initialized = true;
    private static uint s_nextPlayingId = 1;
    private static readonly Dictionary<string, float> s_globalRtpc = new Dictionary<string, float>();
    private static readonly Dictionary<KeyValuePair<string, int>, float> s_objectRtpc = new Dictionary<KeyValuePair<string, int>, float>();
    private static readonly Dictionary<string, string> s_states = new Dictionary<string, string>();
    private static readonly Dictionary<KeyValuePair<string, int>, string> s_switches = new Dictionary<KeyValuePair<string, int>, string>();
    private static readonly Dictionary<uint, PlayingEvent> s_playing = new Dictionary<uint, PlayingEvent>();
    private static readonly HashSet<int> s_registered = new HashSet<int>();
    private static readonly List<string> s_postedLog = new List<string>();

    /// <summary>An event that was posted and not stopped.</summary>
    public sealed class PlayingEvent
    {
        public uint playingId;
        public uint eventId;
        public string eventName;
        public GameObject gameObject;
    }

    /// <summary>Listener position as last set (old 10-argument SetListenerPosition form).</summary>
    public struct ListenerPosition
    {
        public Vector3 front, top, position;
    }

    private static readonly Dictionary<uint, ListenerPosition> s_listeners = new Dictionary<uint, ListenerPosition>();

    private static int Key(GameObject go) { return go != null ? go.GetInstanceID() : 0; }

    public static bool IsInitialized() { return s_initialized; }

    /// <summary>Stand-in helper: make IsInitialized report false (as when the Wwise plug-in failed to load) or true.</summary>
    public static void StandInSetInitialized(bool initialized) { s_initialized = initialized; }

    /// <summary>The Wwise short id of a name: FNV-1 32-bit hash of the lower-cased name (UTF-8 bytes).</summary>
    public static uint GetIDFromString(string in_pszString)
    {
        if (in_pszString == null) return 0;
        uint hash = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(in_pszString.ToLowerInvariant()))
        {
            hash *= 16777619;
            hash ^= b;
        }
        return hash;
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    { return Post(GetIDFromString(in_pszEventName), in_pszEventName, in_gameObjectID, 0, null, null); }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    { return Post(GetIDFromString(in_pszEventName), in_pszEventName, in_gameObjectID, in_uFlags, in_pfnCallback, in_pCookie); }

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID)
    { return Post(in_eventID, null, in_gameObjectID, 0, null, null); }

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    { return Post(in_eventID, null, in_gameObjectID, in_uFlags, in_pfnCallback, in_pCookie); }

    private static uint Post(uint eventId, string name, GameObject go, uint flags, AkCallbackManager.EventCallback cb, object cookie)
    {
        if (!s_initialized) return AK_INVALID_PLAYING_ID;
        uint playingId = s_nextPlayingId++;
        if (s_nextPlayingId == AK_INVALID_PLAYING_ID) s_nextPlayingId = 1;
        s_playing[playingId] = new PlayingEvent { playingId = playingId, eventId = eventId, eventName = name, gameObject = go };
        s_postedLog.Add(name ?? eventId.ToString());
        if (s_postedLog.Count > 1000) s_postedLog.RemoveAt(0);
        if (cb != null && (flags & (uint)AkCallbackType.AK_EndOfEvent) != 0) cb(cookie, AkCallbackType.AK_EndOfEvent, null);
        return playingId;
    }

    public static void StopPlayingID(uint in_playingID) { s_playing.Remove(in_playingID); }
    public static void StopPlayingID(uint in_playingID, int in_uTransitionDuration) { s_playing.Remove(in_playingID); }
    public static void StopAll() { s_playing.Clear(); }
    public static void StopAll(GameObject in_gameObjectID)
    {
        var ids = new List<uint>();
        foreach (var kv in s_playing) if (kv.Value.gameObject == in_gameObjectID) ids.Add(kv.Key);
        foreach (var id in ids) s_playing.Remove(id);
    }

    /// <summary>Stand-in helper: the events posted and not stopped.</summary>
    public static IList<PlayingEvent> StandInPlayingEvents() { return new List<PlayingEvent>(s_playing.Values); }
    /// <summary>Stand-in helper: the names (or ids) of the last posted events, oldest first (at most 1000).</summary>
    public static IList<string> StandInPostedEvents() { return s_postedLog.AsReadOnly(); }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
    { s_globalRtpc[in_pszRtpcName] = in_value; return AKRESULT.AK_Success; }
    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID)
    {
        if (in_gameObjectID == null) return SetRTPCValue(in_pszRtpcName, in_value);
        s_objectRtpc[new KeyValuePair<string, int>(in_pszRtpcName, Key(in_gameObjectID))] = in_value;
        return AKRESULT.AK_Success;
    }
    public static AKRESULT SetRTPCValue(uint in_rtpcID, float in_value) { return SetRTPCValue("#" + in_rtpcID, in_value); }

    /// <summary>The value last set for the RTPC (on the object, else global); AK_IDNotFound when none was set.</summary>
    public static AKRESULT GetRTPCValue(string in_pszRtpcName, GameObject in_gameObjectID, out float out_rValue)
    {
        if (in_gameObjectID != null && s_objectRtpc.TryGetValue(new KeyValuePair<string, int>(in_pszRtpcName, Key(in_gameObjectID)), out out_rValue))
            return AKRESULT.AK_Success;
        if (s_globalRtpc.TryGetValue(in_pszRtpcName, out out_rValue)) return AKRESULT.AK_Success;
        out_rValue = AK_DEFAULT_RTPC_VALUE;
        return AKRESULT.AK_IDNotFound;
    }

    public static AKRESULT SetState(string in_pszStateGroup, string in_pszState) { s_states[in_pszStateGroup] = in_pszState; return AKRESULT.AK_Success; }
    public static AKRESULT SetState(uint in_stateGroup, uint in_state) { s_states["#" + in_stateGroup] = "#" + in_state; return AKRESULT.AK_Success; }
    /// <summary>Stand-in helper: the state last set for a group, or null.</summary>
    public static string StandInGetState(string stateGroup) { string s; return s_states.TryGetValue(stateGroup, out s) ? s : null; }

    public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
    { s_switches[new KeyValuePair<string, int>(in_pszSwitchGroup, Key(in_gameObjectID))] = in_pszSwitchState; return AKRESULT.AK_Success; }
    /// <summary>Stand-in helper: the switch last set for a group on an object, or null.</summary>
    public static string StandInGetSwitch(string switchGroup, GameObject gameObject)
    { string s; return s_switches.TryGetValue(new KeyValuePair<string, int>(switchGroup, Key(gameObject)), out s) ? s : null; }

    public static AKRESULT RegisterGameObj(GameObject in_gameObjectID) { s_registered.Add(Key(in_gameObjectID)); return AKRESULT.AK_Success; }
    public static AKRESULT RegisterGameObj(GameObject in_gameObjectID, string in_pszObjName) { return RegisterGameObj(in_gameObjectID); }
    public static AKRESULT UnregisterGameObj(GameObject in_gameObjectID) { s_registered.Remove(Key(in_gameObjectID)); return AKRESULT.AK_Success; }
    public static bool StandInIsRegistered(GameObject go) { return s_registered.Contains(Key(go)); }

    /// <summary>Old (pre-2017) form: orientation front, top, position, listener index.</summary>
    public static AKRESULT SetListenerPosition(float FrontX, float FrontY, float FrontZ, float TopX, float TopY, float TopZ,
        float PosX, float PosY, float PosZ, uint in_ulListenerIndex)
    {
        s_listeners[in_ulListenerIndex] = new ListenerPosition
        {
            front = new Vector3(FrontX, FrontY, FrontZ), top = new Vector3(TopX, TopY, TopZ), position = new Vector3(PosX, PosY, PosZ)
        };
        return AKRESULT.AK_Success;
    }

    /// <summary>Stand-in helper: the position last set for a listener.</summary>
    public static bool StandInGetListenerPosition(uint listenerIndex, out ListenerPosition position)
    { return s_listeners.TryGetValue(listenerIndex, out position); }

    internal static void SetObjectPosition(GameObject go, Vector3 position) { s_objectPositions[Key(go)] = position; }
    private static readonly Dictionary<int, Vector3> s_objectPositions = new Dictionary<int, Vector3>();
    /// <summary>Stand-in helper: the position an AkGameObj last sent for its game object.</summary>
    public static bool StandInGetObjectPosition(GameObject go, out Vector3 position) { return s_objectPositions.TryGetValue(Key(go), out position); }
}

/// <summary>Loads and unloads sound banks by name; a bank is counted as loaded until unloaded as often as it was loaded.</summary>
public static class AkBankManager
{
    private static readonly Dictionary<string, int> s_banks = new Dictionary<string, int>();

    public static void LoadBank(string name) { LoadBank(name, false, false); }
    public static void LoadBank(string name, bool decodeBank, bool saveDecodedBank)
    {
        int n;
        s_banks.TryGetValue(name, out n);
        s_banks[name] = n + 1;
    }

    public static void LoadBankAsync(string name, AkCallbackManager.BankCallback callback = null)
    {
        bool already = s_banks.ContainsKey(name);
        LoadBank(name);
        if (callback != null)
            callback(AkSoundEngine.GetIDFromString(name), IntPtr.Zero, already ? AKRESULT.AK_BankAlreadyLoaded : AKRESULT.AK_Success, 0, null);
    }

    public static void UnloadBank(string name)
    {
        int n;
        if (!s_banks.TryGetValue(name, out n)) return;
        if (n <= 1) s_banks.Remove(name); else s_banks[name] = n - 1;
    }

    /// <summary>Stand-in helper: is the bank loaded.</summary>
    public static bool StandInIsLoaded(string name) { return s_banks.ContainsKey(name); }
    /// <summary>Stand-in helper: the names of the loaded banks.</summary>
    public static IList<string> StandInLoadedBanks() { return new List<string>(s_banks.Keys); }
}

// Stand-in for the Wwise (Audiokinetic) Unity integration: AkSoundEngine, AKRESULT, AkCallbackType, AkCallbackManager, AkBankManager. No audio: calls are accepted and what is set (RTPCs, states, switches, banks, listener positions, playing events) is kept; posted events and loaded banks are logged.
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

    private static bool s_initialized = true;
    private static uint s_nextPlayingId = 1;
    private static readonly Dictionary<string, float> s_globalRtpc = new Dictionary<string, float>();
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

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID)
    { return Post(in_eventID, null, in_gameObjectID, 0, null, null); }

    private static uint Post(uint eventId, string name, GameObject go, uint flags, AkCallbackManager.EventCallback cb, object cookie)
    {
        if (!s_initialized) return AK_INVALID_PLAYING_ID;
        uint playingId = s_nextPlayingId++;
        if (s_nextPlayingId == AK_INVALID_PLAYING_ID) s_nextPlayingId = 1;
        s_playing[playingId] = new PlayingEvent { playingId = playingId, eventId = eventId, eventName = name, gameObject = go };
        s_postedLog.Add(name ?? eventId.ToString());
        Debug.Log($"[Wwise] Posted event {name ?? eventId.ToString()} at {Time.unscaledTime:0.00} s");
        if (s_postedLog.Count > 1000) s_postedLog.RemoveAt(0);
        if (cb != null && (flags & (uint)AkCallbackType.AK_EndOfEvent) != 0) cb(cookie, AkCallbackType.AK_EndOfEvent, null);
        return playingId;
    }

    public static void StopPlayingID(uint in_playingID, int in_uTransitionDuration) { s_playing.Remove(in_playingID); }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
    { s_globalRtpc[in_pszRtpcName] = in_value; return AKRESULT.AK_Success; }

    public static AKRESULT RegisterGameObj(GameObject in_gameObjectID) { s_registered.Add(Key(in_gameObjectID)); return AKRESULT.AK_Success; }
    public static AKRESULT RegisterGameObj(GameObject in_gameObjectID, string in_pszObjName) { return RegisterGameObj(in_gameObjectID); }
    public static AKRESULT UnregisterGameObj(GameObject in_gameObjectID) { s_registered.Remove(Key(in_gameObjectID)); return AKRESULT.AK_Success; }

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

    internal static void SetObjectPosition(GameObject go, Vector3 position) { s_objectPositions[Key(go)] = position; }
    private static readonly Dictionary<int, Vector3> s_objectPositions = new Dictionary<int, Vector3>();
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
        Debug.Log("[Wwise] Loaded bank " + name);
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
}

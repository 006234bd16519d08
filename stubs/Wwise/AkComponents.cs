// Stand-in for the Wwise (Audiokinetic) Unity integration: its components AkGameObj, AkAudioListener, AkUnityEventHandler, AkEvent and AkBank.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Registers its game object with the sound engine and sends its position each frame.</summary>
public class AkGameObj : MonoBehaviour
{
    public bool isStaticObject = false;
    public Vector3 m_positionOffset;
    private bool m_sentOnce;

    /// <summary>The position sent to the sound engine: the transform's position plus the offset. Overridden by scaled worlds.</summary>
    public virtual Vector3 GetPosition() { return transform.position + m_positionOffset; }

    void Awake() { AkSoundEngine.RegisterGameObj(gameObject, gameObject.name); SendPosition(); }

    void Update()
    {
        if (isStaticObject && m_sentOnce) return;
        SendPosition();
    }

    void OnDestroy() { AkSoundEngine.UnregisterGameObj(gameObject); }

    private void SendPosition()
    {
        AkSoundEngine.SetObjectPosition(gameObject, GetPosition());
        m_sentOnce = true;
    }
}

/// <summary>Marks its game object as a listener; sends the listener position (old per-index form) each frame.</summary>
public class AkAudioListener : MonoBehaviour
{
    public int listenerId = 0;

    void Update()
    {
        Vector3 f = transform.forward, u = transform.up, p = transform.position;
        AkSoundEngine.SetListenerPosition(f.x, f.y, f.z, u.x, u.y, u.z, p.x, p.y, p.z, (uint)listenerId);
    }
}

/// <summary>Base of the components that act on Unity triggers (Awake, Start, Destroy, ...) listed in triggerList.</summary>
public abstract class AkUnityEventHandler : MonoBehaviour
{
    public static readonly int AWAKE_TRIGGER_ID = (int)AkSoundEngine.GetIDFromString("Awake");
    public static readonly int START_TRIGGER_ID = (int)AkSoundEngine.GetIDFromString("Start");
    public static readonly int DESTROY_TRIGGER_ID = (int)AkSoundEngine.GetIDFromString("Destroy");

    public List<int> triggerList = new List<int>() { START_TRIGGER_ID };
    public bool useOtherObject = false;

    public abstract void HandleEvent(GameObject in_gameObject);

    protected virtual void Awake() { if (triggerList.Contains(AWAKE_TRIGGER_ID)) HandleEvent(null); }
    protected virtual void Start() { if (triggerList.Contains(START_TRIGGER_ID)) HandleEvent(null); }
    protected virtual void OnDestroy() { if (triggerList.Contains(DESTROY_TRIGGER_ID)) HandleEvent(null); }
}

/// <summary>Posts its event on its triggers.</summary>
public class AkEvent : AkUnityEventHandler
{
    public int eventID = 0;
    public uint playingId { get; private set; }

    public override void HandleEvent(GameObject in_gameObject)
    {
        GameObject target = useOtherObject && in_gameObject != null ? in_gameObject : gameObject;
        playingId = AkSoundEngine.PostEvent((uint)eventID, target);
    }

    public void Stop(int _transitionDuration) { AkSoundEngine.StopPlayingID(playingId, _transitionDuration); }
}

/// <summary>Loads its sound bank on its triggers (Start by default) and unloads it when destroyed or asked.</summary>
public class AkBank : AkUnityEventHandler
{
    public string bankName = "";
    public bool asyncLoading = false;
    public bool decodeBank = false;
    public bool saveDecodedBank = false;
    public List<int> unloadTriggerList = new List<int>() { DESTROY_TRIGGER_ID };
    private bool m_loaded;

    public override void HandleEvent(GameObject in_gameObject)
    {
        if (string.IsNullOrEmpty(bankName)) return;
        if (asyncLoading) AkBankManager.LoadBankAsync(bankName); else AkBankManager.LoadBank(bankName, decodeBank, saveDecodedBank);
        m_loaded = true;
    }

    public void UnloadBank(UnityEngine.Object in_object)
    {
        if (!m_loaded) return;
        AkBankManager.UnloadBank(bankName);
        m_loaded = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (unloadTriggerList.Contains(DESTROY_TRIGGER_ID)) UnloadBank(gameObject);
    }
}

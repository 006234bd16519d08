// Stand-in for PlayMaker (Hutong Games) visual scripting: the PlayMakerFSM component that runs an Fsm, and the PlayMakerGUI component.
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// The component that owns and runs one FSM: it initialises it on Awake, starts it on Start, updates it each
/// frame and stops it when disabled (RestartOnEnable) or destroyed.
/// </summary>
public class PlayMakerFSM : MonoBehaviour
{
    private static readonly List<PlayMakerFSM> fsmList = new List<PlayMakerFSM>();

    private Fsm fsm = new Fsm();
    private bool startCalled;

    public Fsm Fsm
    {
        get
        {
            if (fsm.Owner == null) fsm.Owner = this;
            return fsm;
        }
    }

    public FsmVariables FsmVariables { get { return Fsm.Variables; } }
    public FsmState[] FsmStates { get { return Fsm.States; } }

    /// <summary>Sends an event to this FSM.</summary>
    public void SendEvent(string eventName)
    {
        Fsm.Event(eventName);
    }

    /// <summary>Sends an event to every running FSM.</summary>
    public static void BroadcastEvent(string fsmEventName)
    {
        foreach (PlayMakerFSM f in RunningFsms()) f.Fsm.Event(fsmEventName);
    }

    /// <summary>The FSMs that receive broadcasts now: awake, not destroyed, enabled and on an active GameObject.</summary>
    internal static List<PlayMakerFSM> RunningFsms()
    {
        var result = new List<PlayMakerFSM>();
        foreach (PlayMakerFSM f in fsmList.ToArray())
            if (f != null && f.enabled && f.gameObject.activeInHierarchy) result.Add(f);
        return result;
    }

    private void Awake()
    {
        // An Instantiate copy shares the original's Fsm object: give it its own copy.
        if (fsm.Owner != null && !ReferenceEquals(fsm.Owner, this)) fsm = fsm.CopyFor(this);
        fsm.Init(this);
        if (!fsmList.Contains(this)) fsmList.Add(this);
    }

    private void OnEnable()
    {
        if (!fsmList.Contains(this)) fsmList.Add(this);
        if (startCalled && !fsm.Started) fsm.Start();
    }

    private void Start()
    {
        startCalled = true;
        if (!fsm.Started) fsm.Start();
    }

    private void Update()
    {
        fsm.Update();
    }

    private void OnDisable()
    {
        if (fsm.RestartOnEnable && fsm.Started) fsm.Stop();
    }

    private void OnDestroy()
    {
        fsmList.Remove(this);
        if (fsm.Started) fsm.Stop();
    }
}

/// <summary>Draws FSM state labels in the game view in PlayMaker; here it only keeps its settings (nothing is drawn).</summary>
public class PlayMakerGUI : MonoBehaviour
{
    private static PlayMakerGUI instance;

    /// <summary>The PlayMakerGUI in the scene, or null when there is none.</summary>
    public static PlayMakerGUI Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<PlayMakerGUI>();
            return instance;
        }
    }

    public bool controlMouseCursor = true;
    public bool drawStateLabels = true;
    public bool enableGUILayout = true;
    public bool filterLabelsWithDistance;
    public bool GUITextStateLabels = true;
    public bool GUITextureStateLabels = true;

    private void Awake()
    {
        if (instance == null) instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this)) instance = null;
    }
}

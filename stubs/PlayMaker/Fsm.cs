// Stand-in for PlayMaker (Hutong Games) visual scripting: the state machine (Fsm), its states, transitions and events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>A named event; events with the same name are the same event.</summary>
    [Serializable]
    public class FsmEvent
    {
        private static readonly Dictionary<string, FsmEvent> registry = new Dictionary<string, FsmEvent>();

        public FsmEvent(string name) { Name = name ?? ""; }

        public string Name { get; private set; }

        /// <summary>The event sent when every action of the active state has finished.</summary>
        public static FsmEvent Finished { get { return GetFsmEvent("FINISHED"); } }

        /// <summary>The shared event of that name, made on first use.</summary>
        public static FsmEvent GetFsmEvent(string eventName)
        {
            if (eventName == null) return null;
            lock (registry)
            {
                FsmEvent e;
                if (!registry.TryGetValue(eventName, out e)) registry[eventName] = e = new FsmEvent(eventName);
                return e;
            }
        }

        public override string ToString() { return Name; }
    }

    /// <summary>An edge of the graph: when Event arrives, go to ToState.</summary>
    [Serializable]
    public class FsmTransition
    {
        public FsmTransition() { }
        public FsmTransition(FsmEvent fsmEvent, string toState) { FsmEvent = fsmEvent; ToState = toState; }

        public FsmEvent FsmEvent { get; set; }
        public string ToState { get; set; }
        public string EventName { get { return FsmEvent == null ? "" : FsmEvent.Name; } }
    }

    /// <summary>One state: its actions, run in order, and its outgoing transitions.</summary>
    [Serializable]
    public class FsmState
    {
        private readonly List<FsmStateAction> actions = new List<FsmStateAction>();
        private readonly List<FsmTransition> transitions = new List<FsmTransition>();
        private int activeActionIndex = -1;

        public FsmState(Fsm fsm) { Fsm = fsm; Name = "State"; }

        public Fsm Fsm { get; internal set; }
        public string Name { get; set; }
        public FsmStateAction[] Actions { get { return actions.ToArray(); } }

        /// <summary>True while this is the FSM's current state.</summary>
        public bool Active { get; internal set; }

        /// <summary>True once every action of this visit has finished.</summary>
        public bool Finished { get; private set; }

        /// <summary>The action being run or waited on (the first unfinished one), or null.</summary>
        public FsmStateAction ActiveAction
        {
            get { return activeActionIndex >= 0 && activeActionIndex < actions.Count ? actions[activeActionIndex] : null; }
        }

        public int ActiveActionIndex { get { return activeActionIndex; } }

        /// <summary>Stand-in helper (states are authored in the editor): appends actions to this state.</summary>
        public FsmState AddAction(params FsmStateAction[] newActions)
        {
            foreach (FsmStateAction a in newActions)
            {
                if (a == null) continue;
                a.Init(this);
                actions.Add(a);
            }
            return this;
        }

        /// <summary>Stand-in helper (transitions are drawn in the editor): when the event arrives in this state, go to toState.</summary>
        public FsmState AddTransition(string eventName, string toState)
        {
            transitions.Add(new FsmTransition(FsmEvent.GetFsmEvent(eventName), toState));
            return this;
        }

        internal FsmTransition FindTransition(string eventName)
        {
            foreach (FsmTransition t in transitions)
                if (t.EventName == eventName) return t;
            return null;
        }

        internal bool HasTransitions { get { return transitions.Count > 0; } }

        internal void OnEnter()
        {
            Active = true;
            Finished = false;
            foreach (FsmStateAction a in actions) { a.Finished = false; a.Active = false; }
            int visit = Fsm.StateChangeCount;
            for (int i = 0; i < actions.Count; i++)
            {
                FsmStateAction a = actions[i];
                if (!a.Enabled) { a.Finished = true; continue; }
                activeActionIndex = i;
                a.Active = true;
                a.Entered = true;
                a.OnEnter();
                if (Fsm.StateChangeCount != visit) return; // an event moved the FSM on
            }
            CheckFinished();
        }

        internal void OnUpdate()
        {
            int visit = Fsm.StateChangeCount;
            for (int i = 0; i < actions.Count; i++)
            {
                FsmStateAction a = actions[i];
                if (!a.Active || a.Finished) continue;
                a.OnUpdate();
                if (Fsm.StateChangeCount != visit) return;
            }
            CheckFinished();
        }

        internal void OnExit()
        {
            foreach (FsmStateAction a in actions)
            {
                if (!a.Entered) continue;
                a.Entered = false;
                a.Active = false;
                a.OnExit();
            }
            Active = false;
            activeActionIndex = -1;
        }

        /// <summary>After the actions ran: if all have finished, send FINISHED (or mark the FSM finished if nothing leads on).</summary>
        internal void CheckFinished()
        {
            if (!Active || Finished) return;
            activeActionIndex = -1;
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].Enabled && !actions[i].Finished) { activeActionIndex = i; return; }
            }
            Finished = true;
            Fsm.OnStateFinished(this);
        }

        internal FsmState CopyFor(Fsm fsm, Dictionary<NamedVariable, NamedVariable> varMap)
        {
            var copy = new FsmState(fsm) { Name = Name };
            foreach (FsmTransition t in transitions) copy.transitions.Add(new FsmTransition(t.FsmEvent, t.ToState));
            foreach (FsmStateAction a in actions) copy.AddAction(a.CopyAction(varMap));
            return copy;
        }
    }

    /// <summary>A finite state machine: named states with actions, transitions driven by events, and variables.</summary>
    [Serializable]
    public class Fsm
    {
        private const int MaxTransitionDepth = 1000;

        private readonly List<FsmState> states = new List<FsmState>();
        private readonly List<FsmTransition> globalTransitions = new List<FsmTransition>();
        private readonly List<FsmEvent> events = new List<FsmEvent>();
        private FsmVariables variables = new FsmVariables();
        private FsmState activeState;
        private int transitionDepth;
        private bool initialized;
        private bool exiting;

        public Fsm() { Name = "FSM"; RestartOnEnable = true; }

        /// <summary>A throw-away FSM with no owner, used to send or broadcast events from code.</summary>
        public static Fsm NewTempFsm() { return new Fsm { Name = "TempFsm" }; }

        public string Name { get; set; }

        /// <summary>The component (PlayMakerFSM) that runs this FSM.</summary>
        public MonoBehaviour Owner { get; set; }

        public GameObject GameObject { get { return Owner != null ? Owner.gameObject : null; } }
        public string GameObjectName { get { GameObject go = GameObject; return go != null ? go.name : ""; } }

        public FsmState[] States { get { return states.ToArray(); } }
        public FsmVariables Variables { get { return variables; } set { variables = value ?? new FsmVariables(); } }

        /// <summary>Name of the state entered on Start (the first state when empty).</summary>
        public string StartState { get; set; }

        public string ActiveStateName { get { return activeState != null ? activeState.Name : ""; } }

        public bool Started { get; private set; }

        /// <summary>True when the FSM stopped, or rests in a finished state that has no transitions out.</summary>
        public bool Finished { get; private set; }

        /// <summary>When true (the default) disabling the component stops the FSM and enabling it starts it again from the start state.</summary>
        public bool RestartOnEnable { get; set; }

        public bool HandleTriggerEnter { get; set; }
        public bool HandleTriggerExit { get; set; }
        public bool HandleTriggerStay { get; set; }

        /// <summary>Counts state changes; actions use it to see that an event moved the FSM on.</summary>
        internal int StateChangeCount { get; private set; }

        /// <summary>Called as each state is entered (PlayMaker's editor shows this path in the FSM log).</summary>
        public event Action<FsmState> StateEntered;

        /// <summary>Stand-in helper (states are authored in the editor): appends a new state of that name.</summary>
        public FsmState AddState(string stateName)
        {
            var state = new FsmState(this) { Name = stateName };
            states.Add(state);
            return state;
        }

        public FsmState GetState(string stateName)
        {
            foreach (FsmState s in states)
                if (s.Name == stateName) return s;
            return null;
        }

        /// <summary>Runs OnPreprocess and Awake of every action once.</summary>
        public void Init(MonoBehaviour owner)
        {
            if (owner != null) Owner = owner;
            if (initialized) return;
            initialized = true;
            foreach (FsmState s in states)
                foreach (FsmStateAction a in s.Actions) { a.Init(s); a.OnPreprocess(); }
            foreach (FsmState s in states)
                foreach (FsmStateAction a in s.Actions) a.Awake();
        }

        /// <summary>Starts the FSM in its start state.</summary>
        public void Start()
        {
            Init(null);
            Started = true;
            Finished = false;
            FsmState start = !string.IsNullOrEmpty(StartState) ? GetState(StartState) : null;
            if (start == null && states.Count > 0) start = states[0];
            if (start != null) SwitchState(start);
        }

        /// <summary>Leaves the active state (running its actions' OnExit) and stops.</summary>
        public void Stop()
        {
            if (activeState != null)
            {
                FsmState s = activeState;
                activeState = null;
                StateChangeCount++;
                exiting = true;
                try { s.OnExit(); } finally { exiting = false; }
            }
            Started = false;
            Finished = true;
        }

        /// <summary>Runs OnUpdate of the active state's unfinished actions; called each frame by PlayMakerFSM.</summary>
        public void Update()
        {
            if (!Started || activeState == null) return;
            activeState.OnUpdate();
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null) Event(fsmEvent.Name);
        }

        /// <summary>Sends an event: the active state's transition for it, or else a global one, picks the next state.</summary>
        public void Event(string fsmEventName)
        {
            if (string.IsNullOrEmpty(fsmEventName) || !Started || exiting) return;
            FsmTransition t = activeState != null ? activeState.FindTransition(fsmEventName) : null;
            if (t == null)
            {
                foreach (FsmTransition g in globalTransitions)
                    if (g.EventName == fsmEventName) { t = g; break; }
            }
            if (t == null) return;
            FsmState to = GetState(t.ToState);
            if (to == null) { Debug.LogError("FSM '" + Name + "': transition '" + fsmEventName + "' leads to missing state '" + t.ToState + "'."); return; }
            SwitchState(to);
        }

        /// <summary>Sends the event to every running PlayMakerFSM (but this one when excludeSelf).</summary>
        public void BroadcastEvent(string fsmEventName, bool excludeSelf)
        {
            foreach (PlayMakerFSM fsm in PlayMakerFSM.RunningFsms())
            {
                if (excludeSelf && fsm.Fsm == this) continue;
                fsm.Fsm.Event(fsmEventName);
            }
        }

        /// <summary>The GameObject an FsmOwnerDefault names: the owner's, or the one it specifies.</summary>
        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null) return null;
            if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner) return GameObject;
            return ownerDefault.GameObject != null ? ownerDefault.GameObject.Value : null;
        }

        internal void OnStateFinished(FsmState state)
        {
            if (state != activeState) return;
            bool leads = state.FindTransition(FsmEvent.Finished.Name) != null;
            if (!leads)
                foreach (FsmTransition g in globalTransitions)
                    if (g.EventName == FsmEvent.Finished.Name) { leads = true; break; }
            if (leads) Event(FsmEvent.Finished);
            else if (!state.HasTransitions) Finished = true;
        }

        private void SwitchState(FsmState to)
        {
            if (++transitionDepth > MaxTransitionDepth)
            {
                Debug.LogError("FSM '" + Name + "' on '" + GameObjectName + "': more than " + MaxTransitionDepth + " transitions in a row (infinite loop?); stopped in state '" + ActiveStateName + "'.");
                transitionDepth = 0;
                Stop();
                return;
            }
            try
            {
                FsmState from = activeState;
                StateChangeCount++;
                if (from != null)
                {
                    exiting = true;
                    try { from.OnExit(); } finally { exiting = false; }
                }
                activeState = to;
                Finished = false;
                StateChangeCount++;
                if (StateEntered != null) StateEntered(to);
                to.OnEnter();
            }
            finally
            {
                if (transitionDepth > 0) transitionDepth--;
            }
        }

        /// <summary>A separate copy of this FSM (states, actions, transitions, variables) for another owner; action fields that pointed at this FSM's variables point at the copy's.</summary>
        internal Fsm CopyFor(MonoBehaviour owner)
        {
            var copy = new Fsm { Name = Name, StartState = StartState, RestartOnEnable = RestartOnEnable, Owner = owner,
                HandleTriggerEnter = HandleTriggerEnter, HandleTriggerExit = HandleTriggerExit, HandleTriggerStay = HandleTriggerStay };
            var varMap = new Dictionary<NamedVariable, NamedVariable>();
            foreach (NamedVariable v in variables.GetAllNamedVariables())
                varMap[v] = copy.variables.AddVariable(v.CloneVariable());
            foreach (FsmState s in states) copy.states.Add(s.CopyFor(copy, varMap));
            foreach (FsmTransition t in globalTransitions) copy.globalTransitions.Add(new FsmTransition(t.FsmEvent, t.ToState));
            copy.events.AddRange(events);
            return copy;
        }
    }
}

// Stand-in for PlayMaker (Hutong Games) visual scripting: FsmStateAction, the base class of every action a state runs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// One step of a state. On entering the state the FSM calls OnEnter, then OnUpdate each frame until the
    /// action calls Finish(); OnExit when the state is left.
    /// </summary>
    [Serializable]
    public abstract class FsmStateAction
    {
        private string name;

        protected FsmStateAction() { Enabled = true; }

        /// <summary>The action's name (its class name unless set).</summary>
        public string Name { get { return name ?? GetType().Name; } set { name = value; } }

        public FsmState State { get; private set; }
        public Fsm Fsm { get { return State != null ? State.Fsm : null; } }

        /// <summary>The GameObject that owns the FSM.</summary>
        public GameObject Owner { get { Fsm f = Fsm; return f != null ? f.GameObject : null; } }

        public bool Enabled { get; set; }

        /// <summary>True from OnEnter until the action finishes or the state is left.</summary>
        public bool Active { get; internal set; }

        /// <summary>True once the action called Finish() in the current visit of its state.</summary>
        public bool Finished { get; internal set; }

        /// <summary>OnEnter ran in this visit (so OnExit is due).</summary>
        internal bool Entered { get; set; }

        public virtual void Init(FsmState state) { State = state; }

        /// <summary>Sets the action's fields to their defaults (in PlayMaker the editor calls it when the action is added).</summary>
        public virtual void Reset() { }

        /// <summary>Called once, before the FSM's first Awake, e.g. to ask for trigger callbacks.</summary>
        public virtual void OnPreprocess() { }

        /// <summary>Called once when the FSM is initialised.</summary>
        public virtual void Awake() { }

        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }

        public virtual void DoTriggerEnter(Collider other) { }
        public virtual void DoTriggerStay(Collider other) { }
        public virtual void DoTriggerExit(Collider other) { }

        /// <summary>Marks the action done: it gets no more OnUpdate; when all actions of the state are done the FSM sends FINISHED.</summary>
        public void Finish()
        {
            Active = false;
            Finished = true;
        }

        public void LogError(string text) { Debug.LogError(Prefix() + text); }

        private string Prefix()
        {
            Fsm f = Fsm;
            return f == null ? Name + ": " : f.GameObjectName + " : " + f.Name + " : " + (State != null ? State.Name : "") + " : " + Name + ": ";
        }

        /// <summary>A copy of this action for a copied FSM; FSM-variable fields are pointed at the copy's variables.</summary>
        internal FsmStateAction CopyAction(Dictionary<NamedVariable, NamedVariable> varMap)
        {
            var copy = (FsmStateAction)MemberwiseClone();
            copy.State = null;
            copy.Active = false;
            copy.Finished = false;
            copy.Entered = false;
            for (Type t = GetType(); t != null && t != typeof(FsmStateAction); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(this);
                    NamedVariable nv = v as NamedVariable;
                    NamedVariable mapped;
                    if (nv != null) f.SetValue(copy, varMap.TryGetValue(nv, out mapped) ? mapped : nv.CloneVariable());
                    else if (v is FsmOwnerDefault)
                    {
                        var od = new FsmOwnerDefault((FsmOwnerDefault)v);
                        FsmGameObject src = ((FsmOwnerDefault)v).GameObject;
                        if (src != null && varMap.TryGetValue(src, out mapped)) od.GameObject = (FsmGameObject)mapped;
                        f.SetValue(copy, od);
                    }
                }
            }
            return copy;
        }
    }
}

// Stand-in for PlayMaker (Hutong Games) visual scripting: FSM variables (FsmInt, FsmFloat, FsmBool, FsmString, FsmGameObject, FsmObject), FsmOwnerDefault and FsmVariables.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>Base of every FSM variable: a value that may be named and shared by the actions of one FSM.</summary>
    [Serializable]
    public abstract class NamedVariable
    {
        private string name = "";

        protected NamedVariable() { }

        /// <summary>The variable's name; setting a non-empty name makes the field refer to that variable.</summary>
        public string Name
        {
            get { return name; }
            set { name = value ?? ""; if (name.Length > 0) UseVariable = true; }
        }

        /// <summary>True when the field refers to a named FSM variable rather than holding a plain value.</summary>
        public bool UseVariable { get; set; }

        /// <summary>The value as an object.</summary>
        public abstract object RawValue { get; set; }

        /// <summary>A fresh variable of the same kind, name and value (used when an FSM is copied).</summary>
        internal abstract NamedVariable CloneVariable();

        public override string ToString()
        {
            object v = RawValue;
            return v == null ? "None" : v.ToString();
        }
    }

    [Serializable]
    public class FsmInt : NamedVariable
    {
        public FsmInt() { }
        public FsmInt(FsmInt source) { if (source != null) { Name = source.Name; UseVariable = source.UseVariable; Value = source.Value; } }

        public int Value { get; set; }
        public override object RawValue { get { return Value; } set { Value = Convert.ToInt32(value); } }
        internal override NamedVariable CloneVariable() { return new FsmInt(this); }
        public override string ToString() { return Value.ToString(); }
        public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
    }

    [Serializable]
    public class FsmFloat : NamedVariable
    {
        public FsmFloat() { }
        public FsmFloat(FsmFloat source) { if (source != null) { Name = source.Name; UseVariable = source.UseVariable; Value = source.Value; } }

        public float Value { get; set; }
        public override object RawValue { get { return Value; } set { Value = Convert.ToSingle(value); } }
        internal override NamedVariable CloneVariable() { return new FsmFloat(this); }
        public override string ToString() { return Value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
    }

    [Serializable]
    public class FsmBool : NamedVariable
    {
        public FsmBool() { }
        public FsmBool(FsmBool source) { if (source != null) { Name = source.Name; UseVariable = source.UseVariable; Value = source.Value; } }

        public bool Value { get; set; }
        public override object RawValue { get { return Value; } set { Value = Convert.ToBoolean(value); } }
        internal override NamedVariable CloneVariable() { return new FsmBool(this); }
        public override string ToString() { return Value ? "True" : "False"; }
        public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
    }

    [Serializable]
    public class FsmString : NamedVariable
    {
        private string value = "";

        public FsmString() { }
        public FsmString(FsmString source) { if (source != null) { Name = source.Name; UseVariable = source.UseVariable; Value = source.Value; } }

        public string Value { get { return value; } set { this.value = value ?? ""; } }
        public override object RawValue { get { return value; } set { Value = value == null ? "" : value.ToString(); } }
        internal override NamedVariable CloneVariable() { return new FsmString(this); }
        public override string ToString() { return value; }
        public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
    }

    [Serializable]
    public class FsmGameObject : NamedVariable
    {
        public FsmGameObject() { }
        public FsmGameObject(FsmGameObject source) { if (source != null) { Name = source.Name; UseVariable = source.UseVariable; Value = source.Value; } }

        public GameObject Value { get; set; }
        public override object RawValue { get { return Value; } set { Value = value as GameObject; } }
        internal override NamedVariable CloneVariable() { return new FsmGameObject(this); }
        public override string ToString() { return Value == null ? "None" : Value.name; }
        public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }
    }

    [Serializable]
    public class FsmObject : NamedVariable
    {
        private Type objectType = typeof(UnityEngine.Object);

        public FsmObject() { }
        public FsmObject(FsmObject source) { if (source != null) { Name = source.Name; UseVariable = source.UseVariable; ObjectType = source.ObjectType; Value = source.Value; } }

        /// <summary>The type of object the variable holds (UnityEngine.Object by default).</summary>
        public Type ObjectType { get { return objectType; } set { objectType = value ?? typeof(UnityEngine.Object); } }
        public UnityEngine.Object Value { get; set; }
        public override object RawValue { get { return Value; } set { Value = value as UnityEngine.Object; } }
        internal override NamedVariable CloneVariable() { return new FsmObject(this); }
        public override string ToString() { return Value == null ? "None" : Value.name; }
    }

    /// <summary>Whether an action targets the FSM's own GameObject or one given explicitly.</summary>
    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject,
    }

    /// <summary>An action's target GameObject: the FSM owner by default, or a given GameObject.</summary>
    [Serializable]
    public class FsmOwnerDefault
    {
        private FsmGameObject gameObject = new FsmGameObject();

        public FsmOwnerDefault() { }
        public FsmOwnerDefault(FsmOwnerDefault source)
        {
            if (source == null) return;
            OwnerOption = source.OwnerOption;
            gameObject = new FsmGameObject(source.GameObject);
        }

        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get { return gameObject; } set { gameObject = value; } }
    }

    /// <summary>The named variables of one FSM.</summary>
    [Serializable]
    public class FsmVariables
    {
        private readonly List<NamedVariable> variables = new List<NamedVariable>();

        /// <summary>Every named variable, in the order added.</summary>
        public NamedVariable[] GetAllNamedVariables() { return variables.ToArray(); }

        public NamedVariable GetVariable(string name)
        {
            foreach (NamedVariable v in variables)
                if (v.Name == name) return v;
            return null;
        }

        public FsmInt FindFsmInt(string name) { return GetVariable(name) as FsmInt; }
        public FsmString FindFsmString(string name) { return GetVariable(name) as FsmString; }

        /// <summary>Stand-in helper (the real variables are authored in the editor): adds a named variable, replacing one of the same name, and returns it.</summary>
        public T AddVariable<T>(T variable) where T : NamedVariable
        {
            if (variable == null) throw new ArgumentNullException("variable");
            if (string.IsNullOrEmpty(variable.Name)) throw new ArgumentException("An FSM variable needs a name.", "variable");
            variables.RemoveAll(v => v.Name == variable.Name);
            variables.Add(variable);
            return variable;
        }
    }
}

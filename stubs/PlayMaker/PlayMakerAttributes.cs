// Stand-in for PlayMaker (Hutong Games) visual scripting: the editor attributes placed on custom actions and their fields.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>Category an action is listed under in the action browser.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category) { Category = category; }
        public string Category { get; private set; }
    }

    /// <summary>Help text shown for an action or one of its fields.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { Text = text; }
        public string Text { get; private set; }
    }

    /// <summary>Marks an action field that must be filled in.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RequiredFieldAttribute : Attribute { }

    /// <summary>How the editor draws a field.</summary>
    public enum UIHint
    {
        None,
        TextArea,
        Variable,
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint) { Hint = hint; }
        public UIHint Hint { get; private set; }
    }

    /// <summary>Restricts an FsmObject field to one object type.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ObjectTypeAttribute : Attribute
    {
        public ObjectTypeAttribute(Type objectType) { ObjectType = objectType; }
        public Type ObjectType { get; private set; }
    }
}

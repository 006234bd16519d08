// Stand-in for Rewired (Guavaman Enterprises) input library: its enums, event data, assignment structs and attributes.
using System;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }
    public enum ControllerElementType { Axis = 0, Button = 1 }
    public enum InputActionType { Axis = 0, Button = 1 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum Pole { Positive = 0, Negative = 1 }
    public enum UpdateLoopType { Update = 0, FixedUpdate = 1, OnGUI = 2, PreUpdate = 4 }

    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0, LeftControl = 1, RightControl = 2, Control = 4, LeftAlt = 8, RightAlt = 16, Alt = 32,
        LeftShift = 64, RightShift = 128, Shift = 256, LeftCommand = 512, RightCommand = 1024, Command = 2048
    }

    public enum InputActionEventType
    {
        Update = 0, ButtonPressed = 1, ButtonJustPressed = 2, ButtonUnpressed = 3, ButtonJustReleased = 4,
        ButtonJustPressedForTime = 5, ButtonJustUnpressed = 6, AxisActive = 7, AxisInactive = 8,
        AxisActiveOrJustInactive = 9, NegativeButtonPressed = 10, NegativeButtonJustPressed = 11,
        NegativeButtonUnpressed = 12, NegativeButtonJustReleased = 13
    }

    /// <summary>What an input event delegate receives: the action, the player and the action's state.</summary>
    public struct InputActionEventData
    {
        /// <summary>
        /// This stub keeps only these four fields. Rewired's InputActionEventData also answers
        /// queries on the action's state, such as GetButtonDown and GetAxis, which callers cannot
        /// use here.
        /// </summary>
        public int playerId;
        public int actionId;
        public InputActionEventType eventType;
        public UpdateLoopType updateLoop;

        public InputActionEventData(Player player, int actionId, InputActionEventType eventType, UpdateLoopType updateLoop)
        {
            playerId = player != null ? player.id : -1;
            this.actionId = actionId;
            this.eventType = eventType;
            this.updateLoop = updateLoop;
        }
    }

    /// <summary>
    /// These event args carry no data in this stub, unlike Rewired's, which report the controller's
    /// id, type and name.
    /// </summary>
    public class ControllerStatusChangedEventArgs : EventArgs
    {
    }

    /// <summary>An element (key, button, axis) to bind to an action in a ControllerMap.</summary>
    public struct ElementAssignment
    {
        public ControllerType type;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;
        public int actionId;
        public Pole axisContribution;
        public bool invert;
        public int elementMapId;

        public ElementAssignment(ControllerType type, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange,
            KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId)
        {
            this.type = type; this.elementType = elementType; this.elementIdentifierId = elementIdentifierId; this.axisRange = axisRange;
            this.keyboardKey = keyboardKey; this.modifierKeyFlags = modifierKeyFlags; this.actionId = actionId;
            this.axisContribution = axisContribution; this.invert = invert; this.elementMapId = elementMapId;
        }
    }

    /// <summary>A proposed assignment, checked for conflicts with the element maps that are already there.</summary>
    public struct ElementAssignmentConflictCheck
    {
        public int playerId;
        public ControllerType controllerType;
        public int controllerId;
        public int controllerMapId;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;
        public int actionId;
        public Pole axisContribution;
        public bool invert;
        public int elementMapId;

        public ElementAssignmentConflictCheck(int playerId, ControllerType controllerType, int controllerId, int controllerMapId,
            ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags,
            int actionId, Pole axisContribution, bool invert, int elementMapId)
        {
            this.playerId = playerId; this.controllerType = controllerType; this.controllerId = controllerId; this.controllerMapId = controllerMapId;
            this.elementType = elementType; this.elementIdentifierId = elementIdentifierId; this.axisRange = axisRange; this.keyboardKey = keyboardKey;
            this.modifierKeyFlags = modifierKeyFlags; this.actionId = actionId; this.axisContribution = axisContribution; this.invert = invert;
            this.elementMapId = elementMapId;
        }
    }

    /// <summary>The result of polling a controller for an element that is active (e.g. a key that is down).</summary>
    public struct ControllerPollingInfo
    {
        public bool success;
        public int playerId;
        public int controllerId;
        public string controllerName;
        public ControllerType controllerType;
        public ControllerElementType elementType;
        public int elementIndex;
        public Pole axisPole;
        public string elementIdentifierName;
        public int elementIdentifierId;
        public KeyCode keyboardKey;

        public ControllerPollingInfo(bool success, int playerId, int controllerId, string controllerName, ControllerType controllerType,
            ControllerElementType elementType, int elementIndex, Pole axisPole, string elementIdentifierName, int elementIdentifierId, KeyCode keyboardKey)
        {
            this.success = success; this.playerId = playerId; this.controllerId = controllerId; this.controllerName = controllerName;
            this.controllerType = controllerType; this.elementType = elementType; this.elementIndex = elementIndex; this.axisPole = axisPole;
            this.elementIdentifierName = elementIdentifierName; this.elementIdentifierId = elementIdentifierId; this.keyboardKey = keyboardKey;
        }
    }

    /// <summary>Marks a serialized int field as holding an action id of the given constants class (inspector drawer in Unity).</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ActionIdPropertyAttribute : Attribute
    {
        public ActionIdPropertyAttribute(Type type) { this.type = type; }
        public Type type { get; private set; }
    }
}

namespace Rewired.Dev
{
    /// <summary>Put by Rewired's constants exporter on each action-id constant.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ActionIdFieldInfo : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }
}

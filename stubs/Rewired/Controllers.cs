// Stand-in for Rewired (Guavaman Enterprises) input library: Controller, Keyboard, Mouse, Joystick, ControllerMap and ActionElementMap.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        protected Controller(int id, string name, ControllerType type)
        {
            this.id = id; this.name = name; hardwareName = name; this.type = type; enabled = true; isConnected = true;
        }

        public int id { get; private set; }
        public string name { get; private set; }
        public string hardwareName { get; private set; }
        public ControllerType type { get; private set; }
        public bool enabled { get; set; }
        public bool isConnected { get; internal set; }
    }

    public abstract class ControllerWithAxes : Controller
    {
        protected ControllerWithAxes(int id, string name, ControllerType type) : base(id, name, type) { }
    }

    /// <summary>The keyboard. No key is down unless a caller presses one with the stand-in helper SetKey.</summary>
    public sealed class Keyboard : Controller
    {
        private readonly HashSet<KeyCode> m_down = new HashSet<KeyCode>();

        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard) { }

        public bool GetKey(KeyCode key) { return m_down.Contains(key); }

        internal bool ModifiersHeld(ModifierKeyFlags flags)
        {
            if (flags == ModifierKeyFlags.None) return true;
            if ((flags & (ModifierKeyFlags.Control | ModifierKeyFlags.LeftControl | ModifierKeyFlags.RightControl)) != 0
                && !(GetKey(KeyCode.LeftControl) || GetKey(KeyCode.RightControl))) return false;
            if ((flags & (ModifierKeyFlags.Alt | ModifierKeyFlags.LeftAlt | ModifierKeyFlags.RightAlt)) != 0
                && !(GetKey(KeyCode.LeftAlt) || GetKey(KeyCode.RightAlt))) return false;
            if ((flags & (ModifierKeyFlags.Shift | ModifierKeyFlags.LeftShift | ModifierKeyFlags.RightShift)) != 0
                && !(GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift))) return false;
            return true;
        }

        /// <summary>Every key that is down now, as polling results (what a remapping screen listens for).</summary>
        public IEnumerable<ControllerPollingInfo> PollForAllKeys()
        {
            var l = new List<ControllerPollingInfo>();
            foreach (var k in m_down) l.Add(Poll(k));
            return l;
        }

        /// <summary>
        /// This stub returns every key held now, the same list as PollForAllKeys, while Rewired's
        /// PollForAllKeysDown reports only the keys that went down this frame.
        /// </summary>
        public IEnumerable<ControllerPollingInfo> PollForAllKeysDown() { return PollForAllKeys(); }

        private ControllerPollingInfo Poll(KeyCode k)
        {
            return new ControllerPollingInfo(true, -1, id, name, ControllerType.Keyboard, ControllerElementType.Button, (int)k,
                Pole.Positive, GetKeyName(k), (int)k, k);
        }

        /// <summary>A readable key name, e.g. "A", "Space", "Left Shift", "1", "Keypad 1".</summary>
        public static string GetKeyName(KeyCode key)
        {
            if (key == KeyCode.None) return "None";
            string s = key.ToString();
            if (s.StartsWith("Alpha", StringComparison.Ordinal) && s.Length == 6) return s.Substring(5);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                bool boundary = i > 0 && ((char.IsUpper(c) && !char.IsUpper(s[i - 1])) || (char.IsDigit(c) && !char.IsDigit(s[i - 1])));
                if (boundary) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    /// <summary>The mouse; its position is Unity's Input.mousePosition.</summary>
    public sealed class Mouse : ControllerWithAxes
    {
        internal Mouse() : base(0, "Mouse", ControllerType.Mouse) { }

        public Vector2 screenPosition { get { Vector3 p = Input.mousePosition; return new Vector2(p.x, p.y); } }
    }

    /// <summary>A game pad. None is attached unless ReInput.controllers.StandInConnectJoystick plugs one in.</summary>
    public sealed class Joystick : ControllerWithAxes
    {
        internal Joystick(int id, string name, Guid hardwareTypeGuid) : base(id, name, ControllerType.Joystick)
        {
            this.hardwareTypeGuid = hardwareTypeGuid;
            supportsVibration = true;
        }

        public Guid hardwareTypeGuid { get; private set; }
        public bool supportsVibration { get; set; }
        public float vibrationLeftMotor { get; set; }
        public float vibrationRightMotor { get; set; }

        /// <summary>
        /// This stub only stores the clamped motor levels so callers can read them back, and no pad
        /// vibrates, unlike Rewired, which drives the joystick's motors.
        /// </summary>
        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            if (!supportsVibration) return;
            vibrationLeftMotor = Mathf.Clamp01(leftMotorLevel);
            vibrationRightMotor = Mathf.Clamp01(rightMotorLevel);
        }

        public void StopVibration() { vibrationLeftMotor = 0f; vibrationRightMotor = 0f; }
    }

    /// <summary>One binding in a map: an element of the controller (key, button, axis) to an action.</summary>
    public class ActionElementMap
    {
        internal ActionElementMap(int id, ElementAssignment a)
        {
            this.id = id;
            Set(a);
            enabled = true;
        }

        internal void Set(ElementAssignment a)
        {
            actionId = a.actionId;
            elementType = a.elementType;
            elementIdentifierId = a.keyboardKey != KeyCode.None ? (int)a.keyboardKey : a.elementIdentifierId;
            keyCode = a.keyboardKey;
            modifierKeyFlags = a.modifierKeyFlags;
            axisRange = a.axisRange;
            axisContribution = a.axisContribution;
            invert = a.invert;
        }

        public int id { get; private set; }
        public int actionId { get; private set; }
        public ControllerElementType elementType { get; private set; }
        public int elementIdentifierId { get; private set; }
        public KeyCode keyCode { get; private set; }
        public ModifierKeyFlags modifierKeyFlags { get; private set; }
        public AxisRange axisRange { get; private set; }
        public Pole axisContribution { get; private set; }
        public bool invert { get; private set; }
        public bool enabled { get; set; }
        public ControllerMap controllerMap { get; internal set; }

        public string elementIdentifierName
        {
            get { return keyCode != KeyCode.None ? Keyboard.GetKeyName(keyCode) : (elementType == ControllerElementType.Axis ? "Axis " : "Button ") + elementIdentifierId; }
        }
    }

    /// <summary>A player's bindings for one controller in one map category and layout. Kept and returned as assigned.</summary>
    public class ControllerMap
    {
        private readonly List<ActionElementMap> m_elements = new List<ActionElementMap>();
        private int m_nextElementId;
        private Player.MapHelper m_owner;

        internal ControllerMap(int id, ControllerType controllerType, int categoryId, int layoutId)
        {
            this.id = id; this.controllerType = controllerType; this.categoryId = categoryId; this.layoutId = layoutId; m_enabled = true;
        }

        public int id { get; private set; }
        public ControllerType controllerType { get; private set; }
        public int controllerId { get; private set; }
        public int categoryId { get; private set; }
        public int layoutId { get; private set; }

        private bool m_enabled;
        public bool enabled
        {
            get { return m_enabled; }
            set { if (m_enabled == value) return; m_enabled = value; Changed(); }
        }

        public IList<ActionElementMap> AllMaps { get { return m_elements.AsReadOnly(); } }

        internal void Attach(Player.MapHelper owner, ControllerType type, int controllerId)
        {
            m_owner = owner; controllerType = type; this.controllerId = controllerId;
        }
        internal void Detach() { m_owner = null; }

        private void Changed() { if (m_owner != null) m_owner.RefreshKeys(); }

        public ActionElementMap GetElementMap(int elementMapId) { return m_elements.Find(e => e.id == elementMapId); }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) { return m_elements.FindAll(e => e.actionId == actionId); }
        public ActionElementMap[] GetButtonMapsWithAction(int actionId)
        { return m_elements.FindAll(e => e.actionId == actionId && e.elementType == ControllerElementType.Button).ToArray(); }

        /// <summary>Adds a new element map from the assignment; returns false if the assignment names no action.</summary>
        public bool CreateElementMap(ElementAssignment elementAssignment)
        {
            ActionElementMap created;
            return CreateElementMap(elementAssignment, out created);
        }

        public bool CreateElementMap(ElementAssignment elementAssignment, out ActionElementMap result)
        {
            result = null;
            if (elementAssignment.actionId < 0) return false;
            result = new ActionElementMap(m_nextElementId++, elementAssignment);
            result.controllerMap = this;
            m_elements.Add(result);
            Changed();
            return true;
        }

        /// <summary>Replaces the element map whose id the assignment names; makes a new one when there is none.</summary>
        public bool ReplaceOrCreateElementMap(ElementAssignment elementAssignment)
        {
            ActionElementMap result;
            return ReplaceOrCreateElementMap(elementAssignment, out result);
        }

        public bool ReplaceOrCreateElementMap(ElementAssignment elementAssignment, out ActionElementMap result)
        {
            result = elementAssignment.elementMapId >= 0 ? GetElementMap(elementAssignment.elementMapId) : null;
            if (result == null) return CreateElementMap(elementAssignment, out result);
            if (elementAssignment.actionId < 0) return false;
            result.Set(elementAssignment);
            Changed();
            return true;
        }

        private bool Conflicts(ActionElementMap e, ElementAssignmentConflictCheck c)
        {
            if (e.id == c.elementMapId) return false;
            if (c.keyboardKey != KeyCode.None || controllerType == ControllerType.Keyboard)
                return e.keyCode == c.keyboardKey && e.modifierKeyFlags == c.modifierKeyFlags;
            if (e.elementType != c.elementType || e.elementIdentifierId != c.elementIdentifierId) return false;
            if (c.elementType == ControllerElementType.Axis && e.axisRange != AxisRange.Full && c.axisRange != AxisRange.Full)
                return e.axisRange == c.axisRange;
            return true;
        }

        /// <summary>True when another element map of this map already uses the element (key, with the same modifiers) of the check.</summary>
        public bool DoesElementAssignmentConflict(ElementAssignmentConflictCheck conflictCheck)
        {
            foreach (var e in m_elements) if (Conflicts(e, conflictCheck)) return true;
            return false;
        }

        /// <summary>Deletes the element maps that conflict with the check; true if any was deleted.</summary>
        public bool RemoveElementAssignmentConflicts(ElementAssignmentConflictCheck conflictCheck)
        {
            int n = m_elements.RemoveAll(e => Conflicts(e, conflictCheck));
            if (n > 0) Changed();
            return n > 0;
        }

        /// <summary>The map as XML text; AddMapFromXml reads it back.</summary>
        public string ToXmlString()
        {
            var cat = ReInput.mapping.GetMapCategory(categoryId);
            var layout = ReInput.mapping.GetLayout(controllerType, layoutId);
            var root = new XElement("ControllerMap",
                new XAttribute("controllerType", controllerType.ToString()),
                new XAttribute("controllerId", controllerId),
                new XAttribute("categoryId", categoryId),
                new XAttribute("categoryName", cat != null ? cat.name : string.Empty),
                new XAttribute("layoutId", layoutId),
                new XAttribute("layoutName", layout != null ? layout.name : string.Empty),
                new XAttribute("enabled", enabled));
            foreach (var e in m_elements)
            {
                root.Add(new XElement("ActionElementMap",
                    new XAttribute("actionId", e.actionId),
                    new XAttribute("elementType", e.elementType.ToString()),
                    new XAttribute("elementIdentifierId", e.elementIdentifierId),
                    new XAttribute("keyCode", e.keyCode.ToString()),
                    new XAttribute("modifierKeyFlags", ((int)e.modifierKeyFlags).ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("axisRange", e.axisRange.ToString()),
                    new XAttribute("axisContribution", e.axisContribution.ToString()),
                    new XAttribute("invert", e.invert),
                    new XAttribute("enabled", e.enabled)));
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }
    }
}

// Stand-in for Rewired (Guavaman Enterprises) input library: ReInput (players, controllers, mapping), InputAction/InputCategory and the InputManager component that drives input events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Entry point of the input system. No device is attached here: the keyboard and mouse exist but report
    /// nothing until a caller feeds them (stand-in helpers on Keyboard, Player and ReInput.controllers).
    /// Player 0 ("Player0") owns the keyboard and mouse; the system player (id 9999999) exists too.
    /// </summary>
    public static class ReInput
    {
        public const int SystemPlayerId = 9999999;
        private static bool s_ready;
        private static PlayerHelper s_players;
        private static ControllerHelper s_controllers;
        private static MappingHelper s_mapping;

        /// <summary>
        /// Reading isReady, players, controllers or mapping builds the whole system on first use,
        /// so isReady is true whenever it is asked; in Rewired it stays false until a Rewired Input
        /// Manager has initialised the system.
        /// </summary>
        public static bool isReady { get { Initialize(); return s_ready; } }
        public static PlayerHelper players { get { Initialize(); return s_players; } }
        public static ControllerHelper controllers { get { Initialize(); return s_controllers; } }
        public static MappingHelper mapping { get { Initialize(); return s_mapping; } }

        /// <summary>
        /// Nothing in this stub raises this event, while Rewired raises it when a controller
        /// connects.
        /// </summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

        private static void Initialize()
        {
            if (s_ready) return;
            s_ready = true;
            s_mapping = new MappingHelper();
            s_controllers = new ControllerHelper();
            s_players = new PlayerHelper();
            s_players.Add(new Player(0, "Player0", "Player 0"));
            s_players.SetSystemPlayer(new Player(SystemPlayerId, "SystemPlayer", "System Player"));
            Player p0 = s_players.GetPlayer(0);
            p0.controllers.AddController(s_controllers.Keyboard, false);
            p0.controllers.AddController(s_controllers.Mouse, false);
        }

        internal static void EnsureDispatcher()
        {
            if (InputManager.dispatcher != null) return;
            var go = new GameObject("Rewired Input Manager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            InputManager.dispatcher = go.AddComponent<InputManager>();
        }

        public sealed class PlayerHelper
        {
            private readonly List<Player> m_players = new List<Player>();
            private Player m_system;

            internal void Add(Player p) { m_players.Add(p); }
            internal void SetSystemPlayer(Player p) { m_system = p; }

            public IList<Player> AllPlayers { get { var l = new List<Player>(m_players); l.Add(m_system); return l.AsReadOnly(); } }

            public Player GetPlayer(int playerId)
            {
                if (playerId == SystemPlayerId) return m_system;
                foreach (var p in m_players) if (p.id == playerId) return p;
                Debug.LogError("Rewired: no player with id " + playerId);
                return null;
            }
        }

        public sealed class ControllerHelper
        {
            private readonly Keyboard m_keyboard = new Keyboard();
            private readonly Mouse m_mouse = new Mouse();
            /// <summary>
            /// No joystick is ever added to this list, so joystickCount stays 0, while Rewired
            /// counts the joysticks that are connected.
            /// </summary>
            private readonly List<Joystick> m_joysticks = new List<Joystick>();
            private Controller m_lastActive;

            public Keyboard Keyboard { get { return m_keyboard; } }
            public Mouse Mouse { get { return m_mouse; } }
            public int joystickCount { get { return m_joysticks.Count; } }

            /// <summary>The controller that gave input last; the keyboard until another one is used.</summary>
            public Controller GetLastActiveController() { return m_lastActive ?? m_keyboard; }
        }

        /// <summary>Actions and map categories known to the input system.</summary>
        public sealed class MappingHelper
        {
            /// <summary>
            /// Nothing in this stub adds actions (or default assignments to m_defaults), so Actions
            /// is empty and GetAction gives null for every name, while Rewired lists the actions
            /// set up in its editor.
            /// </summary>
            private readonly List<InputAction> m_actions = new List<InputAction>();
            private readonly List<InputMapCategory> m_mapCategories = new List<InputMapCategory>();
            private readonly List<InputLayout> m_layouts = new List<InputLayout>();
            private readonly List<InputCategory> m_actionCategories = new List<InputCategory>();
            private readonly List<KeyValuePair<string, ElementAssignment>> m_defaults = new List<KeyValuePair<string, ElementAssignment>>();

            internal MappingHelper()
            {
                m_mapCategories.Add(new InputMapCategory(0, "Default"));
                m_layouts.Add(new InputLayout(0, "Default"));
                m_actionCategories.Add(new InputCategory(0, "Default"));
            }

            public IList<InputAction> Actions { get { return m_actions.AsReadOnly(); } }

            public InputAction GetAction(string actionName) { foreach (var a in m_actions) if (a.name == actionName) return a; return null; }
            public InputMapCategory GetMapCategory(int id) { foreach (var c in m_mapCategories) if (c.id == id) return c; return null; }
            public InputMapCategory GetMapCategory(string name) { foreach (var c in m_mapCategories) if (c.name == name) return c; return null; }
            public int GetMapCategoryId(string name) { var c = GetMapCategory(name); return c != null ? c.id : -1; }
            /// <summary>
            /// The controller type is ignored and one layout list serves every type, while Rewired
            /// keeps layouts per controller type.
            /// </summary>
            public InputLayout GetLayout(ControllerType type, int id) { foreach (var l in m_layouts) if (l.id == id) return l; return null; }
            public InputLayout GetLayout(ControllerType type, string name) { foreach (var l in m_layouts) if (l.name == name) return l; return null; }

            internal int MapCategoryIdOrAdd(string name)
            {
                var c = GetMapCategory(name);
                if (c == null) { c = new InputMapCategory(m_mapCategories.Count, name); m_mapCategories.Add(c); }
                return c.id;
            }

            internal int LayoutIdOrAdd(string name)
            {
                var l = GetLayout(ControllerType.Keyboard, name);
                if (l == null) { l = new InputLayout(m_layouts.Count, name); m_layouts.Add(l); }
                return l.id;
            }

            internal IEnumerable<ElementAssignment> DefaultAssignments(ControllerType type, int categoryId)
            {
                foreach (var kv in m_defaults)
                    if (kv.Value.type == type && GetMapCategoryId(kv.Key) == categoryId) yield return kv.Value;
            }

            internal IEnumerable<int> DefaultCategoryIds(ControllerType type)
            {
                var seen = new HashSet<int>();
                foreach (var kv in m_defaults)
                    if (kv.Value.type == type && seen.Add(GetMapCategoryId(kv.Key))) yield return GetMapCategoryId(kv.Key);
            }
        }
    }

    public class InputAction
    {
        public int id { get; private set; }
        public string name { get; private set; }
    }

    public class InputCategory
    {
        public InputCategory(int id, string name) { this.id = id; this.name = name; descriptiveName = name; }
        public int id { get; private set; }
        public string name { get; private set; }
        public string descriptiveName { get; set; }
    }

    public class InputMapCategory : InputCategory
    {
        public InputMapCategory(int id, string name) : base(id, name) { }
    }

    public class InputLayout
    {
        public InputLayout(int id, string name) { this.id = id; this.name = name; }
        public int id { get; private set; }
        public string name { get; private set; }
    }

    /// <summary>
    /// The component that runs the input system each frame. Created by ReInput (kept across scenes) once some caller
    /// registers an input event delegate; each Update it calls the delegates whose event happened this frame.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        internal static InputManager dispatcher;

        void Update() { Dispatch(UpdateLoopType.Update); }
        void FixedUpdate() { Dispatch(UpdateLoopType.FixedUpdate); }

        void OnDestroy() { if (dispatcher == this) dispatcher = null; }

        private static void Dispatch(UpdateLoopType loop)
        {
            if (!ReInput.isReady) return;
            foreach (var p in ReInput.players.AllPlayers) p.DispatchEvents(loop);
        }
    }
}

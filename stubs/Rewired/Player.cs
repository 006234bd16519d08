// Stand-in for Rewired (Guavaman Enterprises) input library: Player (action state, input events, its controllers and controller maps, save data).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// One player's view of input. An action's value comes from what the stand-in helpers set (SetButton / SetAxis)
    /// or from keys held on a keyboard the player owns, through its enabled keyboard maps. "Just pressed/released"
    /// holds during the first frame (Time.frameCount) in which the change is looked at.
    /// </summary>
    public class Player
    {
        private sealed class ActionState
        {
            public float manual, keys, value, prev;
            public bool unseen;
            public int seenFrame = int.MinValue;
            public float pressTime = float.NegativeInfinity, lastPressTime = float.NegativeInfinity;
        }

        private readonly Dictionary<int, ActionState> m_states = new Dictionary<int, ActionState>();
        private readonly List<Handler> m_handlers = new List<Handler>();

        private sealed class Handler
        {
            public Action<InputActionEventData> callback;
            public UpdateLoopType loop;
            public InputActionEventType eventType;
            public int actionId = -1;
        }

        internal Player(int id, string name, string descriptiveName)
        {
            this.id = id; this.name = name; this.descriptiveName = descriptiveName;
            isPlaying = true;
            controllers = new ControllerHelper(this);
        }

        public int id { get; private set; }
        public string name { get; private set; }
        public string descriptiveName { get; set; }
        /// <summary>
        /// Only DispatchEvents checks this flag, so GetButton, GetAxis and the other reads still
        /// report actions while it is false, whereas a Rewired player that is not playing receives
        /// no input.
        /// </summary>
        public bool isPlaying { get; set; }
        public ControllerHelper controllers { get; private set; }

        // ---- state bookkeeping ----

        private static int Frame { get { return Time.frameCount; } }

        private void Observe()
        {
            int f = Frame;
            foreach (var s in m_states.Values)
                if (s.unseen) { s.unseen = false; s.seenFrame = f; }
        }

        private ActionState Get(int actionId) { ActionState s; m_states.TryGetValue(actionId, out s); return s; }

        private ActionState GetOrAdd(int actionId)
        {
            ActionState s;
            if (!m_states.TryGetValue(actionId, out s)) { s = new ActionState(); m_states[actionId] = s; }
            return s;
        }

        private void Apply(ActionState s)
        {
            float v = s.manual != 0f ? s.manual : Mathf.Clamp(s.keys, -1f, 1f);
            if (v == s.value) return;
            if (!s.unseen) s.prev = s.value;
            if (v > 0f && s.value <= 0f) { s.lastPressTime = s.pressTime; s.pressTime = Time.unscaledTime; }
            s.value = v;
            s.unseen = true;
        }

        private float Value(int actionId) { Observe(); var s = Get(actionId); return s != null ? s.value : 0f; }
        private float Prev(int actionId)
        {
            Observe();
            var s = Get(actionId);
            if (s == null) return 0f;
            return s.seenFrame == Frame ? s.prev : s.value;
        }

        private static int Id(string actionName)
        {
            InputAction a = ReInput.mapping.GetAction(actionName);
            if (a == null) { Debug.LogError("Rewired: no action named " + actionName); return int.MinValue; }
            return a.id;
        }

        internal void SetKeyContribution(int actionId, float value)
        {
            var s = GetOrAdd(actionId);
            s.keys = value;
            Apply(s);
        }

        // ---- reading ----

        public bool GetButton(int actionId) { return Value(actionId) > 0f; }
        public bool GetButtonDown(int actionId) { return Value(actionId) > 0f && !(Prev(actionId) > 0f); }
        public bool GetButtonDown(string actionName) { return GetButtonDown(Id(actionName)); }
        public bool GetButtonUp(int actionId) { return !(Value(actionId) > 0f) && Prev(actionId) > 0f; }

        public bool GetNegativeButton(int actionId) { return Value(actionId) < 0f; }
        public bool GetNegativeButtonDown(int actionId) { return Value(actionId) < 0f && !(Prev(actionId) < 0f); }
        public bool GetNegativeButtonUp(int actionId) { return !(Value(actionId) < 0f) && Prev(actionId) < 0f; }

        public bool GetAnyButtonDown()
        {
            Observe();
            int f = Frame;
            foreach (var s in m_states.Values) if (s.value > 0f && s.seenFrame == f && !(s.prev > 0f)) return true;
            return false;
        }

        public float GetAxis(int actionId) { return Value(actionId); }
        public float GetAxisPrev(int actionId) { return Prev(actionId); }

        /// <summary>Seconds the button has been held (0 when not held). Rewired returns double; the game's code stores a float.</summary>
        public float GetButtonTimePressed(int actionId)
        {
            if (!GetButton(actionId)) return 0f;
            var s = Get(actionId);
            return Mathf.Max(0f, Time.unscaledTime - s.pressTime);
        }

        // ---- input events ----

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        { AddInputEventDelegate(callback, updateLoop, eventType, -1); }
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId)
        {
            if (callback == null) return;
            m_handlers.Add(new Handler { callback = callback, loop = updateLoop, eventType = eventType, actionId = actionId });
            ReInput.EnsureDispatcher();
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback) { m_handlers.RemoveAll(h => h.callback == callback); }

        private bool Happened(InputActionEventType t, int actionId)
        {
            switch (t)
            {
                case InputActionEventType.Update: return true;
                case InputActionEventType.ButtonPressed: return GetButton(actionId);
                case InputActionEventType.ButtonJustPressed: return GetButtonDown(actionId);
                case InputActionEventType.ButtonUnpressed: return !GetButton(actionId);
                case InputActionEventType.ButtonJustReleased:
                case InputActionEventType.ButtonJustUnpressed: return GetButtonUp(actionId);
                case InputActionEventType.AxisActive: return GetAxis(actionId) != 0f;
                case InputActionEventType.AxisInactive: return GetAxis(actionId) == 0f;
                case InputActionEventType.AxisActiveOrJustInactive: return GetAxis(actionId) != 0f || GetAxisPrev(actionId) != 0f;
                case InputActionEventType.NegativeButtonPressed: return GetNegativeButton(actionId);
                case InputActionEventType.NegativeButtonJustPressed: return GetNegativeButtonDown(actionId);
                case InputActionEventType.NegativeButtonUnpressed: return !GetNegativeButton(actionId);
                case InputActionEventType.NegativeButtonJustReleased: return GetNegativeButtonUp(actionId);
                default: return false;
            }
        }

        internal void DispatchEvents(UpdateLoopType loop)
        {
            if (m_handlers.Count == 0 || !isPlaying) return;
            Observe();
            var actionIds = new List<int>(m_states.Keys);
            foreach (var a in ReInput.mapping.Actions) if (!m_states.ContainsKey(a.id)) actionIds.Add(a.id);
            foreach (var h in m_handlers.ToArray())
            {
                if (h.loop != loop || !m_handlers.Contains(h)) continue;
                if (h.actionId != -1)
                {
                    if (Happened(h.eventType, h.actionId)) h.callback(new InputActionEventData(this, h.actionId, h.eventType, loop));
                    continue;
                }
                foreach (int actionId in actionIds)
                    if (Happened(h.eventType, actionId)) h.callback(new InputActionEventData(this, actionId, h.eventType, loop));
            }
        }

        // ---- save data ----

        public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
        {
            var list = new List<ControllerMapSaveData>();
            // userAssignableMapsOnly is ignored here and every map of the player is saved, while
            // Rewired keeps only the user-assignable maps when it is true.
            foreach (var m in controllers.maps.GetAllMaps()) list.Add(new ControllerMapSaveData(m));
            return new PlayerSaveData(id, name, list);
        }

        // ---- controllers of this player ----

        public sealed class ControllerHelper
        {
            private readonly Player m_player;
            private readonly List<Controller> m_controllers = new List<Controller>();

            internal ControllerHelper(Player player) { m_player = player; maps = new MapHelper(player); }

            public MapHelper maps { get; private set; }
            public bool hasMouse { get { return Mouse != null; } }

            public Keyboard Keyboard { get { foreach (var c in m_controllers) if (c is Keyboard) return (Keyboard)c; return null; } }
            public Mouse Mouse { get { foreach (var c in m_controllers) if (c is Mouse) return (Mouse)c; return null; } }
            public IList<Joystick> Joysticks
            {
                get { var l = new List<Joystick>(); foreach (var c in m_controllers) if (c is Joystick) l.Add((Joystick)c); return l.AsReadOnly(); }
            }
            public IEnumerable<Controller> Controllers { get { return m_controllers.ToArray(); } }

            public Controller GetController(ControllerType type, int controllerId)
            {
                foreach (var c in m_controllers) if (c.type == type && c.id == controllerId) return c;
                return null;
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null || m_controllers.Contains(controller)) return;
                if (removeFromOtherPlayers)
                    foreach (var p in ReInput.players.AllPlayers) if (p != m_player) p.controllers.RemoveController(controller);
                m_controllers.Add(controller);
                maps.LoadDefaultMapsFor(controller);
            }

            public bool RemoveController(Controller controller)
            {
                if (controller == null || !m_controllers.Remove(controller)) return false;
                maps.ClearMaps(controller.type, controller.id);
                return true;
            }
        }

        /// <summary>The player's controller maps: one per (controller, map category, layout).</summary>
        public sealed class MapHelper
        {
            private readonly Player m_player;
            private readonly List<ControllerMap> m_maps = new List<ControllerMap>();
            private static int s_nextMapId;

            internal MapHelper(Player player) { m_player = player; }

            public IEnumerable<ControllerMap> GetAllMaps() { return m_maps.ToArray(); }
            public IEnumerable<ControllerMap> GetAllMapsInCategory(string categoryName)
            {
                int id = ReInput.mapping.GetMapCategoryId(categoryName);
                return id < 0 ? new List<ControllerMap>() : m_maps.FindAll(m => m.categoryId == id);
            }

            public ControllerMap GetMap(ControllerType type, int controllerId, int categoryId, int layoutId)
            { return m_maps.Find(m => m.controllerType == type && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId); }

            /// <summary>
            /// The player's map for that controller, category and layout. A player holds a map for every category of a
            /// controller it owns: one not made yet is made here from the defaults (empty if there are none).
            /// </summary>
            public ControllerMap GetMap(ControllerType type, int controllerId, string categoryName, string layoutName)
            {
                if (m_player.controllers.GetController(type, controllerId) == null) return null;
                int cat = ReInput.mapping.MapCategoryIdOrAdd(categoryName);
                int layout = ReInput.mapping.LayoutIdOrAdd(layoutName);
                var map = GetMap(type, controllerId, cat, layout);
                if (map == null) map = CreateDefault(type, controllerId, cat, layout);
                return map;
            }

            public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType type, int actionId, bool skipDisabledMaps)
            {
                var l = new List<ActionElementMap>();
                foreach (var m in m_maps)
                    if (m.controllerType == type && (!skipDisabledMaps || m.enabled)) l.AddRange(m.ElementMapsWithAction(actionId));
                return l;
            }

            public void AddMap(ControllerType type, int controllerId, ControllerMap map)
            {
                if (map == null) return;
                var old = GetMap(type, controllerId, map.categoryId, map.layoutId);
                if (old != null) RemoveMap(old);
                map.Attach(this, type, controllerId);
                m_maps.Add(map);
                RefreshKeys();
            }

            public bool RemoveMap(ControllerMap map)
            {
                if (map == null || !m_maps.Remove(map)) return false;
                map.Detach();
                RefreshKeys();
                return true;
            }

            internal void ClearMaps(ControllerType type, int controllerId)
            { foreach (var m in m_maps.FindAll(x => x.controllerType == type && x.controllerId == controllerId)) RemoveMap(m); }

            /// <summary>Puts the default maps (stand-in defaults, see ReInput.mapping) back in place of this controller type's maps.</summary>
            public void LoadDefaultMaps(ControllerType type)
            {
                var keep = new List<KeyValuePair<int, int>>();
                foreach (var m in m_maps.FindAll(x => x.controllerType == type))
                {
                    keep.Add(new KeyValuePair<int, int>(m.controllerId, m.categoryId * 100000 + m.layoutId));
                    RemoveMap(m);
                }
                foreach (var c in m_player.controllers.Controllers) if (c.type == type) LoadDefaultMapsFor(c);
                foreach (var k in keep)
                {
                    int cat = k.Value / 100000, layout = k.Value % 100000;
                    if (GetMap(type, k.Key, cat, layout) == null) CreateDefault(type, k.Key, cat, layout);
                }
            }

            internal void LoadDefaultMapsFor(Controller c)
            {
                foreach (int cat in ReInput.mapping.DefaultCategoryIds(c.type))
                    if (GetMap(c.type, c.id, cat, 0) == null) CreateDefault(c.type, c.id, cat, 0);
            }

            private ControllerMap CreateDefault(ControllerType type, int controllerId, int categoryId, int layoutId)
            {
                var map = new ControllerMap(NextId(), type, categoryId, layoutId);
                foreach (var a in ReInput.mapping.DefaultAssignments(type, categoryId))
                {
                    var copy = a; copy.elementMapId = -1;
                    map.CreateElementMap(copy);
                }
                AddMap(type, controllerId, map);
                return map;
            }

            internal static int NextId() { return s_nextMapId++; }

            /// <summary>Recomputes the key-driven part of every action from the keys held on this player's keyboard.</summary>
            internal void RefreshKeys()
            {
                var kb = m_player.controllers.Keyboard;
                var sums = new Dictionary<int, float>();
                foreach (var m in m_maps)
                {
                    if (m.controllerType != ControllerType.Keyboard) continue;
                    foreach (var e in m.AllMaps)
                    {
                        if (!sums.ContainsKey(e.actionId)) sums[e.actionId] = 0f;
                        if (kb == null || !m.enabled || !e.enabled || e.keyCode == KeyCode.None || !kb.GetKey(e.keyCode)) continue;
                        if (!kb.ModifiersHeld(e.modifierKeyFlags)) continue;
                        sums[e.actionId] += e.axisContribution == Pole.Negative ? -1f : 1f;
                    }
                }
                foreach (var kv in sums) m_player.SetKeyContribution(kv.Key, kv.Value);
                m_player.ClearKeyContributionsExcept(sums);
            }
        }

        internal void ClearKeyContributionsExcept(Dictionary<int, float> keep)
        {
            foreach (var kv in m_states)
                if (kv.Value.keys != 0f && !keep.ContainsKey(kv.Key)) { kv.Value.keys = 0f; Apply(kv.Value); }
        }
    }

    /// <summary>A snapshot of a player's maps, as GetSaveData returns it.</summary>
    public struct PlayerSaveData
    {
        private readonly List<ControllerMapSaveData> m_maps;

        public PlayerSaveData(int playerId, string playerName, List<ControllerMapSaveData> maps)
        {
            this.playerId = playerId; this.playerName = playerName; m_maps = maps;
        }

        public int playerId { get; private set; }
        public string playerName { get; private set; }
        public IEnumerable<ControllerMapSaveData> AllControllerMapSaveData { get { return m_maps ?? new List<ControllerMapSaveData>(); } }
    }

    public class ControllerMapSaveData
    {
        public ControllerMapSaveData(ControllerMap map) { this.map = map; }
        public ControllerMap map { get; private set; }
    }
}

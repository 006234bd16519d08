using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace BC
{
    public class ButtonBindUI : UIBehaviour
    {
        public AirshipButton button { get; private set; }

        public TextMeshProUGUI actionLabel { get; private set; }
        public TextMeshProUGUI keyLabel { get; private set; }

        private static LocString rebindKeyLocStr { get; set; }
        private static LocString rebindConflictLocStr { get; set; }
        private LocString actionLocStr { get; set; }

        public Player playerInput { get; set; }
        public int playerId { get; private set; }
        public int controllerId { get; private set; }
        public ControllerType controllerType { get; private set; }
        public ControllerMap controllerMap { get; private set; }
        public int actionElementMapId { get; private set; }
        public int actionId { get; private set; }
        public Pole actionAxisContribution { get; private set; }
        public InputActionType actionType { get; private set; }

        public bool assignFullAxis { get; private set; }
        public bool invert { get; private set; }

        public ControllerPollingInfo pollingInfo { get; set; }
        public ModifierKeyFlags modifierKeyFlags { get; set; }
        public AxisRange axisRange { get; set; }

        private float m_lastStateChangeTime;
        private EBindState m_state;
        private EBindState state
        {
            get { return m_state; }
            set { m_lastStateChangeTime = Time.unscaledTime; m_state = value; }
        }

        public static string GetActionLocId(int action, Pole axisContribution)
        {
            switch (action)
            {
                case (int)ActionId.UI_MOVE_VERTICAL:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Menu_Down" : "Keybinding/Action/Menu_Up";
                case (int)ActionId.UI_MOVE_HORIZONTAL:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Menu_Left" : "Keybinding/Action/Menu_Right";
                case (int)ActionId.UI_ACCEPT:
                    return "Keybinding/Action/Select";
                case (int)ActionId.UI_BACK:
                    return "Keybinding/Action/Back";
                case (int)ActionId.UI_PAUSE:
                    return "Keybinding/Action/Special_Action_1";
                case (int)ActionId.UI_SPECIAL_LEFT:
                    return "Keybinding/Action/Special_Action_2";
                case (int)ActionId.UI_SPECIAL_RIGHT:
                    return "Keybinding/Action/Special_Action_3";
                case (int)ActionId.UI_MENU_LEFT_SHOULDER:
                    return "Keybinding/Action/Menu_Special_Left";
                case (int)ActionId.UI_MENU_RIGHT_SHOULDER:
                    return "Keybinding/Action/Menu_Special_Right";
                case (int)ActionId.MOVE_VERTICAL:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Move_Down" : "Keybinding/Action/Move_Up";
                case (int)ActionId.MOVE_HORIZONTAL:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Move_Left" : "Keybinding/Action/Move_Right";
                case (int)ActionId.INTERACT:
                    return "Keybinding/Action/Interact";
                case (int)ActionId.SKILL_1:
                    return "Keybinding/Action/Dungeon_Skill_1";
                case (int)ActionId.SKILL_2:
                    return "Keybinding/Action/Dungeon_Skill_2";
                case (int)ActionId.NEXT_HERO:
                    return "Keybinding/Action/Next_Hero";
                case (int)ActionId.PREV_HERO:
                    return "Keybinding/Action/Prev_Hero";
                case (int)ActionId.MINIMAP:
                    return "Keybinding/Action/Toggle_Minimap";
                case (int)ActionId.QUICK_INVENTORY:
                    return "Keybinding/Action/Quick_Inventory_Menu";
                case (int)ActionId.BOOK:
                    return "Keybinding/Action/Book_Open";
                case (int)ActionId.MENU_CHARACTER:
                    return "Keybinding/Action/Party";
                case (int)ActionId.MENU_INVENTORY:
                    return "Keybinding/Action/Inventory";
                case (int)ActionId.MENU_CRAFTING:
                    return "Keybinding/Action/Crafting";
                case (int)ActionId.MENU_BESTIARY:
                    return "Keybinding/Action/Bestiary";
                case (int)ActionId.MENU_FISHING:
                    return "Keybinding/Action/Fishing";
                case (int)ActionId.MENU_QUESTS:
                    return "Keybinding/Action/Journal";
                case (int)ActionId.MENU_VILLAGE_EVENT:
                    return "Keybinding/Action/Codex";
                case (int)ActionId.MENU_LORE:
                    return "Keybinding/Action/Lore";
                case (int)ActionId.CHARACTER_MENU_CHANGE_TAB_RIGHT:
                    return "Keybinding/Action/Next_Page";
                case (int)ActionId.CHARACTER_MENU_CHANGE_TAB_LEFT:
                    return "Keybinding/Action/Previous_Page";
                case (int)ActionId.CHARACTER_MENU_CLEAR_GEAR:
                    return "Keybinding/Action/Clear_Gear";
                case (int)ActionId.CHARACTER_MENU_ROTATE_HORIZONTAL:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Rotate_Model_Left" : "Keybinding/Action/Rotate_Model_Right";
                case (int)ActionId.COMBAT_PLANNER_MOVE_VERTICAL:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Menu_Down" : "Keybinding/Action/Menu_Up";
                case (int)ActionId.COMBAT_PLANNER_MOVE_HORIZONTAL:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Menu_Left" : "Keybinding/Action/Menu_Right";
                case (int)ActionId.COMBAT_PLANNER_ACCEPT:
                    return "Keybinding/Action/Select";
                case (int)ActionId.COMBAT_PLANNER_BACK:
                    return "Keybinding/Action/Back";
                case (int)ActionId.COMBAT_PLANNER_BESTIARY:
                    return "Keybinding/Action/Bestiary";
                case (int)ActionId.FISH_BOBBER_CAST:
                    return "Keybinding/Action/Fishing_Cast";
                default:
                    return string.Empty;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (rebindKeyLocStr == null)
                rebindKeyLocStr = new LocString("Popup/RebindBody");

            if (rebindConflictLocStr == null)
                rebindConflictLocStr = new LocString("Popup/BindConflictWarningBody");

            button = GetComponent<AirshipButton>();
            button.onSelected.AddListener(OnSelected);

            var go = gameObject.FindChildByName("TextMeshPro_ActionLabel", true);
            if (null != go)
                actionLabel = go.GetComponent<TextMeshProUGUI>();
            go = gameObject.FindChildByName("TextMeshPro_KeyLabel", true);
            if (null != go)
                keyLabel = go.GetComponent<TextMeshProUGUI>();
        }

        protected override void Start()
        {
            base.Start();
            
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("bindingsResetUpdate", OnBindingsResetUpdate);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("keyboardAssignUpdate", OnBindingsUpdated);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFontsChanged", OnBindingsUpdated);
        }

        protected override void OnDestroy()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("bindingsResetUpdate", OnBindingsResetUpdate);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("keyboardAssignUpdate", OnBindingsUpdated);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFontsChanged", OnBindingsUpdated);
            
            base.OnDestroy();
        }
        
        private void OnBindingsResetUpdate(GenericContainer data)
        {
            var map = playerInput.controllers.maps.GetMap(controllerMap.controllerType, controllerMap.controllerId, controllerMap.categoryId, controllerMap.layoutId);
            
            SetKey(map, controllerType, controllerId, playerId, actionId, actionType, axisRange, actionAxisContribution, assignFullAxis, invert);
        }
        
        public void SetKey(ControllerMap controllerMap, ControllerType controllerType, int controllerId, int playerId, 
            int actionId, InputActionType actionType, AxisRange axisRange, Pole actionAxisContribution, bool assignFullAxis, bool invert)
        {
            bool found = false;
            var buttonMaps = controllerMap.GetButtonMapsWithAction(actionId);
            foreach (var m in buttonMaps)
            {
                if (m.axisContribution != actionAxisContribution)
                    continue;
                actionElementMapId = m.id;
                found = true;
                break;
            }
            if (!found)
                actionElementMapId = -1;

            gameObject.SetActive(true);

            playerInput = ReInput.players.GetPlayer(playerId);
            this.playerId = playerId;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
            this.controllerMap = controllerMap;
            this.actionId = actionId;
            this.axisRange = axisRange;
            this.actionAxisContribution = actionAxisContribution;
            this.actionType = actionType;
            this.assignFullAxis = assignFullAxis;
            this.invert = invert;
            actionLocStr = new LocString(GetActionLocId(actionId, actionAxisContribution));

            UpdateVisual();
        }

        public void UpdateKey(ElementAssignment element)
        {
            actionId = element.actionId;
            axisRange = element.axisRange;
            actionAxisContribution = element.axisContribution;
            invert = element.invert;
            var buttonMaps = controllerMap.GetButtonMapsWithAction(actionId);
            foreach (var m in buttonMaps)
            {
                if (m.axisContribution != actionAxisContribution)
                    continue;
                actionElementMapId = m.id;
            }
            actionLocStr = new LocString(GetActionLocId(actionId, actionAxisContribution));

            UpdateVisual();
        }

        void OnBindingsUpdated(GenericContainer data)
        {
            UpdateVisual();
        }

        private void UpdateVisual()
        {
            actionLabel.text = actionLocStr;

            var elmap = this.controllerMap.GetElementMap(actionElementMapId);
            keyLabel.text = elmap != null ? elmap.elementIdentifierName : string.Empty;
        }

        private enum EBindState
        {
            IDLE,
            JUSTSELECTED,
            SELECTING,
            CONFLICT
        }

        void OnSelected()
        {
            if (state == EBindState.IDLE)
            {
                button.selected = false;
                Singleton<AirshipUIManager>.Instance.SuppressUIInput(UIKeyState.Down, true);
                state = EBindState.JUSTSELECTED;
                UIBehaviourSingleton<PopUpManager>.Instance.ShowCountdownPopup("Popup/RebindHeader", rebindKeyLocStr.Format(actionLocStr.ToString()), 
                    7.0f, OnCancelSelecting, false);
            }
        }

        void OnCancelSelecting()
        {
            state = EBindState.IDLE;
        }

        bool IsProtectedKeyCode(KeyCode key)
        {
            if (key == KeyCode.F1 ||
                key == KeyCode.F2 ||
                key == KeyCode.F3 ||
                key == KeyCode.F4 ||
                key == KeyCode.F5 ||
                key == KeyCode.F6 ||
                key == KeyCode.F7 ||
                key == KeyCode.F8 ||
                key == KeyCode.F9 ||
                key == KeyCode.F10 ||
                key == KeyCode.F11 ||
                key == KeyCode.F12 ||
                key == KeyCode.F13 ||
                key == KeyCode.F14 ||
                key == KeyCode.F15 ||
                key == KeyCode.RightApple ||
                key == KeyCode.LeftApple ||
                key == KeyCode.LeftWindows ||
                key == KeyCode.RightWindows ||
                key == KeyCode.AltGr)
                return true;
            return false;
        }

        bool PollKeyboardForAssignment()
        {
            var keyboardPoll = new ControllerPollingInfo();
            var keysDown = ReInput.controllers.Keyboard.PollForAllKeysDown();
            foreach (var key in keysDown)
            {
                KeyCode k = key.keyboardKey;
                if (IsProtectedKeyCode(k))
                    continue;
                if (keyboardPoll.keyboardKey != KeyCode.None)
                    continue;
                keyboardPoll = key;
            }

            if (keyboardPoll.keyboardKey != KeyCode.None)
            {
                pollingInfo = keyboardPoll;
                return true;
            }

            return false;
        }
        
        public ElementAssignmentConflictCheck ToElementAssignmentConflictCheck()
        {
            return new ElementAssignmentConflictCheck(playerId, controllerType, controllerId, controllerMap.id, pollingInfo.elementType, 
                pollingInfo.elementIdentifierId, axisRange, pollingInfo.keyboardKey, modifierKeyFlags, actionId, actionAxisContribution, invert, actionElementMapId);
        }

        public ElementAssignment ToElementAssignment()
        {
            return new ElementAssignment(controllerType, pollingInfo.elementType, pollingInfo.elementIdentifierId, 
                axisRange, pollingInfo.keyboardKey, modifierKeyFlags, actionId, actionAxisContribution, invert, actionElementMapId);
        }
        
        void ConfirmAssign()
        {
            state = EBindState.IDLE;

            var map = ToElementAssignment();
            if (controllerMap.ReplaceOrCreateElementMap(map))
            {
                UpdateKey(map);
                Singleton<SimpleEventSystem>.Instance.NotifyEvent("keyboardAssignUpdate");
            }
        }

        void ConfirmReplaceAssign()
        {
            controllerMap.RemoveElementAssignmentConflicts(ToElementAssignmentConflictCheck());
            ConfirmAssign();
        }

        void Update()
        {
            switch (state)
            {
                case EBindState.JUSTSELECTED:
                    Singleton<AirshipUIManager>.Instance.SuppressUIInput(UIKeyState.Up, true);
                    state = EBindState.SELECTING;
                    break;
                case EBindState.SELECTING:
                    Singleton<AirshipUIManager>.Instance.SuppressUIInput(UIKeyState.Up, true);
                    if (PollKeyboardForAssignment())
                    {
                        UIBehaviourSingleton<PopUpManager>.Instance.CloseCurrentPopup();
                        bool conflict = controllerMap.DoesElementAssignmentConflict(ToElementAssignmentConflictCheck());
                        if (!conflict)
                        {
                            ConfirmAssign();
                        }
                        else
                        {
                            state = EBindState.CONFLICT;
                            string key = pollingInfo.elementIdentifierName;
                            string act = Singleton<Localization>.Instance.Get(GetActionLocId(actionId, actionAxisContribution));
                            UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup("Popup/BindConflictWarningHeader",
                                rebindConflictLocStr.Format(key, act), ConfirmReplaceAssign, OnCancelSelecting, false);
                        }
                    }
                    break;
                case EBindState.CONFLICT:
                    Singleton<AirshipUIManager>.Instance.SuppressUIInput(UIKeyState.Up, !Slomo.HasTimePassedUnscaled(m_lastStateChangeTime, 1.0f));
                    break;
            }
        }
    }
}

/*
 * Drives one keyboard rebinding row in the controls menu: it shows an action's localized name and
 * bound key, and lets the player capture a new key. SetKey fills the row's binding data and finds
 * the matching element map. Selecting the row opens a countdown popup and moves a small state
 * machine forward, and Update advances that machine each frame. Update polls the keyboard, tests
 * the captured key for conflicts in the row's map, and then either assigns the key or asks whether
 * to replace the clashing binding. Assignments broadcast keyboardAssignUpdate so every row
 * redraws, and bindingsResetUpdate makes each row rebuild from the player's current maps.
 */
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
        /// <summary>
        /// Taken from the same GameObject in Awake; selecting this button starts a rebind through
        /// OnSelected.
        /// </summary>
        public AirshipButton button { get; private set; }

        /// <summary>
        /// Both labels are found by child name in Awake and stay null if the child is missing;
        /// UpdateVisual writes to both without a null check, so the row prefab must contain them.
        /// </summary>
        public TextMeshProUGUI actionLabel { get; private set; }
        public TextMeshProUGUI keyLabel { get; private set; }

        /// <summary>
        /// Static, so the first row to wake creates each popup text once and every row shares it
        /// afterwards.
        /// </summary>
        private static LocString rebindKeyLocStr { get; set; }
        private static LocString rebindConflictLocStr { get; set; }
        private LocString actionLocStr { get; set; }

        public Player playerInput { get; set; }
        public int playerId { get; private set; }
        public int controllerId { get; private set; }
        public ControllerType controllerType { get; private set; }
        public ControllerMap controllerMap { get; private set; }
        /// <summary>
        /// Id of the element map in controllerMap that holds this row's current key, or -1 when
        /// SetKey found none; it is carried into assignments and conflict checks to identify this
        /// row's existing binding.
        /// </summary>
        public int actionElementMapId { get; private set; }
        public int actionId { get; private set; }
        public Pole actionAxisContribution { get; private set; }
        public InputActionType actionType { get; private set; }

        public bool assignFullAxis { get; private set; }
        public bool invert { get; private set; }

        /// <summary>
        /// Filled by PollKeyboardForAssignment with the captured key; ToElementAssignment and
        /// ToElementAssignmentConflictCheck read it, so they only make sense after a successful
        /// poll.
        /// </summary>
        public ControllerPollingInfo pollingInfo { get; set; }
        public ModifierKeyFlags modifierKeyFlags { get; set; }
        public AxisRange axisRange { get; set; }

        /// <summary>
        /// Written by the state setter on every assignment, even when the value is unchanged; the
        /// CONFLICT branch of Update measures elapsed time from it.
        /// </summary>
        private float m_lastStateChangeTime;
        private EBindState m_state;
        private EBindState state
        {
            get { return m_state; }
            set { m_lastStateChangeTime = Time.unscaledTime; m_state = value; }
        }

        /// <summary>
        /// Maps an action and pole to a localization key. For axis actions, Pole.Negative gives the
        /// Down or Left key and any other pole gives the Up or Right one, so Menu_Vertical with
        /// Pole.Negative yields Keybinding/Action/Menu_Down. The combat axes, Combat_Select and
        /// Combat_Back reuse the menu keys. Any action not listed returns string.Empty.
        /// </summary>
        public static string GetActionLocId(int action, Pole axisContribution)
        {
            switch (action)
            {
                case (int)RewiredConsts.Action.Menu_Vertical:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Menu_Down" : "Keybinding/Action/Menu_Up";
                case (int)RewiredConsts.Action.Menu_Horizontal:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Menu_Left" : "Keybinding/Action/Menu_Right";
                case (int)RewiredConsts.Action.Select:
                    return "Keybinding/Action/Select";
                case (int)RewiredConsts.Action.Back:
                    return "Keybinding/Action/Back";
                case (int)RewiredConsts.Action.Special_Menu_Option:
                    return "Keybinding/Action/Special_Action_1";
                case (int)RewiredConsts.Action.Special_Menu_Option_2:
                    return "Keybinding/Action/Special_Action_2";
                case (int)RewiredConsts.Action.Special_Menu_Option_3:
                    return "Keybinding/Action/Special_Action_3";
                case (int)RewiredConsts.Action.Toggle_Menu_Left:
                    return "Keybinding/Action/Menu_Special_Left";
                case (int)RewiredConsts.Action.Toggle_Menu_Right:
                    return "Keybinding/Action/Menu_Special_Right";
                case (int)RewiredConsts.Action.Move_Vertical:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Move_Down" : "Keybinding/Action/Move_Up";
                case (int)RewiredConsts.Action.Move_Horizontal:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Move_Left" : "Keybinding/Action/Move_Right";
                case (int)RewiredConsts.Action.Interact:
                    return "Keybinding/Action/Interact";
                case (int)RewiredConsts.Action.Dungeon_Skill_1:
                    return "Keybinding/Action/Dungeon_Skill_1";
                case (int)RewiredConsts.Action.Dungeon_Skill_2:
                    return "Keybinding/Action/Dungeon_Skill_2";
                case (int)RewiredConsts.Action.Next_Hero:
                    return "Keybinding/Action/Next_Hero";
                case (int)RewiredConsts.Action.Prev_Hero:
                    return "Keybinding/Action/Prev_Hero";
                case (int)RewiredConsts.Action.Toggle_Minimap:
                    return "Keybinding/Action/Toggle_Minimap";
                case (int)RewiredConsts.Action.Quick_Inventory_Menu:
                    return "Keybinding/Action/Quick_Inventory_Menu";
                case (int)RewiredConsts.Action.Book_Open:
                    return "Keybinding/Action/Book_Open";
                case (int)RewiredConsts.Action.Toggle_Character_Info:
                    return "Keybinding/Action/Party";
                case (int)RewiredConsts.Action.Toggle_Inventory_Info:
                    return "Keybinding/Action/Inventory";
                case (int)RewiredConsts.Action.Toggle_Crafting_UI:
                    return "Keybinding/Action/Crafting";
                case (int)RewiredConsts.Action.Toggle_Bestiary_UI:
                    return "Keybinding/Action/Bestiary";
                case (int)RewiredConsts.Action.Toggle_Fish_Book:
                    return "Keybinding/Action/Fishing";
                case (int)RewiredConsts.Action.Toggle_Journal_UI:
                    return "Keybinding/Action/Journal";
                case (int)RewiredConsts.Action.Toggle_Codex_UI:
                    return "Keybinding/Action/Codex";
                case (int)RewiredConsts.Action.Toggle_Lore_UI:
                    return "Keybinding/Action/Lore";
                case (int)RewiredConsts.Action.Book_Next_Page:
                    return "Keybinding/Action/Next_Page";
                case (int)RewiredConsts.Action.Book_Previous_Page:
                    return "Keybinding/Action/Previous_Page";
                case (int)RewiredConsts.Action.Clear_Gear_Slot:
                    return "Keybinding/Action/Clear_Gear";
                case (int)RewiredConsts.Action.Rotate_Model_Horizontal:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Rotate_Model_Left" : "Keybinding/Action/Rotate_Model_Right";
                case (int)RewiredConsts.Action.Combat_Vertical:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Menu_Down" : "Keybinding/Action/Menu_Up";
                case (int)RewiredConsts.Action.Combat_Horizontal:
                    return (axisContribution == Pole.Negative) ? "Keybinding/Action/Menu_Left" : "Keybinding/Action/Menu_Right";
                case (int)RewiredConsts.Action.Combat_Select:
                    return "Keybinding/Action/Select";
                case (int)RewiredConsts.Action.Combat_Back:
                    return "Keybinding/Action/Back";
                case (int)RewiredConsts.Action.Toggle_Bestiary_Combat:
                    return "Keybinding/Action/Bestiary";
                case (int)RewiredConsts.Action.Fishing_Cast:
                    return "Keybinding/Action/Fishing_Cast";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Must run before SetKey or a selection, since it supplies the button and both labels that
        /// UpdateVisual and OnSelected use.
        /// </summary>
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
            
            // A reset rebuilds the whole row, while an assignment made by any row or a font change
            // only redraws the labels; OnDestroy removes the same three listener pairs.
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
        
        /// <summary>
        /// Fetches the map again by controller type, controller id, category and layout instead of
        /// reusing the stored reference. It then reruns SetKey with the stored settings, so the
        /// element map id is searched again in the map the player holds now, for example after
        /// defaults were loaded.
        /// </summary>
        private void OnBindingsResetUpdate(GenericContainer data)
        {
            var map = playerInput.controllers.maps.GetMap(controllerMap.controllerType, controllerMap.controllerId, controllerMap.categoryId, controllerMap.layoutId);
            
            SetKey(map, controllerType, controllerId, playerId, actionId, actionType, axisRange, actionAxisContribution, assignFullAxis, invert);
        }
        
        /// <summary>
        /// Binds the row to one action on one map. It takes the first button map for the action
        /// whose axis contribution equals the requested pole, so the positive and negative rows of
        /// one axis each find their own element map. It then activates the GameObject, fetches the
        /// player from Rewired, stores every argument for later assignments and resets, and
        /// rebuilds the action name before redrawing.
        /// </summary>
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
            // No binding exists for this action and pole in the map, so the row will show an empty
            // key label.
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

        /// <summary>
        /// Refreshes the row after an assignment using the values that assignment carried. Unlike
        /// SetKey, the loop does not stop at the first match, so the last button map with a
        /// matching pole supplies the id. Player, controller and map fields keep their earlier
        /// values.
        /// </summary>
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

        /// <summary>
        /// The key name comes from the element map with actionElementMapId; when that lookup
        /// returns null, such as when no binding was found, the key label is cleared.
        /// </summary>
        private void UpdateVisual()
        {
            actionLabel.text = actionLocStr;

            var elmap = this.controllerMap.GetElementMap(actionElementMapId);
            keyLabel.text = elmap != null ? elmap.elementIdentifierName : string.Empty;
        }

        /// <summary>
        /// IDLE waits for selection; JUSTSELECTED lasts for one Update after the popup opens;
        /// SELECTING polls the keyboard each frame; CONFLICT waits on the replace-or-cancel popup.
        /// </summary>
        private enum EBindState
        {
            IDLE,
            JUSTSELECTED,
            SELECTING,
            CONFLICT
        }

        /// <summary>
        /// A rebind only starts from IDLE, so selecting the row again during capture or during a
        /// conflict prompt has no effect. It deselects the button, suppresses UI Down input, and
        /// opens a 7-second countdown popup whose body is formatted with the action name and whose
        /// callback is OnCancelSelecting.
        /// </summary>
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

        /// <summary>
        /// Shared by the countdown popup callback and the No answer of the conflict popup.
        /// </summary>
        void OnCancelSelecting()
        {
            state = EBindState.IDLE;
        }

        /// <summary>
        /// Function keys F1 to F15, both Apple keys, both Windows keys and AltGr cannot be
        /// captured; polling skips them.
        /// </summary>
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

        /// <summary>
        /// Looks at every key Rewired reports as down this frame and keeps the first one that is
        /// not protected. For example, with F5 and A both down, F5 is skipped and A is stored. When
        /// only protected keys or no keys are down, it returns false and leaves pollingInfo
        /// unchanged.
        /// </summary>
        bool PollKeyboardForAssignment()
        {
            var keyboardPoll = new ControllerPollingInfo();
            var keysDown = ReInput.controllers.Keyboard.PollForAllKeysDown();
            foreach (var key in keysDown)
            {
                KeyCode k = key.keyboardKey;
                if (IsProtectedKeyCode(k))
                    continue;
                // A key was already chosen, so later keys in the list are ignored.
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
        
        /// <summary>
        /// Combines the polled key with this row's player, controller, map id, action, pole,
        /// inversion and element map id; Update uses it to test for conflicts and
        /// ConfirmReplaceAssign uses it to remove them.
        /// </summary>
        public ElementAssignmentConflictCheck ToElementAssignmentConflictCheck()
        {
            return new ElementAssignmentConflictCheck(playerId, controllerType, controllerId, controllerMap.id, pollingInfo.elementType, 
                pollingInfo.elementIdentifierId, axisRange, pollingInfo.keyboardKey, modifierKeyFlags, actionId, actionAxisContribution, invert, actionElementMapId);
        }

        /// <summary>
        /// Carries the same key and action data without the player and map ids; actionElementMapId
        /// names the binding this row currently shows, and is -1 when there is none.
        /// </summary>
        public ElementAssignment ToElementAssignment()
        {
            return new ElementAssignment(controllerType, pollingInfo.elementType, pollingInfo.elementIdentifierId, 
                axisRange, pollingInfo.keyboardKey, modifierKeyFlags, actionId, actionAxisContribution, invert, actionElementMapId);
        }
        
        /// <summary>
        /// The state returns to IDLE before the write, so the row is idle even if
        /// ReplaceOrCreateElementMap reports failure. On success it refreshes this row and
        /// broadcasts keyboardAssignUpdate, which redraws every row and rebuilds the menu's command
        /// bar.
        /// </summary>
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

        /// <summary>
        /// Yes answer of the conflict popup: removes the bindings in this map that clash with the
        /// polled key before assigning it.
        /// </summary>
        void ConfirmReplaceAssign()
        {
            controllerMap.RemoveElementAssignmentConflicts(ToElementAssignmentConflictCheck());
            ConfirmAssign();
        }

        /// <summary>
        /// Advances the rebind state machine each frame; IDLE has no case and does nothing.
        /// </summary>
        void Update()
        {
            switch (state)
            {
                case EBindState.JUSTSELECTED:
                    // One frame after selection, suppression of UI Up input begins and the row
                    // moves to polling; suppression is renewed every frame while SELECTING.
                    Singleton<AirshipUIManager>.Instance.SuppressUIInput(UIKeyState.Up, true);
                    state = EBindState.SELECTING;
                    break;
                case EBindState.SELECTING:
                    Singleton<AirshipUIManager>.Instance.SuppressUIInput(UIKeyState.Up, true);
                    if (PollKeyboardForAssignment())
                    {
                        // A key was captured. The countdown popup closes before any decision, and
                        // the conflict test runs against this row's map only.
                        UIBehaviourSingleton<PopUpManager>.Instance.CloseCurrentPopup();
                        bool conflict = controllerMap.DoesElementAssignmentConflict(ToElementAssignmentConflictCheck());
                        if (!conflict)
                        {
                            ConfirmAssign();
                        }
                        else
                        {
                            state = EBindState.CONFLICT;
                            // The conflict message is formatted with the captured key's name and
                            // the localized action name.
                            string key = pollingInfo.elementIdentifierName;
                            string act = Singleton<Localization>.Instance.Get(GetActionLocId(actionId, actionAxisContribution));
                            UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup("Popup/BindConflictWarningHeader",
                                rebindConflictLocStr.Format(key, act), ConfirmReplaceAssign, OnCancelSelecting, false);
                        }
                    }
                    break;
                case EBindState.CONFLICT:
                    // Keeps UI Up input suppressed until Slomo.HasTimePassedUnscaled reports 1
                    // second since the state became CONFLICT, and then stops suppressing it.
                    Singleton<AirshipUIManager>.Instance.SuppressUIInput(UIKeyState.Up, !Slomo.HasTimePassedUnscaled(m_lastStateChangeTime, 1.0f));
                    break;
            }
        }
    }
}

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;
using Rewired;
using SybeNix.MutliplatformLib;

namespace BC
{
    public class ControlOptionsMenu : UIBehaviour
    {
        [SerializeField] private ButtonBindUI m_buttonBindTemplate;
        [SerializeField] private TextUIHelper m_titleTemplate;

        [Header("Other")]
        [SerializeField] private AirshipButtonGroup m_buttonGroup;
        [SerializeField] private CommandButtonBar m_commandBar;

        private UnityEngine.Events.UnityAction m_backCallback;

        private AirshipUIContainer m_uiContainer;
        public AirshipUIContainer uiContainer
        {
            get
            {
                if (m_uiContainer == null)
                {
                    m_uiContainer = GetComponent<AirshipUIContainer>();
                }
                return m_uiContainer;
            }
        }

        private Controller controller { get; set; }
        private ControllerType controllerType { get; set; }
        private Player playerInput { get; set; }

        protected override void Awake()
        {
            base.Awake();

            m_buttonBindTemplate.gameObject.SetActive(false);
            m_titleTemplate.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
            controllerType = ControllerType.Keyboard;
            controller = playerInput.controllers.GetController(controllerType, 0);
            var controllerMap = playerInput.controllers.maps.GetMap(controllerType, 0, "Default", "Default");
            CreateRemapUI(controllerMap, (int)ActionId.UI_MOVE_VERTICAL, InputActionType.Axis);
            CreateRemapUI(controllerMap, (int)ActionId.UI_MOVE_VERTICAL, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(controllerMap, (int)ActionId.UI_MOVE_HORIZONTAL, InputActionType.Axis);
            CreateRemapUI(controllerMap, (int)ActionId.UI_MOVE_HORIZONTAL, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(controllerMap, (int)ActionId.UI_ACCEPT, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)ActionId.UI_BACK, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)ActionId.UI_PAUSE, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)ActionId.UI_SPECIAL_LEFT, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)ActionId.UI_SPECIAL_RIGHT, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)ActionId.UI_MENU_LEFT_SHOULDER, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)ActionId.UI_MENU_RIGHT_SHOULDER, InputActionType.Button);

            CreateTitle("Keybinding/Category/Dungeon");
            var dungeonMap = playerInput.controllers.maps.GetMap(controllerType, 0, "Dungeon", "Default");
            CreateRemapUI(dungeonMap, (int)ActionId.MOVE_VERTICAL, InputActionType.Axis);
            CreateRemapUI(dungeonMap, (int)ActionId.MOVE_VERTICAL, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(dungeonMap, (int)ActionId.MOVE_HORIZONTAL, InputActionType.Axis);
            CreateRemapUI(dungeonMap, (int)ActionId.MOVE_HORIZONTAL, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(dungeonMap, (int)ActionId.INTERACT, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)ActionId.SKILL_1, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)ActionId.SKILL_2, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)ActionId.NEXT_HERO, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)ActionId.PREV_HERO, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)ActionId.MINIMAP, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)ActionId.QUICK_INVENTORY, InputActionType.Button);

            CreateTitle("Keybinding/Category/Compendium");
            var bookMap = playerInput.controllers.maps.GetMap(controllerType, 0, "BookMenu", "Default");
            CreateRemapUI(bookMap, (int)ActionId.BOOK, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.MENU_CHARACTER, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.MENU_INVENTORY, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.MENU_CRAFTING, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.MENU_BESTIARY, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.MENU_FISHING, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.MENU_QUESTS, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.MENU_LORE, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.MENU_VILLAGE_EVENT, InputActionType.Button);

            CreateRemapUI(bookMap, (int)ActionId.CHARACTER_MENU_CHANGE_TAB_RIGHT, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.CHARACTER_MENU_CHANGE_TAB_LEFT, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.CHARACTER_MENU_CLEAR_GEAR, InputActionType.Button);
            CreateRemapUI(bookMap, (int)ActionId.CHARACTER_MENU_ROTATE_HORIZONTAL, InputActionType.Axis);
            CreateRemapUI(bookMap, (int)ActionId.CHARACTER_MENU_ROTATE_HORIZONTAL, InputActionType.Axis, Pole.Negative, AxisRange.Negative);

            CreateTitle("Keybinding/Category/Combat");
            var combatMap = playerInput.controllers.maps.GetMap(controllerType, 0, "Combat", "Default");
            CreateRemapUI(combatMap, (int)ActionId.COMBAT_PLANNER_MOVE_VERTICAL, InputActionType.Axis);
            CreateRemapUI(combatMap, (int)ActionId.COMBAT_PLANNER_MOVE_VERTICAL, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(combatMap, (int)ActionId.COMBAT_PLANNER_MOVE_HORIZONTAL, InputActionType.Axis);
            CreateRemapUI(combatMap, (int)ActionId.COMBAT_PLANNER_MOVE_HORIZONTAL, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(combatMap, (int)ActionId.COMBAT_PLANNER_ACCEPT, InputActionType.Button);
            CreateRemapUI(combatMap, (int)ActionId.COMBAT_PLANNER_BACK, InputActionType.Button);
            CreateRemapUI(combatMap, (int)ActionId.COMBAT_PLANNER_BESTIARY, InputActionType.Button);

            CreateTitle("Keybinding/Category/Fishing");
            var fishingMap = playerInput.controllers.maps.GetMap(controllerType, 0, "Fishing", "Default");
            CreateRemapUI(fishingMap, (int)ActionId.FISH_BOBBER_CAST, InputActionType.Button);

            uiContainer.AddInputCallback((int)ActionId.UI_BACK, UIKeyState.Pressed, OnBack);
            uiContainer.AddInputCallback((int)ActionId.UI_PAUSE, UIKeyState.Pressed, ResetToDefaults);

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("bindingsResetUpdate", OnBindingsUpdated);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("keyboardAssignUpdate", OnBindingsUpdated);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("bindingsResetUpdate", OnBindingsUpdated);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("keyboardAssignUpdate", OnBindingsUpdated);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            m_buttonGroup.ResetScroll();
        }

        public void CreateTitle(string locId)
        {
            var title = Instantiate<TextUIHelper>(m_titleTemplate, m_titleTemplate.transform.parent, false);
            title.gameObject.SetActive(true);
            title.key = locId;
        }

        public void CreateRemapUI(ControllerMap controllerMap, int actionId, 
            InputActionType actionType = InputActionType.Button, Pole axis = Pole.Positive, AxisRange axisRange = AxisRange.Positive)
        {
            if (null == controller)
                return;
            
            var ui = Instantiate<ButtonBindUI>(m_buttonBindTemplate, m_buttonBindTemplate.transform.parent, false);
            ui.gameObject.SetActive(true);

            ui.SetKey(controllerMap, controllerType, controller.id, playerInput.id, actionId, actionType, axisRange, axis, false, false);

            m_buttonGroup.AddToChildList(ui.button);
        }

        public void PopulateCommands(UnityEngine.Events.UnityAction backCallback)
        {
            m_backCallback = backCallback;
            m_commandBar.Clear();
            m_commandBar.AddOption((int)ActionId.UI_BACK, "Menus/Back", OnBack, false);
            m_commandBar.AddOption((int)ActionId.UI_PAUSE, "Binding/ResetDefaults", ResetToDefaults, false);
        }

        void OnBack()
        {
            SaveSettings();
            m_backCallback();
        }

        void SaveSettings()
        {
            var map_list = new List<string>();
            var data = playerInput.GetSaveData(true);
            foreach (var cdata in data.AllControllerMapSaveData)
            {
                if (cdata.map.controllerType != ControllerType.Keyboard)
                    continue;
                
                string map = cdata.map.ToXmlString();
                map_list.Add(map);
            }
            
            string save_data = string.Join("\n", map_list.ToArray());
            PlatformManager.Instance.SaveControlMapData(save_data, OnSettingsSaved);
        }

        void OnSettingsSaved()
        {}

        void ResetToDefaults()
        {
            UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup("Binding/ResetDefaults", "Popup/ResetDefaultsBody", OnConfirmResetDefaults, null, false);
        }

        void OnConfirmResetDefaults()
        {
            playerInput.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("bindingsResetUpdate");
        }

        void OnBindingsUpdated(GenericContainer data)
        {
            PopulateCommands(this.m_backCallback);
        }
    }
}

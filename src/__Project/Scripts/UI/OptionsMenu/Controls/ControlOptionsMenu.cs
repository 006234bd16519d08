/*
 * Builds the keyboard controls menu. On Start it fetches the current player's keyboard and creates
 * one ButtonBindUI row per bindable action, grouped under category titles and bound to the
 * matching Rewired map. Back and the special menu option are wired as input callbacks and again as
 * command bar entries. Back saves every keyboard map as newline-joined XML through
 * PlatformManager, then calls the caller's callback. Resetting reloads the keyboard default maps
 * and broadcasts bindingsResetUpdate, which the rows use to rebuild themselves and this menu uses
 * to rebuild its command bar.
 */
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
        /// <summary>
        /// Inactive templates cloned for each row and each title; every clone goes under its
        /// template's own parent, so clones appear in creation order.
        /// </summary>
        [SerializeField] private ButtonBindUI m_buttonBindTemplate;
        [SerializeField] private TextUIHelper m_titleTemplate;

        [Header("Other")]
        [SerializeField] private AirshipButtonGroup m_buttonGroup;
        [SerializeField] private CommandButtonBar m_commandBar;

        /// <summary>
        /// Set by PopulateCommands; OnBack calls it without a null check, so PopulateCommands must
        /// run before Back is used.
        /// </summary>
        private UnityEngine.Events.UnityAction m_backCallback;

        private AirshipUIContainer m_uiContainer;
        /// <summary>
        /// Fetched from the same GameObject on first use and cached afterwards.
        /// </summary>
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

            // Hidden so that only the clones are shown.
            m_buttonBindTemplate.gameObject.SetActive(false);
            m_titleTemplate.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            // Everything below targets controller index 0 of keyboard type for the player id held
            // in GlobalVars. Each axis action gets two rows: the default arguments give the
            // positive half, and Pole.Negative with AxisRange.Negative gives the other half,
            // matching the pole split in ButtonBindUI.GetActionLocId.
            playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
            controllerType = ControllerType.Keyboard;
            controller = playerInput.controllers.GetController(controllerType, 0);
            // The first group uses the Default category map and has no title row.
            var controllerMap = playerInput.controllers.maps.GetMap(controllerType, 0, "Default", "Default");
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Menu_Vertical, InputActionType.Axis);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Menu_Vertical, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Menu_Horizontal, InputActionType.Axis);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Menu_Horizontal, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Select, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Back, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Special_Menu_Option, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Special_Menu_Option_2, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Special_Menu_Option_3, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Toggle_Menu_Left, InputActionType.Button);
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Toggle_Menu_Right, InputActionType.Button);

            CreateTitle("Keybinding/Category/Dungeon");
            var dungeonMap = playerInput.controllers.maps.GetMap(controllerType, 0, "Dungeon", "Default");
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Move_Vertical, InputActionType.Axis);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Move_Vertical, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Move_Horizontal, InputActionType.Axis);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Move_Horizontal, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Interact, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Dungeon_Skill_1, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Dungeon_Skill_2, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Next_Hero, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Prev_Hero, InputActionType.Button);
            // Listed under the Dungeon title but bound against the Default category map, like the
            // first group.
            CreateRemapUI(controllerMap, (int)RewiredConsts.Action.Toggle_Minimap, InputActionType.Button);
            CreateRemapUI(dungeonMap, (int)RewiredConsts.Action.Quick_Inventory_Menu, InputActionType.Button);

            CreateTitle("Keybinding/Category/Compendium");
            var bookMap = playerInput.controllers.maps.GetMap(controllerType, 0, "BookMenu", "Default");
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Book_Open, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Toggle_Character_Info, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Toggle_Inventory_Info, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Toggle_Crafting_UI, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Toggle_Bestiary_UI, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Toggle_Fish_Book, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Toggle_Journal_UI, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Toggle_Lore_UI, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Toggle_Codex_UI, InputActionType.Button);

            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Book_Next_Page, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Book_Previous_Page, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Clear_Gear_Slot, InputActionType.Button);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Rotate_Model_Horizontal, InputActionType.Axis);
            CreateRemapUI(bookMap, (int)RewiredConsts.Action.Rotate_Model_Horizontal, InputActionType.Axis, Pole.Negative, AxisRange.Negative);

            CreateTitle("Keybinding/Category/Combat");
            var combatMap = playerInput.controllers.maps.GetMap(controllerType, 0, "Combat", "Default");
            CreateRemapUI(combatMap, (int)RewiredConsts.Action.Combat_Vertical, InputActionType.Axis);
            CreateRemapUI(combatMap, (int)RewiredConsts.Action.Combat_Vertical, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(combatMap, (int)RewiredConsts.Action.Combat_Horizontal, InputActionType.Axis);
            CreateRemapUI(combatMap, (int)RewiredConsts.Action.Combat_Horizontal, InputActionType.Axis, Pole.Negative, AxisRange.Negative);
            CreateRemapUI(combatMap, (int)RewiredConsts.Action.Combat_Select, InputActionType.Button);
            CreateRemapUI(combatMap, (int)RewiredConsts.Action.Combat_Back, InputActionType.Button);
            CreateRemapUI(combatMap, (int)RewiredConsts.Action.Toggle_Bestiary_Combat, InputActionType.Button);

            CreateTitle("Keybinding/Category/Fishing");
            var fishingMap = playerInput.controllers.maps.GetMap(controllerType, 0, "Fishing", "Default");
            CreateRemapUI(fishingMap, (int)RewiredConsts.Action.Fishing_Cast, InputActionType.Button);

            // Back and reset can be reached through input as well as through the command bar.
            uiContainer.AddInputCallback((int)RewiredConsts.Action.Back, UIKeyState.Pressed, OnBack);
            uiContainer.AddInputCallback((int)RewiredConsts.Action.Special_Menu_Option, UIKeyState.Pressed, ResetToDefaults);

            // Either event rebuilds the command bar; the rows handle the same events themselves.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("bindingsResetUpdate", OnBindingsUpdated);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("keyboardAssignUpdate", OnBindingsUpdated);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("bindingsResetUpdate", OnBindingsUpdated);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("keyboardAssignUpdate", OnBindingsUpdated);
        }

        /// <summary>
        /// Scrolls back to the top each time the menu is enabled.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            m_buttonGroup.ResetScroll();
        }

        /// <summary>
        /// The clone receives the localization id through TextUIHelper.key.
        /// </summary>
        public void CreateTitle(string locId)
        {
            var title = Instantiate<TextUIHelper>(m_titleTemplate, m_titleTemplate.transform.parent, false);
            title.gameObject.SetActive(true);
            title.key = locId;
        }

        /// <summary>
        /// Returns without creating a row when no keyboard controller was found, although title
        /// rows are still added. Each row is bound through SetKey with assignFullAxis and invert
        /// set to false, then added to the button group.
        /// </summary>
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

        /// <summary>
        /// Clears and refills the command bar and stores the back callback, which OnBack and later
        /// rebuilds from OnBindingsUpdated both use.
        /// </summary>
        public void PopulateCommands(UnityEngine.Events.UnityAction backCallback)
        {
            m_backCallback = backCallback;
            m_commandBar.Clear();
            m_commandBar.AddOption((int)RewiredConsts.Action.Back, "Menus/Back", OnBack, false);
            m_commandBar.AddOption((int)RewiredConsts.Action.Special_Menu_Option, "Binding/ResetDefaults", ResetToDefaults, false);
        }

        void OnBack()
        {
            SaveSettings();
            m_backCallback();
        }

        /// <summary>
        /// Only keyboard maps are saved. Each map is serialized with ToXmlString and the results
        /// are joined with a newline, so three keyboard maps produce one string with two newline
        /// separators.
        /// </summary>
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
            // The cancel callback is null; only the confirm path changes the bindings.
            UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup("Binding/ResetDefaults", "Popup/ResetDefaultsBody", OnConfirmResetDefaults, null, false);
        }

        /// <summary>
        /// Reloads the keyboard defaults for this player, then broadcasts bindingsResetUpdate so
        /// each row fetches its map again and this menu rebuilds its command bar. Nothing is saved
        /// here; saving happens on Back.
        /// </summary>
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

#pragma warning disable 0078
#pragma warning disable 1591

namespace RewiredConsts {
public static partial class Action {
	/// <summary>
	/// Move_Horizontal and Move_Vertical are 0 and 1, the lowest ids here, and each axis is a
	/// separate action with its own id.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Move Horizontal")]
	public const int Move_Horizontal = 0;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Move Vertical")]
	public const int Move_Vertical = 1;
	/// <summary>
	/// Menu_Horizontal is 51 and Menu_Vertical is 50, so declaration order does not follow id
	/// order, and code must refer to these by name rather than assume consecutive values.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu Horizontal")]
	public const int Menu_Horizontal = 51;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu Vertical")]
	public const int Menu_Vertical = 50;
	/// <summary>
	/// Select and Back are 2 and 3. Ids must stay unique across the class, because two fields
	/// sharing a value could not be told apart by anything that reads actions by id.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Select")]
	public const int Select = 2;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Back")]
	public const int Back = 3;
	/// <summary>
	/// Toggle_Debug sits in the Default category even though most debug actions are grouped under
	/// Debug below. The category is attribute metadata only and has no effect on the id.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Debug")]
	public const int Toggle_Debug = 4;
	/// <summary>
	/// Take_Screenshot and Take_HD_Screenshot are separate actions, 5 and 6, so each can be bound
	/// independently.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Take Screenshot")]
	public const int Take_Screenshot = 5;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Take HD Screenshot")]
	public const int Take_HD_Screenshot = 6;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle UI")]
	public const int Toggle_UI = 7;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact")]
	public const int Interact = 8;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Inventory Info")]
	public const int Toggle_Inventory_Info = 9;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Character Info")]
	public const int Toggle_Character_Info = 10;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Crafting UI")]
	public const int Toggle_Crafting_UI = 11;
	/// <summary>
	/// Toggle_Bestiary_UI is 71 while its neighbours are 11 and 12, so ids are not assigned by
	/// position in this list. Check the whole list for a free value before adding an action.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Bestiary UI")]
	public const int Toggle_Bestiary_UI = 71;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Minimap")]
	public const int Toggle_Minimap = 12;
	/// <summary>
	/// HotKey0 is 13 and HotKey1 through HotKey9 are 14 through 22, so HotKeyN equals 13 + N. For
	/// example, HotKey5 is 13 + 5 = 18. The entries that follow are written from 9 down to 1.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey0")]
	public const int HotKey0 = 13;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey9")]
	public const int HotKey9 = 22;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey8")]
	public const int HotKey8 = 21;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey7")]
	public const int HotKey7 = 20;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey6")]
	public const int HotKey6 = 19;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey5")]
	public const int HotKey5 = 18;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey4")]
	public const int HotKey4 = 17;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey3")]
	public const int HotKey3 = 16;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey2")]
	public const int HotKey2 = 15;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HotKey1")]
	public const int HotKey1 = 14;
	/// <summary>
	/// Toggle_Menu_Right (23) comes one below Toggle_Menu_Left (24).
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Menu Right")]
	public const int Toggle_Menu_Right = 23;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Menu Left")]
	public const int Toggle_Menu_Left = 24;
	/// <summary>
	/// Prev_Hero and Next_Hero are the adjacent pair 37 and 38.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Prev Hero")]
	public const int Prev_Hero = 37;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Next Hero")]
	public const int Next_Hero = 38;
	/// <summary>
	/// Cursor_Horizontal and Cursor_Vertical are 39 and 40, with horizontal first, as in the Move
	/// pair. Cursor_Select below is 42, because 41 is taken by Slowmo in the Debug group.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Cursor Horizontal")]
	public const int Cursor_Horizontal = 39;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Cursor Vertical")]
	public const int Cursor_Vertical = 40;
	/// <summary>
	/// Pause is 25, which lies in the Default run before the Debug ids 26 to 36.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Pause")]
	public const int Pause = 25;
	/// <summary>
	/// Menus is 54, and no constant in this listing uses 52 or 53.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menus")]
	public const int Menus = 54;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Cursor Select")]
	public const int Cursor_Select = 42;
	/// <summary>
	/// Flask_1 through Flask_4 are 43 through 46, so Flask_N is 42 + N. For example, Flask_3 is 42
	/// + 3 = 45.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Flask 1")]
	public const int Flask_1 = 43;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Flask 2")]
	public const int Flask_2 = 44;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Flask 3")]
	public const int Flask_3 = 45;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Flask 4")]
	public const int Flask_4 = 46;
	/// <summary>
	/// Toggle_Fish_Book is 48. Default and Debug ids share one number space, so the 47 just below
	/// belongs to Launch_Boss_Fight in the Debug group.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Fish Book")]
	public const int Toggle_Fish_Book = 48;
	/// <summary>
	/// These four combat constants share one friendly name, so anything that shows friendly names
	/// cannot tell them apart. Only their ids 55, 56, 57 and 58 and their field names distinguish
	/// them.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Temp action for combat actions")]
	public const int Combat_Horizontal = 55;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Temp action for combat actions")]
	public const int Combat_Vertical = 56;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Temp action for combat actions")]
	public const int Combat_Select = 57;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Temp action for combat actions")]
	public const int Combat_Back = 58;
	/// <summary>
	/// Inventory_Filter_Left and Inventory_Filter_Right are 59 and 60.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Inventory Filter Left")]
	public const int Inventory_Filter_Left = 59;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Inventory Filter Right")]
	public const int Inventory_Filter_Right = 60;
	/// <summary>
	/// Book_Next_Page and Book_Previous_Page are 61 and 62. They are separate from the bestiary
	/// paging pair 65 and 66 further down.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Book Next Page")]
	public const int Book_Next_Page = 61;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Book Previous Page")]
	public const int Book_Previous_Page = 62;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Clear Gear Slot")]
	public const int Clear_Gear_Slot = 63;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Book UI")]
	public const int Toggle_Book_UI = 64;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Bestiary Next Page")]
	public const int Bestiary_Next_Page = 65;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Bestiary Prev Page")]
	public const int Bestiary_Prev_Page = 66;
	/// <summary>
	/// Rotate_Model_Horizontal is 67 but Rotate_Model_Vertical is 69, and no constant in this
	/// listing uses 68.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Rotate Model Horizontal")]
	public const int Rotate_Model_Horizontal = 67;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Rotate Model Vertical")]
	public const int Rotate_Model_Vertical = 69;
	/// <summary>
	/// Toggle_Bestiary_Combat is 73. The value 72 is unused in this listing, and so is 76, between
	/// the WorldMap entries and Special_Menu_Option_2.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Bestiary Combat")]
	public const int Toggle_Bestiary_Combat = 73;
	/// <summary>
	/// The three WorldMap alternate-interact actions are consecutive, 77 to 79.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "WorldMap Alt Interact 1")]
	public const int WorldMap_Alt_Interact_1 = 77;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "WorldMap Alt Interact 2")]
	public const int WorldMap_Alt_Interact_2 = 78;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "WorldMap Alt Interact 3")]
	public const int WorldMap_Alt_Interact_3 = 79;
	/// <summary>
	/// Special_Menu_Option, Special_Menu_Option_2 and Special_Menu_Option_3 are 80, 75 and 94. The
	/// suffix in each name says nothing about the order of the ids.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Special Menu Option")]
	public const int Special_Menu_Option = 80;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Special Menu Option 2")]
	public const int Special_Menu_Option_2 = 75;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Special Menu Option 3")]
	public const int Special_Menu_Option_3 = 94;
	/// <summary>
	/// Camera_Horizontal and Camera_Vertical are 81 and 82, and Reset_Camera follows at 83.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Camera Horizontal")]
	public const int Camera_Horizontal = 81;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Camera Vertical")]
	public const int Camera_Vertical = 82;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Reset Camera")]
	public const int Reset_Camera = 83;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Use Item")]
	public const int Use_Item = 84;
	/// <summary>
	/// Next_Flask and Previous_Flask are 85 and 86. They are separate from the fixed Flask_1 to
	/// Flask_4 ids, 43 to 46.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Next Flash")]
	public const int Next_Flask = 85;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Previous Flask")]
	public const int Previous_Flask = 86;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Next Dungeon Item")]
	public const int Next_Dungeon_Item = 87;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Prev Dungeon Item")]
	public const int Prev_Dungeon_Item = 88;
	/// <summary>
	/// Hearth is 89, closing the run 81 to 89.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Hearth")]
	public const int Hearth = 89;
	/// <summary>
	/// As with Menu_Vertical and Menu_Horizontal (50 and 51), the vertical scroll axis has the
	/// lower id here, 90 against 91. Move, Cursor and Camera put horizontal first.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu Scroll Vertical")]
	public const int Menu_Scroll_Vertical = 90;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu Scroll Horizontal")]
	public const int Menu_Scroll_Horizontal = 91;
	/// <summary>
	/// Buff_Info_Mode is 93, after 92, which belongs to Debug_Toggle_Camera_Pan.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Buff Info Mode")]
	public const int Buff_Info_Mode = 93;
	/// <summary>
	/// Toggle_Journal_UI, Toggle_Lore_UI and Toggle_Codex_UI are 95, 96 and 97.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Journal UI")]
	public const int Toggle_Journal_UI = 95;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Lore UI")]
	public const int Toggle_Lore_UI = 96;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Codex UI")]
	public const int Toggle_Codex_UI = 97;
	/// <summary>
	/// Fishing_Cast is 98. Fishing_Toggle_Book is 99, a different action from Toggle_Fish_Book at
	/// 48.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Fishing Cast")]
	public const int Fishing_Cast = 98;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Fishing_Toggle_Book")]
	public const int Fishing_Toggle_Book = 99;
	/// <summary>
	/// Book_Open is 101, because 100 is used by Toggle_Debug_Menu in the Debug group.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Book Open")]
	public const int Book_Open = 101;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Game Manual Left")]
	public const int Game_Manual_Left = 102;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Game Manual Right")]
	public const int Game_Manual_Right = 103;
	/// <summary>
	/// Dungeon_Skill_1 and Dungeon_Skill_2 are 104 and 105, and the quick-inventory and switch
	/// actions continue at 106 to 108.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Dungeon Skill 1")]
	public const int Dungeon_Skill_1 = 104;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Dungeon Skill 2")]
	public const int Dungeon_Skill_2 = 105;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Quick Inventory Menu")]
	public const int Quick_Inventory_Menu = 106;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Switch To Inventory")]
	public const int Switch_To_Inventory = 107;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Switch To Crafting")]
	public const int Switch_To_Crafting = 108;
	/// <summary>
	/// Movement_ClickToMove has the friendly name Click To Move. Field name and friendly name need
	/// not match, and code reaches the action only through 109.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Click To Move")]
	public const int Movement_ClickToMove = 109;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Restart Checkpoint")]
	public const int Restart_Checkpoint = 110;
	/// <summary>
	/// UI_Fast_Scroll and UI_Fast_Scroll_2 are 111 and 112, two separately bindable actions.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "UI Fast Scroll")]
	public const int UI_Fast_Scroll = 111;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "UI Fast Scroll 2")]
	public const int UI_Fast_Scroll_2 = 112;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Camera Zoom")]
	public const int Camera_Zoom = 113;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "UI Action Misc")]
	public const int UI_Action_Misc = 114;
	/// <summary>
	/// From 113 to 116 the ids keep ascending. UI_Bestiary_Perk_Screen, at 116, is the highest
	/// value in this listing.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Inventory Open Results")]
	public const int Inventory_OpenResults = 115;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Bestiary Perk Screen")]
	public const int UI_Bestiary_Perk_Screen = 116;
	/// <summary>
	/// The Debug category starts here. Its ids 26 to 36 form one run, and the rest (41, 47, 49, 70,
	/// 74, 92 and 100) fall between Default ids, so the category cannot be worked out from the
	/// number.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Quit Dungeon")]
	public const int Quit_Dungeon = 26;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Teleport")]
	public const int Debug_Teleport = 27;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Kill")]
	public const int Debug_Kill = 28;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Combat Pass")]
	public const int Debug_Combat_Pass = 29;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Hit Heavy")]
	public const int Debug_Hit_Heavy = 30;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Hit Light")]
	public const int Debug_Hit_Light = 31;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Show FPS")]
	public const int Show_FPS = 32;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "God Mode")]
	public const int God_Mode = 33;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Auto Walls")]
	public const int Debug_Auto_Walls = 34;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Run")]
	public const int Debug_Run = 35;
	/// <summary>
	/// Option is 36, the last of the consecutive Debug ids that began at Quit_Dungeon (26).
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Option")]
	public const int Option = 36;
	/// <summary>
	/// Slowmo is 41 and sits between the Default cursor ids 40 and 42.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Slowmo")]
	public const int Slowmo = 41;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Launch straight into boss fight")]
	public const int Launch_Boss_Fight = 47;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug World Map Tick")]
	public const int Debug_World_Map_Tick = 49;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Aggro Toggle")]
	public const int Debug_Aggro_Toggle = 70;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Toggle Vendor")]
	public const int Debug_Toggle_Vendor = 74;
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Debug Toggle Camera Pan")]
	public const int Debug_Toggle_Camera_Pan = 92;
	/// <summary>
	/// Toggle_Debug_Menu is 100, a different action from Toggle_Debug (4) in the Default category.
	/// </summary>
	[Rewired.Dev.ActionIdFieldInfo(categoryName = "Debug", friendlyName = "Toggle Debug Menu")]
	public const int Toggle_Debug_Menu = 100;
}
}

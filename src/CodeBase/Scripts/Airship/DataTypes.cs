/*
 * Declares shared BC contracts and enumerations. The interfaces cover navigable UI components and
 * containers, FSM interaction, quest tracking, event queuing, selection and spawning tables,
 * external forces and combat buff groups, and the enums cover UI state, input schemes, crafting,
 * combat and map content. Several enums give each member a distinct power of two, so values can be
 * combined with | and tested with &. Others declare aliases that reuse another member's number,
 * which makes the two names equal in every comparison.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Random = System.Random;


namespace BC
{
    /// <summary>
    /// Each component has a parent of the same interface type, so components link into a parent
    /// chain that the focus and child-handling members rely on. bubbledFromChild in
    /// HandleUIInputEvent defaults to null when a caller leaves it out.
    /// </summary>
    public interface IAirshipUIComponent
    {
        IAirshipUIComponent parent      { get; set; }
        GameObject gameObject           { get; }
        RectTransform rectTransform     { get; }
        Transform cachedTransform       { get; }

        bool focusable { get; }

        bool IsUIEnabled();
        void LoseFocus();
        bool TakeFocus();
        void OnChildGotFocusEarly(IAirshipUIComponent child);
        void OnChildGotFocus(IAirshipUIComponent child);
        void RemoveChild( IAirshipUIComponent component );

        void        SetJoypadFocusDirty();
        void        SetCursorVisibleDirty();
        IAirshipUIComponent GetCurrentFocus();
        IAirshipUIComponent GetNextFocusable();

        bool AmICloser(out IAirshipUIComponent closestObject, UIInputEvent evt, IAirshipUIComponent target, IAirshipUIComponent competitor, bool onlyFocusable, bool hardFocusDirection);
        bool IsFlowDirectionBlocked(int actionId, UIAxisDirection axis);
        bool HandleUIInputEvent(UIInputEvent evt, IAirshipUIComponent bubbledFromChild = null);
    }

    public interface IAirshipUIContainer : IAirshipUIComponent
    {
        bool ContainsCurrentFocus();
        bool ContainsComponent(IAirshipUIComponent child);
    }
    
    public enum UIComponentState
    {
        None,
        Default,
        Hovering,
        Focused,
        Selected,
        FocusedAndSelected,
        Disabled,
        DisabledAndSelected,
        DisabledAndHovering
    }

    /// <summary>
    /// There is no Flags attribute, so a combination without a named member prints as a number. For
    /// example, Focused | Selected is 2 | 4 = 6, while ValueAndVisibility is 32 | 1 = 33.
    /// </summary>
    public enum UIComponentDirty
    {
        None        = 0,
        State       = 1 << 0,
        Focused     = 1 << 1,
        Selected    = 1 << 2,
        Scroll      = 1 << 3,
        Hover       = 1 << 4,

        Value       = 1 << 5,
        ValueAndVisibility = Value | State,
    }

    /// <summary>
    /// Down and Up are aliases of Pressed (0) and Released (1), so they compare equal, and the name
    /// returned for 0 or 1 may be either alias.
    /// </summary>
    public enum UIKeyState { Pressed = 0, Released = 1, Held = 2, Down = Pressed, Up = Released }
    
    public enum UIDirection
    {
        None, Up, Down, Left, Right
    }
    
    /// <summary>
    /// Positive is 0 and therefore the default, so an unset direction reads as Positive.
    /// </summary>
    public enum UIAxisDirection { Positive=0, Negative=1 }

    public interface IFSMInteract
    {
        bool        CanInteract();

        void        SelectA();
        void        SelectB();
        void        SelectC();
    }

    public interface ITypeData
    {
        T GetData<T>();
    }
    
    public interface Poolable
    {
        void OnEnterPool();
    }

    
    public interface IQuestTracker : ISaveState
    {
        void Activate();
        void Deactivate();

        EQuestTrackerType type { get; }
        bool IsComplete { get; }
    }

    public enum EQuestTrackerType
    {
        FIGHTERS,
        ITEMS
    }

    [Serializable]
    public enum ETrackerEntryType
    {
        TRACK_ID,
        TRACK_TAGS
    }

    public interface IEventQueue
    {
        void Queue(string eventName, GenericContainer eventParams, int eventId);
        void Flush();
    }
    
    public enum EInteractOption
    {
        A,
        B,
        C
    }

    public enum ECombatEffectTargetType
    {
        ActiveFighter,
        Party,
        Self = ActiveFighter
    }

    /// <summary>
    /// Caster shares Self's value of 0, as Self does with ActiveFighter in the enum above.
    /// </summary>
    public enum ECombatEffectRecipient
    {
        Self,
        Target,
        Caster = Self
    }

    public enum EArenaWaveType
    {
        Fodder,
        Easy,
        Average,
        Hard,
        Advanced,
        Boss,
        FinalBoss
    }

    public enum CombatDialogueEvent
    {
        None,
        IntroTaunt,
        Taunt,
        TauntResponse,
        AbilityCasting,
        AbilityUsing,
        HealBuffUsing,
        DebuffUsing,
        BurstReady,
        BurstUsing,
        Help,
        Thanks,
        AllyDied,
        Celebrate,
        MajorCelebrate,
        Congratulate,
        OnDeath
    }


    public interface ISelectionTable
    {
        string RollSelection( object optionalParams = null );
        void CollectAllUniqueSelections(ref object selections);
    }

    public interface ISpawningTable
    {
        void Spawn();
    }


    public enum EMapNodeInteractableType
    {
        OneTimeLoot,
        RandomLoot,
        Dungeon,
        FSM,
        Resource
    }
    
    public interface IExternalForce
    {
        Vector3 GetForce();
    }

    public interface ICombatBuffObject
    {
        FighterStats GetLeadFighter();
        List<FighterStats> GetAllFighters();
    }
    
    /// <summary>
    /// Evolved equals Unlocked (2), so an Evolved state cannot be told apart from Unlocked by
    /// value, and a switch cannot have a case for both.
    /// </summary>
    public enum ERecipeState
    {
        None,
        Locked,
        Unlocked,
        Learned,
        Evolved = Unlocked
    }
    
    public enum ECraftingStationType
    {
        None,
        Alchemy,
        Storms,
        Maker,
        Enchanter,
        Life,
        Forge,
        NPC_Blacksmith,
        Life2,
        Life3,
    }
    
    [Serializable] public struct SToggleObjects
    {
        public GameObject obj;

        public string selectionName;
    }

    public enum EValidTriggerObjects
    {
        /// <summary>
        /// PLAYER is 1, MONSTERS is 2 and BOTH is 3. No member is 0, so a default value matches no
        /// name, and membership is tested with (value &amp; PLAYER) != 0.
        /// </summary>
        PLAYER = 1 << 0,
        MONSTERS = 1 << 1,
        BOTH = PLAYER | MONSTERS
    }
    
    public enum PlayerChallenge
    {
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
    }
    
    public enum EFishingLure
    {
        normal,
    }

    public enum InputSchemeType
    {
        /// <summary>
        /// The members are distinct powers of two, so schemes combine. For example, Default |
        /// Dungeon is 1 | 4 = 5. ALL is -1, which has every bit set, so it contains every scheme,
        /// and Menu and All are aliases of Menus and ALL.
        /// </summary>
        None = 0,
        Default = 1,
        Debug = 2,
        Dungeon = 4,
        Combat = 8,
        Fishing = 16,
        BookMenu = 32,
        VendorMenu = 64,
        UI = 128,
        CINEMATIC = 256,
        IGMController = 512,
        Menus = 1024,
        Menu = Menus,
        Misc = 2048,
        Modal = 4096,
        ShopUIController = 8192,
        StandardMouseKeyboard = 16384,
        WorldMap = 32768,
        ALL = -1,
        All = ALL,
    }
    
    public enum ControlArtType
    {
        /// <summary>
        /// The members are bits 1 to 16 with no zero member, so an unset value names no art type.
        /// </summary>
        GENERIC = 1 << 0,
        PS = 1 << 1,
        XBOX = 1 << 2,
        PC = 1 << 3,
        SWITCH = 1 << 4
    }
    
    public enum BCInlineSprite
    {
        /// <summary>
        /// Numbering continues from Gold = 0, so SpecialMenuSwitch ends at 16. The default value is
        /// Gold, not None, so an unset field reads as Gold.
        /// </summary>
        None = -1,
        Gold = 0,
        ShadowCoin,
        LeftTriggerXbox,
        LeftTriggerPS,
        LeftTriggerSwitch,
        OpenBookPC,
        OpenBookXbox,
        OpenBookPS,
        OpenBookSwitch,
        OpenMapPC,
        OpenMapXbox,
        OpenMapPS,
        OpenMapSwitch,
        SpecialMenuPC,
        SpecialMenuXbox,
        SpecialMenuPS,
        SpecialMenuSwitch
    }

    public enum DialogueBubbleMode
    {
        Normal,
        Yelling,
        Calibretto
    }
}

/*
 * Drives Razer Chroma lighting through the Colore SDK. Every 0.05 seconds of unscaled time, Update
 * reads game state to pick one effect: battle transition, game mode, input schemes, current
 * dungeon and burst pool. It then calls that effect's play method, which redraws the keyboard,
 * mouse, mousepad and ChromaLink custom grids and the headset, and pushes them to the devices.
 * While a play method runs, m_currentEffect still holds the previous tick's effect, so each method
 * compares against it to detect entry: static effects draw only on entry, and animated ones reset
 * their counters there and redraw every tick. The animation fields m_effectValue, m_effectDelta
 * and m_effectMax are shared by all animated effects. Key highlights are written first and the
 * background fill touches only cells left Black, so the highlights survive it.
 */
using UnityEngine;
using Corale.Colore.Core;
using Corale.Colore.Razer.Keyboard;

public class RazerChromaManager : MonoBehaviour
{
    private enum ChromaEffectType
    {
        None,
        Menus,
        Dungeon,
        DungeonPulse,
        CombatStart,
        Combat,
        BurstUse,
        BurstLvl1,
        BurstLvl2,
        BurstLvl3,
    }

    /// <summary>
    /// Holds the effect drawn on the previous tick; the play methods read it before Update
    /// overwrites it at the end.
    /// </summary>
    ChromaEffectType m_currentEffect = ChromaEffectType.None;

    float m_lastUpdate = 0f;
    /// <summary>
    /// Unscaled time at which CombatStart was entered; Update keeps CombatStart for 4 seconds
    /// counted from it.
    /// </summary>
    float m_combatStartTime = 0f;

    /// <summary>
    /// Created once in Start, cleared and refilled on every redraw, and sent to the devices only by
    /// UpdatePeripherals.
    /// </summary>
    Corale.Colore.Razer.Keyboard.Effects.Custom m_keyboardGrid;
    Corale.Colore.Razer.Mouse.Effects.CustomGrid m_mouseGrid;
    Corale.Colore.Razer.Mousepad.Effects.Custom m_padGrid;
    Corale.Colore.Razer.ChromaLink.Effects.Custom m_linkGrid;

    /// <summary>
    /// Color cycle for BurstUse; SetAllColorRange indexes it modulo Length - 1, so of these seven
    /// entries indices 0 to 5 are reached.
    /// </summary>
    Corale.Colore.Core.Color[] BurstRange = new Corale.Colore.Core.Color[] { 
        Corale.Colore.Core.Color.Red,
        Corale.Colore.Core.Color.Red,
        Corale.Colore.Core.Color.Orange,
        Corale.Colore.Core.Color.Orange,
        Corale.Colore.Core.Color.Yellow,
        Corale.Colore.Core.Color.Yellow,
        Corale.Colore.Core.Color.White };

    /// <summary>
    /// Set as a side effect of GetEffectByDungeon and read by both dungeon effects.
    /// </summary>
    Corale.Colore.Core.Color m_dungeonColor;

    /// <summary>
    /// Palette for the combat start flicker; a Black pick leaves its cell dark.
    /// </summary>
    Corale.Colore.Core.Color[] RandomCombatStartColors = new Corale.Colore.Core.Color[] {
        Corale.Colore.Core.Color.White,
        new Corale.Colore.Core.Color(.1f, .1f, .1f),
        new Corale.Colore.Core.Color(.3f, .3f, .3f),
        Corale.Colore.Core.Color.Red,
        Corale.Colore.Core.Color.Black};

    /// <summary>
    /// Animation phase shared by the animated effects: a brightness level for the pulses, an
    /// integer step counter for BurstUse.
    /// </summary>
    float m_effectValue = 0f;
    float m_effectMax = 0f;
    float m_effectDelta = .007f;

    /// <summary>
    /// The SDK must report Initialized before the grids are created. On failure the object
    /// deactivates, so Unity stops calling Update and no code touches the null grids. The direct
    /// Update call draws the first effect at once, starting from None.
    /// </summary>
    void Start()
    {
        if (Corale.Colore.Core.Chroma.SdkAvailable)
        {
            Corale.Colore.Core.Chroma.Instance.Initialize();
        }

        if (Corale.Colore.Core.Chroma.SdkAvailable && Corale.Colore.Core.Chroma.Instance.Initialized)
        {
            m_keyboardGrid = Corale.Colore.Razer.Keyboard.Effects.Custom.Create();
            m_mouseGrid = Corale.Colore.Razer.Mouse.Effects.CustomGrid.Create();
            m_padGrid = Corale.Colore.Razer.Mousepad.Effects.Custom.Create();
            m_linkGrid = Corale.Colore.Razer.ChromaLink.Effects.Custom.Create();

            Update(); // Force an effect to get it going
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        CancelInvoke();
        // Releases the Chroma SDK when the object goes away; OnApplicationQuit does the same at
        // shutdown.
        if (Corale.Colore.Core.Chroma.SdkAvailable)
        {
            Corale.Colore.Core.Chroma.Instance.Uninitialize();
        }
    }

    void OnApplicationQuit()
    {
        if (Corale.Colore.Core.Chroma.SdkAvailable)
        {
            Corale.Colore.Core.Chroma.Instance.Uninitialize();
        }
    }

    void Update()
    {
        // Throttles redraws to one per 0.05 seconds of unscaled time, so the animation speeds
        // below count in ticks of that length and ignore the time scale.
        if (!Slomo.HasTimePassedUnscaled(m_lastUpdate, 0.05f))
            return;

        m_lastUpdate = Time.unscaledTime;

        ChromaEffectType newEffect = m_currentEffect;

        // Once CombatStart begins it is held for 4 seconds even if the transition ends; after that
        // it continues only while combat is still loading.
        if (m_currentEffect == ChromaEffectType.CombatStart && !Slomo.HasTimePassedUnscaled(m_combatStartTime, 4f))
        {
            // Keep playing the combat start effect until it has run its course
        }
        else if (BattleTransition.Exists && BattleTransition.Instance.loadingCombat)
        {
            newEffect = ChromaEffectType.CombatStart;
        }
        else
        {
            switch (GameState.instanceCurrentGameMode)
            {
                case GameState.CurrentGameMode.Dungeon:

                    // In dungeon mode, active dungeon input schemes choose a dungeon effect;
                    // otherwise the Menus effect is shown.
                    if (BC.InputSchemeManager.Instance.AreSchemesOn(BC.InputSchemeType.Dungeon))
                    {
                        if (BCDungeon.DungeonMaster.Instance.currentDungeon != null)
                        {
                            newEffect = GetEffectByDungeon();
                        }
                        else
                        {
                            newEffect = ChromaEffectType.Dungeon;
                        }
                    }
                    else
                    {
                        newEffect = ChromaEffectType.Menus;
                    }

                    break;
                case GameState.CurrentGameMode.WorldMap:
                    if (BC.InputSchemeManager.Instance.AreSchemesOn(BC.InputSchemeType.Dungeon))
                    {
                        newEffect = ChromaEffectType.Dungeon;
                    }
                    else
                    {
                        newEffect = ChromaEffectType.Menus;
                    }
                    break;
                case GameState.CurrentGameMode.Combat:

                    // BurstUse applies only while BattleManager uses its custom camera and the
                    // current performer's team is LEFT.
                    CombatFighter performer = (BattleManager.Exists && BattleManager.Instance.usingCustomCamera) ? BattleManager.Instance.GetCurrentPerformer() : null;

                    if (performer != null && performer.team.faction == Team.Faction.LEFT)
                    {
                        newEffect = ChromaEffectType.BurstUse;
                    }
                    else if (GameState.Instance.heroLimitPool == 300f)
                    {
                        newEffect = ChromaEffectType.BurstLvl3;
                    }
                    else if (GameState.Instance.heroLimitPool >= 200f)
                    {
                        newEffect = ChromaEffectType.BurstLvl2;
                    }
                    else if (GameState.Instance.heroLimitPool >= 100f)
                    {
                        newEffect = ChromaEffectType.BurstLvl1;
                    }
                    else
                    {
                        newEffect = ChromaEffectType.Combat;
                    }
                    break;
                default:
                    newEffect = ChromaEffectType.Menus;
                    break;
            }
        }

        // Dispatch runs before m_currentEffect is updated, so each play method can tell whether it
        // is being entered.
        switch (newEffect)
        {
            case ChromaEffectType.Combat:
                combatEffectPlay();
                break;
            case ChromaEffectType.CombatStart:
                combatStartPlay();
                break;
            case ChromaEffectType.BurstLvl1:
            case ChromaEffectType.BurstLvl2:
            case ChromaEffectType.BurstLvl3:
                burstAvailablePlay(newEffect);
                break;
            case ChromaEffectType.BurstUse:
                burstEffectPlay();
                break;
            case ChromaEffectType.Dungeon:
                dungeonEffectPlay();
                break;
            case ChromaEffectType.DungeonPulse:
                dungeonPulseEffectPlay();
                break;
            default:
                menuEffectPlay();
                break;

        }

        // Assigned last; moving this before the switch would make every play method see its effect
        // as already running, and no entry reset or entry draw would happen.
        m_currentEffect = newEffect;
    }

    /// <summary>
    /// Maps the current dungeon's ID to a color, stored in m_dungeonColor, and to either the static
    /// Dungeon or the animated DungeonPulse effect; unknown IDs get white and Dungeon. Because
    /// dungeonEffectPlay draws only on entry, a color change between two Dungeon-type dungeons
    /// reaches the devices only after another effect has run.
    /// </summary>
    private ChromaEffectType GetEffectByDungeon()
    {
        ChromaEffectType effect = ChromaEffectType.Dungeon;

        switch (BCDungeon.DungeonMaster.Instance.currentDungeon.dungeonId)
        {
            case "ruins1":
            case "md_siegecoastcannon":
                {
                    m_dungeonColor = Corale.Colore.Core.Color.Orange;
                    effect = ChromaEffectType.Dungeon;
                    break;
                }

            case "deadRuins1":
            case "ruins2":
            case "md_cantina":
            case "junktown1":
                {
                    m_dungeonColor = Corale.Colore.Core.Color.Blue;
                    effect = ChromaEffectType.Dungeon;
                    break;
                }

            case "md_fishmonger":
            case "md_waystation":
            case "md_airshipcrash":
                {
                    m_dungeonColor = Corale.Colore.Core.Color.Green;
                    effect = ChromaEffectType.Dungeon;
                    break;
                }

            case "manaRifts1":
                {
                    m_dungeonColor = new Corale.Colore.Core.Color(0, .7f, 1);
                    effect = ChromaEffectType.DungeonPulse;
                    break;
                }

            case "caves1":
            case "caves2":
            case "md_manawell":
            case "md_sewers":
            case "md_southerngate":
            case "md_sunkenship":
                {
                    m_dungeonColor = Corale.Colore.Core.Color.Purple;
                    effect = ChromaEffectType.Dungeon;
                    break;
                }

            case "md_storms":
                {
                    m_dungeonColor = Corale.Colore.Core.Color.Purple;
                    effect = ChromaEffectType.Dungeon;
                    break;
                }

            case "garden1":
            case "md_maze":
            case "md_iris":
                {
                    m_dungeonColor = Corale.Colore.Core.Color.White;
                    effect = ChromaEffectType.DungeonPulse;
                    break;
                }

            case "md_ringoffire":
            case "md_cathedral":
            case "md_nightskeep":
                {
                    m_dungeonColor = Corale.Colore.Core.Color.Red;
                    effect = ChromaEffectType.DungeonPulse;
                    break;
                }

            default:
                {
                    m_dungeonColor = Corale.Colore.Core.Color.White;
                    effect = ChromaEffectType.Dungeon;
                    break;
                }
        }

        return effect;
    }

    /// <summary>
    /// Converts a Key value to a flat keyboard grid index: high byte times 22 plus low byte,
    /// matching a 22-column row-major grid. For example, 0x0203 gives 2 * 22 + 3 = 47. Indices of
    /// 132 or more fall outside 6 rows of 22, and the fill loops skip them.
    /// </summary>
    private int GetKeyIndex(Key key)
    {
        int index = (int)key;
        index = (index >> 8) * 22 + (index & 0xFF);
        return index;
    }

    /// <summary>
    /// Blanks the four grids in memory and the headset directly; the background fills rely on
    /// cleared key cells reading as Black.
    /// </summary>
    void ClearPeripherals()
    {
        m_keyboardGrid.Clear();
        m_mouseGrid.Clear();
        m_padGrid.Clear();
        m_linkGrid.Clear();
        Corale.Colore.Core.Headset.Instance.Clear();
    }

    /// <summary>
    /// Headset colors are set on the device directly elsewhere, so only the four grids are pushed
    /// here.
    /// </summary>
    void UpdatePeripherals()
    {
        Corale.Colore.Core.Keyboard.Instance.SetCustom(m_keyboardGrid);
        Corale.Colore.Core.Mouse.Instance.SetGrid(m_mouseGrid);
        Corale.Colore.Core.Mousepad.Instance.SetCustom(m_padGrid);
        Corale.Colore.Core.ChromaLink.Instance.SetCustom(m_linkGrid);
    }

    /// <summary>
    /// Fills every in-range key cell still Black with color, keeping highlights already placed by
    /// the Set*Keys methods; it must therefore run after ClearPeripherals and after them.
    /// </summary>
    void SetKeyColors(Corale.Colore.Core.Color color)
    {
        foreach (Key value in System.Enum.GetValues(typeof(Key)))
        {
            int i = GetKeyIndex(value);

            if ((i < 132) && m_keyboardGrid[i] == Corale.Colore.Core.Color.Black)
                m_keyboardGrid[i] = color;
        }
    }

    /// <summary>
    /// Unlike the keyboard fill, these overwrite every mouse, mousepad, ChromaLink and headset
    /// cell.
    /// </summary>
    void SetNonKeyboardPeripheralColors(Corale.Colore.Core.Color color)
    {
        m_mouseGrid.Set(color);
        m_padGrid.Set(color);
        m_linkGrid.Set(color);
        Corale.Colore.Core.Headset.Instance.SetAll(color);
    }

    /// <summary>
    /// Picks an independent random palette entry for each Black key cell, each of the 7x9 mouse
    /// cells, the 15 mousepad cells and the 5 ChromaLink cells, plus one for the headset.
    /// Random.Range with ints excludes its upper bound, so every entry can be picked.
    /// </summary>
    void SetAllFromRandomColors(Corale.Colore.Core.Color[] colors)
    {
        foreach (Key value in System.Enum.GetValues(typeof(Key)))
        {
            int i = GetKeyIndex(value);

            if ((i < 132) && m_keyboardGrid[i] == Corale.Colore.Core.Color.Black)
                m_keyboardGrid[i] = colors[Random.Range(0, colors.Length)];
        }

        for (int row = 0; row < 7; ++row)
        {
            for (int column = 0; column < 9; ++column)
            {
                m_mouseGrid[column, row] = colors[Random.Range(0, colors.Length)];
            }
        }

        for (int i = 0; i < 15; i++)
        {
            m_padGrid[i] = colors[Random.Range(0, colors.Length)];
        }

        for (int i = 0; i < 5; i++)
        {
            m_linkGrid[i] = colors[Random.Range(0, colors.Length)];
        }

        Corale.Colore.Core.Headset.Instance.SetAll(colors[Random.Range(0, colors.Length)]);
    }

    /// <summary>
    /// Lays the palette out in stripes shifted by startValue: the keyboard by column, the mouse by
    /// row, the mousepad and ChromaLink by cell index, and the headset by the offset alone. colors
    /// needs at least two entries, since a length of 1 makes the modulus zero.
    /// </summary>
    void SetAllColorRange(Corale.Colore.Core.Color[] colors, float startValue)
    {
        int j = 0;

        for (int column = 0; column < 22; ++column)
        {
            // With BurstRange's seven entries the modulus is 6; startValue 4 and column 3 give (4
            // + 3) % 6 = 1, which is Red.
            j = (Mathf.RoundToInt(startValue) + column) % (colors.Length - 1);

            for (int row = 0; row < 6; ++row)
            {
                // Positions the SDK reports as unsafe are skipped, and the Black check keeps the
                // combat key highlights; the other devices are overwritten outright.
                if (Corale.Colore.Core.Keyboard.IsPositionSafe(row, column) && m_keyboardGrid[row, column] == Corale.Colore.Core.Color.Black)
                {
                    m_keyboardGrid[row, column] = colors[j];
                }
            }
        }

        for (int row = 0; row < 7; ++row)
        {
            j = (Mathf.RoundToInt(startValue) + row) % (colors.Length - 1);

            for (int column = 0; column < 9; ++column)
            {
                m_mouseGrid[column, row] = colors[j];
            }
        }

        for (int i = 0; i < 15; i++)
        {
            j = (Mathf.RoundToInt(startValue) + i) % (colors.Length - 1);
            m_padGrid[i] = colors[j];
        }

        for (int i = 0; i < 5; i++)
        {
            j = (Mathf.RoundToInt(startValue) + i) % (colors.Length - 1);
            m_linkGrid[i] = colors[j];
        }

        j = (Mathf.RoundToInt(startValue)) % (colors.Length - 1);
        Corale.Colore.Core.Headset.Instance.SetAll(colors[j]);
    }

    /// <summary>
    /// Writes without a Black check, so a later call for the same key wins.
    /// </summary>
    void AddDefaultKeyEffect(Key key, Corale.Colore.Core.Color color)
    {
        int colorIndex = GetKeyIndex(key);
        m_keyboardGrid[colorIndex] = color;
    }

    /// <summary>
    /// Shared by the menu and dungeon layouts; none of these keys overlaps their other highlights,
    /// so call order does not change the result.
    /// </summary>
    void SetBookKeys()
    {
        AddDefaultKeyEffect(Key.Tab, Corale.Colore.Core.Color.Blue);
        AddDefaultKeyEffect(Key.C, Corale.Colore.Core.Color.Blue);
        AddDefaultKeyEffect(Key.I, Corale.Colore.Core.Color.Blue);
        AddDefaultKeyEffect(Key.K, Corale.Colore.Core.Color.Blue);
        AddDefaultKeyEffect(Key.J, Corale.Colore.Core.Color.Blue);
        AddDefaultKeyEffect(Key.B, Corale.Colore.Core.Color.Blue);
        AddDefaultKeyEffect(Key.L, Corale.Colore.Core.Color.Blue);
        AddDefaultKeyEffect(Key.O, Corale.Colore.Core.Color.Blue);

        AddDefaultKeyEffect(Key.F, Corale.Colore.Core.Color.Blue);
    }

    void SetMenuKeys()
    {
        AddDefaultKeyEffect(Key.W, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.A, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.S, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.D, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Up, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Down, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Left, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Right, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Space, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Escape, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.E, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Enter, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Backspace, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.OemMinus, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.OemEquals, Corale.Colore.Core.Color.White);

        // Book and crafting highlights use the UI state read at this moment; since menuEffectPlay
        // draws only on entry, later book changes show only after the effect changes.
        if (BigBookUI.Exists && BigBookUI.Instance.isOpen)
        {
            SetBookKeys();

            if (BigBookUI.Instance.IsPageOpen(BigBookUI.Page.Crafting))
            {
                AddDefaultKeyEffect(Key.OemBackslash, Corale.Colore.Core.Color.White);
                AddDefaultKeyEffect(Key.EurBackslash, Corale.Colore.Core.Color.White);
            }
        }
    }


    void SetCombatKeys()
    {
        AddDefaultKeyEffect(Key.W, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.A, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.S, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.D, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Up, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Down, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Left, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Right, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Space, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Enter, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.Escape, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.E, Corale.Colore.Core.Color.White);

        AddDefaultKeyEffect(Key.Tab, Corale.Colore.Core.Color.Blue);
        AddDefaultKeyEffect(Key.B, Corale.Colore.Core.Color.Blue);
    }

    void SetDungeonKeys()
    {
        AddDefaultKeyEffect(Key.W, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.A, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.S, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.D, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Up, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Down, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Left, Corale.Colore.Core.Color.Green);
        AddDefaultKeyEffect(Key.Right, Corale.Colore.Core.Color.Green);

        // hotkeys
        if (DungeonCombatUI.Exists)
        {
            // Space and Q light red only when the first and second skill slots hold a skill; the
            // Count checks guard the list index.
            if (DungeonCombatUI.Instance.skillUIs.Count > 0 && DungeonCombatUI.Instance.skillUIs[0].skillInstance != null)
            {
                AddDefaultKeyEffect(Key.Space, Corale.Colore.Core.Color.Red);
            }

            if (DungeonCombatUI.Instance.skillUIs.Count > 1 && DungeonCombatUI.Instance.skillUIs[1].skillInstance != null)
            {
                AddDefaultKeyEffect(Key.Q, Corale.Colore.Core.Color.Red);
            }
        }

        // M lights only inside an active dungeon that is not a micro dungeon.
        if ((BCDungeon.DungeonDirector.Instance.activeDungeon != null) && !BCDungeon.DungeonDirector.Instance.activeDungeon.isMicroDungeon)
        {
            AddDefaultKeyEffect(Key.M, Corale.Colore.Core.Color.White);
        }

        AddDefaultKeyEffect(Key.Escape, Corale.Colore.Core.Color.White);
        AddDefaultKeyEffect(Key.E, Corale.Colore.Core.Color.White);

        AddDefaultKeyEffect(Key.Z, Corale.Colore.Core.Color.White);

        AddDefaultKeyEffect(Key.X, Corale.Colore.Core.Color.White);

        AddDefaultKeyEffect(Key.D0, Corale.Colore.Core.Color.White);

        SetBookKeys();
    }

    /// <summary>
    /// Static: draws once on entry, so the skill and map highlights reflect the state at that
    /// moment.
    /// </summary>
    void dungeonEffectPlay()
    {
        if (m_currentEffect != ChromaEffectType.Dungeon)
        {
            ClearPeripherals();

            SetDungeonKeys();
            SetNonKeyboardPeripheralColors(m_dungeonColor);

            UpdatePeripherals();
        }
    }

    void dungeonPulseEffectPlay()
    {
        // Entering the pulse restarts it dark and rising.
        if (m_currentEffect != ChromaEffectType.DungeonPulse)
        {
            m_effectValue = 0f;
            m_effectDelta = .005f;
        }

        m_effectValue += m_effectDelta;

        // Reverses at the bounds and steps back inside. From 0 in steps of 0.005, the value climbs
        // to about 0.3 in some 60 ticks, about 3 seconds, and falls back, for a full cycle near 6
        // seconds.
        if (m_effectValue > .3f || m_effectValue < 0)
        {
            m_effectDelta = -m_effectDelta;
            m_effectValue += m_effectDelta;
        }

        ClearPeripherals();

        SetDungeonKeys();

        // Scales each byte channel by the pulse level and truncates; a 255 channel at 0.3 gives
        // 76.5, cast to 76.
        Corale.Colore.Core.Color dungeonColor = new Corale.Colore.Core.Color((byte)(m_dungeonColor.R * m_effectValue), (byte)(m_dungeonColor.G * m_effectValue), (byte)(m_dungeonColor.B * m_effectValue));

        SetKeyColors(dungeonColor);
        SetNonKeyboardPeripheralColors(dungeonColor);
        
        UpdatePeripherals();
    }

    void menuEffectPlay()
    {
        // Drawn only on entry; the keyboard device is also cleared and set Black directly before
        // the grids are rebuilt.
        if (m_currentEffect != ChromaEffectType.Menus)
        {
            Corale.Colore.Core.Keyboard.Instance.Clear();
            Corale.Colore.Core.Keyboard.Instance.SetAll(Corale.Colore.Core.Color.Black);

            ClearPeripherals();

            SetMenuKeys();
            SetNonKeyboardPeripheralColors(Corale.Colore.Core.Color.White);

            UpdatePeripherals();
        }
    }

    void combatStartPlay()
    {
        // The start time is recorded only on entry, so Update's 4-second hold counts from the
        // first CombatStart tick.
        if (m_currentEffect != ChromaEffectType.CombatStart)
        {
            m_combatStartTime = Time.unscaledTime;

            Corale.Colore.Core.Keyboard.Instance.Clear();
            Corale.Colore.Core.Keyboard.Instance.SetAll(Corale.Colore.Core.Color.Black);
        }

        // Redrawn every tick with fresh random colors, giving a flicker; no keys are highlighted,
        // so every in-range key takes a random color.
        ClearPeripherals();

        SetAllFromRandomColors(RandomCombatStartColors);

        UpdatePeripherals();
    }

    void combatEffectPlay()
    {
        // Red pulse between 0 and 0.1 in steps of 0.004: about 25 ticks up and 25 down, a cycle
        // near 2.5 seconds.
        if (m_currentEffect != ChromaEffectType.Combat)
        {
            m_effectValue = 0f;
            m_effectDelta = .004f;
            m_effectMax = .1f;
        }

        m_effectValue += m_effectDelta;

        if (m_effectValue > m_effectMax || m_effectValue < 0)
        {
            m_effectDelta = -m_effectDelta;
            m_effectValue += m_effectDelta;
        }

        ClearPeripherals();

        SetCombatKeys();

        Corale.Colore.Core.Color combatColor = new Corale.Colore.Core.Color(m_effectValue, 0, 0);

        SetKeyColors(combatColor);
        SetNonKeyboardPeripheralColors(combatColor);

        UpdatePeripherals();
    }

    void burstAvailablePlay(ChromaEffectType nextEffect)
    {
        // Switching level resets the phase to 0 with a rising delta. Each level has a higher
        // ceiling and a faster step; for example, Lvl3 climbs 0.02 per tick to 0.6 in 30 ticks.
        if (m_currentEffect != nextEffect)
        {
            m_effectValue = 0f;

            switch (nextEffect)
            {
                case ChromaEffectType.BurstLvl1:
                    m_effectMax = .2f;
                    m_effectDelta = .008f;
                    break;
                case ChromaEffectType.BurstLvl2:
                    m_effectMax = .4f;
                    m_effectDelta = .015f;
                    break;
                case ChromaEffectType.BurstLvl3:
                    m_effectMax = .6f;
                    m_effectDelta = .020f;
                    break;
            }
        }

        m_effectValue += m_effectDelta;

        if (m_effectValue > m_effectMax || m_effectValue < 0)
        {
            m_effectDelta = -m_effectDelta;
            m_effectValue += m_effectDelta;
        }

        ClearPeripherals();

        SetCombatKeys();

        // Green at half of red gives an orange tint that grows brighter with the level's ceiling.
        Corale.Colore.Core.Color bustAvailColor = new Corale.Colore.Core.Color(m_effectValue, m_effectValue * .5, 0);

        SetKeyColors(bustAvailColor);
        SetNonKeyboardPeripheralColors(bustAvailColor);

        UpdatePeripherals();
    }

    void burstEffectPlay()
    {
        // Here m_effectValue serves as an integer step counter.
        if (m_currentEffect != ChromaEffectType.BurstUse)
        {
            m_effectValue = 0f;
        }

        m_effectValue += 1f;

        // Counts 1 to 6 and then wraps to 0, giving seven offsets per cycle and shifting the
        // stripes by one cell each tick.
        if (m_effectValue >= BurstRange.Length)
        {
            m_effectValue = 0f;
        }

        ClearPeripherals();

        SetCombatKeys();

        SetAllColorRange(BurstRange, m_effectValue);

        UpdatePeripherals();
    }
}

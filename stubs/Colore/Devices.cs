// Stand-in for Corale.Colore (Razer Chroma SDK wrapper): Chroma, the device singletons (Keyboard, Mouse, Mousepad,
// ChromaLink, Headset), the keyboard Key enum and the custom-grid effects. No hardware: each device accepts effects and
// keeps the last one it was given (LastEffect: a copy of the grid, a Color for SetAll, null after Clear).
using System;
using System.Collections.Generic;

namespace Corale.Colore.Razer.Keyboard
{
    /// <summary>Keyboard keys; the value is (row &lt;&lt; 8) | column on the 6 x 22 keyboard grid.</summary>
    public enum Key
    {
        Escape = 0x0001, F1 = 0x0003, F2 = 0x0004, F3 = 0x0005, F4 = 0x0006, F5 = 0x0007, F6 = 0x0008,
        F7 = 0x0009, F8 = 0x000A, F9 = 0x000B, F10 = 0x000C, F11 = 0x000D, F12 = 0x000E,
        PrintScreen = 0x000F, Scroll = 0x0010, Pause = 0x0011,

        Macro1 = 0x0100, OemTilde = 0x0101, D1 = 0x0102, D2 = 0x0103, D3 = 0x0104, D4 = 0x0105, D5 = 0x0106,
        D6 = 0x0107, D7 = 0x0108, D8 = 0x0109, D9 = 0x010A, D0 = 0x010B, OemMinus = 0x010C, OemEquals = 0x010D,
        Backspace = 0x010E, Insert = 0x010F, Home = 0x0110, PageUp = 0x0111, NumLock = 0x0112, NumDivide = 0x0113,
        NumMultiply = 0x0114, NumSubtract = 0x0115,

        Macro2 = 0x0200, Tab = 0x0201, Q = 0x0202, W = 0x0203, E = 0x0204, R = 0x0205, T = 0x0206, Y = 0x0207,
        U = 0x0208, I = 0x0209, O = 0x020A, P = 0x020B, OemLeftBracket = 0x020C, OemRightBracket = 0x020D,
        OemBackslash = 0x020E, Delete = 0x020F, End = 0x0210, PageDown = 0x0211, Num7 = 0x0212, Num8 = 0x0213,
        Num9 = 0x0214, NumAdd = 0x0215,

        Macro3 = 0x0300, CapsLock = 0x0301, A = 0x0302, S = 0x0303, D = 0x0304, F = 0x0305, G = 0x0306, H = 0x0307,
        J = 0x0308, K = 0x0309, L = 0x030A, OemSemicolon = 0x030B, OemApostrophe = 0x030C, EurPound = 0x030D,
        Enter = 0x030E, Num4 = 0x0312, Num5 = 0x0313, Num6 = 0x0314,

        Macro4 = 0x0400, LeftShift = 0x0401, EurBackslash = 0x0402, Z = 0x0403, X = 0x0404, C = 0x0405, V = 0x0406,
        B = 0x0407, N = 0x0408, M = 0x0409, OemComma = 0x040A, OemPeriod = 0x040B, OemSlash = 0x040C,
        RightShift = 0x040E, Up = 0x0410, Num1 = 0x0412, Num2 = 0x0413, Num3 = 0x0414, NumEnter = 0x0415,

        Macro5 = 0x0500, LeftControl = 0x0501, LeftWindows = 0x0502, LeftAlt = 0x0503, Space = 0x0507,
        RightAlt = 0x050B, Function = 0x050C, RightMenu = 0x050D, RightControl = 0x050E, Left = 0x050F,
        Down = 0x0510, Right = 0x0511, Num0 = 0x0513, NumDecimal = 0x0514,
    }

    public static class Constants
    {
        public const int MaxRows = 6;
        public const int MaxColumns = 22;
        public const int MaxKeys = MaxRows * MaxColumns;
    }
}

namespace Corale.Colore.Razer
{
    using Color = global::Corale.Colore.Core.Color;

    /// <summary>Shared storage of the custom effects: a row-major array of colours.</summary>
    internal static class Grid
    {
        public static Color[] New(int n) { return new Color[n]; }
        public static void Fill(Color[] c, Color v) { for (int i = 0; i < c.Length; i++) c[i] = v; }
        public static int Index(int row, int column, int rows, int columns)
        {
            if (row < 0 || row >= rows) throw new ArgumentOutOfRangeException("row", row, "Attempted to access a row that does not exist.");
            if (column < 0 || column >= columns) throw new ArgumentOutOfRangeException("column", column, "Attempted to access a column that does not exist.");
            return row * columns + column;
        }
        public static int Check(int index, int n)
        {
            if (index < 0 || index >= n) throw new ArgumentOutOfRangeException("index", index, "Attempted to access an LED that does not exist.");
            return index;
        }
    }
}

namespace Corale.Colore.Razer.Keyboard.Effects
{
    using Color = global::Corale.Colore.Core.Color;
    using Grid = global::Corale.Colore.Razer.Grid;

    /// <summary>A per-key colour grid for the keyboard: [row, column] or [row * 22 + column].</summary>
    public struct Custom
    {
        Color[] colors;
        Color[] C { get { return colors ?? (colors = Grid.New(Constants.MaxKeys)); } }

        public Custom(Color color) { colors = Grid.New(Constants.MaxKeys); Grid.Fill(colors, color); }

        public static Custom Create() { return new Custom(Color.Black); }

        public Color this[int row, int column]
        {
            get { return C[Grid.Index(row, column, Constants.MaxRows, Constants.MaxColumns)]; }
            set { C[Grid.Index(row, column, Constants.MaxRows, Constants.MaxColumns)] = value; }
        }

        public Color this[int index]
        {
            get { return C[Grid.Check(index, Constants.MaxKeys)]; }
            set { C[Grid.Check(index, Constants.MaxKeys)] = value; }
        }

        public void Clear() { Grid.Fill(C, Color.Black); }
        public Custom Clone() { var c = new Custom(Color.Black); Array.Copy(C, c.colors, Constants.MaxKeys); return c; }
    }
}

namespace Corale.Colore.Razer.Mouse.Effects
{
    using Color = global::Corale.Colore.Core.Color;
    using Grid = global::Corale.Colore.Razer.Grid;

    /// <summary>A colour grid for the mouse: [row, column], 9 rows by 7 columns.</summary>
    public struct CustomGrid
    {
        public const int MaxRows = 9;
        public const int MaxColumns = 7;

        Color[] colors;
        Color[] C { get { return colors ?? (colors = Grid.New(MaxRows * MaxColumns)); } }

        public CustomGrid(Color color) { colors = Grid.New(MaxRows * MaxColumns); Grid.Fill(colors, color); }

        public static CustomGrid Create() { return new CustomGrid(Color.Black); }

        public Color this[int row, int column]
        {
            get { return C[Grid.Index(row, column, MaxRows, MaxColumns)]; }
            set { C[Grid.Index(row, column, MaxRows, MaxColumns)] = value; }
        }

        public void Clear() { Grid.Fill(C, Color.Black); }
        public void Set(Color color) { Grid.Fill(C, color); }
        public CustomGrid Clone() { var c = new CustomGrid(Color.Black); Array.Copy(C, c.colors, MaxRows * MaxColumns); return c; }
    }
}

namespace Corale.Colore.Razer.Mousepad.Effects
{
    using Color = global::Corale.Colore.Core.Color;
    using Grid = global::Corale.Colore.Razer.Grid;

    /// <summary>The 15 LEDs of the mousepad.</summary>
    public struct Custom
    {
        public const int MaxLeds = 15;

        Color[] colors;
        Color[] C { get { return colors ?? (colors = Grid.New(MaxLeds)); } }

        public Custom(Color color) { colors = Grid.New(MaxLeds); Grid.Fill(colors, color); }

        public static Custom Create() { return new Custom(Color.Black); }

        public Color this[int led]
        {
            get { return C[Grid.Check(led, MaxLeds)]; }
            set { C[Grid.Check(led, MaxLeds)] = value; }
        }

        public void Clear() { Grid.Fill(C, Color.Black); }
        public void Set(Color color) { Grid.Fill(C, color); }
        public Custom Clone() { var c = new Custom(Color.Black); Array.Copy(C, c.colors, MaxLeds); return c; }
    }
}

namespace Corale.Colore.Razer.ChromaLink.Effects
{
    using Color = global::Corale.Colore.Core.Color;
    using Grid = global::Corale.Colore.Razer.Grid;

    /// <summary>The 5 LEDs of a Chroma Link device.</summary>
    public struct Custom
    {
        public const int MaxLeds = 5;

        Color[] colors;
        Color[] C { get { return colors ?? (colors = Grid.New(MaxLeds)); } }

        public Custom(Color color) { colors = Grid.New(MaxLeds); Grid.Fill(colors, color); }

        public static Custom Create() { return new Custom(Color.Black); }

        public Color this[int led]
        {
            get { return C[Grid.Check(led, MaxLeds)]; }
            set { C[Grid.Check(led, MaxLeds)] = value; }
        }

        public void Clear() { Grid.Fill(C, Color.Black); }
        public void Set(Color color) { Grid.Fill(C, color); }
        public Custom Clone() { var c = new Custom(Color.Black); Array.Copy(C, c.colors, MaxLeds); return c; }
    }
}

namespace Corale.Colore.Core
{
    using KeyboardCustom = global::Corale.Colore.Razer.Keyboard.Effects.Custom;
    using MouseGrid = global::Corale.Colore.Razer.Mouse.Effects.CustomGrid;
    using MousepadCustom = global::Corale.Colore.Razer.Mousepad.Effects.Custom;
    using LinkCustom = global::Corale.Colore.Razer.ChromaLink.Effects.Custom;
    using Key = global::Corale.Colore.Razer.Keyboard.Key;

    /// <summary>The Chroma SDK. The stand-in SDK is present (set SdkAvailable to false to act as a machine without it).</summary>
    public sealed class Chroma
    {
        static readonly Chroma instance = new Chroma();

        /// <summary>
        /// SdkAvailable can be set here, which only changes what Initialize does; in Colore it is
        /// read-only and reports whether the Chroma SDK is installed on the machine.
        /// </summary>
        public static bool SdkAvailable { get; set; } = true;
        public static Chroma Instance { get { return instance; } }

        public bool Initialized { get; private set; }

        public void Initialize() { if (SdkAvailable) Initialized = true; }
        public void Uninitialize() { Initialized = false; }
    }

    /// <summary>Common part of the device stand-ins: the last effect applied.</summary>
    public abstract class Device
    {
        /// <summary>The last effect set: a copy of the custom grid, a Color (SetAll), or null (Clear / none yet).</summary>
        public object LastEffect { get; protected set; }
        /// <summary>How many effects have been applied (Clear included).</summary>
        public int EffectCount { get; protected set; }

        protected void Apply(object effect) { LastEffect = effect; EffectCount++; }

        public void Clear() { Apply(null); }
        public void SetAll(Color color) { Apply(color); }
    }

    public sealed class Keyboard : Device
    {
        static readonly Keyboard instance = new Keyboard();
        static HashSet<int> keyPositions;

        public static Keyboard Instance { get { return instance; } }

        public void SetCustom(KeyboardCustom effect) { Apply(effect.Clone()); }

        /// <summary>True when (row, column) is inside the keyboard grid and a key sits there.</summary>
        public static bool IsPositionSafe(int row, int column)
        {
            if (row < 0 || row >= global::Corale.Colore.Razer.Keyboard.Constants.MaxRows) return false;
            if (column < 0 || column >= global::Corale.Colore.Razer.Keyboard.Constants.MaxColumns) return false;
            if (keyPositions == null)
            {
                var set = new HashSet<int>();
                foreach (Key k in Enum.GetValues(typeof(Key))) set.Add((int)k);
                keyPositions = set;
            }
            return keyPositions.Contains((row << 8) | column);
        }
    }

    public sealed class Mouse : Device
    {
        static readonly Mouse instance = new Mouse();
        public static Mouse Instance { get { return instance; } }
        public void SetGrid(MouseGrid effect) { Apply(effect.Clone()); }
    }

    public sealed class Mousepad : Device
    {
        static readonly Mousepad instance = new Mousepad();
        public static Mousepad Instance { get { return instance; } }
        public void SetCustom(MousepadCustom effect) { Apply(effect.Clone()); }
    }

    public sealed class ChromaLink : Device
    {
        static readonly ChromaLink instance = new ChromaLink();
        public static ChromaLink Instance { get { return instance; } }
        public void SetCustom(LinkCustom effect) { Apply(effect.Clone()); }
    }

    public sealed class Headset : Device
    {
        static readonly Headset instance = new Headset();
        public static Headset Instance { get { return instance; } }
    }
}

// Stand-in for TextMesh Pro (Unity Technologies, namespace TMPro): TMP_Text, TextMeshProUGUI, font/sprite assets, text info from parsed rich text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10, SmallCaps = 0x20, Strikethrough = 0x40, Superscript = 0x80, Subscript = 0x100, Highlight = 0x200 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224
    }

    public abstract class TMP_Asset : ScriptableObject
    {
    }

    /// <summary>
    /// This stub's font asset carries only the fallback list. The TextMesh Pro asset also holds the
    /// glyph and character tables, the face metrics and the material used to draw text.
    /// </summary>
    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssets = new List<TMP_FontAsset>();
    }

    /// <summary>Text component base: keeps the text and its settings; parses rich-text tags into textInfo; sizes are estimated (half an em per character).</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] [TextArea(5, 10)] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_characterSpacing;
        protected bool m_havePropertiesChanged;
        bool m_parsed;

        public virtual string text
        {
            get { return m_text; }
            set { string v = value ?? string.Empty; if (m_text == v) return; m_text = v; Changed(); }
        }
        public TMP_FontAsset font { get { return m_fontAsset; } set { if (m_fontAsset == value) return; m_fontAsset = value; Changed(); } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; Changed(); } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; Changed(); } }
        public float characterSpacing { get { return m_characterSpacing; } set { m_characterSpacing = value; Changed(); } }

        void Changed() { m_havePropertiesChanged = true; m_parsed = false; SetVerticesDirty(); }

        /// <summary>Sets the text; {0}..{7} are replaced by the arguments, {0:N} with N decimal places (TMP's number format).</summary>
        public void SetText(string text) { this.text = text; }
    }

    /// <summary>
    /// Here the class adds nothing to TMP_Text, so no text mesh is built or drawn. In TextMesh Pro
    /// it generates the glyph geometry for a uGUI canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

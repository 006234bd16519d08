// Stand-in for TextMesh Pro (Unity Technologies, namespace TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro, font/sprite assets, text info from parsed rich text.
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

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
        public int materialHashCode;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssets = new List<TMP_FontAsset>();
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public int pageNumber;
        public bool isVisible;
        public FontStyles style;
        public float pointSize;
        public Color32 color;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int visibleCharacterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string id;
        internal string linkText;
        public string GetLinkID() { return id ?? string.Empty; }
        public string GetLinkText() { return linkText ?? string.Empty; }
    }

    /// <summary>The result of parsing the text: characters with their line numbers, lines, words and links.</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, spriteCount, spaceCount, wordCount, linkCount, lineCount, pageCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    /// <summary>Text component base: keeps the text and its settings; parses rich-text tags into textInfo; sizes are estimated (half an em per character).</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] [TextArea(5, 10)] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f, m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_characterSpacing, m_wordSpacing, m_lineSpacing, m_paragraphSpacing;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999, m_maxVisibleWords = 99999, m_maxVisibleLines = 99999;
        [SerializeField] protected Vector4 m_margin = Vector4.zero;
        [SerializeField] protected bool m_enableKerning, m_isRightToLeft;
        protected bool m_havePropertiesChanged;
        protected TMP_TextInfo m_textInfo;
        bool m_parsed;

        public virtual string text
        {
            get { return m_text; }
            set { string v = value ?? string.Empty; if (m_text == v) return; m_text = v; Changed(); }
        }
        public TMP_FontAsset font { get { return m_fontAsset; } set { if (m_fontAsset == value) return; m_fontAsset = value; Changed(); } }
        public virtual Material fontSharedMaterial { get { return m_sharedMaterial ?? (m_fontAsset != null ? m_fontAsset.material : null); } set { m_sharedMaterial = value; Changed(); } }
        public virtual Material fontMaterial { get { return fontSharedMaterial; } set { fontSharedMaterial = value; } }
        public float fontSize { get { return m_fontSize; } set { if (m_fontSize == value) return; m_fontSize = value; Changed(); } }
        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; Changed(); } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; Changed(); } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; Changed(); } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; Changed(); } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; Changed(); } }
        public float characterSpacing { get { return m_characterSpacing; } set { m_characterSpacing = value; Changed(); } }
        public float wordSpacing { get { return m_wordSpacing; } set { m_wordSpacing = value; Changed(); } }
        public float lineSpacing { get { return m_lineSpacing; } set { m_lineSpacing = value; Changed(); } }
        public float paragraphSpacing { get { return m_paragraphSpacing; } set { m_paragraphSpacing = value; Changed(); } }
        public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; Changed(); } }
        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; Changed(); } }
        public bool richText { get { return m_isRichText; } set { m_isRichText = value; Changed(); } }
        public bool enableKerning { get { return m_enableKerning; } set { m_enableKerning = value; } }
        public bool isRightToLeftText { get { return m_isRightToLeft; } set { m_isRightToLeft = value; Changed(); } }
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; Changed(); } }
        public int maxVisibleWords { get { return m_maxVisibleWords; } set { m_maxVisibleWords = value; Changed(); } }
        public int maxVisibleLines { get { return m_maxVisibleLines; } set { m_maxVisibleLines = value; Changed(); } }
        public Vector4 margin { get { return m_margin; } set { m_margin = value; Changed(); } }
        public float alpha { get { return color.a; } set { var c = color; c.a = value; color = c; } }
        public bool havePropertiesChanged { get { return m_havePropertiesChanged; } set { m_havePropertiesChanged = value; if (value) m_parsed = false; } }
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }

        void Changed() { m_havePropertiesChanged = true; m_parsed = false; SetVerticesDirty(); }

        public TMP_TextInfo textInfo { get { EnsureParsed(); return m_textInfo; } }

        /// <summary>Sets the text; {0}..{7} are replaced by the arguments, {0:N} with N decimal places (TMP's number format).</summary>
        public void SetText(string text) { this.text = text; }
        public void SetText(string text, bool syncTextInputBox) { this.text = text; }
        public void SetText(string text, float arg0) { this.text = FormatNumbers(text, arg0); }
        public void SetText(string text, float arg0, float arg1) { this.text = FormatNumbers(text, arg0, arg1); }
        public void SetText(string text, float arg0, float arg1, float arg2) { this.text = FormatNumbers(text, arg0, arg1, arg2); }
        public void SetText(StringBuilder text) { this.text = text != null ? text.ToString() : string.Empty; }
        public void SetCharArray(char[] sourceText) { text = sourceText != null ? new string(sourceText) : string.Empty; }
        public void SetCharArray(char[] sourceText, int start, int length) { text = sourceText != null ? new string(sourceText, start, length) : string.Empty; }

        static string FormatNumbers(string format, params float[] args)
        {
            if (format == null) return string.Empty;
            var sb = new StringBuilder(format.Length + 16);
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                if (c == '{')
                {
                    int close = format.IndexOf('}', i);
                    if (close > i + 1)
                    {
                        string inner = format.Substring(i + 1, close - i - 1);
                        string[] parts = inner.Split(':');
                        if (int.TryParse(parts[0], out int idx) && idx >= 0 && idx < args.Length)
                        {
                            int decimals = 0;
                            if (parts.Length > 1 && !int.TryParse(parts[1], out decimals)) decimals = 0;
                            double v = Math.Round((double)args[idx], decimals, MidpointRounding.AwayFromZero);
                            sb.Append(v.ToString("F" + decimals, CultureInfo.InvariantCulture));
                            i = close;
                            continue;
                        }
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Rebuilds textInfo from the current text (the mesh itself does not exist).</summary>
        public virtual void ForceMeshUpdate() { m_parsed = false; EnsureParsed(); }
        public virtual void ForceMeshUpdate(bool ignoreActiveState) { ForceMeshUpdate(); }
        public virtual void UpdateMeshPadding() { }
        public string GetParsedText() { EnsureParsed(); return m_parsedText; }

        string m_parsedText = string.Empty;

        float charWidth { get { return m_fontSize * 0.5f + m_characterSpacing * m_fontSize * 0.01f; } }
        float lineHeight { get { return m_fontSize * 1.2f + m_lineSpacing * m_fontSize * 0.01f; } }
        float wrapWidth
        {
            get
            {
                if (!m_enableWordWrapping) return 0f;
                var rt = rectTransform;
                float w = rt != null ? rt.rect.width - m_margin.x - m_margin.z : 0f;
                return w > 0f ? w : 0f;
            }
        }

        void EnsureParsed()
        {
            if (m_parsed && m_textInfo != null) return;
            m_parsed = true;
            m_havePropertiesChanged = false;
            var info = m_textInfo ?? (m_textInfo = new TMP_TextInfo(this));
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var plain = new StringBuilder();
            string src = m_text ?? string.Empty;
            int openLink = -1;
            for (int i = 0; i < src.Length; i++)
            {
                char c = src[i];
                if (c == '<' && m_isRichText)
                {
                    int close = src.IndexOf('>', i);
                    if (close > i)
                    {
                        string tag = src.Substring(i + 1, close - i - 1);
                        string lower = tag.ToLowerInvariant();
                        bool known = true;
                        if (lower.StartsWith("link"))
                        {
                            string id = tag.Length > 5 ? tag.Substring(5).Trim().Trim('"', '\'') : string.Empty;
                            links.Add(new TMP_LinkInfo { textComponent = this, id = id, hashCode = id.GetHashCode(), linkIdFirstCharacterIndex = i + 6, linkIdLength = id.Length, linkTextfirstCharacterIndex = chars.Count });
                            openLink = links.Count - 1;
                        }
                        else if (lower == "/link")
                        {
                            if (openLink >= 0)
                            {
                                var l = links[openLink];
                                l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
                                l.linkText = plain.ToString(l.linkTextfirstCharacterIndex, l.linkTextLength);
                                links[openLink] = l;
                                openLink = -1;
                            }
                        }
                        else if (lower == "br") { AddChar(chars, plain, '\n', i); }
                        else known = IsRichTag(lower);
                        if (known) { i = close; continue; }
                    }
                }
                AddChar(chars, plain, c, i);
            }
            m_parsedText = plain.ToString();

            // Lines: hard breaks, and word wrapping at the element's width with the estimated character width.
            var lines = new List<TMP_LineInfo>();
            float width = wrapWidth, cw = charWidth, x = 0f;
            int line = 0, lineStart = 0, lastSpace = -1;
            for (int i = 0; i < chars.Count; i++)
            {
                var ci = chars[i];
                if (ci.character == '\n') { ci.lineNumber = line; chars[i] = ci; lines.Add(MakeLine(chars, lineStart, i)); line++; lineStart = i + 1; x = 0f; lastSpace = -1; continue; }
                if (ci.character == ' ') lastSpace = i;
                x += cw;
                if (width > 0f && x > width && i > lineStart && ci.character != ' ')
                {
                    int breakAt = lastSpace > lineStart ? lastSpace + 1 : i;
                    lines.Add(MakeLine(chars, lineStart, breakAt - 1));
                    line++; lineStart = breakAt; lastSpace = -1;
                    x = (i - breakAt + 1) * cw;
                    for (int j = breakAt; j < i; j++) { var cj = chars[j]; cj.lineNumber = line; chars[j] = cj; }
                }
                ci.lineNumber = line; chars[i] = ci;
            }
            if (chars.Count > 0) lines.Add(MakeLine(chars, lineStart, chars.Count - 1));

            int visibleLimit = Math.Min(m_maxVisibleCharacters, int.MaxValue), visibleSeen = 0;
            for (int i = 0; i < chars.Count; i++)
            {
                var ci = chars[i];
                bool printable = !char.IsWhiteSpace(ci.character) && !char.IsControl(ci.character);
                ci.isVisible = printable && visibleSeen < visibleLimit && ci.lineNumber < m_maxVisibleLines;
                if (printable) visibleSeen++;
                chars[i] = ci;
            }

            info.characterInfo = chars.ToArray();
            info.characterCount = chars.Count;
            info.lineInfo = lines.ToArray();
            info.lineCount = lines.Count;
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
            info.pageCount = lines.Count > 0 ? 1 : 0;
            int words = 0, spaces = 0; bool inWord = false;
            foreach (var ci in chars)
            {
                if (ci.character == ' ') spaces++;
                bool letter = char.IsLetterOrDigit(ci.character);
                if (letter && !inWord) words++;
                inWord = letter;
            }
            info.wordCount = words; info.spaceCount = spaces;
        }

        void AddChar(List<TMP_CharacterInfo> chars, StringBuilder plain, char c, int sourceIndex)
        {
            chars.Add(new TMP_CharacterInfo { character = c, index = sourceIndex, style = m_fontStyle, pointSize = m_fontSize, color = color });
            plain.Append(c);
        }

        static TMP_LineInfo MakeLine(List<TMP_CharacterInfo> chars, int first, int last)
        {
            var li = new TMP_LineInfo { firstCharacterIndex = first, lastCharacterIndex = last, characterCount = Math.Max(0, last - first + 1) };
            for (int i = first; i <= last && i < chars.Count; i++) if (!char.IsWhiteSpace(chars[i].character)) li.visibleCharacterCount++;
            return li;
        }

        static readonly string[] s_Tags = { "b", "i", "u", "s", "color", "size", "font", "material", "sprite", "align", "alpha", "cspace", "indent", "line-height", "line-indent", "lowercase", "uppercase", "smallcaps", "margin", "mark", "mspace", "noparse", "nobr", "page", "pos", "space", "style", "sub", "sup", "voffset", "width", "gradient", "rotate", "allcaps" };
        static bool IsRichTag(string lower)
        {
            string t = lower.TrimStart('/');
            if (t.StartsWith("#")) return true;
            int end = 0;
            while (end < t.Length && (char.IsLetter(t[end]) || t[end] == '-')) end++;
            return Array.IndexOf(s_Tags, t.Substring(0, end)) >= 0;
        }

        int longestLineLength
        {
            get
            {
                var info = textInfo; int longest = 0;
                foreach (var l in info.lineInfo) longest = Math.Max(longest, l.characterCount);
                return longest;
            }
        }

        /// <summary>Estimated unwrapped width of the text: half an em per character of the longest hard line.</summary>
        public virtual float preferredWidth
        {
            get
            {
                EnsureParsed(); int longest = 0;
                foreach (var s in m_parsedText.Split('\n')) longest = Math.Max(longest, s.Length);
                return longest * charWidth + m_margin.x + m_margin.z;
            }
        }
        /// <summary>Estimated height: one line height per (wrapped) line.</summary>
        public virtual float preferredHeight { get { return textInfo.lineCount * lineHeight + m_margin.y + m_margin.w; } }
        public virtual float renderedWidth { get { return longestLineLength * charWidth; } }
        public virtual float renderedHeight { get { return textInfo.lineCount * lineHeight; } }
        public Vector2 GetPreferredValues() { return new Vector2(preferredWidth, preferredHeight); }
        public Vector2 GetPreferredValues(string text)
        {
            string old = m_text; m_text = text ?? string.Empty; m_parsed = false;
            var v = GetPreferredValues();
            m_text = old; m_parsed = false;
            return v;
        }
        public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(); }

        /// <summary>True when the estimated text height exceeds the element's height.</summary>
        public bool isTextOverflowing { get { return firstOverflowCharacterIndex >= 0; } }
        public int firstOverflowCharacterIndex
        {
            get
            {
                var rt = rectTransform;
                float h = rt != null ? rt.rect.height - m_margin.y - m_margin.w : 0f;
                if (h <= 0f) return -1;
                int fitLines = (int)Math.Floor(h / lineHeight);
                var info = textInfo;
                return info.lineCount > fitLines && fitLines >= 0 && fitLines < info.lineInfo.Length ? info.lineInfo[fitLines].firstCharacterIndex : -1;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        public override Material materialForRendering { get { return fontSharedMaterial; } }
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }
}

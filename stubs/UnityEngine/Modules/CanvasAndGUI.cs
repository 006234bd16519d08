// Stand-in for the Unity engine UI/IMGUI modules: Canvas, CanvasGroup, CanvasRenderer, GUI/GUIStyle/GUIContent/GUISkin, Gizmos, Font and text enums (values kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public int sortingLayerID;
        public Camera worldCamera;
        public bool overrideSorting;
    }

    // Alpha/interactable/blocksRaycasts kept; GetAlpha etc. are on CanvasRenderer.
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public sealed class CanvasRenderer : Component
    {
        float m_alpha = 1f;
        Color m_color = Color.white;
        public void SetAlpha(float alpha) => m_alpha = alpha;
        public Color GetColor() => m_color;
        public void SetColor(Color color) => m_color = color;
    }

    // ---------------- Fonts and text ----------------
    public sealed class Font : Object
    {
        public string[] fontNames = new string[0];
        public int fontSize;
        public Font() { }
        public Font(string name) { this.name = name; }
        /// <summary>
        /// This stub records only the name and size without loading any OS font or glyph data,
        /// unlike Unity.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontNames = new[] { fontname }, fontSize = size };
    }

    // ---------------- IMGUI ----------------
    public class GUIContent
    {
        public string text = "";
        public static GUIContent none => new GUIContent("");
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public int fontSize;
        public bool wordWrap;
        public float fixedWidth, fixedHeight;
        public GUIStyle() { }
        /// <summary>
        /// This stub derives line height as 1.2 times the font size, or 1.2 times 13 = 15.6 when
        /// the size is 0, unlike Unity, which takes it from the font's metrics.
        /// </summary>
        public float lineHeight => (fontSize > 0 ? fontSize : 13) * 1.2f;
        // Size from a fixed-width estimate: 0.6 em per character, one line per text line.
        public Vector2 CalcSize(GUIContent content)
        {
            string t = content?.text ?? "";
            int em = fontSize > 0 ? fontSize : 13;
            int longest = 0, lines = 1, cur = 0;
            foreach (var ch in t) { if (ch == '\n') { lines++; cur = 0; } else { cur++; if (cur > longest) longest = cur; } }
            float w = fixedWidth > 0 ? fixedWidth : longest * em * 0.6f + padding.horizontal;
            float h = fixedHeight > 0 ? fixedHeight : lines * lineHeight + padding.vertical;
            return new Vector2(w, h);
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label = new GUIStyle { name = "label" }, button = new GUIStyle { name = "button" };
    }

    // No drawing: controls return what they were given; buttons are never pressed.
    public class GUI
    {
        static GUISkin s_skin;
        public static GUISkin skin { get => s_skin ??= ScriptableObject.CreateInstance<GUISkin>(); set => s_skin = value; }
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static bool Button(Rect position, string text) => false;
        public static void DrawTexture(Rect position, Texture image) { }
    }

    // Editor-only drawing helpers: kept state, no drawing.
    public sealed class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
    }
}

// Stand-in for UnityEngine.UI (Unity UI package): Graphic, MaskableGraphic, Image, RawImage, Text, Mask, mesh effects, CanvasScaler, GraphicRaycaster.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A UI element that would be drawn: keeps its color, material and raycast flag; nothing is drawn.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default"))); } }

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] RectTransform m_RectTransform;
        [NonSerialized] CanvasRenderer m_CanvasRenderer;
        [NonSerialized] protected bool m_VertsDirty, m_MaterialDirty, m_LayoutDirty;

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>()); } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { m_LayoutDirty = true; }
        /// <summary>
        /// The dirty flags are only set, and no rebuild is scheduled from them, unlike Unity, which
        /// registers the graphic for a canvas rebuild.
        /// </summary>
        public virtual void SetVerticesDirty() { m_VertsDirty = true; }
        public virtual void SetMaterialDirty() { m_MaterialDirty = true; }
        public virtual void SetNativeSize() { }

        /// <summary>Whether a screen point hits this element: inside its rectangle and raycastTarget on.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled || !raycastTarget) return false;
            return GraphicRaycaster.ContainsScreenPoint(rectTransform, sp, eventCamera);
        }

        /// <summary>No animation: the tint reaches its target at once, on the CanvasRenderer as in Unity.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color cur = canvasRenderer.GetColor();
            Color c = useRGB ? new Color(targetColor.r, targetColor.g, targetColor.b, cur.a) : cur;
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
    }

    /// <summary>
    /// This stub's MaskableGraphic has an empty body. Unity's version adds masking members such as
    /// maskable and stencil material handling.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; SetVerticesDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }

        /// <summary>Sizes the element to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            if (overrideSprite == null) return;
            // The sprite's pixel rect is used as is. Unity divides it by the pixels per unit from
            // the sprite and canvas, so a 100-pixel sprite at a ratio of 2 is sized 50 there and
            // 100 here.
            Rect r = overrideSprite.rect;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(r.width, r.height);
            SetAllDirty();
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetMaterialDirty(); } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; SetVerticesDirty(); } }
        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // The size is not rounded here, so a 100-pixel texture with a uvRect width of 0.333
            // gives 33.3. Unity rounds this to whole pixels, giving 33.
            rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }

    /// <summary>Legacy UI text: keeps its text and settings; preferred size is estimated from the text (no font rendering).</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] Font m_Font;
        [TextArea(3, 10)] [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }
        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v) return;
                m_Text = v; SetVerticesDirty(); SetLayoutDirty();
            }
        }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }
    }

    public class Mask : UIBehaviour
    {
        [NonSerialized] Graphic m_Graphic;
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
        public Graphic graphic { get { return m_Graphic ?? (m_Graphic = GetComponent<Graphic>()); } }
        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || GraphicRaycaster.ContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour
    {
        [NonSerialized] Graphic m_Graphic;
        protected Graphic graphic { get { return m_Graphic ?? (m_Graphic = GetComponent<Graphic>()); } }
        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); } }
    }

    [RequireComponent(typeof(Canvas))]
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] float m_MatchWidthOrHeight;

        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
        public float dynamicPixelsPerUnit { get; set; } = 1f;
    }

    /// <summary>Finds the Graphics under a screen point on its canvas, from their rectangles.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas m_Canvas;
        Canvas canvas { get { return m_Canvas ?? (m_Canvas = GetComponent<Canvas>()); } }

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        internal static bool ContainsScreenPoint(RectTransform rt, Vector2 sp, Camera cam)
        {
            if (rt == null) return false;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // Tests the screen-aligned box around the four projected corners. For a rotated
            // element, a point just outside a corner still counts as a hit, while Unity tests the
            // point against the rectangle itself.
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var w in corners)
            {
                Vector3 p = cam != null ? cam.WorldToScreenPoint(w) : w;
                minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
                minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
            }
            return sp.x >= minX && sp.x <= maxX && sp.y >= minY && sp.y <= maxY;
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            var cam = eventCamera;
            var hits = new List<Graphic>();
            foreach (var g in c.GetComponentsInChildren<Graphic>())
            {
                if (g.canvas != c || !g.raycastTarget || !g.isActiveAndEnabled) continue;
                if (!g.Raycast(eventData.position, cam)) continue;
                bool masked = false;
                foreach (var m in g.GetComponentsInParent<Mask>())
                    if (m.MaskEnabled() && !m.IsRaycastLocationValid(eventData.position, cam)) { masked = true; break; }
                if (!masked) hits.Add(g);
            }
            // Later siblings draw on top: deeper in the hierarchy walk means higher depth.
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                var g = hits[i];
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, distance = 0f, index = resultAppendList.Count,
                    depth = i, sortingLayer = c.sortingLayerID, sortingOrder = c.sortingOrder, screenPosition = eventData.position
                });
            }
        }
    }
}

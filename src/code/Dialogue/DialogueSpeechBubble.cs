/*
 * Shows one dialogue line at a time in an on-screen speech bubble, driving an Animator through a
 * three-state cycle and placing the bubble and its tail relative to a source point. ShowLine
 * stores the line and marks the bubble dirty, and the next LateUpdate applies text, art and font
 * and switches to Shown. While shown, the bubble is repositioned each frame and starts hiding once
 * the line's display time has passed. Hide moves to Hiding and leaves the final clear to
 * OnClearHideAnimation; Update forces that clear if it hasn't happened after one second.
 * Positioning converts a world point into canvas-centred coordinates, clamps the bubble inside the
 * canvas and rotates the tail toward the source.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
    /// <summary>
    /// Update and LateUpdate also run in the editor, so the state checks and positioning run
    /// outside play mode too.
    /// </summary>
    [ExecuteInEditMode]
    public class DialogueSpeechBubble : UIBehaviour
    {
        /// <summary>
        /// Seconds of unscaled time the bubble may stay in Hiding before Update clears it without
        /// waiting for the animation.
        /// </summary>
        const float SanityCheckHideTime = 1;

        /// <summary>
        /// Hidden and Shown are resting states; Hiding lasts from Hide until OnClearHideAnimation
        /// runs, and IsShown still reports true during it.
        /// </summary>
        public enum SpeechBubbleState
        {
            Hidden,
            Shown,
            Hiding,
        }

        //----------------
        // Variables
        //----------------

        // setup
        [Header("Setup")]
        [SerializeField] Sprite m_normalBubbleArt;
        [SerializeField] Sprite m_yellBubbleArt;
        [SerializeField] Sprite m_calibrettoBubbleArt;
        [SerializeField] Sprite m_normalTailArt;
        [SerializeField] Sprite m_calibrettoTailArt;
        [SerializeField] Color m_normalTextColor;
        [SerializeField] Color m_calibrettoTextColor;
        [SerializeField] TMP_FontAsset m_normalTextFont;
        [SerializeField] TMP_FontAsset m_yellingTextFont;
        [SerializeField] TMP_FontAsset m_calibrettoTextFont;
        /// <summary>
        /// Optional; without a tail, positioning only clamps the bubble and skips all tail
        /// placement and rotation.
        /// </summary>
        [SerializeField] protected RectTransform m_tail;
        /// <summary>
        /// Per-second blend factor for vertical movement; PositionVisual multiplies it by
        /// deltaTime, so 6 at 60 fps closes 10% of the remaining gap per frame.
        /// </summary>
        [SerializeField] protected float m_lerpSpeed = 6;


        // state
        SpeechBubbleState m_state = SpeechBubbleState.Hidden;
        protected Vector2 m_currentTargetScreenPoint = Vector2.zero;
        protected Vector3 m_currentTargetWorldPoint = Vector3.zero;
        protected Vector2 m_targetPosition = Vector2.zero;
        protected Vector2 m_targetTailLocalPos = Vector2.zero;
        /// <summary>
        /// Tail limits in backing-art local space, recomputed on every positioning pass as half the
        /// backing width minus 35 on each side.
        /// </summary>
        protected float m_tailPosXMin;
        protected float m_tailPosXMax;
        protected DialogueBubbleLine m_line;
        /// <summary>
        /// Set by ShowLine and consumed once in LateUpdate, so text and art change on the frame
        /// after the call rather than inside it.
        /// </summary>
        protected bool m_isDirty = false;
        /// <summary>
        /// Scaled Time.time when the line was applied; with the line's timeToShow it sets when
        /// LateUpdate calls Hide.
        /// </summary>
        protected float m_showTime = 0;
        /// <summary>
        /// When true, the bubble follows the mouse and never hides on its own.
        /// </summary>
        protected bool m_showDebug = false;
        /// <summary>
        /// Makes the first placement after ShowLine snap instead of easing in from the old
        /// position.
        /// </summary>
        protected bool m_immediateUpdate = false;
        /// <summary>
        /// Unscaled time at which Hiding began, compared against SanityCheckHideTime in Update.
        /// </summary>
        protected float m_clearTimeSanityCheckStart;

        //----------------
        //Properties
        //----------------

        protected SpeechBubbleState state { get { return m_state; } set { m_state = value; animator.SetBool("Show", m_state == SpeechBubbleState.Shown); } }
        public DialogueBubbleLine line { get { return m_line; } }
        protected float flipX { get; set; }
        protected float flipY { get; set; }
        /// <summary>
        /// Positioning does nothing while canvasRect or viewportCamera is null.
        /// </summary>
        protected RectTransform canvasRect { get; set; }
        protected Camera viewportCamera { get; set; }
        protected Animator animator { get; set; }
        protected UnityEngine.UI.Image bubbleArt { get; set; }
        protected UnityEngine.UI.Image tailArt { get; set; }
        protected TextMeshProUGUI textField { get; set; }
        protected RectTransform rectTransform { get; set; }
        protected Vector3 originalScale { get; set; }


        //----------------
        //Responders
        //----------------

        protected override void Awake()
        {
            base.Awake();

            animator = GetComponent<Animator>();
            rectTransform = GetComponent<RectTransform>();
            originalScale = rectTransform.localScale;

            // Children are found by name; if BubbleText or BubbleBacking is absent, textField or
            // bubbleArt stays null and UpdateData cannot apply a line.
            GameObject textNameFinder = gameObject.FindChildByName("BubbleText");
            if (textNameFinder != null)
            {
                textField = textNameFinder.GetComponent<TextMeshProUGUI>();
            }

            GameObject bacLckingNameFinder = gameObject.FindChildByName("BubbleBacking");
            if (bacLckingNameFinder != null)
            {
                bubbleArt = bacLckingNameFinder.GetComponent<UnityEngine.UI.Image>();
            }

            if (m_tail != null)
            {
                tailArt = m_tail.GetComponent<UnityEngine.UI.Image>();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            m_line = null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Disabling with a line attached drops straight to Hidden and releases the line
            // through ClearInternal.
            if(m_line != null)
            {
                Clear();
            }
        }

        protected void Update()
        {
            if (state == SpeechBubbleState.Hiding)
            {
                // Fallback for a hide animation that never calls OnClearHideAnimation, so the
                // bubble cannot stay stuck in Hiding.
                if (Slomo.HasTimePassedUnscaled(m_clearTimeSanityCheckStart, SanityCheckHideTime))
                {
                    Debug.Log("WARNING: Speech bubble did not dispatch its animation after " + SanityCheckHideTime + " seconds! Clearing state manually.");

                    OnClearHideAnimation();
                }
            }
        }

        protected virtual void LateUpdate()
        {
            if(m_isDirty)
            {
                UpdateData();
                m_isDirty = false;
            }

            if(state == SpeechBubbleState.Shown)
            {
                PositionVisual();

                if (m_showDebug == false)
                {
                    // Uses scaled time: a line applied at 10 s with timeToShow 3 starts hiding on
                    // the first LateUpdate after 13 s.
                    if (m_line != null && m_showTime + m_line.timeToShow < Time.time)
                    {
                        Hide();
                    }
                }
            }
        }

        //----------------
        //Methods
        //----------------

        public bool IsShown()
        {
            return state != SpeechBubbleState.Hidden;
        }

        /// <summary>
        /// Clears the bubble immediately, without playing the hide animation
        /// </summary>
        public void Clear()
        {
            // Same steps as OnClearHideAnimation; the animator's Show flag goes false through the
            // state setter.
            ClearInternal();
            state = SpeechBubbleState.Hidden;
        }

        /// <summary>
        /// Releases the current line through its own Clear before dropping the reference; leaves
        /// state untouched, so callers set it afterwards.
        /// </summary>
        protected virtual void ClearInternal()
        {
            if (m_line != null)
            {
                m_line.Clear();
                m_line = null;
            }
        }
        
        public virtual void ShowLine(DialogueBubbleLine line)
        {
            // Replaces any current line, even mid-display; if the bubble is still Shown,
            // UpdateData fires the Change trigger instead of a fresh show.
            ClearInternal();

            m_line = line;

            m_immediateUpdate = true;
            m_isDirty = true;
            // Activating the object lets LateUpdate run and apply the pending data.
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Pops the bubble politely, playing the hide animation first
        /// </summary>
        public void Hide()
        {
            // Only a shown bubble starts hiding; calls while Hidden do nothing, and repeated calls
            // while Hiding do not restart the timeout.
            if (state == SpeechBubbleState.Shown)
            {
                state = SpeechBubbleState.Hiding;
                m_clearTimeSanityCheckStart = Time.unscaledTime;
            }
            else if(state == SpeechBubbleState.Hiding && gameObject.activeSelf == false)
            {
                //If the gameobject has been disabled, the animation won't dispatch its messages, get rid manually
                OnClearHideAnimation();
            }
        }

        public void OnClearHideAnimation()
        {
            // Public so the hide animation can end the cycle; it reaches the same result as Clear.
            ClearInternal();
            state = SpeechBubbleState.Hidden;
        }

        protected void SetBubbleArt(DialogueBubbleMode mode)
        {
            // Requires bubbleArt, tailArt and textField to be set; any mode not listed falls back
            // to the Normal look.
            switch (mode)
            {
                case DialogueBubbleMode.Normal:
                default:
                    bubbleArt.sprite = m_normalBubbleArt;
                    tailArt.sprite = m_normalTailArt;
                    textField.color = m_normalTextColor;
                    textField.font = m_normalTextFont;
                    textField.fontStyle = FontStyles.SmallCaps;
                    break;
                // Yelling changes only the backing sprite and font, keeping the normal tail and
                // text colour.
                case DialogueBubbleMode.Yelling:
                    bubbleArt.sprite = m_yellBubbleArt;
                    tailArt.sprite = m_normalTailArt;
                    textField.color = m_normalTextColor;
                    textField.font = m_yellingTextFont;
                    textField.fontStyle = FontStyles.SmallCaps;
                    break;
                case DialogueBubbleMode.Calibretto:
                    bubbleArt.sprite = m_calibrettoBubbleArt;
                    tailArt.sprite = m_calibrettoTailArt;
                    textField.color = m_calibrettoTextColor;
                    textField.font = m_calibrettoTextFont;
                    textField.fontStyle = FontStyles.Normal;
                    break;
            }
        }

        protected virtual void UpdateData()
        {
            // Restarts the display timer each time a line is applied, including a replacement
            // while shown.
            m_showTime = Time.time;

            if (m_line != null)
            {
                textField.text = m_line.lineText;
                SetBubbleArt(m_line.mode);
            }

            // An already shown bubble plays the Change transition; otherwise the state setter
            // turns the animator's Show flag on.
            if (state == SpeechBubbleState.Shown)
            {
                animator.SetTrigger("Change");
            }
            else
            {
                state = SpeechBubbleState.Shown;
            }
        }

        protected void PositionVisual()
        {
            if(m_line != null)
            {
                CalculateTargetPosition();

                if (m_immediateUpdate)
                {
                    // First frame after ShowLine: snap bubble and tail to their targets.
                    rectTransform.anchoredPosition = m_targetPosition;
                    m_immediateUpdate = false;

                    if (m_tail != null)
                    {
                        m_tail.localPosition = m_targetTailLocalPos;
                    }
                }
                else
                {
                    // Only the vertical position eases; x is snapped, so with lerp factor 0.1 a
                    // 100-unit vertical gap shrinks to 90 while x jumps at once.
                    Vector2 lerpedPosition = Vector2.Lerp(rectTransform.anchoredPosition, m_targetPosition, Time.deltaTime * m_lerpSpeed);
                    lerpedPosition.x = m_targetPosition.x;
                    rectTransform.anchoredPosition = lerpedPosition;
                    if (m_tail != null)
                    {
                        m_tail.localPosition = m_targetTailLocalPos;
                    }
                }
            }
        }

        /// <summary>
        /// Expects viewportPoint in canvas units centred on the canvas middle, as produced by the
        /// conversion in CalculateTargetPositionFromWorldPos.
        /// </summary>
        protected void CalculateTargetPosition(Vector2 viewportPoint)
        {            
            // For a 1920x1080 canvas this gives maxX 864 and maxY 378.
            float maxY = canvasRect.rect.height * 0.35f;
            float maxX = canvasRect.rect.width * 0.45f;

            m_targetPosition.Set(0, 0);
            // x is scaled by maxX over width, so a source at x 480 on a 1920-wide canvas puts the
            // bubble at 864 * 480 / 1920 = 216.
            m_targetPosition.x = Mathf.Clamp(maxX * viewportPoint.x / canvasRect.rect.width, -maxX, maxX);
            m_targetPosition.y = Mathf.Clamp(viewportPoint.y, -maxY, maxY);

            if (m_tail != null)
            {
                //Scale the tail to be reasonably close, but off-surface so the script has a chance to avoid the corner
                float tailToEdgeDistance = m_tail.sizeDelta.y * 1f;
                // With a tail, the y range is lowered by the tail height d, so after d is added
                // back at the end the bubble still stays within ±maxY.
                m_targetPosition.x = Mathf.Clamp(maxX / canvasRect.rect.width * viewportPoint.x, -maxX, maxX);
                m_targetPosition.y = Mathf.Clamp(viewportPoint.y, -maxY - tailToEdgeDistance, maxY - tailToEdgeDistance);

                //Calculate limits from transform pivot
                m_tailPosXMin = -bubbleArt.rectTransform.rect.width * 0.5f + 35;
                m_tailPosXMax = bubbleArt.rectTransform.rect.width * 0.5f - 35;

                // Tail anchor: the source x held inside the bubble's span inset by 35, at the
                // height where the bubble will sit.
                Vector2 clampedPoint = viewportPoint;
                clampedPoint.x = Mathf.Clamp(clampedPoint.x, m_targetPosition.x + m_tailPosXMin, m_targetPosition.x + m_tailPosXMax);
                clampedPoint.y = m_targetPosition.y + tailToEdgeDistance;

                // Converts from the parent's space into the backing's local space; y is zeroed so
                // the tail only slides horizontally.
                Vector2 newTailLocalPos = bubbleArt.transform.InverseTransformPoint(rectTransform.parent.TransformPoint(clampedPoint));
                newTailLocalPos.y = 0;
                Vector2 difference = (clampedPoint - viewportPoint);
                // Only reachable when y was clamped near the top; with d 50, dy 30 and dx 0 the
                // offset is sqrt(2500 - 900) = 40, restoring a distance of 50.
                if (Mathf.Abs(difference.magnitude) < tailToEdgeDistance)
                {
                    //Push the bubble sideways so the tail keeps its distance from the source
                    float offset = Mathf.Sqrt(Mathf.Pow(tailToEdgeDistance, 2) - Mathf.Pow(difference.y, 2)) - Mathf.Abs(difference.x);
                    // The push always goes toward the canvas centre, so a bubble on the right
                    // moves left.
                    if (clampedPoint.x > 0)
                    {
                        offset *= -1;
                    }
                    m_targetPosition.x += offset;
                    clampedPoint.x += offset;
                    newTailLocalPos.x += offset;
                }
                // Clamped after the push so the tail never leaves the backing's edges.
                newTailLocalPos.x = Mathf.Clamp(newTailLocalPos.x, m_tailPosXMin, m_tailPosXMax);
                m_targetTailLocalPos = newTailLocalPos;

                //Point the tail at the source of the text
                difference = (clampedPoint - viewportPoint);
                // Converts the direction from source to anchor into degrees, minus 90 so a source
                // straight below gives 0; the rotation is applied at once, unlike the stored
                // position.
                float angle = 180 / Mathf.PI * Mathf.Atan2(difference.y, difference.x) - 90;
                m_tail.rotation = Quaternion.Euler(0, 0, angle);

                // Adds back the tail height removed in the y clamp, so the bubble sits d above the
                // source when unclamped.
                m_targetPosition.y += tailToEdgeDistance;
            }
        }

        /// <summary>
        /// Hook for derived classes to shift the source point before clamping; does nothing here.
        /// </summary>
        protected virtual void AddOffset(ref Vector2 viewportPoint)
        {            
        }

        protected virtual void CalculateTargetPosition()
        {   
            // In debug mode the mouse stands in for the source; otherwise the world origin is
            // used.
            if(m_showDebug && viewportCamera != null && canvasRect != null)
            {
                // Mouse pixels are normalised to 0..1, the same range WorldToViewportPoint
                // returns.
                m_currentTargetScreenPoint = new Vector2((float)Input.mousePosition.x / (float)Screen.width, (float)Input.mousePosition.y / (float)Screen.height);
                Vector2 viewportPoint = new Vector2(m_currentTargetScreenPoint.x * canvasRect.sizeDelta.x - (canvasRect.sizeDelta.x * 0.5f),
                                                    m_currentTargetScreenPoint.y * canvasRect.sizeDelta.y - (canvasRect.sizeDelta.y * 0.5f));

                CalculateTargetPosition(viewportPoint);
            }
            else
            {
                CalculateTargetPositionFromWorldPos(Vector3.zero);
            }
        }

        protected virtual void CalculateTargetPositionFromWorldPos(Vector3 sourceWorldPosition)
        {
            //Need to scale the pixels per unit of World Space relative to canvas size
            if (canvasRect != null && viewportCamera != null)
            {
                m_currentTargetWorldPoint = sourceWorldPosition;
                m_currentTargetScreenPoint = viewportCamera.WorldToViewportPoint(sourceWorldPosition);

                // On a 1920-wide canvas a viewport x of 0.75 becomes 1440 - 960 = 480, measured
                // from the canvas centre.
                Vector2 viewportPoint = new Vector2(m_currentTargetScreenPoint.x * canvasRect.sizeDelta.x - (canvasRect.sizeDelta.x * 0.5f),
                                                    m_currentTargetScreenPoint.y * canvasRect.sizeDelta.y - (canvasRect.sizeDelta.y * 0.5f));
                AddOffset(ref viewportPoint);
                CalculateTargetPosition(viewportPoint);
            }
        }
    }

}

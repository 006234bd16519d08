using BC;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This keeps an icon over a tracked object and clamps it inside an oval or rounded rect within the
/// parent. Unless hideOnScreen is false, the icon shows only while the object is off screen.
/// </summary>
public class ScreenClampedIcon : UnityEngine.EventSystems.UIBehaviour
{
    public enum IconState
    {
        Tracking,
        Hiding,
        Hidden
    }

    public enum ClampType
    {
        Oval,
        RoundedRect
    }

    /// <summary>
    /// This is the delay in unscaled seconds between starting the hide animation and deactivating
    /// the icon.
    /// </summary>
    private const float HideTime = 0.5f;

    [HideInInspector]
    public UnityEngine.Events.UnityEvent onStoppedTracking = new UnityEngine.Events.UnityEvent();

    // Local Fields
    private IconState m_state = IconState.Hidden;
    private ClampType m_clampType = ClampType.RoundedRect;
    /// <summary>
    /// These are the boundary half-extents as fractions of the parent size. For a 1920x1080 parent:
    /// 0.9 * 960 = 864, 0.85 * 540 = 459.
    /// </summary>
    private float m_wPercent = 0.9f;
    private float m_hPercent = 0.85f;
    private float m_roundedRectRadius = 40.0f;
    private GameObject m_anchor;
    private bool m_hiding;
    private float m_hideStartTime;
    private bool m_offscreen;
    private bool m_hideOnScreen = true;

    // Unity GameObjects we need direct access to.
    private Animator animator { get; set; }
    private Image icon { get; set; }
    private Image arrow { get; set; }
    private Camera viewportCamera { get; set; }
    private Rewired.Player playerInput { get; set; }
    private RectTransform cachedTransform { get; set; }
    private RectTransform parentTransform { get; set; }
    // Returns whether the icon is off screen or not
    public bool offscreen { get { return m_offscreen; } }
    // Returns the gameobject being tracked
    public GameObject anchor { get { return m_anchor; } }
    public bool isShowing { get { return m_state == IconState.Tracking && (m_offscreen || !m_hideOnScreen); } }
    public bool isTracking { get { return m_state == IconState.Tracking; } }

    protected override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        GameObject arrowGO = gameObject.FindChildByName("Arrow");
        if (arrowGO != null)
            arrow = arrowGO.GetComponent<Image>();
        GameObject icongo = gameObject.FindChildByName("Icon");
        if (icongo != null)
            icon = icongo.GetComponent<Image>();
        cachedTransform = GetComponent<RectTransform>();
        // Positions are computed from the parent's centre and written to anchoredPosition, so the
        // icon's anchors are expected at the parent centre.
        parentTransform = cachedTransform.parent.GetComponent<RectTransform>();
    }

    protected override void Start()
    {
        base.Start();
        playerInput = Rewired.ReInput.players.GetPlayer(GlobalVars.Instance.currentPlayerId);
    }

    private bool ClampOval(ref Vector2 point)
    {
        // https://math.stackexchange.com/questions/22064/calculating-a-point-that-lies-on-an-ellipse-given-an-angle

        // Find angle from origin
        float angle = Mathf.Atan2(point.y, point.x);
        // The angle is normalised to 0..2π so the quadrant test below can use plain ranges.
        if (angle < 0.0f)
            angle += Mathf.PI * 2; // 0 - 360

        // Create ellipse using percents of screen size
        float a = m_wPercent * parentTransform.rect.width * 0.5f;
        float b = m_hPercent * parentTransform.rect.height * 0.5f;
        float asq = Mathf.Pow(a, 2);
        float bsq = Mathf.Pow(b, 2);

        // Find intersecting point on that ellipse
        float t = Mathf.Tan(angle);
        float tsq = Mathf.Pow(t, 2);
        Vector2 t2 = new Vector2(
            x: (a * b) / Mathf.Sqrt(bsq + (asq * tsq)),
            y: (a * b * t) / Mathf.Sqrt(bsq + (asq * tsq)));

        // Include other two quadrants
        if (Mathf.PI * 0.5f < angle && angle < Mathf.PI * 1.5f)
            t2 *= -1.0f;

        // Set our new point if it is shorter than the current point
        if (t2.magnitude < point.magnitude)
        {
            point.x = t2.x;
            point.y = t2.y;
            return true;
        }
        else
            return false;
    }

    private bool ClampRoundedRect(ref Vector2 point)
    {
        // Create a rect using a percentage of the screen
        float w = m_wPercent * parentTransform.rect.width * 0.5f;
        float h = m_hPercent * parentTransform.rect.height * 0.5f;

        // Form a line from point to origin, create relationship over parametric?
        //  (t2 - 0):(t1 - 0) => (y2 - 0):(y1 - 0) => (t2.y - 0):(t1.y - 0) => (x2 - 0):(x1 - 0)
        // This is implied by the uniform size of a triangle.
        // https://www.quora.com/How-do-you-find-the-intersection-of-a-line-segment-with-a-rectangle-in-2D
        float m = point.y / point.x;

        // Clamp our line to the rect boundaries and project the points onto the line
        float clampedX = Mathf.Clamp(point.x, -w, w);
        float clampedY = clampedX * m;
        // If y overshoots the height, y is clamped instead and x is solved back from the slope.
        if (clampedY < -h || clampedY > h)
        {
            clampedY = Mathf.Clamp(point.y, -h, h);
            clampedX = clampedY / m;
        }

        // Dart test for being inside the rounded rect custom area
        Vector2 clamp = new Vector2(clampedX, clampedY);
        Vector2 projection = Vector2.zero;
        // When both coordinates lie within the radius of a corner, the point is pushed onto that
        // corner's arc. A zero projection marks "not in a corner".
        if (clamp.x >= w - m_roundedRectRadius)
        {
            if (clamp.y >= h - m_roundedRectRadius)
                projection = new Vector2(w - m_roundedRectRadius, h - m_roundedRectRadius);
            else if (clamp.y <= -h + m_roundedRectRadius)
                projection = new Vector2(w - m_roundedRectRadius, -h + m_roundedRectRadius);
        }
        else if (clamp.x <= -w + m_roundedRectRadius)
        {
            if (clamp.y >= h - m_roundedRectRadius)
                projection = new Vector2(-w + m_roundedRectRadius, h - m_roundedRectRadius);
            else if (clamp.y <= -h + m_roundedRectRadius)
                projection = new Vector2(-w + m_roundedRectRadius, -h + m_roundedRectRadius);
        }

        // Clamp to rounded rect corner if the dart test found we're in trouble
        if (projection != Vector2.zero)
        {
            Vector2 diff = clamp - projection;
            float angle = Mathf.Atan2(diff.y, diff.x);
            if (angle < 0.0f)
                angle += Mathf.PI * 2;
            // The point is placed on the arc around the inset corner centre, in the direction of
            // the original point.
            clamp.x = projection.x + m_roundedRectRadius * Mathf.Cos(angle);
            clamp.y = projection.y + m_roundedRectRadius * Mathf.Sin(angle);
        }
        else
        {
            clamp.x = Mathf.Clamp(clamp.x, -w, w);
            clamp.y = Mathf.Clamp(clamp.y, -h, h);
        }

        // Set our new point if it is shorter than the current point
        if (Mathf.Round(clamp.magnitude) < Mathf.Round(point.magnitude))
        {
            point.x = clamp.x;
            point.y = clamp.y;
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// screenRatio replaces the boundary fractions. Update runs at once so the icon is placed in
    /// the same frame.
    /// </summary>
    public void Track(GameObject anchor, ClampType type, Vector2 screenRatio, Camera useCamera, bool hideOnScreen)
    {
        m_anchor = anchor;
        m_clampType = type;
        viewportCamera = useCamera;
        m_wPercent = screenRatio.x;
        m_hPercent = screenRatio.y;
        m_hideOnScreen = hideOnScreen;
        m_state = IconState.Tracking;

        // Start things off!
        gameObject.SetActive(true);
        Update();
    }

    public void StopTracking()
    {
        // This does nothing unless tracking. A visible icon animates out first, while a hidden one
        // finishes at once.
        if (isTracking)
        {
            m_anchor = null;
            viewportCamera = null;
            if (isShowing)
                StartHide();
            else
                FinishHide();
        }
    }

    private void StartHide()
    {
        animator.SetBool("show", false);
        m_state = IconState.Hiding;
        m_hideStartTime = Time.unscaledTime;
    }

    private void FinishHide()
    {
        m_state = IconState.Hidden;
        gameObject.SetActive(false);
        // This fires after the icon is deactivated, once per stop from the Tracking state.
        onStoppedTracking.Invoke();
    }

    private void Update()
    {
        if (m_state == IconState.Hiding)
        {
            // While hiding, tracking updates stop until HideTime of unscaled time has passed.
            if (Slomo.HasTimePassedUnscaled(m_hideStartTime, HideTime))
                FinishHide();
            return;
        }

        // If the camera or anchor is missing, tracking stops.
        if (viewportCamera != null && m_anchor != null)
        {
			// A deactivated anchor ends tracking.
			if(m_anchor.activeSelf == false)
			{
				StopTracking();
				return;
			} 
			
			Debug.DrawLine(BehaviourSingleton<WorldMapPlayer>.Instance.transform.position, m_anchor.transform.position);
			// Get Vector2 pos from the lookat point
			Vector3 viewportPos = viewportCamera.WorldToViewportPoint(m_anchor.transform.position);
			// adjust for if the camera is facing backwards
			bool behind = viewportPos.z < 0.0f;
			// A negative viewport z means the target is behind the camera, and the viewport x and
			// y come out mirrored.
			if(behind)
				viewportPos = new Vector3(x: 1.0f - viewportPos.x, y: 1.0f - viewportPos.y, z: 0.0f);
			// Example: viewport (0.75, 0.5) on a 1920-wide parent gives x = 1440 - 960 = 480.
			Vector2 screenPos = new Vector2(
				x: ((viewportPos.x * parentTransform.rect.width) - (parentTransform.rect.width * 0.5f)),
				y: ((viewportPos.y * parentTransform.rect.height) - (parentTransform.rect.height * 0.5f)));
			// behind the camera it is off screen: push it out, so that the clamp puts it on the nearest edge
			if(behind)
				screenPos = (screenPos.sqrMagnitude > 0.0001f ? screenPos.normalized : Vector2.down) * (parentTransform.rect.width + parentTransform.rect.height);

			// Clamp to the edges of the screen
			switch (m_clampType)
			{
				// The push for targets behind uses a length of width + height, which exceeds any
				// clamp boundary, so those targets always come out offscreen.
				case ClampType.Oval:
					m_offscreen = ClampOval(ref screenPos);
					break;
				case ClampType.RoundedRect:
					m_offscreen = ClampRoundedRect(ref screenPos);
					break;
				default:
					break;
			}
			cachedTransform.anchoredPosition = screenPos;

			animator.SetBool("show", m_offscreen || !m_hideOnScreen);
			// 180° is used only when the icon shows while on screen.
			float arrowFlightPath = 180.0f;
			// The angle is converted to degrees with 0° pointing up. Example: (0, 300) gives 90 -
			// 90 = 0, and (300, 0) gives -90, which wraps to 270.
			if (m_offscreen)
			{
				// https://forum.unity.com/threads/a-simple-follow-camera-with-rotation.189936/
				arrowFlightPath = Mathf.Atan2(screenPos.y, screenPos.x) * (180.0f / Mathf.PI) - 90;
				if (arrowFlightPath < 0.0f)
					arrowFlightPath += 360.0f;
			}
			if(m_offscreen || !m_hideOnScreen)
			{
				// The arrow child rotates if it exists; otherwise the whole icon rotates.
				if (arrow != null)
					arrow.rectTransform.localRotation = Quaternion.Euler(0, 0, arrowFlightPath);
				else
					cachedTransform.localRotation = Quaternion.Euler(0, 0, arrowFlightPath);
			}
        }
        else
            StopTracking(); 
    }
}

/*
 * Keeps a UI element over a world-space target each frame. It converts the target's position to
 * viewport coordinates with the main camera, scales them by the parent rect's size, and turns
 * renderers off while the target is behind the camera.
 */
using UnityEngine;

public class PositionOnScreen : MonoBehaviour {

    [SerializeField]
    Transform m_target;

    Vector3 m_point;    
    bool m_shown = false;

    RectTransform parentTransform { get; set; }
    RectTransform rectTransform { get; set; }

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        parentTransform = transform.parent.GetComponent<RectTransform>();
    }

    void Update()
    {
        if (m_target == null)
        {
            this.gameObject.SetActive(false);
            Debug.LogError("PositionOnScreen: Target is null! At " + gameObject.GetPath());
            return;
        }

        if (Camera.main != null)
        {
            m_point = Camera.main.WorldToViewportPoint(m_target.position); //converts player position to screen position
            // Positive z means the point is in front of the camera, not that it lies inside the
            // view, so off-screen points in front are still positioned.
            if (m_point.z > 0) //if object1 is on screen
            {
                // Example: viewport (0.5, 0.5) in an 800x600 parent gives anchored position (400,
                // 300). That lands at the centre only when the element is anchored at the parent's
                // bottom-left.
                m_point.x *= parentTransform.rect.width;
                m_point.y *= parentTransform.rect.height;
                m_point.z = 0;

                if (!m_shown)
                {
                    gameObject.SetRendererEnabled(true);
                    m_shown = true;
                }

                rectTransform.anchoredPosition = m_point;
            }
            else
            {
                if (m_shown)
                {
                    gameObject.SetRendererEnabled(false);
                    m_shown = false;
                }
            }
        }
    }
}

/*
 * Fades a CanvasGroup according to how far a world target appears from the center of the main
 * camera's view. Each frame the target is projected to viewport space and re-centred. Within
 * m_screenToRadiusProportion it is fully opaque, over the next m_radiusFadeOutProportion it fades
 * linearly to zero, and it is invisible when behind the camera.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class AlphaFromScreenCenter : MonoBehaviour {

    [SerializeField]
    private Transform m_target;
    private Vector3 m_point;
    [SerializeField]
    private float m_screenToRadiusProportion = 0.2f;
    [SerializeField]
    private float m_radiusFadeOutProportion = 0.1f;

    private CanvasGroup canvasGroup { get; set; }
    private float alpha { get; set; }

    void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void Update () {
        // With no target, the object deactivates itself and logs its path, so Update stops running
        // until something re-enables it.
        if (m_target == null) {
            gameObject.SetActive(false);
            Debug.LogError("AlphaFromScreenCenter: Target is null! At " + gameObject.GetPath());
            return;
        }

        // Without a main camera, the alpha is left as it was.
        if (Camera.main != null) {
            m_point = Camera.main.WorldToViewportPoint(m_target.position);

            if (m_point.z > 0) { // point is in front of us
                m_point.z = 0; //drop the Z distance
                m_point.x -= 0.5f; //change 'pivot' to the center
                m_point.y -= 0.5f;

                if (m_point.magnitude < m_screenToRadiusProportion) {
                    alpha = 1;
                } else {
                    // With the defaults 0.2 and 0.1, a distance of 0.25 gives t = 0.5 and alpha
                    // 0.5. Mathf.Lerp clamps t, so any distance of 0.3 or more gives 0.
                    alpha = Mathf.Lerp(1, 0, (m_point.magnitude - m_screenToRadiusProportion) / m_radiusFadeOutProportion);
                }
            } else { // point is behind us
                alpha = 0;
            }

            if (alpha != canvasGroup.alpha) {
                canvasGroup.alpha = alpha;
            }
        }
    }
}

/*
 * Scrolls a RawImage texture horizontally each frame by setting its UV x offset from game time,
 * wrapped into 0–1.
 */
using UnityEngine;
using UnityEngine.UI;

public class OffsetScrollerX : MonoBehaviour
{
    public float scrollSpeed;
    public GameObject scrollObject;
    public bool useUnscaledTime;

    void Update()
    {
        // Unscaled time keeps the texture moving while timeScale is zero, for example while the
        // game is paused.
        float scrollValue = Mathf.Repeat((useUnscaledTime ? Time.unscaledTime : Time.time) * scrollSpeed, 1f);
        scrollObject.GetComponent<RawImage>().uvRect = new Rect(scrollValue, 0, 1, 1);
    }
}

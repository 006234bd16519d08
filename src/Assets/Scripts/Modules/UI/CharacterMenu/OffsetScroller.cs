/*
 * Scrolls a RawImage texture vertically each frame by setting its UV y offset from game time,
 * wrapped into 0–1.
 */
using UnityEngine;
using UnityEngine.UI;

public class OffsetScroller : MonoBehaviour
{
    public float scrollSpeed;
    public GameObject scrollObject;

    void Update ()
    {
        // Mathf.Repeat keeps the offset in [0, 1): for example, a speed of 0.25 at 5 seconds gives
        // 1.25, which wraps to 0.25.
        float scrollValue = Mathf.Repeat(Time.time * scrollSpeed, 1f);
        scrollObject.GetComponent<RawImage>().uvRect = new Rect(0, scrollValue, 1, 1);
    }
}

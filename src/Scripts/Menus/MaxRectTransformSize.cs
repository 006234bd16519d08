/*
 * Each LateUpdate, also in edit mode, sets a negative sizeDelta on an axis when the parent is
 * larger than m_maxW or m_maxH, and zero otherwise. A limit of 0 or less disables the limit on
 * that axis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MaxRectTransformSize : MonoBehaviour
{
	public float m_maxW;
	public float m_maxH;

	private RectTransform rectTransform { get; set; }
	private RectTransform parentRectTransform { get; set; }

	private bool m_constrainedW;
	private bool m_constrainedH;

	[HideInInspector]
	public bool m_reset;

	void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		parentRectTransform = rectTransform.parent.GetComponent<RectTransform>();
	}

	void LateUpdate () 
	{
		Vector2 delta = rectTransform.sizeDelta;

		// A reset zeroes both offsets and skips sizing for that frame.
		if( m_reset )
		{
			rectTransform.offsetMin = new Vector2(0,0);
			rectTransform.offsetMax = new Vector2(0,0);
			m_reset = false;
			return;
		}

		if( m_maxW <= 0 || parentRectTransform.rect.width <= m_maxW ) {
			delta.x = 0.0f;
		} else {
			// For example, a parent 1000 wide with m_maxW 800 gives delta.x = (800 - 1000) * 2 =
			// -400.
			delta.x = (m_maxW - parentRectTransform.rect.width) * 2.0f;
		}

		if( m_maxH <= 0 || parentRectTransform.rect.height <= m_maxH ) {
			delta.y = 0.0f;
		} else {
			delta.y = (m_maxH - parentRectTransform.rect.height) * 2.0f;
		}

		rectTransform.sizeDelta = delta;
	}
}

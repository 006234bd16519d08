/*
 * Shrinks a RectTransform inside its parent to a title-safe area, either by scaling it uniformly
 * or by insetting its edges. LateUpdate takes the scale from GlobalVars while playing and from
 * m_debugScale in the editor. It marks the layout dirty when that scale, the chosen mode or the
 * parent's size changes, and only then calls UpdateSize, which records the values it applied for
 * the next comparison.
 */
using BC;
using UnityEngine;
using Corale.Colore.Annotations;

[ExecuteInEditMode]
public class AirshipTitleSafe : MonoBehaviour
{
	RectTransform rectTransform { get; set; }
	RectTransform parentRectTransform { get; set; }
	Vector2 parentSize { get; set; }
	float scaleFactor { get; set; }
	bool m_isDirty = true;
	ScaleType viewedScaleType { get; set; }

	enum ScaleType
	{
		Resize,
		Scale
	}

	[ SerializeField ] ScaleType m_scaleType;

	/// <summary>
	/// Preview scale, used only when the application is not playing.
	/// </summary>
	[ Range( 0.85f, 1.0f ) ] public float m_debugScale = 1.0f;

	void Awake()
	{
		this.rectTransform = this.GetComponent<RectTransform>();
		// The object needs a parent with a RectTransform, because the insets and the size check
		// are computed from the parent's rect.
		this.parentRectTransform = this.transform.parent.GetComponent<RectTransform>();
		this.parentSize = Vector2.zero;
	}



	void LateUpdate()
	{
		if ( Application.isPlaying )
		{
			if ( this.scaleFactor != Singleton<GlobalVars>.Instance.titleSafeScale )
			{
				this.scaleFactor = Singleton<GlobalVars>.Instance.titleSafeScale;
				m_isDirty = true;
			}
		}
		else
		{
			if ( this.scaleFactor != m_debugScale )
			{
				this.scaleFactor = m_debugScale;
				m_isDirty = true;
			}
		}

		if ( this.viewedScaleType != m_scaleType )
		{
			m_isDirty = true;
		}

		if ( this.parentSize.x != parentRectTransform.rect.width || this.parentSize.y != parentRectTransform.rect.height )
		{
			m_isDirty = true;
		}

		if ( m_isDirty )
		{
			this.UpdateSize();
			m_isDirty = false;
		}
	}

	void UpdateSize()
	{
		this.parentSize = new Vector2( parentRectTransform.rect.width, parentRectTransform.rect.height );
		this.viewedScaleType = m_scaleType;

		switch ( this.viewedScaleType )
		{
			case ScaleType.Scale:
				this.rectTransform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
				rectTransform.anchorMin = new Vector2(0, 0);
				rectTransform.anchorMax = new Vector2(1, 1);
				rectTransform.pivot = new Vector2(0.5f, 0.5f);
				break;

			case ScaleType.Resize:
				// Each side loses half of the removed share. A parent width of 1920 at scale 0.9
				// gives an inset of 1920 × 0.1 × 0.5 = 96 and a size of -192.
				float leftRightInset = parentRectTransform.rect.width * (1.0f - scaleFactor) * 0.5f;
				float topBotInset = parentRectTransform.rect.height * (1.0f - scaleFactor) * 0.5f;

				this.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, leftRightInset, -leftRightInset * 2);
				this.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, topBotInset, -topBotInset * 2);
				rectTransform.anchorMin = new Vector2(0, 0);
				rectTransform.anchorMax = new Vector2(1, 1);
				rectTransform.pivot = new Vector2(0.5f, 0.5f);
				break;
		}
	}
}

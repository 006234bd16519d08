/*
 * Shows one selectable menu tab and forwards pointer clicks from its Clickable component through
 * onClick. Setting selected or blinkFrame switches the Active, Inactive and BlinkFrame children on
 * or off. The children are found in Start, so setting either property earlier only stores the
 * value, and Start then applies it. The null checks in UpdateVisual let the setters run safely
 * before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CombatMenuChoice : MonoBehaviour
{
	[HideInInspector]
	public UnityEvent onClick;
	[HideInInspector]
	public int index;

	private GameObject mActive;
	private GameObject mInactive;
	private GameObject m_blinkFrameGO;
	private bool mSelected;
	private bool m_blinkFrame;
	public bool selected
	{
		get
		{
			return mSelected;
		}
		set
		{
			mSelected = value;
			UpdateVisual();
		}
	}
	public bool blinkFrame
	{
		get
		{
			return m_blinkFrame;
		}
		set
		{
			m_blinkFrame = value;
			UpdateVisual();
		}
	}

	void Start()
	{
		var clickable = gameObject.GetComponent<Clickable>();
		clickable.onPointerClick.AddListener(delegate { onClick.Invoke(); });

		mActive = MyExtensionMethods.FindChildByName(gameObject, "Active", true);
		mInactive = MyExtensionMethods.FindChildByName(gameObject, "Inactive", true);
		m_blinkFrameGO = MyExtensionMethods.FindChildByName(gameObject, "BlinkFrame", true);
		UpdateVisual();
	}

	private void UpdateVisual()
	{
		if (mInactive != null)
		{
			mInactive.SetActive(!mSelected);
		}
		if (mActive != null)
		{
			mActive.SetActive(mSelected);
		}
		if (m_blinkFrameGO != null)
		{
			m_blinkFrameGO.SetActive(m_blinkFrame);
		}
	}
}

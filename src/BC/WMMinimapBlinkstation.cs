/*
 * Minimap marker for a named world-map node that shows its Active or Inactive child depending on
 * whether the node's blink station is active. It shows an OnNode marker only when the player is on
 * the node and the marker is not focused; its region calls Refresh on it.
 */
using UnityEngine;

namespace BC
{
	
public class WMMinimapBlinkstation : MonoBehaviour
{
	[SerializeField]
	protected string m_nodeName;

	bool m_initialized;


	public string nodeName
	{
		get { return m_nodeName; }
	}
	

	protected GameObject activeObj { get; set; }
	protected GameObject inactiveObj { get; set; }
	protected GameObject onNodeObj { get; set; }
	protected Animator focusAnimator { get; set; }

	protected bool isOnNode { get; set; }
	protected bool isFocused { get; set; }
	
	void Awake()
	{
		activeObj = gameObject.FindChildByName( "Active", true );
		inactiveObj = gameObject.FindChildByName( "Inactive", true );
		onNodeObj = gameObject.FindChildByName( "OnNode", true );
		focusAnimator = activeObj.GetComponent<Animator>();

		m_initialized = true;
		Refresh();
	}

	void OnDisable()
	{
		SetFocused(false);
		SetOnNode(false);
	}

	public void Refresh()
	{
		// Calls made before Awake has cached the children do nothing.
		if (!m_initialized) return;

		if (WorldMap.current != null)
		{
			var node = WorldMap.current.GetMapNodeByName(m_nodeName);
			var active = node.isBlinkStationActive;
			activeObj.SetActive(active);
			inactiveObj.SetActive(!active);
		}
	}

	public void SetFocused(bool focused)
	{
		isFocused = focused;
		
		// The focus animator sits on the Active child, so it is only driven while that child is in
		// the hierarchy.
		if (activeObj.activeInHierarchy)
		{
			focusAnimator.SetBool("Focus", focused);
		}
		
		// Reapplies the stored on-node flag so the marker hides while focused and comes back when
		// unfocused.
		SetOnNode(isOnNode);
	}
	
	public void SetOnNode(bool onNode)
	{
		isOnNode = onNode;
		onNodeObj.SetActive(isOnNode && !isFocused);
	}
}
}

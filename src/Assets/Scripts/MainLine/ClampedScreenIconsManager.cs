using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Pools tracking icons: an icon is created only when the queue is empty, is never destroyed, and
/// rejoins the queue when it reports that it stopped tracking.
/// </summary>
public class ClampedScreenIconsManager<T> : UIBehaviourSingleton<T> where T : UnityEngine.EventSystems.UIBehaviour {
	#region Constants/ Member Vars

	// Need Cameras for 3D space icons. Potentially for 2D (or UISpace) space icons while dragging content into a world
	// scrollrect if we invoke drag over using some unserialized method in scrollrects
	[SerializeField] protected ScreenClampedIcon m_genericIconTemplate;
	[SerializeField] protected Vector2 m_defaultScreenPercentages = new Vector2(0.9f, 0.85f);

	protected virtual Camera viewportCamera { get; } 
	protected Queue<ScreenClampedIcon> unallocatedIconsQueue { get; set; }
	protected List<ScreenClampedIcon> allIcons { get; set; }

	#endregion // Const/ MemberVars

	protected override void Awake()
	{
		base.Awake();

		m_genericIconTemplate.gameObject.SetActive(false);
		allIcons = new List<ScreenClampedIcon>();
		unallocatedIconsQueue = new Queue<ScreenClampedIcon>();
	}


	public bool IsTracking(GameObject obj) {
		foreach (var icon in allIcons) {
			if (icon.anchor == obj) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Instantiate, configure, and return a tracking icon bound to a 3D/World space object. 
	/// </summary>
	public ScreenClampedIcon TrackObject(GameObject obj, bool hideWhenOnScreen)
	{
		// Each object gets at most one icon; a second request returns null, not the existing icon.
		if (IsTracking(obj)) return null;

		if (unallocatedIconsQueue.Count == 0) {
			var newIcon = Instantiate<ScreenClampedIcon>(m_genericIconTemplate, this.transform, false);
			// The closure captures this specific icon, so it re-enqueues itself.
			newIcon.onStoppedTracking.AddListener(() => OnStoppedTracking(newIcon));

			newIcon.gameObject.SetActive(false);
			unallocatedIconsQueue.Enqueue(newIcon);
			allIcons.Add(newIcon);
		}

		var icon = unallocatedIconsQueue.Dequeue();
		icon.Track(obj, ScreenClampedIcon.ClampType.RoundedRect, m_defaultScreenPercentages, viewportCamera, hideWhenOnScreen);
		return icon;
	}

	/// <summary>
	/// Request an icon stop tracking the indicated object. Currently tracked object is stored within the 
	/// icon object. 
	/// </summary>
	public void StopTrackingObject(GameObject obj)
	{
		if (obj != null) {
			foreach (var icon in allIcons) {
				// Every icon anchored to obj is stopped, not just the first.
				if (icon.anchor == obj) {
					icon.StopTracking();
				}
			}
		}
	}

	#region Event Handling
	private void OnStoppedTracking(ScreenClampedIcon child)
	{
		unallocatedIconsQueue.Enqueue(child);
	}
	#endregion 
}

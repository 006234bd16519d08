/*
 * Keeps one entry per tracked target in m_trackedObjects, each with its own copy of a hidden
 * template icon. TrackObject adds an entry, or updates the existing one, and places its icon at
 * once. LateUpdate then drops entries whose target was destroyed and places the rest each frame.
 * StopTrackingObject and OnDestroy destroy the icon copies they remove.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC {

/// <summary>
/// Screen-space icons over world map objects (e.g. the nodes that hold an objective with a persistent icon).
/// Each tracked object gets a copy of the child "ScreenIcon" that follows the object's position on screen every
/// frame; with clampToScreenEdges the icon stays on the nearest screen edge while its object is off screen,
/// otherwise it hides then.
/// </summary>
public class WorldMapScreenIconsManager : UIBehaviourSingleton<WorldMapScreenIconsManager>
{
	private class TrackedObject
	{
		public GameObject target;
		public bool clampToScreenEdges;
		public GameObject icon;
	}

	[SerializeField]
	private GameObject m_iconTemplate = null;

	[SerializeField]
	private float m_screenEdgeMargin = 32.0f;

	/// <summary>
	/// Entries are unique per target because TrackObject looks one up first; icon stays null when
	/// no template was found.
	/// </summary>
	private List<TrackedObject> m_trackedObjects = new List<TrackedObject>();

	protected override void Awake()
	{
		base.Awake();

		RegisterSingletonInstance(this);

		if (m_iconTemplate == null)
		{
			m_iconTemplate = gameObject.FindChildByName("ScreenIcon", true);
		}
		if (m_iconTemplate != null)
		{
			// Hidden so that only the copies are ever seen.
			m_iconTemplate.SetActive(false);
		}
	}

	protected override void OnDestroy()
	{
		foreach (TrackedObject tracked in m_trackedObjects)
		{
			if (tracked.icon != null)
			{
				Destroy(tracked.icon);
			}
		}
		m_trackedObjects.Clear();

		DeregisterSingletonInstance(this);

		base.OnDestroy();
	}

	public void TrackObject(GameObject target, bool clampToScreenEdges)
	{
		if (target == null)
		{
			return;
		}

		TrackedObject tracked = m_trackedObjects.Find(t => t.target == target);
		if (tracked == null)
		{
			tracked = new TrackedObject();
			tracked.target = target;
			if (m_iconTemplate != null)
			{
				// Copies sit beside the template under the same parent, keeping its local layout.
				tracked.icon = Instantiate(m_iconTemplate, m_iconTemplate.transform.parent, false);
				tracked.icon.name = string.Format("ScreenIcon_{0}", target.name);
			}
			m_trackedObjects.Add(tracked);
		}
		tracked.clampToScreenEdges = clampToScreenEdges;

		// Places the icon now rather than waiting for the next LateUpdate.
		UpdateIcon(tracked, Camera.main);
	}

	public void StopTrackingObject(GameObject target)
	{
		TrackedObject tracked = m_trackedObjects.Find(t => t.target == target);
		if (tracked != null)
		{
			if (tracked.icon != null)
			{
				Destroy(tracked.icon);
			}
			m_trackedObjects.Remove(tracked);
		}
	}

	private void LateUpdate()
	{
		Camera camera = Camera.main;

		// Walks backwards so RemoveAt does not skip the next entry.
		for (int i = m_trackedObjects.Count - 1; i >= 0; i--)
		{
			TrackedObject tracked = m_trackedObjects[i];
			// Also true for a target that Unity has destroyed, which compares equal to null.
			if (tracked.target == null)
			{
				if (tracked.icon != null)
				{
					Destroy(tracked.icon);
				}
				m_trackedObjects.RemoveAt(i);
				continue;
			}

			UpdateIcon(tracked, camera);
		}
	}

	private void UpdateIcon(TrackedObject tracked, Camera camera)
	{
		if (tracked.icon == null)
		{
			return;
		}

		if (camera == null || !tracked.target.activeInHierarchy)
		{
			tracked.icon.SetActive(false);
			return;
		}

		Vector3 screenPos = camera.WorldToScreenPoint(tracked.target.transform.position);

		// behind the camera the projection is mirrored
		bool behind = screenPos.z < 0.0f;
		if (behind)
		{
			// For example, on a 1920x1080 screen x = 300 becomes 1620.
			screenPos.x = Screen.width - screenPos.x;
			screenPos.y = Screen.height - screenPos.y;
		}

		bool onScreen = !behind &&
			screenPos.x >= 0.0f && screenPos.x <= Screen.width &&
			screenPos.y >= 0.0f && screenPos.y <= Screen.height;

		if (!onScreen && tracked.clampToScreenEdges)
		{
			if (behind)
			{
				// push the point out from the screen centre onto the nearest edge
				Vector2 center = new Vector2(Screen.width, Screen.height) * 0.5f;
				Vector2 dir = new Vector2(screenPos.x, screenPos.y) - center;
				// A zero direction could not be scaled, so it is pushed towards the bottom edge
				// instead.
				if (dir.sqrMagnitude < 0.0001f)
				{
					dir = Vector2.down;
				}
				// The smaller scale reaches an edge first: with centre (960, 540), margin 32 and
				// dir (400, 100), scaleX = 2.32 and scaleY = 5.08, giving (1888, 772).
				float scaleX = dir.x != 0.0f ? (center.x - m_screenEdgeMargin) / Mathf.Abs(dir.x) : float.MaxValue;
				float scaleY = dir.y != 0.0f ? (center.y - m_screenEdgeMargin) / Mathf.Abs(dir.y) : float.MaxValue;
				float scale = Mathf.Min(scaleX, scaleY);
				screenPos.x = center.x + dir.x * scale;
				screenPos.y = center.y + dir.y * scale;
			}
			// Points in front but off screen only get each axis clamped to the margin.
			screenPos.x = Mathf.Clamp(screenPos.x, m_screenEdgeMargin, Screen.width - m_screenEdgeMargin);
			screenPos.y = Mathf.Clamp(screenPos.y, m_screenEdgeMargin, Screen.height - m_screenEdgeMargin);
		}

		// Without clamping, an off-screen icon is hidden but still moved.
		tracked.icon.SetActive(onScreen || tracked.clampToScreenEdges);
		tracked.icon.transform.position = new Vector3(screenPos.x, screenPos.y, 0.0f);
	}
}

}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
	
public class WMMinimapRegion : MonoBehaviour
{
	// The set of ids this represents - if any one of them is visited, this is shown
	[HideInInspector]
	public string[] m_regionIds = new string[0];
	
	public bool isVisited { get; private set; }

	public List<WMMinimapBlinkstation> blinkstations { get; private set; }

	protected Image hiddenImg { get; set; }
	protected GameObject shownObj { get; set; }
	protected GameObject visitingObj { get; set; }
	
	void Awake()
	{
		hiddenImg = GetComponent<Image>();
		shownObj = gameObject.FindChildByName("Shown", true);
		visitingObj = gameObject.FindChildByName("Visiting", true);

		blinkstations = new List<WMMinimapBlinkstation>();
		// Inactive children are included, so stations under currently hidden objects are still
		// collected.
		blinkstations.AddRange(GetComponentsInChildren<WMMinimapBlinkstation>(true));
	}
	
	void OnEnable()
	{
		// Whenever we are enabled, we may have pooled this object,
		// so refresh its state
		Refresh();
	}
	
	public void Refresh()
	{
		if( WorldMap.current != null )
		{
			isVisited = false;
			var isVisiting = false;
			// Any visited id shows the region. An empty id list leaves it hidden and not visiting.
			foreach (var id in m_regionIds)
			{
				if( WorldMap.current.IsRegionVisited(id) )
				{
					isVisited = true;
				}
				
				// The player's currentRegion must be non-null whenever any id is checked.
				if (BehaviourSingleton<WorldMapPlayer>.Instance.currentRegion.id == id)
				{
					isVisiting = true;
				}
				
				// Early out after we finish
				if (isVisiting && isVisited)
					break;
			}
			
			shownObj.SetActive(isVisited);
			visitingObj.SetActive(isVisiting);
			hiddenImg.enabled = !isVisited;
			
			// If we just set the visited flag, we should probably refresh our children as well.
			if (isVisited)
			{
				foreach (var blinkstation in blinkstations)
				{
					blinkstation.Refresh();
				}
			}
		}
	}
}
}

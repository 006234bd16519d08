using UnityEngine;
using System.Collections.Generic;

namespace BC
{
/// <summary>
/// A class that manages calling out particular UI elements by modifying their canvas sorting order.
/// 
/// The "shown" state of this manager is directly related to whether any objects are being called out,
/// and it is treated like a state machine in which it's either showing, hiding or hidden.
/// </summary>
public class VisualFocusManager : UIBehaviourSingleton<VisualFocusManager>
{
	const float HideFocusTime = 0.5f;

	enum FocusManagerState { Hidden, Hiding, Shown }

	private FocusManagerState m_state;
	private float m_startHideTime;
	
	private FocusManagerState state
	{
		get { return m_state; }
		set
		{
			// Acts only on a real change, so repeated ClearFocus calls do not restart the hide
			// timer and repeated BringItemIntoFocus calls do not retrigger the animator.
			if (m_state != value)
			{
				m_state = value;
				
				// The object stays active through Hiding so Update can finish the hide timer;
				// reaching Hidden deactivates it and stops Update.
				gameObject.SetActive(IsShown());
				
				animator.SetBool("shown", m_state == FocusManagerState.Shown);
				
				switch (m_state)
				{
					case FocusManagerState.Shown:
						break;
					
					case FocusManagerState.Hiding:
						// Unscaled time, so the hide still completes while game time is slowed or
						// stopped.
						m_startHideTime = UnityEngine.Time.unscaledTime;
						break;
					
					case FocusManagerState.Hidden:
						break;
				}
			}
		}
	}
	
	private Animator animator { get; set; }
	
	private Canvas canvas { get; set; }

	private Dictionary<Canvas, int> previousCanvasDepths { get; set; }

	private Dictionary<Canvas, bool> previousOverrideSorting = new Dictionary<Canvas, bool>();

	protected override void Awake()
	{
		base.Awake();
		
		RegisterSingletonInstance(this);
		
		animator = GetComponent<Animator>();
		canvas = GetComponent<Canvas>();
		
		previousCanvasDepths = new Dictionary<Canvas, int>();
		
		var instance = VisualFocusManager.Instance; // Called to activate singleton
	}

	/// <summary>
	/// m_state starts as Hidden, the enum's first value, so the setter never deactivates the object
	/// at start; Start does it by hand.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		// Start hidden until this is needed
		gameObject.SetActive(false);
	}
	
	protected override void OnDestroy()
	{
		DeregisterSingletonInstance(this);
		
		base.OnDestroy();
	}
	
	void Update()
	{
		if (state == FocusManagerState.Hiding)
		{
			if (Slomo.HasTimePassedUnscaled(m_startHideTime, HideFocusTime))
			{
				state = FocusManagerState.Hidden;
			}
		}
	}

	public bool IsShown()
	{
		return state != FocusManagerState.Hidden;
	}
	
	/// <summary>
	/// Canvases this manager added have no previousOverrideSorting entry and are destroyed;
	/// pre-existing ones get their sorting order and override back. Keys whose objects were
	/// destroyed meanwhile compare equal to null and are skipped.
	/// </summary>
	private void ClearFocusedItemsInternal()
	{
		foreach (var canvasDepth in previousCanvasDepths)
		{
			if (canvasDepth.Key != null)
			{
				bool previousOverride;
				if (!previousOverrideSorting.TryGetValue(canvasDepth.Key, out previousOverride))
				{
					// Destroy the canvas component that was added
					Destroy(canvasDepth.Key);
				}
				else
				{
					// Reset the sorting order and override to the previous values
					canvasDepth.Key.sortingOrder = canvasDepth.Value;
					canvasDepth.Key.overrideSorting = previousOverride;
				}
			}
		}

		previousCanvasDepths.Clear();
		previousOverrideSorting.Clear();
	}
	
	public void ClearFocus()
	{
		// Called while Hidden this still moves to Hiding, so the object is active again for
		// HideFocusTime before it hides.
		state = FocusManagerState.Hiding;
		ClearFocusedItemsInternal();
	}

	public void BringItemIntoFocus(GameObject obj)
	{
		var objCanvas = obj.GetComponent<Canvas>();
		if (objCanvas == null)
		{
			// New canvas component was added, add it to the list to destroy when done.
			objCanvas = obj.AddComponent<Canvas>();
			// The -1 is never restored: an entry with no saved override means destroy.
			previousCanvasDepths.Add(objCanvas, -1);
		}
		else if (!previousCanvasDepths.ContainsKey(objCanvas))
		{
			// Existing canvas component, save and restore its value when we're done.
			previousCanvasDepths.Add(objCanvas, objCanvas.sortingOrder);
			// The ContainsKey test above keeps the values saved the first time, so focusing an
			// object twice never stores its raised order.
			previousOverrideSorting.Add(objCanvas, objCanvas.overrideSorting);
		}
		
		objCanvas.overrideSorting = true;
		// Puts the item at least one above this manager's canvas: with the manager at 10, an item
		// at 3 becomes 11 and one at 20 stays 20.
		objCanvas.sortingOrder = Mathf.Max(objCanvas.sortingOrder, canvas.sortingOrder + 1);

		state = FocusManagerState.Shown;
	}

	public void BringItemsIntoFocus(List<GameObject> uiObjects)
	{
		foreach (var obj in uiObjects)
			BringItemIntoFocus(obj);
	}
	
	public void BringItemsIntoFocus(GameObject[] uiObjects)
	{
		foreach (var obj in uiObjects)
			BringItemIntoFocus(obj);
	}
}
}

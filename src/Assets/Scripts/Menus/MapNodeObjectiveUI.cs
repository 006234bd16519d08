/*
 * A three-state panel: Show(true) goes straight to Shown, Show(false) from Shown moves to Hiding,
 * and Update turns Hiding into Hidden once HideTime unscaled seconds have passed. The state setter
 * keeps the object active in Shown and Hiding and sets the animator's "show" bool, so the hide
 * animation plays during Hiding.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class MapNodeObjectiveUI : UIBehaviour
{
	private enum ObjectiveUIState
	{
		Hidden,
		Hiding,
		Shown
	}

	private const float HideTime = 1.0f;

	private ObjectiveUIState m_state;
	private float m_hidingTime;

	private ObjectiveUIState state
	{
		get
		{
			return m_state;
		}

		set
		{
			m_state = value;
			// Only Hidden deactivates the object.
			gameObject.SetActive(state != ObjectiveUIState.Hidden);
			if (gameObject.activeInHierarchy)
			{
				animator.SetBool("show", state == ObjectiveUIState.Shown);
			}
		}
	}

	private Animator animator { get; set; }

	protected override void Awake()
	{
		base.Awake();
		animator = GetComponent<Animator>();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Reassigning the state after enabling sends the current "show" bool to the animator
		// again.
		state = state;
	}

	public void Show(bool show)
	{
		// Show(true) during Hiding cancels the hide. Show(false) while Hidden or Hiding does
		// nothing.
		if (show && m_state != ObjectiveUIState.Shown)
		{
			state = ObjectiveUIState.Shown;
		}
		else if (!show && m_state == ObjectiveUIState.Shown)
		{
			state = ObjectiveUIState.Hiding;
			// Unscaled time lets the hide finish at the same pace whatever the time scale is.
			m_hidingTime = Time.unscaledTime;
		}
	}

	private void FinishHide()
	{
		state = ObjectiveUIState.Hidden;
	}

	private void Update()
	{
		switch (m_state)
		{
		case ObjectiveUIState.Hidden:
			break;
		case ObjectiveUIState.Hiding:
			if (Slomo.HasTimePassedUnscaled(m_hidingTime, HideTime))
			{
				FinishHide();
			}
			break;
		case ObjectiveUIState.Shown:
			break;
		default:
			break;
		}
	}
}

/*
 * Keeps a row of menu tabs in step with the selected fighter and with player input. Start collects
 * children named CombatMenuTab1, CombatMenuTab2 and so on until a number is missing, numbers them
 * from 0 and wires up their clicks. Every change of choice goes through SetChoice. SetChoice marks
 * exactly one tab as selected, or none, and raises onSelectionChanged only when the selected tab
 * object changes. Clicks count only while a fighter is selected, but the left and right toggle
 * actions always change the choice and wrap around at either end.
 */
using UnityEngine.Events;
using Rewired;

using System.Collections.Generic;

public class CombatMenuUI : UnityEngine.MonoBehaviour
{
	private CombatMenuChoice m_menuChoice;

	private List<CombatMenuChoice> mMenuChoices = new List<CombatMenuChoice>();

	[UnityEngine.HideInInspector]
	public UnityEvent onSelectionChanged;
	private bool mCanInteract;

	public CombatMenuChoice selected
	{
		get { return m_menuChoice; }
	}

	private Player playerInput { get; set; }
	private int selectedIndex { get; set; }

	void Start()
	{
		playerInput = ReInput.players.GetPlayer(Singleton<BC.GlobalVars>.Instance.currentPlayerId);

		UIBehaviourSingleton<CombatUI>.Instance.onSelectedFighterChanged.AddListener(delegate { OnSelectedFighterChanged(); });
		mCanInteract = false;

		int counter = 0;

		while (true)
		{
			var temp = MyExtensionMethods.FindChildByName(gameObject, "CombatMenuTab" + (counter + 1).ToString(), true);

			if (temp == null)
			{
				break;
			}

			var choice = temp.GetComponent<CombatMenuChoice>();
			choice.index = counter;
			choice.onClick.AddListener(delegate { OnChoiceClicked(choice); });
			choice.selected = false;
			mMenuChoices.Add(choice);
			counter++;
		}


		selectedIndex = 0;
		// At least one CombatMenuTab1 child must exist; otherwise this index is out of range.
		m_menuChoice = mMenuChoices[selectedIndex];
	}

	private void OnSelectedFighterChanged()
	{
		CombatFighter fighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();
		if (fighter == null)
		{
			// An index of -1 deselects every tab and clears the choice, while selectedIndex keeps
			// its old value.
			SetChoice(-1);
			mCanInteract = false;
		}
		else
		{
			SetChoice(0);
			mCanInteract = true;
		}
	}

	public void SetChoice(int index)
	{
		CombatMenuChoice oldChoice = m_menuChoice;

		foreach (CombatMenuChoice choice in mMenuChoices)
		{
			// A negative index matches no tab, so every tab ends up deselected.
			choice.selected = choice.index == index;
		}

		if (index >= 0)
		{
			selectedIndex = index;
			m_menuChoice = mMenuChoices[index];
		}
		else
		{
			m_menuChoice = null;
		}

		if (m_menuChoice != oldChoice)
		{
			onSelectionChanged.Invoke();
		}
	}

	private void OnChoiceClicked(CombatMenuChoice c)
	{
		if (mCanInteract)
		{
			SetChoice(c.index);
		}
	}

	private void Update()
	{
		if (playerInput.GetButtonUp(RewiredConsts.Action.Toggle_Menu_Right))
		{
			AkSoundEngine.PostEvent("button_sub", gameObject);
			// Wraps around: with 3 tabs, pressing right at index 2 gives 3, which becomes 0.
			int newIndex = selectedIndex + 1;
			if (newIndex >= mMenuChoices.Count)
			{
				newIndex = 0;
			}
			SetChoice(newIndex);

		}
		else if (playerInput.GetButtonUp(RewiredConsts.Action.Toggle_Menu_Left))
		{
			AkSoundEngine.PostEvent("button_sub", gameObject);
			int newIndex = selectedIndex - 1;
			if (newIndex < 0)
			{
				newIndex = mMenuChoices.Count - 1;
			}
			SetChoice(newIndex);
		}

		//get the selected character. if they have enough battle burst, blink the buff frame.
		CombatFighter fighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();
		// Needs at least three tabs. The third tab blinks each frame while the selected fighter
		// has a battle burst ready.
		mMenuChoices[2].blinkFrame = fighter != null && fighter.HasReadyBattleBurst();
	}
}

/*
 * Runs an in-game debug menu whose pages are read from the text asset Config/DebugMenu, where a
 * "[NAME]" header starts each page and every entry line has the form "label|OptionType|data". The
 * view stack viewTree and the parallel stack lastFocusedEntries track which page is open and which
 * entry had focus on each level. GoToView parses the top page into currentViewData, and
 * BuildCurrentView turns that data into cloned buttons. Selecting a button runs Execute, which
 * toggles a bool property on GlobalVars by reflection, runs a console command or pushes a
 * sub-page. While a selected button is held, axis input changes int and float properties through
 * Move. Update gates the whole menu on the debugKeys flag, opens and closes it with a debug key,
 * and keeps the game paused while it is visible.
 */
using BC;
using Rewired;
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AirshipDebugMenu : UIBehaviourSingleton<AirshipDebugMenu>
{
	/// <summary>
	/// Rewired player for the current player id, set in Start; Update does nothing until it is set.
	/// </summary>
	private Player input
	{
		get;
		set;
	}

	private GameObject menuObj
	{
		get;
		set;
	}

	private AirshipUIRoot menuViewContainer
	{
		get;
		set;
	}

	/// <summary>
	/// Stack of page names whose last element is the page on screen. It grows and shrinks together
	/// with lastFocusedEntries, so index i in both lists refers to the same menu level.
	/// </summary>
	private List<string> viewTree
	{
		get;
		set;
	}

	private List<DebugDataEntry> currentViewData
	{
		get;
		set;
	}

	private List<AirshipButton> currentViewButtons
	{
		get;
		set;
	}

	/// <summary>
	/// Label of the last focused entry on each level, or null when nothing on that level has had
	/// focus yet. BuildCurrentView matches the top element against entry labels to restore focus
	/// after going back.
	/// </summary>
	private List<string> lastFocusedEntries
	{
		get;
		set;
	}

	private AirshipButton currentFocusedButton
	{
		get;
		set;
	}

	private DebugDataEntry currentFocusedEntry
	{
		get;
		set;
	}

	/// <summary>
	/// Visibility comes from the container's active state in the hierarchy, not from m_visible.
	/// </summary>
	public bool isVisible
	{
		get
		{
			return menuViewContainer != null && menuViewContainer.gameObject.activeInHierarchy;
		}
	}

	[SerializeField]
	private AirshipButton m_buttonTemplate;

	private bool m_initialized;

	private bool m_visible;

	/// <summary>
	/// Deferred page switch. When set, Update rebuilds the top page on the next visible frame,
	/// outside the button callback that asked for it.
	/// </summary>
	private bool m_goToNextView;

	protected override void Start()
	{
		base.Start();
		this.input = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
		// Input 3 (back) on the container pops one menu level, or closes the menu at the root
		// level.
		this.menuViewContainer.AddInputCallback(3, BC.UIKeyState.Pressed, new UnityAction(this.OnBackPressed));
	}

	protected override void OnDestroy()
	{
		UIBehaviourSingleton<AirshipDebugMenu>.DeregisterSingletonInstance(this);
		base.OnDestroy();
	}

	private void Update()
	{
		if (this.input == null)
		{
			return;
		}
		// Turning debugKeys off forces the menu closed, and none of the checks below run.
		if (!Singleton<GlobalVars>.Instance.debugKeys)
		{
			if (this.isVisible)
			{
				this.Hide();
			}
			return;
		}
		// Input 7 opens a yes/no test popup, but only when no popup is already showing.
		bool testPopupKeyDown = GameKey.GetDebugButtonDown(this.input, 7);
		if (testPopupKeyDown && !UIBehaviourSingleton<PopUpManager>.Instance.IsShown())
		{
			UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup("Test.", "This is a test popup.", null, null, false);
		}
		bool toggleMenuKeyDown = GameKey.GetDebugButtonDown(this.input, 100);
		if (toggleMenuKeyDown)
		{
			if (this.isVisible)
			{
				// Returning here skips the pause and input suppression below on the frame the menu
				// closes.
				this.Hide();
				return;
			}
			this.Show();
		}
		if (this.isVisible)
		{
			// Pause, input suppression and BigBookUI suppression are reapplied every frame while
			// the menu is visible; Hide only undoes the pause.
			Singleton<Slomo>.Instance.SetPaused(true);
			Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Debug, 10);
			if (UIBehaviourSingleton<BigBookUI>.Exists)
			{
				UIBehaviourSingleton<BigBookUI>.Instance.Suppress();
			}
			if (this.m_goToNextView)
			{
				this.GoToNextView();
			}
			// Gives focus back to the menu if focus has left it.
			if (!this.menuViewContainer.ContainsCurrentFocus())
			{
				this.menuViewContainer.TakeFocus();
			}
		}
	}

	/// <summary>
	/// The first Show, when the stack is empty, builds MAIN. Later Shows rebuild the page on top of
	/// the kept stack, so reopening the menu returns to the last submenu.
	/// </summary>
	public void Show()
	{
		Singleton<InputSchemeManager>.Instance.debugSuppressGameInput = true;
		this.menuObj.SetActive(true);
		if (UIBehaviourSingleton<BigBookUI>.Exists)
		{
			UIBehaviourSingleton<BigBookUI>.Instance.Suppress();
		}
		if (UIBehaviourSingleton<PauseMenu>.Exists && UIBehaviourSingleton<PauseMenu>.Instance.IsShown())
		{
			UIBehaviourSingleton<PauseMenu>.Instance.ShowMenu(false, false);
		}
		if (this.viewTree.Count == 0)
		{
			this.ResetMenu();
		}
		else
		{
			this.GoToNextView();
		}
	}

	/// <summary>
	/// Drops all history, then pushes MAIN and builds it at once. Runs on the first Show and
	/// whenever a requested page other than MAIN is missing from the config.
	/// </summary>
	private void ResetMenu()
	{
		this.currentFocusedButton = null;
		this.currentFocusedEntry = null;
		this.lastFocusedEntries.Clear();
		this.viewTree.Clear();
		this.AddAndGoToView("MAIN", true);
	}

	/// <summary>
	/// Clears only the page data and keeps viewTree, which lets the next Show reopen the same page.
	/// </summary>
	public void Hide()
	{
		this.menuObj.SetActive(false);
		Singleton<Slomo>.Instance.SetPaused(false);
		this.ClearView();
	}

	/// <summary>
	/// Example: with viewTree [MAIN, CHEATS], index 1 is removed from both stacks, and on the next
	/// frame MAIN is rebuilt with focus on the label stored in lastFocusedEntries[0].
	/// </summary>
	private void OnBackPressed()
	{
		if (this.viewTree.Count <= 1)
		{
			this.Hide();
		}
		else
		{
			int index = this.viewTree.Count - 1;
			this.lastFocusedEntries.RemoveAt(index);
			this.viewTree.RemoveAt(index);
			this.m_goToNextView = true;
		}
	}

	private void ClearView()
	{
		this.currentViewData.Clear();
	}

	private void GoToNextView()
	{
		// The flag is cleared after the rebuild, so a pending deferred request is used up by this
		// call.
		this.GoToView(this.viewTree[this.viewTree.Count - 1]);
		this.m_goToNextView = false;
	}

	/// <summary>
	/// entry is null for the "-EMPTY-" placeholder. Focusing a button records it as the current
	/// entry, selecting it by joypad or click executes it, and releasing input 2 detaches the
	/// held-value callbacks.
	/// </summary>
	private void AddDebugButtonListeners(AirshipButton button, AirshipDebugMenu.DebugDataEntry entry)
	{
		button.onFocused.AddListener(delegate
		{
			this.OnLastFocusedEntry(button, entry);
		});
		button.onSelectedUpdateViaJoypad.AddListener(delegate
		{
			this.OnEntrySelected(button, entry);
		});
		button.onSelectedClicked.AddListener(delegate
		{
			this.OnEntrySelected(button, entry);
		});
		button.AddInputCallback(2, BC.UIKeyState.Released, new UnityAction(delegate
		{
			this.OnEntryReleased(button, entry);
		}));
	}

	/// <summary>
	/// Input 51 negative/positive calls MoveLeft/MoveRight (-1/+1), and input 50 negative/positive
	/// calls MoveDown/MoveUp (-10/+10). These handlers act on currentFocusedButton and
	/// currentFocusedEntry, not on the arguments. The callbacks are attached on every select and
	/// removed on release.
	/// </summary>
	private void AddHeldButtonListeners(AirshipButton button, DebugDataEntry entry)
	{
		button.AddInputCallback(51, BC.UIKeyState.Pressed, UIAxisDirection.Negative, new UnityAction(this.OnEntryMoveLeft));
		button.AddInputCallback(51, BC.UIKeyState.Pressed, UIAxisDirection.Positive, new UnityAction(this.OnEntryMoveRight));
		button.AddInputCallback(50, BC.UIKeyState.Pressed, UIAxisDirection.Negative, new UnityAction(this.OnEntryMoveDown));
		button.AddInputCallback(50, BC.UIKeyState.Pressed, UIAxisDirection.Positive, new UnityAction(this.OnEntryMoveUp));
	}

	private void RemoveHeldButtonListeners(AirshipButton button, DebugDataEntry entry)
	{
		button.RemoveInputCallback(51, BC.UIKeyState.Pressed, UIAxisDirection.Negative, new UnityAction(this.OnEntryMoveLeft));
		button.RemoveInputCallback(51, BC.UIKeyState.Pressed, UIAxisDirection.Positive, new UnityAction(this.OnEntryMoveRight));
		button.RemoveInputCallback(50, BC.UIKeyState.Pressed, UIAxisDirection.Negative, new UnityAction(this.OnEntryMoveDown));
		button.RemoveInputCallback(50, BC.UIKeyState.Pressed, UIAxisDirection.Positive, new UnityAction(this.OnEntryMoveUp));
	}

	/// <summary>
	/// Destroys the previous buttons, then clones m_buttonTemplate under the template's parent once
	/// for each entry and registers each clone with the container. An empty page gets one
	/// placeholder button with a null entry. The scroll is reset before focus is placed.
	/// </summary>
	private void BuildCurrentView()
	{
		for (int i = this.currentViewButtons.Count - 1; i >= 0; i--)
		{
			if (this.currentViewButtons[i].gameObject != null)
			{
				UnityEngine.Object.Destroy(this.currentViewButtons[i].gameObject);
			}
		}
		this.currentViewButtons.Clear();
		AirshipButton buttonToFocus = null;
		using (List<AirshipDebugMenu.DebugDataEntry>.Enumerator enumerator = this.currentViewData.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				AirshipDebugMenu.DebugDataEntry dataEntry = enumerator.Current;
				AirshipButton entryButton = UnityEngine.Object.Instantiate<AirshipButton>(this.m_buttonTemplate, this.m_buttonTemplate.transform.parent, false);
				entryButton.focusable = true;
				this.menuViewContainer.AddToChildList(entryButton);
				entryButton.gameObject.SetActive(true);
				this.AddDebugButtonListeners(entryButton, dataEntry);
				this.currentViewButtons.Add(entryButton);
				this.UpdateButtonState(entryButton, dataEntry);
				// The top slot is null on a newly pushed page, so nothing matches and the
				// container takes focus. If several entries share the focused label, the last one
				// wins.
				if (dataEntry.text == this.lastFocusedEntries[this.lastFocusedEntries.Count - 1])
				{
					buttonToFocus = entryButton;
				}
			}
		}
		// A page whose header exists but has no valid entries still shows one focusable "-EMPTY-"
		// button.
		if (this.currentViewData.Count == 0)
		{
			AirshipButton emptyButton = UnityEngine.Object.Instantiate<AirshipButton>(this.m_buttonTemplate, this.m_buttonTemplate.transform.parent, false);
			emptyButton.focusable = true;
			this.menuViewContainer.AddToChildList(emptyButton);
			emptyButton.gameObject.SetActive(true);
			this.AddDebugButtonListeners(emptyButton, null);
			this.currentViewButtons.Add(emptyButton);
			this.UpdateButtonState(emptyButton, null);
		}
		this.menuViewContainer.ResetScroll();
		if (buttonToFocus != null)
		{
			buttonToFocus.TakeFocus();
		}
		else
		{
			this.menuViewContainer.TakeFocus();
		}
	}

	/// <summary>
	/// Pushes an empty focus slot together with the page name so that both stacks stay the same
	/// length. With goNow the page is built at once; otherwise it is built by Update.
	/// </summary>
	private void AddAndGoToView(string viewName, bool goNow = false)
	{
		this.lastFocusedEntries.Add(null);
		this.viewTree.Add(viewName);
		if (goNow)
		{
			this.GoToNextView();
		}
		else
		{
			this.m_goToNextView = true;
		}
	}

	/// <summary>
	/// Reloads and rescans the whole config on every page switch. Lines are trimmed of spaces and
	/// tabs at both ends, plus a trailing '\r'. Before the target header is found, lines are only
	/// checked as headers; after it, any line containing '[' ends the page.
	/// </summary>
	private void GoToView(string viewName)
	{
		this.currentFocusedButton = null;
		this.currentFocusedEntry = null;
		// If the asset fails to load, only an error is logged, and the page data and buttons are
		// left as they were.
		TextAsset textAsset = Resources.Load<TextAsset>("Config/DebugMenu");
		if (textAsset != null)
		{
			bool inTargetView = false;
			int headerStart = 0;
			this.ClearView();
			string[] configLines = textAsset.text.Split(new char[]
			{
				'\n'
			});
			for (int i = 0; i < configLines.Length; i++)
			{
				string configLine = configLines[i];
				configLine = configLine.TrimStart(" \t".ToCharArray());
				configLine = configLine.TrimEnd(" \t\r".ToCharArray());
				if (inTargetView)
				{
					if (configLine.IndexOf('[') != -1)
					{
						break;
					}
					if (!configLine.Blank())
					{
						string[] entryFields = configLine.Split(new char[]
						{
							'|'
						});
						// Lines that do not split into exactly three '|' fields are logged and
						// skipped, so a label cannot contain '|'.
						if (entryFields.Length != 3)
						{
							UnityEngine.Debug.LogWarning("Line " + configLine + " has been formatted incorrectly!");
						}
						else
						{
							AirshipDebugMenu.DebugDataEntry debugDataEntry = new AirshipDebugMenu.DebugDataEntry();
							debugDataEntry.text = entryFields[0];
							// Enum.Parse is case-sensitive and throws on a type name that is not
							// in OptionType. For example, "Speed|GlobalVar|someFloat" gives label
							// "Speed", type GlobalVar and data "someFloat".
							debugDataEntry.type = (AirshipDebugMenu.OptionType)Enum.Parse(typeof(AirshipDebugMenu.OptionType), entryFields[1]);
							debugDataEntry.data = entryFields[2];
							this.currentViewData.Add(debugDataEntry);
						}
					}
				}
				else
				{
					headerStart = configLine.IndexOf('[');
					// For the trimmed header "[MAIN]", headerStart is 0 and IndexOf(']') is 5, so
					// Substring(1, 4) gives "MAIN".
					if (headerStart != -1 && viewName == configLine.Substring(headerStart + 1, headerStart + configLine.IndexOf(']') - 1))
					{
						inTargetView = true;
					}
				}
			}
			// A missing page other than MAIN falls back to MAIN. A missing MAIN hides the menu,
			// which keeps ResetMenu from asking for MAIN again in a loop.
			if (!inTargetView)
			{
				UnityEngine.Debug.LogWarning("No menu found named " + viewName);
				if (viewName != "MAIN")
				{
					this.ResetMenu();
				}
				else
				{
					this.Hide();
				}
				return;
			}
			this.BuildCurrentView();
			return;
		}
		UnityEngine.Debug.LogError("Could not load DebugMenu config at Resources/Config/DebugMenu.txt!");
	}

	/// <summary>
	/// Writes the label into the child "Text" and the value into the child "ValueText". Dividers
	/// become centred dashes that cannot take focus. A GlobalVar entry is read by property name
	/// from the GlobalVars instance. A GlobalVar property that is missing, or not a bool, int or
	/// float, leaves the button as cloned.
	/// </summary>
	private void UpdateButtonState(AirshipButton button, AirshipDebugMenu.DebugDataEntry entry)
	{
		if (entry == null)
		{
			button.gameObject.FindChildByName("Text", true).GetComponent<TextMeshProUGUI>().text = "<i>-EMPTY-</i>";
			button.gameObject.FindChildByName("ValueText", true).GetComponent<TextMeshProUGUI>().text = string.Empty;
			button.selected = false;
			return;
		}
		switch (entry.type)
		{
		case AirshipDebugMenu.OptionType.Divider:
			button.gameObject.FindChildByName("Text", true).GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Center;
			button.gameObject.FindChildByName("Text", true).GetComponent<TextMeshProUGUI>().text = "-------------------------------------";
			button.gameObject.FindChildByName("ValueText", true).GetComponent<TextMeshProUGUI>().text = string.Empty;
			button.focusable = false;
			break;
		case AirshipDebugMenu.OptionType.GlobalVar:
		{
			Type type = typeof(GlobalVars);
			PropertyInfo property = type.GetProperty(entry.data);
			if (property != null)
			{
				if (property.PropertyType == typeof(bool))
				{
					bool boolValue = (bool)property.GetValue(Singleton<GlobalVars>.Instance, null);
					button.gameObject.FindChildByName("Text", true).GetComponent<TextMeshProUGUI>().text = entry.text;
					// A bool property shows "X" when true and an empty value when false.
					button.gameObject.FindChildByName("ValueText", true).GetComponent<TextMeshProUGUI>().text = (boolValue ? "X" : string.Empty);
					button.selected = false;
				}
				else if (property.PropertyType == typeof(int))
				{
					int intValue = (int)property.GetValue(Singleton<GlobalVars>.Instance, null);
					button.gameObject.FindChildByName("Text", true).GetComponent<TextMeshProUGUI>().text = entry.text;
					button.gameObject.FindChildByName("ValueText", true).GetComponent<TextMeshProUGUI>().text = intValue.ToString();
					// For int and float entries, selected follows the pressed state, so the button
					// stays highlighted while its value is being adjusted.
					button.selected = button.IsPressed();
				}
				else if (property.PropertyType == typeof(float))
				{
					float floatValue = (float)property.GetValue(Singleton<GlobalVars>.Instance, null);
					button.gameObject.FindChildByName("Text", true).GetComponent<TextMeshProUGUI>().text = entry.text;
					// Float values are shown with two decimals, for example 1.5 shows as "1.50".
					button.gameObject.FindChildByName("ValueText", true).GetComponent<TextMeshProUGUI>().text = floatValue.ToString("0.00");
					button.selected = button.IsPressed();
				}
			}
			break;
		}
		case AirshipDebugMenu.OptionType.Menu:
			button.gameObject.FindChildByName("Text", true).GetComponent<TextMeshProUGUI>().text = entry.text;
			button.gameObject.FindChildByName("ValueText", true).GetComponent<TextMeshProUGUI>().text = ">";
			button.selected = false;
			break;
		default:
			button.gameObject.FindChildByName("Text", true).GetComponent<TextMeshProUGUI>().text = entry.text;
			button.gameObject.FindChildByName("ValueText", true).GetComponent<TextMeshProUGUI>().text = string.Empty;
			button.selected = false;
			break;
		}
	}

	private void OnLastFocusedEntry(AirshipButton button, AirshipDebugMenu.DebugDataEntry entry)
	{
		this.currentFocusedButton = button;
		this.currentFocusedEntry = entry;
		// The placeholder stores null here, so returning to its page restores no particular focus.
		this.lastFocusedEntries[this.lastFocusedEntries.Count - 1] = (entry != null) ? entry.text : null;
	}

	private void OnEntryReleased(AirshipButton button, AirshipDebugMenu.DebugDataEntry entry)
	{
		this.RemoveHeldButtonListeners(button, entry);
		this.UpdateButtonState(button, entry);
	}

	/// <summary>
	/// The value changes only while the focused button is held down, but the label is refreshed on
	/// every axis press.
	/// </summary>
	private void OnEntryMoveUp()
	{
		if (this.currentFocusedButton.IsPressed())
		{
			this.Move(this.currentFocusedEntry, 10);
		}
		this.UpdateButtonState(this.currentFocusedButton, this.currentFocusedEntry);
	}

	private void OnEntryMoveDown()
	{
		if (this.currentFocusedButton.IsPressed())
		{
			this.Move(this.currentFocusedEntry, -10);
		}
		this.UpdateButtonState(this.currentFocusedButton, this.currentFocusedEntry);
	}

	private void OnEntryMoveLeft()
	{
		if (this.currentFocusedButton.IsPressed())
		{
			this.Move(this.currentFocusedEntry, -1);
		}
		this.UpdateButtonState(this.currentFocusedButton, this.currentFocusedEntry);
	}

	private void OnEntryMoveRight()
	{
		if (this.currentFocusedButton.IsPressed())
		{
			this.Move(this.currentFocusedEntry, 1);
		}
		this.UpdateButtonState(this.currentFocusedButton, this.currentFocusedEntry);
	}

	/// <summary>
	/// Executes the entry first, then attaches the held-value callbacks. For a Menu entry the new
	/// page is only scheduled here, so this button is still alive for the refresh that follows.
	/// </summary>
	private void OnEntrySelected(AirshipButton button, AirshipDebugMenu.DebugDataEntry entry)
	{
		this.Execute(entry);
		this.AddHeldButtonListeners(button, entry);
		this.UpdateButtonState(button, entry);
	}

	/// <summary>
	/// Only int and float GlobalVar properties change, with no limits. An int moves by delta; a
	/// float moves by delta × 0.01, so 1.00 becomes 0.99 on left and 1.10 on up.
	/// </summary>
	private void Move(AirshipDebugMenu.DebugDataEntry entry, int delta)
	{
		AirshipDebugMenu.OptionType type = entry.type;
		if (type != AirshipDebugMenu.OptionType.GlobalVar)
		{
			return;
		}
		Type globalVarsType = typeof(GlobalVars);
		PropertyInfo property = globalVarsType.GetProperty(entry.data);
		if (property != null)
		{
			if (property.PropertyType == typeof(int))
			{
				int intValue = (int)property.GetValue(Singleton<GlobalVars>.Instance, null);
				property.SetValue(Singleton<GlobalVars>.Instance, intValue + delta, null);
			}
			else if (property.PropertyType == typeof(float))
			{
				float floatValue = (float)property.GetValue(Singleton<GlobalVars>.Instance, null);
				property.SetValue(Singleton<GlobalVars>.Instance, floatValue + (float)delta * 0.01f, null);
			}
		}
	}

	/// <summary>
	/// A null entry (the placeholder) and Divider entries do nothing. ConsoleCommand runs data
	/// through the Tilde console, and Menu pushes data as the next page name. A GlobalVar flips the
	/// property only if it is a bool; int and float values change only through Move.
	/// </summary>
	private void Execute(AirshipDebugMenu.DebugDataEntry entry)
	{
		if (entry == null)
		{
			return;
		}
		AirshipDebugMenu.OptionType type = entry.type;
		if (type != AirshipDebugMenu.OptionType.ConsoleCommand)
		{
			if (type != AirshipDebugMenu.OptionType.Menu)
			{
				if (type == AirshipDebugMenu.OptionType.GlobalVar)
				{
					Type globalVarsType = typeof(GlobalVars);
					PropertyInfo property = globalVarsType.GetProperty(entry.data);
					if (property != null)
					{
						if (property.PropertyType == typeof(bool))
						{
							bool boolValue = (bool)property.GetValue(Singleton<GlobalVars>.Instance, null);
							property.SetValue(Singleton<GlobalVars>.Instance, !boolValue, null);
						}
					}
				}
			}
			else
			{
				this.AddAndGoToView(entry.data, false);
			}
		}
		else
		{
			Tilde.Console.instance.SilentlyRunCommand(entry.data);
		}
	}

	/// <summary>
	/// One parsed config line. text is the button label and also the key used to restore focus. The
	/// meaning of data depends on type: a page name for Menu, a GlobalVars property name for
	/// GlobalVar, or a command for ConsoleCommand.
	/// </summary>
	private class DebugDataEntry
	{
		public string text;

		public AirshipDebugMenu.OptionType type;

		public string data;
	}

	/// <summary>
	/// Member names must match the middle config field exactly, because entries are parsed with
	/// Enum.Parse.
	/// </summary>
	private enum OptionType
	{
		Divider,
		Menu,
		GlobalVar,
		ConsoleCommand
	}
}

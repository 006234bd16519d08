/*
 * Runs a singleton choice popup. Callers fill pooled option buttons with SetDescription,
 * SetCancelValue and AddOption, call Show, and then listen on onChoiceSelected for the chosen
 * value or the cancel value. Update drives a small Hidden, Shown and Hiding state machine. Options
 * can be added only while the popup is not Shown, and a Show during Shown or Hiding waits until
 * Hidden. A selection or cancel calls Clear, which starts Hiding, and the object deactivates once
 * m_waitForHideSeconds have passed. The back-out input starts a coroutine that focuses and selects
 * the cancel option instead of closing at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace BC
{
	/// <summary>
	/// Base behavior for choice popups. 2 types derive off of this, ActionConfirmationChoicePopup and
	/// ChoicePopupUI, primarily because of the difference in layout and animation.
	/// </summary>
	public class ChoiceUIBase<T> : UIBehaviourSingleton<T> where T : UIBehaviour
	{
		/// <summary>
		/// The payload is the option's value as an object; for a cancel it is m_cancelValue, which
		/// is null unless SetCancelValue was called after the last Clear.
		/// </summary>
		public class ChoiceUIEvent : UnityEngine.Events.UnityEvent<object> { }

		/// <summary>
		/// Update makes the button group focusable only after this many unscaled seconds have
		/// passed since showStartTime.
		/// </summary>
		protected const float TIME_WAIT_TO_INTERACT = 0.5f;

		/// <summary>
		/// Hiding lasts from a Clear on a shown popup until m_waitForHideSeconds of unscaled time
		/// have passed; Update then moves to Hidden.
		/// </summary>
		protected enum ChoicePopupState
		{
			Hidden,
			Shown,
			Hiding
		}

		/// <summary>
		/// SanityCheckHidingAnimation adds this grace period to m_hidingTime.
		/// </summary>
		[SerializeField]
		protected float m_waitForHideSeconds = 0.3f;

		[HideInInspector] public ChoiceUIEvent onChoiceFocused = new ChoiceUIEvent();
		[HideInInspector] public ChoiceUIEvent onChoiceSelected = new ChoiceUIEvent();
		protected ChoicePopupState m_state;
		/// <summary>
		/// The game mode is captured at Show, and any change makes ShouldCloseIfShown cancel the
		/// popup.
		/// </summary>
		protected GameState.CurrentGameMode m_shownInMode;
		/// <summary>
		/// Number of pooled options filled since the last Clear, which is also the index that
		/// AddOption fills next.
		/// </summary>
		protected int m_currentNumChoices;
		protected string m_nextDescription;
		protected object m_cancelValue;

		protected bool m_quitting;
		/// <summary>
		/// Set when Show is called while the popup is shown or hiding; Update replays Show once the
		/// state reaches Hidden.
		/// </summary>
		protected bool m_showOnNextHidden;
		protected float m_hidingTime;

		/// <summary>
		/// The option with this value gets focus when interaction unlocks, and the value is then
		/// cleared, so it is used once.
		/// </summary>
		protected object m_defaultValue;

		/// <summary>
		/// Feeds the animator's Show parameter; it is true from Show until Clear starts hiding.
		/// </summary>
		protected bool m_animateShown;

		/// <summary>
		/// Suppression hides the popup through the animator and disables uiRoot without changing
		/// m_state.
		/// </summary>
		protected bool m_isSuppressed;


		// Only ActionConfirmationPopup will use these prepopulated, 
		// ChoicePopup will prepopulate choiceOptionMenus every time its shown
		protected bool m_prePopulate = true;

		protected Animator animator { get; set; }
		protected AirshipUIRoot uiRoot { get; set; }
		protected AirshipButtonGroup choiceButtonGroup { get; set; }
		protected List<ChoiceOptionUI> choiceOptionUIs { get; set; }
		protected TextMeshProUGUI descText { get; set; }
		protected GameObject divider { get; set; }
		protected float showStartTime { get; set; }
		protected string backOutEventName { get; set; }

		/// <summary>
		/// Children are looked up by name, and a missing child leaves its property null; uiRoot,
		/// choiceButtonGroup and animator are later used without null checks, so those children
		/// must exist.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			choiceOptionUIs = new List<ChoiceOptionUI>();
			m_currentNumChoices = 0;
			m_showOnNextHidden = false;
			m_quitting = false;
			m_hidingTime = 0;

			animator = gameObject.GetComponent<Animator>();

			GameObject go = gameObject.FindChildByName("ChoicesRoot");
			if (go != null) {
				uiRoot = go.GetComponent<AirshipUIRoot>();
			}

			go = gameObject.FindChildByName("ChoicesButtonGroup");
			if (go != null) {
				choiceButtonGroup = go.GetComponent<AirshipButtonGroup>();
			}

			go = gameObject.FindChildByName("DescText");
			if (go != null) {
				descText = go.GetComponent<TextMeshProUGUI>();
			}

			divider = gameObject.FindChildByName("Divider");
			backOutEventName = "onBackOutOfChoice";
		}

		protected override void Start()
		{
			base.Start();

			// Each button is wired once, and each lambda captures its own choice because foreach
			// gives a fresh variable per pass; hovering and keyboard focus both report as focus.
			if (m_prePopulate) {
				foreach (var buttonAirship in choiceButtonGroup.GetChildren()) {
					var choice = buttonAirship.GetComponent<ChoiceOptionUI>();
					buttonAirship.onHovering.AddListener(() => OnChoiceOptionFocused(choice));
					buttonAirship.onFocused.AddListener(() => OnChoiceOptionFocused(choice));
					buttonAirship.onSelected.AddListener(() => OnChoiceOptionSelected(choice));
					this.choiceOptionUIs.Add(choice);
				}
			}

			// Maps a pressed input on uiRoot to the back-out event, which OnBackOutOfChoicePopup
			// handles; OnDestroy removes the listener.
			uiRoot.AddInputEvent(3, UIKeyState.Pressed, backOutEventName);
			SimpleEventSystem.Instance.RegisterEventListener(backOutEventName, OnBackOutOfChoicePopup);

			Clear();
		}

		protected override void OnDestroy()
		{
			SimpleEventSystem.Instance.DeregisterEventListener(backOutEventName, OnBackOutOfChoicePopup);

			base.OnDestroy();
		}

		/// <summary>
		/// Sets Hidden directly instead of leaving Clear's Hiding in place, because Update does not
		/// run while the object is inactive.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();

			Clear();
			choiceButtonGroup.DeselectButtons();

			m_state = ChoicePopupState.Hidden;
		}

		/// <summary>
		/// Clear the choice popup so that it can be repopulated via AddOption.
		/// </summary>
		public virtual void Clear()
		{
			m_nextDescription = null;
			m_currentNumChoices = 0;
			m_cancelValue = null;
			m_defaultValue = null;

			// Only a shown popup starts hiding; on a Hidden or Hiding popup Clear only resets the
			// data, and this branch is also how a selection closes the popup.
			if (m_state == ChoicePopupState.Shown) {
				m_state = ChoicePopupState.Hiding;
				m_animateShown = false;
				m_hidingTime = Time.unscaledTime;
			}
		}

		public void SetDescription(string description)
		{
			m_nextDescription = description;
		}

		public void SetCancelValue(object value)
		{
			m_cancelValue = value;
		}

		/// <summary>
		/// Fills pooled slots in order and returns the filled option; it returns null while the
		/// popup is shown, and calls FatalError.Halt once every slot is used, e.g. on the fifth
		/// call with four pooled options.
		/// </summary>
		public virtual ChoiceOptionUI AddOption(string text, Sprite icon, object value, bool showAsDisabled = false)
		{
			if (m_state != ChoicePopupState.Shown) {
				if (m_currentNumChoices < choiceOptionUIs.Count) {
					var choice = choiceOptionUIs[m_currentNumChoices++];
					choice.text = text;
					choice.value = value;
					choice.sprite = icon;
					choice.drawAsDisabled = showAsDisabled;
					return choice;

				} else {
					FatalError.Halt(string.Format("Cannot add more than {0} buttons to choice popup; please address this.", choiceOptionUIs.Count));
				}

			} else {
				Debug.LogError("Cannot call ChoicePopupUI: Choice popup is currently shown, and thus is in use by other process.");
			}

			return null;
		}

		public ChoiceOptionUI AddOption(string text, object value, bool showAsDisabled = false) {
			return AddOption(text, null, value, showAsDisabled);
		}

		public void Show(object defaultValue) {
			m_defaultValue = defaultValue;
			Show();
		}

		public virtual void Show()
		{
			// A Show during Shown or Hiding is deferred, and Update calls Show again when the
			// state reaches Hidden.
			if (m_state == ChoicePopupState.Hiding || m_state == ChoicePopupState.Shown) {
				m_showOnNextHidden = true;

			} else {
				if (UIBehaviourSingleton<BigBookUI>.Instance.isOpen || UIBehaviourSingleton<PauseMenu>.Instance.IsShown()) {
					return;
				}

				if (m_currentNumChoices == 0) {
					Debug.LogError("Cannot show a choice UI when no choices have been added!");
					return;
				}

				showStartTime = Time.unscaledTime;
				// Input stays locked until Update sees that TIME_WAIT_TO_INTERACT has elapsed.
				choiceButtonGroup.focusable = false;

				if (descText != null) {
					if (!string.IsNullOrEmpty(m_nextDescription)) {
						descText.gameObject.SetActive(true);
						descText.text = m_nextDescription;
						if (divider != null) divider.SetActive(true);

					} else {
						descText.gameObject.SetActive(false);
						descText.text = string.Empty;
						if (divider != null) divider.SetActive(false);
					}
				}

				// With 5 pooled options and 3 added, slots 0 to 2 are repopulated and activated,
				// and slots 3 and 4 are deactivated.
				for (int a = 0; a < choiceOptionUIs.Count; a++) {
					if (m_currentNumChoices > a) {
						var button = choiceOptionUIs[a];
						button.Repopulate();
						button.gameObject.SetActive(true);

					} else {
						choiceOptionUIs[a].gameObject.SetActive(false);
					}
				}

				m_state = ChoicePopupState.Shown;
				m_shownInMode = GameState.instanceCurrentGameMode;
				// Activation is needed because Hidden deactivates the object, and Update only runs
				// while it is active.
				gameObject.SetActive(true);
				m_animateShown = true;
			}
		}

		/// <summary>
		/// Determines whether or not the popup, while active, needs to be closed for some extraneous reason
		/// EG Switching gamemode from overworld to combat, opening the book or pause menu, etc.
		/// </summary>
		/// <returns></returns>
		protected virtual bool ShouldCloseIfShown()
		{
			// BattleTransition's Instance is read only when Exists is true.
			return GameState.instanceCurrentGameMode != m_shownInMode ||
					UIBehaviourSingleton<BigBookUI>.Instance.isOpen ||
					UIBehaviourSingleton<PauseMenu>.Instance.IsShown() ||
					(BehaviourSingleton<BattleTransition>.Exists && BehaviourSingleton<BattleTransition>.Instance.loadingCombat);
		}

		protected virtual void Update()
		{
			// These lines run every frame in every state, so a suppression change takes effect on
			// the next frame.
			animator.SetBool("Show", !m_isSuppressed && m_animateShown);
			uiRoot.enabled = !m_isSuppressed;

			switch (m_state) {
				case ChoicePopupState.Shown:
				// The unlock happens once per show, and focusable stays true until a selection or
				// the next Show sets it back to false.
				if (!choiceButtonGroup.focusable && Slomo.HasTimePassedUnscaled(showStartTime, TIME_WAIT_TO_INTERACT)) {
						choiceButtonGroup.focusable = true;
						if (m_defaultValue != null) {
							FocusOnChoiceWithValue(m_defaultValue);
							m_defaultValue = null;
						}
						else {
							choiceButtonGroup.TakeFocus();
						}
					}
					if (ShouldCloseIfShown()) {
						// Cancel goes through OnChoiceOptionSelected(null), so listeners receive
						// m_cancelValue.
						Cancel();
					}
					break;

				case ChoicePopupState.Hidden:
					// Replays a Show that was deferred during Shown or Hiding; the flag is cleared
					// whether or not that Show succeeds.
					if (m_showOnNextHidden) {
						Show();
						m_showOnNextHidden = false;
					}
					else {
						gameObject.SetActive(false);
					}
					break;

				case ChoicePopupState.Hiding:
					// Leaves Hiding once m_waitForHideSeconds of unscaled time have passed since
					// Clear; hiding at 10.0 with 0.3 reaches Hidden after 10.3.
					if (SanityCheckHidingAnimation()) {
						OnHiddenInAnimation();
					}
					break;
			}
		}

		private bool SanityCheckHidingAnimation()
		{
			return m_hidingTime + m_waitForHideSeconds < Time.unscaledTime;
		}

		/// <summary>
		/// Called by animator to signal that the ActionConfirmationPopup animation's finished.
		/// </summary>
		protected void OnHiddenInAnimation()
		{
			m_state = ChoicePopupState.Hidden;
			choiceButtonGroup.DeselectButtons();
			m_quitting = false;

			// The object stays active when a Show is pending, so Update can replay it on the next
			// frame.
			if (!m_showOnNextHidden) {
				gameObject.SetActive(false);
			}
		}

		public bool IsShown()
		{
			// A pending deferred show counts as shown, so the popup reads as busy while it hides
			// and reopens.
			return m_state == ChoicePopupState.Shown || m_showOnNextHidden;
		}

		public bool IsSuppressed() {
			return m_isSuppressed;
		}

		public void SetSuppressed(bool suppress) {
			m_isSuppressed = suppress;
		}

		#region Event Handling
		public void Cancel()
		{
			OnChoiceOptionSelected(null);
		}

		protected virtual void OnChoiceOptionFocused(ChoiceOptionUI choice)
		{
			if (m_quitting) {
				return;
			}
			onChoiceFocused.Invoke(choice.value);
		}

		protected virtual void OnChoiceOptionSelected(ChoiceOptionUI choice = null)
		{
			if (m_quitting) {
				return;
			}

			if (m_state == ChoicePopupState.Shown) {
				if (choice == null) {
					// The value is read before Clear because Clear sets m_cancelValue to null.
					var value = m_cancelValue;
					// Clear starts hiding before listeners run, so a listener that calls Show at
					// once is deferred until Hidden.
					Clear();

					onChoiceSelected.Invoke(value);
					uiRoot.PlaySound("button_main");
					// Turning off focusable also blocks back-out input while the popup hides.
					choiceButtonGroup.focusable = false;
				
				} else if(!choice.drawAsDisabled) {
					var value = choice.value;
					Clear();

					onChoiceSelected.Invoke(value);
					uiRoot.PlaySound("button_main");
					choiceButtonGroup.focusable = false;
				
				} else {
					// A disabled option keeps the popup open: the selection is undone, a cancel
					// sound plays and no event fires.
					choiceButtonGroup.DeselectButtons();
					choice.button.sounds.PlayCancelSound();
				}
			}
		}

		public void FocusOnChoiceWithValue(object value)
		{
			foreach (var option in choiceOptionUIs) {
				// Values are matched with object.Equals, so boxed values compare by value;
				// inactive pooled slots are skipped, and only the first match takes focus.
				if (option.gameObject.activeSelf && object.Equals(option.value, value)) {
					option.button.TakeFocus();
					break;
				}
			}
		}

		/// <summary>
		/// Find the choice with the cancel value, or, if there's no such choice, find the last choice
		/// that's active (the Cancel option should always be below the Confirm in the layout)
		/// </summary>
		private ChoiceOptionUI FindChoiceWithCancelValue()
		{
			foreach (var option in choiceOptionUIs) {
				if (option.gameObject.activeSelf && object.Equals(option.value, m_cancelValue)) {
					return option;
				}
			}

			// The fallback scans from the end, so it picks the active option that is last in the
			// list.
			for (var a = choiceOptionUIs.Count - 1; a >= 0; a--)
			{
				if (choiceOptionUIs[a].gameObject.activeSelf) {
					return choiceOptionUIs[a];
				}
			}

			return null;
		}

		/// <summary>
		/// Imitates a player choosing cancel: it focuses the option, waits 0.15 unscaled seconds,
		/// then marks the option selected, and m_quitting blocks other input during the wait.
		/// </summary>
		IEnumerator CancelChoiceSequence()
		{
			m_quitting = true;

			var choice = FindChoiceWithCancelValue();
			if (choice != null) {
				choice.button.TakeFocus();

				var time = Time.unscaledTime;
				while (!Slomo.HasTimePassedUnscaled(time, 0.15f)) {
					yield return null;
				}
				choice.button.selected = true;

			} else {
				// With no active option, m_quitting is cleared first so that the cancel call is
				// not stopped by its own guard.
				m_quitting = false;
				OnChoiceOptionSelected();
			}

			m_quitting = false;
		}

		private void OnBackOutOfChoicePopup(GenericContainer data)
		{
			// Back-out works only after the interaction delay and while no cancel sequence is
			// running.
			if (choiceButtonGroup.focusable && !m_quitting) {
				StartCoroutine(CancelChoiceSequence());
			}
		}
		#endregion
	}

}

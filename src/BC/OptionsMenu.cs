/*
 * Switches an options screen between a main menu and its game, video, graphics, audio and language
 * sub-menus. All the work is done in the state property's setter, which routes the back input,
 * optionally activates only the current sub-menu's object, and gives the entered menu its Back
 * command and focus. Start links the main buttons to state changes, and Show enters Main.
 * OnBackPressed returns to Main, except that video or graphics menus with pending changes first
 * run a coroutine that waits for the changes to apply. It returns only if that menu's
 * returnToOptions is set.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BC
{
	public class OptionsMenu : UIBehaviour
	{
		/// <summary>
		/// Setting the state runs the steps below every time, even when the value is unchanged, so
		/// assigning the current state refreshes focus and commands.
		/// </summary>
		protected virtual OptionsMenu.OptionsMenuState state
		{
			get
			{
				return this.m_state;
			}
			set
			{
				this.m_state = value;
				// In Main the back input (id 3) is removed, since Main's Back comes from the
				// command bar callback the owner passed to PopulateCommands. In any other state
				// that input goes to OnBackPressed.
				if (this.state == OptionsMenu.OptionsMenuState.Main)
				{
					this.uiContainer.RemoveInputCallback(3, UIKeyState.Pressed, new UnityAction(this.OnBackPressed));
				}
				else
				{
					this.uiContainer.AddInputCallback(3, UIKeyState.Pressed, new UnityAction(this.OnBackPressed));
				}
				// When m_disableOnChange is false, sub-menu objects are left as they are. When it
				// is true, None and Controls match no listed menu, so every assigned one is
				// deactivated.
				if (this.m_disableOnChange)
				{
					if (this.m_mainOptionsMenu != null)
					{
						this.m_mainOptionsMenu.gameObject.SetActive(this.state == OptionsMenu.OptionsMenuState.Main);
					}
					if (this.m_gameOptionsMenu != null)
					{
						this.m_gameOptionsMenu.gameObject.SetActive(this.state == OptionsMenu.OptionsMenuState.Game);
					}
					if (this.m_graphicsOptionsMenu != null)
					{
						this.m_graphicsOptionsMenu.gameObject.SetActive(this.state == OptionsMenu.OptionsMenuState.Graphics);
					}
					if (this.m_videoOptionMenu != null)
					{
						this.m_videoOptionMenu.gameObject.SetActive(this.state == OptionsMenu.OptionsMenuState.Video);
					}
					if (this.m_audioOptionsMenu != null)
					{
						this.m_audioOptionsMenu.gameObject.SetActive(this.state == OptionsMenu.OptionsMenuState.Audio);
					}
					if (this.m_languageOptionsMenu != null)
					{
						this.m_languageOptionsMenu.gameObject.SetActive(this.state == OptionsMenu.OptionsMenuState.Language);
					}
				}
				// None and Controls have no case, so they change no focus or command bar.
				switch (this.state)
				{
				case OptionsMenu.OptionsMenuState.Main:
					if (this.m_mainOptionsMenu != null)
					{
						// Rebuilds the main command bar with the stored owner callback before
						// taking focus and deselecting buttons.
						this.PopulateCommands(this.m_backCallback);
						this.m_mainOptionsButtonGroup.TakeFocus();
						this.m_mainOptionsButtonGroup.DeselectButtons();
					}
					break;
				case OptionsMenu.OptionsMenuState.Video:
					if (this.m_videoOptionMenu != null)
					{
						// Each sub-menu gets OnBackPressed as its Back command, which routes its
						// exit through the pending-changes check.
						this.m_videoOptionMenu.PopulateCommands(new UnityAction(this.OnBackPressed));
						this.m_videoOptionMenu.uiContainer.TakeFocus();
					}
					break;
				case OptionsMenu.OptionsMenuState.Graphics:
					if (this.m_graphicsOptionsMenu != null)
					{
						this.m_graphicsOptionsMenu.PopulateCommands(new UnityAction(this.OnBackPressed));
						this.m_graphicsOptionsMenu.uiContainer.TakeFocus();
					}
					break;
				case OptionsMenu.OptionsMenuState.Game:
					if (this.m_gameOptionsMenu != null)
					{
						this.m_gameOptionsMenu.PopulateCommands(new UnityAction(this.OnBackPressed));
						this.m_gameOptionsMenu.uiContainer.TakeFocus();
					}
					break;
				case OptionsMenu.OptionsMenuState.Audio:
					if (this.m_audioOptionsMenu != null)
					{
						this.m_audioOptionsMenu.PopulateCommands(new UnityAction(this.OnBackPressed));
						this.m_audioOptionsMenu.uiContainer.TakeFocus();
					}
					break;
				case OptionsMenu.OptionsMenuState.Language:
					if (this.m_languageOptionsMenu != null)
					{
						this.m_languageOptionsMenu.PopulateCommands(new UnityAction(this.OnBackPressed));
						this.m_languageOptionsMenu.uiContainer.TakeFocus();
					}
					break;
				}
			}
		}

		protected override void Start()
		{
			base.Start();
			if (this.m_gameOptionsButton != null)
			{
				this.m_gameOptionsButton.onSelected.AddListener(new UnityAction(this.OnGameOptions));
			}
			if (this.m_videoOptionsButton != null)
			{
				this.m_videoOptionsButton.onSelected.AddListener(new UnityAction(this.OnVideoOptions));
			}
			if (this.m_graphicsOptionsButton != null)
			{
				this.m_graphicsOptionsButton.onSelected.AddListener(new UnityAction(this.OnGraphicsOptions));
			}
			if (this.m_audioOptionsButton != null)
			{
				this.m_audioOptionsButton.onSelected.AddListener(new UnityAction(this.OnAudioOptions));
			}
			if (this.m_languageOptionsButton != null)
			{
				this.m_languageOptionsButton.onSelected.AddListener(new UnityAction(this.OnLanguageOptions));
			}
			if (this.m_controlOptionsButton != null)
			{
				this.m_controlOptionsButton.onSelected.AddListener(new UnityAction(this.OnControlOptions));
				// The control options button gets a listener but is hidden at start, so Controls
				// is only reached by code.
				this.m_controlOptionsButton.gameObject.SetActive(false);
			}
			// Assigning None runs the setter on purpose: it removes the back input and, by
			// default, hides all sub-menus. If Show already ran before Start, the state is not
			// None and is left alone.
			if (this.state == OptionsMenu.OptionsMenuState.None)
			{
				this.state = OptionsMenu.OptionsMenuState.None;
			}
		}

		public void Show()
		{
			this.state = OptionsMenu.OptionsMenuState.Main;
		}

		private void OnGameOptions()
		{
			this.state = OptionsMenu.OptionsMenuState.Game;
		}

		private void OnVideoOptions()
		{
			this.state = OptionsMenu.OptionsMenuState.Video;
		}

		private void OnGraphicsOptions()
		{
			this.state = OptionsMenu.OptionsMenuState.Graphics;
		}

		private void OnAudioOptions()
		{
			this.state = OptionsMenu.OptionsMenuState.Audio;
		}

		private void OnLanguageOptions()
		{
			this.state = OptionsMenu.OptionsMenuState.Language;
		}

		private void OnControlOptions()
		{
			this.state = OptionsMenu.OptionsMenuState.Controls;
		}

		/// <summary>
		/// The callback is stored so that returning to Main can rebuild the bar. The bar is cleared
		/// first, so it always holds exactly one Back option.
		/// </summary>
		public void PopulateCommands(UnityAction backCallback)
		{
			this.m_backCallback = backCallback;
			this.m_commandBar.Clear();
			this.m_commandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", backCallback, false);
		}

		public void OnBackPressed()
		{
			// Back is ignored while the player settings report that they still need initializing.
			if (Singleton<BCPlayerSettings>.Instance.needInitializeSettings)
			{
				return;
			}
			if (this.state != OptionsMenu.OptionsMenuState.Video)
			{
				if (this.state != OptionsMenu.OptionsMenuState.Graphics)
				{
					this.state = OptionsMenu.OptionsMenuState.Main;
				}
				else if (this.m_graphicsOptionsMenu.pendingChanges)
				{
					base.StartCoroutine(this.tryApplyGraphicsSettings());
				}
				else
				{
					this.state = OptionsMenu.OptionsMenuState.Main;
				}
			}
			else if (this.m_videoOptionMenu.pendingChanges)
			{
				base.StartCoroutine(this.tryApplyVideoSettings());
			}
			else
			{
				this.state = OptionsMenu.OptionsMenuState.Main;
			}
		}

		/// <summary>
		/// Polls once per frame until the video menu clears pendingChanges. If returnToOptions is
		/// false afterwards, the menu stays in Video.
		/// </summary>
		private IEnumerator tryApplyVideoSettings()
		{
			this.m_videoOptionMenu.TryApplyChanges();
			while (this.m_videoOptionMenu.pendingChanges)
			{
				yield return null;
			}
			if (this.m_videoOptionMenu.returnToOptions)
			{
				this.state = OptionsMenu.OptionsMenuState.Main;
			}
			yield break;
		}

		/// <summary>
		/// Same flow as the video coroutine, for the graphics menu.
		/// </summary>
		private IEnumerator tryApplyGraphicsSettings()
		{
			this.m_graphicsOptionsMenu.TryApplyChanges();
			while (this.m_graphicsOptionsMenu.pendingChanges)
			{
				yield return null;
			}
			if (this.m_graphicsOptionsMenu.returnToOptions)
			{
				this.state = OptionsMenu.OptionsMenuState.Main;
			}
			yield break;
		}

		/// <summary>
		/// Fetched lazily and cached, because the state setter may use it before anything else has.
		/// </summary>
		public AirshipUIContainer uiContainer
		{
			get
			{
				if (this.m_uiContainer == null)
				{
					this.m_uiContainer = base.GetComponent<AirshipUIContainer>();
				}
				return this.m_uiContainer;
			}
		}

		public AirshipButton languageOptionsButton
		{
			get
			{
				return this.m_languageOptionsButton;
			}
		}

		public LanguageOptionsMenu languageMenu
		{
			get
			{
				return this.m_languageOptionsMenu;
			}
		}

		[SerializeField]
		[Header("Buttons")]
		private AirshipButton m_gameOptionsButton;

		[SerializeField]
		private AirshipButton m_videoOptionsButton;

		[SerializeField]
		private AirshipButton m_graphicsOptionsButton;

		[SerializeField]
		private AirshipButton m_audioOptionsButton;

		[SerializeField]
		private AirshipButton m_controlOptionsButton;

		[SerializeField]
		private AirshipButton m_languageOptionsButton;

		[SerializeField]
		[Header("Windows")]
		private AirshipUIContainer m_mainOptionsMenu;

		[SerializeField]
		private AirshipButtonGroup m_mainOptionsButtonGroup;

		[SerializeField]
		private GameOptionsMenu m_gameOptionsMenu;

		[SerializeField]
		private VideoOptionsMenu m_videoOptionMenu;

		[SerializeField]
		private GraphicsOptionsMenu m_graphicsOptionsMenu;

		[SerializeField]
		private AudioOptionsMenu m_audioOptionsMenu;

		[SerializeField]
		private LanguageOptionsMenu m_languageOptionsMenu;

		[SerializeField]
		private VideoOptionsMenu m_controlOptionsMenu;

		[SerializeField]
		[Header("Other")]
		private CommandButtonBar m_commandBar;

		private AirshipUIContainer m_uiContainer;

		private UnityAction m_backCallback;

		private OptionsMenu.OptionsMenuState m_state;

		/// <summary>
		/// Defaults to true. A subclass can clear it to keep all sub-menu objects active and change
		/// only focus and commands.
		/// </summary>
		protected bool m_disableOnChange = true;

		/// <summary>
		/// None is the state before Show. Controls is reachable only through the hidden control
		/// button and has no sub-menu handling in the setter.
		/// </summary>
		protected enum OptionsMenuState
		{
			None,
			Main,
			Game,
			Video,
			Graphics,
			Audio,
			Language,
			Controls
		}
	}
}

/*
 * Runs a paged in-game manual where each serialized spread is a page GameObject with its own
 * indicator cloned from a template, and only one page is visible at a time. Awake builds the
 * indicators and scrollbar lists. OnEnable picks the active spreads: special ones are kept only
 * once the "deluxeManual" code reward is claimed. The first LateUpdate hides every page once. All
 * page changes go through the currentIndex setter, driven by the buttons or input actions, while
 * the vertical axis scrolls the current page and Back or a closed pause menu shuts the manual and
 * unloads its scene.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BC
{
public class GameManual : BehaviourSingleton<GameManual>
{
	/// <summary>
	/// Indexes m_activeSpreads, not m_spreads. The setter clamps, hides the old page and indicator,
	/// then shows the new page, loads its scrollbars, resets them and sets the localized title. An
	/// unchanged value redoes all of this: on the last of 3 pages, Right gives 3, which clamps to
	/// 2, so page 2 is hidden and shown again with its scrollbars reset. With no active spreads the
	/// clamp yields an out-of-range index and no page is shown.
	/// </summary>
	private int currentIndex
	{
		get
		{
			return this.m_currentIndex;
		}
		set
		{
			value = Mathf.Clamp(value, 0, this.m_activeSpreads.Count - 1);
			if (this.m_currentIndex >= 0 && this.m_currentIndex < this.m_activeSpreads.Count)
			{
				Spreads spreads = this.m_activeSpreads[this.m_currentIndex];
				this.m_activeSpreads[this.m_currentIndex].page.gameObject.SetActive(false);
				spreads.indicator.ActivePageView.SetActive(false);
				spreads.indicator.InactivePageView.SetActive(true);
			}
			this.m_currentIndex = value;
			this.currentScrollbars.Clear();
			if (this.m_currentIndex >= 0 && this.m_currentIndex < this.m_activeSpreads.Count)
			{
				Spreads spreads2 = this.m_activeSpreads[this.m_currentIndex];
				this.m_activeSpreads[this.m_currentIndex].page.gameObject.SetActive(true);
				spreads2.indicator.ActivePageView.SetActive(true);
				spreads2.indicator.InactivePageView.SetActive(false);
				this.currentScrollbars.AddRange(spreads2.scrollbars);
				using (List<Scrollbar>.Enumerator enumerator = this.currentScrollbars.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Scrollbar scrollbar = enumerator.Current;
						// Each scrollbar of the newly shown page is set to 1, so a page always
						// opens at the same scroll position.
						scrollbar.value = 1f;
					}
				}
				this.m_pageTitle.text = Singleton<Localization>.Instance.Get(spreads2.titleId);
			}
		}
	}

	private Player playerInput { get; set; }

	private List<Scrollbar> currentScrollbars { get; set; }

	private List<GameManualPageIndicator> pageIndicators { get; set; }

	/// <summary>
	/// Runs before OnEnable. Pages are activated and their scrollbars gathered, inactive ones
	/// included. One indicator per spread is cloned beside its template, so pageIndicators[i]
	/// matches m_spreads[i], which OnEnable relies on.
	/// </summary>
	private void Awake()
	{
		BehaviourSingleton<GameManual>.RegisterSingletonInstance(this);
		this.currentScrollbars = new List<Scrollbar>();
		this.pageIndicators = new List<GameManualPageIndicator>();
		this.m_pageIndicatorTemplate.gameObject.SetActive(false);
		this.m_specialPageIndicatorTemplate.gameObject.SetActive(false);
		for (int i = 0; i < this.m_spreads.Count; i++)
		{
			this.m_spreads[i].page.SetActive(true);
			this.m_spreads[i].scrollbars = new List<Scrollbar>();
			this.m_spreads[i].scrollbars.AddRange(this.m_spreads[i].page.GetComponentsInChildren<Scrollbar>(true));
			GameManualPageIndicator gameManualPageIndicator;
			if (this.m_spreads[i].specialPage)
			{
				gameManualPageIndicator = UnityEngine.Object.Instantiate<GameManualPageIndicator>(this.m_specialPageIndicatorTemplate, this.m_specialPageIndicatorTemplate.transform.parent);
			}
			else
			{
				gameManualPageIndicator = UnityEngine.Object.Instantiate<GameManualPageIndicator>(this.m_pageIndicatorTemplate, this.m_pageIndicatorTemplate.transform.parent);
			}
			this.m_spreads[i].indicator = gameManualPageIndicator;
			gameManualPageIndicator.gameObject.SetActive(true);
			gameManualPageIndicator.ActivePageView.SetActive(false);
			gameManualPageIndicator.InactivePageView.SetActive(true);
			this.pageIndicators.Add(gameManualPageIndicator);
		}
		this.m_moveLeftButton.onSelected.AddListener(new UnityAction(this.OnLeftClicked));
		this.m_moveRightButton.onSelected.AddListener(new UnityAction(this.OnRightClicked));
		this.m_backButton.onSelected.AddListener(new UnityAction(this.OnBackClicked));
	}

	private void Start()
	{
		this.playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
	}

	/// <summary>
	/// Rebuilds the active list each time the manual is shown, hiding the indicator of every
	/// special spread that is left out. Index 0 is then applied, so the first active page shows
	/// with its title.
	/// </summary>
	private void OnEnable()
	{
		this.m_activeSpreads.Clear();
		bool flag = BaseRecord<CodeRewardsRecord>.Find("deluxeManual").IsClaimed();
		this.m_specialEditionLabel.SetActive(flag);
		for (int i = 0; i < this.m_spreads.Count; i++)
		{
			if (!this.m_spreads[i].specialPage || flag)
			{
				this.m_activeSpreads.Add(this.m_spreads[i]);
				this.pageIndicators[i].gameObject.SetActive(true);
			}
			else
			{
				this.pageIndicators[i].gameObject.SetActive(false);
			}
		}
		this.currentIndex = 0;
		this.m_focusObject.TakeFocus();
	}

	/// <summary>
	/// Only on the first LateUpdate, every page is hidden, since all stayed active from Awake, and
	/// index 0 is applied again so only the first active page remains visible.
	/// </summary>
	private void LateUpdate()
	{
		if (!this.m_init)
		{
			for (int i = 0; i < this.m_spreads.Count; i++)
			{
				this.m_spreads[i].page.SetActive(false);
			}
			this.currentIndex = 0;
			this.m_init = true;
		}
	}

	private void OnDestroy()
	{
		BehaviourSingleton<GameManual>.DeregisterSingletonInstance(this);
	}

	/// <summary>
	/// Only the Default and WorldMap schemes stay unsuppressed each frame. If the pause menu is no
	/// longer shown, the manual closes itself. At most one of Back, left and right is handled per
	/// frame, in that order, and a handled press skips scrolling for that frame.
	/// </summary>
	private void Update()
	{
		Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default | InputSchemeType.WorldMap);
		if (!UIBehaviourSingleton<PauseMenu>.Instance.IsShown())
		{
			this.OnBackClicked();
			return;
		}
		if (this.playerInput == null)
		{
			return;
		}
		if (this.playerInput.GetButtonDown(RewiredConsts.Action.Back))
		{
			this.OnBackClicked();
			return;
		}
		if (this.playerInput.GetButtonDown(RewiredConsts.Action.Game_Manual_Left))
		{
			this.OnLeftClicked();
			return;
		}
		if (this.playerInput.GetButtonDown(RewiredConsts.Action.Game_Manual_Right))
		{
			this.OnRightClicked();
			return;
		}
		// Only the sign of the axis counts. On each frame it is held, every scrollbar of the
		// current page moves by m_scrollbarMoveSpeed (0.05 by default), rising for positive input
		// and falling for negative.
		float axis = this.playerInput.GetAxis(RewiredConsts.Action.Menu_Vertical);
		if (axis > 0f)
		{
			foreach (Scrollbar scrollbar in this.currentScrollbars)
			{
				scrollbar.value += this.m_scrollbarMoveSpeed;
			}
		}
		else if (axis < 0f)
		{
			foreach (Scrollbar scrollbar2 in this.currentScrollbars)
			{
				scrollbar2.value -= this.m_scrollbarMoveSpeed;
			}
		}
	}

	private void OnLeftClicked()
	{
		this.m_moveLeftButton.selected = false;
		this.currentIndex--;
	}

	private void OnRightClicked()
	{
		this.m_moveRightButton.selected = false;
		this.currentIndex++;
	}

	/// <summary>
	/// Deactivates the manual, then unloads the scene that contains it asynchronously. Both Update
	/// and the back button end here.
	/// </summary>
	private void OnBackClicked()
	{
		this.m_backButton.selected = false;
		base.gameObject.SetActive(false);
		SceneManager.UnloadSceneAsync(base.gameObject.scene.name);
	}

	[Header("Templates")]
	[SerializeField]
	private GameManualPageIndicator m_pageIndicatorTemplate;

	[SerializeField]
	private GameManualPageIndicator m_specialPageIndicatorTemplate;

	[SerializeField]
	private AirshipUIComponent m_focusObject;

	[SerializeField]
	private AirshipButton m_moveLeftButton;

	[SerializeField]
	private AirshipButton m_moveRightButton;

	[SerializeField]
	private AirshipButton m_backButton;

	[SerializeField]
	private GameObject m_specialEditionLabel;

	[SerializeField]
	private TextMeshProUGUI m_pageTitle;

	private bool m_init;

	[Header("Settings")]
	[SerializeField]
	private float m_scrollbarMoveSpeed = 0.05f;

	[Header("Pages")]
	[SerializeField]
	private List<Spreads> m_spreads = new List<Spreads>();

	private List<Spreads> m_activeSpreads = new List<Spreads>();

	private int m_currentIndex = -1;
}
}

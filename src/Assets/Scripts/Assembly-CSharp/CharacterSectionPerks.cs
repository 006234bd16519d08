/*
 * Runs the perks section of the character page. It shows the selected hero's used, total and
 * remaining perk points, a row of category buttons, the learned selectable perks of the current
 * category, and a detail pane for the focused perk. Editing, enabling, the character-select event
 * and perk toggles only set three dirty flags. Update then redraws points, categories and perks in
 * that order and clears each flag after its own redraw. A category redraw reselects a category and
 * marks perks dirty, so the perk list is redrawn in the same pass. Perk buttons are created on
 * demand and reused.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
	public class CharacterSectionPerks : UIBehaviour, ICharacterPageSection
	{
		public AirshipUIContainer uiContainer { get; private set; }

		public CharacterPageUI.CharacterPageSection section
		{
			get { return CharacterPageUI.CharacterPageSection.Perks; }
		}

		public bool visible
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		/// <summary>
		/// The hero is fetched from the CharacterPageUI singleton on every access, so these point
		/// getters follow whichever hero that page currently has selected.
		/// </summary>
		public FighterStats selectedHero { get { return UIBehaviourSingleton<CharacterPageUI>.Instance.selectedHero; } }
		public int currentUsedPoints { get { return selectedHero.usedPerkPoints; } }
		public int currentTotalPoints { get { return selectedHero.totalPerkPoints; } }
		public int currentRemainingPoints { get { return selectedHero.remainingPerkPoints; } }

		/// <summary>
		/// The setter marks all three parts dirty because perk interactivity and the visibility of
		/// empty perk slots in UpdatePerksVisual depend on this flag.
		/// </summary>
		public bool canEdit
		{
			get { return m_canEdit; }
			set
			{
				m_canEdit = value;
				MarkPointsDirty();
				MarkCategoriesDirty();
				MarkPerksDirty();
			}
		}

		/// <summary>
		/// Both statics are shared by every instance and filled once by InitLoads, guarded by their
		/// null checks.
		/// </summary>
		static LocString pointsRemainingLoc;
		public static Dictionary<PerkRecord.PerkCategory, ResourceRef<Sprite>> perkCategorySprites;

		protected override void Awake()
		{
			base.Awake();

			InitLoads();

			m_categoryUIs = new List<PerkCategoryUI>();
			m_perkUIs = new List<PerkSingleUI>();

			uiContainer = GetComponent<AirshipUIContainer>();

			// The text components are found by searching descendants for a child name. If the
			// child is not found, the property stays null.
			var currHeroPoints = gameObject.FindChildByName("PBonusHeader_PointValue", true);
			if (currHeroPoints != null)
			{
				currHeroPointsText = currHeroPoints.GetComponent<TMPro.TextMeshProUGUI>();
			}

			var currHeroPointsRemaining = gameObject.FindChildByName("PBonusHeader_RemainingValue", true);
			if (currHeroPointsRemaining != null)
			{
				currHeroPointsRemainingText = currHeroPointsRemaining.GetComponent<TMPro.TextMeshProUGUI>();
			}

			var detailName = gameObject.FindChildByName("PerkDescription_Name", true);
			if (detailName != null)
			{
				currPerkDetailName = detailName.GetComponent<TMPro.TextMeshProUGUI>();
			}

			var detailBody = gameObject.FindChildByName("PerkDescription_Body", true);
			if (detailBody != null)
			{
				currPerkDetailDesc = detailBody.GetComponent<TMPro.TextMeshProUGUI>();
			}

			// Going through the setter rather than the field marks everything dirty, so the first
			// Update draws the whole section.
			canEdit = true;
		}

		protected override void Start()
		{
			base.Start();

			// Category buttons are the existing children of the group. Each lambda captures its
			// own pui and reads pui.category when the button is selected, so it picks up
			// categories assigned later by SetCategory.
			foreach (var item in m_categoriesButtonGroup.GetChildren())
			{
				var pui = item.GetComponent<PerkCategoryUI>();
				pui.button.onSelected.AddListener(() => { OnCategorySelected(pui.category); });
				m_categoryUIs.Add(pui);
			}
			// Both focusing and hovering a bonus perk show its details in the shared detail pane.
			m_bonusPerksSection.onFocused.AddListener(OnBonusPerkFocused);
			m_bonusPerksSection.onHover.AddListener(OnBonusPerkFocused);

			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("characterUICharacterSelect", OnCharacterChanged);
			// OnEnable runs before Start on the first activation, so this flag keeps OnEnable from
			// calling Update before the category buttons have been wired.
			m_initialized = true;

			// Update is called directly so the first draw happens now rather than on the next
			// frame.
			Update();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			MarkPointsDirty();
			MarkCategoriesDirty();
			MarkPerksDirty();

			// selectedHero goes through the CharacterPageUI singleton, so no redraw is attempted
			// until that singleton exists.
			if (UIBehaviourSingleton<CharacterPageUI>.Exists && m_initialized)
				Update();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// This removes the listener added in Start.
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("characterUICharacterSelect", OnCharacterChanged);
		}

		public void TakeFocus()
		{
			m_perksButtonGroup.TakeFocus();
		}

		public void RegisterPageInputEvents(AirshipUIContainer container)
		{
			// Pressing input 80 cycles to the next category through OnSwapCategory.
			container.AddInputCallback(80, UIKeyState.Pressed, OnSwapCategory);
		}

		public void DeegisterPageInputEvents(AirshipUIContainer container)
		{
			container.RemoveInputCallback(80, UIKeyState.Pressed, OnSwapCategory);
		}

		/// <summary>
		/// The sprite path is built from the enum name. For example, category Wanderer loads
		/// "ui_icons|UI_Perks_Category_Wanderer". Each loaded sprite gets an AddRef.
		/// </summary>
		public void InitLoads()
		{
			if (perkCategorySprites == null)
			{
				perkCategorySprites = new Dictionary<PerkRecord.PerkCategory, ResourceRef<Sprite>>();
				var enums = System.Enum.GetValues(typeof(PerkRecord.PerkCategory));
				foreach (var enm in enums)
				{
					var category = (PerkRecord.PerkCategory)enm;
					perkCategorySprites.Add((PerkRecord.PerkCategory)enm, Singleton<ResourceSystem>.Instance.Load<Sprite>(string.Format("ui_icons|UI_Perks_Category_{0}", category.ToString())));
					perkCategorySprites[category].AddRef();
				}
			}

			if (pointsRemainingLoc == null)
			{
				pointsRemainingLoc = new LocString("BookUI/PerksUI/PointsRemaining");
			}
		}

		/// <summary>
		/// The event payload is ignored; any character change simply redraws everything on the next
		/// Update.
		/// </summary>
		void OnCharacterChanged(GenericContainer data)
		{
			MarkPointsDirty();
			MarkCategoriesDirty();
			MarkPerksDirty();
		}

		void MarkPointsDirty()
		{
			m_isPointsDirty = true;
		}

		void MarkCategoriesDirty()
		{
			m_isCategoriesDirty = true;
		}

		void MarkPerksDirty()
		{
			m_isPerksDirty = true;
		}

		/// <summary>
		/// With 3 used and 5 total, the header shows "3/5". If 2 points remain, the remaining label
		/// is shown and formatted with 2. With 0 remaining, the label is hidden.
		/// </summary>
		void UpdatePointsVisual()
		{
			currHeroPointsText.text = string.Format("{0}/{1}", currentUsedPoints, currentTotalPoints);
			if (currentRemainingPoints > 0)
			{
				currHeroPointsRemainingText.gameObject.SetActive(true);
				currHeroPointsRemainingText.text = string.Format(pointsRemainingLoc, currentRemainingPoints);
			}
			else
			{
				currHeroPointsRemainingText.gameObject.SetActive(false);
			}
		}

		void OnSwapCategory()
		{
			// The index wraps around. With 4 children and index 3 selected, (3 + 1) % 4 = 0
			// selects the first category.
			int newSelected = (m_categoriesButtonGroup.selectedIndex + 1) % m_categoriesButtonGroup.GetChildCount();
			m_categoriesButtonGroup.SelectButtonByIndex(newSelected);
		}

		/// <summary>
		/// A new category repopulates the bonus section and marks perks dirty. For an unchanged
		/// category, the bonus section is repopulated only while categories are dirty, as when
		/// UpdateCategoriesVisual calls this after a hero change. The matching button is then
		/// marked selected; the loop stops at the first match.
		/// </summary>
		void OnCategorySelected(PerkRecord.PerkCategory category)
		{
			if (m_currentCategory != category)
			{
				m_currentCategory = category;
				m_bonusPerksSection.Populate(selectedHero, m_currentCategory);
				MarkPerksDirty();
			}
			else if (m_isCategoriesDirty)
			{
				m_bonusPerksSection.Populate(selectedHero, m_currentCategory);
			}

			foreach (var categoryUI in m_categoryUIs)
			{
				if (categoryUI.category == m_currentCategory)
				{
					categoryUI.button.selected = true;
					break;
				}
			}
		}

		/// <summary>
		/// Categories fill the first category UIs in order and the rest are hidden.
		/// m_isCategoriesDirty is still true during this call because Update clears it afterwards,
		/// so OnCategorySelected repopulates even when the category is unchanged.
		/// </summary>
		void UpdateCategoriesVisual()
		{
			var allPerkCategories = selectedHero.GetAllPerkCategories();

			//Update categories
			int i;
			for (i = 0; i < allPerkCategories.Count; i++)
			{
				m_categoryUIs[i].SetCategory(allPerkCategories[i]);
				m_categoryUIs[i].gameObject.SetActive(true);
			}

			for (; i < m_categoryUIs.Count; i++)
			{
				m_categoryUIs[i].gameObject.SetActive(false);
			}

			// With no categories, Wanderer is selected as the fallback.
			if (allPerkCategories.Count > 0)
			{
				OnCategorySelected(m_categoryUIs[0].category);
			}
			else
			{
				OnCategorySelected(PerkRecord.PerkCategory.Wanderer);
			}

			MarkPerksDirty();
		}

		/// <summary>
		/// The focused slot is remembered so UpdatePerksVisual can refresh the detail pane after it
		/// reassigns perks to slots.
		/// </summary>
		void OnPerkFocused(PerkSingleUI perkUI)
		{
			m_currentPerkUI = perkUI;
			SetPerkData(m_currentPerkUI != null ? m_currentPerkUI.perkInstance : null);
		}

		void OnBonusPerkFocused(PerkBonusDescUI perkUI)
		{
			SetPerkData(perkUI != null ? perkUI.perkInstance : null);
		}

		/// <summary>
		/// A null instance clears both detail texts.
		/// </summary>
		void SetPerkData(PerkInstance perkInstance)
		{
			if (perkInstance != null)
			{
				currPerkDetailName.text = perkInstance.record.name;
				currPerkDetailDesc.text = perkInstance.CalculateDescription(selectedHero);
			}
			else
			{
				currPerkDetailName.text = string.Empty;
				currPerkDetailDesc.text = string.Empty;
			}
		}

		/// <summary>
		/// Turning a perk on that ActivatePerk refuses reverts the toggle and leaves points
		/// untouched. Turning one off always deactivates it. The bonus section is repopulated in
		/// every case.
		/// </summary>
		void OnPerkToggled(PerkSingleUI perkUI)
		{
			if (perkUI.selected)
			{
				if (selectedHero.ActivatePerk(perkUI.perkInstance.record))
				{
					MarkPerksDirty();
					MarkPointsDirty();
				}
				else
				{
					perkUI.selected = false;
				}
			}
			else
			{
				selectedHero.DeactivatePerk(perkUI.perkInstance.record);
				MarkPerksDirty();
				MarkPointsDirty();
			}

			m_bonusPerksSection.Populate(selectedHero, m_currentCategory);
		}

		/// <summary>
		/// The slot pool grows to the count of all selectable perks in the category, not just
		/// learned ones, and never shrinks. Learned perks fill the first slots.
		/// </summary>
		void UpdatePerksVisual()
		{
			var learnedSelectablePerks = selectedHero.GetLearnedPerkInstances(m_currentCategory, PerkRecord.PerkType.Selectable);
			int maxCount = selectedHero.GetAllPerkInstances(m_currentCategory, PerkRecord.PerkType.Selectable).Count;

			while (m_perkUIs.Count < maxCount)
			{
				GameObject go = m_perksButtonGroup.AddButtonReturnGameObject(null);
				var pui = go.GetComponent<PerkSingleUI>();
				// Each lambda captures its own pui, so toggle, focus and hover report the slot
				// that raised them.
				pui.onSelectUpdate.AddListener(() => { OnPerkToggled(pui); });
				pui.button.onFocused.AddListener(() => { OnPerkFocused(pui); });
				pui.button.onHovering.AddListener(() => { OnPerkFocused(pui); });
				m_perkUIs.Add(pui);
			}

			//Update perks
			int i;
			// Example: with 2 points remaining and editing allowed, an inactive perk costing 3 is
			// not interactable, one costing 2 is, and an active perk always is.
			for (i = 0; i < learnedSelectablePerks.Count; i++)
			{
				//Cannot use the perk if the player can't edit, and the perk is not currently active and can't be afforded
				m_perkUIs[i].SetPerk(learnedSelectablePerks[i], canEdit && (learnedSelectablePerks[i].active || learnedSelectablePerks[i].record.selectPointCost <= currentRemainingPoints));

				m_perkUIs[i].gameObject.SetActive(true);
			}

			// Unused slots are cleared and shown as empty slots only while editing is allowed.
			for (; i < m_perkUIs.Count; i++)
			{
				m_perkUIs[i].gameObject.SetActive(canEdit);
				m_perkUIs[i].SetPerk(null, false);
			}

			// The detail pane is refreshed for the remembered slot because its perk may have
			// changed. A null slot clears the pane.
			OnPerkFocused(m_currentPerkUI);
		}

		/// <summary>
		/// The order matters: a categories redraw marks perks dirty, and the perks check coming
		/// last picks that up in the same frame.
		/// </summary>
		void Update()
		{
			if (m_isPointsDirty)
			{
				UpdatePointsVisual();
				m_isPointsDirty = false;
			}
			if (m_isCategoriesDirty)
			{
				UpdateCategoriesVisual();
				m_isCategoriesDirty = false;
			}
			if (m_isPerksDirty)
			{
				UpdatePerksVisual();
				m_isPerksDirty = false;
			}
		}

		FighterStats m_selectedHero;

		TextMeshProUGUI currHeroPointsText { get; set; }
		TextMeshProUGUI currHeroPointsRemainingText { get; set; }

		TextMeshProUGUI currPerkDetailName { get; set; }
		TextMeshProUGUI currPerkDetailDesc { get; set; }

		[SerializeField]
		AirshipButtonGroup m_categoriesButtonGroup;
		[SerializeField]
		AirshipButtonGroup m_perksButtonGroup;

		[SerializeField]
		PerksBonusUI m_bonusPerksSection;

		/// <summary>
		/// This holds the enum's default value until the first category selection.
		/// </summary>
		PerkRecord.PerkCategory m_currentCategory;
		/// <summary>
		/// This is null until a perk slot gains focus.
		/// </summary>
		PerkSingleUI m_currentPerkUI;

		bool m_canEdit;
		bool m_initialized;
		bool m_isPointsDirty;
		bool m_isCategoriesDirty;
		bool m_isPerksDirty;
		List<PerkCategoryUI> m_categoryUIs;
		List<PerkSingleUI> m_perkUIs;
	}
}

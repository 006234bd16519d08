/*
 * Lists a hero's combat cards in three button groups: actions (abilities with no energy cost),
 * spells (abilities with an energy cost) and battle bursts. A detail panel shows the focused
 * card's name, cost, cast time and description. Populate runs on enable, once the CharacterPageUI
 * singleton exists, and on the "characterUICharacterSelect" event. It filters cards by perks and
 * the limit pool, sorts each group, and passes them to PopulateAbilitiesVisuals, which grows a
 * group's buttons as needed and fills or blanks each slot. Focusing a button stores it as
 * selectedUI and fills the panel. Vertical scroll input moves the description.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	public class CharacterSectionCombatAbilities : UIBehaviour, ICharacterPageSection
	{
		[SerializeField]
		AirshipButtonGroup m_actionsButtonGroup;

		[SerializeField]
		AirshipButtonGroup m_spellsButtonGroup;

		[SerializeField]
		AirshipButtonGroup m_burstButtonGroup;

		#region ICharacterPageSection

		public bool visible
		{ 
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public CharacterPageUI.CharacterPageSection section 
		{ 
			get { return CharacterPageUI.CharacterPageSection.CombatAbilities; } 
		}

		#endregion


		public AirshipUIContainer uiContainer { get; private set; }
		public GameObject abilityInfo { get; private set; }
		GameObject burstDivider { get; set; }

		List<CombatAbilitySlotUI> actionSkillUIs { get; set; }
		List<CombatAbilitySlotUI> spellSkillUIs { get; set; }
		List<CombatAbilitySlotUI> burstSkillUIs { get; set; }
		CombatAbilitySlotUI selectedUI { get; set; }

		TMPro.TextMeshProUGUI abilityTitleLabel { get; set; }
		TMPro.TextMeshProUGUI abilityCostLabel { get; set; }
		TMPro.TextMeshProUGUI abilitySpeedLabel { get; set; }
		TMPro.TextMeshProUGUI abilityDescLabel { get; set; }
		AirshipUIScrollableBox abilityDescScroll { get; set; }

		/// <summary>
		/// Read from the page singleton on every access, so it follows the page's current hero.
		/// </summary>
		public FighterStats selectedHero
		{
			get { return UIBehaviourSingleton<CharacterPageUI>.Instance.selectedHero; }
		}

		/// <summary>
		/// Static, so every instance shares these; the first Awake creates them.
		/// </summary>
		static LocString manaCostLocString { get; set; }
		static LocString burstCostLocString { get; set; }

		protected override void Awake()
		{
			if (manaCostLocString == null)
				manaCostLocString = new LocString("CombatUI/ManaCost");

			if (burstCostLocString == null)
				burstCostLocString = new LocString("CombatUI/BurstCost");

			base.Awake();

			uiContainer = GetComponent<AirshipUIContainer>();
			abilityInfo = this.gameObject.FindChildByName("AbilityInfo");

			actionSkillUIs = new List<CombatAbilitySlotUI>();
			spellSkillUIs = new List<CombatAbilitySlotUI>();
			burstSkillUIs = new List<CombatAbilitySlotUI>();

			abilityTitleLabel = this.gameObject.FindChildByName("AbilityTitleLabel").GetComponent<TMPro.TextMeshProUGUI>();
			abilityCostLabel = this.gameObject.FindChildByName("AbilityCostLabel").GetComponent<TMPro.TextMeshProUGUI>();
			abilityDescLabel = this.gameObject.FindChildByName("AbilityDescLabel").GetComponent<TMPro.TextMeshProUGUI>();
			abilitySpeedLabel = this.gameObject.FindChildByName("AbilitySpeedLabel").GetComponent<TMPro.TextMeshProUGUI>();
			abilityDescScroll = this.gameObject.FindChildByName("DescScrollingList").GetComponent<AirshipUIScrollableBox>();

			burstDivider = this.gameObject.FindChildByName("BurstDivider");
		}

		protected override void Start()
		{
			base.Start();

			// Positive and negative presses of Menu_Scroll_Vertical map to OnScrollUp and
			// OnScrollDown on the container found in Awake.
			uiContainer.AddInputCallback((int)RewiredConsts.Action.Menu_Scroll_Vertical, UIKeyState.Pressed, UIAxisDirection.Positive, OnScrollUp);
			uiContainer.AddInputCallback((int)RewiredConsts.Action.Menu_Scroll_Vertical, UIKeyState.Pressed, UIAxisDirection.Negative, OnScrollDown);

			// Removed only in OnDestroy, so the listener stays registered while the section is
			// hidden.
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("characterUICharacterSelect", OnCharacterChanged);
		}


		protected override void OnEnable()
		{
			base.OnEnable();

			// The section can be enabled before the page singleton exists, and Populate reads the
			// hero through it.
			if (UIBehaviourSingleton<CharacterPageUI>.Exists)
				Populate();
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// With this cleared, the next Populate hides the detail panel instead of reshowing the
			// last focused ability.
			selectedUI = null;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("characterUICharacterSelect", OnCharacterChanged);
		}

		#region ICharacterPageSection
		public void TakeFocus()
		{
			uiContainer.TakeFocus();
		}

		public void RegisterPageInputEvents(AirshipUIContainer container)
		{

		}

		public void DeegisterPageInputEvents(AirshipUIContainer container)
		{

		}
		#endregion

		void OnCharacterChanged(GenericContainer data)
		{
			Populate();
		}

		/// <summary>
		/// Adds buttons until the group has at least num children and never removes any. For
		/// example, a group with 2 children and num 5 gets three AddButton calls.
		/// </summary>
		void PrepopulateSkillUIs(AirshipButtonGroup buttonGroup, List<CombatAbilitySlotUI> list, int num)
		{
			while (buttonGroup.GetChildCount() < num)
			{
				var newButton = buttonGroup.AddButton();
				var skillSlot = newButton.GetComponent<CombatAbilitySlotUI>();

				// skillSlot is declared inside the loop, so each lambda captures its own slot.
				newButton.onFocused.AddListener(()=> OnFocusedOnAbility(skillSlot));
				// Selection is undone at once; these buttons only drive focus and the detail
				// panel.
				newButton.onSelected.AddListener(()=> newButton.selected = false);
				newButton.gameObject.SetActive(false);
				list.Add(skillSlot);
			}
		}

		void OnFocusedOnAbility(CombatAbilitySlotUI ui)
		{
			selectedUI = ui;
			ShowAbilityDetails(ui.record);
		}

		void ShowAbilityDetails(AbilityRecord record)
		{
			if (record != null)
			{
				abilityInfo.SetActive(true);
				abilityTitleLabel.text = record.name;

				// A throwaway instance, built with a null first argument, used only to compute the
				// hero-specific description.
				var instance = new AbilityInstance(null, record);
				abilityDescLabel.text = instance.CalculateDescription(selectedHero);
				abilityDescScroll.ResetScroll();

				// Burst cost wins over mana cost. limitCost is divided by 100, so 150 formats as
				// 1.5. With neither cost, the label is empty.
				abilityCostLabel.text = record.limitCost > 0 ? burstCostLocString.Format(record.limitCost / 100f) :
										record.energyCost > 0 ? manaCostLocString.Format(record.energyCost) : string.Empty;

				// The localization key ends in the cast time value, giving one key per cast time.
				abilitySpeedLabel.text = Localization.Instance.Get(string.Format("CombatUI/AbilityCastTime/{0}", instance.record.castTime));
			}
			else
			{
				abilityInfo.SetActive(false);
			}
		}

		/// <summary>
		/// Ascending requiredLevel. List.Sort is not stable, so cards with equal levels may come
		/// out in any order.
		/// </summary>
		int SortByLevel(AbilityRecord a, AbilityRecord b)
		{
			if (a.requiredLevel < b.requiredLevel)
			{
				return -1;
			}
			else if (a.requiredLevel > b.requiredLevel)
			{
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Ascending limitCost, with the same tie behaviour as SortByLevel.
		/// </summary>
		static int SortByBurst(AbilityRecord a, AbilityRecord b)
		{
			if (a.limitCost < b.limitCost)
			{
				return -1;
			}
			else if (a.limitCost > b.limitCost)
			{
				return 1;
			}

			return 0;
		}

		void PopulateAbilitiesVisuals(List<AbilityRecord> records, List<CombatAbilitySlotUI> slots, AirshipButtonGroup buttonGroup)
		{
			PrepopulateSkillUIs(buttonGroup, slots, records.Count);

			// Slots beyond the record count are blanked, which clears leftovers from a hero with
			// more cards. For example, 3 records and 5 slots blank slots 3 and 4.
			for (int i = 0; i < slots.Count; ++i)
			{
				if (i < records.Count)
					slots[i].Populate(records[i], selectedHero.HasUnlockedAbility(records[i]));
				else
					slots[i].Populate(null, false);
			}
		}

		void Populate()
		{
			if (selectedHero != null)
			{
				#region cards

				var filteredCards = new List<AbilityRecord>();

				foreach (var card in selectedHero.record.cards)
				{
					// A card is kept if its required perk is active or absent, and its disallowed
					// perk is absent or inactive. Burst cards are kept only when maxHeroLimitPool
					// is above zero.
					if ((card.requiredPerk == null || selectedHero.HasActivePerk(card.requiredPerk)) &&
						(card.disallowedPerk == null || !selectedHero.HasActivePerk(card.disallowedPerk)) &&
						(card.cardType != AbilityRecord.CardType.BattleBurst || Singleton<GameState>.Instance.maxHeroLimitPool > 0f))
					{
						filteredCards.Add(card);
					}
				}

				//ACTIONS
				var actionCards = filteredCards.FindAll(s => s.cardType == AbilityRecord.CardType.Ability && s.energyCost == 0);

				actionCards.Sort(SortByLevel);

				PopulateAbilitiesVisuals(actionCards, actionSkillUIs, m_actionsButtonGroup);

				//SPELLS
				var spellCards = filteredCards.FindAll(s => s.cardType == AbilityRecord.CardType.Ability && s.energyCost > 0);
				spellCards.Sort(SortByLevel);
				PopulateAbilitiesVisuals(spellCards, spellSkillUIs, m_spellsButtonGroup);


				//BURST
				int numBurstLevels = ProgressionRecord.GetBurstLevelsUnlocked();

				// With no burst levels unlocked, the divider and the whole burst group are hidden
				// and its slots are left as they were.
				if (numBurstLevels > 0)
				{
					burstDivider.SetActive(true);
					m_burstButtonGroup.gameObject.SetActive(true);

					var burstCards = filteredCards.FindAll(s => s.cardType == AbilityRecord.CardType.BattleBurst && numBurstLevels > 0);
					burstCards.Sort(SortByBurst);
					PopulateAbilitiesVisuals(burstCards, burstSkillUIs, m_burstButtonGroup);
				}
				else
				{
					burstDivider.SetActive(false);
					m_burstButtonGroup.gameObject.SetActive(false);
				}


				#endregion
			}

			// Slot objects are reused, so after a hero change a still-focused slot shows the new
			// hero's card in that position.
			if (selectedUI != null && selectedUI.record != null)
				ShowAbilityDetails(selectedUI.record);
			else
			{
				selectedUI = null;
				ShowAbilityDetails(null);
			}

		}

		void OnScrollUp()
		{
			// Each press moves the scroll by a fixed 0.1.
			abilityDescScroll.AddVerticalScrollValue(0.1f);
		}

		void OnScrollDown()
		{
			abilityDescScroll.AddVerticalScrollValue(-0.1f);
		}

	}

}

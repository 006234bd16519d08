/*
 * Builds a bestiary entry page for one fighter record. Setting fighterRecord or enabling the
 * component marks the page dirty, Update then rebuilds every panel through UpdateVisual, and
 * LateUpdate resets the stats scroll. Rows are pooled: each Grab, Create or Add helper reuses the
 * instance at its current index or clones its hidden template, and ClearVisuals hides every row
 * and resets the indices. Stats and text show HiddenValueString until the record reports that
 * piece of knowledge as unlocked. After an enable, the stats scroll box stays hidden until the
 * next LateUpdate, which shows it and takes input focus.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace BC {
	public class BestiaryUIEntry : UIBehaviourSingleton<BestiaryUIEntry> {
		/// <summary>
		/// Static, so all instances share it; it is created in the first Awake that finds it null
		/// and is kept from then on.
		/// </summary>
		static public LocString HiddenValueString { get; private set; }

		[SerializeField]
		ModelViewer m_modelViewer;
		[SerializeField]
		Color m_completeProgressBarTickColor = new Color(.9f, .9f, .2f);
		[SerializeField]
		Color m_incompleteProgressBarTickColor = new Color(1, 1, 1);
		[SerializeField]
		ProgressBarTickUI m_cKProgressBarTickTemplate;
		[SerializeField]
		BookUIAbilityUI m_abilityEntryTemplate;
		[SerializeField]
		GameObject m_abilitySeparatorTemplate;
		[SerializeField]
		HeroStatUI m_statUITemplate;
		[SerializeField]
		FighterStatBarUI m_statUIBarTemplate;
		[SerializeField]
		BestiaryLootUI m_lootUITemplate;
		[SerializeField]
		BookUIPerkUI m_perkUITemplate;
		[SerializeField]
		Animator m_loadingSpinner;

		[SerializeField]
		AirshipUIScrollableBox m_statsScrollingBox;
		/// <summary>
		/// Read by index together with combatProgressStringKeys in AddCKTick, so both arrays must
		/// keep the same length and order; UpdateVisual draws one tick per entry here.
		/// </summary>
		FighterRecord.CombatKnowledge[] combatProgressKeyPoints = new FighterRecord.CombatKnowledge[]{
			FighterRecord.CombatKnowledge.Description,
			FighterRecord.CombatKnowledge.CombatAbilityNames,
			FighterRecord.CombatKnowledge.HP,
		};
		string[] combatProgressStringKeys = new string[]{
			"BookUI/ProgressBasicInfo",
			"BookUI/ProgressAbilityNames",
			"BookUI/ProgressStatsAndAbilities",
		};
		List<ProgressBarTickUI> m_cKProgressTicks;
		List<BookUIAbilityUI> m_abilityUIs;
		List<GameObject> m_abilitySeparators;
		List<HeroStatUI> m_statUIs;
		List<FighterStatBarUI> m_statBarUIs;
		List<BestiaryLootUI> m_lootUIs;
		List<BookUIPerkUI> m_perkListUIs;
		/// <summary>
		/// Two flags so that one change triggers one rebuild in Update and one scroll reset in
		/// LateUpdate; each phase clears only its own flag.
		/// </summary>
		bool m_isDirty;
		bool m_isDirtyLateUpdate;

		AirshipUIContainer uiContainer { get; set; }

		GameObject headerDungeonAbilitiesObj { get; set; }
		GameObject headerCombatAbilitiesObj { get; set; }
		GameObject headerDropsObj { get; set; }
		GameObject headerPerksObj { get; set; }

		GameObject combatAbilitiesObj { get; set; }
		GameObject dungeonAbilitiesObj { get; set; }
		GameObject dropsObj { get; set; }
		GameObject perksObj { get; set; }

		/* Page header */
		TextMeshProUGUI beastNameLabel { get; set; }
		TextMeshProUGUI beastDescLabel { get; set; }
		TextMeshProUGUI beastLocLabel { get; set; }
		TextMeshProUGUI beastDungeonAbilitiesLabel { get; set; }
		RectTransform knowledgeTicksArea { get; set; }
		ProgressBar ckProgressBar { get; set; }
		HeroStatUI numKilledUI { get; set; }

		/// <summary>
		/// Caps for the stat bars: ShowStatBar divides the base stat by the cap and clamps the
		/// result to 1, so attack 50 against 100 fills half the bar and anything at or above the
		/// cap fills it.
		/// </summary>
		[SerializeField]
		int m_maxHealth = 80;
		[SerializeField]
		int m_maxAttack = 100;
		[SerializeField]
		int m_maxDefense = 400;
		[SerializeField]
		int m_maxMagicDefense = 400;
		[SerializeField]
		int m_maxXP = 4000;
		[SerializeField]
		int m_maxGold = 10;

		/// <summary>
		/// Index of the next unused pooled element in each list; ClearVisuals sets them to zero and
		/// the matching helper advances them.
		/// </summary>
		int m_currentTickIndex;
		int m_currentAbilityIndex;
		int m_currentAbilitySeparatorIndex;
		int m_currentStatIndex;
		int m_currentStatBarIndex;
		int m_currentLootIndex;
		int m_currentPerkIndex;
		/// <summary>
		/// Set by OnEnable and cleared by the first LateUpdate after it.
		/// </summary>
		bool m_enableInit;

		int m_currentNumberKilled;
		int m_lastNumKilledSeen;

		LocString hpLocString;
		LocString attackLocString;
		LocString defenseLocString;
		LocString magDefenseLocString;
		LocString goldLocString;
		LocString xpLocString;

		FighterRecord m_fighterRecord;

		/// <summary>
		/// The setter dirties only on a different reference, so assigning the current record again
		/// does not rebuild the page.
		/// </summary>
		public FighterRecord fighterRecord { 
			get { return m_fighterRecord; }
			set {
				if(m_fighterRecord != value) {
					m_fighterRecord = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Calling Update directly rebuilds the page in the same frame as the enable rather than on
		/// the next Update; the scroll box is hidden until LateUpdate shows it.
		/// </summary>
		protected override void OnEnable() {
			base.OnEnable();
			m_enableInit = true;
			m_modelViewer.gameObject.SetActive(true);
			m_statsScrollingBox.gameObject.SetActive(false);
			SetDirty();
			this.Update();
		}
		protected override void OnDisable() {
			base.OnDisable();
			m_modelViewer.gameObject.SetActive(false);
		}
		/// <summary>
		/// The pools must exist before any helper runs. Labels, headers and grids are looked up by
		/// child name, so these names must match the hierarchy. Templates are deactivated so the
		/// originals never show as rows, and clones are made under each template's parent.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			RegisterSingletonInstance(this);

			m_statUIs = new List<HeroStatUI>();
			m_statBarUIs = new List<FighterStatBarUI>();
			m_abilityUIs = new List<BookUIAbilityUI>();
			m_abilitySeparators = new List<GameObject>();
			m_lootUIs = new List<BestiaryLootUI>();
			m_perkListUIs = new List<BookUIPerkUI>();
			m_cKProgressTicks = new List<ProgressBarTickUI>();
			// The null check keeps the shared string from being replaced when another instance
			// wakes.
			if(HiddenValueString == null) {
				HiddenValueString = new LocString("Global/hiddenValue");
			}

			uiContainer = GetComponent<AirshipUIContainer>();
			beastNameLabel = gameObject.FindChildByName("PageHeader_BeastName").GetComponent<TextMeshProUGUI>();
			beastDescLabel = gameObject.FindChildByName("BeastDescriptionLabel").GetComponent<TextMeshProUGUI>();
			beastLocLabel = gameObject.FindChildByName("BeastLocationLabel").GetComponent<TextMeshProUGUI>();
			beastDungeonAbilitiesLabel = gameObject.FindChildByName("DungeonAbilitiesLabel").GetComponent<TextMeshProUGUI>();
			var ckObj = gameObject.FindChildByName("CombatKnowledgeProgress");
			ckProgressBar = ckObj.FindChildByName("MeterFill_progress").GetComponent<ProgressBar>();
			knowledgeTicksArea = ckObj.FindChildByName("Ticks").GetComponent<RectTransform>();
			numKilledUI = ckObj.FindChildByName("NumKilledUI").GetComponent<HeroStatUI>();
			
			/* Turn of model viewer */
			m_modelViewer.gameObject.SetActive(false);
			m_modelViewer.defaultLoadTimeWait = 1f;

			/* Deactivate all templates */
			m_cKProgressBarTickTemplate.gameObject.SetActive(false);
			m_abilityEntryTemplate.gameObject.SetActive(false);
			m_abilitySeparatorTemplate.gameObject.SetActive(false);
			m_statUITemplate.gameObject.SetActive(false);
			m_statUIBarTemplate.gameObject.SetActive(false);
			m_lootUITemplate.gameObject.SetActive(false);
			m_perkUITemplate.gameObject.SetActive(false);
			hpLocString = new LocString("Stats/health");
			attackLocString = new LocString("Stats/attackPower");
			defenseLocString = new LocString("Stats/physicalDefense");
			magDefenseLocString = new LocString("Stats/magicDefense");
			xpLocString = new LocString("Stats/xpEarned");
			goldLocString = new LocString("Stats/goldDropped");

			/* Set each header */
			headerDungeonAbilitiesObj = gameObject.FindChildByName("PageHeader_dungeonAbilities");
			headerCombatAbilitiesObj = gameObject.FindChildByName("PageHeader_combatAbilities");
			headerDropsObj = gameObject.FindChildByName("PageHeader_drops");
			headerPerksObj = gameObject.FindChildByName("PageHeader_perks");

			/* Set each grid */
			combatAbilitiesObj = gameObject.FindChildByName("AbilitiesList");
			dungeonAbilitiesObj = gameObject.FindChildByName("DungeonAbilities");
			dropsObj = gameObject.FindChildByName("LootDropsGrid");
			perksObj = gameObject.FindChildByName("PerksList");

			/* Input Events */
			uiContainer.AddInputEvent(RewiredConsts.Action.Back, UIKeyState.Pressed, "backFromBestiaryEntry");
		}
		protected override void OnDestroy() {
			DeregisterSingletonInstance(this);
			base.OnDestroy();
		}

		public void TakeFocus() {
			uiContainer.TakeFocus();
		}

		/// <summary>
		/// Clears the BigBookUI labels and adds four. The last argument is false for Back and
		/// Perks; for previous and next page it is true when the visible beast list holds one entry
		/// or fewer.
		/// </summary>
		public void PopulateBookLabels(UnityEngine.Events.UnityAction backCallback, UnityEngine.Events.UnityAction perksScreenCallback, UnityEngine.Events.UnityAction nextPageCallback, UnityEngine.Events.UnityAction prevPageCallback) {
			UIBehaviourSingleton<BigBookUI>.Instance.ClearBookLabels();
			UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(RewiredConsts.Action.Back, "BookUI/Back", backCallback, false);
			UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(RewiredConsts.Action.UI_Bestiary_Perk_Screen, "BookUI/BeastPerks", perksScreenCallback, false);
			UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(RewiredConsts.Action.Bestiary_Prev_Page, "BookUI/PrevPage", prevPageCallback, UIBehaviourSingleton<BestiaryUI>.Instance.visibleBeastList.Count <= 1);
			UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(RewiredConsts.Action.Bestiary_Next_Page, "BookUI/NextPage", nextPageCallback, UIBehaviourSingleton<BestiaryUI>.Instance.visibleBeastList.Count <= 1);
		}

		void SetDirty() {
			m_isDirty = true;
			m_isDirtyLateUpdate = true;
		}


		/// <summary>
		/// Instances are hidden but not destroyed, so the next rebuild reuses them from index zero.
		/// </summary>
		void ClearVisuals() {
			/* text */
			foreach(var ui in m_statUIs) {
				ui.gameObject.SetActive(false);
			}
			m_currentStatIndex = 0;

			foreach(var ui in m_statBarUIs) {
				ui.gameObject.SetActive(false);
			}
			m_currentStatBarIndex = 0;

			foreach(var ui in m_abilityUIs) {
				ui.gameObject.SetActive(false);
			}
			m_currentAbilityIndex = 0;

			foreach(var ui in m_abilitySeparators) {
				ui.gameObject.SetActive(false);
			}
			m_currentAbilitySeparatorIndex = 0;

			foreach(var ui in m_lootUIs) {
				ui.gameObject.SetActive(false);
			}
			m_currentLootIndex = 0;

			foreach(var ui in m_perkListUIs) {
				ui.gameObject.SetActive(false);
			}
			m_currentPerkIndex = 0;

			foreach(var ui in m_cKProgressTicks) {
				ui.gameObject.SetActive(false);
			}
			m_currentTickIndex = 0;
		}

		/// <summary>
		/// The loop clones at most once, because the index never runs past the pool size. The
		/// tick's x is the ticks area width times the record's proportion for that knowledge: a
		/// width of 300 and a proportion of 0.5 put it at 150. Its colour is the complete colour
		/// once the knowledge is unlocked.
		/// </summary>
		void AddCKTick(int knowledgeIndex) {
			ProgressBarTickUI tickUI = null;
			while(m_currentTickIndex >= m_cKProgressTicks.Count) {
				tickUI = Instantiate(m_cKProgressBarTickTemplate, m_cKProgressBarTickTemplate.transform.parent, false);
				tickUI.gameObject.SetActive(false);
				m_cKProgressTicks.Add(tickUI);
			}
			tickUI = m_cKProgressTicks[m_currentTickIndex++];
			tickUI.gameObject.SetActive(true);

			var cK = combatProgressKeyPoints[knowledgeIndex];
			var bigTickStr = combatProgressStringKeys[knowledgeIndex];
			var pos = tickUI.transform.localPosition;

			pos.x = knowledgeTicksArea.rect.width * fighterRecord.GetCombatKnowledgeProportionValue(cK);
			tickUI.transform.localPosition = pos;

			tickUI.Set(new LocString(bigTickStr), fighterRecord.IsUnlocked(cK) ? m_completeProgressBarTickColor : m_incompleteProgressBarTickColor);
		}

		/// <summary>
		/// Moving the separator to the last sibling puts it after the ability just added, even when
		/// the reused instance sat earlier in the parent.
		/// </summary>
		void AddAbilitySeparator() {
			GameObject abilityUI = null;
			while(m_currentAbilitySeparatorIndex >= m_abilitySeparators.Count) {
				abilityUI = Instantiate(m_abilitySeparatorTemplate, m_abilitySeparatorTemplate.transform.parent, false);
				abilityUI.SetActive(false);
				m_abilitySeparators.Add(abilityUI);
			}
			abilityUI = m_abilitySeparators[m_currentAbilitySeparatorIndex++];
			abilityUI.SetActive(true);
			abilityUI.transform.SetAsLastSibling();
		}

		/// <summary>
		/// Same pooling as the other helpers; SetAsLastSibling keeps rows in the order the calls
		/// are made.
		/// </summary>
		BookUIAbilityUI GrabNextAbility() {
			BookUIAbilityUI abilityUI = null;
			while(m_currentAbilityIndex >= m_abilityUIs.Count) {
				abilityUI = Instantiate(m_abilityEntryTemplate, m_abilityEntryTemplate.transform.parent, false);
				abilityUI.gameObject.SetActive(false);
				m_abilityUIs.Add(abilityUI);
			}
			abilityUI = m_abilityUIs[m_currentAbilityIndex++];
			abilityUI.gameObject.SetActive(true);
			abilityUI.transform.SetAsLastSibling();
			return abilityUI;
		}

		/// <summary>
		/// The name and description are unlocked per ability id, while the two updated flags are
		/// looked up per fighter, so every ability on the page gets the same flags.
		/// </summary>
		void CreateAbility(AbilityRecord ability) {
			bool abilityNameUpdated = BestiaryManager.Instance.IsKnowledgeUpdated(fighterRecord.id, FighterRecord.CombatKnowledge.CombatAbilityNames);
			bool abilityDescUpdated = BestiaryManager.Instance.IsKnowledgeUpdated(fighterRecord.id, FighterRecord.CombatKnowledge.CombatAbilityDescs);

			GrabNextAbility().Set(fighterRecord.IsUnlocked(FighterRecord.CombatKnowledge.CombatAbilityNames, ability.id) ? ability.name : HiddenValueString, fighterRecord.IsUnlocked(FighterRecord.CombatKnowledge.CombatAbilityDescs, ability.id) ? ability.description : HiddenValueString, abilityNameUpdated, abilityDescUpdated);
		}

		HeroStatUI GrabNextStatUI() {
			HeroStatUI statUI = null;
			while(m_currentStatIndex >= m_statUIs.Count) {
				statUI = Instantiate(m_statUITemplate, m_statUITemplate.transform.parent, false);
				statUI.gameObject.SetActive(false);
				m_statUIs.Add(statUI);
			}
			statUI = m_statUIs[m_currentStatIndex++];
			statUI.gameObject.SetActive(true);
			statUI.transform.SetAsLastSibling();
			return statUI;
		}

		FighterStatBarUI GrabNextStatUIBar() {
			FighterStatBarUI statUI = null;
			while(m_currentStatBarIndex >= m_statBarUIs.Count) {
				statUI = Instantiate(m_statUIBarTemplate, m_statUIBarTemplate.transform.parent, false);
				statUI.gameObject.SetActive(false);
				m_statBarUIs.Add(statUI);
			}
			statUI = m_statBarUIs[m_currentStatBarIndex++];
			statUI.gameObject.SetActive(true);
			statUI.transform.SetAsLastSibling();
			return statUI;
		}

		BookUIPerkUI GrabNextPerk() {
			BookUIPerkUI perkUI = null;
			while(m_currentPerkIndex >= m_perkListUIs.Count) {
				perkUI = Instantiate(m_perkUITemplate, m_perkUITemplate.transform.parent, false);
				perkUI.gameObject.SetActive(false);
				m_perkListUIs.Add(perkUI);
			}
			perkUI = m_perkListUIs[m_currentPerkIndex++];
			perkUI.gameObject.SetActive(true);
			perkUI.transform.SetAsLastSibling();
			return perkUI;
		}

		/// <summary>
		/// A null item is accepted; UpdateVisual passes null for items the fighter has not dropped
		/// yet.
		/// </summary>
		BestiaryLootUI CreateLoot(ItemRecord loot) {
			BestiaryLootUI lootUI = null;
			while(m_currentLootIndex >= m_lootUIs.Count) {
				lootUI = Instantiate(m_lootUITemplate, m_lootUITemplate.transform.parent, false);
				lootUI.gameObject.SetActive(false);
				m_lootUIs.Add(lootUI);
			}
			lootUI = m_lootUIs[m_currentLootIndex++];
			lootUI.gameObject.SetActive(true);
			lootUI.transform.SetAsLastSibling();
			lootUI.itemRecord = loot;
			return lootUI;
		}

		void ShowStat(string title, bool isUnlocked, int value) {
			if(isUnlocked) {
				GrabNextStatUI().Set(title, value);
			} else {
				GrabNextStatUI().Set(title, HiddenValueString);
			}
		}

		/// <summary>
		/// Each LocString field is returned as a string; knowledge kinds other than these six give
		/// an empty title.
		/// </summary>
		string GetStatLocStringFor(FighterRecord.CombatKnowledge knowledge) {
			switch(knowledge) {
				case FighterRecord.CombatKnowledge.HP:
					return hpLocString;
				case FighterRecord.CombatKnowledge.Attack:
					return attackLocString;
				case FighterRecord.CombatKnowledge.Defense:
					return defenseLocString;
				case FighterRecord.CombatKnowledge.MagDefense:
					return magDefenseLocString;
				case FighterRecord.CombatKnowledge.XP:
					return xpLocString;
				case FighterRecord.CombatKnowledge.Gold:
					return goldLocString;
			}
			return string.Empty;
		}

		/// <summary>
		/// An unlocked stat gets a bar filled to value over maxValue, clamped at 1. A locked stat
		/// uses a text row from the other pool with the hidden string, so one page can mix bars and
		/// text rows.
		/// </summary>
		void ShowStatBar(FighterRecord.CombatKnowledge knowledge, int value, int maxValue) {
			var title = GetStatLocStringFor(knowledge);
			bool isUnlocked = fighterRecord.IsUnlocked(knowledge);
			bool statValueUpdated = !BestiaryManager.Instance.IsKnowledgeUpdated(fighterRecord.id, knowledge);
			if(isUnlocked) {
				GrabNextStatUIBar().Set(title, Mathf.Min(1f, (float)value / (float)maxValue));
			} else {
				GrabNextStatUI().Set(title, HiddenValueString);
			}
		}

		/// <summary>
		/// ClearVisuals runs first so every pool is refilled from index zero in the order below.
		/// </summary>
		void UpdateVisual() {
			ClearVisuals();
			if(fighterRecord != null) {
				/* 3d model, placeholder if no prefab */
				if(Singleton<GlobalVars>.Instance.showBookUIBestiaryModels) {
					m_modelViewer.UpdateModel(fighterRecord.prefab, fighterRecord.modelledOnRight, fighterRecord.bestiaryOffset, fighterRecord.bestiaryScale);
					if(m_loadingSpinner != null) {
						m_loadingSpinner.SetBool("show", m_modelViewer != null && m_modelViewer.loadPending);
					}
				}

				// Refreshed on every rebuild, so the kill count follows the record.
				m_currentNumberKilled = fighterRecord.GetBeastNumberKilled();

				/* Description panel */
				beastNameLabel.text = fighterRecord.name;
				beastDescLabel.text = fighterRecord.IsUnlocked(FighterRecord.CombatKnowledge.Description) ? fighterRecord.description : HiddenValueString;
				beastLocLabel.text = fighterRecord.location;

				/* Combat Knowledge */
				if(!fighterRecord.unlockKnowledgeViaWitnessing && !fighterRecord.HasBeastBeenKilled(fighterRecord.numToKillForMaxCombatKnowledge)) {
					/* Knowledge is gained via death */
					ckProgressBar.value = Mathf.Min(1f, (float)m_currentNumberKilled / (float)fighterRecord.numToKillForMaxCombatKnowledge);
					numKilledUI.Set(new LocString("Statistics/numberSlain"), m_currentNumberKilled.ToString());

					/* CK Ticks */
					for(int i = 0; i < combatProgressKeyPoints.Length; ++i) {
						AddCKTick(i);
					}
				} else {
					ckProgressBar.value = 1f;
					numKilledUI.Set(new LocString("Statistics/numberSlain"), m_currentNumberKilled.ToString());
				}

				/* Stats panel */
				ShowStatBar(FighterRecord.CombatKnowledge.HP, (int)fighterRecord.staminaBase, m_maxHealth);
				ShowStatBar(FighterRecord.CombatKnowledge.Attack, (int)fighterRecord.attackPowerBase, m_maxAttack);
				ShowStatBar(FighterRecord.CombatKnowledge.Defense, (int)fighterRecord.physicalDefenseBase, m_maxDefense);
				ShowStatBar(FighterRecord.CombatKnowledge.MagDefense, (int)fighterRecord.magicDefenseBase, m_maxMagicDefense);

				/* combat Abilities */
				for(int i = 0; i < fighterRecord.cards.Count; ++i) {
					if(!fighterRecord.cards[i].omitFromBestiary) {
						CreateAbility(fighterRecord.cards[i]);
						if(i + 1 < fighterRecord.cards.Count) {
							/* add a separator between abilities */
							AddAbilitySeparator();
						}
					}
				}
				// Visibility depends on the total card count, including cards omitted from the
				// bestiary.
				combatAbilitiesObj.SetActive(fighterRecord.cards.Count > 0);
				headerCombatAbilitiesObj.SetActive(fighterRecord.cards.Count > 0);

				/* Dungeon Abilities */
				if(fighterRecord.dungeonAbilities.ToString() != fighterRecord.dungeonAbilities.key) {
					var specialAbilitiesStr = fighterRecord.IsUnlocked(FighterRecord.CombatKnowledge.DungeonAbilities) ? fighterRecord.dungeonAbilities : HiddenValueString;
					beastDungeonAbilitiesLabel.text = specialAbilitiesStr;
					dungeonAbilitiesObj.SetActive(true);
					headerDungeonAbilitiesObj.SetActive(true);
				} else {
					dungeonAbilitiesObj.SetActive(false);
					headerDungeonAbilitiesObj.SetActive(false);
				}

				/* Drops */
				var lootTable = fighterRecord.GetLootTable();
				if(lootTable != null) {
					var itemList = new List<ItemRecord>();
					object itemListObj = itemList;
					lootTable.CollectAllUniqueSelections(ref itemListObj);
					foreach(var item in itemList) {
						if(fighterRecord.HasDroppedItem(item.id)) {
							CreateLoot(item);
						} else {
							CreateLoot(null);
						}
					}
					dropsObj.SetActive(itemList.Count > 0);
					headerDropsObj.SetActive(itemList.Count > 0);
				} else {
					dropsObj.SetActive(false);
					headerDropsObj.SetActive(false);
				}

				/* Perks */
				var perks = BeastPerkRecord.FindPerksForFighter(fighterRecord);
				// One perk row per perk found for this fighter, in list order.
				for(int i = 0; i < perks.Count; ++i) {
					var perk = GrabNextPerk();
					perk.Set(perks[i]);
				}
				perksObj.SetActive(perks.Count > 0);
				headerPerksObj.SetActive(perks.Count > 0);

				// The new tag is cleared only after the page is built for a non-null record.
				BestiaryManager.Instance.ClearNewTag(fighterRecord.id);
			} else {
				m_modelViewer.ClearModel();
				beastNameLabel.text = string.Empty;
				beastDescLabel.text = string.Empty;
				beastLocLabel.text = string.Empty;
			}
		}


		/// <summary>
		/// The spinner follows the model viewer's pending load every frame, and the page is rebuilt
		/// at most once per dirty mark.
		/// </summary>
		void Update() {
			if(m_loadingSpinner != null) {
				m_loadingSpinner.SetBool("show", m_modelViewer != null && m_modelViewer.loadPending);
			}
			if(m_isDirty) {
				UpdateVisual();
				m_isDirty = false;
			}
		}
		/// <summary>
		/// Runs after Update, so the scroll box is shown and reset only after any rebuild in the
		/// same frame.
		/// </summary>
		void LateUpdate() {
			if(m_enableInit) {
				m_statsScrollingBox.gameObject.SetActive(true);
				uiContainer.TakeFocus();
				m_enableInit = false;
			}
			if(m_isDirtyLateUpdate) {
				m_statsScrollingBox.ResetScroll();
				m_isDirtyLateUpdate = false;
			}
		}
	}
}

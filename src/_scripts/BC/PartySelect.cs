/*
 * Drives a party-selection screen where the player picks heroes from a grid of slots and cycles
 * their skins. Show copies the stored party into two lists: a snapshot and an editable copy. Slot
 * button callbacks wired in Start change only the editable copy. Backing out requires exactly
 * three members; Hide then compares the two lists, applies the differences to GameState, and
 * reloads resources before closing. Update suppresses input schemes every frame while the screen
 * is shown or hiding, and Slomo stays paused from Show until the hide finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

namespace BC {
	
	public class PartySelect : BehaviourSingleton<PartySelect> {
		
		
		/// <summary>
		/// True from the end of Show until the hide coroutine has fully finished, not merely until
		/// Hide is called.
		/// </summary>
		public bool isShown {
			get {
				return m_isShown;
			}
		}
		
		/// <summary>
		/// Set for the whole hide coroutine; it blocks repeated back-outs and switches Update to
		/// suppressing every input scheme.
		/// </summary>
		private bool m_isHiding;
		private bool m_isShown;
		
		/// <summary>
		/// These localized strings are static, so they are shared by every instance; Awake creates
		/// each one only the first time it is still null.
		/// </summary>
		private static LocString hiddenValueString {
			get;
			set;
		}
		
		private static LocString addPartyLocStr {
			get;
			set;
		}
		
		private static LocString removePartyLocStr {
			get;
			set;
		}
		
		private static LocString cannotRemoveLocStr {
			get;
			set;
		}
		
		private static LocString cannotAddLocStr {
			get;
			set;
		}
		
		private static LocString lockedLocStr {
			get;
			set;
		}
		
		private static LocString maxLevelLocStr {
			get;
			set;
		}
		
		private Animator animator {
			get;
			set;
		}
		
		private Animator loadSpinnerAnimator {
			get;
			set;
		}
		
		private AirshipUIRoot uiRoot {
			get;
			set;
		}
		
		private AirshipButtonGroup heroButtonsGroup {
			get;
			set;
		}
		
		private AirshipButton backButton {
			get;
			set;
		}
		
		private Image heroPortrait {
			get;
			set;
		}
		
		private ProgressBar healthBar {
			get;
			set;
		}
		
		private ProgressBar manaBar {
			get;
			set;
		}
		
		private ProgressBar xpBar {
			get;
			set;
		}
		
		private AirshipButton toggleSkinBtn {
			get;
			set;
		}
		
		private AirshipButton togglePlayerBtn {
			get;
			set;
		}
		
		private TextMeshProUGUI instructionLabel {
			get;
			set;
		}
		
		private TextMeshProUGUI warningLabel {
			get;
			set;
		}
		
		private TextMeshProUGUI heroNameText {
			get;
			set;
		}
		
		private TextMeshProUGUI healthText {
			get;
			set;
		}
		
		private TextMeshProUGUI manaText {
			get;
			set;
		}
		
		private TextMeshProUGUI xpText {
			get;
			set;
		}
		
		private TextMeshProUGUI levelText {
			get;
			set;
		}
		
		/// <summary>
		/// Snapshot of the stored party taken in Show; hideCoroutine compares it against
		/// updatedParty to find who was added or removed.
		/// </summary>
		private List<FighterStats> currentParty {
			get;
			set;
		}
		
		/// <summary>
		/// Working copy that the add and remove calls edit; slot states and button prompts are
		/// built from it, and its size is only checked on back-out.
		/// </summary>
		private List<FighterStats> updatedParty {
			get;
			set;
		}
		
		private HeroStatUI statUITemplate {
			get;
			set;
		}
		
		/// <summary>
		/// Pool of clones of statUITemplate; it grows on demand and is reused on every later focus
		/// change.
		/// </summary>
		private List<HeroStatUI> statUIs {
			get;
			set;
		}
		
		private List<CharacterSelectSlotUI> characterSelectSlotUIs {
			get;
			set;
		}
		
		/// <summary>
		/// Last slot that gained focus; the on-screen toggle buttons act on it instead of on the
		/// slot's own button.
		/// </summary>
		private CharacterSelectSlotUI focusedHero {
			get;
			set;
		}
		
		/// <summary>
		/// Next free row in statUIs; ClearStatUIs resets it to zero, and each GrabNextHeroStatUI
		/// call advances it by one.
		/// </summary>
		private int m_currentHeroStatUIIndex;
		
		/// <summary>
		/// Set when a skin really changes, so that Hide reloads resources even when the party
		/// members are the same.
		/// </summary>
		private bool m_skinsChanged;
		
		/// <summary>
		/// Looks up child objects by name. A missing child leaves its property null, and only the
		/// back, spinner, toggle-player and toggle-skin lookups log an error when the component is
		/// absent.
		/// </summary>
		private void Awake() {
			BehaviourSingleton<PartySelect>.RegisterSingletonInstance(this);
			if(hiddenValueString == null) {
				hiddenValueString = new LocString("Global/hiddenValue");
			}
			if(addPartyLocStr == null) {
				addPartyLocStr = new LocString("PartySelect/addToParty");
			}
			if(removePartyLocStr == null) {
				removePartyLocStr = new LocString("PartySelect/removeFromParty");
			}
			if(cannotRemoveLocStr == null) {
				cannotRemoveLocStr = new LocString("PartySelect/cannotRemoveMember");
			}
			if(cannotAddLocStr == null) {
				cannotAddLocStr = new LocString("PartySelect/cannotAddMember");
			}
			if(lockedLocStr == null) {
				lockedLocStr = new LocString("PartySelect/locked");
			}
			if(maxLevelLocStr == null) {
				maxLevelLocStr = new LocString("Global/maxLevel");
			}
			currentParty = new List<FighterStats>();
			updatedParty = new List<FighterStats>();
			// The UI root also listens for the Back input action, so Back works as well as
			// clicking the back button.
			GameObject gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "PartySelectUI", true);
			if(gameObject != null) {
				uiRoot = gameObject.GetComponent<AirshipUIRoot>();
				this.uiRoot.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, new UnityAction(this.OnBackOutOfPartySelect));
				animator = gameObject.GetComponent<Animator>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "HeroesButtonGroup", true);
			if(gameObject != null) {
				heroButtonsGroup = gameObject.GetComponent<AirshipButtonGroup>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "BackButton", true);
			if(gameObject != null) {
				backButton = gameObject.GetComponent<AirshipButton>();
				if(backButton != null) {
					backButton.onSelected.AddListener(new UnityAction(this.OnClickedBack));
				} else {
					Debug.LogError("PARTYSELECT: Back button is missing!");
				}
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "Spinner", true);
			if(gameObject != null) {
				loadSpinnerAnimator = gameObject.GetComponent<Animator>();
				if(loadSpinnerAnimator != null) {
					loadSpinnerAnimator.gameObject.SetActive(false);
				} else {
					Debug.LogError("PARTYSELECT: Load Spinner is missing!");
				}
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "HeroPortraitLarge", true);
			if(gameObject != null) {
				heroPortrait = gameObject.GetComponent<Image>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "HealthBar", true);
			if(gameObject != null) {
				healthBar = gameObject.GetComponent<ProgressBar>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "BlueManaBar", true);
			if(gameObject != null) {
				manaBar = gameObject.GetComponent<ProgressBar>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "XPBar", true);
			if(gameObject != null) {
				xpBar = gameObject.GetComponent<ProgressBar>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "Text_HeroName", true);
			if(gameObject != null) {
				heroNameText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "HealthText", true);
			if(gameObject != null) {
				healthText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "BlueManaText", true);
			if(gameObject != null) {
				manaText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "XPText", true);
			if(gameObject != null) {
				xpText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "Level", true);
			if(gameObject != null) {
				levelText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "UI_ButtonPrompt_TogglePlayer", true);
			if(gameObject != null) {
				togglePlayerBtn = gameObject.GetComponent<AirshipButton>();
				if(togglePlayerBtn != null) {
					togglePlayerBtn.onSelected.AddListener(new UnityAction(this.OnToggleFocusedHeroSelect));
					// The instruction text is the "Text" child of the toggle-player prompt, so it
					// is only found when that button exists.
					instructionLabel = (MyExtensionMethods.FindChildByName(gameObject, "Text", true)).GetComponent<TextMeshProUGUI>();
				} else {
					Debug.LogError("PARTYSELECT: Toggle Player Button is missing!");
				}
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "UI_ButtonPrompt_ToggleSkin", true);
			if(gameObject != null) {
				toggleSkinBtn = gameObject.GetComponent<AirshipButton>();
				if(toggleSkinBtn != null) {
					toggleSkinBtn.onSelected.AddListener(new UnityAction(this.OnToggleFocusedHeroSkin));
				} else {
					Debug.LogError("PARTYSELECT: Toggle Skin Button is missing!");
				}
			}
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "Text_partyFullTag", true);
			if(gameObject != null) {
				warningLabel = gameObject.GetComponent<TextMeshProUGUI>();
			}
			statUIs = new List<HeroStatUI>();
			gameObject = MyExtensionMethods.FindChildByName(this.gameObject, "HeroStatUI", true);
			if(gameObject != null) {
				// The template is hidden and kept out of statUIs; rows on screen are always clones
				// placed under the same parent.
				statUITemplate = gameObject.GetComponent<HeroStatUI>();
				gameObject.SetActive(false);
			}
			characterSelectSlotUIs = new List<CharacterSelectSlotUI>();
		}

		/// <summary>
		/// Wires each slot's button and then deactivates the whole object, so the screen starts
		/// hidden. Awake has already run, so the lists used here exist.
		/// </summary>
		private void Start() {
			this.characterSelectSlotUIs.AddRange(this.gameObject.GetComponentsInChildren<CharacterSelectSlotUI>());
			for(int i = 0; i < characterSelectSlotUIs.Count; i++) {
				// csui is declared inside the loop body, so each lambda below captures its own
				// slot rather than the last one.
				CharacterSelectSlotUI csui = characterSelectSlotUIs[i];
				FighterRecord record = BaseRecord<FighterRecord>.FindByProperty("actorEnum", csui.hero);
				csui.button.onFocused.AddListener(() => {
					OnHeroFocused(csui);
				});
				// Plain selection only refreshes the slot; double left-click and joypad selection
				// are what toggle party membership.
				csui.button.onSelected.AddListener(() => {
					HeroUpdateState(csui);
				});
				csui.button.onDoubleLeftClick.AddListener(() => {
					HeroSelectUpdate(csui);
				});
				csui.button.onSelectedUpdateViaJoypad.AddListener(() => {
					HeroSelectUpdate(csui);
				});
				csui.button.AddInputCallback(RewiredConsts.Action.Special_Menu_Option_2, UIKeyState.Pressed, () => {
					OnHeroSkinToggle(csui);
				});
			}
			this.gameObject.SetActive(false);
			m_isShown = false;
		}

		private void OnDestroy() {
			BehaviourSingleton<PartySelect>.DeregisterSingletonInstance(this);
		}

		/// <summary>
		/// Clears the button's selected state first so it can be pressed again, then runs the same
		/// path as the Back input.
		/// </summary>
		private void OnClickedBack() {
			this.backButton.selected = false;
			this.OnBackOutOfPartySelect();
		}

		private void OnBackOutOfPartySelect() {
			if(!m_isHiding) {
				// The party size is enforced only here. For example, with two members a popup
				// appears and the screen stays open; with exactly three, Hide runs.
				if(updatedParty.Count != 3) {
					UIBehaviourSingleton<PopUpManager>.Instance.ShowOKPopup("PartySelect/IncorrectPartySizeTitle", "PartySelect/IncorrectPartySizeBody");
				} else {
					Hide();
				}
			}
		}

		/// <summary>
		/// Resets both party lists from GameState, refreshes every slot, focuses the first slot and
		/// pauses Slomo. At least one slot must exist, because index 0 is read directly.
		/// </summary>
		public void Show() {
			gameObject.SetActive(true);
			animator.SetBool("show", true);
			loadSpinnerAnimator.gameObject.SetActive(false);
			updatedParty.Clear();
			currentParty.Clear();
			int fullPartyCount = Singleton<GameState>.Instance.GetTotalHeroesCount();
			List<FighterStats> unlockedHeroes = Singleton<GameState>.Instance.GetUnlockedHeroes();
			List<FighterStats> partyHeroes = Singleton<GameState>.Instance.GetPartyHeroes();
			foreach(FighterStats partyHero in partyHeroes) {
				currentParty.Add(partyHero);
			}
			// updatedParty is a separate list holding the same FighterStats objects, so Contains
			// in the diff compares by reference.
			updatedParty.AddRange(currentParty);
			for(int i = 0; i < characterSelectSlotUIs.Count; i++) {
				CharacterSelectSlotUI csui = characterSelectSlotUIs[i];
				// Each slot finds its fighter through the StoryActorRecord that matches its actor
				// enum, then receives the live stats from GameState.
				StoryActorRecord record = BaseRecord<StoryActorRecord>.FindByProperty("actorEnum", csui.hero);
				FighterStats hero = Singleton<GameState>.Instance.GetFighterStats(record.fighterRecord.id);
				csui.PopulateStats(hero);
				HeroUpdateState(csui);
			}
			characterSelectSlotUIs[0].button.TakeFocus();
			Singleton<Slomo>.Instance.SetPaused(true);
			m_isShown = true;
		}

		public void Hide() {
			StartCoroutine(hideCoroutine());
		}

		/// <summary>
		/// Finds the changes from the two lists. For example, current {A,B,C} and updated {A,B,D}
		/// give removed {C} and added {D}. With no changes and no skin change, it skips straight to
		/// the closing animation.
		/// </summary>
		private IEnumerator hideCoroutine() {
			m_isHiding = true;
			List<FighterStats> addedToParty = new List<FighterStats>();
			List<FighterStats> removedFromParty = new List<FighterStats>();
			foreach(FighterStats fighter in currentParty) {
				if(!updatedParty.Contains(fighter)) {
					removedFromParty.Add(fighter);
				}
			}
			foreach(FighterStats fighter in updatedParty) {
				if(!currentParty.Contains(fighter)) {
					addedToParty.Add(fighter);
				}
			}
			if(m_skinsChanged || addedToParty.Count > 0 || removedFromParty.Count > 0) {
				loadSpinnerAnimator.gameObject.SetActive(true);
				loadSpinnerAnimator.SetBool("show", true);
				animator.SetTrigger("load");
				// Waits one frame so the spinner and the load animation appear before the party
				// changes and the loading begin.
				yield return null;
				// Removals are applied before additions, so GameState never holds both the old and
				// the new members at once.
				foreach(FighterStats fighter in removedFromParty) {
					Singleton<GameState>.Instance.RemoveHeroFromParty(fighter.record.id, false);
				}
				foreach(FighterStats fighter in addedToParty) {
					Singleton<GameState>.Instance.AddHeroToParty(fighter.record.id, false);
				}
				m_skinsChanged = false;
				// Other listeners are told the party is being cleared before resources are
				// unloaded and requested again.
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("clearParty");
				// Unused assets are unloaded only when ResourceSystem reports unwanted resources;
				// the coroutine is awaited only if starting it returned a handle.
				if(Singleton<ResourceSystem>.Instance.UnloadUnwanted()) {
					Coroutine co = StartCoroutine(BattleChasersApplication.UnloadUnusedAssets());
					if(co != null) {
						yield return co;
					}
				}
				Singleton<ResourceSystem>.Instance.RequestLoads();
				// Polls once per frame until loading ends, and shows the bundle and asset in the
				// debug display if load details are on.
				while(Singleton<ResourceSystem>.Instance.isLoading) {
					if(Singleton<GlobalVars>.Instance.showLoadDetails) {
						string fromAssetBundle = Singleton<ResourceSystem>.Instance.loadingFromAssetBundle;
						string asset = Singleton<ResourceSystem>.Instance.loadingAsset;
						string s;
						if(MyExtensionMethods.Blank(fromAssetBundle)) {
							s = "PartySelect: " + asset;
						} else {
							s = "PartySelect: " + fromAssetBundle + " " + asset;
						}
						BehaviourSingleton<DebugInfoDisplay>.Instance.SetCombatLoadingStatusText(s);
					}
					yield return null;
				}
				if(Singleton<GlobalVars>.Instance.showLoadDetails) {
					BehaviourSingleton<DebugInfoDisplay>.Instance.SetCombatLoadingStatusText(string.Empty);
				}
				// The partyChanged event is sent only after every requested load has finished.
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("partyChanged");
			}
			loadSpinnerAnimator.SetBool("show", false);
			animator.SetBool("show", false);
			// Waits a fixed second, measured by WaitForRealSeconds, for the hide animation before
			// deactivating, unpausing and clearing the flags.
			yield return new WaitForRealSeconds(1f);
			this.gameObject.SetActive(false);
			Singleton<Slomo>.Instance.SetPaused(false);
			m_isShown = false;
			m_isHiding = false;
		}

		/// <summary>
		/// Records the focus for the toggle buttons and refreshes the slot's prompts. It then
		/// rebuilds the detail panel: real stats when the slot is focused and its hero is unlocked,
		/// otherwise placeholder text.
		/// </summary>
		private void OnHeroFocused(CharacterSelectSlotUI csui) {
			focusedHero = csui;
			HeroUpdateState(csui);
			FighterStats fighterStats = csui.heroStats;
			ClearStatUIs();
			if(csui.button.IsFocused() && fighterStats != null && fighterStats.isUnlocked) {
				if(heroNameText != null) {
					heroNameText.text = fighterStats.record.name;
				}
				if(levelText != null) {
					levelText.text = fighterStats.level.ToString();
				}
				if(heroPortrait != null) {
					heroPortrait.gameObject.SetActive(true);
					heroPortrait.sprite = StoryActorRecord.FindByActor(csui.hero).portrait;
				}
				if(healthBar != null) {
					healthBar.percent = fighterStats.health / fighterStats.maxHealth;
				}
				if(manaBar != null) {
					manaBar.percent = (float)fighterStats.blueMana / (float)fighterStats.maxBlueMana;
				}
				if(healthText != null) {
					// The health text rounds up with Ceil, while the stat row below truncates. For
					// example, health 12.3 of 40 shows "13/40" here and "12/40" in the row.
					healthText.text = GetValueStateText((int)Mathf.Ceil(fighterStats.health), (int)Mathf.Ceil(fighterStats.maxHealth));
				}
				if(manaText != null) {
					manaText.text = GetValueStateText((int)fighterStats.blueMana, (int)fighterStats.maxBlueMana);
				}
				// At or above the global level cap, the XP bar is shown full with the max-level
				// string instead of progress.
				if(fighterStats.level >= Singleton<GlobalVars>.Instance.maxFighterLevel) {
					if(xpBar != null) {
						xpBar.percent = 1f;
					}
					if(xpText != null) {
						xpText.text = maxLevelLocStr;
					}
				} else {
					// Progress is measured within the current level. For example, level 5 starting
					// at 1000 XP, level 6 at 1500 and xp 1200 give a bar of 200 out of 500 and the
					// text "200/500".
					int levelXP = Singleton<LevelXP>.Instance.GetMinXPForLevel(fighterStats.level);
					int nextLevelXP = Singleton<LevelXP>.Instance.GetMinXPForLevel(fighterStats.level + 1);
					int levelXpGained = fighterStats.xp - levelXP;
					int toNextLevelXP = nextLevelXP - levelXP;
					if(xpBar != null) {
						xpBar.max = toNextLevelXP;
						xpBar.value = levelXpGained;
					}
					if(xpText != null) {
						xpText.text = GetValueStateText(levelXpGained, toNextLevelXP);
					}	
				}
				// Ten rows are requested on each focus, so the pool grows to ten the first time
				// and is reused afterwards.
				GrabNextHeroStatUI().Set(Stats.GetStatLocString(Stats.StatType.Health), string.Format("{0}/{1}", (int)fighterStats.health, (int)fighterStats.maxHealth));
				GrabNextHeroStatUI().Set(Stats.GetStatLocString(Stats.StatType.Mana), string.Format("{0}/{1}", (int)fighterStats.blueMana, (int)fighterStats.maxBlueMana));
				GrabNextHeroStatUI().Set(Stats.GetStatLocString(Stats.StatType.Stamina), (int)(fighterStats.stamina * Singleton<GlobalVars>.Instance.stamDisplayMult));
				GrabNextHeroStatUI().Set(Stats.GetStatLocString(Stats.StatType.Will), (int)fighterStats.will);
				GrabNextHeroStatUI().Set(Stats.GetStatLocString(Stats.StatType.Attack), (int)(fighterStats.attackPower * Singleton<GlobalVars>.Instance.apDisplayMult));
				GrabNextHeroStatUI().Set(Stats.GetStatLocString(Stats.StatType.PhysDefense), (int)(fighterStats.physicalDefense * Singleton<GlobalVars>.Instance.defDisplayMult));
				GrabNextHeroStatUI().Set(Stats.GetStatLocString(Stats.StatType.MagicDefense), (int)(fighterStats.magicDefense * Singleton<GlobalVars>.Instance.defDisplayMult));
				float critVal = (float)fighterStats.CalculateCritRating(0, 0);
				// The crit chance is returned as a percent and divided by 100 into a fraction. For
				// example, 25 becomes 0.25.
				float critPer = (float)fighterStats.CalculateCritPercentChance(critVal) / 100f;
				GrabNextHeroStatUI().SetPercent(Stats.GetStatLocString(Stats.StatType.Crit), critPer, 0f, (int)critVal);
				float hasVal = fighterStats.hasteRating;
				// This equals timeMultiplier minus 1. For example, a multiplier of 0.9 gives -0.1
				// as the haste fraction.
				float hasPer = (1f - fighterStats.timeMultiplier) * -1f;
				GrabNextHeroStatUI().SetPercent(Stats.GetStatLocString(Stats.StatType.Haste), hasPer, 0f, (int)hasVal);
				float evaVal = fighterStats.evadeRating;
				float evaPer = (float)fighterStats.CalculateEvadePercentChance(evaVal) / 100f;
				GrabNextHeroStatUI().SetPercent(Stats.GetStatLocString(Stats.StatType.Evade), evaPer, 0f, (int)evaVal);
			} else {
				if(heroNameText != null) {
					heroNameText.text = hiddenValueString;
				}
				if(levelText != null) {
					levelText.text = hiddenValueString;
				}
				if(heroPortrait != null) {
					heroPortrait.gameObject.SetActive(false);
				}
				if(healthBar != null) {
					healthBar.percent = 0f;
				}
				if(manaBar != null) {
					manaBar.percent = 0f;
				}
				if(healthText != null) {
					healthText.text = hiddenValueString;
				}
				if(manaText != null) {
					manaText.text = hiddenValueString;
				}
				xpText.text = hiddenValueString;
			}
		}

		private string GetValueStateText(int value, int maxValue) {
			return string.Format("{0}/{1}", value, maxValue);
		}

		/// <summary>
		/// Hides every pooled row and rewinds the index, so the next GrabNextHeroStatUI calls reuse
		/// rows from the start.
		/// </summary>
		private void ClearStatUIs() {
			m_currentHeroStatUIIndex = 0;
			foreach(HeroStatUI statUI in statUIs) {
				statUI.gameObject.SetActive(false);
			}
		}

		private HeroStatUI GrabNextHeroStatUI() {
			// Clones the template until the pool is big enough for the current index. Each clone
			// is activated and appended, so its index lines up with m_currentHeroStatUIIndex.
			while(m_currentHeroStatUIIndex >= statUIs.Count) {
				// need to instantiate a new stat UI
				HeroStatUI newOne = GameObject.Instantiate(statUITemplate, statUITemplate.transform.parent, false);
				newOne.gameObject.SetActive(true);
				statUIs.Add(newOne);
			}
			HeroStatUI statUI = statUIs[m_currentHeroStatUIIndex++];
			statUI.gameObject.SetActive(true);
			return statUI;
		}

		/// <summary>
		/// Pushes party membership from updatedParty, unlock state and skin into the slot. The skin
		/// is -1 when the hero is locked or has no unlocked skins, and UpdateInstructions reads
		/// that value to hide the skin toggle.
		/// </summary>
		private void HeroUpdateState(CharacterSelectSlotUI csui) {
			FighterStats hero = csui.heroStats;
			if(hero != null) {
				csui.SetHeroState(updatedParty.Contains(hero), true, hero.isUnlocked, (hero.isUnlocked && hero.record.HasAnyUnlockedSkins()) ? hero.record.GetSkin() : -1);
			}
			if(csui.button.IsFocused()) {
				UpdateInstructions(csui);
			}
		}

		/// <summary>
		/// Chooses the add or remove prompt from the slot's own in-party state, and greys it out
		/// with a warning when the matching check fails.
		/// </summary>
		private void UpdateInstructions(CharacterSelectSlotUI csui) {
			if(csui.IsHeroInParty()) {
				instructionLabel.text = removePartyLocStr;
				if(CanRemoveHeroFromParty(csui.heroStats)) {
					warningLabel.text = string.Empty;
					instructionLabel.color = Color.white;
				} else {
					warningLabel.text = cannotRemoveLocStr;
					instructionLabel.color = Color.gray;
				}
			} else {
				instructionLabel.text = addPartyLocStr;
				if(CanAddHeroToParty(csui.heroStats)) {
					warningLabel.text = string.Empty;
					instructionLabel.color = Color.white;
				} else {
					warningLabel.text = cannotAddLocStr;
					instructionLabel.color = Color.gray;
				}
			}
			toggleSkinBtn.gameObject.SetActive(csui.skin != -1);
		}

		/// <summary>
		/// There is no size cap here: any unlocked hero not yet in updatedParty can be added, and
		/// only OnBackOutOfPartySelect checks the count.
		/// </summary>
		private bool CanAddHeroToParty(FighterStats hero) {
			if(hero == null || !hero.isUnlocked) {
				return false;
			}
			if(!updatedParty.Contains(hero)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Membership is the only condition for removal, so the party can drop below three while
		/// editing.
		/// </summary>
		private bool CanRemoveHeroFromParty(FighterStats hero) {
			if(updatedParty.Contains(hero)) {
				return true;
			}
			return false;
		}

		public bool AddHeroToParty(FighterStats hero) {
			if(CanAddHeroToParty(hero)) {
				updatedParty.Add(hero);
				return true;
			}
			return false;
		}

		public bool RemoveHeroFromParty(FighterStats hero) {
			if(CanRemoveHeroFromParty(hero)) {
				updatedParty.Remove(hero);
				return true;
			}
			return false;
		}

		private void OnToggleFocusedHeroSkin() {
			toggleSkinBtn.selected = false;
			if(focusedHero != null) {
				OnHeroSkinToggle(focusedHero);
			}
		}

		/// <summary>
		/// Steps forward from the current skin to the next unlocked one, wrapping to 0 once the
		/// index reaches 3. For example, with skin 1 current and skins 2 and 3 locked, it tries 2,
		/// then 3, then 0. If the current skin is the only unlocked one, the loop returns to it and
		/// nothing changes.
		/// </summary>
		private void OnHeroSkinToggle(CharacterSelectSlotUI csui) {
			if(csui.heroStats != null) {
				int currSkin = csui.heroStats.record.GetSkin();
				int newSkin = currSkin + 1;
				while(!csui.heroStats.record.IsSkinUnlocked(newSkin)) {
					if(newSkin >= 3) {
						newSkin = 0;
					} else {
						newSkin++;
					}
				}
				// The flag and SetSkin are only touched when a different skin was found, so a full
				// cycle back to the same skin triggers no reload on Hide.
				if(newSkin != currSkin) {
					m_skinsChanged = true;
					csui.heroStats.record.SetSkin(newSkin);
					HeroUpdateState(csui);
				}
			}
		}

		/// <summary>
		/// Clears the prompt button's selected state, then toggles the focused slot, as
		/// double-clicking that slot would.
		/// </summary>
		private void OnToggleFocusedHeroSelect() {
			togglePlayerBtn.selected = false;
			if(focusedHero != null) {
				HeroSelectUpdate(focusedHero);
			}
		}

		/// <summary>
		/// Reads membership from the slot's own state, which HeroUpdateState set from updatedParty,
		/// then tries the opposite action. A success plays the UI root sound; a refusal plays the
		/// slot's cancel sound. The slot is refreshed afterwards either way.
		/// </summary>
		private void HeroSelectUpdate(CharacterSelectSlotUI csui) {
			bool isInParty = csui.IsHeroInParty();
			FighterStats hero = csui.heroStats;
			if(hero != null) {
				if(isInParty) {
					if(RemoveHeroFromParty(hero)) {
						// success
						uiRoot.PlaySound("menu_close");
					} else {
						// fail
						csui.button.sounds.PlayCancelSound();
					}
				} else if(!isInParty) {
					if(AddHeroToParty(hero)) {
						// success
						uiRoot.PlaySound("craft_success");
					} else {
						// fail
						csui.button.sounds.PlayCancelSound();
					}
				}
				HeroUpdateState(csui);
			} else {
				// error, no hero
				uiRoot.PlaySound("error");
			}
		}
		
		/// <summary>
		/// Runs every frame while the object is active. While hiding it suppresses all schemes;
		/// while shown it calls SuppressAllSchemesExcept with the Default scheme and the Back
		/// action.
		/// </summary>
		private void Update() {
			if(m_isHiding) {
				Singleton<InputSchemeManager>.Instance.SuppressSchemes(InputSchemeType.All);
			} else if(m_isShown) {
				Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, RewiredConsts.Action.Back);
			}
		}
	}
}

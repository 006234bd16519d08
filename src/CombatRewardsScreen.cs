/*
 * Runs the end-of-battle results panel as a state machine over CombatRewardsState. ShowResult
 * turns the panel on. After a defeat the panel fades out on a timer; after a victory it waits for
 * the animator to call AnimEventShowRewards, which counts up XP for each hero. MoveToShowItems
 * then shows the score chart, currency and loot and adds them to the inventory. Update moves to
 * the next state when animations finish or a press has been flagged, and the state setter records
 * the time of each change so presses that come too soon are ignored. Back, or either debug flag,
 * grants anything still pending and fades out.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using Rewired;

namespace BC
{
	public class CombatRewardsScreen : UIBehaviourSingleton<CombatRewardsScreen>
	{
		/// <summary>
		/// Unscaled seconds after a state change before a press is accepted. The longer delay
		/// applies only at HoldingAtXP when a character has leveled up.
		/// </summary>
		private const float DelayBetweenStateChange = 0.2f;
		private const float LongDelayBetweenStateChange = 0.8f;

		private CombatRewardsState m_state;
		private List<CombatRewardsScreenCharacter> rewardCharacters { get; set; }

		[SerializeField]
		private LootItemUI m_lootItemTemplate;
		[SerializeField]
		private GameObject m_itemsGrid;
		[SerializeField]
		private GameObject m_currencyContainerGrid;
		[SerializeField]
		private GameObject m_goldEarnedObj;
		[SerializeField]
		private GameObject m_shadowCoinEarnedObj;
		/// <summary>
		/// A pool of loot rows cloned from the template. It only grows; rows beyond the current
		/// item count are hidden.
		/// </summary>
		private List<LootItemUI> lootItemUIs { get; set; }

		private CombatScoreChartUI scoreChartUI { get; set; }

		private bool m_showRewards;
		private bool m_inputEvent;
		/// <summary>
		/// Uses unscaled time, so the input delay is not affected by the time scale.
		/// </summary>
		private float m_lastStateChangeTime;

		/// <summary>
		/// These flags are reset by ShowResult. They record what has already been granted, so
		/// ClaimUnclaimedRewards never grants it a second time.
		/// </summary>
		private bool m_xpIconsPopulated;
		private bool m_xpAwarded;
		private bool m_goldAndItemsAwarded;

		#region Properties

		public bool isComplete
		{
			get { return state == CombatRewardsState.Complete; }
		}

		public bool isShowing
		{
			get { return gameObject.activeInHierarchy; }
		}

		private CombatRewardsState state
		{
			get { return m_state; }
			set
			{
				m_lastStateChangeTime = Time.unscaledTime;
				m_state = value;
			}
		}

		private TextMeshProUGUI goldEarnedLabel { get; set; }
		private TextMeshProUGUI shadowCoinEarnedLabel { get; set; }

		/// <summary>
		/// While the application is quitting, OnDisable does not remove the input delegate.
		/// </summary>
		private bool isApplicationQuitting { get; set; }
		private GameObject continueLegends { get; set; }
		private TextMeshProUGUI victoryText { get; set; }
		private TextMeshProUGUI defeatText { get; set; }
		private Animator animator { get; set; }
		private Player playerInput { get; set; }

		/// <summary>
		/// Only counts characters that are visible, so hidden reward slots never trigger the long
		/// hold.
		/// </summary>
		private bool leveledUp
		{
			get
			{
				foreach (CombatRewardsScreenCharacter rewardCharacter in rewardCharacters)
				{
					if (rewardCharacter.gameObject.activeInHierarchy)
					{
						if (rewardCharacter.leveledUp)
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		#endregion

		#region Unity Methods
		protected override void Awake()
		{
			base.Awake();
			UIBehaviourSingleton<CombatRewardsScreen>.RegisterSingletonInstance(this);

			var combatRewards = UIBehaviourSingleton<CombatRewardsScreen>.Instance;
			isApplicationQuitting = false;
			lootItemUIs = new List<LootItemUI>();
			animator = GetComponent<Animator>();
			state = CombatRewardsState.None;
			scoreChartUI = MyExtensionMethods.FindChildByName(gameObject, "CombatScoreChartUI", true).GetComponent<CombatScoreChartUI>();
			victoryText = MyExtensionMethods.FindChildByName(gameObject, "Text_Victory", true).GetComponent<TextMeshProUGUI>();
			defeatText = MyExtensionMethods.FindChildByName(gameObject, "Text_Defeat", true).GetComponent<TextMeshProUGUI>();

			goldEarnedLabel = MyExtensionMethods.FindChildByName(m_goldEarnedObj, "GoldLabel", true).GetComponent<TextMeshProUGUI>();
			shadowCoinEarnedLabel = MyExtensionMethods.FindChildByName(m_shadowCoinEarnedObj, "ShadowCoinLabel", true).GetComponent<TextMeshProUGUI>();

			continueLegends = MyExtensionMethods.FindChildByName(gameObject, "ContinueLegends", true);
			continueLegends.gameObject.SetActive(false);

			// Hides the template; loot rows are cloned from it when they are needed.
			m_lootItemTemplate.gameObject.SetActive(false);
			rewardCharacters = new List<CombatRewardsScreenCharacter>();

			// The panel stays hidden until ShowResult turns it on.
			gameObject.SetActive(false);
		}

		protected void OnApplicationQuit()
		{
			isApplicationQuitting = true;
		}

		protected override void Start()
		{
			base.Start();

			int counter = 1;

			while (true)
			{
				// The post-increment means the search starts at "CombatRewardsScreenCharacter 1",
				// with a space, and stops at the first number that has no matching child.
				var temp = MyExtensionMethods.FindChildByName(gameObject, "CombatRewardsScreenCharacter " + (counter++).ToString(), true);

				if (temp == null)
				{
					break;
				}

				CombatRewardsScreenCharacter c = temp.GetComponent<CombatRewardsScreenCharacter>();

				rewardCharacters.Add(c);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (playerInput == null)
			{
				playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
			}

			// Registered on every enable and removed on disable, so presses are heard only while
			// the panel is active.
			playerInput.AddInputEventDelegate(OnAnyButtonInput, UpdateLoopType.Update, InputActionEventType.AxisActive);
		}

		protected override void OnDisable()
		{
			if (!isApplicationQuitting)
			{
				if (playerInput != null)
				{
					playerInput.RemoveInputEventDelegate(OnAnyButtonInput);
				}
			}

			base.OnDisable();
		}


		protected override void OnDestroy()
		{
			UIBehaviourSingleton<CombatRewardsScreen>.DeregisterSingletonInstance(this);
			base.OnDestroy();
		}

		#endregion

		#region Public Methods

		public void ShowResult(string text, bool victory, bool showRewards)
		{
			gameObject.SetActive(true);

			// The state setter also records the time, which starts the 0.7 second input delay.
			state = victory ? CombatRewardsState.ShowVictory : CombatRewardsState.ShowFailure;
			animator.SetBool("victory", victory);
			animator.SetTrigger("start");

			m_showRewards = showRewards;
			m_xpIconsPopulated = false;
			m_xpAwarded = false;
			m_goldAndItemsAwarded = false;

			if (victory)
			{
				AkSoundEngine.PostEvent("victory_1", gameObject);
				victoryText.text = text;
			}
			else
			{
				defeatText.text = text;
				// LongFadeOutSequence sets FadingOut at once, so after a defeat
				// AnimEventShowRewards returns early and Back is ignored.
				StartCoroutine(LongFadeOutSequence());
			}
		}

		#endregion

		#region Private Methods
		//called by the combat screen animation event.
		void AnimEventShowRewards()
		{
			// Depends on the enum order: once the panel is fading out or complete, this animation
			// event does nothing.
			if (state >= CombatRewardsState.FadingOut)
			{
				return;
			}

			state = CombatRewardsState.CountingUpXp;

			continueLegends.gameObject.SetActive(true);
			List<FighterStats> validHeroes = BehaviourSingleton<BattleManager>.Instance.awardXpCalculator.GetValidHeroes();
			bool isThereAnyAwardXP = BehaviourSingleton<BattleManager>.Instance.awardXpCalculator.IsThereAnyAwardXP(validHeroes);

			if (isThereAnyAwardXP)
			{
				AkSoundEngine.PostEvent("victory_2", gameObject);
				int totalEarned = 0;
				// Loops over UI slots rather than heroes. Slots past the hero count are hidden,
				// and each slot starts 0.25 s after the one before, so slot 2 starts at 0.5 s.
				for (int rewardCounter = 0; rewardCounter < rewardCharacters.Count; rewardCounter++)
				{
					CombatRewardsScreenCharacter rewardUI = rewardCharacters[rewardCounter];

					if (rewardCounter < validHeroes.Count)
					{
						rewardUI.gameObject.SetActive(true);
						var awardXp = BehaviourSingleton<BattleManager>.Instance.GetAwardXP(validHeroes[rewardCounter]);
						totalEarned += awardXp;
						rewardUI.Begin(validHeroes[rewardCounter], awardXp, validHeroes.Count, rewardCounter * 0.25f);
					}
					else
					{
						rewardUI.gameObject.SetActive(false);
					}
				}
				// From here on the characters own the XP grant, so ClaimUnclaimedRewards calls
				// SkipAndQuit instead of adding XP directly.
				m_xpIconsPopulated = true;
				Singleton<GameState>.Instance.IncreaseGameplayStat("partyXpEarned", totalEarned);
			}
			else
			{
				// With no XP to show, a skipping NextState from CountingUpXp goes straight to
				// MoveToShowItems.
				NextState(true);
			}
		}

		private void MoveToShowItems()
		{
			state = CombatRewardsState.AnimatingItems;

			bool isThereAnyAwardXP = BehaviourSingleton<BattleManager>.Instance.awardXpCalculator.IsThereAnyAwardXP(Singleton<GameState>.Instance.GetPartyHeroes());

			if (isThereAnyAwardXP)
			{
				scoreChartUI.gameObject.SetActive(true);
				scoreChartUI.Populate(BehaviourSingleton<BattleManager>.Instance.awardXpCalculator);
			}
			else
			{
				scoreChartUI.gameObject.SetActive(false);
			}

			int gold = Singleton<BattleParams>.Instance.rewards.gold;
			int shadowCoin = Singleton<BattleParams>.Instance.rewards.shadowCoin;

			// Gold, coins and a ToList copy of the items are read before Reset, so the values used
			// below do not depend on what Reset does to the rewards.
			List<ItemInstance> normalItems = Singleton<BattleParams>.Instance.rewards.items.ToList();
			Singleton<BattleParams>.Instance.rewards.Reset();

			List<ItemInstance> itemsWon = new List<ItemInstance>();
			ItemInstance.MergeItemLists(itemsWon, normalItems, true);

			if (itemsWon.Count > 0 || gold > 0 || shadowCoin > 0 || isThereAnyAwardXP)
			{
				AkSoundEngine.PostEvent("victory_3", gameObject);
				goldEarnedLabel.text = string.Format("<sprite=0>{0}", gold);
				shadowCoinEarnedLabel.text = string.Format("<sprite=1>{0}", shadowCoin);

				// Example: with 2 pooled rows and 5 items won, three clones are added, named
				// LootItemUI_2 to LootItemUI_4.
				while (lootItemUIs.Count < itemsWon.Count)
				{
					LootItemUI lootItemUI = Instantiate<LootItemUI>(m_lootItemTemplate, m_lootItemTemplate.transform.parent, false);
					lootItemUI.gameObject.name = "LootItemUI_" + lootItemUIs.Count;
					m_itemsGrid.SetActive(true);
					lootItemUI.gameObject.SetActive(true);
					lootItemUIs.Add(lootItemUI);
				}

				float time = 0.0f;
				for (int counter = 0; counter < lootItemUIs.Count; ++counter)
				{
					if (counter < itemsWon.Count)
					{
						lootItemUIs[counter].gameObject.SetActive(true);
						lootItemUIs[counter].Populate(itemsWon[counter], time);
						time += 0.25f;
					}
					else
					{
						lootItemUIs[counter].gameObject.SetActive(false);
					}
				}

				Singleton<GameState>.Instance.inventory.AddGold(gold, false);
				Singleton<GameState>.Instance.inventory.AddCurrency(Inventory.Currency.ShadowCoin, shadowCoin, false);
				foreach (ItemInstance item in itemsWon)
				{
					Singleton<GameState>.Instance.inventory.AddItem(item, false, true);
				}

				m_goldAndItemsAwarded = true;
				m_itemsGrid.SetActive(normalItems.Count > 0);
				m_goldEarnedObj.SetActive(gold > 0);
				m_shadowCoinEarnedObj.SetActive(shadowCoin > 0);
				m_currencyContainerGrid.SetActive(gold > 0 || shadowCoin > 0);
				animator.SetBool("loot", true);
			}
			else
			{
				// With nothing to show, a skipping NextState from AnimatingItems starts the fade
				// at once.
				NextState(true);
			}
		}

		/// <summary>
		/// Hidden slots are ignored, so if no slot is active this returns true at once.
		/// </summary>
		private bool CountingXPComplete()
		{
			foreach (CombatRewardsScreenCharacter rewardCharacter in rewardCharacters)
			{
				if (rewardCharacter.gameObject.activeInHierarchy)
				{
					if (!rewardCharacter.isComplete)
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool ItemsAnimatedComplete()
		{
			foreach (LootItemUI itemUi in lootItemUIs)
			{
				if (itemUi.gameObject.activeInHierarchy)
				{
					if (!itemUi.isComplete)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// ShowVictory and ShowFailure wait 0.7 s. HoldingAtXP waits 0.8 s after a level-up and 0.2
		/// s otherwise, and HoldingAtEnd waits 0.2 s. Any other state returns 0, so a press is
		/// accepted immediately.
		/// </summary>
		private float GetTimeBeforeNextStateChange()
		{
			switch (state)
			{
				case CombatRewardsState.ShowVictory:
				case CombatRewardsState.ShowFailure:
					return 0.7f;

				case CombatRewardsState.HoldingAtXP:
				case CombatRewardsState.HoldingAtEnd:
					if (leveledUp && state == CombatRewardsState.HoldingAtXP)
					{
						return LongDelayBetweenStateChange;
					}

					return DelayBetweenStateChange;
			}

			return 0.0f;
		}

		private void OnAnyButtonInput(InputActionEventData data)
		{
			// Presses are ignored while another airship UI element has focus.
			if (gameObject.activeInHierarchy && 
				Singleton<AirshipUIManager>.Instance.GetCurrentFocus() == null)
			{
				// skip move and tab actions for rewards screen
				switch(data.actionId)
				{
					case 40:
					case 39:
					case 91:
					case 90:
					case 51:
					case 50:
						return;
				}

				// Back skips the input delay: it grants everything still pending and fades out
				// from any state before FadingOut.
				if (data.actionId == RewiredConsts.Action.Back &&
					state < CombatRewardsState.FadingOut)
				{
					ClaimUnclaimedRewards();
					StartCoroutine(FadeResultsSequence());
					return;
				}
				else if (!Slomo.HasTimePassedUnscaled(m_lastStateChangeTime, GetTimeBeforeNextStateChange()))
				{
					return;
				}

				// The press is only flagged here; the next Update acts on it, so at most one press
				// is handled per frame.
				m_inputEvent = true;
			}
		}

		/// <summary>
		/// skipHold jumps past the hold states. It is used when there is nothing to show, or in the
		/// hold states, to move straight on.
		/// </summary>
		private void NextState(bool skipHold = false)
		{
			if (skipHold)
			{
				switch (state)
				{
					case CombatRewardsState.CountingUpXp:
						// skip past hold level up and go straight to show items
						MoveToShowItems();
						break;

					case CombatRewardsState.HoldingAtXP:
						MoveToShowItems();
						break;

					case CombatRewardsState.AnimatingItems:
						StartCoroutine(FadeResultsSequence());

						break;

					case CombatRewardsState.HoldingAtEnd:
						StartCoroutine(FadeResultsSequence());
						break;
				}
			}
			else
			{
				switch (state)
				{
					case CombatRewardsState.CountingUpXp:
						state = CombatRewardsState.HoldingAtXP;
						break;

					case CombatRewardsState.HoldingAtXP:
						// Each press at this point shows the next queued rewards for every
						// character that still has some. Only when none are left does it move on
						// to items.
						bool levelUpQueued = false;
						foreach (CombatRewardsScreenCharacter rewardCharacter in rewardCharacters)
						{
							if (rewardCharacter.AreRewardsStillQueued())
							{
								rewardCharacter.ShowNextRewards();
								levelUpQueued = true;
							}
						}

						if (!levelUpQueued)
						{
							MoveToShowItems();
						}

						break;

					case CombatRewardsState.AnimatingItems:
						state = CombatRewardsState.HoldingAtEnd;
						break;

					case CombatRewardsState.HoldingAtEnd:
						StartCoroutine(FadeResultsSequence());
						break;
				}
			}
		}

		void Update()
		{
			// With either debug flag set, everything is granted and the fade starts on the first
			// frame before FadingOut.
			if (Singleton<GlobalVars>.Instance.debugAIControlHeroes ||
				Singleton<GlobalVars>.Instance.debugAutoWinCombat)
			{
				if (state < CombatRewardsState.FadingOut)
				{
					// auto-claim any rewards that haven't been claimed yet
					ClaimUnclaimedRewards();
					StartCoroutine(FadeResultsSequence());
					return;
				}
			}

			if (m_inputEvent)
			{
				switch (state)
				{
					// In ShowVictory a press only skips the animation, because NextState has no
					// case for this state.
					case CombatRewardsState.ShowVictory:
						animator.SetTrigger("skip");
						break;

					case CombatRewardsState.CountingUpXp:
						foreach (CombatRewardsScreenCharacter rewardCharacter in rewardCharacters)
						{
							rewardCharacter.skip = true;
						}
						// Marks XP as granted, so a later Back press neither calls SkipAndQuit nor
						// adds XP again.
						m_xpAwarded = true;

						break;

					case CombatRewardsState.AnimatingItems:
						animator.SetTrigger("skip");
						foreach (LootItemUI itemUi in lootItemUIs)
						{
							itemUi.skip = true;
						}

                        AkSoundEngine.PostEvent("take_all", gameObject);
						break;
				}

				// After a skip this moves CountingUpXp to HoldingAtXP, or AnimatingItems to
				// HoldingAtEnd, in the same frame.
				NextState(false);
				m_inputEvent = false;
			}

			// Without any input, the counting and item states move on by themselves once every
			// visible element reports that it is complete.
			switch (state)
			{
				case CombatRewardsState.CountingUpXp:
					if (CountingXPComplete())
					{
						NextState(false);
					}
					break;

				case CombatRewardsState.AnimatingItems:
					if (ItemsAnimatedComplete())
					{
						NextState(false);
					}
					break;
			}

			// Runs every frame while the panel is active, keeping the pause menu and the other
			// input schemes blocked.
			Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();
			Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 3);
		}

		/// <summary>
		/// Safe to call more than once: each kind of reward is granted only if its flag is still
		/// false.
		/// </summary>
		private void ClaimUnclaimedRewards()
		{
			if (!m_goldAndItemsAwarded)
			{
				int gold = Singleton<BattleParams>.Instance.rewards.gold;
				int shadowCoin = Singleton<BattleParams>.Instance.rewards.shadowCoin;

				List<ItemInstance> normalItems = Singleton<BattleParams>.Instance.rewards.items.ToList();
				Singleton<BattleParams>.Instance.rewards.Reset();

				List<ItemInstance> itemsWon = new List<ItemInstance>();
				ItemInstance.MergeItemLists(itemsWon, normalItems, true);

				Singleton<GameState>.Instance.inventory.AddGold(gold, false);
				Singleton<GameState>.Instance.inventory.AddCurrency(Inventory.Currency.ShadowCoin, shadowCoin, false);
				foreach (ItemInstance item in itemsWon)
				{
					Singleton<GameState>.Instance.inventory.AddItem(item, false, true);
				}

				m_goldAndItemsAwarded = true;
			}

			if (!m_xpAwarded)
			{
				// If the XP slots were already filled in, each character finishes through
				// SkipAndQuit; otherwise XP is added straight to each valid hero without any UI.
				if (m_xpIconsPopulated)
				{
					foreach (CombatRewardsScreenCharacter rewardCharacter in rewardCharacters)
					{
						rewardCharacter.SkipAndQuit();
					}
				}
				else
				{
					List<FighterStats> validHeroes = BehaviourSingleton<BattleManager>.Instance.awardXpCalculator.GetValidHeroes();
					bool isThereAnyAwardXP = BehaviourSingleton<BattleManager>.Instance.awardXpCalculator.IsThereAnyAwardXP(validHeroes);

					if (isThereAnyAwardXP)
					{
						int totalEarned = 0;

						for (int rewardCounter = 0; rewardCounter < validHeroes.Count; rewardCounter++)
						{
							var awardXp = BehaviourSingleton<BattleManager>.Instance.GetAwardXP(validHeroes[rewardCounter]);
							validHeroes[rewardCounter].AddXP(awardXp);
							totalEarned += awardXp;
						}

						Singleton<GameState>.Instance.IncreaseGameplayStat("partyXpEarned", totalEarned);
					}
				}

				m_xpAwarded = true;
			}
		}

		/// <summary>
		/// WaitForSeconds uses scaled time, unlike the unscaled input delay.
		/// </summary>
		private System.Collections.IEnumerator FadeResultsSequence()
		{
			state = CombatRewardsState.FadingOut;
			BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(0.5f);
			yield return new WaitForSeconds(0.5f);
			gameObject.SetActive(false);
			state = CombatRewardsState.Complete;
		}

		/// <summary>
		/// Used after a defeat: a 3.5 s hold and then a 0.5 s fade, 4 s in all.
		/// </summary>
		private System.Collections.IEnumerator LongFadeOutSequence()
		{
			state = CombatRewardsState.FadingOut;
			yield return new WaitForSeconds(3.5f);
			BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(0.5f);
			yield return new WaitForSeconds(0.5f);
			gameObject.SetActive(false);
			state = CombatRewardsState.Complete;
		}
		#endregion

		/// <summary>
		/// The order matters: the code compares states with FadingOut using less-than and
		/// greater-than-or-equal.
		/// </summary>
		private enum CombatRewardsState
		{
			None,			// <- start here
			ShowVictory,	// victory title shows, starts backing stroke anim
			ShowFailure,	// failure shows
			CountingUpXp,	// starts counting up xp. switches to HoldingAtXP
			HoldingAtXP,	// if there's a lv up, this holds until player presses input
			AnimatingItems,	// start with this to anim out loot
			HoldingAtEnd,	// this waits for user to hit input, at which point the screen closes
			FadingOut,		// should be immediately next to go to complete
			Complete		// flag used to notify combat battle manager that this is over
		}
	}
}

/*
 * Shows a singleton codex page with a group of dungeon tiles and, for the focused tile, lists of
 * stat, bar and event entries taken from DungeonCodexRecord. Focusing a tile stores its dungeon id
 * and category and sets a dirty flag. Update then rebuilds the three lists from pooled copies of
 * hidden templates. A tile is shown only when GlobalVars.showAllDungeonCodex is set or the
 * "dungeonEntered" stat for its dungeon is nonzero. This visibility is checked in Start and on
 * each later enable. The console command raises that stat for every dungeon record.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Tilde;

namespace BC
{
	public class CodexUI : UIBehaviourSingleton<CodexUI>
	{
		AirshipUIComponent uiContainer { get; set; }
		/// <summary>
		/// These pools of entry UIs only grow; extra entries are hidden rather than destroyed.
		/// </summary>
		List<DungeonCodexUIEntry> codexEntryUIs { get; set; }
		List<DungeonCodexStatEntryUI> statEntryUIs { get; set; }
		List<DungeonCodexBarEntryUI> barEntryUIs { get; set; }
		List<DungeonCodexEventEntryUI> eventEntryUIs { get; set; }

		public bool visible
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public void TakeFocus()
		{
			uiContainer.TakeFocus();
		}

		/// <summary>
		/// Any existing book labels are replaced with a single Back label that runs the given
		/// callback.
		/// </summary>
		public void PopulateBookLabels(UnityAction backCallback)
		{
			UIBehaviourSingleton<BigBookUI>.Instance.ClearBookLabels();
			UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(RewiredConsts.Action.Back, "BookUI/CloseBook", backCallback, false);
		}

		[Header("Properties")]
		[SerializeField]
		AirshipButtonGroup m_dungeonTileGroup;
		[SerializeField]
		AirshipUIScrollableBox m_statsScrollingBox;

		[SerializeField]
		GameObject m_totalsHeader;
		[SerializeField]
		GameObject m_statsContainer;
		[SerializeField]
		GameObject m_barsContainer;
		[SerializeField]
		GameObject m_eventsContainer;

		[Header("Templates")]
		[SerializeField]
		DungeonCodexStatEntryUI m_statEntryTemplate;
		[SerializeField]
		DungeonCodexBarEntryUI m_barEntryTemplate;
		[SerializeField]
		DungeonCodexEventEntryUI m_eventEntryTemplate;

		DungeonCodexRecord.ECodexEntryCategory m_currentCategory;

		string m_currentDungeonId;

		bool m_isDirty;

		#region Overrides

		/// <summary>
		/// This acts only when disable is true: it deactivates the GameObject itself, or the
		/// GameObject of a component. The type argument is not used.
		/// </summary>
		void ValidateProperty(object template, System.Type componentClass, bool disable = false)
		{
			if (disable)
			{
				if (template is GameObject)
				{
					(template as GameObject).gameObject.SetActive(false);
				}
				else
				{
					(template as MonoBehaviour).gameObject.SetActive(false);
				}
			}
		}

		protected override void Awake()
		{
			// Registration happens before the early-out check, so Instance is set even when Awake
			// returns early and the lists are never created.
			UIBehaviourSingleton<CodexUI>.RegisterSingletonInstance(this);
			if (BattleChasersApplication.Instance.EarlyOutFromAwake(this.gameObject))
			{
				return;
			}
			base.Awake();
			
			codexEntryUIs = new List<DungeonCodexUIEntry>();
			statEntryUIs = new List<DungeonCodexStatEntryUI>();
			barEntryUIs = new List<DungeonCodexBarEntryUI>();
			eventEntryUIs = new List<DungeonCodexEventEntryUI>();

			ValidateProperty(m_dungeonTileGroup, typeof(AirshipButtonGroup));
			ValidateProperty(m_totalsHeader, typeof(GameObject));
			ValidateProperty(m_statsContainer, typeof(GameObject));
			ValidateProperty(m_barsContainer, typeof(GameObject));
			ValidateProperty(m_eventsContainer, typeof(GameObject));
			// The three templates are hidden so they never show themselves. UpdateVisual clones
			// them and activates the clones it needs.
			ValidateProperty(m_statEntryTemplate, typeof(DungeonCodexStatEntryUI), true);
			ValidateProperty(m_barEntryTemplate, typeof(DungeonCodexBarEntryUI), true);
			ValidateProperty(m_eventEntryTemplate, typeof(DungeonCodexEventEntryUI), true);

			uiContainer = GetComponent<AirshipUIComponent>();
		}

		protected override void Start()
		{
			base.Start();

			bool showFirstElement = false;

			// The first tile is focused as soon as it is wired, so the page has content before any
			// input.
			foreach (var item in m_dungeonTileGroup.GetChildren())
			{
				var entry = item.GetComponent<DungeonCodexUIEntry>();
				item.onFocused.AddListener(() => { OnDungeonEntryFocused(entry); });

				if (!showFirstElement)
				{
					OnDungeonEntryFocused(entry);
					showFirstElement = true;
				}

				codexEntryUIs.Add(entry);
			}

			RefreshCodexUIButtons();

			// Positive input on axis 90 scrolls the stats box up, and negative input scrolls it
			// down.
			uiContainer.AddInputCallback(90, UIKeyState.Pressed, UIAxisDirection.Positive, OnScrollUp);
			uiContainer.AddInputCallback(90, UIKeyState.Pressed, UIAxisDirection.Negative, OnScrollDown);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
            // Each time the page is enabled, the current play time is written through
            // SetMaxGameplayStat.
            Singleton<GameState>.Instance.SetMaxGameplayStat("timePlayed", Singleton<GameState>.Instance.timePlayed);
			
			// The tile list is filled in Start, so the first enable, which comes before Start,
			// skips the refresh.
			if(codexEntryUIs.Count > 0)
			{
				RefreshCodexUIButtons();
			}
		}

		protected override void OnDestroy()
		{
			UIBehaviourSingleton<CodexUI>.DeregisterSingletonInstance(this);
			base.OnDestroy();
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// This clears tile selection when the page closes.
			m_dungeonTileGroup.DeselectButtons();
		}

		void Update()
		{
			if (m_isDirty)
			{
				UpdateVisual();
				m_isDirty = false;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Tiles with an empty dungeonId are skipped and keep their current active state. Any other
		/// tile shows once its dungeon has been entered at least once.
		/// </summary>
		void RefreshCodexUIButtons()
		{
			foreach (var codexEntry in codexEntryUIs)
			{
				if (codexEntry.dungeonId != string.Empty)
				{
					codexEntry.gameObject.SetActive(Singleton<GlobalVars>.Instance.showAllDungeonCodex || Singleton<GameState>.Instance.GetGameplayStat("dungeonEntered", codexEntry.dungeonId, string.Empty) != 0);
				}
			}
		}

		void OnDungeonEntryFocused(DungeonCodexUIEntry entry)
		{
			entry.button.selected = true;
			m_currentDungeonId = entry.dungeonId;
			// An empty or null id selects the Summary category; any other id selects
			// SingleDungeon.
			m_currentCategory = string.IsNullOrEmpty(m_currentDungeonId) ? DungeonCodexRecord.ECodexEntryCategory.Summary : DungeonCodexRecord.ECodexEntryCategory.SingleDungeon;
			m_isDirty = true;
		}

		void OnScrollUp()
		{
			m_statsScrollingBox.ScrollUp();
		}

		void OnScrollDown()
		{
			m_statsScrollingBox.ScrollDown();
		}

		/// <summary>
		/// The three lists follow the same pooling pattern. For example, 5 stat records with 3
		/// existing UIs clones 2 more and shows all 5. A later focus with 2 records shows 2 and
		/// hides 3. The totals header depends only on stats and bars, not events. The scroll is
		/// reset after every rebuild.
		/// </summary>
		void UpdateVisual()
		{
			var statRecords = DungeonCodexRecord.GetCodexEntries(m_currentCategory, m_currentDungeonId, DungeonCodexRecord.ECodexEntryType.Stat);
			var barRecords = DungeonCodexRecord.GetCodexEntries(m_currentCategory, m_currentDungeonId, DungeonCodexRecord.ECodexEntryType.Bar);
			var eventRecrods = DungeonCodexRecord.GetCodexEntries(m_currentCategory, m_currentDungeonId, DungeonCodexRecord.ECodexEntryType.Event);

			m_totalsHeader.SetActive(statRecords.Count > 0 || barRecords.Count > 0);

			//Dungeon Codex Stats
			while (statEntryUIs.Count < statRecords.Count)
			{
				// Clones go under the template's parent with worldPositionStays false, so they lay
				// out alongside the template.
				var statUI = Instantiate(m_statEntryTemplate, m_statEntryTemplate.transform.parent, false);
				statEntryUIs.Add(statUI);
			}

			if (statRecords.Count > 0)
			{
				m_statsContainer.SetActive(true);
				int i = 0;
				for (; i < statRecords.Count; i++)
				{
					statEntryUIs[i].gameObject.SetActive(true);
					statEntryUIs[i].record = statRecords[i];
					statEntryUIs[i].dungeonId = m_currentDungeonId;
				}
				for (; i < statEntryUIs.Count; i++)
				{
					statEntryUIs[i].gameObject.SetActive(false);
				}
			}
			else
			{
				m_statsContainer.SetActive(false);
			}

			//Dungeon Codex Bars
			while (barEntryUIs.Count < barRecords.Count)
			{
				var barUI = Instantiate(m_barEntryTemplate, m_barEntryTemplate.transform.parent, false);
				barEntryUIs.Add(barUI);
			}

			if (barRecords.Count > 0)
			{
				m_barsContainer.SetActive(true);
				int i = 0;
				for (; i < barRecords.Count; i++)
				{
					barEntryUIs[i].gameObject.SetActive(true);
					barEntryUIs[i].record = barRecords[i];
					barEntryUIs[i].dungeonId = m_currentDungeonId;
				}
				for (; i < barEntryUIs.Count; i++)
				{
					barEntryUIs[i].gameObject.SetActive(false);
				}
			}
			else
			{
				m_barsContainer.SetActive(false);
			}

			//Dungeon Codex Events
			while (eventEntryUIs.Count < eventRecrods.Count)
			{
				var eventUI = Instantiate(m_eventEntryTemplate, m_eventEntryTemplate.transform.parent, false);
				eventEntryUIs.Add(eventUI);
			}

			if (eventRecrods.Count > 0)
			{
				m_eventsContainer.SetActive(true);
				int i = 0;
				for (; i < eventRecrods.Count; i++)
				{
					eventEntryUIs[i].gameObject.SetActive(true);
					eventEntryUIs[i].record = eventRecrods[i];
					eventEntryUIs[i].dungeonId = m_currentDungeonId;
				}
				for (; i < eventEntryUIs.Count; i++)
				{
					eventEntryUIs[i].gameObject.SetActive(false);
				}
			}
			else
			{
				m_eventsContainer.SetActive(false);
			}

			m_statsScrollingBox.ResetScroll();
		}

		#endregion

		#region Console Commands

		/// <summary>
		/// Every dungeon record gets its "dungeonEntered" stat raised by 1. The tiles pick this up
		/// on the page's next enable through RefreshCodexUIButtons.
		/// </summary>
		[ConsoleCommand("unlock_codex", "Unlocks all codex entries")]
		public static void Command_UnlockCodex(string[] vals)
		{
			foreach (var record in DungeonRecord.All)
			{
				Singleton<GameState>.Instance.IncreaseGameplayStat("dungeonEntered", record.id, 1);
			}
		}

		#endregion
	}
}

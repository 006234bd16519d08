/*
 * Shows one save slot's data on the save/load menu. A caller hands it a SaveFileRef through
 * Populate, which only stores the data and sets a dirty flag. LateUpdate then redraws the text,
 * bottom bar and hero portraits once. The redraw picks one of three layouts: an empty slot, a
 * readable save, or an unreadable save that still shows whatever metadata it has. Awake finds the
 * child objects by name, and a listener on the slot's own button shows the delete button only
 * while a filled slot is selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace BC
{
	/// <summary>
	/// An object on the save/load menu that displays save data at a given slot
	/// </summary>
	public class SaveSlotUI : UnityEngine.EventSystems.UIBehaviour
	{
		/// <summary>
		/// Set by Populate and cleared by LateUpdate after a redraw, so several Populate calls in
		/// one frame cost a single UpdateVisual.
		/// </summary>
		private bool m_isDirty;
		private SaveFileRef m_saveRef;
		/// <summary>
		/// Number shown on the slot; SaveLoadUI passes list position plus one, so the first slot
		/// reads 1.
		/// </summary>
		private int m_slotIndex;

		// Unity GameObject Variables
		public AirshipButton button { get; private set; }
		public AirshipButton deleteButton { get; private set; }
		/// <summary>
		/// An empty slot counts as loadable, so selecting it is allowed; only a filled slot whose
		/// ref is not valid is refused.
		/// </summary>
		public bool loadable { get { return empty || m_saveRef.valid; } }
		public bool empty { get { return m_saveRef == null; } }
		private List<HeroSavePortrait> heroPortraits { get; set; }
		private GameObject bottomBarBG { get; set; }
		private TextMeshProUGUI slotNumberText { get; set; }
		private TextMeshProUGUI nameText { get; set; }
		private TextMeshProUGUI timestampText { get; set; }
		private TextMeshProUGUI locationText { get; set; }

		protected override void Awake()
		{
			base.Awake();
			button = gameObject.GetComponent<AirshipButton>();
			button.onSelectUpdate.AddListener(OnSelectUpdate);
			bottomBarBG = gameObject.FindChildByName("BottomBarBG");

			GameObject dbgo = gameObject.FindChildByName("DeleteButton");
			if (dbgo != null)
			{
				deleteButton = dbgo.GetComponent<AirshipButton>();
				deleteButton.gameObject.SetActive(false);
			}

			GameObject stxt = gameObject.FindChildByName("SlotNumber");
			if (stxt != null)
				slotNumberText = stxt.GetComponent<TextMeshProUGUI>();

			GameObject nametxt = gameObject.FindChildByName("SlotName");
			if (nametxt != null)
				nameText = nametxt.GetComponent<TextMeshProUGUI>();

			GameObject tiktxt = gameObject.FindChildByName("Timestamp");
			if (tiktxt != null)
				timestampText = tiktxt.GetComponent<TextMeshProUGUI>();

			GameObject loctxt = gameObject.FindChildByName("Location");
			if (loctxt != null)
				locationText = loctxt.GetComponent<TextMeshProUGUI>();

			// Hero portraits
			heroPortraits = new List<HeroSavePortrait>();
			// Collects children named Hero 1, Hero 2 and so on, stopping at the first missing
			// number; inactive ones are skipped, so list index and child number can differ.
			// UpdateVisual addresses the first three entries by index.
			int i = 1;
			while (true)
			{
				string name = string.Format("Hero {0}", i++);
				GameObject hpgo = gameObject.FindChildByName(name);
				if (hpgo == null)
					break;
				if (hpgo.activeInHierarchy)
				{
					HeroSavePortrait hp = hpgo.GetComponent<HeroSavePortrait>();
					heroPortraits.Add(hp);
				}
			}
		}

		/// <summary>
		/// Only stores the values; the visuals change in the next LateUpdate. A null data marks the
		/// slot empty.
		/// </summary>
		public void Populate(int slotIndex, SaveFileRef data)
		{
			m_slotIndex = slotIndex;
			m_saveRef = data;
			m_isDirty = true;
		}

		private void UpdateVisual()
		{
			// Always set slot number
			slotNumberText.text = m_slotIndex.ToString();

			if (empty)
			{
				bottomBarBG.SetActive(false);
				slotNumberText.text = Localization.Instance.Get("SaveLoadUI/EmptySaveSlot");
				timestampText.text = string.Empty;
				locationText.text = string.Empty;
				// Hide hero portraits
				for (int i = 0; i < 3; ++i)
					heroPortraits[i].gameObject.SetActive(false);
			}
			else if (loadable)
			{
				bottomBarBG.SetActive(true);

				slotNumberText.text = Localization.Instance.Get(string.Format("SaveFile/{0}", m_saveRef.saveName));
				timestampText.text = Localization.Instance.GetTimestamp(m_saveRef.timePlayed);
				MapRegionRecord mrr = BaseRecord<MapRegionRecord>.Find(m_saveRef.mapRegionId);
				locationText.text = mrr != null ? mrr.name : string.Empty;
				// Names and levels are parallel comma lists: heroes "a,b" with levels "5,7" fills
				// portraits 0 and 1, and the next loop hides portrait 2.
				string[] bcmembers = m_saveRef.heroes.Split(',');
				string[] levels = m_saveRef.levels.Split(',');
				int memberCount = bcmembers.Length;
				int i = 0;
				//load bc members
				for (; i < memberCount; ++i)
				{
					FighterRecord rec = BaseRecord<FighterRecord>.Find(bcmembers[i]);
					if (rec != null)
					{
						heroPortraits[i].gameObject.SetActive(true);
						heroPortraits[i].portrait.sprite = rec.portrait;
						heroPortraits[i].portrait.color = Color.white;
						heroPortraits[i].level.text = levels[i];
					}
					else
						heroPortraits[i].gameObject.SetActive(false);
				}
				//disable the rest
				for (; i < 3; ++i)
					heroPortraits[i].gameObject.SetActive(false);
			}
			else
			{
				bottomBarBG.SetActive(m_saveRef.metaDataValid);
				slotNumberText.text = Localization.Instance.Get("SaveLoadUI/CorruptFileTitle");
				timestampText.text = m_saveRef.metaDataValid ?
					Localization.Instance.GetTimestamp(m_saveRef.timePlayed) : string.Empty;
				MapRegionRecord mrr = m_saveRef.metaDataValid ?
					BaseRecord<MapRegionRecord>.Find(m_saveRef.mapRegionId) : null;
				locationText.text = mrr != null ? mrr.name : string.Empty;
				// Without readable metadata, a fixed list of three fighter ids with empty levels
				// is drawn, so the slot still shows portraits.
				string[] bcmembers = m_saveRef.metaDataValid ?
					m_saveRef.heroes.Split(',') : new[] {"calibretto", "gully", "garrison"};
				string[] levels = m_saveRef.metaDataValid ?
					m_saveRef.levels.Split(',') : new[] {string.Empty, string.Empty, 
						string.Empty};
				int memberCount = bcmembers.Length;
				int i = 0;
				//load bc members
				for (; i < memberCount; ++i)
				{
					FighterRecord rec = BaseRecord<FighterRecord>.Find(bcmembers[i]);
					if (rec != null)
					{
						heroPortraits[i].gameObject.SetActive(true);
						heroPortraits[i].portrait.sprite = rec.portrait;
						// The dark grey tint marks these portraits as belonging to a save that
						// cannot be loaded.
						heroPortraits[i].portrait.color = new Color(.2f, .2f, .2f);
						heroPortraits[i].level.text = levels[i];
					}
				}
				//disable the rest
				for (; i < 3; ++i)
					heroPortraits[i].gameObject.SetActive(false);
			}
		}

		private void LateUpdate()
		{
			if (m_isDirty)
			{
				UpdateVisual();
				m_isDirty = false;
			}
		}

		/// <summary>
		/// Runs on the button's select update; keeps the delete button hidden for empty slots and
		/// for slots that are not selected.
		/// </summary>
		private void OnSelectUpdate()
		{
			if (deleteButton != null)
				deleteButton.gameObject.SetActive(!empty && button.IsSelected());
		}
	}
}

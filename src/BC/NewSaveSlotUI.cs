/*
 * Shows one save slot in a save/load menu and runs its delete-confirmation flow. Populate only
 * stores the slot index and save reference and marks the slot dirty. The next LateUpdate redraws
 * once through UpdateVisual, which picks one of three layouts: empty, loadable, or a save that is
 * neither (shown with the corrupt-file title). Awake finds the labels, badges, YES/NO buttons and
 * numbered portrait blocks by child name. TryDelete enters a deleting state. OnDeleteConfirm or
 * OnDeleteCancel leaves it and invokes the callbacks given to SetDeleteCallbacks, and losing
 * selection while deleting also counts as a cancel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
	public class NewSaveSlotUI : UIBehaviour
	{
		/// <summary>
		/// An empty slot counts as loadable. The empty check comes first, so m_saveRef.valid is
		/// only read when a reference exists.
		/// </summary>
		public bool loadable
		{
			get
			{
				return this.empty || this.m_saveRef.valid;
			}
		}

		/// <summary>
		/// A slot is empty when it has no save reference, which includes after Populate is called
		/// with null, as OnDeleteConfirm does.
		/// </summary>
		public bool empty
		{
			get
			{
				return this.m_saveRef == null;
			}
		}

		/// <summary>
		/// TryDelete sets this, and confirm or cancel clears it. While it is set, LateUpdate stops
		/// re-showing the badge objects that TryDelete hid.
		/// </summary>
		public bool isDeleting { get; private set; }

		public Animator animator { get; private set; }

		public AirshipButton button { get; private set; }

		public AirshipButton confirmDeleteButton { get; private set; }

		public AirshipButton cancelDeleteButton { get; private set; }

		/// <summary>
		/// OnDeleteConfirm invokes this without a null check, so SetDeleteCallbacks must run before
		/// a delete is confirmed; cancelDeleteEvent is used the same way by OnDeleteCancel.
		/// </summary>
		public UnityAction confirmDeleteEvent { get; private set; }

		public UnityAction cancelDeleteEvent { get; private set; }

		private List<NewHeroSavePortrait> heroPortraits { get; set; }

		private GameObject bottomBarBG { get; set; }

		private GameObject newGamePlusObj { get; set; }

		private GameObject storyCompletedObj { get; set; }

		private TextMeshProUGUI slotNameText { get; set; }

		private TextMeshProUGUI timestampText { get; set; }

		private TextMeshProUGUI locationText { get; set; }

		protected override void Awake()
		{
			base.Awake();
			this.animator = base.gameObject.GetComponent<Animator>();
			this.button = base.gameObject.GetComponent<AirshipButton>();
			// This listener is what turns losing selection during a delete prompt into a cancel.
			this.button.onSelectUpdate.AddListener(new UnityAction(this.OnSelectUpdate));
			this.bottomBarBG = base.gameObject.FindChildByName("BottomBarBG", true);
			GameObject childObject = base.gameObject.FindChildByName("MenuEntry_YES", true);
			if (childObject != null)
			{
				this.confirmDeleteButton = childObject.GetComponent<AirshipButton>();
				this.confirmDeleteButton.onSelected.AddListener(new UnityAction(this.OnDeleteConfirm));
			}
			childObject = base.gameObject.FindChildByName("MenuEntry_NO", true);
			if (childObject != null)
			{
				this.cancelDeleteButton = childObject.GetComponent<AirshipButton>();
				this.cancelDeleteButton.onSelected.AddListener(new UnityAction(this.OnDeleteCancel));
			}
			childObject = base.gameObject.FindChildByName("TextMeshPro_SlotName", true);
			if (childObject != null)
			{
				this.slotNameText = childObject.GetComponent<TextMeshProUGUI>();
			}
			childObject = base.gameObject.FindChildByName("TextMeshPro_HrsPlayed", true);
			if (childObject != null)
			{
				this.timestampText = childObject.GetComponent<TextMeshProUGUI>();
			}
			childObject = base.gameObject.FindChildByName("TextMeshPro_Location", true);
			if (childObject != null)
			{
				this.locationText = childObject.GetComponent<TextMeshProUGUI>();
			}
			this.storyCompletedObj = base.gameObject.FindChildByName("StoryCompleted", true);
			this.newGamePlusObj = base.gameObject.FindChildByName("NewGamePlus", true);
			this.heroPortraits = new List<NewHeroSavePortrait>();
			// Portrait blocks are found by counting up from CharacterBlock1 until a name is
			// missing. With blocks 1 to 3 present and 4 absent, the list holds three portraits in
			// order, even if CharacterBlock5 exists.
			int characterBlockIndex = 1;
			for (;;)
			{
				string name = string.Format("CharacterBlock{0}", characterBlockIndex++);
				childObject = base.gameObject.FindChildByName(name, true);
				if (!(childObject != null))
				{
					break;
				}
				NewHeroSavePortrait heroPortrait = childObject.GetComponent<NewHeroSavePortrait>();
				heroPortrait.gameObject.SetActive(true);
				this.heroPortraits.Add(heroPortrait);
			}
			childObject = base.gameObject.FindChildByName("Characters", true);
			if (childObject != null)
			{
				childObject.SetActive(true);
			}
		}

		/// <summary>
		/// Nothing is drawn here. The dirty flag defers the redraw to LateUpdate, so several calls
		/// in one frame cost a single UpdateVisual.
		/// </summary>
		public void Populate(int slotIndex, SaveFileRef data)
		{
			this.m_slotIndex = slotIndex;
			this.m_saveRef = data;
			this.m_isDirty = true;
		}

		/// <summary>
		/// Both badges are turned off first, and only the loadable branch turns them back on. Hero
		/// data arrives as three comma-separated strings split in parallel, where entry i of each
		/// describes the same hero.
		/// </summary>
		private void UpdateVisual()
		{
			this.animator.SetBool("hasSave", !this.empty);
			this.storyCompletedObj.SetActive(false);
			this.newGamePlusObj.SetActive(false);
			int heroCount = 0;
			string[] heroIds = null;
			string[] heroLevels = null;
			string[] heroInPartyFlags = null;
			Color portraitColor = Color.white;
			if (this.empty)
			{
				this.slotNameText.text = Singleton<Localization>.Instance.Get("SaveLoadUI/EmptySaveSlot");
				this.timestampText.text = string.Empty;
				this.locationText.text = string.Empty;
			}
			else if (this.loadable)
			{
				// lastPlayed is read as a Windows file time in UTC. A value of zero or less means
				// there is no date, so only the localized name is shown.
				if (this.m_saveRef.lastPlayed > 0L)
				{
					DateTime lastPlayedDate = DateTime.FromFileTimeUtc(this.m_saveRef.lastPlayed);
					this.slotNameText.text = string.Concat(new string[]
					{
						Singleton<Localization>.Instance.Get(string.Format("SaveFile/{0}", this.m_saveRef.saveName)),
						" - ",
						Singleton<Localization>.Instance.GetDateStr(lastPlayedDate)
					});
				}
				else
				{
					this.slotNameText.text = Singleton<Localization>.Instance.Get(string.Format("SaveFile/{0}", this.m_saveRef.saveName));
				}
				this.timestampText.text = Singleton<Localization>.Instance.GetTimePlayed(this.m_saveRef.timePlayed);
				this.storyCompletedObj.SetActive(this.m_saveRef.storyCompleted);
				this.newGamePlusObj.SetActive(this.m_saveRef.newGamePlus);
				MapRegionRecord mapRegionRecord = BaseRecord<MapRegionRecord>.Find(this.m_saveRef.mapRegionId);
				// A region id with no matching record leaves the location blank rather than
				// failing.
				this.locationText.text = ((!(mapRegionRecord != null)) ? string.Empty : mapRegionRecord.name);
				heroIds = this.m_saveRef.heroes.Split(new char[]
				{
					','
				});
				heroLevels = this.m_saveRef.levels.Split(new char[]
				{
					','
				});
				heroInPartyFlags = this.m_saveRef.inParty.Split(new char[]
				{
					','
				});
				// The count comes from the hero list alone. The levels and in-party strings are
				// read at the same indices, so each needs at least as many entries as heroes.
				heroCount = heroIds.Length;
			}
			else
			{
				// This layout is for a save that is neither empty nor valid. If its metadata is
				// still valid, the date, time played, location and heroes are shown under the
				// corrupt title.
				if (this.m_saveRef.metaDataValid && this.m_saveRef.lastPlayed > 0L)
				{
					DateTime corruptLastPlayedDate = DateTime.FromFileTimeUtc(this.m_saveRef.lastPlayed);
					this.slotNameText.text = Singleton<Localization>.Instance.Get("SaveLoadUI/CorruptFileTitle") + " - " + Singleton<Localization>.Instance.GetDateStr(corruptLastPlayedDate);
				}
				else
				{
					this.slotNameText.text = Singleton<Localization>.Instance.Get("SaveLoadUI/CorruptFileTitle");
				}
				this.timestampText.text = ((!this.m_saveRef.metaDataValid) ? string.Empty : Singleton<Localization>.Instance.GetTimePlayed(this.m_saveRef.timePlayed));
				MapRegionRecord mapRegionRecord2 = (!this.m_saveRef.metaDataValid) ? null : BaseRecord<MapRegionRecord>.Find(this.m_saveRef.mapRegionId);
				this.locationText.text = ((!(mapRegionRecord2 != null)) ? string.Empty : mapRegionRecord2.name);
				// Without usable metadata, three fixed hero ids with blank levels fill the
				// portraits as placeholders.
				heroIds = ((!this.m_saveRef.metaDataValid) ? new string[]
				{
					"calibretto",
					"gully",
					"garrison"
				} : this.m_saveRef.heroes.Split(new char[]
				{
					','
				}));
				heroLevels = ((!this.m_saveRef.metaDataValid) ? new string[]
				{
					string.Empty,
					string.Empty,
					string.Empty
				} : this.m_saveRef.levels.Split(new char[]
				{
					','
				}));
				heroInPartyFlags = ((!this.m_saveRef.metaDataValid) ? new string[]
				{
					string.Empty,
					string.Empty,
					string.Empty
				} : this.m_saveRef.inParty.Split(new char[]
				{
					','
				}));
				heroCount = heroIds.Length;
				// Darkens every portrait drawn for this save to a 0.2 grey tint, which marks the
				// corrupt layout.
				portraitColor = new Color(0.2f, 0.2f, 0.2f);
			}
			int portraitIndex = 0;
			// In the empty layout the arrays stay null, so this loop is skipped and the loop below
			// hides every portrait.
			if (heroIds != null && heroLevels != null && heroInPartyFlags != null)
			{
				while (portraitIndex < heroCount)
				{
					// Each hero uses the portrait block at its own index. An unknown id hides that
					// block instead of shifting later heroes forward.
					FighterRecord fighterRecord = BaseRecord<FighterRecord>.Find(heroIds[portraitIndex]);
					if (fighterRecord != null)
					{
						this.heroPortraits[portraitIndex].gameObject.SetActive(true);
						this.heroPortraits[portraitIndex].portrait.sprite = fighterRecord.xpRewardPortrait;
						this.heroPortraits[portraitIndex].portrait.color = portraitColor;
						this.heroPortraits[portraitIndex].level.text = heroLevels[portraitIndex];
						// Only the exact flag "1" counts as in party. With the defaults, flags
						// "1,0,1" give sizes 100, 70 and 100, and blank placeholder flags give 70.
						this.heroPortraits[portraitIndex].portraitSize = ((heroInPartyFlags[portraitIndex] != "1") ? this.m_notInPartySize : this.m_inPartySize);
					}
					else
					{
						this.heroPortraits[portraitIndex].gameObject.SetActive(false);
					}
					portraitIndex++;
				}
			}
			// Hides every block past the last hero, for example blocks 3 and 4 when a save lists
			// two heroes.
			while (portraitIndex < this.heroPortraits.Count)
			{
				this.heroPortraits[portraitIndex].gameObject.SetActive(false);
				portraitIndex++;
			}
		}

		/// <summary>
		/// The badges are re-applied from the save every frame, except while the delete prompt has
		/// them hidden. The pending redraw from Populate then runs.
		/// </summary>
		private void LateUpdate()
		{
			if (this.m_saveRef != null)
			{
				if (!this.isDeleting)
				{
					this.storyCompletedObj.SetActive(this.m_saveRef.storyCompleted);
					this.newGamePlusObj.SetActive(this.m_saveRef.newGamePlus);
				}
			}
			if (this.m_isDirty)
			{
				this.UpdateVisual();
				this.m_isDirty = false;
			}
		}

		private void OnSelectUpdate()
		{
			if (this.isDeleting && !this.button.selected)
			{
				this.OnDeleteCancel();
			}
		}

		public void SetDeleteCallbacks(UnityAction confirmCallback, UnityAction cancelCallback)
		{
			this.confirmDeleteEvent = confirmCallback;
			this.cancelDeleteEvent = cancelCallback;
		}

		/// <summary>
		/// Focus moves to the NO button, so the prompt opens on cancel. The badges are hidden while
		/// the erase block is shown.
		/// </summary>
		public void TryDelete()
		{
			this.isDeleting = true;
			this.animator.SetBool("erase", true);
			base.gameObject.FindChildByName("EraseBlock", true).SetActive(true);
			this.cancelDeleteButton.TakeFocus();
			this.storyCompletedObj.SetActive(false);
			this.newGamePlusObj.SetActive(false);
		}

		/// <summary>
		/// hasSave is cleared on the animator right away. The owner's callback runs next, and then
		/// Populate(null) makes the next LateUpdate redraw the slot as empty.
		/// </summary>
		private void OnDeleteConfirm()
		{
			this.isDeleting = false;
			this.animator.SetBool("hasSave", false);
			this.animator.SetBool("erase", false);
			this.confirmDeleteButton.selected = false;
			this.confirmDeleteEvent.Invoke();
			this.button.TakeFocus();
			this.Populate(this.m_slotIndex, null);
		}

		/// <summary>
		/// Restores the badges from the save reference, so this needs a non-null m_saveRef.
		/// </summary>
		private void OnDeleteCancel()
		{
			this.isDeleting = false;
			this.animator.SetBool("erase", false);
			this.cancelDeleteButton.selected = false;
			this.cancelDeleteEvent.Invoke();
			this.button.TakeFocus();
			this.storyCompletedObj.SetActive(this.m_saveRef.storyCompleted);
			this.newGamePlusObj.SetActive(this.m_saveRef.newGamePlus);
		}

		/// <summary>
		/// Populate sets this flag and LateUpdate clears it after redrawing.
		/// </summary>
		private bool m_isDirty;

		private SaveFileRef m_saveRef;

		private int m_slotIndex;

		/// <summary>
		/// Portrait sizes in UpdateVisual: this one for heroes flagged in party, m_notInPartySize
		/// for the rest.
		/// </summary>
		[SerializeField]
		protected int m_inPartySize = 100;

		[SerializeField]
		protected int m_notInPartySize = 70;
	}
}

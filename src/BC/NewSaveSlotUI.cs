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
		public bool loadable
		{
			get
			{
				return this.empty || this.m_saveRef.valid;
			}
		}

		public bool empty
		{
			get
			{
				return this.m_saveRef == null;
			}
		}

		public bool isDeleting { get; private set; }

		public Animator animator { get; private set; }

		public AirshipButton button { get; private set; }

		public AirshipButton confirmDeleteButton { get; private set; }

		public AirshipButton cancelDeleteButton { get; private set; }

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
			this.button.onSelectUpdate.AddListener(new UnityAction(this.OnSelectUpdate));
			this.bottomBarBG = base.gameObject.FindChildByName("BottomBarBG", true);
			GameObject gameObject = base.gameObject.FindChildByName("MenuEntry_YES", true);
			if (gameObject != null)
			{
				this.confirmDeleteButton = gameObject.GetComponent<AirshipButton>();
				this.confirmDeleteButton.onSelected.AddListener(new UnityAction(this.OnDeleteConfirm));
			}
			gameObject = base.gameObject.FindChildByName("MenuEntry_NO", true);
			if (gameObject != null)
			{
				this.cancelDeleteButton = gameObject.GetComponent<AirshipButton>();
				this.cancelDeleteButton.onSelected.AddListener(new UnityAction(this.OnDeleteCancel));
			}
			gameObject = base.gameObject.FindChildByName("TextMeshPro_SlotName", true);
			if (gameObject != null)
			{
				this.slotNameText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("TextMeshPro_HrsPlayed", true);
			if (gameObject != null)
			{
				this.timestampText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("TextMeshPro_Location", true);
			if (gameObject != null)
			{
				this.locationText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			this.storyCompletedObj = base.gameObject.FindChildByName("StoryCompleted", true);
			this.newGamePlusObj = base.gameObject.FindChildByName("NewGamePlus", true);
			this.heroPortraits = new List<NewHeroSavePortrait>();
			int num = 1;
			for (;;)
			{
				string name = string.Format("CharacterBlock{0}", num++);
				gameObject = base.gameObject.FindChildByName(name, true);
				if (!(gameObject != null))
				{
					break;
				}
				NewHeroSavePortrait component = gameObject.GetComponent<NewHeroSavePortrait>();
				component.gameObject.SetActive(true);
				this.heroPortraits.Add(component);
			}
			gameObject = base.gameObject.FindChildByName("Characters", true);
			if (gameObject != null)
			{
				gameObject.SetActive(true);
			}
		}

		public void Populate(int slotIndex, SaveFileRef data)
		{
			this.m_slotIndex = slotIndex;
			this.m_saveRef = data;
			this.m_isDirty = true;
		}

		private void UpdateVisual()
		{
			this.animator.SetBool("hasSave", !this.empty);
			this.storyCompletedObj.SetActive(false);
			this.newGamePlusObj.SetActive(false);
			int num = 0;
			string[] array = null;
			string[] array2 = null;
			string[] array3 = null;
			Color white = Color.white;
			if (this.empty)
			{
				this.slotNameText.text = Singleton<Localization>.Instance.Get("SaveLoadUI/EmptySaveSlot");
				this.timestampText.text = string.Empty;
				this.locationText.text = string.Empty;
			}
			else if (this.loadable)
			{
				if (this.m_saveRef.lastPlayed > 0L)
				{
					DateTime d = DateTime.FromFileTimeUtc(this.m_saveRef.lastPlayed);
					this.slotNameText.text = string.Concat(new string[]
					{
						Singleton<Localization>.Instance.Get(string.Format("SaveFile/{0}", this.m_saveRef.saveName)),
						" - ",
						Singleton<Localization>.Instance.GetDateStr(d)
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
				this.locationText.text = ((!(mapRegionRecord != null)) ? string.Empty : mapRegionRecord.name);
				array = this.m_saveRef.heroes.Split(new char[]
				{
					','
				});
				array2 = this.m_saveRef.levels.Split(new char[]
				{
					','
				});
				array3 = this.m_saveRef.inParty.Split(new char[]
				{
					','
				});
				num = array.Length;
			}
			else
			{
				if (this.m_saveRef.metaDataValid && this.m_saveRef.lastPlayed > 0L)
				{
					DateTime d2 = DateTime.FromFileTimeUtc(this.m_saveRef.lastPlayed);
					this.slotNameText.text = Singleton<Localization>.Instance.Get("SaveLoadUI/CorruptFileTitle") + " - " + Singleton<Localization>.Instance.GetDateStr(d2);
				}
				else
				{
					this.slotNameText.text = Singleton<Localization>.Instance.Get("SaveLoadUI/CorruptFileTitle");
				}
				this.timestampText.text = ((!this.m_saveRef.metaDataValid) ? string.Empty : Singleton<Localization>.Instance.GetTimePlayed(this.m_saveRef.timePlayed));
				MapRegionRecord mapRegionRecord2 = (!this.m_saveRef.metaDataValid) ? null : BaseRecord<MapRegionRecord>.Find(this.m_saveRef.mapRegionId);
				this.locationText.text = ((!(mapRegionRecord2 != null)) ? string.Empty : mapRegionRecord2.name);
				array = ((!this.m_saveRef.metaDataValid) ? new string[]
				{
					"calibretto",
					"gully",
					"garrison"
				} : this.m_saveRef.heroes.Split(new char[]
				{
					','
				}));
				array2 = ((!this.m_saveRef.metaDataValid) ? new string[]
				{
					string.Empty,
					string.Empty,
					string.Empty
				} : this.m_saveRef.levels.Split(new char[]
				{
					','
				}));
				array3 = ((!this.m_saveRef.metaDataValid) ? new string[]
				{
					string.Empty,
					string.Empty,
					string.Empty
				} : this.m_saveRef.inParty.Split(new char[]
				{
					','
				}));
				num = array.Length;
				white = new Color(0.2f, 0.2f, 0.2f);
			}
			int num2 = 0;
			if (array != null && array2 != null && array3 != null)
			{
				while (num2 < num)
				{
					FighterRecord fighterRecord = BaseRecord<FighterRecord>.Find(array[num2]);
					if (fighterRecord != null)
					{
						this.heroPortraits[num2].gameObject.SetActive(true);
						this.heroPortraits[num2].portrait.sprite = fighterRecord.xpRewardPortrait;
						this.heroPortraits[num2].portrait.color = white;
						this.heroPortraits[num2].level.text = array2[num2];
						this.heroPortraits[num2].portraitSize = ((array3[num2] != "1") ? this.m_notInPartySize : this.m_inPartySize);
					}
					else
					{
						this.heroPortraits[num2].gameObject.SetActive(false);
					}
					num2++;
				}
			}
			while (num2 < this.heroPortraits.Count)
			{
				this.heroPortraits[num2].gameObject.SetActive(false);
				num2++;
			}
		}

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

		public void TryDelete()
		{
			this.isDeleting = true;
			this.animator.SetBool("erase", true);
			base.gameObject.FindChildByName("EraseBlock", true).SetActive(true);
			this.cancelDeleteButton.TakeFocus();
			this.storyCompletedObj.SetActive(false);
			this.newGamePlusObj.SetActive(false);
		}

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

		private bool m_isDirty;

		private SaveFileRef m_saveRef;

		private int m_slotIndex;

		[SerializeField]
		protected int m_inPartySize = 100;

		[SerializeField]
		protected int m_notInPartySize = 70;
	}
}

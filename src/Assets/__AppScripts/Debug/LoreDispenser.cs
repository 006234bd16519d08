/*
 * A container that shows a lore piece in a popup while the player is in range and gives the lore
 * to the player on completion. Interact toggles the popup through LorePopupManager, and Update
 * closes it when the player walks away. OnComplete takes the contents, records the lore with
 * LoreManager and sends a room info event.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace BC
{
	public class LoreDispenser : ItemContainer
	{
		public LoreRecord lorePieceRecord { get; private set; }
		public LoreChainRecord loreChainRecord { get; private set; }

		[HideInInspector]
		public UnityEngine.Events.UnityEvent onClick;
		[HideInInspector]
		public UnityEngine.Events.UnityEvent onOutOfRange;

		public bool m_onCompleteIsOneShot;
		public bool m_wasCompleted;
		private bool m_inRangeOfPlayer;
		private bool m_isActivated;


		public string m_chainTitle = null;
		public string chainTitle { get { return m_chainTitle; } }
		
		[FormerlySerializedAs("title")]
		public string m_title = null;
		public string title { get { return m_title; } }

		[TextArea]
		[FormerlySerializedAs("text")]
		public string m_text = null;
		public string text { get { return m_text; } }

		protected override void Awake()
		{
			// Set before base.Awake so the flag is already in place while the base class
			// initialises.
			directorAssignedLoot = true;
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
			if (loreSparkleObj != null)
			{
				loreSparkleObj.SetActive(true);
			}
		}

		protected override void Update()
		{
			base.Update();
			bool inRange = InRangeOfPlayer();

			// Player just left.
			if (!inRange && m_inRangeOfPlayer)
			{
				// Only the change from in range to out of range hides the popup; staying out of
				// range does nothing more.
				toggleDispenser(false);
			}

			m_inRangeOfPlayer = inRange;
		}

		public void SetLoreRecord(LoreRecord loreRecord)
		{
			lorePieceRecord = loreRecord;
			loreChainRecord = LoreManager.Instance.LookUpChainByRecord(loreRecord);

			// A lore piece with no chain gets a red error string as its chain title instead of
			// failing.
			m_chainTitle = loreChainRecord != null ? loreChainRecord.title : "<color=red>ERROR: NO CHAIN???</color>";
			m_title = lorePieceRecord.name;
			m_text = lorePieceRecord.desc;
		}

		public void OnComplete()
		{
			// With the one-shot flag set, only the first completion takes anything; otherwise
			// every call repeats it.
			if (!m_wasCompleted || !m_onCompleteIsOneShot)
			{
				TakeAll();
				ItemContainer.isHarvesting = false;
				m_isActivated = false;
				m_wasCompleted = true;
			}
		}

		public override void TakeAll(bool forceTakeSounds = false)
		{
			// Give player this entry so they can view it in their journal.
			LoreManager.Instance.AddObtainedLore(lorePieceRecord, true);
			// The lore is added to the journal before the base take runs, and afterwards
			// roomInfoEvent listeners are told that lore was taken.
			base.TakeAll(forceTakeSounds);

			GenericContainer container = new GenericContainer();
			container.Set("lore", true);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("roomInfoEvent", container);
		}

		private void toggleDispenser(bool active)
		{
			if (!active)
			{
				LorePopupManager.Instance.HideDispenser(this);
				m_isActivated = false;
			}
			else
			{
				LorePopupManager.Instance.Show(this);
				m_isActivated = true;
			}
		}

		public override bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
		{
			return InRangeOfPlayer();
		}

		public override bool Interact(DungeonFighter f, SkillInstance si)
		{
			ItemContainer.isHarvesting = true;
			opened = true;
			// Interacting a second time while the popup is open closes it again.
			toggleDispenser(!m_isActivated);
			return true;
			
		}

		public override void CancelInteract()
		{
			m_isActivated = false;
			ItemContainer.isHarvesting = false;
			opened = false;
			toggleDispenser(false);
		}
	}

	public class LoreData
	{
		public LoreChainInstance loreChain;
		public Dictionary<string, LoreInstance> lorePieces = new Dictionary<string, LoreInstance>();
	}
}

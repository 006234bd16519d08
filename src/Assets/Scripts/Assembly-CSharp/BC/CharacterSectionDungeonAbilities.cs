/*
 * Shows the selected hero's passive text and dungeon skills in a fixed set of slots, found in
 * Awake by numbered child names. Populate runs on enable and on the "characterUICharacterSelect"
 * event. It gives each slot a skill with its remaining charges, maximum charges and unlock state,
 * or blanks extra slots. On disable and before switching heroes, new tags on filled slots are
 * cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	public class CharacterSectionDungeonAbilities : UIBehaviour, ICharacterPageSection
	{
		#region ICharacterPageSection

		public bool visible
		{ 
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public CharacterPageUI.CharacterPageSection section 
		{ 
			get { return CharacterPageUI.CharacterPageSection.DungeonAbilities; } 
		}
		#endregion

		public AirshipUIContainer uiContainer { get; private set; }

		List<DungeonAbilitySlotUI> dungeonSkillUIs { get; set; }
		TMPro.TextMeshProUGUI passiveLabel { get; set; }

		public FighterStats selectedHero
		{
			// Null when the page singleton does not exist, in which case Populate changes nothing.
			get { return UIBehaviourSingleton<CharacterPageUI>.Exists ? UIBehaviourSingleton<CharacterPageUI>.Instance.selectedHero : null; }
		}


		protected override void Awake()
		{
			base.Awake();

			uiContainer = GetComponent<AirshipUIContainer>();

			dungeonSkillUIs = new List<DungeonAbilitySlotUI>();

			passiveLabel = this.gameObject.FindChildByName("PassiveDescLabel").GetComponent<TMPro.TextMeshProUGUI>();

			int childIndex = 1;

			// Scans "DungeonAbilitySlotUI 1", "DungeonAbilitySlotUI 2" and so on, stopping at the
			// first missing name; children numbered 1, 2 and 4 give two slots.
			for (;; childIndex++)
			{
				var dungeonSkillSlotUIObj = this.gameObject.FindChildByName(string.Format("DungeonAbilitySlotUI {0}", childIndex));

				if (dungeonSkillSlotUIObj == null)
					break;

				DungeonAbilitySlotUI dungeonSkillSlot = dungeonSkillSlotUIObj.GetComponent<DungeonAbilitySlotUI>();
				dungeonSkillUIs.Add(dungeonSkillSlot);
			}

		}

		protected override void Start()
		{
			base.Start();

			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("characterUICharacterSelect", OnCharacterChanged);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			Populate();
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			foreach(var w in dungeonSkillUIs)
			{
				if (w.record != null)
					w.newFlagToggle.ClearNewTag();
			}

		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("characterUICharacterSelect", OnCharacterChanged);
		}

		#region ICharacterPageSection
		public void TakeFocus()
		{
			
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
			// Tags are cleared before Populate, so they belong to the outgoing hero's skills.
			foreach(var w in dungeonSkillUIs)
			{
				if (w.record != null)
					w.newFlagToggle.ClearNewTag();
			}

			Populate();
		}

		/// <summary>
		/// Matches the hero's skill instances by record reference and returns 0 when the hero has
		/// no instance of the skill.
		/// </summary>
		int SkillChargesForSkill(SkillRecord rec)
		{
			foreach(var s in selectedHero.skillInstances)
			{
				if (s.record == rec)
					return s.skillChargesLeft;
			}

			return 0;
		}

		void Populate()
		{
			if (selectedHero != null)
			{
				passiveLabel.text = selectedHero.record.passive;

				for (int i=0; i < dungeonSkillUIs.Count; ++i)
				{
					// Extra slots get null with zero charges; skills beyond the slot count are not
					// shown.
					if (i < selectedHero.record.skills.Count)
					{
						dungeonSkillUIs[i].Populate(selectedHero.record.skills[i], SkillChargesForSkill(selectedHero.record.skills[i]), selectedHero.record.skills[i].GetMaxSkillCharges(selectedHero), selectedHero.HasUnlockedSkill(selectedHero.record.skills[i]));
					}
					else
					{
						dungeonSkillUIs[i].Populate(null, 0, 0, false);
					}
				}

			}
		}
	}

}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using BC;

// A initiative, plus some art that goes along with it
// The initiative at this point just displays the turn order for abilities.  Nothing else.  The visuals are entirely handled here
public class InitiativeBar : MonoBehaviour
{
	/// <summary>
	/// These are the per-slot animation modes read by MoveVisualToSlot.
	/// </summary>
	public enum SlotState
	{
		Static,
		Showing,
		Hiding,
		Moving,
		SlowMoving
	}
	
	/// <summary>
	/// There is one entry per fighter per cycle. Cycle 0 is the fighter's next action and higher
	/// cycles are later turns.
	/// </summary>
	public class Slot
	{
		public SlotState state;

		public CombatFighter combatFighter;

		public bool isInBuffedSlot;

		public bool isPerforming;
		public bool isTargeted;
		public bool isFriendlyTargeted;
		public bool isDelayedCast;
		public bool isInstant;

		public bool isPreviewingAbility;
		public bool isPreviewPerform;

		public GameObject visual;
		public InitiativeFighter initFtr;

		public int index;
		public int cycle;
		public int slotNumber;
		public int prevSlotNumber;

		public float time;

		public AbilityInstance ability;

		public Slot(CombatFighter cf, int i, int c)
		{
			cycle = c;
			combatFighter = cf;
			isInBuffedSlot = false;
			isInstant = false;
			index = i;
			// 999 marks a slot with no position yet. UpdateSlots treats a prevSlotNumber of 999 as
			// the first run.
			slotNumber = 999;
			prevSlotNumber = 999;
			time = 999.0f;

			visual = null;
			initFtr = null;
		}

		public bool isAction
		{
			get { return isPreviewPerform || isPerforming || isDelayedCast; }
		}
	}

	private class BuffSlot
	{
		public InitiativeBuffInstance buff;
		public GameObject visual;
		public InitiativeBuffUI initBuffUI;

		public BuffSlot()
		{
			buff = null;
			visual = null;
			initBuffUI = null;
		}
	}
	
	/// <summary>
	/// Hidden cards are parked this many units to the left of their slot on x.
	/// </summary>
	private const float HiddenPositionOffset = 250f;
	
	// A handle to the slot 1: the slot that contains the primary item
	private GameObject mSlot1Object;
	// A handle to the slot 2: the slot that contains the standby item
	private GameObject mSlot2Object;
	private GameObject mSlot3Object;
	
	private List<Slot> mSlots = new List<Slot>();
	private List<BuffSlot> mBuffSlots = new List<BuffSlot>();
	
	public GameObject initiativeFighterPrefab; 
	public GameObject initiativeBuffUIPrefab;
	
	public float delayedCastIndent = 5f;

	private CombatFighter mHoverFighter = null;
	private AbilityInstance m_hoverAbilityInstance = null;
	private Coroutine mCreateSlotsRoutine = null;

	#region Initialization
	void Start()
	{
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("combatWaveSpawned", OnCombatWaveSpawned);
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("combatFighterRevived", OnCombatFighterRevived);
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("combatForceInitiativeBarUpdate", OnForceBarUpdate);
		UIBehaviourSingleton<AbilitiesUI>.Instance.onAbilitySelect.AddListener(() => OnCardSelect());

		mSlot1Object = gameObject.FindChildByName("slot01");
		mSlot1Object.SetActive(false);
		mSlot2Object = gameObject.FindChildByName("slot02");
		mSlot2Object.SetActive(false);
		mSlot3Object = gameObject.FindChildByName("slot03");
		mSlot3Object.SetActive(false);
		
		RefreshSlots();
	}

	void OnDestroy()
	{
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("combatWaveSpawned", OnCombatWaveSpawned);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("combatFighterRevived", OnCombatFighterRevived);
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("combatForceInitiativeBarUpdate", OnForceBarUpdate);
	}

	void OnDisable()
	{
		foreach (Slot slot in mSlots)
		{
			slot.visual.SetActive(false);
			GameObject.Destroy(slot.visual);
		}
		mSlots.Clear();
	}

	private void InitSlot(Slot slot)
	{
		// Instantiate the slot.
		GameObject visual = Instantiate(mSlot2Object, mSlot1Object.transform.parent, false);
		visual.SetActive(true);
		visual.transform.position = new Vector2(-10000, -10000);
		
		// The clone's own image stays off; the InitiativeFighter child draws the card.
		visual.GetComponent<RawImage>().enabled = false;
		
		slot.visual = visual;
		
		// Load the init fighter into the slot.
		GameObject initFighter = Instantiate(initiativeFighterPrefab, visual.transform, false);
		slot.initFtr = initFighter.GetComponent<InitiativeFighter>();
	}

	private void OnCombatWaveSpawned(GenericContainer data)
	{
		RefreshSlots();
	}
	
	private void OnCombatFighterRevived(GenericContainer data)
	{
		RefreshSlots();
	}
	
	private void OnForceBarUpdate(GenericContainer data)
	{
		RefreshSlots(false);
	}
	
	private void RefreshSlots(bool waitBetweenSlots = true)
	{
		// Stopping the pending coroutine first keeps a half-finished batch from adding slots to
		// the list that was just cleared.
		if (mCreateSlotsRoutine != null)
		{
			StopCoroutine(mCreateSlotsRoutine);
			mCreateSlotsRoutine = null;
		}
		foreach (Slot slot in mSlots)
		{
			slot.visual.SetActive(false);
			GameObject.Destroy(slot.visual);
		}
		mSlots.Clear();

		// The staggered path builds one slot per frame; a forced update builds them all at once.
		if (waitBetweenSlots)
		{
			mCreateSlotsRoutine = StartCoroutine(createSlotsSequence());
		}
		else
		{
			createSlots();
		}
	}

	private void createSlots()
	{
		CombatFighter[] fighters = BattleManager.Instance.GetFighters().ToArray();
		// The bar holds four cycles of every fighter. Because i is post-incremented, the first
		// fighter gets index 1 and slotNumber 2.
		for (int cycle = 0; cycle < 4; cycle++)
		{
			int i = 1;
			foreach (CombatFighter f in fighters)
			{
				Slot slot = new Slot(f, i++, cycle);
				slot.slotNumber = i;
				InitSlot(slot);
				mSlots.Add(slot);
			}
		}
	}

	private IEnumerator createSlotsSequence()
	{
		CombatFighter[] fighters = BattleManager.Instance.GetFighters().ToArray();
		int cycle = 0;
		while(cycle < 4)
		{
			//loop through all fighters in combat (even dead ones) and create a slot for every fighter in the bar for each cycle
			int i = 1;
			foreach (CombatFighter f in fighters)
			{
				Slot slot = new Slot(f, i++, cycle);
				slot.slotNumber = i;
				InitSlot(slot);
				mSlots.Add(slot);
				yield return null; //wait a frame before creating the next slot
			}
			cycle += 1;	
		}
	}

	private void CreateBuffSlots()
	{
		for (int s = 0; s < 8; ++s)
		{
			BuffSlot buffSlot = new BuffSlot();

			GameObject visual = Instantiate(mSlot1Object, mSlot1Object.transform.parent, false);
			visual.name = "buffSlot " + s;
			visual.SetActive(true);
			visual.transform.position = new Vector2(-10000, -10000);

			visual.GetComponent<RawImage>().enabled = false;

			buffSlot.visual = visual;

			// Load the init fighter into the slot.
			GameObject buff = Instantiate(initiativeBuffUIPrefab, visual.transform, false);
			buffSlot.initBuffUI = buff.GetComponent<InitiativeBuffUI>();

			mBuffSlots.Add(buffSlot);
		}
	}
	#endregion Initialization

	#region Event Callbacks
	private void OnCardSelect()
	{
		m_hoverAbilityInstance = UIBehaviourSingleton<AbilitiesUI>.Instance.selectedAbilityInstance;
		mHoverFighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();
	}
	#endregion Event Callbacks

	#region Update
	// Move the visual element towards the target position
	private bool LerpTo(GameObject visual, Vector3 pos, float speed = -1.0f)
	{
		if (speed < 0.0f) {
			speed = Singleton<GlobalVars>.Instance.initiativeDefaultAnimationSpeed;
		}

		// Exception - if the distance is very small, just put it there
		if (Mathf.Abs(Vector3.Magnitude(visual.transform.position - pos)) < 0.1f)
		{
			visual.transform.position = pos;
			return true;
		}

		// Vector3.Lerp clamps t, so a long frame jumps straight to the target.
		visual.transform.position = Vector3.Lerp(visual.transform.position, pos, Time.deltaTime * speed);
		return false;
	}

	// Animate button scale changes ...
	private void LerpToScale(GameObject visual, Vector3 scale, float speed = -1.0f)
	{
		if (speed < 0.0f) {
			speed = Singleton<GlobalVars>.Instance.initiativeDefaultAnimationSpeed;
		}

		visual.transform.localScale = Vector3.Lerp(visual.transform.localScale, scale, Time.deltaTime * speed);
	}

	private void GetSlotPositionAndScale(int slot, out Vector3 pos, out Vector3 scale)
	{
		if (Singleton<GlobalVars>.Instance.combatDebugUI)
		{
			if (slot <= 0)
			{
				pos = mSlot1Object.transform.position;
				scale = mSlot1Object.transform.localScale; 
			}
			else
			{
				// Lerp across the bar to find out where we should place the visual
				// [Handling the various edge cases]
				pos = MyExtensionMethods.Lerp(mSlot2Object.transform.position, mSlot3Object.transform.position, (slot - 1) * 1.3f);
				// mSlots is indexed by slot number here, which relies on the list being in sorted
				// bar order.
				if (slot < mSlots.Count && mSlots[slot].isDelayedCast)
				{
					pos.x += delayedCastIndent;
				}
				scale = mSlot1Object.transform.localScale;
			}
		}
		else
		{
			if (slot <= 0)
			{
				pos = mSlot1Object.transform.position;
				scale = mSlot1Object.transform.localScale; 
			}
			else
			{
				// Lerp across the bar to find out where we should place the visual
				// [Handling the various edge cases]
				pos = MyExtensionMethods.Lerp(mSlot2Object.transform.position, mSlot3Object.transform.position, slot - 1);
				if (slot < mSlots.Count && mSlots[slot].isDelayedCast) 
				{
					pos.x += delayedCastIndent;
				}
				
				scale = mSlot2Object.transform.localScale;
			}
		}
	}

	// Tell the visual element that we want it to move towards a certain initiative
	// [Also handle some various edge cases]
	private bool MoveVisualToSlot(GameObject visual, int slot, SlotState state = SlotState.Static)
	{
		bool atDest = true;

		Vector3 pos, scale;
		GetSlotPositionAndScale(slot, out pos, out scale);

		switch (state)
		{
		case SlotState.Static:
			// Snap the visual to the proper slot.
			visual.transform.position = pos;
			visual.transform.localScale = scale;
			break;
		case SlotState.SlowMoving:
			// Move the visual towards the proper slot slowly.
			atDest = LerpTo(visual, pos, Singleton<GlobalVars>.Instance.initiativeSelectAnimationSpeed);
			LerpToScale(visual, scale, Singleton<GlobalVars>.Instance.initiativeSelectAnimationSpeed);
			break;
		case SlotState.Moving:
			// Move the visual towards the proper slot.
			atDest = LerpTo(visual, pos, Singleton<GlobalVars>.Instance.initiativeDefaultAnimationSpeed);
			LerpToScale(visual, scale);
			break;
		case SlotState.Showing:
			// Move the visual in like an elevator.
			atDest = LerpTo(visual, pos);
			LerpToScale(visual, scale);
			break;
		case SlotState.Hiding:
			// Move the visual away like an elevator.
			pos.x -= HiddenPositionOffset;
			atDest = LerpTo(visual, pos, Singleton<GlobalVars>.Instance.initiativeHideAnimationSpeed);
			LerpToScale(visual, scale);
			break;
		}

		return atDest;
	}
	
	private void Update()
	{
		UpdateSlots();
	}

	/// <summary>
	/// The first pass sets each slot's flags and time, then the list is sorted by time. The second
	/// pass positions each visual by its sorted index.
	/// </summary>
	private void UpdateSlots()
	{
		// Update the time- and cycle- values of the slots.
		int i = 0;
		// A manual index is used so RemoveAt doesn't skip the slot that shifts into position i.
		while (i < mSlots.Count)
		{
			Slot slot = mSlots[i];
			if (slot.combatFighter != null && !slot.combatFighter.IsStillFighting())
			{
				// Takes care of pruning dead guys from the bar
				slot.visual.SetActive(false);
				GameObject.Destroy(slot.visual);
				mSlots.RemoveAt(i);
				continue;
			}

			slot.isInBuffedSlot = false;
			slot.isPerforming = false;
			slot.isTargeted = false;
			slot.isDelayedCast = false;

			slot.isPreviewingAbility = false;
			slot.isPreviewPerform = false;

			InitiativeBuffInstance buff = BattleManager.Instance.GetInitiativeBuffInSlot(i);
			slot.isInBuffedSlot = buff != null && buff.info.type != InitiativeBuffInfo.Type.None;

			// Situation 1: only the moused over ability instance preview animation is shown and no statically 
			// 				perfoming/casting/queued abilities are shown
			if (slot.combatFighter == mHoverFighter && m_hoverAbilityInstance != null) 
			{
				slot.isPreviewingAbility = true;

				slot.ability = m_hoverAbilityInstance;

				// Situation 1.1: Preview animation is shown as performing (at slot 0)
				if (slot.cycle == 0) {
					// This is the situation where the user chooses a skill and all green 
					// perform animations play and the associated fighter blinks/flashes
					slot.isInstant = m_hoverAbilityInstance.record.castTime == 0;
					slot.isPreviewPerform = slot.isInstant;
					slot.time = 0.0f;
				}
				// Situation 1.2: Preview animation is shown in queue/casting in bar (at slot > 0)
				else
				{
					if (m_hoverAbilityInstance.record.castTime == 0) {
						// For example, recovery 2, base recovery 3 and cycle 2 give 2 + 6 = 8.
						slot.time = m_hoverAbilityInstance.record.recoveryTime + (slot.cycle) * slot.combatFighter.record.baseRecoveryTime;
					}
					else {
						// This is the situation where a yellow or yellow/red cast or queued bar
						// is shown and the associated fighter blinks/flashes
						slot.isDelayedCast = (slot.cycle == 1);
						slot.isPreviewPerform = slot.isDelayedCast;
						// For example, cast 1, recovery 2 and base 3 give cycle 1 a time of 1 and
						// cycle 2 a time of 1 + 2 + 3 = 6.
						slot.time = m_hoverAbilityInstance.record.castTime;
						if (slot.cycle > 1) {
							slot.time += m_hoverAbilityInstance.record.recoveryTime + (slot.cycle - 1) * slot.combatFighter.record.baseRecoveryTime;
						}
					}
				}
			}
			else
			{
				// Renumber the cycles of this fighter's later slots when its front slot has finished acting
				if(slot.slotNumber == 0 && slot.time == 0.0f && slot.combatFighter.TimeUntilCastsOrRecovers() > 0) 
				{
					int j=0;
					for(int k=i+1; k<mSlots.Count; k++) 
					{
						if(mSlots[k].combatFighter == slot.combatFighter) 
						{
							mSlots[k].cycle = j++;
						}
					}

					slot.cycle = j;
				}

				// Situation 2: No animation is shown because we have not selected or hovered over anything
				slot.isPerforming = (slot.cycle == 0 && slot.combatFighter.IsPerformingAction());
				slot.isDelayedCast = !slot.isPerforming && slot.cycle == 0 && (slot.combatFighter.state == CombatFighter.State.CASTING || slot.combatFighter.state == CombatFighter.State.QUEUED);
				slot.isTargeted = slot.combatFighter.mouseOver && slot.combatFighter.IsValidTarget();
				slot.isFriendlyTargeted = slot.isTargeted && m_hoverAbilityInstance.record.TargetsFriendlies();

				slot.ability = slot.combatFighter.casting;
				slot.time = slot.combatFighter.TimeUntilCastsOrRecovers();
				if (slot.cycle > 0)
				{
					if (slot.combatFighter.casting != null) {
						slot.time += slot.combatFighter.casting.record.recoveryTime;
					}
					// For example, 1.5 s left, recovery 2, base 3 and cycle 2 give 1.5 + 2 + 6 =
					// 9.5.
					slot.time += slot.cycle * slot.combatFighter.record.baseRecoveryTime;
				}
			}

			// A multiplier of 2 halves the displayed wait.
			slot.time /= slot.combatFighter.stats.timeMultiplier;

			++i;
		}
		
		// Sort the list and determine order: this is the raw ordering of fighters in the bar
		mSlots.Sort(delegate(Slot x, Slot y) {
			if (Mathf.Approximately(x.time, y.time)) {
				// Sort yellowish slots before redish slots
				if (x.combatFighter.team.faction == y.combatFighter.team.faction) {
					if (x.combatFighter.spawnPointIndex == y.combatFighter.spawnPointIndex) {
						return x.cycle - y.cycle;
					}
					else if (x.combatFighter.spawnPointIndex < y.combatFighter.spawnPointIndex) {
						return -1;
					}
					else {
						return 1;
					}
				}
				else if (x.combatFighter.team.faction < y.combatFighter.team.faction) {
					return -1;
				}
				else {
					return 1;
				}
			}
			
			if (x.time < y.time) {
				return -1;
			}
			
			return 1;
		});

		// Because of the active fighter logic introduced, fighters that are casting or performing
		// are not necessarily moved to the first positions in the turn bar, therefore, we must 
		// perform yet another pass to determine which fighters will have active rings: this is
		// determined by states of isPreviewPerform, isPerforming, isDelayedCast (isAction)
		// Update the element with initiative information
		// Update the state of the rectObject for each visual

		i = 0;
		for (; i < mSlots.Count; i++)
		{
			Slot slot = mSlots[i];

			// Set the fighter selected if we're supposed to.
			slot.initFtr.SetFighterSlot(slot);

			// At the end of the action, the next fighter rebounds towards slot 1.
			if (slot.isPreviewPerform &&
				slot.state != SlotState.Showing &&
				slot.state != SlotState.Hiding)
			{
				slot.state = SlotState.SlowMoving;
			}

			// We have to do some precalculation here for the buffs.
			// 
			// The rules ("buffs" refers to the buffs that are at the front of the initiative bar):
			// a) If a card in the center of the initiative bar is animating when it starts to enter the 
			// buff area, it hides behind the elevator until its laid to rest and unhides at the end of its animation.
			// b) If a buff on the end of the initiative bar is hidden when a space opens up in the center of the bar,
			// then the card immediately appears.
			bool isFirstRun = slot.prevSlotNumber == 999;

			// See where the visual should be in the bar.
			int s = i;

			// If the slot changed, then update the slot values.
			if (slot.slotNumber != s)
			{
				slot.prevSlotNumber = slot.slotNumber;
				slot.slotNumber = s;
				
				slot.visual.name = "slot " + slot.slotNumber;

				if (!isFirstRun)
				{
					// If the slot changed and wasn't in the buff area before but is here,
					// then move it out without animation.
					if (slot.prevSlotNumber >= BattleManager.NUM_INITIATIVE_BUFFS && s < BattleManager.NUM_INITIATIVE_BUFFS)
					{
						// Move the card out of the elevator.
						Vector3 pos;
						Vector3 scl;
						GetSlotPositionAndScale(slot.slotNumber, out pos, out scl);
						pos.x -= HiddenPositionOffset;
						slot.visual.transform.position = pos;
						
						slot.state = SlotState.Showing;
					}
					// If the visual was in the buff area before and isn't here, then play the hiding animation. 
					else if (slot.prevSlotNumber < BattleManager.NUM_INITIATIVE_BUFFS && s >= BattleManager.NUM_INITIATIVE_BUFFS)
					{
						slot.state = SlotState.Hiding;
					}
				}
			}

			// Actually, if it's in the buff area, then don't show it.
			bool hide = slot.slotNumber >= BattleManager.NUM_INITIATIVE_BUFFS && slot.state != SlotState.Hiding;
			slot.visual.SetActive(!hide);
			if (hide)
			{
				slot.state = SlotState.Moving;
			}

			// We're hiding, so we should use the previous slot number, so the card doesn't warp somewhere insane.
			if (slot.state == SlotState.Hiding)
			{
				s = slot.prevSlotNumber;
			}

			// Stop trying to move the card if it's already at the right spot.
			if (MoveVisualToSlot(slot.visual, s, slot.state))
			{
				slot.state = SlotState.Moving;
			}
		}
	}

	// This is unused: the buffs will NEVER make it into the bar itself
	private void UpdateBuffSlots()
	{
		int i = 0;
		foreach (InitiativeBuffInstance buff in BattleManager.Instance.GetInitiativeBuffs())
		{
			buff.slot = i;

			BuffSlot slot = mBuffSlots[i];
			slot.buff = buff;

			// Update the buffs' UIs.
			slot.initBuffUI.SetBuff(buff);

			// Snap the visuals to their proper slots.
			MoveVisualToSlot(slot.visual, i, SlotState.Static);

			++i;
		}
	}
	#endregion Update
}

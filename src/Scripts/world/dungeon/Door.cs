/*
 * A dungeon door with three states (Locked, Closed, Open). Each frame it copies whether it is open
 * to its animator, and fighters open or unlock it through the interaction interface. A plain
 * interaction opens a closed door. On a locked door it shows a choice popup listing heroes'
 * lock-picking skills that still have charges and any lockpick item held. The popup's selection
 * callback unlocks the door and spends a charge or one item. Only the state is written to and read
 * back from saves.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Door : DungeonBehavior, IInteractable, ISaveable
{
    // Return structure for prompts
    class UnlockChoiceSelection
    {
        public UnlockChoices type;
        public object data;
        /// <summary>
        /// data holds the SkillInstance or ItemInstance that the selection handler spends from; it
        /// stays null for Cancel.
        /// </summary>
        public UnlockChoiceSelection(UnlockChoices _type, object _data = null) { type = _type; data = _data; }
    }

    // Localized strings
    private static BC.LocString useLockpickLocStr { get; set; }
    private static BC.LocString useUnlockSkillLocStr { get; set; }
    private static BC.LocString cancelUnlockLocStr { get; set; }
    
    public enum State
    {
        Locked,
        Closed,
        Open
    }

    public enum UnlockChoices
    {
        Cancel,
        UnlockLockpick,
        UnlockAbility
    }

    public class SaveState : BC.BaseSaveState
    {
        public Door.State state;

        public SaveState(MonoBehaviour beh) : base(beh) { }
        public SaveState(string id) : base(id) { }

        public override void Read(SaveFileReader sfr)
        {
            base.Read(sfr);
            this.state = sfr.ReadEnum<Door.State>();
        }

        public override void Write(SaveFileWriter sfw)
        {
            base.Write(sfw);
            sfw.WriteEnum(this.state);
        }

        /// <summary>
        /// Closed is the state a door takes when it has no saved data.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.state = Door.State.Closed;
        }
    }

    [HideInInspector] public UnityEngine.Events.UnityAction onClick { get; set; }
    /// <summary>
    /// Gates both CanAttemptInteract and Interact; Awake sets it to true.
    /// </summary>
    private bool m_interactable;
    public Door.State mState = Door.State.Closed;

    Animator mAnimator;
    Collider mCollider;
    bool mCollisionEnabled = true;
    Room mRoom;

    public GameObject visual { get { return gameObject; } }

    protected override void Awake()
    {
        m_interactable = true;

        if (useLockpickLocStr == null)
            useLockpickLocStr = new BC.LocString("UnlockChoices/UseLockpick");

        if (useUnlockSkillLocStr == null)
            useUnlockSkillLocStr = new BC.LocString("UnlockChoices/UseAbility");

        if (cancelUnlockLocStr == null)
            cancelUnlockLocStr = new BC.LocString("UnlockChoices/Cancel");

        mState = State.Closed;
        base.Start();
        mAnimator = GetComponent<Animator>();
        mCollider = GetComponent<Collider>();
        mRoom = gameObject.GetComponentInParent(typeof(Room)) as Room;
    }

    protected override void Update()
    {
        base.Update();
        // The "open" flag is driven from mState every frame, so Open, Close, Unlock and loading a
        // save all show on the animator without touching it directly.
        if (mAnimator)
            mAnimator.SetBool("open", mState == State.Open);
        
        if (mCollider.enabled != mCollisionEnabled)
            mCollisionEnabled = mCollider.enabled;
        
    }

    public void SetInteractable(bool interactable)
    {
        m_interactable = interactable;
    }

    public bool IsLocked()
    {
        return mState == State.Locked;
    }

    /// <summary>
    /// True for both Locked and Closed.
    /// </summary>
    public bool IsClosed()
    {
        return mState != State.Open;
    }


    private void OnMouseDown()
    {
        // Clicks made while the pointer is over a UI element are ignored, so clicking through a
        // panel does not trigger the door.
        if (!EventSystem.current.IsPointerOverGameObject() && onClick != null)
        {
            onClick();	
        }
    }
        
    public void Unlock()
    {
        // A locked door goes straight to Open, not to Closed. Open accepts it because IsClosed is
        // true for Locked.
        if (mState == State.Locked)
            Open();
    }

    public void Open()
    {
        // Also accepts a Locked door, so calling Open directly skips the lock.
        if (IsClosed())
        {
            mState = State.Open;
        }
    }

    public void Close()
    {
        if (!IsClosed())
        {
            mState = State.Closed;
        }
    }

    public void PlayOpenSound()
    {
    }

    public void PlayCloseSound()
    {
    }

    public void TrapDisarmSound()
    {
    }

    #region IInteractable
    /// <summary>
    /// With no skill or a pick-lock skill, this is true for any door that is not open, locked ones
    /// included. Any other skill gives false.
    /// </summary>
    public bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
    {
        if (m_interactable)
        {
            if (si == null)
                return (mState != State.Open);

            if (si.record.type == SkillRecord.Type.PickLock)
                return (mState != State.Open);
        }
        return false;
    }

    /// <summary>
    /// With no skill, a locked door returns whether the popup was shown, and a closed door opens. A
    /// pick-lock skill unlocks only a locked door and otherwise posts a notice. Every other case
    /// returns false.
    /// </summary>
    public bool Interact(DungeonFighter f, SkillInstance si)
    {
        if (!m_interactable)
            return false;

        if (si == null)
        {
            if (mState == State.Locked)
            {
                return ShowUnlockPrompt();
            }
            else if (mState == State.Closed)
            {
                Open();
                return true;
            }
        }
        else if (si.record.type == SkillRecord.Type.PickLock)
        {
            if (mState == State.Locked)
            {
                Unlock();
                return true;
            }
            else
            {
                BehaviourSingleton<Notification>.Instance.Set("Door isn't locked.", 2.5f);
            }
        }
        return false;
    }
    public bool StopInteract() { return true; }
    public void CancelInteract()
    {
    }

    #endregion

    public bool ShowUnlockPrompt()
    {
        // Without a popup instance, nothing is shown and the caller gets false.
        if (UIBehaviourSingleton<BC.ChoicePopupUI>.Exists)
        {
            UIBehaviourSingleton<BC.ChoicePopupUI>.Instance.Clear();
            UIBehaviourSingleton<BC.ChoicePopupUI>.Instance.SetDescription("The door is locked.");

            foreach (var hero in Singleton<GameState>.Instance.GetPartyHeroes())
            {
                // Finds each hero's dungeon fighter by its stats reference. Heroes with no fighter
                // get no option.
                var df = BehaviourSingleton<DungeonManager>.Instance.fighters.Find(x => x.stats == hero);
                var si = df != null ? df.stats.skillInstances.Find(a => a.record.type == SkillRecord.Type.PickLock) : null;
                // A hero whose pick-lock skill has 2 charges gets an option showing fighter name,
                // skill name and 2. At 0 charges the hero is left out.
                if (si != null && si.skillChargesLeft > 0)
                    UIBehaviourSingleton<BC.ChoicePopupUI>.Instance.AddOption(useUnlockSkillLocStr.Format(df.record.name, si.record.name, si.skillChargesLeft), new UnlockChoiceSelection(UnlockChoices.UnlockAbility, si));
            }

            var lockpickItemRecord = BaseRecord<ItemRecord>.Find("lockpick");
            // Offers one found lockpick stack, labelled with its quantity.
            var foundItem = Singleton<GameState>.Instance.inventory.FindItem(lockpickItemRecord, Inventory.EStackState.None);
            if (foundItem != null)
            {
                UIBehaviourSingleton<BC.ChoicePopupUI>.Instance.AddOption(useLockpickLocStr.Format(foundItem.record.name, foundItem.quantity), new UnlockChoiceSelection(UnlockChoices.UnlockLockpick, foundItem));
            }

            // Cancel is always added last, so the popup never opens empty.
            UIBehaviourSingleton<BC.ChoicePopupUI>.Instance.AddOption(cancelUnlockLocStr, new UnlockChoiceSelection(UnlockChoices.Cancel));
            // The listener is added on each show and removed by the handler on the first
            // selection.
            UIBehaviourSingleton<BC.ChoicePopupUI>.Instance.onChoiceSelected.AddListener(OnUnlockChoiceSelected);
            UIBehaviourSingleton<BC.ChoicePopupUI>.Instance.Show();

            return true;
        }
        return false;
    }

    private void OnUnlockChoiceSelected(object result)
    {
        // Unsubscribes first, so later choices from this shared popup do not reach this door.
        UIBehaviourSingleton<BC.ChoicePopupUI>.Instance.onChoiceSelected.RemoveListener(OnUnlockChoiceSelected);
        var choiceResult = (UnlockChoiceSelection)result;
        // Cancel matches no case and leaves the door and resources as they are.
        switch (choiceResult.type)
        {
            case Door.UnlockChoices.UnlockAbility:
                // Unlock comes before the charge is spent; a skill with 3 charges drops to 2.
                Unlock();
                (choiceResult.data as SkillInstance).skillChargesLeft--;
                break;
            case Door.UnlockChoices.UnlockLockpick:
                Unlock();
                // Takes one lockpick out of the stack that was offered.
                Singleton<GameState>.Instance.inventory.RemoveItem(choiceResult.data as ItemInstance, 1);
                break;
        }
    }

    #region Save/Load
    public BC.BaseSaveState ToSaveState()
	{
        // The door state is the only field saved.
        return new Door.SaveState(this) {
            state = mState };
	}

	public void FromSaveState(BC.BaseSaveState bss)
	{
        var state = bss as Door.SaveState;
        // A save state of another type is ignored, and the door keeps its current state.
        if (state != null)
        {
            this.mState = state.state;
        }
	}
    #endregion
}

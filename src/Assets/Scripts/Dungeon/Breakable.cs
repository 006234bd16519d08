/*
 * A dungeon object that can be broken and keeps that state in saves. SetBroken drives the
 * animator's "Broken" bool, disables the collider while broken and shows revealWhenBroken. mBroken
 * holds the state and is reapplied in OnEnable and on the first Update after Start. FromSaveState
 * only stores the value, and one of those two later calls applies it.
 */
using UnityEngine;
using BC;

public class Breakable : DungeonBehavior, ISaveable
{
    public GameObject revealWhenBroken;
    public GameObject shatterObject;

    public GameObject[] shatterEffectObjects;

    Animator revealAnimator { get; set; }
    Renderer renderMesh { get; set; }

    private Animator mAnimator;
    private Collider mCollider;

    private bool mBroken = false;
    private bool mSetBrokenFirstFrame = false;

    protected override void Awake()
    {
        base.Awake();

        if(shatterObject) {
            revealAnimator = shatterObject.gameObject.GetComponent<Animator>();
        }

        mAnimator = GetComponent<Animator>();
        mCollider = GetComponent<Collider>();
        renderMesh = GetComponent<Renderer>();
    }

    protected override void Start()
    {
        base.Start();

        // Reapplies the state on the next Update, so a value loaded after OnEnable still reaches
        // the animator and the collider.
        mSetBrokenFirstFrame = true;
    }

    protected override void Update()
    {
        base.Update();

        if(mSetBrokenFirstFrame)
        {
            mSetBrokenFirstFrame = false;

            SetBroken(mBroken);
        }
    }

    void OnEnable()
    {
        SetBroken(mBroken);
    }

    public void Break()
    {
        SetBroken(true);
    }

    /// <summary>
    /// Unbreaking is also possible: passing false restores the collider and hides revealWhenBroken.
    /// </summary>
    void SetBroken(bool broken)
    {
        mAnimator.SetBool("Broken", broken);

        mCollider.enabled = !broken;

        if(revealWhenBroken != null)
        {
            revealWhenBroken.SetActive(broken);
        }

        mBroken = broken;
    }

    public BaseSaveState ToSaveState()
    {
        Breakable.SaveState saveState = new Breakable.SaveState(this);
        saveState.isBroken = mBroken;
        return saveState;
    }

    public void FromSaveState(BaseSaveState bss)
    {
        // A state of another type casts to null and is ignored, which leaves mBroken unchanged.
        BaseSaveState genericState = bss as Breakable.SaveState;
        if (genericState != null)
        {
            SaveState specificState = (SaveState)genericState;
            mBroken = specificState.isBroken;
        }
    }

    public class SaveState : BaseSaveState
    {
        public bool isBroken;

        public SaveState(MonoBehaviour beh)
            : base(beh)
        {
        }

        public SaveState(string id)
            : base(id)
        {
        }

        public override void Write(SaveFileWriter sfw)
        {
            base.Write(sfw);
            sfw.WriteBool(isBroken);
        }

        public override void Read(SaveFileReader sfr)
        {
            // Files below version 75 read nothing, not even the base fields, so isBroken keeps its
            // current value.
            if (sfr.version < 75) return;
            base.Read(sfr);
            isBroken = sfr.ReadBool();
        }

        public override void Reset()
        {
            base.Reset();
            isBroken = false;
        }
    }

}

/*
 * Runs one skill slot button. SetSkillInstance either fills the slot from a SkillInstance and
 * shows it, or clears the slot and hides it. Filling the slot sets the icon, the animator and the
 * charges label. Start forwards the pointer events of the child "Button" Clickable to this
 * component's own UnityEvents, plays "Clicked" on pointer down and tracks hover. Each frame,
 * Update feeds hover and castability to the animator, both gated on the Dungeon input scheme, and
 * refreshes the charges count.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BC;
using TMPro;

public class SkillUI : MonoBehaviour {

    public GameObject visualPrefab;
    [HideInInspector]
    public UnityEvent onPointerDown;
    [HideInInspector]
    public UnityEvent onPointerClick;
    [HideInInspector]
    public UnityEvent onPointerEnter;
    [HideInInspector]
    public UnityEvent onPointerExit;
    [HideInInspector]
    public string hotkey;

    private BaseFighter mFighter;
    private SkillInstance mSkillInstance;
    private Animator mAnimator;
    private GameObject mGlow;
    private TextMeshProUGUI mChargesText;
    private bool mSelected;
    /// <summary>
    /// Set and cleared by the Button's pointer enter and exit listeners, and read in Update.
    /// </summary>
    private bool mMouseOver;

    public bool selected
    {
        get { return mSelected; }
        set { mSelected = value; }
    }

    void Awake() {
    }

    void Start() {
        this.mMouseOver = false;
        // A slot with no skill by the time Start runs hides itself; a skill assigned earlier
        // through SetSkillInstance has already spawned its visual.
        if (mSkillInstance == null) {
            this.Clear();
        }
        Clickable button = gameObject.FindChildByName("Button", true).GetComponent<Clickable>();
        button.onPointerDown.AddListener(delegate ()
        {
            OnClicked();
            onPointerDown.Invoke();
        });
        button.onPointerClick.AddListener(delegate ()
        {
            onPointerClick.Invoke();
        });
        button.onPointerEnter.AddListener(delegate ()
        {
            mMouseOver = true;
            onPointerEnter.Invoke();
        });
        button.onPointerExit.AddListener(delegate ()
        {
            mMouseOver = false;
            onPointerExit.Invoke();
        });
    }

    public void UseSkill()
    {
        OnClicked();
    }

    /// <summary>
    /// Clear nulls mAnimator, and the IsValid guard covers that empty-slot state.
    /// </summary>
    void OnClicked() {
        if (mAnimator.IsValid())
        {
            mAnimator.SetTrigger("Clicked");
        }
    }

	public BaseFighter fighter
	{
		get { return this.mFighter; }
		set { this.mFighter = value; }
	}

    public SkillInstance skillInstance
    {
        get { return mSkillInstance; }
        set { SetSkillInstance(value); }
    }

    public void SetSkillInstance (SkillInstance skillInstance) {
		// Assigning the same instance again does nothing, so the visual is not rebuilt and the
		// selection is kept.
		if (skillInstance != mSkillInstance) {
			mSkillInstance = skillInstance;

			if (mSkillInstance != null) {
				SpawnVisual ();
			} else {
				Clear ();
			}
		}
	}

	void Clear () {

		mAnimator = null;
		mGlow = null;
		mSelected = false;

        gameObject.SetActive(false);
	}

	/// <summary>
	/// True only when there is both a skill and a fighter, at least one charge is left (0 or fewer
	/// fails), and the fighter reports ready.
	/// </summary>
	bool Castable () {
		if (mSkillInstance == null || mFighter == null) {
			return false;
		}
		if (skillInstance.skillChargesLeft <= 0) {
			return false;
		}

		return mFighter.IsReady ();
	}

	void Update () {

		if (mAnimator.IsValid()) {
            mAnimator.SetBool("MouseOver", mMouseOver && InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon));
            mAnimator.SetBool("Valid", Castable() && InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon));
        }

        if (mSkillInstance != null)
        {
            mChargesText.text = mSkillInstance.skillChargesLeft.ToString();
        }
        else
        {
            mChargesText.text = string.Empty;
        }
    }

    void SpawnVisual () {
        // Clear runs first to drop cached references and reset the selection before the object is
        // reactivated and its children are looked up again.
        Clear();

        gameObject.SetActive(true);
        mAnimator = gameObject.GetComponent<Animator>();
        gameObject.FindChildByName("Portrait", true).GetComponent<Image>().sprite = mSkillInstance.record.icon;
        mGlow = gameObject.FindChildByName("Glow", true);
        mGlow.SetActive(false);
        mChargesText = gameObject.FindChildByName("ChargesText", true).GetComponent<TextMeshProUGUI>();
    }
}

/*
 * A slot widget for one flask item. Setting flask swaps the portrait icon, and Update refreshes
 * the charge count, the use prompt and the animator flags each frame. A click on the child Button,
 * or a UseFlask call, plays the Clicked trigger and raises onClicked; hover only drives the
 * MouseOver animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BC;

public class FlaskUI : MonoBehaviour
{
	Animator m_animator;

	UnityEvent onPointerDown = new UnityEvent();
	UnityEvent onPointerEnter = new UnityEvent();
	UnityEvent onPointerExit = new UnityEvent();
	[HideInInspector]
	public UnityEvent onClicked = new UnityEvent();

	GameObject numberBacking { get; set; }
	Image flaskIcon { get; set; }
	Text m_chargesText;
	bool m_mouseOver;
	ItemInstance m_flask;
    public ItemInstance flask
    {
        get { return m_flask; }
        set
        {
            m_flask = value;
            UpdateVisual();
        }
    }

	[HideInInspector]
	public string hotkey;

	[SerializeField]
	GameObject m_usePrompt = null;

	/// <summary>
	/// The Button, NumberBacking, FlaskQuantityText and Portrait children are used without null
	/// checks and must exist; the portrait stays hidden until a flask is assigned.
	/// </summary>
	void Awake()
	{
		m_animator = GetComponent<Animator>();
		m_mouseOver = false;
		var button = gameObject.FindChildByName("Button").GetComponent<Clickable>();
		button.onPointerClick.AddListener(() => OnClicked());
		button.onPointerEnter.AddListener(() => { m_mouseOver = true; onPointerEnter.Invoke(); });
		button.onPointerExit.AddListener(() => { m_mouseOver = false; onPointerExit.Invoke(); });
		numberBacking = gameObject.FindChildByName("NumberBacking");
		m_chargesText = gameObject.FindChildByName("FlaskQuantityText").GetComponent<Text>();
		flaskIcon = gameObject.FindChildByName("Portrait").GetComponent<Image>();
		flaskIcon.gameObject.SetActive(false);
	}

	void OnClicked()
	{
		m_animator.SetTrigger("Clicked");

		onClicked.Invoke();
	}

	/// <summary>
	/// Takes the same path as a pointer click, so callers also get the animation and onClicked.
	/// </summary>
	public void UseFlask()
	{
		OnClicked();
	}

	void Update()
	{
		if (m_flask != null)
		{
			m_chargesText.text = m_flask.charges.ToString();
			numberBacking.SetActive(true);

			// The use prompt shows only while the flask has charges left.
			if (m_usePrompt)
				m_usePrompt.SetActive(m_flask.charges > 0);
		}
		else 
		{
			m_chargesText.text = string.Empty;
			numberBacking.SetActive(false);

			if (m_usePrompt)
				m_usePrompt.SetActive(false);
		}

		m_animator.SetBool("MouseOver", m_mouseOver && Singleton<InputSchemeManager>.Instance.AreSchemesOn(InputSchemeType.Dungeon));
		m_animator.SetBool("Valid", Usable() && Singleton<InputSchemeManager>.Instance.AreSchemesOn(InputSchemeType.Dungeon));
	}

	/// <summary>
	/// Needs a flask with at least one charge and a dungeon skill on its record. The Valid and
	/// MouseOver flags in Update also require the Dungeon input scheme to be on.
	/// </summary>
	public bool Usable()
	{
		return m_flask != null && m_flask.charges > 0 && m_flask.record.dungeonSkill != null;
	}

	void UpdateVisual()
	{
		if (m_flask == null)
		{
			flaskIcon.gameObject.SetActive(false);
		}
		else
		{
			flaskIcon.gameObject.SetActive(true);
			flaskIcon.sprite = m_flask.record.icon;
		}
	}
}

/*
 * Drives a map node marker with four icon slots, each built from an Icon, Frame, BottomFrame and
 * BG image that Awake finds by child name. SetIcons fills the slots from the given sprites and
 * shows the marker only when at least one sprite is non-null. SetShown drives the animator's
 * "shown" bool, and Update deactivates the object 0.5 scaled seconds after a hide so the hide
 * animation can play first. The serialized frame and background colors are exposed through
 * read-only properties, and callers pass them back in through SetFrameColors and SetBGColors.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapNodeUI : MonoBehaviour
{
	/// <summary>
	/// Slot count: Awake looks for children IconLocation1 through IconLocation4, and every per-slot
	/// array below is sized by it.
	/// </summary>
	public const int NUM_MAP_NODE_ICONS = 4;

	[SerializeField]
	private Sprite m_lootIcon;
	[SerializeField]
	private Sprite m_objectiveIcon;
	[SerializeField]
	private Sprite m_aggroIcon;

	[SerializeField]
	private Color m_default_color = "#497DBBFF".ToColor();
	[SerializeField]
	private Color m_combat_color = "#497DBBFF".ToColor();
	[SerializeField]
	private Color m_loot_color = "#497DBBFF".ToColor();
	[SerializeField]
	private Color m_objective_color = "#497DBBFF".ToColor();

	[SerializeField]
	private Color m_bg_default_color = "#00334CFF".ToColor();
	[SerializeField]
	private Color m_bg_combat_color = "#00334CFF".ToColor();
	[SerializeField]
	private Color m_bg_loot_color = "#00334CFF".ToColor();
	[SerializeField]
	private Color m_bg_objective_color = "#00334CFF".ToColor();

	private GameObject[] m_iconLocations = new GameObject[NUM_MAP_NODE_ICONS];
	private Image[] m_frames = new Image[NUM_MAP_NODE_ICONS];
	private Image[] m_bgs = new Image[NUM_MAP_NODE_ICONS];
	private Image[] m_bottomFrames = new Image[NUM_MAP_NODE_ICONS];
	private Image[] m_icons = new Image[NUM_MAP_NODE_ICONS];

	/// <summary>
	/// Holds the value of the last SetShown call. Update only counts down while this is false.
	/// </summary>
	private bool m_isShown = false;
	/// <summary>
	/// Time.time at the last SetShown call. Update compares against it to deactivate the object
	/// after a hide.
	/// </summary>
	private float m_hiddenTime = 0.0f;

	private Animator animator { get; set; }
	private Image arrow { get; set; }

	public Sprite aggroIcon
	{
		get
		{
			return m_aggroIcon;
		}
	}

	public Sprite lootIcon
	{
		get
		{
			return m_lootIcon;
		}
	}

	public Sprite objectiveIcon
	{
		get
		{
			return m_objectiveIcon;
		}
	}

	public Color defaultFrameColor
	{
		get
		{
			return m_default_color;
		}
	}
	public Color combatFrameColor
	{
		get
		{
			return m_combat_color;
		}
	}
	public Color lootFrameColor
	{
		get
		{
			return m_loot_color;
		}
	}
	public Color objectiveFrameColor
	{
		get
		{
			return m_objective_color;
		}
	}

	public Color defaultBGColor
	{
		get
		{
			return m_bg_default_color;
		}
	}

	public Color combatBGColor
	{
		get
		{
			return m_bg_combat_color;
		}
	}
	public Color lootBGColor
	{
		get
		{
			return m_bg_loot_color;
		}
	}
	public Color objectiveBGColor
	{
		get
		{
			return m_bg_objective_color;
		}
	}

	private void Awake()
	{
		animator = gameObject.GetComponent<Animator>();
		// The pointer arrow is optional; without a PointerArrow child, arrow stays null.
		GameObject arrowIcon = gameObject.FindChildByName("PointerArrow", true);
		if (arrowIcon != null)
		{
			arrow = arrowIcon.GetComponent<Image>();
		}
		for (int i = 0; i < NUM_MAP_NODE_ICONS; ++i)
		{
			m_iconLocations[i] = gameObject.FindChildByName("IconLocation" + (i + 1), true);
			// Each IconLocation child must contain Icon, Frame, BottomFrame and BG children that
			// carry Image components.
			m_icons[i] = m_iconLocations[i].FindChildByName("Icon", true).GetComponent<Image>();
			m_frames[i] = m_iconLocations[i].FindChildByName("Frame", true).GetComponent<Image>();
			m_bottomFrames[i] = m_iconLocations[i].FindChildByName("BottomFrame", true).GetComponent<Image>();
			m_bgs[i] = m_iconLocations[i].FindChildByName("BG", true).GetComponent<Image>();
		}
		// With no sprites, no slot is changed and SetShown(false) runs while the object is still
		// active. The next line then deactivates it at once, so the marker starts hidden.
		SetIcons();
		gameObject.SetActive(false);
	}

	public void SetIsStandingOn(bool isStandingOn)
	{
		// Animator parameters are only set while the object is active; a call made while inactive
		// is dropped.
		if (gameObject.activeInHierarchy)
		{
			animator.SetBool("standing", isStandingOn);
		}
	}

	public void SetShown(bool isShown)
	{
		m_isShown = isShown;
		if (m_isShown)
		{
			gameObject.SetActive(true);
		}
		if (gameObject.activeInHierarchy)
		{
			animator.SetBool("shown", m_isShown);
		}
		m_hiddenTime = Time.time;
	}

	private void Update()
	{
		// For example, SetShown(false) at t=10 keeps the object active until Slomo reports 0.5
		// scaled seconds past 10. After deactivation Update stops running.
		if (!m_isShown && Slomo.HasTimePassedScaled(m_hiddenTime, 0.5f))
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sprites past the fourth are ignored, and a null entry hides that slot's renderer.
	/// </summary>
	public void SetIcons(params Sprite[] sprites)
	{
		int numSprites = sprites.Length;
		bool atLeastOneIcon = false;
		foreach (Sprite sprite in sprites)
		{
			if (sprite != null)
			{
				atLeastOneIcon = true;
				break;
			}
		}

		// If every sprite is null, or none are given, the slots keep their previous sprites and
		// only the hide happens.
		if (atLeastOneIcon)
		{
			bool newNode = false;
			for (int i = 0; i < NUM_MAP_NODE_ICONS; ++i)
			{
				if (i < numSprites)
				{
					// newNode records whether any slot actually received a different sprite.
					if (m_icons[i].sprite != sprites[i])
					{
						newNode = true;
						m_icons[i].sprite = sprites[i];
					}
					m_iconLocations[i].gameObject.SetRendererEnabled(sprites[i] != null);
				}
				else
				{
					// Slots past the passed count are cleared and hidden. SetIcons(a, null) shows
					// a in slot 0, hides slot 1, and clears slots 2 and 3.
					m_icons[i].sprite = null;
					m_iconLocations[i].gameObject.SetRendererEnabled(false);
				}
			}
			// m_isShown still holds the state from before this call, because SetShown runs
			// afterwards. The swap trigger therefore fires only for a marker that was already
			// visible.
			if (m_isShown && newNode)
			{
				animator.SetTrigger("swapEncounters");
			}
		}
		SetShown(atLeastOneIcon);
	}

	public void SetFrameColors(params Color[] colors)
	{
		int numColors = colors.Length;
		// The first color also tints the pointer arrow.
		if (numColors > 0)
			arrow.color = colors[0];

		for (int i = 0; i < NUM_MAP_NODE_ICONS; ++i)
		{
			// Unlike SetIcons, slots beyond the given colors keep their current colors.
			if (i < numColors)
			{
				m_frames[i].color = colors[i];
				m_bottomFrames[i].color = colors[i];
			}
		}
	}

	public void SetBGColors(params Color[] colors)
	{
		int numColors = colors.Length;
		for (int i = 0; i < NUM_MAP_NODE_ICONS; ++i)
		{
			if (i < numColors)
			{
				m_bgs[i].color = colors[i];
			}
		}
	}
}

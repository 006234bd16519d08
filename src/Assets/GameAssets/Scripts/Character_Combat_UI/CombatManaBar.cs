/*
 * Lays out a two-part mana bar every frame for whichever fighter's stats are assigned. A fixed
 * total width is split between a blue section and a red section in the ratio maxBlueMana to
 * maxTotalMana. The red bar and its start marker are then moved to sit where the current blue fill
 * ends. Start must run before layout works: it finds the named children and records their starting
 * sizes and positions. LateUpdate recomputes everything from those saved baselines, so changes
 * never pile up from frame to frame. While no stats are assigned, LateUpdate does nothing and the
 * bar keeps its last layout.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CombatManaBar : UIBehaviour
{
	private FighterStats m_fighterStats;

	public FighterStats fighterStats
	{
		get { return m_fighterStats; }
		set { m_fighterStats = value; }
	}

	private float m_redStartX;
	private float m_bgRedStartX;
	private float m_blueStartWidth;
	private float m_bgBlueStartWidth;
	private float m_bgRedStartWidth;
	private float m_redStartWidth;
	public float maxBlueManaSize { get; set; }

	private RectTransform m_selfRectTransform;
	private RectTransform m_redManaTextRectTransform;
	private RectTransform m_blueRectTransform;
	private RectTransform m_redRectTransform;
	private RectTransform m_beginRedRectTransform;
	private RectTransform m_bgBlueRectTransform;
	private RectTransform m_bgRedRectTransform;

	private ProgressBar m_blueProgressBar;
	private ProgressBar m_redProgressBar;

	private Vector2 m_bgBlueStartSizeDelta;
	private Vector2 m_bgRedStartSizeDelta;
	private Vector2 m_blueStartSizeDelta;
	private Vector2 m_redStartSizeDelta;

	protected override void Start()
	{
		base.Start();

		m_selfRectTransform = gameObject.GetComponent<RectTransform>();

		var go = MyExtensionMethods.FindChildByName(gameObject, "BlueManaBarBG", true);
		m_bgBlueRectTransform = go.GetComponent<RectTransform>();
		m_bgBlueStartSizeDelta = m_bgBlueRectTransform.sizeDelta;
		// The width shared between the blue and red backgrounds is the whole bar's own rect width,
		// captured once here rather than the blue background's width.
		m_bgBlueStartWidth = m_selfRectTransform.rect.width;

		go = MyExtensionMethods.FindChildByName(gameObject, "RedManaBarBG", true);
		m_bgRedRectTransform = go.GetComponent<RectTransform>();
		m_bgRedStartSizeDelta = m_bgRedRectTransform.sizeDelta;
		m_bgRedStartWidth = m_bgBlueRectTransform.rect.width;
		m_bgRedStartX = m_bgRedRectTransform.anchoredPosition.x;

		go = MyExtensionMethods.FindChildByName(gameObject, "BlueManaBar", true);
		m_blueRectTransform = go.GetComponent<RectTransform>();
		m_blueProgressBar = go.GetComponent<ProgressBar>();
		m_blueStartSizeDelta = m_blueRectTransform.sizeDelta;
		m_blueStartWidth = m_blueRectTransform.rect.width;

		go = MyExtensionMethods.FindChildByName(gameObject, "RedManaBar", true);
		m_redRectTransform = go.GetComponent<RectTransform>();
		m_redProgressBar = go.GetComponent<ProgressBar>();
		m_redStartWidth = m_redRectTransform.rect.width;
		m_redStartX = m_redRectTransform.anchoredPosition.x;
		m_redStartSizeDelta = m_redRectTransform.sizeDelta;

		go = MyExtensionMethods.FindChildByName(gameObject, "RedManaText", true);
		m_redManaTextRectTransform = go.GetComponent<RectTransform>();

		go = MyExtensionMethods.FindChildByName(gameObject, "RedManaStart", true);
		m_beginRedRectTransform = go.GetComponent<RectTransform>();
	}

	void LateUpdate()
	{
		if (m_fighterStats != null)
		{
			// The marker at the start of the red section is shown only while red mana is not
			// exactly zero.
			m_beginRedRectTransform.gameObject.SetActive(m_fighterStats.redMana != 0.0f);
			Vector2 temp;

			//blue bg sizedelta.x == the max blue mana size
			//blue bg starting width - new blue bg width = how much smaller the blue has gotten
			//blue bg anchor pos.x += that amount, since red mana's anchor starts behind blue.
			float bgBlueStartWidth = m_bgBlueStartWidth;
			// Example: a total width of 200 with maxBlueMana 60 and maxTotalMana 100 gives a blue
			// background of 120 and a red background of 80.
			float bgBlueNewWidth = bgBlueStartWidth * m_fighterStats.maxBlueMana / m_fighterStats.maxTotalMana;
			float bgRedNewWidth = bgBlueStartWidth - bgBlueNewWidth;

			//set up blue bg
			temp = m_bgBlueStartSizeDelta;
			temp.x = bgBlueNewWidth;
			m_bgBlueRectTransform.sizeDelta = temp;

			//set up red bg
			temp = m_bgRedStartSizeDelta;
			temp.x = bgRedNewWidth;
			m_bgRedRectTransform.sizeDelta = temp;

			//set up red bar size
			temp = m_redStartSizeDelta;
			// The red bar is set back to the blue bar's starting width every frame, so both bars
			// always have the same full length.
			temp.x = m_blueStartWidth;
			m_redRectTransform.sizeDelta = temp;

			//set up red bg anchor
			temp = m_bgRedRectTransform.anchoredPosition;
			// The red background moves left by however much the blue background shrank. With a
			// start x of 200, a width of 200 and a new blue width of 120, x becomes 120.
			temp.x = (m_bgRedStartX - bgBlueStartWidth) + bgBlueNewWidth;
			m_bgRedRectTransform.anchoredPosition = temp;

			//set prog bar max values and progress
			m_blueProgressBar.max = m_fighterStats.maxTotalMana;
			m_blueProgressBar.value = m_fighterStats.blueMana;
			m_redProgressBar.max = m_fighterStats.maxTotalMana;
			m_redProgressBar.value = m_fighterStats.redMana;

			//set up red anchor pos
			float blueStartWidth = m_blueStartWidth;
			// Example: a blue start width of 180 with blueMana 30 and maxTotalMana 100 gives 54.
			// The red bar's x then becomes redStartX - 126, so it begins right where the blue fill
			// ends.
			float blueCurWidth = blueStartWidth * m_fighterStats.blueMana / m_fighterStats.maxTotalMana;
			temp = m_redRectTransform.anchoredPosition;
			temp.x = (m_redStartX - blueStartWidth) + blueCurWidth;
			m_redRectTransform.anchoredPosition = temp;

			//set up begin red anchor pos
			temp = m_beginRedRectTransform.anchoredPosition;
			// The marker sits one unit left of the red bar so that it covers the seam between the
			// two colors.
			temp.x = (m_redStartX - blueStartWidth) + blueCurWidth - 1;
			m_beginRedRectTransform.anchoredPosition = temp;
		}
	}
}

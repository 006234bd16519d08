using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
	/// <summary>
	/// A hero portrait button of the character page (and of the item selector and perks screen): shows the portrait,
	/// name and level of the hero set on it, hides itself when it has none, and plays the "use" animation when an item
	/// is used on that hero.
	/// </summary>
	public class CharacterPageHeroSlotUI : UIBehaviour
	{
		private FighterStats m_heroStats;
		private AirshipButton m_button;

		public FighterStats heroStats
		{
			get { return m_heroStats; }
			set
			{
				m_heroStats = value;
				isDirty = true;
				gameObject.SetActive(m_heroStats != null);
			}
		}

		public bool isDirty { get; set; }

		public AirshipButton button
		{
			get
			{
				if (m_button == null)
				{
					m_button = GetComponent<AirshipButton>();
				}
				return m_button;
			}
		}

		private Image portrait { get; set; }
		private TextMeshProUGUI nameText { get; set; }
		private TextMeshProUGUI levelText { get; set; }
		private Animator animator { get; set; }

		protected override void Awake()
		{
			base.Awake();

			animator = GetComponent<Animator>();

			GameObject go = gameObject.FindChildByName("Portrait", true);
			if (go != null)
				portrait = go.GetComponent<Image>();

			go = gameObject.FindChildByName("HeroName", true);
			if (go != null)
				nameText = go.GetComponent<TextMeshProUGUI>();

			go = gameObject.FindChildByName("HeroLevel", true);
			if (go != null)
				levelText = go.GetComponent<TextMeshProUGUI>();

			isDirty = true;
		}

		/// <summary>
		/// Plays the feedback for an item used on this hero.
		/// </summary>
		public void PlayUse()
		{
			if (animator != null)
				animator.SetTrigger("use");

			isDirty = true;
		}

		private void Update()
		{
			if (isDirty)
			{
				UpdateVisual();
				isDirty = false;
			}
		}

		private void UpdateVisual()
		{
			if (m_heroStats == null)
				return;

			ResourceRef<Sprite> portraitRef = m_heroStats.record.portrait;
			if (portrait != null && portraitRef != null && portraitRef.refCount > 0 && portraitRef.isLoaded)
				portrait.sprite = portraitRef;

			if (nameText != null)
				nameText.text = m_heroStats.record.name;

			if (levelText != null)
				levelText.text = m_heroStats.level.ToString();
		}
	}
}

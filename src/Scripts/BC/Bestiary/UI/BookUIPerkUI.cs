/*
 * Fills a bestiary perk entry from a BeastPerkRecord. Init looks up the child texts and icons
 * once, called from Awake or the first Set, and Set writes the name, description, capped progress
 * and locked or unlocked icon. A child that is absent is skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace BC {
	/// <summary>
	/// A beast perk entry of the bestiary pages: the perk's name and description, the progress of the statistic
	/// that unlocks it (e.g. "12/25"), and whether it is unlocked yet. Set(null) hides the entry.
	/// </summary>
	public class BookUIPerkUI : UIBehaviour {
		/// <summary>
		/// Set can run before Awake, so both call Init, and this flag keeps the child lookup to a
		/// single pass.
		/// </summary>
		bool m_initialized;

		TextMeshProUGUI nameText { get; set; }
		TextMeshProUGUI descText { get; set; }
		TextMeshProUGUI progressText { get; set; }
		GameObject lockedIcon { get; set; }
		GameObject unlockedIcon { get; set; }

		protected override void Awake() {
			base.Awake();
			Init();
		}

		void Init() {
			if(m_initialized) {
				return;
			}
			m_initialized = true;

			GameObject go = gameObject.FindChildByName("PerkName", true);
			if(go != null) {
				nameText = go.GetComponent<TextMeshProUGUI>();
			}
			go = gameObject.FindChildByName("PerkDesc", true);
			if(go != null) {
				descText = go.GetComponent<TextMeshProUGUI>();
			}
			go = gameObject.FindChildByName("PerkProgress", true);
			if(go != null) {
				progressText = go.GetComponent<TextMeshProUGUI>();
			}
			lockedIcon = gameObject.FindChildByName("Locked", true);
			unlockedIcon = gameObject.FindChildByName("Unlocked", true);
		}

		public void Set(BeastPerkRecord perk) {
			Init();

			gameObject.SetActive(perk != null);
			if(perk == null) {
				return;
			}

			// The progress is capped at unlockValue, so a stat of 40 against 25 shows 25/25.
			int progress = Mathf.Min(GameState.Instance.GetGameplayStatByKey(perk.unlockStatistic), perk.unlockValue);
			// Either source is enough: a perk listed by the bestiary manager shows unlocked even
			// when its statistic is short.
			bool unlocked = BestiaryManager.Instance.GetUnlockedBeastPerks().Contains(perk) || progress >= perk.unlockValue;

			if(nameText != null) {
				nameText.text = perk.name;
			}
			if(descText != null) {
				descText.text = perk.description;
			}
			if(progressText != null) {
				progressText.text = Localization.Instance.GetFraction(progress, perk.unlockValue);
			}
			if(lockedIcon != null) {
				lockedIcon.SetActive(!unlocked);
			}
			if(unlockedIcon != null) {
				unlockedIcon.SetActive(unlocked);
			}
		}
	}
}

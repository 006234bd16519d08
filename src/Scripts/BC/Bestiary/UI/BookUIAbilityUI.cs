using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace BC {
	/// <summary>
	/// An ability entry of the bestiary pages: the ability's name and description (or the hidden-value text while the
	/// player has not learned them), each with a "new" mark when that knowledge was just gained.
	/// </summary>
	public class BookUIAbilityUI : UIBehaviour {
		bool m_initialized;

		TextMeshProUGUI nameText { get; set; }
		TextMeshProUGUI descText { get; set; }
		GameObject nameNewTag { get; set; }
		GameObject descNewTag { get; set; }

		protected override void Awake() {
			base.Awake();
			Init();
		}

		void Init() {
			if(m_initialized) {
				return;
			}
			m_initialized = true;

			GameObject go = gameObject.FindChildByName("AbilityName", true);
			if(go != null) {
				nameText = go.GetComponent<TextMeshProUGUI>();
			}
			go = gameObject.FindChildByName("AbilityDesc", true);
			if(go != null) {
				descText = go.GetComponent<TextMeshProUGUI>();
			}
			nameNewTag = gameObject.FindChildByName("NameNewTag", true);
			descNewTag = gameObject.FindChildByName("DescNewTag", true);
		}

		public void Set(LocString abilityName, LocString abilityDesc, bool nameUpdated, bool descUpdated) {
			Init();

			if(nameText != null) {
				nameText.text = abilityName != null ? abilityName.ToString() : string.Empty;
			}
			if(descText != null) {
				descText.text = abilityDesc != null ? abilityDesc.ToString() : string.Empty;
			}
			if(nameNewTag != null) {
				nameNewTag.SetActive(nameUpdated);
			}
			if(descNewTag != null) {
				descNewTag.SetActive(descUpdated);
			}
		}
	}
}

/*
 * Keeps Airship UI input suppressed, refreshing it every frame while the text field has focus.
 */
using UnityEngine;
using UnityEngine.UI;
using BC;

namespace BC {
	public class AirshipUIInputField : InputField {
		private void Update () {
			if (isFocused) {
				Singleton<AirshipUIManager>.Instance.SuppressUIInput(1);
			}
		}
	}
}

using UnityEngine;
using UnityEngine.UI;
using GALDALIA;

namespace GALDALIA {
	public class AirshipUIInputField : InputField {
		private void Update () {
			if (isFocused) {
				Singleton<AirshipUIManager>.Instance.SuppressUIInput(1);
			}
		}
	}
}

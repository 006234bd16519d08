/*
 * Keeps its game object active only while the current text language equals the language set in the
 * inspector, checking again on every "onFontsChanged" event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
    //////////////////////////////////////
    public class LanguageGameObjectHelper: MonoBehaviour
    {
		public Localization.Language language = Localization.Language.English;

        void Awake()
        {
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFontsChanged", OnLanguageChanged);
			// The direct call applies the rule at once instead of waiting for the first event.
			OnLanguageChanged(null);
		}

		void OnDestroy()
		{
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFontsChanged", OnLanguageChanged);
		}

		private void OnLanguageChanged(GenericContainer data)
		{
			//Only show the game object while the current language matches the game object's language
			gameObject.SetActive(Singleton<Localization>.Instance.GetLanguage() == language);
		}
	}
}

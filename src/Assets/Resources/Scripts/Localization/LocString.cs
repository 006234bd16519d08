/*
 * Wraps a localization key and resolves it lazily through the Localization singleton, caching the
 * translated text. In debug builds the cache is dropped on "onLocReloaded". It is also refreshed
 * whenever the current language differs from the language it was read in.
 */
using System;
using UnityEngine;

namespace BC
{
	//////////////////////////////////////
	public class LocString
	{
		public string key { get; set; }
		private Localization.Language cachedLanguage;
		private string cachedStr;

		//////////////////////////////////////
		public LocString(string key)
		{
			this.key = key;
			if (Debug.isDebugBuild) { Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onLocReloaded", OnLocReloaded); }
		}

		//////////////////////////////////////
		~LocString()
		{
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onLocReloaded", OnLocReloaded);
		}

		//////////////////////////////////////
		private void OnLocReloaded(GenericContainer data)
		{
			cachedStr = null; //Set cached string to null so that we update the str next time we need it
		}

		//////////////////////////////////////
		public override string ToString()
		{
			// The language check lets the cache follow SetLanguage without any event, because
			// SetLanguage raises only "languageChanged".
			if (cachedStr == null || Singleton<Localization>.Instance.GetLanguage() != cachedLanguage)
			{
				cachedStr = Singleton<Localization>.Instance.Get(key);
				cachedLanguage = Singleton<Localization>.Instance.GetLanguage();
			}

			return cachedStr;
		}	
		
		//////////////////////////////////////
		public string ToUpper()
		{
			return this.ToString().ToUpper();
		}
		
		//////////////////////////////////////
		public static implicit operator string(LocString obj)
		{
			// Lets a LocString be passed wherever a string is expected; the conversion goes
			// through the same cache.
			return obj.ToString();
		}

		/// <summary>
		/// The translated text is the format pattern: a pattern "{0}" with 1.5 gives "1.5".
		/// </summary>
		public string Format(params object[] list)
		{
			return String.Format(this.ToString(), list);
		}
	}
}

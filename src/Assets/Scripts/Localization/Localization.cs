/*
 * Holds every language's strings in memory and answers lookups for the current text language, with
 * an optional English fallback. The constructor picks the text and voice language from a debug
 * override or the system language. Initialize must run before lookups find anything: it reads the
 * tab-separated files from the "localization" asset bundle and then from
 * StreamingAssets/Localization, and each file's rows go through ReadResource into per-language
 * helpers. Voice banks are loaded and swapped through AkBankManager. ReloadStrings repeats the
 * load in debug builds and raises events that LocString and LanguageGameObjectHelper listen for.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using AssetBundles;

namespace BC
{
	//////////////////////////////////////
	public class Localization : Singleton<Localization>
	{
		/// <summary>
		/// The enum names are used as the column headers ReadResource looks for and as the strings
		/// that debugForceLanguage and SetLanguage are compared with.
		/// </summary>
		public enum Language { Debug = -1, English, German, French, Italian, Spanish, Russian, Portugese, Korean, Japanese, Polish, ChineseS }
		/// <summary>
		/// Only languages with a voice bank appear here; see GetAudioLanguageBank.
		/// </summary>
		public enum AudioLanguage { English, German, French, Spanish, Russian, Polish, Japanese }

		//////////////////////////////////////
		private class LanguageHelper
		{
			/// <summary>
			/// Each helper holds the terms of one language; Set fills them and Clear empties them
			/// during a reload.
			/// </summary>
			public Language language { get; private set; }
			private Dictionary<string, string> terms { get; set; }

			//////////////////////////////////////
			public LanguageHelper(Language language)
			{
				this.language = language;
				this.terms = new Dictionary<string, string>();
			}

			//////////////////////////////////////
			public void Clear()
			{
				terms.Clear();
			}

			//////////////////////////////////////
			public string Get(string key, LanguageHelper backupHelper = null)
			{
				// Lookup results: the Debug helper returns the key; a present, non-empty value
				// comes back with its characters replaced; a present but empty value falls back to
				// the backup helper or else returns the key; a missing key returns an empty
				// string.
				if (language == Language.Debug) /* Debug language returns the key as the values as resources don't match the enums */ { return key; }
				if (terms.ContainsKey(key))
				{
					string ret = terms[key];
					if (ret == string.Empty)
					{
						// if backupHelper is present, we have been asked for an expliciy language string as a fallback.
						if(backupHelper != null)
							return backupHelper.Get(key);
						else
							return key;
					}

					// '^' in the source text becomes a line break, the ellipsis character becomes
					// three dots and the curly apostrophe becomes a straight one.
					ret = ret.Replace('^', '\n');
					ret = ret.Replace("…", "...");
					ret = ret.Replace("’", "'");
					return ret;
				}

				return string.Empty;
			}

			//////////////////////////////////////
			public void Set(string key, string value)
			{
				// A later Set for the same key replaces the earlier value, which is how load order
				// decides which file wins.
				terms[key] = value;
			}
		}

		/// <summary>
		/// One helper exists for every Language value, Debug included, all created in the
		/// constructor.
		/// </summary>
		private Dictionary<Language, LanguageHelper> m_languageHelpers;
		private	AudioLanguage m_currentAudioLanguage;
		private bool m_audioLanguageLoaded;
		private LanguageHelper m_currentLanguageHelper;
		/// <summary>
		/// Stops a second ReloadStrings from starting while one is running.
		/// </summary>
		private bool m_reloading;

		///////////////////////////////////
		public Localization()
		{
			// A non-blank debugForceLanguage overrides system-language detection for both text and
			// voice.
			bool forceLanguage = !Singleton<GlobalVars>.Instance.debugForceLanguage.Blank();
			Language currentLang = Language.English;
			m_currentAudioLanguage = AudioLanguage.English;
			bool foundSupportedLanguage = false;
			m_languageHelpers = new Dictionary<Language, LanguageHelper>();
			foreach (Language lang in Enum.GetValues(typeof(Language)))
			{
				if (forceLanguage)
				{
					// The comparison is an exact, case-sensitive match on the enum name, so
					// "German" selects German and "german" matches nothing.
					if (Singleton<GlobalVars>.Instance.debugForceLanguage == lang.ToString())
					{
						currentLang = lang;
						foundSupportedLanguage = true;
					}
				}
				else if (IsSystemLanguage(lang))
				{
					currentLang = lang;
					foundSupportedLanguage = true;
				}

				// A helper is created for every language whether or not it was selected.
				m_languageHelpers[lang] = new LanguageHelper(lang);
			}
			m_currentLanguageHelper = m_languageHelpers[currentLang];

			// The thread culture is changed only when no language matched; when nothing matches
			// the text language also stays English.
			if (!foundSupportedLanguage)
			{
				//Fallback to USEnglish if the proper language can't be found
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			}

			//For Sound
			foreach (AudioLanguage lang in Enum.GetValues(typeof(AudioLanguage)))
			{
				// Unlike the text loop, this loop stops at the first match; with no match the
				// voice language stays English.
				if (forceLanguage)
				{
					if (Singleton<GlobalVars>.Instance.debugForceLanguage == lang.ToString())
					{
						m_currentAudioLanguage = lang;
						break;
					}
				}
				else if (IsSystemLanguage(lang))
				{
					m_currentAudioLanguage = lang;
					break;
				}
			}
		}

		//////////////////////////////////////
		private static LocString timePlayedHrs { get; set; }
		/// <summary>
		/// These three are created at the end of Initialize, so GetTimePlayed can only be called
		/// after Initialize has run.
		/// </summary>
		private static LocString timePlayedMins { get; set; }
		private static LocString timePlayedOneMin { get; set; }

		//////////////////////////////////////
		public bool IsSystemLanguage(Language lang)
		{
			// Any system language outside the listed cases matches no Language value.
			switch (Application.systemLanguage)
			{
				case SystemLanguage.English: return (lang == Language.English);

				case SystemLanguage.German: return (lang == Language.German);

				case SystemLanguage.French: return (lang == Language.French);

				case SystemLanguage.Italian: return (lang == Language.Italian);

				case SystemLanguage.Spanish: return (lang == Language.Spanish);

				case SystemLanguage.Russian: return (lang == Language.Russian);

				case SystemLanguage.Portuguese: return (lang == Language.Portugese);

				case SystemLanguage.Korean: return (lang == Language.Korean);

				case SystemLanguage.Japanese: return (lang == Language.Japanese);

				case SystemLanguage.Polish: return (lang == Language.Polish);

				case SystemLanguage.ChineseSimplified: return (lang == Language.ChineseS);
			}

			return false;
		}

		//////////////////////////////////////
		public bool IsSystemLanguage(AudioLanguage lang)
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.English: return (lang == AudioLanguage.English);

				case SystemLanguage.German: return (lang == AudioLanguage.German);

				case SystemLanguage.French: return (lang == AudioLanguage.French);

				case SystemLanguage.Spanish: return (lang == AudioLanguage.Spanish);

				case SystemLanguage.Russian: return (lang == AudioLanguage.Russian);

				case SystemLanguage.Japanese: return (lang == AudioLanguage.Japanese);

				case SystemLanguage.Polish: return (lang == AudioLanguage.Polish);
			}

			return false;
		}

		//////////////////////////////////////
		public AudioLanguage GetAudioLanguageForTextLanguage(Language lang)
		{
			// Text languages without a voice bank, such as Italian, Korean or Debug, fall back to
			// English voice.
			switch (lang)
			{
				case Language.English: return AudioLanguage.English;

				case Language.German: return AudioLanguage.German;

				case Language.French: return AudioLanguage.French;

				case Language.Spanish: return AudioLanguage.Spanish;

				case Language.Russian: return AudioLanguage.Russian;

				case Language.Japanese: return AudioLanguage.Japanese;

				case Language.Polish: return AudioLanguage.Polish;

				default: return AudioLanguage.English;
			}
		}

		//////////////////////////////////////
		public string Get(string key)
		{
			// if we support falling back to English, we must pass the english helpers to the Get()
			if (Singleton<GlobalVars>.Instance.showEnglishIfLocNotFound)
				return m_currentLanguageHelper.Get(key, m_languageHelpers[Language.English]);
			else
				return m_currentLanguageHelper.Get(key);
		}


		//////////////////////////////////////
		public static List<string> locFilesToLoad { get; private set; }


		//////////////////////////////////////
		public IEnumerator Initialize()
		{
			// Load localization from resource system
			AssetBundleEnumerateAssetsOperation op = AssetBundleManager.GetAssetsInAssetBundleAsync("localization");
			// Polls once per frame until the bundle's asset list is ready.
			while (!op.IsDone()) { yield return null; }
			// Because Set overwrites, the order in which files are read decides duplicates:
			// sorting makes a key in an alphabetically later bundle file win, and the
			// StreamingAssets files read afterwards win over all bundle files.
			locFilesToLoad = new List<string>(op.assetNames);

			// strings must appear alphabetically.  
			// The lookup has it's own logic to decide what its precedence rule is, the localization file order has nothing to do with it.)
			locFilesToLoad.Sort();

			bool loadFromResourceSystem = true;
			if (loadFromResourceSystem)
			{
				// request all loc files, collect in locFileResourceRefs
				List<ResourceRef<TextAsset>> locFileResourceRefs = new List<ResourceRef<TextAsset>>();
				foreach (string filename in locFilesToLoad)
				{
					string assetReference = "localization|" + filename;
					ResourceRef<TextAsset> resourceRef = Singleton<ResourceSystem>.Instance.Load<TextAsset>(assetReference);
					resourceRef.AddRef();
					locFileResourceRefs.Add(resourceRef);
				}

				// when we drop this reference, they will be purged if they no longer have strong references keeping them alive
				Singleton<ResourceSystem>.Instance.RequestLoads();
				// Yields a frame at a time until the resource system reports that it is no longer
				// loading; only then are the assets read.
				while (Singleton<ResourceSystem>.Instance.isLoading)
				{
					yield return null;
				}

				// we have loaded them all!  read the text assets.
				foreach (ResourceRef<TextAsset> locFileResourceRef in locFileResourceRefs)
				{
					// Every localization file is parsed as tab-separated columns.
					CSVReader csvReader = new CSVReader(locFileResourceRef.asset, '\t');
					ReadResource(csvReader);
				}
			}

			// Load localization overrides from the file system (and deploy.jar)
			string stringOverridesPath = Path.Combine(Application.streamingAssetsPath, "Localization");
			DirectoryInfo dir = new DirectoryInfo(stringOverridesPath);
			// A missing override folder gives an empty list, so nothing is read.
			List<FileInfo> stringFiles = dir.Exists ? new List<FileInfo>(dir.GetFiles("*.txt")) : new List<FileInfo>();
			stringFiles.Sort(
				(FileInfo fi1, FileInfo fi2) => { return String.Compare(fi1.Name, fi2.Name); }
				);
			foreach (FileInfo fileInfo in stringFiles)
			{
				// we used to leave readme.txt in the folder to encourage people to put their localization overrides here.
				if(fileInfo.Name.ToLower() == "_readme.txt")
					continue;

				CSVReader csv = new CSVReader(fileInfo, '\t');
				ReadResource(csv);
			}

			// These are created again on every Initialize, including each reload.
			timePlayedHrs = new LocString("SaveFile/HoursPlayed");
			timePlayedMins = new LocString("SaveFile/MinutesPlayed");
			timePlayedOneMin = new LocString("SaveFile/OneMinutePlayed");
		}

		//////////////////////////////////////
		public void InitializeAudio()
		{
			// The flag makes this load the bank at most once; later changes go through
			// SetAudioLanguage.
			if (!m_audioLanguageLoaded)
			{
				AkBankManager.LoadBankAsync(GetAudioLanguageBank(m_currentAudioLanguage));
				m_audioLanguageLoaded = true;
			}
		}

		//////////////////////////////////////
		public IEnumerator ReloadStrings()
		{
			// Works only in debug builds and only when no reload is running; otherwise the
			// enumerator ends without doing anything.
			if (!m_reloading && UnityEngine.Debug.isDebugBuild)
			{
				m_reloading = true;

				foreach (KeyValuePair<Language, LanguageHelper> helper in m_languageHelpers)
				{
					// All helpers are emptied first so that keys removed from the files disappear,
					// not just changed ones.
					helper.Value.Clear();
				}
				// Yielding the nested enumerator lets the load run to completion before the events
				// below are raised.
				yield return Initialize();

				//Notify listeners that we reloaded
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("onLocReloaded");
				// "onLocReloaded" makes LocStrings drop their caches; "onFontsChanged" makes
				// LanguageGameObjectHelper objects check their language again.
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("onFontsChanged");
				m_reloading = false;
			}
		}

		//////////////////////////////////////
		public void LoadExternalStrings(string data)
		{
			// Load the csv
			UnityEngine.Debug.Log("Localization.LoadExternalStrings: " + data);
			// The data is read with the same tab-separated layout as the files and merged on top,
			// replacing any values it repeats.
			CSVReader csvReader = new CSVReader('\t', data);
			ReadResource(csvReader);
		}

		//////////////////////////////////////
		public void ReadResource(CSVReader csv)
		{
			// Row 0 holds the column headers; every later row is one term.
			List<string> columns = csv.GetRow(0);
			Dictionary<string, string> termData = new Dictionary<string, string>();
			for (int i = 1; i < csv.GetRowCount(); i++)
			{
				List<string> termRow = csv.GetRow(i);
				termData.Clear();
				for (int j = 0; j < termRow.Count; ++j)
				{
					// Each cell is keyed by its column header, so a row under headers
					// "Key\tEnglish" with cells "Menu/Start\tStart" gives termData["English"] ==
					// "Start".
					termData[columns[j]] = termRow[j];
				}

				// Every file needs a column named exactly "Key"; the Dictionary indexer throws
				// KeyNotFoundException without one.
				string key = termData["Key"];
				// Rows with an empty key or a key starting with "//" are skipped.
				if (key == string.Empty || key.StartsWith("//")) { continue; }

				foreach (Language lang in Enum.GetValues(typeof(Language)))
				{
					// Only columns named exactly like a Language value are stored; a language with
					// no column keeps whatever it had before.
					if (termData.ContainsKey(lang.ToString()))
					{
						string val = termData[lang.ToString()];
						m_languageHelpers[lang].Set(key, val);
					}
				}
			}
		}

		//////////////////////////////////////
		public bool SetLanguage(string languageName)
        {
			// Enum.IsDefined with a string matches names only and is case-sensitive, so "French"
			// returns true and "french" returns false.
			if(Enum.IsDefined(typeof(Language), languageName))
            {
				Language newLanguage = (Language)Enum.Parse(typeof(Language), languageName);
				SetLanguage(newLanguage);
				return true;
            }
			else
            {
				return false;
            }
        }

		//////////////////////////////////////
		public void SetLanguage(Language lang)
		{
			m_currentLanguageHelper = m_languageHelpers[lang];
			// Only "languageChanged" is raised here; LocStrings notice the switch through their
			// own language check.
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("languageChanged");
		}

		//////////////////////////////////////
		public Language GetLanguage()
		{
			return m_currentLanguageHelper.language;
		}

		//////////////////////////////////////
		public AudioLanguage GetAudioLanguage()
		{
			return m_currentAudioLanguage;
		}

		//////////////////////////////////////
		public bool SetAudioLanguage(string languageName)
		{
			if (Enum.IsDefined(typeof(AudioLanguage), languageName))
			{
				AudioLanguage newLanguage = (AudioLanguage)Enum.Parse(typeof(AudioLanguage), languageName);
				SetAudioLanguage(newLanguage);
				return true;
			}
			else
			{
				return false;
			}
		}

		//////////////////////////////////////
		public void SetAudioLanguage(AudioLanguage lang)
		{
			// Choosing the current voice language does nothing.
			if (lang != m_currentAudioLanguage)
			{
				// The old bank is unloaded only if one was loaded; the new one is loaded only once
				// the sound engine is initialized.
				if (m_audioLanguageLoaded)
				{
					AkBankManager.UnloadBank(GetAudioLanguageBank(m_currentAudioLanguage));
				}
				m_currentAudioLanguage = lang;
				if (AkSoundEngine.IsInitialized())
				{
					AkBankManager.LoadBankAsync(GetAudioLanguageBank(m_currentAudioLanguage));
					m_audioLanguageLoaded = true;
				}
			}
		}

		//////////////////////////////////////
		public static string GetLanguageCode(Language lang)
		{
			// Languages without a listed code, such as Spanish or Korean, give an empty string.
			switch (lang)
			{
				case Language.English: return "en";

				case Language.German: return "de";

				case Language.French: return "fr";

				case Language.Italian: return "it";

				case Language.Russian: return "ru";
			}

			return string.Empty;
		}

		//////////////////////////////////////
		public string GetDateStr(DateTime date)
		{
			// DateTime.ToString uses the current thread culture, which the constructor may have
			// set to en-US.
			return date.ToString();
		}

		//////////////////////////////////////
		public string GetTimePlayed(int seconds)
		{
			// For 5400 seconds: hours = 1 and minutes = 90 - 60 = 30, so the hours text is
			// formatted with 1.5.
			int sec = seconds % 60;
			int hours = seconds / 3600;
			int minutes = seconds / 60 - (hours * 60);

			// Only hours, when there are any, are shown as a fractional value; otherwise whole
			// minutes are shown above 1, and 0 or 1 minute uses the fixed one-minute text.
			if (hours > 0)
			{
				float val = hours + (minutes / 60.0f);
				return timePlayedHrs.Format(val);
			}
			else if (minutes > 1)
			{
				return timePlayedMins.Format(minutes);
			}
			else
			{
				// The LocString is turned into its translated text by its implicit string
				// conversion.
				return timePlayedOneMin;
			}
		}

		//////////////////////////////////////
		public string GetTimestamp(int seconds)
		{
			int sec = seconds % 60;
			int hours = seconds / 3600;
			int minutes = seconds / 60 - (hours * 60);

			if (hours > 0)
			{
				// 3725 seconds gives "1:02:05"; 125 seconds gives "2:05", with minutes left
				// unpadded.
				return string.Format("{0}:{1:00}:{2:00}", hours, minutes, sec);
			}
			else
			{
				return string.Format("{0}:{1:00}", minutes, sec);
			}
		}

		//////////////////////////////////////
		public string GetTimestamp(float seconds)
		{
			// 75.25 seconds gives hundredths 7525 % 100 = 25, sec 15 and minutes 1, so "1:15.25".
			int hundredths = (int)(seconds * 100) % 100;
			int sec = (int)(seconds % 60);
			int hours = (int)(seconds / 3600);
			int minutes = (int)(seconds / 60) - (hours * 60);

			if (hours > 0)
			{
				return string.Format("{0}:{1:00}:{2:00}.{3:00}", hours, minutes, sec, hundredths);
			}
			else
			{
				return string.Format("{0}:{1:00}.{2:00}", minutes, sec, hundredths);
			}
		}

		//////////////////////////////////////
		public string GetFraction(int val1, int val2)
		{
			return string.Format("{0}/{1}", val1, val2);
		}

		//////////////////////////////////////
		public string GetNumber(int val)
		{
			// "n0" adds the current culture's group separators and no decimals: 1234567 gives
			// "1,234,567" under en-US.
			return string.Format("{0:n0}", val);
		}

		//////////////////////////////////////
		public string GetPercentage(float val)
		{
			// "P1" multiplies by 100 and keeps one decimal; the Replace removes any space the
			// culture puts before the percent sign, so 0.256 becomes "25.6%".
			return val.ToString("P1").Replace(" ", string.Empty);
		}

		//////////////////////////////////////
		public string GetAudioLanguageBank(AudioLanguage lang)
		{
			switch (lang)
			{
				case AudioLanguage.English: return "vo_english";

				case AudioLanguage.German: return "vo_german";

				case AudioLanguage.French: return "vo_french";

				case AudioLanguage.Japanese: return "vo_japanese";

				case AudioLanguage.Polish: return "vo_polish";

				case AudioLanguage.Russian: return "vo_russian";

				case AudioLanguage.Spanish: return "vo_spanish";
			}

			// Any value not listed above gets the English bank.
			return "vo_english";
		}
	}
}

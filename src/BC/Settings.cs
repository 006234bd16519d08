/*
 * Settings are persisted as plain text through reflection. Each SettingsBase subclass writes its
 * public fields as "name=value" lines under a "[CATEGORY]" header and reads them back one line at
 * a time by field type. CorrectData then forces values into range after a load or a copy.
 * BCPlayerSettings keeps one instance per category and parses the text from the platform manager
 * in OnSettingsDataLoaded. It then applies the result through the application. SaveSettings copies
 * an edited object into the held instance of the same type and writes every category back out.
 */
using System;
using System.Reflection;
using System.Globalization;
using UnityEngine;

namespace BC
{
	#region Base settings class
	public class SettingsBase
	{
		// This array includes fields that wouldn't be saved to file
		private string[] omitFields = new string[] {"omitFields", "categoryName"};
		
		/// <summary>
		/// OnSettingsDataLoaded compares this name exactly against the text between the brackets of
		/// a header line.
		/// </summary>
		public virtual string categoryName {
			get { return "NONE"; }
		}
		public virtual void CorrectData()
		{
			// Nothing by default
		}
		
		/// <summary>
		/// Copies each public field of this object's runtime type from setting, skipping names in
		/// omitFields. setting is expected to be of the same runtime type, which SaveSettings
		/// ensures. CorrectData then re-applies the valid ranges to the copied values.
		/// </summary>
		public void Clone(SettingsBase setting)
		{
			FieldInfo[] myFields = GetType().GetFields();
			foreach (FieldInfo field in myFields) {
				if (Array.IndexOf(omitFields, field.Name) == -1) {
					field.SetValue(this, field.GetValue(setting));
				}
			}
			CorrectData();
		}
		
		#region Parsing strings to basic types

		/// <summary>
		/// Blank input gives 0 and unparsable input gives -1. For example, " 7 " gives 7 and "abc"
		/// gives -1; for a volume, AudioSettings.CorrectData later clamps that -1 to 0.
		/// </summary>
		private static int ParseInt(string value)
		{
			value = value.Trim();
			if (value == String.Empty) {
				return 0;
			}
			int res = -1;
			try {
				res = Convert.ToInt32(value);
			}
			catch (Exception) {
				res = -1;
			}
			return res;
		}
		
		/// <summary>
		/// Only "1" counts as true, so "true" or "yes" read as false. This matches the 1/0 that
		/// ToString writes.
		/// </summary>
		private static bool ParseBool(string value)
		{
			value = value.Trim();
			if (value == "1") {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Invariant culture makes "0.95" parse the same on any system locale. Blank input gives 0
		/// and bad input gives -1, so a titleSafe of -1 is later clamped to 0.9.
		/// </summary>
		private static float ParseFloat(string value)
		{
			value = value.Trim();
			if (value == String.Empty) {
				return 0.0f;
			}
			float res = -1.0f;
			try {
				res = float.Parse(value, CultureInfo.InvariantCulture);
			}
			catch (Exception) {
				res = -1.0f;
			}
			return res;
		}
		#endregion



		/// <summary>
		/// When parsing numerically, the int from ParseInt is returned. Otherwise the enum member
		/// is looked up by its exact, case-sensitive name and its constant value is returned. An
		/// unknown name makes GetField return null, and the exception that follows is caught and
		/// logged by GetValFromLine.
		/// </summary>
		public static object ParseEnum(FieldInfo field, string str, bool parseNumerically)
		{
			if (parseNumerically)
				return ParseInt(str);

			return field.FieldType.GetField(str).GetRawConstantValue();
		}

		/// <summary>
		/// Only lines that split into exactly two parts on '=' are used, so blank lines and lines
		/// such as "a=b=c" are skipped. Unknown field names and field types other than int, float,
		/// bool or enum are ignored. Any exception while setting a value leaves the field unchanged
		/// and logs a warning.
		/// </summary>
		public void GetValFromLine(string line)
		{
			string[] words = line.Split(new char[] {'='});
			if (words.Length == 2) {
				string fieldName = words[0].Trim();
				if (Array.IndexOf(omitFields, fieldName) == -1) {
					try {
						FieldInfo field = this.GetType().GetField(fieldName);
						if (field != null) {
							if (field.FieldType == typeof(int)) {
								field.SetValue(this, ParseInt(words[1].Trim()));
							}
							else if (field.FieldType == typeof(float)) {
								field.SetValue(this, ParseFloat(words[1].Trim()));
							}
							else if (field.FieldType == typeof(bool)) {
								field.SetValue(this, ParseBool(words[1].Trim()));
							}
							else if (field.FieldType.IsEnum) {
								field.SetValue(this, ParseEnum(field, words[1].Trim(), m_parseEnumsNumerically));
							}
						}
					} catch (Exception) {
						Debug.LogWarningFormat("Invalid value {0} for field {1}", words[1].Trim(), fieldName);
					}
				}
			}
		}
		
		/// <summary>
		/// Produces the header followed by one line per public field. Bools are written as 1 or 0.
		/// Enums are written as their number or their name, depending on m_parseEnumsNumerically,
		/// so the text can be read back by GetValFromLine.
		/// </summary>
		public override string ToString()
		{
			string settingsString = string.Empty;
			settingsString += "[" + this.categoryName + "]\n";
			FieldInfo[] myFields = GetType().GetFields();
			foreach (FieldInfo field in myFields) {
				if (Array.IndexOf(omitFields, field.Name) == -1) {
					if (field.FieldType == typeof(bool)) {
						settingsString += field.Name + "=" + ((bool)field.GetValue(this) ? "1" : "0") + "\n";
					}
					else if (field.FieldType.IsEnum && m_parseEnumsNumerically) {
						settingsString += field.Name + "=" + (int)field.GetValue(this) + "\n";
					}
					else if (field.FieldType.IsEnum) {
						settingsString += field.Name + "=" + field.GetValue(this).ToString() + "\n";
					}
					else {
						settingsString += field.Name + "=" + field.GetValue(this).ToString() + "\n";
					}
				}
			}
			return settingsString;
		}

		/// <summary>
		/// One flag controls the enum format for both writing and reading. LanguageSettings turns
		/// it off, so its enums are stored by name.
		/// </summary>
		protected bool m_parseEnumsNumerically = true;
	};
	#endregion

	#region Video settings
	public class VideoSettings : SettingsBase {
		private const int Const_FHD_Resolution = 1920 * 1080;

		public int screenIndex;
		public int screenWidth;
		public int screenHeight;
		public bool fullscreen;
		public bool vsyncEnabled;
		public float titleSafe = 1.0f;
		
		public VideoSettings() : base()
		{
			// The initial screen index is read from PlayerPrefs, defaulting to 0.
			screenIndex = PlayerPrefs.GetInt("UnitySelectMonitor", 0);
			// Find the resolution closest to FHD
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			// Picks the supported resolution whose pixel area is nearest to 1920×1080, which is
			// 2,073,600 pixels. Suppose the current size is 1280×720, an area of 921,600 that is
			// 1,152,000 away. A 1920×1200 mode, with an area of 2,304,000 that is 230,400 away,
			// replaces it. Because the comparison is strict, the current size or the earlier of
			// two equally close modes is kept.
			int clothestResolutionArea = Screen.width * Screen.height;
			for (int i = 0; i < Screen.resolutions.Length; ++i) {
				Resolution resol = Screen.resolutions[i];
				if (Mathf.Abs(resol.width * resol.height - Const_FHD_Resolution) < Mathf.Abs(clothestResolutionArea - Const_FHD_Resolution)) {
					clothestResolutionArea = resol.width * resol.height;
					screenWidth = resol.width;
					screenHeight = resol.height;
				}
			}
			fullscreen = true;
			vsyncEnabled = true;
			titleSafe = Singleton<GlobalVars>.Instance.titleSafeScale;
		}

		public override string categoryName {
			get { return "VIDEO"; }
		}

		public override void CorrectData()
		{
			// titleSafe arrives from GlobalVars or from parsed text, and is kept between 0.9 and
			// 1.0.
			titleSafe = Mathf.Clamp(titleSafe, 0.9f, 1.0f); // Clamp title safe to allowed range
		}
		
		public static VideoSettings GetCurrentSettings()
		{
			return BCPlayerSettings.Instance.Video;
		}

		public static void SaveVideoSettings(VideoSettings settings, Action onSaveCompleted)
		{
			BCPlayerSettings.Instance.SaveSettings(settings, onSaveCompleted);
		}

		public static void SwitchToSettings(VideoSettings settings)
		{
			BattleChasersApplication.Instance.SwitchToVideoSettings(settings);
		}
	};
	#endregion

	#region Graphics settings
	public class GraphicsSettings : SettingsBase {
		public enum GraphicsQuality
		{
			LowQuality = 0,
			MediumQuality,
			HighestQuality
		}
        public enum PostFXQuality : int
		{
			Off = 0,
			LowQuality,
			MediumQuality,
			HighestQuality
		}

		public GraphicsQuality quality;
		public PostFXQuality postEffectsQuality;
	
		public GraphicsSettings() : base()
		{
			// Unity's current quality level name has its spaces removed and is mapped to the enum,
			// so "Medium Quality" maps to MediumQuality.
			quality = GetQualityLevelFromString(QualitySettings.names[QualitySettings.GetQualityLevel()]);
			// Post effects default to one step above quality: LowQuality (0) becomes
			// PostFXQuality.LowQuality (1), and HighestQuality (2) becomes 3. Off is never the
			// default.
			postEffectsQuality = (PostFXQuality)quality + 1;
		}
		
		/// <summary>
		/// Any name other than the three known ones maps to HighestQuality.
		/// </summary>
		public static GraphicsQuality GetQualityLevelFromString(string name)
		{
			string levelName = name.Replace(" ", string.Empty);
			switch (levelName) {
			case "LowQuality": return GraphicsQuality.LowQuality;
			case "MediumQuality": return GraphicsQuality.MediumQuality;
			case "HighestQuality": return GraphicsQuality.HighestQuality;
			}
	
			return GraphicsQuality.HighestQuality;
		}

		public override string categoryName {
			get { return "GRAPHICS"; }
		}

		public override void CorrectData()
		{
			// The bounds are the first and last values of each enum, so out-of-range numbers read
			// from text are pulled back to a valid member.
			postEffectsQuality = (PostFXQuality)Mathf.Clamp((int)postEffectsQuality, 0, 3);
			quality = (GraphicsQuality)Mathf.Clamp((int)quality, 0, 2);
		}
		
		public static GraphicsSettings GetCurrentSettings()
		{
			return BCPlayerSettings.Instance.Graphics;
		}
		
		public static void SaveGraphicsSettings(GraphicsSettings settings, Action onSaveCompleted)
		{
			BCPlayerSettings.Instance.SaveSettings(settings, onSaveCompleted);
		}
		
		public static void SwitchToSettings(GraphicsSettings settings)
		{
			BattleChasersApplication.Instance.SwitchToGraphicsSettings(settings);
		}
	};
	#endregion

	#region Game settings
	public class GameSettings : SettingsBase {
		public bool tutorialsEnabled;
		public bool hudEnabled;
		public bool subtitlesEnabled;
		public GameSettings() : base() {
			tutorialsEnabled = true;
			hudEnabled = true;
			subtitlesEnabled = true;
		}

		public override string categoryName {
			get { return "GAME"; }
		}

		public override void CorrectData()
		{}
		
		public static GameSettings GetCurrentSettings()
		{
			return BCPlayerSettings.Instance.Game;
		}
		
		public static void SaveSettings(GameSettings settings, Action onSaveCompleted)
		{
			BCPlayerSettings.Instance.SaveSettings(settings, onSaveCompleted);
		}
		
		public static void SwitchToSettings(GameSettings settings)
		{
			BattleChasersApplication.Instance.SwitchToGameSettings(settings);
		}
	};
	#endregion

	#region Audio settings
	public class AudioSettings : SettingsBase {

		public int musicVolume;
		public int sfxVolume;
		public int masterVolume;
		public int voiceVolume;
		/// <summary>
		/// Volumes use a 0–10 scale, which CorrectData enforces; each defaults to the maximum.
		/// </summary>
		public AudioSettings() : base() {
			masterVolume = 10;
			sfxVolume = 10;
			musicVolume = 10;
			voiceVolume = 10;
		}

		public override string categoryName {
			get { return "AUDIO"; }
		}

		public override void CorrectData()
		{
			masterVolume = Mathf.Clamp(masterVolume, 0, 10);
			sfxVolume = Mathf.Clamp(sfxVolume, 0, 10);
			musicVolume = Mathf.Clamp(musicVolume, 0, 10);
			voiceVolume = Mathf.Clamp(voiceVolume, 0, 10);
		}
		
		public static AudioSettings GetCurrentSettings()
		{
			return BCPlayerSettings.Instance.Audio;
		}
		
		public static void SaveSettings(AudioSettings settings, Action onSaveCompleted)
		{
			BCPlayerSettings.Instance.SaveSettings(settings, onSaveCompleted);
		}
		
		public static void SwitchToSettings(AudioSettings settings)
		{
			BattleChasersApplication.Instance.SwitchToAudioSettings(settings);
		}
	};
	#endregion

	#region Language settings

	public class LanguageSettings : SettingsBase {

		public LanguageSettings() : base() {
			// Turning this off stores both language enums by name instead of by number.
			m_parseEnumsNumerically = false;

			language = Localization.Instance.GetLanguage();
			audioLanguage = Localization.Instance.GetAudioLanguage();
		}

		public Localization.Language language;
		public Localization.AudioLanguage audioLanguage;

		public override string categoryName {
			get { return "LANGUAGE"; }
		}

		public override void CorrectData()
		{
			// The Debug language is never kept and is replaced by English.
			if (language == Localization.Language.Debug) {
				language = Localization.Language.English;
			}
		}

		public static LanguageSettings GetCurrentSettings()
		{
			return BCPlayerSettings.Instance.Language;
		}
		
		public static void SaveSettings(LanguageSettings settings, Action onSaveCompleted)
		{
			BCPlayerSettings.Instance.SaveSettings(settings, onSaveCompleted);
		}
		
		public static void SwitchToSettings(LanguageSettings settings)
		{
			BattleChasersApplication.Instance.SwitchToLanguageSettings(settings);
		}
	};
	#endregion

	#region Singleton settings class

	public class BCPlayerSettings : Singleton<BCPlayerSettings>
	{
		/// <summary>
		/// This stays false while LoadSettings is waiting for data. It becomes true once data has
		/// been applied or a save has been made.
		/// </summary>
		public bool settingsLoaded { get; private set; }
		
		public bool settingsCorrupted { get; set; }
		
		public bool needInitializeSettings { get; set; }
		
		public VideoSettings Video { get; private set; }

		public GraphicsSettings Graphics { get; private set; }

		public GameSettings Game { get; private set; }

		public AudioSettings Audio { get; private set; }

		public LanguageSettings Language { get; private set; }

		private SettingsBase[] settingsArray;

		/// <summary>
		/// Defaults are built here so that every category property is usable before LoadSettings
		/// runs.
		/// </summary>
		public BCPlayerSettings()
		{
			settingsLoaded = false;
			settingsCorrupted = false;
			needInitializeSettings = false;
			Video = new VideoSettings();
			Graphics = new GraphicsSettings();
			Game = new GameSettings();
			Audio = new AudioSettings();
			Language = new LanguageSettings();
			settingsArray = new SettingsBase[]{Video, Graphics, Game, Audio, Language};
		}

		// Load settings file
		public void LoadSettings()
		{
			// If the platform request throws, the exception is logged and the callback is run with
			// an empty string, so the result matches a missing file.
			settingsLoaded = false;

			try {
				SybeNix.MutliplatformLib.PlatformManager.Instance.GetSettingsData(OnSettingsDataLoaded);
			} catch (System.Exception e) {
				Debug.LogWarning(e.Message + e.InnerException + e.StackTrace);
				OnSettingsDataLoaded(string.Empty);
			}
		}
		
		/// <summary>
		/// Fresh defaults are rebuilt first, so keys that are missing from the text keep their
		/// defaults rather than earlier values. A null string means storage could not be read, and
		/// the settings are marked corrupted. A blank string outside editor hack mode means a first
		/// run. Any other text is parsed line by line.
		/// </summary>
		void OnSettingsDataLoaded( string str ) {
			Video = new VideoSettings();
			Graphics = new GraphicsSettings();
			Game = new GameSettings();
			Audio = new AudioSettings();
			Language = new LanguageSettings();
			settingsArray = new SettingsBase[]{Video, Graphics, Game, Audio, Language};

			if (str == null) {
				// No access to stored settings data.
				BattleChasersApplication.firstTimeIn = false; // Since settings exist default
				// Needed since we can't read our settings file
				settingsCorrupted = true;
				needInitializeSettings = !Singleton<GlobalVars>.Instance.isShowingDemoButtons;
			} else if (str.Blank() && !BattleChasersApplication.editorPlayHackMode) {
				// setting file doesn't exist, so this must be the first time we're running
				BattleChasersApplication.firstTimeIn = true;
				settingsCorrupted = false;
				needInitializeSettings = !Singleton<GlobalVars>.Instance.isShowingDemoButtons;
			}
			else {				
				// set up the categories, and the keys and values in those categories
				BattleChasersApplication.firstTimeIn = false; // Since settings exist default
				settingsCorrupted = false;
				SettingsBase currentSettings = null;
				// Any line containing '[' starts a category; its first and last characters are
				// dropped, so "[VIDEO]" gives "VIDEO". The category being left is corrected before
				// the switch. Lines seen before the first known header are ignored.
				string[] lines = str.Split('\n');
				foreach(var line in lines)
				{
					// start new category
					if (line.IndexOf('[') != -1)
					{
						var category = line.Substring(1, line.Length - 2);
						foreach(var settings in settingsArray) {
							if (settings.categoryName == category) {
								if (currentSettings != null) {
									currentSettings.CorrectData();
								}
								currentSettings = settings;
								break;
							}
						}
					}
					else if(currentSettings != null)
						currentSettings.GetValFromLine(line);
				}
				
				// The category read last is corrected here, because no later header triggers its
				// CorrectData.
				if (currentSettings != null) {
					// Don't forget to correct last settings element
					currentSettings.CorrectData();
				}
			}

			// The loaded video, graphics, game and audio settings are applied before the flag is
			// raised.
			BattleChasersApplication.Instance.SwitchToVideoSettings(Video);
			BattleChasersApplication.Instance.SwitchToGraphicsSettings(Graphics);
			BattleChasersApplication.Instance.SwitchToGameSettings(Game);
			BattleChasersApplication.Instance.SwitchToAudioSettings(Audio);
			settingsLoaded = true;
		}
	
		// Return settings as string for saving to file
		public override string ToString()
		{
			// Categories are written in the order Video, Graphics, Game, Audio, Language, each
			// followed by a blank line.
			string settingsString = string.Empty;
			foreach (var settings in settingsArray) {
				settingsString += settings.ToString();
				settingsString += "\n";
			}
			return settingsString;
		}

		/// <summary>
		/// The incoming object is corrected and then copied into the held instance with the same
		/// runtime type, so the exposed properties keep their identity. The whole text for all
		/// categories is then handed to the platform manager together with onSaveCompleted.
		/// </summary>
		public void SaveSettings(SettingsBase settings, Action onSaveCompleted)
		{
			settings.CorrectData();
			Type settingsType = settings.GetType();
			foreach (var settingsElement in settingsArray) {
				if (settingsElement.GetType() == settingsType) {
					settingsElement.Clone(settings);
				}
			}
			settingsLoaded = true;
			SybeNix.MutliplatformLib.PlatformManager.Instance.SaveSettingsData(ToString(), onSaveCompleted);
		}
	};	
	#endregion
}

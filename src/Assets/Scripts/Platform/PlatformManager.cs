using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using BC;

namespace SybeNix.MutliplatformLib
{
	// The game's platform layer, PC version. Everything the game keeps between runs lives in files under
	// Application.persistentDataPath:
	//   saves/<slot>.sav          the save slots (ProperSaveFileNames), optionally obfuscated
	//   saves/backup/<slot>.sav   the previous contents of each slot, kept when the slot is overwritten
	//   settings.ini              the player's settings (BCPlayerSettings)
	//   controlmaps.txt           the player's keyboard bindings (Rewired map XML, one map a line)
	//   achievements.txt          the ids of the unlocked achievements, one a line
	// Achievements are also passed on to Steam when the Steam layer is running.
	// Writes finish before the call returns; the callback is then invoked.
	public class PlatformManager
	{
		private enum SessionState
		{
			None,
			Active,
			Paused
		}

		private const string SAVEGAME_FOLDER = "saves";
		private const string BACKUP_FOLDER = "backup";
		private const string SETTINGS_FILE = "settings.ini";
		private const string CONTROLMAP_FILE = "controlmaps.txt";
		private const string ACHIEVEMENTS_FILE = "achievements.txt";
		private const string SAVE_EXTENSION = ".sav";
		private const string TEMP_EXTENSION = ".tmp";

		// Ways to load a slot, tried in this order: the slot itself, then the copy it replaced.
		private const string SAVE_INFO_MAIN = "main";
		private const string SAVE_INFO_BACKUP = "backup";

		// Obfuscated save files start with this marker; the rest is XORed with the key below.
		private static readonly byte[] s_encryptedHeader = Encoding.ASCII.GetBytes("BCSE");
		private static readonly byte[] s_encryptionKey = Encoding.ASCII.GetBytes("SybeNix.MutliplatformLib/BattleChasers/Nightwar");

		private static readonly string[] s_properSaveFileNames = new string[] { "SaveGame0.sav", "SaveGame1.sav", "SaveGame2.sav" };

		private static PlatformManager s_instance = null;

		private HashSet<string> m_unlockedAchievements = new HashSet<string>();
		private bool m_achievementsDirty = false;

		private SessionState m_sessionState = SessionState.None;
		private float m_sessionTime = 0.0f;

		public static PlatformManager Instance
		{
			get { return s_instance; }
		}

		// The file names of the save slots, one per slot.
		public static string[] ProperSaveFileNames
		{
			get { return s_properSaveFileNames; }
		}

		public static void Initialize()
		{
			if (s_instance != null)
				return;

			s_instance = new PlatformManager();
			s_instance.LoadAchievements();
			Debug.Log("PlatformManager: initialized, data folder " + Application.persistentDataPath);
		}

		public static string CombinePath(string folder, string fileName)
		{
			return Path.Combine(folder, fileName);
		}

		#region Save games

		// The folder that holds the save slots; created if missing.
		public string GetSavegameFolder()
		{
			string folder = CombinePath(Application.persistentDataPath, SAVEGAME_FOLDER);
			Directory.CreateDirectory(folder);
			return folder;
		}

		// The ways a slot can be loaded (see LoadGame's backupInfo), in the order to try them.
		public string[] GetSaveLoadInfo()
		{
			return new string[] { SAVE_INFO_MAIN, SAVE_INFO_BACKUP };
		}

		// The names of the save files present in the save folder.
		public string[] GetSaveFileNames()
		{
			string[] files = Directory.GetFiles(GetSavegameFolder(), "*" + SAVE_EXTENSION);
			return files.Select(f => Path.GetFileName(f)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
		}

		// Reads a save slot (backupInfo "backup": the copy it replaced). An obfuscated file is decoded;
		// a plain file is only accepted when 'unencrypted' allows it. Throws if the file can't be had.
		public byte[] LoadGame(string name, string backupInfo, bool unencrypted)
		{
			string path = (backupInfo == SAVE_INFO_BACKUP) ? GetBackupPath(name) : CombinePath(GetSavegameFolder(), name);
			return LoadGameAtPath(path, unencrypted);
		}

		// Reads a save file from anywhere (e.g. a save shipped in StreamingAssets).
		public byte[] LoadGameAtPath(string path, bool unencrypted)
		{
			byte[] raw = File.ReadAllBytes(path);
			if (IsEncrypted(raw))
			{
				byte[] data = new byte[raw.Length - s_encryptedHeader.Length];
				Obfuscate(raw, s_encryptedHeader.Length, data, 0, data.Length);
				return data;
			}
			if (!unencrypted)
			{
				throw new InvalidDataException(string.Format("Save file {0} is not encrypted and unencrypted saves are not allowed", path));
			}
			return raw;
		}

		// Writes a save slot; the slot's former contents become its backup. On failure the game is told
		// through the "saveFailed" event and the callback is not invoked.
		public void SaveGame(string name, byte[] data, Action onSaveCompleted, bool encrypt)
		{
			try
			{
				string path = CombinePath(GetSavegameFolder(), name);
				byte[] bytes = data;
				if (encrypt)
				{
					bytes = new byte[s_encryptedHeader.Length + data.Length];
					Array.Copy(s_encryptedHeader, bytes, s_encryptedHeader.Length);
					Obfuscate(data, 0, bytes, s_encryptedHeader.Length, data.Length);
				}

				string tempPath = path + TEMP_EXTENSION;
				File.WriteAllBytes(tempPath, bytes);
				if (File.Exists(path))
				{
					File.Copy(path, GetBackupPath(name), true);
				}
				File.Move(tempPath, path, true);
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("PlatformManager: saving {0} failed: {1}", name, e.Message);
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("saveFailed");
				return;
			}

			if (onSaveCompleted != null)
				onSaveCompleted();
		}

		// Deletes a save slot and its backup.
		public void DeleteGame(string name, Action onSaveDeleted)
		{
			try
			{
				string path = CombinePath(GetSavegameFolder(), name);
				if (File.Exists(path))
					File.Delete(path);

				string backupPath = GetBackupPath(name);
				if (File.Exists(backupPath))
					File.Delete(backupPath);
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("PlatformManager: deleting {0} failed: {1}", name, e.Message);
			}

			if (onSaveDeleted != null)
				onSaveDeleted();
		}

		private string GetBackupPath(string name)
		{
			string folder = CombinePath(GetSavegameFolder(), BACKUP_FOLDER);
			Directory.CreateDirectory(folder);
			return CombinePath(folder, Path.GetFileName(name));
		}

		private static bool IsEncrypted(byte[] raw)
		{
			if (raw.Length < s_encryptedHeader.Length)
				return false;

			for (int i = 0; i < s_encryptedHeader.Length; i++)
			{
				if (raw[i] != s_encryptedHeader[i])
					return false;
			}
			return true;
		}

		// XORs 'count' bytes with the key and a position-dependent byte; doing it twice gives the original back.
		private static void Obfuscate(byte[] source, int sourceStart, byte[] dest, int destStart, int count)
		{
			for (int pos = 0; pos < count; pos++)
			{
				dest[destStart + pos] = (byte)(source[sourceStart + pos] ^ s_encryptionKey[pos % s_encryptionKey.Length] ^ (byte)(pos * 151 + 17));
			}
		}

		#endregion

		#region Settings

		// Hands the settings file's text to the callback: string.Empty when there is no file yet
		// (first run), null when the file exists but can't be read.
		public void GetSettingsData(Action<string> onSettingsLoaded)
		{
			string data;
			string path = CombinePath(Application.persistentDataPath, SETTINGS_FILE);
			try
			{
				data = File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : string.Empty;
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("PlatformManager: reading settings failed: {0}", e.Message);
				data = null;
			}

			if (onSettingsLoaded != null)
				onSettingsLoaded(data);
		}

		public void SaveSettingsData(string data, Action onSaveCompleted)
		{
			WriteTextFile(SETTINGS_FILE, data);
			if (onSaveCompleted != null)
				onSaveCompleted();
		}

		public void DeleteSettings()
		{
			string path = CombinePath(Application.persistentDataPath, SETTINGS_FILE);
			try
			{
				if (File.Exists(path))
					File.Delete(path);
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("PlatformManager: deleting settings failed: {0}", e.Message);
			}
		}

		public void SaveControlMapData(string data, Action onSaveCompleted)
		{
			WriteTextFile(CONTROLMAP_FILE, data);
			if (onSaveCompleted != null)
				onSaveCompleted();
		}

		private bool WriteTextFile(string fileName, string data)
		{
			string path = CombinePath(Application.persistentDataPath, fileName);
			try
			{
				string tempPath = path + TEMP_EXTENSION;
				File.WriteAllText(tempPath, data ?? string.Empty, new UTF8Encoding(false));
				File.Move(tempPath, path, true);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("PlatformManager: writing {0} failed: {1}", fileName, e.Message);
				return false;
			}
		}

		#endregion

		#region Achievements

		public void UnlockAchievement(AchievementRecord record)
		{
			if (record == null)
				return;

			if (m_unlockedAchievements.Add(record.id))
			{
				m_achievementsDirty = true;
				Debug.Log("PlatformManager: achievement unlocked: " + record.id);
			}

			if (SteamStatsAndAchievements.Exists && !string.IsNullOrEmpty(record.steamAchievementID))
				SteamStatsAndAchievements.Instance.UnlockAchievement(record.steamAchievementID);
		}

		public void ClearAchievement(AchievementRecord record)
		{
			if (record == null)
				return;

			if (m_unlockedAchievements.Remove(record.id))
			{
				m_achievementsDirty = true;
				Debug.Log("PlatformManager: achievement cleared: " + record.id);
			}

			if (SteamStatsAndAchievements.Exists && !string.IsNullOrEmpty(record.steamAchievementID))
				SteamStatsAndAchievements.Instance.ClearAchievement(record.steamAchievementID);
		}

		public void ClearAllStatsAndAchievements()
		{
			m_unlockedAchievements.Clear();
			m_achievementsDirty = true;
			SaveAchievements();

			if (SteamStatsAndAchievements.Exists)
				SteamStatsAndAchievements.Instance.ClearAllStatsAndAchievements();
		}

		private void LoadAchievements()
		{
			m_unlockedAchievements.Clear();
			string path = CombinePath(Application.persistentDataPath, ACHIEVEMENTS_FILE);
			try
			{
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
					{
						string id = line.Trim();
						if (id.Length > 0)
							m_unlockedAchievements.Add(id);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("PlatformManager: reading achievements failed: {0}", e.Message);
			}
			m_achievementsDirty = false;
		}

		private void SaveAchievements()
		{
			if (!m_achievementsDirty)
				return;

			List<string> ids = m_unlockedAchievements.ToList();
			ids.Sort(StringComparer.Ordinal);
			if (WriteTextFile(ACHIEVEMENTS_FILE, string.Join("\n", ids.ToArray())))
				m_achievementsDirty = false;
		}

		#endregion

		#region Player session

		// A play session runs from entering a save game until returning to the main menu; the pause menu
		// pauses it.
		public void PlayerSessionStart()
		{
			if (m_sessionState != SessionState.None)
				PlayerSessionEnd();

			m_sessionState = SessionState.Active;
			m_sessionTime = 0.0f;
			Debug.Log("PlatformManager: player session started");
		}

		public void PlayerSessionEnd()
		{
			if (m_sessionState == SessionState.None)
				return;

			m_sessionState = SessionState.None;
			Debug.LogFormat("PlatformManager: player session ended after {0:0} seconds of play", m_sessionTime);
		}

		public void PlayerSessionPause()
		{
			if (m_sessionState == SessionState.Active)
				m_sessionState = SessionState.Paused;
		}

		public void PlayerSessionResume()
		{
			if (m_sessionState == SessionState.Paused)
				m_sessionState = SessionState.Active;
		}

		#endregion

		// Called once a frame: counts the session's play time and writes changed achievements.
		public void OnUpdate()
		{
			if (m_sessionState == SessionState.Active)
				m_sessionTime += Time.unscaledDeltaTime;

			SaveAchievements();
		}

		// Called when the application shuts down: writes what is pending, ends the session and releases
		// the instance (Initialize makes a new one).
		public void Cleanup()
		{
			SaveAchievements();
			PlayerSessionEnd();
			if (s_instance == this)
				s_instance = null;
		}
	}
}

/*
 * Each test boots the engine with a temporary folder for its files, writes a slot's metadata into
 * a memory buffer, saves those bytes through SaveFileRef.SaveGame and reads them back through
 * LoadGame and LoadMetaData. WithSaveSettings sets the shared GlobalVars flags for encryption and
 * for loading unencrypted saves for one test only, then puts them back. The tests cover an
 * encrypted round trip, the backup kept on overwrite, the refusal of plain files, and a save that
 * fails.
 */
using System;
using System.IO;
using System.Text;
using BC;
using SybeNix.MutliplatformLib;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// A save slot as GameState writes it: SaveFileWriter into a buffer, SaveFileRef.SaveGame through PlatformManager, and back.
[Collection("engine")]
public class SaveGameTests
{
	static string NewPersistentFolder()
	{
		string folder = Directory.CreateTempSubdirectory("bc-persistent").FullName;
		EngineLoop.Reset();
		EngineLoop.Init(folder, folder);
		// Initialised after the engine, so its saves land in the saves subfolder of this folder,
		// where the tests look for them.
		PlatformManager.Initialize();
		return folder;
	}

	static byte[] Write(SaveFileRef slot)
	{
		MemoryStream stream = new MemoryStream();
		SaveFileWriter writer = new SaveFileWriter(stream);
		slot.SaveMetaData(writer);
		// Closed first so that anything the writer holds reaches the stream; MemoryStream.ToArray
		// still works once the stream is closed.
		writer.Close();
		return stream.ToArray();
	}

	static SaveFileRef Read(string slotName, string saveInfo)
	{
		SaveFileRef slot = new SaveFileRef(slotName);
		// saveInfo picks the copy to read: "main" or "backup".
		slot.LoadMetaData(new SaveFileReader(new MemoryStream(slot.LoadGame(saveInfo))));
		return slot;
	}

	static void WithSaveSettings(bool encrypt, bool loadUnencrypted, Action test)
	{
		GlobalVars vars = GlobalVars.Instance;
		bool wasEncrypt = vars.encryptSaves, wasUnencrypted = vars.debugLoadUnencryptedSaves;
		vars.encryptSaves = encrypt;
		vars.debugLoadUnencryptedSaves = loadUnencrypted;
		// The finally puts the flags back even when an assertion in the test throws.
		try { test(); }
		finally { vars.encryptSaves = wasEncrypt; vars.debugLoadUnencryptedSaves = wasUnencrypted; }
	}

	[Fact]
	public void EncryptedSlotReadsBackEqual() => WithSaveSettings(true, false, () =>
	{
		string folder = NewPersistentFolder();
		SaveFileRef slot = new SaveFileRef(PlatformManager.ProperSaveFileNames[1])
		{
			timePlayed = 3725, mapRegionId = "region-02", heroes = "gully,calibretto", levels = "5,4", inParty = "1,0",
			lastPlayed = 133_000_000_000_000_000L, storyCompleted = true, newGamePlus = true
		};
		byte[] bytes = Write(slot);
		bool completed = false;
		// The completion callback has already run by the time SaveGame returns.
		slot.SaveGame(bytes, () => completed = true);

		Assert.True(completed);
		Assert.Equal(new[] { "SaveGame1.sav" }, PlatformManager.Instance.GetSaveFileNames());
		// Latin1 turns every byte into one character, so a hero name stored as plain text would
		// show up here.
		Assert.DoesNotContain("calibretto", Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(folder, "saves", "SaveGame1.sav"))));
		SaveFileRef back = Read(slot.saveName, "main");
		Assert.Equal("gully,calibretto", back.heroes);
		// Writing the read slot again gives the same bytes, so every field came back intact.
		Assert.Equal(bytes, Write(back));
	});

	[Fact]
	public void OverwriteKeepsBackupAndBadSavesAreRefused() => WithSaveSettings(false, false, () =>
	{
		string folder = NewPersistentFolder();
		SaveFileRef slot = new SaveFileRef(PlatformManager.ProperSaveFileNames[0]) { timePlayed = 100 };
		slot.SaveGame(Write(slot), null);
		slot.timePlayed = 200;
		slot.SaveGame(Write(slot), null);

		// a plain file is refused unless unencrypted saves are allowed; the slot's former contents are its backup
		Assert.Throws<InvalidDataException>(() => Read(slot.saveName, "main"));
		GlobalVars.Instance.debugLoadUnencryptedSaves = true;
		Assert.Equal(200, Read(slot.saveName, "main").timePlayed);
		Assert.Equal(100, Read(slot.saveName, "backup").timePlayed);

		// a save that can't be written reports "saveFailed" and does not complete
		Directory.Delete(Path.Combine(folder, "saves"), true);
		// A plain file named saves sits where the folder should be, so the write cannot succeed.
		File.WriteAllText(Path.Combine(folder, "saves"), "not a folder");
		int failures = 0;
		bool completed = false;
		UnityAction<GenericContainer> onFailed = _ => failures++;
		SimpleEventSystem.Instance.RegisterEventListener("saveFailed", onFailed);
		try { slot.SaveGame(Write(slot), () => completed = true); }
		finally { SimpleEventSystem.Instance.DeregisterEventListener("saveFailed", onFailed); }
		Assert.Equal(1, failures);
		Assert.False(completed);
	});
}

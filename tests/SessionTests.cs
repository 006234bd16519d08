using System.IO;
using System.Linq;
using System.Reflection;
using BC;
using SybeNix.MutliplatformLib;
using UnityEngine;
using Xunit;

// The game session behind the main menu's buttons, called as MainMenu calls them, after the player's boot on the
// shipped data: Config/FullGameConfig, Config/Loadouts/NewGameLoadout (100 gold, Gully's gauntlets and plate, 3
// flask-heal, test-rod) and NewGamePlusLoadout (500 gold, the same gear, 3 flask-heal, a flask-res).
[Collection("engine")]
public class SessionTests
{
	/// <summary>
	/// Application.dataPath of the first boot, reused when no reboot is needed.
	/// </summary>
	static string dataFolder;

	// the player boots once a process (as the Unity player does), and again when a test has since reset the engine or
	// cleared a record table, as in a fresh process (no bundle, record table or game singleton left from before); each
	// test then gets its own persistent folder
	public static string Boot()
	{
		string folder = Directory.CreateTempSubdirectory("bc-session").FullName;
		// Reboots when there is no application yet, or when any record table is no longer loaded,
		// for example after a table has been cleared.
		if (BattleChasersApplication.Instance == null || RecordTypes().Any(t => !(bool)t.BaseType.GetProperty("isLoaded").GetValue(null)))
		{
			EngineLoop.Reset();
			AssetBundles.AssetBundleManager.StandInReset();
			// Nulls the private static mInstance of every Singleton<> so the boot builds new ones.
			foreach (System.Type t in typeof(GameState).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && t.BaseType != null
				&& t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>)))
				t.BaseType.GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			foreach (System.Type t in RecordTypes())
			{
				// Dropping resourceRef makes each table request its data again on the boot.
				t.BaseType.GetField("resourceRef", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				t.BaseType.GetMethod("ClearCache").Invoke(null, null);
			}
			EngineLoop.Init(".", folder);
			Player.Start(Player.DefaultScene);
			Player.RunFrames(Player.SettleFrames);
			dataFolder = Application.dataPath;
		}
		// Runs on every call, reboot or not, so each test's saves and settings.ini go to its own
		// folder.
		EngineLoop.Init(dataFolder, folder);
		return folder;
	}

	/// <summary>
	/// Concrete types deriving directly from BaseRecord&lt;&gt;; abstract ones have no table.
	/// </summary>
	static System.Collections.Generic.IEnumerable<System.Type> RecordTypes() => typeof(GameState).Assembly.GetTypes().Where(t => !t.IsAbstract
		&& t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(BaseRecord<>));

	static void Run(params string[] lines)
	{
		foreach (string line in lines)
			Tilde.Console.instance.RunCommand(line);
	}

	/// <summary>
	/// Four lines. Heroes are "id:level:inParty:weapon:perks", e.g.
	/// "gully:1:True:weapon-gully-gauntlets:" with no perk. Then gold, items, rod and lure; then
	/// the flags sorted; then the objective, vendor tag and perk point.
	/// </summary>
	static string Describe(GameState game) => string.Join("\n",
		string.Join(" ", game.GetUnlockedHeroes().Select(h => h.record.id + ":" + h.level + ":" + h.isInParty + ":" + h.GetEquipped(ItemRecord.Type.Weapon)?.record.id +
			":" + string.Join("+", h.GetActivePerkInstances().Select(p => p.record.id)))),
		game.inventory.gold + " " + string.Join(" ", game.inventory.items.Select(i => i.record.id + "x" + i.quantity)) + " " + game.fishingGear.rod?.record.id + " " + game.fishingGear.lure?.record.id,
		string.Join(" ", game.flags.OrderBy(f => f).Select(f => f + "=" + game.GetFlag(f))),
		game.GetObjectiveState("obj-03-messenger") + " " + Singleton<VendorsManager>.Instance.IsVendorTagActive("metVendor") + " " + Singleton<PerkPointsManager>.Instance.IsPerkPointUnlocked("perkpoint_shrine"));

	// a slot's contents after its metadata
	static byte[] Body(string saveInfo)
	{
		MemoryStream stream = new MemoryStream(PlatformManager.Instance.LoadGame(PlatformManager.ProperSaveFileNames[0], saveInfo, true));
		new SaveFileRef(PlatformManager.ProperSaveFileNames[0]).LoadMetaData(new SaveFileReader(stream));
		// ToArray returns the whole buffer whatever the position, so the metadata LoadMetaData
		// read is skipped here.
		return stream.ToArray().Skip((int)stream.Position).ToArray();
	}

	[Fact]
	public void NewGameSaveSlotListLoadAndDelete()
	{
		string folder = Boot();
		GameState game = GameState.Instance;
		game.StartNewGame(0);

		Assert.Equal("dungeon-crypt", GlobalVars.Instance.newGameStartDungeon);
		Assert.Equal("gully:1:True:weapon-gully-gauntlets:", Describe(game).Split('\n')[0]);
		// StartsWith because the missing lure leaves a trailing space. The gauntlets and plate are
		// worn, not in the inventory.
		Assert.StartsWith("100 flask-healx3 test-rod", Describe(game).Split('\n')[1]);
		Assert.Equal(1, game.GetFlag("newGame"));
		// the dungeon codex's totals come from Config/BuildSettings/DungeonStats
		Assert.Equal((3, 4), (game.GetGameplayStat("totalMonsters", "dungeon-crypt"), game.GetGameplayStat("totalItems", "dungeon-crypt")));
		Assert.True(File.Exists(Path.Combine(folder, "saves", "SaveGame0.sav")));

		Run("add_hero knolan", "set_hero_level gully 5", "activate_perk gully gully_guardian", "equip_hero knolan weapon-knolan-staff",
			"add_item fish-eel 2", "equip_lure test-lure", "set_save_flag foo 3", "unlock_objective obj-03-messenger", "unlock_perk_point perkpoint_shrine");
		Singleton<VendorsManager>.Instance.AddVendorTag("metVendor");
		// 60 frames let the play clock count, checked below as 1 to 3 seconds.
		Player.RunFrames(60);
		Run("save");
		string played = Describe(game);

		// the main menu lists the slots (reloaded on its start), then continues from one
		SaveFileRef[] slots = game.GetSaveFileRefs(true);
		// Knolan stays at level 1, and both heroes are in the party.
		Assert.Equal(("gully,knolan", "5,1", "1,1"), (slots[0].heroes, slots[0].levels, slots[0].inParty));
		Assert.InRange(slots[0].timePlayed, 1, 3);
		// Slot 1 was never saved, so it is listed as null.
		Assert.Null(slots[1]);
		// Reset clears the session, so everything Describe shows must come from the load.
		game.Reset();
		Assert.True(game.LoadSaveAtIndex(0));
		Assert.Equal(played, Describe(game));
		// every part read back what it wrote: saving again writes what the slot held before (now its backup)
		Run("save");
		// The second save moved the first to the backup, so equal bodies mean the load lost
		// nothing.
		Assert.Equal(Body("backup"), Body("main"));

		bool deleted = false;
		game.DeleteSave(0, () => deleted = true);
		Assert.True(deleted);
		Assert.Null(game.GetSaveFileRefs(true)[0]);
	}

	[Fact]
	public void NewGamePlusKeepsProgressAndStripsTheRest()
	{
		Boot();
		GameState game = GameState.Instance;
		game.StartNewGame(1);
		Run("add_hero knolan", "set_hero_level knolan 5", "equip_hero knolan weapon-knolan-staff", "equip_lure test-lure", "set_save_flag foo 3",
			"set_save_flag |battleArenaRewardsLevel 2", "unlock_progression burst1", "inc_gameplay_stat monsterKilled boss 4", "unlock_objective obj-03-messenger");
		// The reload below must find story completion in slot 1.
		Run("complete_story");
		game.Reset();
		Assert.True(game.LoadSaveAtIndex(1));
		Assert.True(game.IsStoryCompleted());

		game.SetNewGamePlus();

		// kept: heroes and levels, gameplay stats, progression; stripped: gear, fishing gear, inventory, story flags, objectives
		Assert.Equal("gully:1:True:weapon-gully-gauntlets: knolan:5:True::", Describe(game).Split('\n')[0]);
		// The two trailing spaces are the missing rod and lure. The 500 gold and flasks come from
		// NewGamePlusLoadout.
		Assert.Equal("500 flask-healx3 flask-resx1  ", Describe(game).Split('\n')[1]);
		Assert.Equal((4, 1, 0, 0), (game.GetGameplayStat("monsterKilled", "boss"), game.GetFlag("ProgressionRecord:burst1"), game.GetFlag("foo"), game.GetFlag("|battleArenaRewardsLevel")));
		Assert.Equal(ObjectiveRecord.State.Locked, game.GetObjectiveState("obj-03-messenger"));
		Assert.True(Singleton<VendorsManager>.Instance.IsVendorTagActive("newGamePlus") && Singleton<VendorsManager>.Instance.IsVendorTagActive("unlockedKnolan"));
		Assert.True(CraftingManager.Instance.IsCraftingTagUnlocked("newGamePlus"));
		SaveFileRef slot = game.GetSaveFileRefs(true)[1];
		// The slot is rewritten as new game plus with storyCompleted cleared.
		Assert.Equal((true, false), (slot.newGamePlus, slot.storyCompleted));
	}

	[Fact]
	public void SettingsRoundTripThroughSettingsIni()
	{
		string folder = Boot();
		BCPlayerSettings settings = BCPlayerSettings.Instance;
		try
		{
			BC.AudioSettings audio = new BC.AudioSettings();
			audio.Clone(settings.Audio);
			audio.masterVolume = 4;
			// 12 is out of range and is written as 10.
			audio.musicVolume = 12;
			BC.AudioSettings.SaveSettings(audio, null);
			VideoSettings video = new VideoSettings();
			video.Clone(settings.Video);
			video.fullscreen = false;
			// 0.5 is out of range and is written as 0.9.
			video.titleSafe = 0.5f;
			VideoSettings.SaveVideoSettings(video, null);
			LanguageSettings language = new LanguageSettings();
			language.Clone(settings.Language);
			language.language = Localization.Language.German;
			LanguageSettings.SaveSettings(language, null);
			GameSettings gameSettings = new GameSettings();
			gameSettings.Clone(settings.Game);
			gameSettings.tutorialsEnabled = false;
			GameSettings.SaveSettings(gameSettings, null);

			// out of range values are corrected before they are written
			string ini = File.ReadAllText(Path.Combine(folder, "settings.ini"));
			Assert.Contains("[AUDIO]\nmusicVolume=10\nsfxVolume=10\nmasterVolume=4\n", ini);
			Assert.Contains("fullscreen=0\nvsyncEnabled=1\ntitleSafe=0.9\n", ini);
			Assert.Contains("[LANGUAGE]\nlanguage=German\n", ini);

			// the boot's load reads them back and hands them on
			settings.LoadSettings();
			Assert.Equal((4, 10, false, 0.9f), (settings.Audio.masterVolume, settings.Audio.musicVolume, settings.Video.fullscreen, settings.Video.titleSafe));
			Assert.Equal((Localization.Language.German, false), (settings.Language.language, settings.Game.tutorialsEnabled));
			// Volumes reach GlobalVars scaled by 10: master 4 gives "40", music 10 gives "100".
			Assert.Equal(("40", "100", false), (GlobalVars.Instance.Get("volumeMaster"), GlobalVars.Instance.Get("volumeMusic"), GlobalVars.Instance.enableTutorials));
		}
		finally
		{
			// Deletes and reloads so later tests in the collection start from the default
			// settings.
			File.Delete(Path.Combine(folder, "settings.ini"));
			settings.LoadSettings();
		}
	}

	[Fact]
	public void BrokenSlotLoadsFromItsBackupOrIsListedAsNotLoadable()
	{
		string folder = Boot();
		GameState game = GameState.Instance;
		game.StartNewGame(2);
		// The slot then holds 150 gold, and its backup holds the new game's 100.
		Run("give_gold 50", "save");
		string slotFile = Path.Combine(folder, "saves", "SaveGame2.sav");
		File.WriteAllText(slotFile, "broken");

		// the slot's former contents (the new game) are read instead
		Assert.True(game.GetSaveFileRefs(true)[2].valid);
		game.Reset();
		Assert.True(game.LoadSaveAtIndex(2));
		// 100 and not 150 shows the data came from the backup.
		Assert.Equal(100, game.inventory.gold);

		// With the backup broken too, the slot has no readable copy left.
		File.WriteAllText(Path.Combine(folder, "saves", "backup", "SaveGame2.sav"), "broken");
		Assert.False(game.GetSaveFileRefs(true)[2].valid);
		Assert.False(game.LoadSaveAtIndex(2));
		// A failed load leaves no save loaded.
		Assert.False(game.IsSaveLoaded());
	}
}

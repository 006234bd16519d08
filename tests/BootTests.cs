using System.Diagnostics;
using System.IO;
using BC;
using UnityEngine;
using Xunit;

// The start as a user runs it (the player program, fed console lines), and the config files that the boot and
// the console run through GlobalVars.
[Collection("engine")]
public class BootTests
{
	// runs the player (or another program built beside it) on the shipped data with the given console lines; returns what it printed
	public static string RunPlayer(string input, string program = "player", params string[] args)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", [Path.Combine(System.AppContext.BaseDirectory, program + ".dll"), .. args]);
		start.RedirectStandardInput = true;
		start.RedirectStandardOutput = true;
		// Each run gets a new empty directory for this variable, so files left by earlier runs are
		// never seen.
		start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Directory.CreateTempSubdirectory("bc-save").FullName;
		using (Process player = Process.Start(start))
		{
			// Stdin is closed before reading so the program reaches the end of its console lines;
			// ReadToEnd returns only once the program closes its output.
			player.StandardInput.Write(input);
			player.StandardInput.Close();
			string output = player.StandardOutput.ReadToEnd();
			player.WaitForExit();
			// A nonzero exit fails the test even when the printed text matched.
			Assert.Equal(0, player.ExitCode);
			return output;
		}
	}

	[Fact]
	public void BootReachesInitCompleteAndRunsConsoleLines()
	{
		string output = RunPlayer("get maxFighterLevel\nbogus_command\n");

		Assert.Matches(@"Loaded \d+ CombatEffectRecords", output);
		// printed right after initComplete is set
		Assert.Contains("BattleChasersApplication.LoadGlobalResources - ResourceSystem load took", output);
		Assert.Contains("Current value of maxFighterLevel: 30", output);
		Assert.Contains("Unknown command: bogus_command", output);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void ConfigFilesSetGlobalVarsAndUserConfigOnlyPublicOnes()
	{
		string data = Directory.CreateTempSubdirectory("bc-data").FullName;
		Directory.CreateDirectory(Path.Combine(data, "Resources", "Config"));
		File.WriteAllText(Path.Combine(data, "Resources", "Config", "test.txt"), "# comment\nset maxFighterLevel 12\n");
		string userConfig = Path.Combine(data, "BC.cfg");
		File.WriteAllText(userConfig, "set playVideos false\nset maxFighterLevel 40\n");
		// Reset comes first so Init runs again on this data directory instead of keeping the
		// shared boot.
		EngineLoop.Reset();
		EngineLoop.Init(data);
		GlobalVars vars = GlobalVars.Instance;
		int maxLevel = vars.maxFighterLevel;
		bool playVideos = vars.playVideos;
		try
		{
			Tilde.Console.instance.RunCommand("load_config test");
			Assert.Equal(12, vars.maxFighterLevel);

			vars.playVideos = true;
			// With the second argument true, only public vars are set: playVideos changes, but
			// maxFighterLevel stays 12 despite the file's 40.
			vars.RunFile(userConfig, true);
			Assert.False(vars.playVideos);
			Assert.Equal(12, vars.maxFighterLevel);
		}
		finally
		{
			// Restored through Set because the engine is shared by the tests of the collection.
			vars.Set("maxFighterLevel", maxLevel.ToString());
			vars.playVideos = playVideos;
		}
	}
}

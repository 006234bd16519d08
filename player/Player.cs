// The start: a console program that does the Unity player's part for the game's scripts (Assembly-CSharp),
// on the Unity stand-in: it sets the data folder, runs the [RuntimeInitializeOnLoadMethod] methods around
// the first scene's load, then runs frames; each line of standard input goes to the in-game console between frames.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Player
{
	public const string DefaultScene = "MainMenu";

	// frames run before the first line is handed on, and after the last one (10 s of game time each)
	public const int SettleFrames = 300;

	public static int Main(string[] args)
	{
		Start(args.Length > 0 ? args[0] : DefaultScene);

		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = System.Console.In.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		RunFrames(SettleFrames);
		while (!EngineLoop.QuitRequested)
		{
			string line;
			if (lines.TryTake(out line, lines.IsCompleted ? 0 : (int)(EngineLoop.FrameTime * 1000)))
			{
				if (line.Trim().Length > 0)
					Tilde.Console.instance.RunCommand(line);
			}
			else if (lines.IsCompleted)
				break;
			EngineLoop.Frame();
		}
		RunFrames(SettleFrames, true);
		EngineLoop.Shutdown();
		return 0;
	}

	// sets the data folder, runs the game's start-up methods and opens the first scene, as the Unity player does
	public static void Start(string scene)
	{
		EngineLoop.Init(FindDataFolder());
		Assembly game = Assembly.Load("Assembly-CSharp");
		// as in Unity, the first scene is already the active scene when the BeforeSceneLoad methods run
		EngineLoop.OpenScene(scene);
		EngineLoop.RunRuntimeInitializeMethods(game, RuntimeInitializeLoadType.BeforeSceneLoad);
		EngineLoop.RunRuntimeInitializeMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);
	}

	// paced: each frame also takes its time on the system clock, as in the Unity player (some of the game's waits,
	// e.g. SimpleTimer's, are on the system clock)
	public static void RunFrames(int count, bool paced = false)
	{
		for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
		{
			EngineLoop.Frame();
			if (paced)
				Thread.Sleep((int)(EngineLoop.FrameTime * 1000));
		}
	}

	// data/ beside the project: from the working folder or the program's own folder upwards
	static string FindDataFolder()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				if (File.Exists(Path.Combine(dir.FullName, "Assembly-CSharp.csproj")))
					return Path.Combine(dir.FullName, "data");
		return Path.GetFullPath("data");
	}
}

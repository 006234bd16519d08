// Example: does PlayMaker's part for one FSM, as a designer would lay it out in a scene: states that hold the
// game's own actions (gold, items, party, flags, objectives, progression, stats, game time) with their fields set.
// It boots the game with the player's start, runs frames until the FSM finishes, and prints its path and the game's state.
using System.Collections.Generic;
using BC;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

public static class FsmExample
{
	public const int Gold = 500;
	public const string Item = "weapon-gully-gauntlets", Hero = "gully", Flag = "fsm_example", Objective = "obj-03-messenger";

	// an optional argument: the gold PlayerHasGold asks for (Gold by default)
	public static int Main(string[] args)
	{
		Player.Start(Player.DefaultScene);
		Player.RunFrames(Player.SettleFrames);

		PlayMakerFSM fsm = Build(args.Length > 0 ? int.Parse(args[0]) : Gold);
		List<string> path = Run(fsm);
		System.Console.WriteLine("FSM path: " + string.Join(" -> ", path));

		foreach (string line in new[] { "inv", "party", "print_flags", "objectives" })
			Tilde.Console.instance.RunCommand(line);
		System.Console.WriteLine("Day: " + GameState.Instance.currentDay);
		EngineLoop.Shutdown();
		return fsm.Fsm.Finished ? 0 : 1;
	}

	// the FSM on a new object of the active scene; PlayerHasGold asks for goldNeeded after AddGold gave Gold.
	// SetObjectiveState's toast is off: it needs the NarrativeToastsManager prefab's children (see README)
	public static PlayMakerFSM Build(int goldNeeded)
	{
		GameObject go = new GameObject("FsmExample");
		go.SetActive(false);
		PlayMakerFSM component = go.AddComponent<PlayMakerFSM>();
		Fsm fsm = component.Fsm;
		fsm.Name = "Messenger reward";

		fsm.AddState("Give gold").AddAction(new AddGold { gold = Gold, showToast = true })
			.AddTransition("FINISHED", "Check gold");
		fsm.AddState("Check gold").AddAction(new PlayerHasGold { goldAmount = goldNeeded, hasGold = Event("HAS_GOLD"), doesNotHaveGold = Event("NO_GOLD") })
			.AddTransition("HAS_GOLD", "Give item").AddTransition("NO_GOLD", "Not enough gold");
		fsm.AddState("Not enough gold");
		fsm.AddState("Give item").AddAction(new AddItemToInventory { itemId = Item, enchantmentId = "", count = 1, showToast = true })
			.AddTransition("FINISHED", "Check item");
		fsm.AddState("Check item").AddAction(new IsItemInInventory { itemID = Item, quantity = 1, isInInventory = Event("FOUND"), isNotInInventory = Event("MISSING") })
			.AddTransition("FOUND", "Join party").AddTransition("MISSING", "Item missing");
		fsm.AddState("Item missing");
		fsm.AddState("Join party").AddAction(new AddHeroToParty { heroID = Hero })
			.AddTransition("FINISHED", "Check party");
		fsm.AddState("Check party").AddAction(new IsHeroInParty { heroID = Hero, isInParty = Event("IN_PARTY"), isNotInParty = Event("NOT_IN_PARTY") })
			.AddTransition("IN_PARTY", "Set flag").AddTransition("NOT_IN_PARTY", "Hero missing");
		fsm.AddState("Hero missing");
		fsm.AddState("Set flag").AddAction(new SetSaveFlagValue { saveFlag = Flag, value = 1 })
			.AddTransition("FINISHED", "Check flag");
		fsm.AddState("Check flag").AddAction(new SaveFlagTest { saveFlag = Flag, isTrue = Event("TRUE"), isFalse = Event("FALSE") })
			.AddTransition("TRUE", "Start objective").AddTransition("FALSE", "Flag not set");
		fsm.AddState("Flag not set");
		fsm.AddState("Start objective").AddAction(new SetObjectiveState { objectiveID = Objective, state = ObjectiveRecord.State.Active, showToast = false })
			.AddTransition("FINISHED", "Check objective");
		fsm.AddState("Check objective").AddAction(new ObjectiveTest { objectiveID = Objective, isLocked = Event("LOCKED"), isActive = Event("ACTIVE"), isComplete = Event("COMPLETE") })
			.AddTransition("ACTIVE", "Reward").AddTransition("LOCKED", "Objective not active").AddTransition("COMPLETE", "Objective not active");
		fsm.AddState("Objective not active");
		fsm.AddState("Reward").AddAction(new ProgressionRecordUnlock { id = "burst1" }, new GameplayStatIncrement { eventID = "fsmExample", objectID = Objective, secondObjectID = "", incrementBy = 1 })
			.AddTransition("FINISHED", "Wait for messenger");
		// checks the objective each frame until it is complete
		fsm.AddState("Wait for messenger").AddAction(new ObjectiveTest { objectiveID = Objective, isComplete = Event("COMPLETE"), everyFrame = true })
			.AddTransition("COMPLETE", "Rest");
		// GoNextDay broadcasts REST_DAY_CHANGE to every running FSM
		fsm.AddState("Rest").AddAction(new GoNextDay()).AddTransition("REST_DAY_CHANGE", "Done");
		fsm.AddState("Done");

		go.SetActive(true);
		return component;
	}

	// runs frames until the FSM finishes (at most 10 s of game time); while it waits for the objective, the console
	// lists the running FSMs and completes the objective, as a player would
	public static List<string> Run(PlayMakerFSM fsm)
	{
		List<string> path = new List<string>();
		fsm.Fsm.StateEntered += state => path.Add(state.Name);
		for (int frame = 0; frame < Player.SettleFrames && !fsm.Fsm.Finished; frame++)
		{
			EngineLoop.Frame();
			if (fsm.Fsm.ActiveStateName == "Wait for messenger" && GameState.Instance.GetObjectiveState(Objective) != ObjectiveRecord.State.Complete)
			{
				Tilde.Console.instance.RunCommand("debug_fsms");
				Tilde.Console.instance.RunCommand("complete_objective " + Objective);
			}
		}
		return path;
	}

	static FsmEvent Event(string name) { return FsmEvent.GetFsmEvent(name); }
}

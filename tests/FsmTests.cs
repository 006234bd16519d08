using Xunit;

// The game's PlayMaker actions in one FSM on the PlayMaker stand-in: the example (examples/fsm) as a user runs it,
// with the gold that its PlayerHasGold asks for as its argument.
[Collection("engine")]
public class FsmTests
{
	[Fact]
	public void ActionsBranchOnWhatTheGameHoldsAndChangeIt()
	{
		// No console commands, so the FSM drives the whole run, and PlayerHasGold asks for the
		// amount it gets when no third argument is passed.
		string output = BootTests.RunPlayer("", "fsm-example");

		Assert.Contains("NAME: FsmExample --- STATE: Wait for messenger --- ACTION INDEX: 0", output);
		Assert.Contains("FSM path: Give gold -> Check gold -> Give item -> Check item -> Join party -> Check party -> Set flag -> " +
			"Check flag -> Start objective -> Check objective -> Reward -> Wait for messenger -> Rest -> Done\n", output);
		Assert.Contains("500 gold\n1x Gully's Gauntlets (weapon-gully-gauntlets)", output);
		Assert.Contains("gully (Gully)", output);
		Assert.Contains("ProgressionRecord:burst1 - 1", output);
		Assert.Contains("|fsmExample|obj-03-messenger - 1", output);
		Assert.Contains("Complete: obj-03-messenger", output);
		// Day 2 comes only from the full path, whose Rest state moves the day on from 1.
		Assert.Contains("Day: 2", output);
	}

	[Fact]
	public void PlayerHasGoldTakesTheOtherBranchWithTooLittleGold()
	{
		// 501 is one more than the 500 gold the Give gold state hands out (see the inventory
		// below), so Check gold branches to Not enough gold.
		string output = BootTests.RunPlayer("", "fsm-example", "501");

		Assert.Contains("FSM path: Give gold -> Check gold -> Not enough gold\n", output);
		Assert.Contains("> inv\n500 gold\n>", output);
		Assert.Contains("Day: 1", output);
	}
}

using Xunit;

// The flags, objectives, gameplay-stats and fishing console jobs as the player runs them, on the shipped
// ObjectiveRecords (obj-03-messenger, obj-04-return-letter, obj-gone-fishing) and FishRecords (fish-perch with
// trade-in value 1, fish-eel with 0.5; their fish items in ItemRecords) and the shipped heroes.
[Collection("engine")]
public class FlagsObjectivesJobTests
{
	[Fact]
	public void FlagsObjectivesStatsAndSkinsChangeTheSave()
	{
		string output = BootTests.RunPlayer(
			"set_save_flag foo 3\nobjectives\nunlock_objective obj-03-messenger\nobjectives\n" +
			"complete_objective obj-03-messenger\ncomplete_all_objectives\nobjectives\n" +
			"inc_gameplay_stat monsterKilled boss 4\nunlock_all_skins\nprint_flags\n");

		Assert.Contains("Locked: obj-03-messenger -- The Messenger", output);
		Assert.Contains("Active: obj-03-messenger -- The Messenger", output);
		Assert.Contains("Complete: obj-03-messenger -- The Messenger", output);
		Assert.Contains("Complete: obj-gone-fishing -- Gone Fishing", output);
		Assert.Contains("foo - 3", output);
		Assert.Contains("|monsterKilled|boss - 4", output);
		Assert.Contains("gully:skinUnlocked2 - 1", output);
	}

	[Fact]
	public void CaughtFishAreCountedAndTurnedInForShadowCoin()
	{
		string output = BootTests.RunPlayer(
			"catch_all_fish\nadd_item fish-perch 3\nadd_item fish-eel 3\nturn_in_fish\ninv\nprint_flags\n" +
			"add_item fish-perch 99\nadd_item fish-perch 3\nturn_in_fish\ninv\n");

		// the fish's item reward is resolved from its record id: the catch counts under the item's rarity
		Assert.Contains("|fishCaught|Rarity1 - 1", output);
		Assert.Contains("|uniqueFishiaryFishCaught - 2", output);
		// 3 perch at 1 and 2 of 3 eels at 0.5 (only whole coins): 4 shadow coin, one eel kept
		Assert.Contains("Turned in 3 fish-perch", output);
		Assert.Contains("Turned in 2 fish-eel", output);
		Assert.Contains("Got 4 Shadow Coin!", output);
		Assert.Contains("1x Eel (fish-eel)", output);
		// 102 perch in two stacks (99 a stack) are all turned in
		Assert.Contains("Turned in 102 fish-perch", output);
		Assert.Contains("Got 102 Shadow Coin!", output);
		Assert.DoesNotContain("x Perch", output);
	}

	[Fact]
	public void WrongInputIsReportedAndTheGameKeepsRunning()
	{
		string output = BootTests.RunPlayer(
			"unlock_objective nothing\ncomplete_objective\ninc_gameplay_stat\ncomplete_story\nset_save_flag bar 2\nprint_flags\n");

		Assert.Contains("nothing is not a valid ObjectiveRecord id", output);
		Assert.Contains("USAGE: complete_objective [objective_id]", output);
		Assert.Contains("inc_gameplay_stat [stat_name] [num]", output);
		Assert.Contains("No save currently loaded!", output);
		Assert.Contains("bar - 2", output);
	}
}

using Xunit;

// The lore, bestiary and codex console jobs as the player runs them, on the shipped lore chain lorechain-crypt
// (lore-crypt-1, lore-crypt-2: 150 gold, 200 XP, ring-test, perkpoint_lorechain_crypt), the monsters bandit, wolf,
// bandit_chief with their beast perks, and dungeon-crypt (3 monsters, 4 items in Config/BuildSettings/DungeonStats).
[Collection("engine")]
public class LoreBestiaryCodexTests
{
	[Fact]
	public void LastLorePieceGivesTheChainRewardsOnce()
	{
		string output = BootTests.RunPlayer("add_hero gully\nadd_hero knolan\nunlock_lore_piece lore-crypt-1\n" +
			"unlock_lore_piece lore-crypt-2\nunlock_lore_piece lore-crypt-2\nunlock_all_lore\ninv\nprint_flags\n");

		Assert.Contains("> inv\n150 gold\n1x Test Ring (ring-test)\n>", output);
		// 200 XP shared by the party
		Assert.Contains("|xpEarned|gully - 100", output);
		Assert.Contains("|loreChainsCompleted - 1\n", output);
	}

	[Fact]
	public void LoreChainCompletesOnlyWithAllPieces()
	{
		string output = BootTests.RunPlayer("add_hero gully\nunlock_lore_piece lore-crypt-1\nunlock_lore_piece lore-crypt-1\n" +
			"unlock_lore_piece lore-crypt-9\ninv\nprint_flags\n");

		Assert.Contains("No LoreRecord found with id lore-crypt-9", output);
		Assert.Contains("> inv\n0 gold\n>", output);
		Assert.Contains("|loreRead - 2", output);
		Assert.DoesNotContain("loreChainsCompleted", output);
	}

	[Fact]
	public void UnlockAllBestiaryGivesEveryMonstersKnowledge()
	{
		string output = BootTests.RunPlayer("add_hero gully\nunlock_all_bestiary\nprint_flags\n");

		Assert.Contains("|monsterSeen|bandit_chief - 1", output);
		Assert.Contains("|monsterKilled|wolf - 3", output);
		// the bestiary counts each monster whose kills reach full knowledge
		Assert.Contains("|monsterCompleted - 3", output);
	}

	[Fact]
	public void UnlockCodexEntersEveryDungeonBesideItsStats()
	{
		string output = BootTests.RunPlayer("unlock_codex\nprint_flags\n");

		Assert.Contains("|dungeonEntered|dungeon-crypt - 1", output);
		Assert.Contains("|totalMonsters|dungeon-crypt - 3", output);
		Assert.Contains("|totalItems|dungeon-crypt - 4", output);
	}
}

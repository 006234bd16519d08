using BC;
using Xunit;

// The lore, bestiary and codex console jobs as the player runs them, on the shipped lore chain lorechain-crypt
// (lore-crypt-1, lore-crypt-2: 150 gold, 200 XP, ring-test, perkpoint_lorechain_crypt), the monsters bandit, wolf,
// bandit_chief with their beast perks and the hunt hunt-bandit-chief (300 gold, 5 shadow coin, neck-test), and
// the dungeon dungeon-crypt. The hunt is completed from the beastmaster's UI, so that test calls BestiaryManager
// after the player's boot, as the UI does.
[Collection("engine")]
public class LoreBestiaryCodexTests
{
	[Fact]
	public void LastLorePieceGivesTheChainRewardsOnce()
	{
		string output = BootTests.RunPlayer("add_hero gully\nadd_hero knolan\nunlock_lore_piece lore-crypt-1\n" +
			"unlock_lore_piece lore-crypt-2\nunlock_lore_piece lore-crypt-2\nunlock_all_lore\nunlock_lore_piece lore-crypt-9\ninv\nprint_flags\n");

		Assert.Contains("No LoreRecord found with id lore-crypt-9", output);
		// This is the whole inventory between two prompts. Exactly 150 gold and one ring means the
		// repeated unlock and unlock_all_lore paid nothing again.
		Assert.Contains("> inv\n150 gold\n1x Test Ring (ring-test)\n>", output);
		// 200 XP shared by the party
		Assert.Contains("|xpEarned|gully - 100", output);
		// The "\n" keeps a count such as 10 from passing.
		Assert.Contains("|loreChainsCompleted - 1\n", output);
	}

	[Fact]
	public void LoreChainCompletesOnlyWithAllPieces()
	{
		SessionTests.Boot();
		// Slot 0.
		GameState.Instance.StartNewGame(0);
		// the lore manager loads its chains over the next frames
		Player.RunFrames(30);
		// Gold is compared to this start value, not to the loadout's amount.
		int gold = GameState.Instance.inventory.gold;

		Tilde.Console.instance.RunCommand("unlock_lore_piece lore-crypt-1");
		// A second unlock of the same piece must not count as the chain's second piece.
		Tilde.Console.instance.RunCommand("unlock_lore_piece lore-crypt-1");
		Assert.Single(LoreManager.Instance.GetLoreChainsWithState(ELoreState.Active));
		Assert.Equal(gold, GameState.Instance.inventory.gold);
		Assert.False(PerkPointsManager.Instance.IsPerkPointUnlocked("perkpoint_lorechain_crypt"));

		Tilde.Console.instance.RunCommand("unlock_lore_piece lore-crypt-2");
		Assert.Single(LoreManager.Instance.GetLoreChainsWithState(ELoreState.Complete));
		Assert.Equal(gold + 150, GameState.Instance.inventory.gold);
		Assert.True(PerkPointsManager.Instance.IsPerkPointUnlocked("perkpoint_lorechain_crypt"));
	}

	[Fact]
	public void BeastPerkByItsStatisticAndUnlockAllBestiary()
	{
		// reload_loc starts the resource system's loads; the lines after it give them frames to finish
		string output = BootTests.RunPlayer("add_hero gully\nreload_loc\ngc\ngc\ngc\ngc\ngc\ngc\n" +
			"inc_gameplay_stat monsterKilled wolf 3\nstats gully\nprint_flags\nunlock_all_bestiary\nprint_flags\n");

		// beastperk-wolf (3 wolf kills): the unlock casts its buff's +2 crit rating on the hero at once and counts it
		Assert.DoesNotContain("Can't reference ResourceRef", output);
		// 7 is gully's level-1 crit rating plus the buff's 2. The frames after reload_loc must
		// have let the buff's resources load, or the unlock reports an unresolved ResourceRef.
		Assert.Contains("CritRating: 7\n", output);
		Assert.Contains("|uniqueBeastPerkUnlocked - 1", output);
		Assert.Contains("|monsterSeen|bandit_chief - 1", output);
		Assert.Contains("|monsterKilled|wolf - 3", output);
		// the bestiary counts each monster whose kills reach full knowledge
		Assert.Contains("|monsterCompleted - 3", output);
	}

	[Fact]
	public void UnlockCodexEntersEveryDungeon()
	{
		string output = BootTests.RunPlayer("unlock_codex\nprint_flags\n");

		Assert.Contains("|dungeonEntered|dungeon-crypt - 1", output);
	}

	[Fact]
	public void HuntTargetKilledThenCompletedForItsRewards()
	{
		SessionTests.Boot();
		GameState.Instance.StartNewGame(0);
		BeastmasterQuestRecord hunt = BeastmasterQuestRecord.Find("hunt-bandit-chief");
		BestiaryManager bestiary = BestiaryManager.Instance;
		int gold = GameState.Instance.inventory.gold;

		// Before the target is killed, the hunt can't be completed.
		Assert.False(bestiary.CompleteBeastmasterQuest(hunt));
		Tilde.Console.instance.RunCommand("inc_gameplay_stat monsterKilled bandit_chief 1");
		// The kill stat reaches the bestiary one frame later.
		Player.RunFrames(1);
		Assert.Equal(BestiaryManager.BeastmasterQuestState.Killed, bestiary.GetBeastmasterQuestState(hunt));
		Assert.True(bestiary.CompleteBeastmasterQuest(hunt));
		// A second completion is refused, so the rewards come once.
		Assert.False(bestiary.CompleteBeastmasterQuest(hunt));
		Assert.Equal(gold + 300, GameState.Instance.inventory.gold);
		// This is an absolute value because the new game's loadout holds no shadow coin.
		Assert.Equal(5, GameState.Instance.inventory.shadowCoin);
		Assert.Contains(GameState.Instance.inventory.items, item => item.record.id == "neck-test");
	}
}

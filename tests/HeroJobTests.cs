using System.Text.RegularExpressions;
using Xunit;

// The party/hero and stats/perk console jobs as the player runs them, on the shipped heroes
// (FighterRecords gully, knolan: stats grow as base * (1 + rate)^(level - 1); LevelXP: level n needs 50*n*(n-1) XP).
[Collection("engine")]
public class HeroJobTests
{
	[Fact]
	public void PartyXpAndLevelsGrowTheHeroes()
	{
		// Each line is one console command; a command's answer follows its echoed "> command" line
		// in the output.
		string output = BootTests.RunPlayer(
			"add_hero gully\nadd_hero knolan\nparty\nadd_hero_xp gully 5000\nstats gully\n" +
			"set_hero_level knolan 5\nhurt_hero knolan 20\nstats knolan\n");

		Assert.Contains("gully (Gully)", output);
		Assert.Contains("knolan (Knolan)", output);
		// 5000 XP: level 10 (4500 <= 5000 < 5500); stamina ceil(14 * 1.1^9) = 34, AP ceil(9 * 1.1^9) = 22
		Assert.Contains("** Gully **", output);
		Assert.Contains("Level:     10", output);
		Assert.Contains("XP:        5000", output);
		// Stats round up: 14 * 1.1^9 = 33.01 gives 34, and 9 * 1.1^9 = 21.22 gives 22, where plain
		// rounding would give 33 and 21.
		Assert.Contains("Stamina:   34", output);
		Assert.Contains("AP:        22", output);
		// level 5 needs 1000 XP; stamina ceil(10 * 1.1^4) = 15, MP ceil(11 * 1.1^4) = 17; 150 health less 20
		Assert.Contains("** Knolan **", output);
		Assert.Contains("Level:     5", output);
		Assert.Contains("XP:        1000", output);
		Assert.Contains("Stamina:   15", output);
		// 11 * 1.4641 = 16.1 rounds up to 17, so this line also tells ceiling from rounding.
		Assert.Contains("MP:        17", output);
		Assert.Contains("Health:    130/150", output);
	}

	[Fact]
	public void PerksActivateOnceLearnedAndProgressionUnlocks()
	{
		string output = BootTests.RunPlayer(
			"add_hero gully\nactivate_perk gully gully_guardian\nset_hero_level gully 5\n" +
			"activate_perk gully gully_guardian\nactivate_perk gully gully_guardian\n" +
			"unlock_progression burst1\nsave_print\n");

		// refused at level 1 (learned at 2), taken at level 5, refused again once active
		Assert.Equal(2, Regex.Matches(output, "Couldn't activate gully_guardian for gully").Count);
		Assert.Contains("Party: Gully", output);
		// unlock_progression stores the unlock as the save flag ProgressionRecord:<id> with the
		// value 1.
		Assert.Contains("ProgressionRecord:burst1: 1", output);
	}

	[Fact]
	public void WrongInputIsReportedAndTheGameKeepsRunning()
	{
		// Each line fails on its own, and the run goes on to the next one.
		string output = BootTests.RunPlayer(
			"add_hero nobody\nstats nobody\nunlock_progression\nunlock_progression nothing\nhero_max_perks\nget maxFighterLevel\n");

		Assert.Contains("Can't find FighterRecord with id 'nobody'", output);
		Assert.Contains("No Progression Record id supplied!", output);
		Assert.Contains("No Progression Record with the id nothing was found!", output);
		Assert.Contains("hero_max_perks [heroId]", output);
		// get prints the GlobalVars value, so this follows the shipped data.
		Assert.Contains("Current value of maxFighterLevel: 30", output);
	}
}

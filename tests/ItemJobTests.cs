using System.Text.RegularExpressions;
using Xunit;

// The equipment, currency and item console jobs as the player runs them, on the items shipped in data/
// (ItemRecords: weapon-gully-gauntlets, weapon-knolan-staff, ring-test, flask-heal, test-rod, test-lure, ...;
// EnchantmentRecords: enchant-might).
[Collection("engine")]
public class ItemJobTests
{
	// what the console answered to the given (n-th) run of a command line, up to the next command
	public static string Answer(string output, string command, int occurrence = 1)
	{
		// Each search starts one past the last hit, so occurrence n finds the n-th run of the same
		// command.
		int at = -1;
		for (int i = 0; i < occurrence; i++)
		{
			at = output.IndexOf("> " + command + "\n", at + 1);
			Assert.True(at >= 0, "no answer to " + command);
		}
		// Skips "> ", the command and its "\n": for "> inv\n500 gold\n> ..." the answer starts at
		// 6.
		at += command.Length + 3;
		// Searching from at - 1 lets an empty answer match the "\n" right before the next prompt,
		// giving "". In the example, end is 14, and the answer is "500 gold\n" with its newline
		// kept.
		int end = output.IndexOf("\n> ", at - 1);
		// With no later prompt, the answer runs to the end of the output.
		return end < 0 ? output.Substring(at) : output.Substring(at, end - at + 1);
	}

	static int Stat(string stats, string name)
	{
		// The name is anchored at a line start and needs a ":" after it. A stat that isn't there
		// gives an empty group, and int.Parse throws.
		return int.Parse(Regex.Match(stats, "^" + name + @":\s+(\d+)", RegexOptions.Multiline).Groups[1].Value);
	}

	[Fact]
	public void EquipmentJobsChangeTheHerosStatsAndGear()
	{
		string output = BootTests.RunPlayer("add_hero gully\nstats gully\nequip_hero gully weapon-gully-gauntlets\nstats gully\n" +
			"give_items test-rod test-lure\ninv\nequip_rod test-rod\nequip_lure test-lure\ninv\n" +
			"set_hero_level gully 10\nstats gully\nautoequip\nstats gully\ninv\n");

		// the gauntlets' weaponDamage 10 and attackPowerMod 2
		Assert.Equal(Stat(Answer(output, "stats gully"), "AP") + 12, Stat(Answer(output, "stats gully", 2), "AP"));

		// the rod and lure go from the inventory into the fishing gear
		Assert.Contains("1x Test Rod (test-rod)", Answer(output, "inv"));
		Assert.Contains("1x Test Lure (test-lure)", Answer(output, "inv"));
		// The second inv comes after both equips, so the items must have left the inventory.
		Assert.DoesNotContain("test-rod", Answer(output, "inv", 2));
		Assert.DoesNotContain("test-lure", Answer(output, "inv", 2));

		// level 10: the test ring, amulet and trinket (growing with the hero's level) and the flasks
		string before = Answer(output, "stats gully", 3), after = Answer(output, "stats gully", 4);
		// Only rises are checked, since the exact values depend on the level-10 gear.
		Assert.True(Stat(after, "Will") > Stat(before, "Will"));
		Assert.True(Stat(after, "MgcDef") > Stat(before, "MgcDef"));
		Assert.True(Stat(after, "CritRating") > Stat(before, "CritRating"));
		Assert.Contains("4x Healing Flask (flask-heal)", Answer(output, "inv", 3));
	}

	[Fact]
	public void CurrencyAndItemJobsChangeTheInventory()
	{
		string output = BootTests.RunPlayer("give_gold 500\ngive_shadow 7\nadd_item flask-heal 3\ngive_items ring-test\ninv\n" +
			"remove_item flask-heal\ninv\nsave_print\nclear_inventory\ninv\n" +
			"add_hero garrison\nset_hero_level garrison 3\nadd_enchanted_item ring-test enchant-might\nstats garrison\nautoequip\nstats garrison\n");

		Assert.DoesNotContain("Command 'give_gold' failed", output);
		string inv = Answer(output, "inv");
		Assert.Contains("500 gold", inv);
		Assert.Contains("3x Healing Flask (flask-heal)", inv);
		Assert.Contains("1x Test Ring (ring-test)", inv);
		// remove_item without a count takes one: 3 flasks become 2.
		Assert.Contains("2x Healing Flask (flask-heal)", Answer(output, "inv", 2));
		Assert.Contains("|shadowCoinCollected: 7", Answer(output, "save_print"));
		// clear_inventory leaves only the gold line at 0; Trim drops the newline Answer keeps.
		Assert.Equal("0 gold", Answer(output, "inv", 3).Trim());

		// autoequip puts the enchanted ring from the inventory on garrison (who has no test weapon or armour): the ring's level-3 stats
		// (attackPowerMod 1 -> 2, critMod 3 -> 4) plus enchant-might's (attackPowerMod 5, critMod 4)
		Assert.Contains("Added ring-test with enchantment enchant-might", output);
		string before = Answer(output, "stats garrison"), after = Answer(output, "stats garrison", 2);
		Assert.Equal(Stat(before, "AP") + 2 + 5, Stat(after, "AP"));
		Assert.Equal(Stat(before, "CritRating") + 4 + 4, Stat(after, "CritRating"));
	}

	[Fact]
	public void EquipRestrictionsHoldAndWrongInputsAreReported()
	{
		string output = BootTests.RunPlayer("add_hero gully\nstats gully\nequip_hero gully weapon-knolan-staff\nstats gully\n" +
			"add_item bogus 1\nadd_enchanted_item ring-test\nadd_enchanted_item ring-test bogus\nequip_rod ring-test\nequip_lure\n" +
			"add_item flask-heal 1\ninv\n");

		// knolan's staff is not for gully
		Assert.Equal(Stat(Answer(output, "stats gully"), "AP"), Stat(Answer(output, "stats gully", 2), "AP"));

		Assert.Contains("Item bogus not found in Item Record!", output);
		Assert.Contains("Incorrect number of args for add_enchanted_item!", output);
		Assert.Contains("Enchantment bogus not found!", output);
		Assert.Contains("ItemRecord with id ring-test isn't a rod", output);
		Assert.Contains("equip_lure [lure_item_id]", output);
		// The errors above leave the run going: the add after them still lands.
		Assert.Contains("1x Healing Flask (flask-heal)", Answer(output, "inv"));
	}
}

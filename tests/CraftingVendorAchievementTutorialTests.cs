using System.IO;
using System.Linq;
using BC;
using UnityEngine;
using Xunit;

// The game booted in this process on the shipped data, with a new game started in slot 0 (as the main menu starts it):
// what achievements, vendors and crafting at a station need and the console cannot do.
public class NewGameFixture
{
	public NewGameFixture()
	{
		SessionTests.Boot();
		GameState.Instance.StartNewGame(0);
		// the toast list is in the game's HUD scene from its start (made on first use here, it starts a frame later)
		_ = UIBehaviourSingleton<ToastManager>.Instance;
		Player.RunFrames(30);
	}
}

// Crafting, vendors, achievements and tutorials on the rows shipped in data/ (recipes recipe-gully-crafted and
// recipe-enchant-might, vendor wanderingMerchant, achievements ach-*, tutorials tut-party and tut-fishing).
[Collection("engine")]
public class CraftingVendorAchievementTutorialTests : IClassFixture<NewGameFixture>
{
	static Inventory Inv => GameState.Instance.inventory;

	[Fact]
	public void CraftingJobsTakeTheIngredientsAndGiveTheItem()
	{
		string output = BootTests.RunPlayer("give_items ingredient-herb ingredient-ore ingredient-ore ingredient-hide\nshow_craftable\n" +
			"learn_recipe recipe-gully-crafted\nshow_craftable\ncraft_item recipe-gully-crafted\ninv\ncraft_item recipe-gully-crafted\n" +
			"give_items ingredient-herb ingredient-ore ingredient-ore ingredient-hide\nlock_recipe recipe-gully-crafted\nshow_craftable\n" +
			"learn_recipe nope\n");

		Assert.DoesNotContain("recipe-gully-crafted", ItemJobTests.Answer(output, "show_craftable"));
		Assert.Contains("recipe-gully-crafted", ItemJobTests.Answer(output, "show_craftable", 2));
		Assert.Contains("Item crafted successfully: recipe-gully-crafted", output);
		Assert.Equal("0 gold\n1x Crafted Gauntlets (weapon-gully-crafted)\n", ItemJobTests.Answer(output, "inv"));
		Assert.Contains("Failed to craft item.", ItemJobTests.Answer(output, "craft_item recipe-gully-crafted", 2));
		Assert.DoesNotContain("recipe-gully-crafted", ItemJobTests.Answer(output, "show_craftable", 3));
		Assert.Contains("Can't find RecipeRecord with id 'nope'", output);
	}

	[Fact]
	public void CraftingChanceAndStationRules()
	{
		RecipeRecord gauntlets = RecipeRecord.Find("recipe-gully-crafted"), might = RecipeRecord.Find("recipe-enchant-might");
		// every ingredient at its quantity: certain; one of three missing: a third (capped at half)
		Assert.Equal(1f, CraftingManager.Instance.GetPercentChanceOfCrafting(gauntlets, new[] { 1, 2, 1 }, null), 3);
		Assert.Equal(1f / 3f, CraftingManager.Instance.GetPercentChanceOfCrafting(gauntlets, new[] { 1, 2, 0 }, null), 3);

		// the enchantment recipe needs the Enchanter at level 1 and a weapon
		Inv.CreateItem(ItemRecord.Find("ingredient-ore"), 2, false);
		int ore = Inv.items.Where(i => i.record.id == "ingredient-ore").Sum(i => i.quantity);
		ItemInstance weapon = Inv.CreateItem(ItemRecord.Find("weapon-gully-gauntlets"), 1, false);
		CraftingManager.Instance.SetActiveCraftingStation(ECraftingStationType.Enchanter, 0, "");
		Assert.Null(CraftingManager.Instance.CraftRecipe(might, new[] { 1 }, weapon));
		CraftingManager.Instance.SetActiveCraftingStation(ECraftingStationType.Enchanter, 1, "");
		Assert.Same(weapon, CraftingManager.Instance.CraftRecipe(might, new[] { 1 }, weapon));
		Assert.Equal("enchant-might", weapon.enchantment.record.id);
		Assert.Equal(ore - 1, Inv.items.Where(i => i.record.id == "ingredient-ore").Sum(i => i.quantity));
		CraftingManager.Instance.SetActiveCraftingStation(ECraftingStationType.None, 0, "");
	}

	[Fact]
	public void VendorStocksFromItsEntryTradesAtItsPricesAndRestocksDaily()
	{
		Inventory stock = VendorsManager.Instance.GetInventoryForVendor("wanderingMerchant");
		// two spawn stages at 100%: two of the entry's three items, 3 to 5 each
		Assert.Equal(2, stock.items.Count);
		Assert.All(stock.items, i => Assert.Contains(i.record.id, new[] { "ingredient-herb", "ingredient-ore", "ingredient-hide" }));

		// bought at purchasePriceAdjust 1.5 x baseValue (herb 4, ore 6, hide 5), a whole stack
		ItemInstance bought = stock.items[0];
		int qty = bought.quantity, each = bought.record.baseValue * 3 / 2;
		Assert.Equal(each * qty, VendorsManager.Instance.GetItemPurchaseValue("wanderingMerchant", bought, qty));
		Inv.AddGold(100, false);
		int gold = Inv.gold, had = Inv.items.Where(i => i.record == bought.record).Sum(i => i.quantity);
		Assert.True(VendorsManager.Instance.Purchase("wanderingMerchant", bought, qty));
		Assert.Equal(gold - each * qty, Inv.gold);
		Assert.Equal(had + qty, Inv.items.Where(i => i.record == bought.record).Sum(i => i.quantity));
		Assert.Single(stock.items);

		// sold at baseValue x vendorSellMultiplier 0.1, at least 1 each: the crafted gauntlets (60, Rarity1 x1.05) give 6
		ItemInstance gauntlets = Inv.CreateItem(ItemRecord.Find("weapon-gully-crafted"), 1, false);
		gauntlets.rarity = ItemRarity.Rarity1;
		gold = Inv.gold;
		Assert.True(VendorsManager.Instance.SellTo("wanderingMerchant", gauntlets, 1, Inventory.Currency.Gold));
		Assert.Equal(gold + 6, Inv.gold);
		Assert.Contains(stock.items, i => i.record.id == "weapon-gully-crafted" && i.vendorEntry == VendorsManager.BUYBACK_ID);

		// a day later the DAILY entry is stocked again
		Tilde.Console.instance.RunCommand("update_vendors 1");
		Assert.Equal(2, stock.items.Count(i => i.vendorEntry == "vendor-wandering-basics"));
	}

	[Fact]
	public void AchievementsUnlockFromGameEventsAndTheConsole()
	{
		AchievementRecord gold = AchievementRecord.Find("ach-gold-1000"), manual = AchievementRecord.Find("ach-manual");
		AchievementManager achievements = AchievementManager.Instance;
		Tilde.Console.instance.RunCommand("achievement_remove_all");
		int collected = GameState.Instance.GetGameplayStat("goldCollected");

		Inv.AddGold(500 - collected, false);
		Assert.Equal(50f, achievements.GetAchievementPercent(gold));
		Assert.False(achievements.HasAchievement(gold));
		Inv.AddGold(500, false);
		Assert.True(achievements.HasAchievement(gold));
		Tilde.Console.instance.RunCommand("achievement_remove ach-gold-1000");
		Assert.False(achievements.HasAchievement(gold));

		// a hero's level, an item crafted, a perch caught
		string[] ids = { "ach-hero-level-5", "ach-crafted-1", "ach-fish-perch" };
		Assert.DoesNotContain(ids, id => achievements.HasAchievement(AchievementRecord.Find(id)));
		GameState.Instance.GetFighterStats("gully").AddXP(5000);
		Inv.CreateItem(ItemRecord.Find("ingredient-herb"), 1, false);
		Inv.CreateItem(ItemRecord.Find("ingredient-ore"), 2, false);
		Inv.CreateItem(ItemRecord.Find("ingredient-hide"), 1, false);
		Tilde.Console.instance.RunCommand("craft_item recipe-gully-crafted");
		FishRecord.Find("fish-perch").RegisterCaughtFish(1f);
		Assert.All(ids, id => Assert.True(achievements.HasAchievement(AchievementRecord.Find(id)), id));

		// a manual achievement: only from the story or the console
		Assert.False(achievements.HasAchievement(manual));
		Tilde.Console.instance.RunCommand("achievement_unlock ach-manual");
		Assert.Equal(100f, achievements.GetAchievementPercent(manual));
		Tilde.Console.instance.RunCommand("clear_steam_achievements");
		Tilde.Console.instance.RunCommand("achievement_unlock nope");
	}

	[Fact]
	public void AchievementAndTutorialConsoleJobs()
	{
		string output = BootTests.RunPlayer("achievements\nachievement_unlock ach-manual\nachievements\nachievement_remove ach-manual\n" +
			"achievements\nclear_steam_achievements\nclear_tutorials\nadd_tutorial tut-party\nadd_tutorial tut-party\nremove_tutorial tut-party\n" +
			"remove_tutorial tut-party\nadd_tutorial tut-fishing\nclear_tutorials\nremove_tutorial tut-fishing\nadd_tutorial nope\n");

		string list = ItemJobTests.Answer(output, "achievements");
		foreach (AchievementRecord a in AchievementRecord.All)
			Assert.Contains(a.id + ": locked - ", list);
		Assert.Contains("ach-manual: unlocked - Storyteller", ItemJobTests.Answer(output, "achievements", 2));
		Assert.Contains("ach-manual: locked - Storyteller (0%)", ItemJobTests.Answer(output, "achievements", 3));
		Assert.DoesNotContain("failed", ItemJobTests.Answer(output, "clear_steam_achievements"));

		// the pending tutorials: cleared, added, added again, removed, removed again; cleared
		Assert.Equal("", ItemJobTests.Answer(output, "add_tutorial tut-party").Trim());
		Assert.Contains("Tutorial with id tut-party is already in pending tutorials", ItemJobTests.Answer(output, "add_tutorial tut-party", 2));
		Assert.Equal("", ItemJobTests.Answer(output, "remove_tutorial tut-party").Trim());
		Assert.Contains("Tutorial with id tut-party not in pending tutorials", ItemJobTests.Answer(output, "remove_tutorial tut-party", 2));
		Assert.Contains("Tutorial with id tut-fishing not in pending tutorials", ItemJobTests.Answer(output, "remove_tutorial tut-fishing"));
		Assert.Contains("No tutorial with id nope found!", output);
	}
}

/*
 * Debug console commands that edit the current save: flags, objectives, party membership, hero
 * level, health, XP, perks, equipment, currencies and items. Each static method is bound to a
 * command name by its ConsoleCommand attribute and receives its arguments as the string array
 * vals. Most commands resolve records through BaseRecord lookups and hero state through
 * GameState.GetFighterStats, then change GameState or its inventory directly. Several log a usage
 * line or an error instead of acting when arguments are missing or an id doesn't resolve.
 */
using UnityEngine;
using System.Linq;
using Tilde;
using BC;

public class GameStateConsoleCommands
{
    [ConsoleCommand("reset", "Reset the save game file.")]
    public static void Command_ResetSave()
    {
        Singleton<GameState>.Instance.Reset();
    }

    [ConsoleCommand("save", "Save our save profile")]
    public static void Command_Save()
    {
        Singleton<GameState>.Instance.Autosave(true);
    }

	[ConsoleCommand("save_print", "List information about current save profile")]
	public static void Command_Print() {
		// Unlocked heroes are listed by record id, and party members by display name.
		string unlocked = string.Join(", ", Singleton<GameState>.Instance.GetUnlockedHeroes().Select(fs => fs.record.id).ToArray());
		Debug.LogFormat("Unlocked: " + unlocked);

		string party = string.Join(", ", Singleton<GameState>.Instance.GetPartyHeroRecords().Select(x => x.name.ToString()).ToArray());
		Debug.LogFormat("Party: " + party);

		// Then prints each save flag with its value, in the order GameState.flags yields them;
		// print_flags gives a sorted version.
		foreach (string flag in Singleton<GameState>.Instance.flags)
		{
			Debug.LogFormat("{0}: {1}", flag, Singleton<GameState>.Instance.GetFlag(flag));
		}
	}

	[ConsoleCommand("set_save_flag", "Set a save flag")]
	public static void Command_SetFlag(string[] vals)
	{
		// With only a name, the flag is set to 1; e.g. 'set_save_flag foo 5' stores 5, and
		// 'set_save_flag foo' stores 1. The flag name is required, and a non-integer second value
		// makes int.Parse throw.
		int setVal = 1;
		if ( vals.Length >= 2 )
		{
			setVal = int.Parse(vals[1]);
		}
		Singleton<GameState>.Instance.SetFlag( vals[0], setVal );
	}
	
	[ConsoleCommand("objectives", "Show all objectives and their state")]
	public static void Command_Objectives( string[] vals )
	{
		foreach ( var o in BaseRecord<ObjectiveRecord>.All )
		{
			// Logs every ObjectiveRecord with its current state first, then its id and name.
			ObjectiveRecord.State state = Singleton<GameState>.Instance.GetObjectiveState(o.id);
			Debug.LogFormat("{0}: {1} -- {2}", state, o.id, o.name);
		}
	}
	[ConsoleCommand("unlock_objective", "Unlock an ObjectiveRecord")]
	public static void Command_UnlockObjective( string[] vals )
	{
		// Only the first argument is read. An id with no ObjectiveRecord is logged and leaves all
		// state unchanged.
		if ( vals.Length >= 1 )
		{
			var id = vals[0];
			var objective = BaseRecord<ObjectiveRecord>.Find(id);
			if ( objective == null )
			{
				Debug.LogFormat( "{0} is not a valid ObjectiveRecord id", id );
				return;
			}

			// Unlocking means setting the objective to Active, not Complete.
			Singleton<GameState>.Instance.SetObjectiveState( objective.id, ObjectiveRecord.State.Active );
			Debug.LogFormat( "{0} unlocked", objective.id );
		}
		else
		{
			Debug.LogFormat( "USAGE: unlock_objective [objective_id]" );
		}
	}
	[ConsoleCommand("complete_objective", "Makr an ObjectiveRecord completed")]
	public static void Command_CompleteObjective( string[] vals )
	{
		if ( vals.Length >= 1 )
		{
			var id = vals[0];
			var objective = BaseRecord<ObjectiveRecord>.Find(id);
			if ( objective == null )
			{
				Debug.LogFormat( "{0} is not a valid ObjectiveRecord id", id );
				return;
			}

			Singleton<GameState>.Instance.SetObjectiveState(objective.id, ObjectiveRecord.State.Complete);
			Debug.LogFormat( "{0} complete", objective.id );
		}
		else
		{
			Debug.LogFormat( "USAGE: complete_objective [objective_id]" );
		}
	}
	[ConsoleCommand("complete_all_objectives", "Complete all ObjectiveRecords")]
	public static void Command_CompleteAllObjectives( string[] vals )
	{
		// Marks every ObjectiveRecord Complete without reading its current state.
		foreach ( var o in BaseRecord<ObjectiveRecord>.All )
		{
			Singleton<GameState>.Instance.SetObjectiveState( o.id, ObjectiveRecord.State.Complete );
		}
	}

	[ConsoleCommand("party", "List party members")]
    public static void Command_Party(string[] vals) {
        // With an argument, the first word is a comma-separated id list that replaces the whole
        // party: each current member is removed, then each listed id is added in order. E.g.
        // 'party a,b' leaves a and b. With no argument, the command only lists the party.
        if (vals.Length > 0) {
            // set entire party
            string[] ids = vals[0].Split(',');
            if (ids.Length > 0) {
                foreach (var fs in Singleton<GameState>.Instance.GetPartyHeroes()) {
                    Singleton<GameState>.Instance.RemoveHeroFromParty(fs.record.id, true);
                }
                foreach (var id in ids) {
                    Singleton<GameState>.Instance.AddHeroToParty(id, true);
                }
            }
        }

        // Lists the party afterwards, so the same command both sets and shows it.
        foreach (var fr in Singleton<GameState>.Instance.GetPartyHeroRecords()) {
            Debug.LogFormat("{0} ({1})", fr.id, fr.name);
        }
    }

    [ConsoleCommand("set_hero_level", "Usage: [Hero ID] [level]")]
    public static void Command_SetHeroLevel(string[] vals) {
        // Needs a hero id and an integer level. Fewer than two arguments does nothing, and a
        // non-integer level throws from int.Parse.
        if (vals != null && vals.Length >= 2) {
            var id = vals[0];
            var level = int.Parse(vals[1]);
            var hero = Singleton<GameState>.Instance.GetFighterStats(id, true);
            if (hero != null) {
                hero.ForceLevel(level);
            } else {
                Debug.LogFormat("set_hero_level: Can't find hero with id {0}", id);
            }
        }
    }

    [ConsoleCommand("set_heroes_level", "Set the level of all heroes in party. Usage: [level]")]
    public static void Command_SetHeroesLevel(string[] vals) {
        if (vals != null && vals.Length >= 1) {
            var level = int.Parse(vals[0]);
            // Applies only to party heroes, not to every unlocked hero.
            foreach (var h in Singleton<GameState>.Instance.GetPartyHeroes()) {
                h.ForceLevel(level);
            }
        }
    }

    [ConsoleCommand("raise_level", "Increase the party members' level by one.")]
    public static void Command_RaiseLevel(string[] vals) {
        foreach (var h in Singleton<GameState>.Instance.GetPartyHeroes()) {
            // Each party hero goes up exactly one level from its own current level, so heroes at
            // different levels stay at different levels.
            h.ForceLevel(h.level + 1);
        }
    }

    [ConsoleCommand("hurt", "Do some damage to all party members.")]
    public static void Command_Hurt(string[] vals) {
        foreach (var h in Singleton<GameState>.Instance.GetPartyHeroes()) {
            // deal up to 10% damage to each hero but make sure they don't die from this.
            var dmg = Mathf.Min(h.health * 0.1f, h.health - 1.0f);
            h.TakeDamage(dmg);
        }
    }

    [ConsoleCommand("hurt_hero", "Do damage to one hero.")]
    public static void Command_HurtHero(string[] vals) {
        if (vals != null && vals.Length >= 2) {
            var id = vals[0];
            // The amount is parsed as an int, so unlike hurt, fractional damage can't be given
            // here.
            var amount = int.Parse(vals[1]);
            var hero = Singleton<GameState>.Instance.GetFighterStats(id, true);
            if (hero != null) {
                hero.TakeDamage(amount);
            } else {
                Debug.LogFormat("hurt_hero: Can't find hero with id {0}", id);
            }
        }
    }

    [ConsoleCommand("restore_party", "Heals all heroes back to full.")]
    public static void Command_RestoreParty(string[] vals)
    {
        GameState.Instance.RestoreParty();
    }

    [ConsoleCommand("add_hero_xp", "Add specified xp to hero if in party. Usage: [Hero ID] [XP to add]")]
    public static void Command_AddHeroXP(string[] vals) {
        if (vals != null && vals.Length >= 2) {
            // Looks the hero up with false as the second argument, unlike most commands here,
            // which pass true. A null result does nothing, without a message.
            var hero = Singleton<GameState>.Instance.GetFighterStats(vals[0], false);
            if (hero != null) {
                hero.AddXP(int.Parse(vals[1]));
            }
        }
    }

    [ConsoleCommand("unlock_hero", "Unlock a hero")]
    public static void Command_UnlockHero(string[] vals) {
        // Reads vals[0] with no length check, so at least one argument is required. The
        // FighterRecord check runs before GetFighterStats, so a bad id is only logged.
        var record = BaseRecord<FighterRecord>.Find(vals[0]);
        if (record == null) {
            Debug.LogErrorFormat("Can't find FighterRecord with id '{0}'", vals[0]);
        } else {
            var stats = Singleton<GameState>.Instance.GetFighterStats(vals[0], true);
            stats.isUnlocked = true;
        }
    }

    [ConsoleCommand("lock_hero", "Lock a hero")]
    public static void Command_LockHero(string[] vals) {
        var record = BaseRecord<FighterRecord>.Find(vals[0]);
        if (record == null) {
            Debug.LogErrorFormat("Can't find FighterRecord with id '{0}'", vals[0]);
        } else {
            var stats = Singleton<GameState>.Instance.GetFighterStats(vals[0], true);
            stats.isUnlocked = false;
        }
    }

    [ConsoleCommand("add_hero", "Add a hero to your party")]
    public static void Command_AddHeroToParty(string[] vals) {
        var record = BaseRecord<FighterRecord>.Find(vals[0]);
        if (record == null) {
            Debug.LogErrorFormat("Can't find FighterRecord with id '{0}'", vals[0]);
        } else {
            var stats = Singleton<GameState>.Instance.GetFighterStats(vals[0], true);
            // Adding a locked hero unlocks it first, so add_hero alone can bring in any
            // FighterRecord.
            if (!stats.isUnlocked) {
                Debug.LogFormat("Hero '{0}' is locked; unlocking automatically.", vals[0]);
                stats.isUnlocked = true;
            }
            // The cap of 3 applies only to a hero not already in the party; re-adding a current
            // member goes through the else branch again.
            if (!stats.isInParty && Singleton<GameState>.Instance.GetPartySize() >= 3) {
                Debug.LogErrorFormat("You already have {0} heroes in your party. Use remove_hero.", Singleton<GameState>.Instance.GetPartySize());
            } else {
                stats.isInParty = true;
                // AddRefHero gets the record after isInParty is set, and partyChanged fires last,
                // so listeners see the updated flag.
                GameState.AddRefHero(stats.record);
                Singleton<SimpleEventSystem>.Instance.NotifyEvent("partyChanged");
            }
        }
    }

    [ConsoleCommand("remove_hero", "Remove a hero from your party")]
    public static void Command_RemoveHeroFromParty(string[] vals) {
        var record = BaseRecord<FighterRecord>.Find(vals[0]);
        if (record == null) {
            Debug.LogErrorFormat("Can't find FighterRecord with id '{0}'", vals[0]);
        } else {
            var stats = Singleton<GameState>.Instance.GetFighterStats(vals[0], true);
            if (!stats.isInParty) {
                Debug.LogErrorFormat("Hero '{0}' isn't in party", vals[0]);
            } else {
                stats.isInParty = false;
                Singleton<SimpleEventSystem>.Instance.NotifyEvent("partyChanged");
            }
        }
    }

    [ConsoleCommand("equip_hero", "Attempts to equip hero with all specified items. Usage: [Hero id] [item 1] [item 2] [...]")]
    public static void Command_EquipHero(string[] vals) {
        // Needs a hero id plus at least one item id. Each item is tried on its own, so one failing
        // item doesn't stop the rest.
        if (vals != null && vals.Length >= 2) {
			var heroStats = Singleton<GameState>.Instance.GetFighterStats(vals[0], false);
			if ( heroStats != null )
			{
				for ( int i = 1; i < vals.Length; ++i )
				{
					var itemID = vals[i];
					// Ids that don't resolve to an ItemRecord are skipped without logging.
					var itemRecord = BaseRecord<ItemRecord>.Find(itemID);
					if ( itemRecord != null )
					{
						var itemInstance = new ItemInstance(itemRecord,1,-1);
						// With the global scaling option on, the new item's power level is set to
						// the hero's current level.
						if ( Singleton<GlobalVars>.Instance.scaleItemsToHeroLevel )
						{
							itemInstance.itemPowerLevel = heroStats.level;
						}
						// A failed equip drops the local reference; this method adds the item
						// nowhere else.
						if ( !heroStats.AttemptToEquip(itemInstance) )
						{
							itemInstance = null;
						}
					}
				}
			}
        }
    }

	/// <summary>
	/// Picks the tagged item whose minItemPowerLevel is nearest to averageLevel. Ties keep the
	/// earlier item because the comparison is strict; e.g. with averageLevel 7 over levels 5, 9 and
	/// 8, 5 is taken first (gap 2), 9 ties and is skipped, and 8 wins (gap 1). Leaves null when the
	/// tag finds nothing.
	/// </summary>
	static void GetFlaskByTag( out ItemRecord flask, string tag, int averageLevel )
	{
		flask = null;
		var flaskList = BaseRecord<ItemRecord>.FindByTag(tag);
		if ( flaskList != null )
		{
			foreach ( var currFlaskItem in flaskList )
			{
				if ( flask == null || Mathf.Abs(currFlaskItem.minItemPowerLevel - averageLevel) < Mathf.Abs(flask.minItemPowerLevel - averageLevel) )
				{
					flask = currFlaskItem;
				}
			}
		}
	}

    [ConsoleCommand("autoequip", "Equip everyone in your party with level-appropriate test gear.")]
    public static void Command_AutoEquip(string[] vals) {
		var testRing = BaseRecord<ItemRecord>.Find("ring-test");
		var testNeck = BaseRecord<ItemRecord>.Find("neck-test");
		var testTrinket = BaseRecord<ItemRecord>.Find("trinket-test");
		var testRod = BaseRecord<ItemRecord>.Find("test-rod");
		var testLure = BaseRecord<ItemRecord>.Find("test-lure");

        // Each party hero gets its record's test weapon and armor. Accessories unlock by level:
        // ring at 3, neck at 6, trinket at 9, and below a threshold null is passed for that slot;
        // e.g. a level 7 hero gets a ring and a neck but no trinket.
        foreach (var hero in Singleton<GameState>.Instance.GetPartyHeroes()) {
            hero.TestEquip(ItemRecord.Type.Weapon, hero.record.testWeapon);
            hero.TestEquip(ItemRecord.Type.Armor, hero.record.testArmor);
            hero.TestEquip(ItemRecord.Type.Ring, hero.level >= 3 ? testRing : null);
            hero.TestEquip(ItemRecord.Type.Neck, hero.level >= 6 ? testNeck : null);
            hero.TestEquip(ItemRecord.Type.Trinket, hero.level >= 9 ? testTrinket : null);
        }

		// Flasks are chosen once from the party's average level, not per hero.
		int averageLevel = Singleton<GameState>.Instance.GetAveragePartyLevel();
		ItemRecord flask = null;
		ItemRecord resFlask = null;
		ItemRecord manaFlask = null;
		ItemRecord groupHealFlask = null;
		GetFlaskByTag( out flask, "healFlask", averageLevel );
		GetFlaskByTag( out groupHealFlask, "groupHealFlask", averageLevel );
		GetFlaskByTag( out resFlask, "resFlask", averageLevel );
		GetFlaskByTag( out manaFlask, "manaFlask", averageLevel );

		// Adds 4 heal, 3 res, 1 group heal and 3 mana flasks; a flask type with no match is
		// skipped.
		if ( flask != null )
		{
			Singleton<GameState>.Instance.inventory.CreateItem(flask, 4, false, false);
		}

		if ( resFlask != null )
		{
			Singleton<GameState>.Instance.inventory.CreateItem(resFlask, 3, false, false);
		}

		if ( groupHealFlask != null )
		{
			Singleton<GameState>.Instance.inventory.CreateItem(groupHealFlask, 1, false, false);
		}

		if ( manaFlask != null )
		{
			Singleton<GameState>.Instance.inventory.CreateItem(manaFlask, 3, false, false);
		}

		// Rod and lure go through GameState rather than a hero, after all hero equipment is set.
		Singleton<GameState>.Instance.TestEquipRod(testRod);
		Singleton<GameState>.Instance.TestEquipLure(testLure);
    }

    [ConsoleCommand("give_gold", "Add specified gold amount to player inventory. Usage: [Amount of Gold to give]")]
    public static void Command_GiveGold(string[] vals) {
        if (vals != null && vals.Length >= 1) {
			// Calls AddGoldNoStats rather than AddCurrency, whose PlayerInventory override records
			// gold stats.
			Singleton<GameState>.Instance.inventory.AddGoldNoStats(int.Parse(vals[0]));
        }
    }

	[ConsoleCommand("give_shadow", "Add specified shadow coin amount to player inventory. Usage: [Amount of shadow coin to give]")]
	public static void Command_GiveShadow(string[] vals) {
		if (vals != null && vals.Length >= 1) {
			// Goes through AddCurrency with showToast false, so when the inventory is a
			// PlayerInventory the shadow coin collected and highest stats update too.
			Singleton<GameState>.Instance.inventory.AddCurrency(Inventory.Currency.ShadowCoin, int.Parse(vals[0]), false);
		}
	}

    [ConsoleCommand("give_items", "Add all specified items to player inventory. Usage: [item 1] [item 2] [item 3] [...]")]
    public static void Command_GiveItems(string[] vals) {
        if (vals != null && vals.Length > 0) {
			// Each id adds one item. Unknown ids are skipped without a message, and known ones log
			// success.
			foreach (var idString in vals) {
				var record = BaseRecord<ItemRecord>.Find(idString);
				if (record != null) {
					ItemInstance itemInstance = Singleton<GameState>.Instance.inventory.CreateItem(record, 1, false, true);
					Debug.LogFormat("Item {0} successfully added.", record.id);
				}
			}
        }
    }

    [ConsoleCommand("max_limit", "Sets your party limit to the max")]
    public static void Command_MaxLimit(string[] vals) {
        Singleton<GameState>.Instance.heroLimitPool = Singleton<GameState>.Instance.maxHeroLimitPool;
    }

    [ConsoleCommand("drain_mana", "Drain all mana from given hero (or all)")]
    public static void Command_DrainMana(string[] vals) {
        var heroList = new System.Collections.Generic.List<FighterStats>();
        // With a hero id, only that hero is drained, and only if it is in the party; with no
        // arguments, every party hero is drained.
        if ( vals.Length >= 1 ) {
            var fs = Singleton<GameState>.Instance.GetFighterStats(vals[0], true);
            if ( fs != null ) {
                if ( fs.isInParty ) {
                    heroList.Add(fs);
                } else {
                    Debug.LogFormat("Fighter {0} isn't a hero in the party", vals[0]);
                    return;
                }
            } else {
                Debug.LogFormat("Can't find hero with id '{0}'", vals[0]);
                return;
            }
        } else {
            heroList = Singleton<GameState>.Instance.GetPartyHeroes();
        }
        foreach ( var hero in heroList ) {
            // Sets both blue and red mana to zero.
            hero.blueMana = hero.redMana = 0f;
        }
    }

	[ConsoleCommand("equip_rod", "Equip a rod from your inventory into a slot")]
	public static void Command_EquipRod( string[] vals )
	{
		// Requires exactly one argument; more or fewer prints the usage line.
		if ( vals.Length != 1 )
		{
			Debug.LogFormat("equip_rod [rod_item_id]");
			return;
		}
		var rodID = vals[0];

		var rodItemRecord = BaseRecord<ItemRecord>.Find(rodID);
		if ( rodItemRecord == null )
		{
			Debug.LogFormat( "Can't find rod with record id {0}", rodID );
			return;
		}
		// Rejects records that exist but aren't of Rod type.
		if ( rodItemRecord.type != ItemRecord.Type.Rod )
		{
			Debug.LogFormat( "ItemRecord with id {0} isn't a rod", rodID );
			return;
		}
		
		// Reuses a matching inventory item if there is one; otherwise it creates one in the
		// inventory, so the rod can be equipped without owning it first.
		var rodItem = GameState.Instance.inventory.FindItem(rodItemRecord, Inventory.EStackState.None);
		if ( rodItem == null )
		{
			rodItem = GameState.Instance.inventory.CreateItem(rodItemRecord, 1, false, true);
		}

		GameState.Instance.EquipRod(rodItem);
	}

	[ConsoleCommand("equip_lure", "Equip a lure from your inventory into a slot")]
	public static void Command_EquipLure( string[] vals )
	{
		if ( vals.Length != 1 )
		{
			Debug.LogFormat("equip_lure [lure_item_id]");
			return;
		}
		var lureID = vals[0];

		var lureItemRecord = BaseRecord<ItemRecord>.Find(lureID);
		if ( lureItemRecord == null )
		{
			Debug.LogFormat( "Can't find lure with record id {0}", lureID );
			return;
		}
		if ( lureItemRecord.type != ItemRecord.Type.Lure )
		{
			Debug.LogFormat( "ItemRecord with id {0} isn't a rod", lureID );
			return;
		}
		
		// Same lookup as equip_rod: an existing lure is used before a new one is created.
		var lureItem = GameState.Instance.inventory.FindItem(lureItemRecord, Inventory.EStackState.None);
		if ( lureItem == null )
		{
			lureItem = GameState.Instance.inventory.CreateItem(lureItemRecord, 1, false, true);
		}

		GameState.Instance.EquipLure(lureItem);
	}
	
	[ConsoleCommand("inc_gameplay_stat", "Increment a gameplay stat by amount")]
	public static void Command_IncGameplayStat( string[] vals )
	{
		// The argument count picks the overload: three means name, detail and amount; two means
		// name and amount. E.g. 'inc_gameplay_stat pickupItem 5' raises pickupItem by 5.
		// Convert.ToInt32 throws on a non-numeric amount.
		if ( vals.Length == 3 )
		{
			var statName = vals[0];
			var statDetail = vals[1];
			var num = System.Convert.ToInt32(vals[2]);
			
			GameState.Instance.IncreaseGameplayStat(statName, statDetail, num);
		}
		else if ( vals.Length == 2 )
		{
			var statName = vals[0];
			var num = System.Convert.ToInt32(vals[1]);

			GameState.Instance.IncreaseGameplayStat(statName, num);
		}
		else
		{
			Debug.LogFormat( "inc_gameplay_stat [stat_name] [num]" );
			Debug.LogFormat( "inc_gameplay_stat [stat_name] [stat_detail] [num]" );
		}
	}

	[ConsoleCommand("print_flags", "Print all gameplay flags and corresponding values.")]
	public static void Command_PrintFlags( string[] vals )
	{
		var flags = "CURRENT SAVE FLAGS:\n";

		// Copied to a list so that sorting doesn't touch GameState.flags. The output is a single
		// Debug.Log with the flags in sorted order.
		System.Collections.Generic.List<string> sorted_flags = Singleton<GameState>.Instance.flags.ToList();
		sorted_flags.Sort();

		foreach ( var flagName in sorted_flags )
		{
			flags += string.Format("{0} - {1}\n", flagName, GameState.Instance.GetFlag(flagName));
		}

		Debug.Log(flags);
	}

	[ConsoleCommand("print_hero_refcount", "Print all gameplay flags and corresponding values.")]
	public static void Command_PrintHeroRefcount( string[] vals )
	{
		var refcounts = "HERO REF COUNT:\n";

		foreach ( var heroStat in GameState.Instance.GetAllHeroes() )
		{
			// Writes one line for each non-null referenced resource of each hero, with its ref
			// count and debug name.
			foreach ( var resref in heroStat.record.GetReferencedResources() )
			{
				if ( resref != null )
				{
					refcounts += string.Format("{0} - {1} : {2}\n", heroStat.record.id, resref.refCount, resref.debugName );
				}
			}
		}

		Debug.Log(refcounts);
	}
	
	[ConsoleCommand("complete_story", "Complete story for current save and save value")]
	public static void Command_CompleteStory(string[] vals) {
        GameState.Instance.CompleteStory();
	}

	[ConsoleCommand("reset_perk_points", "Resets hero perks to number appropriate to current level")]
	public static void Command_ResetHeroesPerkPoints( string[] vals )
	{
		foreach ( var heroStat in GameState.Instance.GetAllHeroes() )
		{
			// Uses maxLevelAchieved rather than the current level, so a hero forced to a lower
			// level keeps the points for its highest level.
			heroStat.ResetPerkPointsToLevel(heroStat.maxLevelAchieved);
		}
	}

	[ConsoleCommand("hero_max_perks", "Gives hero max perks. Usage: hero_max_perks [heroId]")]
	public static void Command_HeroMaxPerkPoints( string[] vals )
	{
        // Requires exactly one argument. The id must resolve and its record must report IsHero;
        // otherwise a message is logged.
        if (vals.Length == 1) {
            var heroId = vals[0];
            FighterStats heroStat = GameState.Instance.GetFighterStats(heroId, true);
            if (heroStat != null && heroStat.record.IsHero() )
            {
                heroStat.AddPerkPoints(GlobalVars.Instance.maxPerkPoints);
            }
            else
            {
                Debug.LogFormat("Supplied Hero ID " + heroId + " is not a hero!");
            }
        }
        else
        {
            Debug.LogFormat("hero_max_perks [heroId]");
        }
	}

	[ConsoleCommand("heroes_max_perks", "Gives all heroes max perks.")]
	public static void Command_HeroesMaxPerkPoints( string[] vals )
	{
		// Applies to every hero that GetAllHeroes returns, not only to the party.
		foreach ( var heroStat in GameState.Instance.GetAllHeroes() )
		{
			heroStat.AddPerkPoints(GlobalVars.Instance.maxPerkPoints);
		}
	}
	
	[ConsoleCommand("turn_in_fish", "Turns in fish for shadow coin")]
	public static void Command_TurnInFish( string[] vals )
	{
		GameState.Instance.TurnInFish();
	}

	[ConsoleCommand("unlock_all_skins", "Unlocks all hero skins")]
	public static void Command_UnlockAllSkins( string[] vals )
	{
        foreach (FighterStats heroStat in GameState.Instance.GetAllHeroes())
        {
            // Unlocks skin indices 1 and 2 on each hero's record; index 0 is left alone.
            for (int i = 1; i < 3; i++)
            {
                heroStat.record.UnlockSkin(i);
            }
        }
	}

	[ConsoleCommand("catch_all_fish", "Unlocks all hero skins")]
	public static void Command_CatchAllFish( string[] vals )
	{
		foreach (var fish in BaseRecord<FishRecord>.All )
		{
			// Calls RegisterCaughtFish with 1f on every FishRecord.
			fish.RegisterCaughtFish(1f);
		}
	}
}

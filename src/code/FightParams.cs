using BC;
using System.Collections.Generic;
using UnityEngine;
using System;

//==================================
/// <summary>
/// Data used to set up a battle.
/// 
/// This is allocated ahead of time by whick ever scene is going to trigger a Battle, 
/// setting all the params it knows about, then when the battle scene is loaded, it will look
/// up FightParams and fill out any missing elements via heuristics.
/// </summary>
public class FightParams : System.IComparable<FightParams>
{
	//---------------------------
	public FightParams()
	{
		Reset();
	}

	public List<string> enemyFighterIDs { get; set; }
	public List<FighterStats> enemyFighterStats { get; set; }
	public List<ItemLoot> victoryLoot { get; set; }
	public List<CombatEventParams> combatEventPrefabs { get; set; }
	public List<string> onVictoryEventNames { get; set; }
	public int goldReward { get; set; }
	public BCDungeon.EEncounterType encounterType { get; set; }

	public void Reset()
	{
		encounterType = BCDungeon.EEncounterType.Normal;

		// list of fightIDs we know we want to be in this battle. If nothing is specified here, 
		// the FightParams will try and auto-fill as much as needed
		enemyFighterIDs = new List<string>();
		enemyFighterStats = new List<FighterStats>();	// alternatively, monsters produced by a BattleGenerator.

		// all the loot generators to give the player after the battle. If nothing is specified, 
		// the system will hedge a guess on what's necessary.
		combatEventPrefabs = new List<CombatEventParams>();
		victoryLoot = new List<ItemLoot>();
		onVictoryEventNames = new List<string>();
		goldReward = 0;
	}

	public void AddFighter( FighterStats fighterStat )
	{
		// insert based on bodyType. Start at the front of the party.
        FighterRecord.BodyType type = fighterStat.record.bodyType;
		// The bound uses enemyFighterIDs while indexing enemyFighterStats. Both lists stay the
		// same length only because they are always inserted into together.
		for(int i = 0; i < enemyFighterIDs.Count; i++)
		{
            FighterRecord.BodyType insertType = enemyFighterStats[i].record.bodyType;
			// The list is kept in descending bodyType order. A newcomer goes ahead of equals, so
			// adding a 1 to [2,1] gives [2,1(new),1].
			if ( (int)type >= (int)insertType)
			{
				// found our guy. let's insert
				enemyFighterStats.Insert( i, fighterStat );
				enemyFighterIDs.Insert( i, fighterStat.record.id );
				return;
			}
		}

		// if we got here without inserting, we are a lesser creature and should fit at the back
		enemyFighterStats.Add(fighterStat);
		enemyFighterIDs.Add(fighterStat.record.id);
	}

	public void GiveFightLoot(Inventory inventory)
	{
		// first, gold; it's straightforward.
		if (goldReward > 0)
		{
            float multiplier = GameState.Instance.GetGoldDropMultiplier();

			// Gold is floored after scaling: 25 × 1.5 = 37.5 gives 37.
			inventory.AddGold((int)Mathf.FloorToInt(goldReward * multiplier), true);
		}

		// next, all the planned loot givers
		if (victoryLoot != null)
		{
			foreach (ItemLoot il in victoryLoot)
			{
				il.GenerateLoot(null);
				il.TakeAll(inventory);
			}
		}

		// lastly, see if any of the enemies have loot
		foreach( FighterStats fighterStats in enemyFighterStats)
		{
            ItemLoot il = fighterStats.record.GetLootTable();

			if (il != null)
			{
                string fighterID = fighterStats.record.id;

                il.GenerateLoot(null);

                foreach( var instance in il.items )
                {
                    // Drop stats are counted here and again in GetFightItems for each generated
                    // item.
                    GameState.Instance.IncreaseGameplayStat("monsterDroppedLoot", fighterID, instance.record.id, instance.quantity);
                }

				il.TakeAll(inventory);
			}
		}
	}

    public int GetFightGold()
    {
        if( goldReward > 0 )
        {
            float multiplier = GameState.Instance.GetGoldDropMultiplier();

            // The cast truncates, which gives the same result as FloorToInt in GiveFightLoot for
            // positive amounts.
            return (int)(goldReward * multiplier);
        }

        return 0;
    }

    /// <summary>
    /// Collects the items without giving them to an inventory, but still records monster drop
    /// stats.
    /// </summary>
    public List<ItemInstance> GetFightItems()
    {
        List<ItemInstance> fightItems = new List<ItemInstance>(); 

        if (victoryLoot != null)
        {
            foreach (ItemLoot il in victoryLoot)
            {
                il.GenerateLoot(null);
                fightItems.AddRange( il.items );
            }
        }

        // lastly, see if any of the enemies have loot
        foreach (FighterStats fighterStats in enemyFighterStats)
        {
            ItemLoot il = fighterStats.record.GetLootTable();

            if (il != null)
            {
                string fighterID = fighterStats.record.id;

                il.GenerateLoot(null);

                foreach (var instance in il.items)
                {
                    GameState.Instance.IncreaseGameplayStat("monsterDroppedLoot", fighterID, instance.record.id, instance.quantity);
                }

                fightItems.AddRange( il.items );
            }
        }

        return fightItems;
    }

    public int CompareTo( FightParams other )
	{
		// Orders fights by enemy count, so Sort puts smaller fights first. List.Sort gives ties no
		// fixed order.
		return enemyFighterIDs.Count.CompareTo( other.enemyFighterIDs.Count );
	}

	//---------------------------
	// converts a list of encounterSpawnParams into a list of fights, which can be injected into BattleParams
	// trying to produce battles that always have 1-3 guys in them, and we kind of overfit, forcing more of them
	// if there's bonuses to give out.
	public static List<FightParams> BuildFightParamsFromSpawnParams( List<EncounterSpawnParams> spawnParamsList )
	{
		// We are trying to chunk up a lot of monsters into neatly divided fights
        List<FightParams> fights = new List<FightParams>();

		FightParams fight = new FightParams();

		// Count how many fighters we have
		int totalFighterCount = 0;
		foreach( EncounterSpawnParams spawnp in spawnParamsList )
		{
			// Counts fighterStats entries, while the loop below walks selectedFighterIDs.
			totalFighterCount += spawnp.fighterStats.Count;
		}
			
		int fightersAdded = 0;
		// Allow each fight to have ABOVE the normal maximum
		float maxFightersFocal = 3;
		// The target fight size is total/ceil(total/3). For 4 that is 2.0, giving fights of 2 and
		// 2. For 7 it is 2.333, and the rounded boundaries 2, 5 and 7 give 2, 3 and 2. Three or
		// fewer makes one fight.
		if( totalFighterCount > 3 )
		{
			// Get a close division of total fighter count with a max of 3 divisions. This will cause the number 
			// of fights to be 1/2/3 but not >3
			maxFightersFocal = ((float)totalFighterCount / Mathf.CeilToInt((float)totalFighterCount/3));
		}
		float maxFightersFocalAccum = maxFightersFocal;

		foreach( EncounterSpawnParams spawnP in spawnParamsList )
		{
			// find the encounterType with the highest priority
			if (spawnP.encounterType > fight.encounterType)
				fight.encounterType = spawnP.encounterType;

			// A group's whole gold goes to the fight open when the group starts. It is not divided
			// when the group is split.
			fight.goldReward += spawnP.GetGoldRewardValue();
			fight.onVictoryEventNames.Add(spawnP.onVictoryEventName);

			if ( spawnP.loot != null )
				fight.victoryLoot.Add( spawnP.loot );

			foreach( CombatEventParams cep in spawnP.combatEventPrefabs )
			{
				fight.combatEventPrefabs.Add( cep );
			}

			// dump all the fighters in.
			// NOTE! We make a heuristic choice as to encounter breaks, assuming that 2 and 3 man encounters will be preferred
			// to single encounters.
			for ( int i = 0; i < spawnP.selectedFighterIDs.Count; ++i )
			{	
				fight.AddFighter( spawnP.fighterStats[i] );
				// Boundaries are rounded from the running float target, so fight sizes differ by
				// at most one.
				if(++fightersAdded >= Mathf.RoundToInt(maxFightersFocalAccum))
				{
					maxFightersFocalAccum += maxFightersFocal;
					fights.Add( fight );
					fight = new FightParams();

					// If we have more monsters of this type to go, don't lose the event
					if( i < spawnP.selectedFighterIDs.Count-1)
					{
						foreach( CombatEventParams cep in spawnP.combatEventPrefabs )
						{
							fight.combatEventPrefabs.Add( cep );
						}
						fight.onVictoryEventNames.Add(spawnP.onVictoryEventName);
						if ( spawnP.loot != null )
							fight.victoryLoot.Add( spawnP.loot );
					}
				}
			}
		}

		// Stuff any leftover battles into the last fight of the set
		if((fight != null) && (fight.enemyFighterIDs.Count < 3) && (fight.enemyFighterIDs.Count > 0))
		{
			fights.Add( fight );
		}

		fights.Sort();
		return fights;
	}
}

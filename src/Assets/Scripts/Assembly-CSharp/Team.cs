/*
 * Groups the combat fighters on one side, along with their faction and whether the AI or the local
 * player controls them. Add keeps the list sorted by spawn point, so fighters are visited in spawn
 * order and selection helpers break ties in that order. Queries report liveness, pick random or
 * weakest living fighters, and expose a read-only view of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Team {
	public enum Control {
		AI,
		LOCAL_PLAYER,
		/// <summary>
		/// Alias, so PLAYER and LOCAL_PLAYER compare equal.
		/// </summary>
		PLAYER = LOCAL_PLAYER
	}
	
	public enum Faction {
		EITHER,
		LEFT,
		RIGHT,
        NONE,
		/// <summary>
		/// Alias, so None and NONE compare equal.
		/// </summary>
		None = NONE
	}

	private List<CombatFighter> mFighters;
	private Team.Faction mFaction;
	private Team.Control mControl;
	
	public Team(Team.Faction faction, Team.Control controlledBy) {
		mFighters = new List<CombatFighter>();
		mFaction = faction;
		mControl = controlledBy;
	}
	
	/// <summary>
	/// Disables each fighter before destroying its game object, then empties the list.
	/// </summary>
	public void Clear() {
		foreach (CombatFighter f in mFighters) {
			f.enabled = false;
			UnityEngine.Object.Destroy(f.gameObject);
		}
		mFighters.Clear();
	}
	
	public bool IsAlive() {
		foreach (CombatFighter f in mFighters) {
			if (f.IsAlive()) {
				return true;
			}
		}
		return false;
	}
	
	public int GetAliveCount() {
		int count = 0;
		foreach (CombatFighter f in mFighters) {
			if (f.IsAlive()) {
				count++;
			}
		}
		return count;
	}

	public bool IsStillFighting() {
		foreach (CombatFighter f in mFighters) {
			if (f.IsStillFighting()) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns null when no living fighter remains other than excludeMe.
	/// </summary>
	public CombatFighter GetRandomLivingFighter(CombatFighter excludeMe = null) {
		List<CombatFighter> livingFighters = this.mFighters.Where(x => x.IsAlive() && x != excludeMe).ToList<CombatFighter>();
		
		if (livingFighters.Count > 0) {
			return livingFighters[UnityEngine.Random.Range(0, livingFighters.Count)];
		}
		
		return null;
	}
	
	public CombatFighter GetRandomFighter() {
		if (mFighters.Count > 0) {
			return mFighters[UnityEngine.Random.Range(0, mFighters.Count)];
		}
		return null;
	}
	
	/// <summary>
	/// The strict less-than keeps the earliest fighter in spawn order when health values tie.
	/// </summary>
	public CombatFighter GetLowestHealthLivingFighter() {
		if (this.IsAlive())
        {
            float minHealth = Single.MaxValue;
			CombatFighter lowestHealthFighter = null;

			foreach (CombatFighter cf in this.fighters)
			{
				if (cf.IsAlive() && (cf.stats.health < minHealth))
				{
					minHealth = cf.stats.health;
					lowestHealthFighter = cf;
				}
			}

			return lowestHealthFighter;
		}
		
		return null;
	}
	
	/// <summary>
	/// Compares healthPercent, so a large fighter at 40 of 200 (20%) is chosen over a small one at
	/// 30 of 50 (60%).
	/// </summary>
	public CombatFighter GetLowestPercentHealthLivingFighter() {
		if (this.IsAlive())
        {
            float minHealthPercent = Single.MaxValue;
			CombatFighter lowestHealthFighter = null;

			foreach (CombatFighter cf in this.fighters)
			{
				if (cf.IsAlive() && (cf.stats.healthPercent < minHealthPercent))
				{
					minHealthPercent = cf.stats.healthPercent;
					lowestHealthFighter = cf;
				}
			}

			return lowestHealthFighter;
		}
		
		return null;
	}

    public void Add(CombatFighter fighter) {
	    fighter.team = this;
	    mFighters.Add(fighter);
		
		// select fighters in the order they were spawned
		mFighters.Sort(delegate(CombatFighter x, CombatFighter y) {
			// Sorts ascending by spawnPointIndex. List.Sort is not stable, so fighters sharing an
			// index may swap.
			return x.spawnPointIndex - y.spawnPointIndex;
		});
    }

    public void Remove(CombatFighter fighter) {
	    mFighters.Remove(fighter);
    }
	
	public IList<CombatFighter> fighters {
		// The read-only wrapper shows later Add and Remove calls but does not allow changes
		// through it.
		get { return mFighters.AsReadOnly(); }
	}
	
	public Team.Faction faction {
		get { return mFaction; }
	}
	
	public Team.Control control {
		get { return mControl; }
	}
}

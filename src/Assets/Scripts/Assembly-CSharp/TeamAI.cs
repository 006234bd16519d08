/*
 * Drives an AI-controlled team in combat. Each frame Update checks whether the fighter that is
 * ready to act belongs to this team. After a think-time countdown it picks an ability by weight or
 * at random, then picks a target from PossibleTargets. PossibleTargets applies buff filters and
 * taunt priority to enemies and adds valid allies. The think timer is shared by the whole team and
 * is reset only after a successful cast.
 */
using System;
using System.Collections.Generic;
using BC;
using UnityEngine;

public class TeamAI {
	private Team mTeam;
	private Team mEnemyTeam;
	private float mTimeUntilCast;

	public TeamAI(Team team, Team enemyTeam) {
		mTeam = team;
		mEnemyTeam = enemyTeam;
		mTimeUntilCast = Singleton<GlobalVars>.Instance.combatAICastThinkTime;
	}

	public Team team {
		get {
			return mTeam;
		}
	}

	/// <summary>
	/// checkResourceCost chooses between CanCast, which also checks cost, and a bare target-type
	/// check.
	/// </summary>
	public List<CombatFighter> PossibleTargets(AbilityInstance abilityInstance, CombatFighter caster, bool checkResourceCost) {
		List<CombatFighter> result = new List<CombatFighter>();
		
		if (abilityInstance.record.TargetsEnemies()) {
			float maxTaunt = Single.MinValue;
			foreach (CombatFighter enemy in mEnemyTeam.fighters) {
				if (!MyExtensionMethods.Blank(abilityInstance.record.aiTargetHasBuff) && !enemy.stats.HasBuff(abilityInstance.record.aiTargetHasBuff)) {
					continue;
				}
				
				if (!MyExtensionMethods.Blank(abilityInstance.record.aiTargetDoesntHaveBuff) && enemy.stats.HasBuff(abilityInstance.record.aiTargetDoesntHaveBuff)) {
					continue;
				}
				bool isValidTargetType = 
					checkResourceCost ? caster.CanCast(abilityInstance, enemy) : caster.IsValidTargetType(abilityInstance.record, enemy);

				if (isValidTargetType) {
					result.Add(enemy);
					maxTaunt = Mathf.Max(maxTaunt, enemy.stats.taunt);
				}
			}
			
			// Only enemies with the highest taunt survive. For example, taunts 0, 5 and 5 leave
			// the two at 5. This runs before friendlies are added, so taunt never filters allies.
			result.RemoveAll(x => !(x.stats.taunt == maxTaunt));
		}
	
		if (abilityInstance.record.TargetsFriendlies()) {
			foreach (CombatFighter friendly in mTeam.fighters) {
				bool isValidTargetType = 
					checkResourceCost ? caster.CanCast(abilityInstance, friendly) : caster.IsValidTargetType(abilityInstance.record, friendly);

				if (isValidTargetType) {
					result.Add(friendly);
				}
			}
		}
		
		return result;
	}

	public CombatFighter ChooseRandomTarget(AbilityInstance abilityInstance, CombatFighter caster, bool checkResourceCost) {
		List<CombatFighter> targets = PossibleTargets(abilityInstance, caster, checkResourceCost);
		if (targets.Count == 0) {
			return null;
		}
		
		return targets[UnityEngine.Random.Range(0, targets.Count)];
	}

	/// <summary>
	/// Target validity is checked without resource cost. A proposed target that is still valid is
	/// kept; otherwise a random valid one replaces it.
	/// </summary>
	public CombatFighter VerifyOrReplaceTarget(AbilityInstance abilityInstance, CombatFighter caster, CombatFighter proposedTarget) {
		List<CombatFighter> targets = PossibleTargets(abilityInstance, caster, false);
		if (targets.Count == 0) {
			return null;
		}
		
		if (targets.Contains(proposedTarget)) {
			return proposedTarget;
		}
			
		return targets[UnityEngine.Random.Range(0, targets.Count)];
	}

	public void Update() {
		CombatFighter fighter = BattleManager.Instance.GetReadyFighter();
		// Only the ready fighter of this team acts; another team's ready fighter is left alone.
		if (fighter != null && fighter.team == mTeam) {
			if (Singleton<GlobalVars>.Instance.combatDisableAI) {
				fighter.Pass(Singleton<GlobalVars>.Instance.combatDefaultPassTime);
				fighter.selected = false;
				return;
			}

			fighter.selected = true;
			mTimeUntilCast -= Time.deltaTime;
			// If the cast fails, the timer is not reset, so the attempt repeats on the next frame
			// without waiting again.
			if (mTimeUntilCast <= 0) {
				AbilityInstance abilityInstance = ChooseRandomAbilityInstance(fighter);
				if (abilityInstance == null) {
					fighter.Pass(Singleton<GlobalVars>.Instance.combatDefaultPassTime);
					return;
				}
		
				CombatFighter cf = ChooseRandomTarget(abilityInstance, fighter, true);
				if (cf != null) {
					if (fighter.Cast(abilityInstance, cf)) {
						fighter.selected = false;
						mTimeUntilCast = Singleton<GlobalVars>.Instance.combatAICastThinkTime;
					}
				}
			}
		}
	}

	private AbilityInstance ChooseRandomAbilityInstance(CombatFighter f) {
		List<AbilityInstance> listItems = new List<AbilityInstance>(f.abilityInstances);
		// Drops abilities that cannot be cast or have no valid target that can be paid for.
		listItems.RemoveAll(x => !f.CanCast(x) || this.PossibleTargets(x, f, true).Count == 0);
		
		if (listItems.Count == 0) {
			return null;
		}
		
		if (listItems.Count == 1) {
			return listItems[0];
		}
		
		int totalWeight = 0;
		foreach (AbilityInstance ai in listItems) {
			if (ai.record.aiWeight < 0) {
				// A negative weight returns that ability at once, before any random pick; the
				// first such ability in list order wins.
				return ai;
			}
			
			totalWeight += ai.record.aiWeight;
		}
		
		// let's make sure AI uses skills more evenly than just using random selection
		if (this.team.faction == Team.Faction.LEFT)
		{
			if (listItems.Count>0)
			{
				int i = UnityEngine.Random.Range(0, listItems.Count);
				// do not use Escape unless this is the last ability AI can cast			
				while (listItems[i].record.cardType == AbilityRecord.CardType.Flee && listItems.Exists(x => x.record.cardType != AbilityRecord.CardType.Flee))
					i = UnityEngine.Random.Range(0, listItems.Count);
				return listItems[i];
			}
		}
		else
		{
			// Weighted pick. With weights 1 and 3, totalWeight is 4 and rand is 0–3. A rand of 0
			// gives 0-1=-1, which picks the first ability. A rand of 2 gives 1, then 1-3=-2, which
			// picks the second.
			int rand = UnityEngine.Random.Range(0, totalWeight);
			for (int i=0; i<listItems.Count; i++) {
				AbilityInstance ai = listItems[i];

				rand -= ai.record.aiWeight;
				if (rand < 0 || i == listItems.Count) {
					return ai;
				}
			}
		}
		
		// Reached when every weight is zero: rand starts at 0 and never goes negative, so null is
		// returned and Update passes the turn.
		return null;
	}
}

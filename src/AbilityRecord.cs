/*
 * Defines the data record for a combat ability or card: its card type, targeting, costs, timings,
 * AI hints, visual effects and sixteen trigger code snippets. After loading, OnCreationComplete
 * evaluates the trigger snippets and gathers the buffs and effects they name into
 * triggersApplyBuffs and triggersSpawnEffects. GetReferencedCombatResources walks the card
 * effects, the dash effect, those gathered effects and the gathered buffs to list their resources.
 * Consumable abilities add references to all of these when they are created. Small query methods
 * answer targeting, tag and card-type questions for callers.
 */
using BC;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRecord : BaseRecord<AbilityRecord>
{
	public enum AIUseConditions
	{
		None,
		HasAllyCorpse,
		HasLivingAlly,
		HasHalfDeadAlly
	}

	public enum AbilityTriggerTarget
	{
		Unchanged,
		Selected,
		SelectedAllies,
		UnselectedAlliesOfTarget,
		RandomNearby,
		CurrentPlusNearby,
		Source,
		SourceAllies,
		SourceAlliesNotSelf,
		SourceLowestHealthAlly,
		SourceLowestPercentHealthAlly,
		RandomEnemy,
		RandomAlly,
		RandomAllyNotSelf,
		RandomNotSelf,
		Random,
		RandomEnemyIncludingDead,
		All,
		AllNotSelf,
		/// <summary>
		/// None is an alias with the same underlying value as Unchanged, so the two names compare
		/// equal.
		/// </summary>
		None = Unchanged
	}

	public enum AnimTrigger
	{
		None,
		Buff,
		Buff02,
		Buff03,
		Buff04,
		Buff05,
		Interact,
		Item,
		ItemBomb,
		Attack01,
		Attack02,
		Attack03,
		Attack04,
		Attack05,
		Attack06,
		Attack07,
		Attack08,
		Attack09,
		Attack10,
		Attack12,
		Attack13,
		Attack14,
		Attack15,
		BattleBurst,
		BattleBurst02,
		BattleBurst03,
		Flee
	}

	public enum ApproachType
	{
		None,
		TargetApproachNode,
		TeamCenter,
		WorldCenter
	}

	public enum CardType
	{
		None,
		Item,
		Ability,
		BattleBurst,
		Flee
	}

	public enum AbilityEffectType
	{
		Attack,
		Heal,
		Buff,
		Debuff,
		Special
	}

	public enum TargetType
	{
		Enemy,
		EnemyTeam,
		Friendly,
		FriendlyDead,
		FriendlyTeam,
		FriendlyNotSelf,
		Self
	}

	public CardType cardType;

	public AbilityEffectType effectType;

	public LocString name;

	public int requiredLevel;

	public int maxLevel;

	public ProgressionRecord requiredProgression;

	public PerkRecord requiredPerk;

	public PerkRecord disallowedPerk;

	public LocString description;

	public LocString flavorText;

	public Color headerColor;

	public ResourceRef<Sprite> portrait;

	public ResourceRef<Sprite> frameSprite;

	public TargetType targetType;

	public ApproachType approachType;

	public AnimTrigger animTrigger;

	public CombatEffectRecord playOnTargetSelectionEffect;

	public CombatEffectRecord cardEffect;

	public CombatEffectRecord cardEffect02;

	public CombatEffectRecord cardEffect03;

	public CombatEffectRecord cardEffect04;

	public CombatEffectRecord cardEffect05;

	public CombatEffectRecord cardEffect06;

	public CombatEffectRecord cardEffect07;

	public CombatEffectRecord cardEffect08;

	public CombatEffectRecord cardEffect09;

	public CombatEffectRecord cardEffect10;

	public CombatEffectRecord cardEffect11;

	public CombatEffectRecord cardEffect12;

	public CombatEffectRecord dashEffect;

	public string wwiseEvent01;

	public string wwiseEvent02;

	public string wwiseEvent03;

	public string wwiseEvent04;

	public float energyCost;

	public float consumesAllRedManaUpTo;

	public float limitCost;

	public float cooldownTime;

	public float recoveryTime;

	public float castTime;

	public CodeSnippet castTrigger;

	public CodeSnippet abilityTrigger01;

	public CodeSnippet abilityTrigger02;

	public CodeSnippet abilityTrigger03;

	public CodeSnippet abilityTrigger04;

	public CodeSnippet abilityTrigger05;

	public CodeSnippet abilityTrigger06;

	public CodeSnippet abilityTrigger07;

	public CodeSnippet abilityTrigger08;

	public CodeSnippet abilityTrigger09;

	public CodeSnippet abilityTrigger10;

	public CodeSnippet abilityTrigger11;

	public CodeSnippet abilityTrigger12;

	public CodeSnippet abilityTrigger13;

	public CodeSnippet abilityTrigger14;

	public CodeSnippet abilityTrigger15;

	public CodeSnippet abilityTrigger16;

	public CodeSnippet selectTarget01;

	public CodeSnippet selectTarget02;

	public bool isConsumable;

	public bool allowDeathDuringCustomCamera;

	public List<AIUseConditions> aiUseConditions = new List<AIUseConditions>();

	/// <summary>
	/// Defaults to 1 when the data does not set it.
	/// </summary>
	public int aiWeight = 1;

	public List<CombatPhaseRecord> aiUsesInThesePhases = new List<CombatPhaseRecord>();

	public string aiTargetHasBuff;

	public string aiTargetDoesntHaveBuff;

	public bool omitFromBestiary;

	/// <summary>
	/// Rebuilt by OnCreationComplete from applyBuff trigger snippets; any contents present before
	/// that call are cleared first.
	/// </summary>
	public List<CombatBuffRecord> triggersApplyBuffs = new List<CombatBuffRecord>();

	/// <summary>
	/// Rebuilt by OnCreationComplete from the effect arguments of the trigger snippets, after being
	/// cleared.
	/// </summary>
	public List<CombatEffectRecord> triggersSpawnEffects = new List<CombatEffectRecord>();

	/// <summary>
	/// True only for the single-enemy and whole-enemy-team target types.
	/// </summary>
	public bool TargetsEnemies()
	{
		return targetType == TargetType.Enemy || targetType == TargetType.EnemyTeam;
	}

	/// <summary>
	/// Everything that is not Enemy or EnemyTeam counts as friendly, including FriendlyDead and
	/// Self.
	/// </summary>
	public bool TargetsFriendlies()
	{
		return !TargetsEnemies();
	}

	public bool TargetsTheDead()
	{
		return targetType == TargetType.FriendlyDead;
	}

	public override void OnCreationComplete()
	{
		// The three localized strings are built here from their field keys.
		name = CreateLocString("name");
		flavorText = CreateLocString("flavorText");
		description = CreateLocString("description");
		// Cleared before rebuilding so that a second call does not add the same buffs and effects
		// twice.
		triggersApplyBuffs.Clear();
		triggersSpawnEffects.Clear();
		// Only the sixteen abilityTrigger snippets are scanned; castTrigger and the two
		// selectTarget snippets are left out.
		CodeSnippet[] abilityTriggers = new CodeSnippet[]
		{
			abilityTrigger01, abilityTrigger02, abilityTrigger03, abilityTrigger04, abilityTrigger05, abilityTrigger06, abilityTrigger07, abilityTrigger08, abilityTrigger09, abilityTrigger10,
			abilityTrigger11, abilityTrigger12, abilityTrigger13, abilityTrigger14, abilityTrigger15, abilityTrigger16
		};
		// Each trigger is checked for a CombatEffectRecord under all four of these argument names,
		// so one snippet can contribute up to four effects.
		string[] effectArgNames = new string[4] { "impactEffect", "targetEffect", "absorbEffect", "projectileEffect" };
		CodeSnippet[] triggerSnippets = abilityTriggers;
		CombatBuffRecord buffRecord;
		foreach (CodeSnippet codeSnippet in triggerSnippets)
		{
			if (codeSnippet == null)
			{
				continue;
			}
			// Each snippet is evaluated with caching before its function name and arguments are
			// inspected.
			codeSnippet.Evaluate(0f, shouldCache: true);
			// Only snippets calling applyBuff contribute a buff, taken from their "buff" argument;
			// a missing buff is skipped.
			if (codeSnippet.functionName == "applyBuff")
			{
				buffRecord = codeSnippet.GetRecordArg<CombatBuffRecord>("buff", false);
				if (buffRecord != null)
				{
					triggersApplyBuffs.Add(buffRecord);
				}
			}
			// The effect arguments are checked for every snippet, whatever function it calls.
			string[] argNamesToCheck = effectArgNames;
			foreach (string argName in argNamesToCheck)
			{
				CombatEffectRecord effectRecord = codeSnippet.GetRecordArg<CombatEffectRecord>(argName, false);
				if (effectRecord != null)
				{
					triggersSpawnEffects.Add(effectRecord);
				}
			}
		}
		// Only consumable abilities take references here: first the portrait and frame sprite
		// through AddRefResources, then every combat resource of the effects and buffs gathered
		// above. Non-consumables return with no references taken.
		if (!isConsumable)
		{
			return;
		}
		AddRefResources();
		foreach (ResourceRefBase referencedCombatResource in GetReferencedCombatResources())
		{
			referencedCombatResource.AddRef();
		}
	}

	/// <summary>
	/// Only the two sprites are listed; combat effect resources are reported separately by
	/// GetReferencedCombatResources.
	/// </summary>
	public override IEnumerable<ResourceRefBase> GetReferencedResources()
	{
		yield return portrait;
		yield return frameSprite;
	}

	/// <summary>
	/// Yields all effect resources before any buff resources. Null effect or buff entries are
	/// skipped, and duplicate records in the lists are not filtered out.
	/// </summary>
	public IEnumerable<ResourceRefBase> GetReferencedCombatResources()
	{
		foreach (CombatEffectRecord cer in GetReferencedCombatEffectRecords())
		{
			if (cer == null) { continue; }
			foreach (ResourceRefBase rr in cer.GetReferencedCombatResources())
			{
				yield return rr;
			}
		}
		foreach (CombatBuffRecord cbr in triggersApplyBuffs)
		{
			if (cbr == null) { continue; }
			foreach (ResourceRefBase rr in cbr.GetReferencedCombatResources())
			{
				yield return rr;
			}
		}
	}

	/// <summary>
	/// Can yield null for unset effect fields; GetReferencedCombatResources skips those.
	/// </summary>
	private IEnumerable<CombatEffectRecord> GetReferencedCombatEffectRecords()
	{
		yield return playOnTargetSelectionEffect;
		yield return cardEffect;
		yield return cardEffect02;
		yield return cardEffect03;
		yield return cardEffect04;
		yield return cardEffect05;
		yield return cardEffect06;
		yield return cardEffect07;
		yield return cardEffect08;
		yield return cardEffect09;
		yield return cardEffect10;
		yield return cardEffect11;
		yield return cardEffect12;
		yield return dashEffect;
		foreach (CombatEffectRecord combatEffect in triggersSpawnEffects)
		{
			yield return combatEffect;
		}
	}

	/// <summary>
	/// IsAttack, IsHeal and IsArcane are decided by record tags, not by effectType.
	/// </summary>
	public bool IsAttack()
	{
		return HasTag("attack");
	}

	public bool IsHeal()
	{
		return HasTag("heal");
	}

	public bool IsArcane()
	{
		return HasTag("arcane");
	}

	/// <summary>
	/// Only Ability cards award burst; Item, BattleBurst, Flee, None and any other value return
	/// false.
	/// </summary>
	public bool CastingAwardsBurst()
	{
		switch (cardType)
		{
		default:
			return false;
		case CardType.Ability:
			return true;
		case CardType.Item:
		case CardType.BattleBurst:
		case CardType.Flee:
			return false;
		}
	}

	/// <summary>
	/// Decided by the "allowDeaths" tag.
	/// </summary>
	public bool AllowsDeathDuringCustomCamera()
	{
		return HasTag("allowDeaths");
	}

	/// <summary>
	/// The color key is "ability" followed by the lowercased effect type, so Heal looks up
	/// "abilityheal".
	/// </summary>
	public Color GetAbilityColor() 
	{
		return BehaviourSingleton<ColorManager>.Instance.GetColor(string.Format("ability{0}", effectType.ToString().ToLower()));
	}
}

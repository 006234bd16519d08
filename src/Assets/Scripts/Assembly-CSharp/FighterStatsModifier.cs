//FighterStatsModifier.cs
//This class holds fighter stat modifier values in order to encapsulate heroes status changes

using UnityEngine;
using BC;

/// <summary>
/// Holds values only. The constructor sets just active, so every other number starts at 0 and every
/// other flag at false until a caller assigns it.
/// </summary>
public class FighterStatsModifier
{

	public FighterStatsModifier()
	{
		active = true;
	}

	/// <summary>
	/// Starts true. The class itself never reads this or any other property.
	/// </summary>
	public bool active{get;set;}

	public float attackPowerMod{get;set;}
	public float magicPowerMod{get;set;}
	public float critDamagePercentMod { get; set; }
	public float critDamageTakenPercentMod { get; set; }
	public float tauntMod{get;set;}
	public float baseCritMod{get;set;}
	public float baseHasteMod{get;set;}
	public float baseEvadeMod 		{get;set;}    // raw, from gear
	/// <summary>
	/// These are stored independently of the base crit, haste and evade values. Nothing here
	/// derives one from the other.
	/// </summary>
	public float scaledCritMod{get;set;}
	public float scaledHasteMod{get;set;}
	public float scaledEvadeMod {get;set;}
	/// <summary>
	/// Although named as multipliers, these also start at 0 rather than 1.
	/// </summary>
	public float physicalDamageTakenMultiplier {get;set;}
	public float magicDamageTakenMultiplier {get;set;}
	public float physicalDefenseMod {get;set;}
	public float magicDefenseMod {get;set;}

	public float healingPercentMod 				{ get; set; }
	public float healingReceivedPercentMod { get; set; }    // change healing received percent
	public float damageShieldPercentMod { get; set; }
	public float hotPercentMod         { get; set; }
	public float overchargeCarryoverMod { get; set; }

	public float staminaMod { get; set; }
	public float willMod    { get; set; }
	public float goldDropRateMod { get; set; }
	public float xpRateMod { get; set; }
	public float stealthSpeedPercentMod { get; set; }
	
	public float bleedDamagePercentMod {get;set;}
	public float elementalDamagePercentMod {get;set;}
	
	public float manaToAPRatioMod {get;set;}
	public float armorToAPRatioMod { get; set; }
	public float staminaToAPRatioMod { get; set; }
	public float bonusAPWhileDamageShieldMod { get; set; }

	/// <summary>
	/// Whole-number counts, unlike the float modifiers around them.
	/// </summary>
	public int dungeonSkillMasteryMod {get;set;}
	public int dungeonSkillExpertMod {get;set;}

	/// <summary>
	/// Each of these flags defaults to false.
	/// </summary>
	public bool makeUntargetable {get;set;}
	public bool makeUnkillable {get;set;}
	public bool makeStunImmune 					{ get; set; }
	public bool stealthShader 					{ get; set; }
	public bool splitDamageWithAllies 					{ get; set; }
}

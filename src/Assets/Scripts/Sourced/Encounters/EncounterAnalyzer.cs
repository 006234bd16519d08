/*
 * Estimates how costly each listed encounter is for a fixed party by comparing base fighter stats.
 * Start runs three steps in order. InitParty sums the party's HP and attack and averages its
 * defense and recovery time into m_partyInfo. GenerateAndGatherData builds a matching
 * EncounterInfo for each encounter from the fighters its spawn tags match and scores it against
 * m_partyInfo, so InitParty must run first. OutputResults then logs one rounded HP-loss percentage
 * per encounter.
 */
using System.Collections.Generic;
using BC;
using UnityEngine;

namespace BCDungeon
{
public class EncounterAnalyzer : MonoBehaviour
{
    //---
    
	[SerializeField] private List<EncounterSpawnParams> m_encounterPrefabs = new List<EncounterSpawnParams>();
	/// <summary>
	/// Record IDs looked up with BaseRecord&lt;FighterRecord&gt;.Find; the party averages divide by
	/// this array's length.
	/// </summary>
	[SerializeField] private string[] m_partyMemberIds = new []
	{
	    "garrison",
	    "calibretto",
	    "gully"
	};
    
    //---
    
    public class EncounterInfo
    {
        /// <summary>
        /// The total fields are sums over fighters, the avg fields are means, and
        /// GenerateEncounterResults fills the two result fields.
        /// </summary>
        public float totalHP { get; set; }
        public float totalAttackPower { get; set; }
        public float avgRecoveryTime { get; set; }
        public float avgDefense { get; set; }
        
        public float resultTimeUnits { get; set; }
        public float resultHPLossPercentage { get; set; }
    }

    //---
    
    private EncounterInfo m_partyInfo = new EncounterInfo();
    private List<EncounterInfo> m_results = new List<EncounterInfo>();
    
    //---
    
    void Start()
    {
        InitParty();
        GenerateAndGatherData();
        OutputResults();
    }
    
    //---
    
    private void InitParty()
    {
        foreach (string memberId in m_partyMemberIds)
        {
            FighterRecord memberRecord = BaseRecord<FighterRecord>.Find(memberId);
            // HP is counted as ten per stamina point, the same scale used for encounter fighters.
            m_partyInfo.totalHP += memberRecord.staminaBase * 10f;
            m_partyInfo.totalAttackPower += memberRecord.attackPowerBase;
            m_partyInfo.avgDefense += memberRecord.physicalDefenseBase;
            m_partyInfo.avgRecoveryTime += memberRecord.baseRecoveryTime;
        }
        
        // With three members, mult is 1/3, so defenses of 6, 9 and 12 average to 9; HP and attack
        // stay as totals.
        float mult = 1f / m_partyMemberIds.Length;
        m_partyInfo.avgDefense *= mult;
        m_partyInfo.avgRecoveryTime *= mult;
    }
    
    //---
    
    private void GenerateAndGatherData()
    {
        foreach (EncounterSpawnParams spawnParams in m_encounterPrefabs)
        {
            //---
            
            EncounterInfo info = new EncounterInfo();
            foreach (STagEntry tagEntry in spawnParams.fighterSpawnTags) 
            {
                // The stats for one tag entry are averaged over every record its tags match,
                // giving one representative fighter per entry.
                List<FighterRecord> recordList = RecordUtil.ProcessTags<FighterRecord>(tagEntry.tags);
                
                float hp = 0f;
                float attackPower = 0f;
                float defense = 0f;
                float recoveryTime = 0f;
                foreach (FighterRecord rec in recordList)
                {
                    hp += rec.staminaBase * 10f;
                    attackPower += rec.attackPowerBase;
                    defense += rec.physicalDefenseBase;
                    recoveryTime += rec.baseRecoveryTime;
                }
                float mult = 1f / recordList.Count;
                
                // Each entry's averaged HP and attack are added, so totals grow with the number of
                // entries: two entries averaging 40 and 60 HP give a totalHP of 100.
                info.totalHP += hp * mult;
                info.totalAttackPower += attackPower * mult;
                info.avgRecoveryTime += recoveryTime * mult; // intentionally not weighted
                info.avgDefense += defense * mult; // not weighted!
            }
            
            // Defense and recovery were summed per entry above; dividing by the entry count turns
            // them into means over the entries.
            float mult2 = 1f / spawnParams.fighterSpawnTags.Count;
            info.avgRecoveryTime *= mult2; // since this was left unweighted, modify it after
            info.avgDefense *= mult2; // same as above
            
            //---
            
            GenerateEncounterResults(info);
            
            //---
            
            m_results.Add(info);
        }
    }
    
    /// <summary>
    /// Models the fight as a race: first the time the party needs to remove the encounter's HP,
    /// then the HP the encounter deals back in that time. Mitigation is max% × (1 −
    /// 1/(1+growth)^defense), so zero defense mitigates nothing, and higher defense approaches the
    /// max percent.
    /// </summary>
    private void GenerateEncounterResults(EncounterInfo encounter)
    {
        float mitigationPercent1 =
            (GlobalVars.Instance.combatDamageMitigationMaxPercent * .01f) * (1f -
                1f / Mathf.Pow(1f + GlobalVars.Instance.combatDamageMitigationGrowthRate, encounter.avgDefense));
        float inflictedAttackPower1 = m_partyInfo.totalAttackPower * (1f - mitigationPercent1);
        
        // Time is the encounter's HP divided by the party's mitigated attack per action, times the
        // party's recovery: 100 HP against 20 effective attack with recovery 2 gives 10 units.
        encounter.resultTimeUnits = encounter.totalHP / inflictedAttackPower1 * m_partyInfo.avgRecoveryTime;
            
        float mitigationPercent2 =
            (GlobalVars.Instance.combatDamageMitigationMaxPercent * .01f) * (1f -
                1f / Mathf.Pow(1f + GlobalVars.Instance.combatDamageMitigationGrowthRate, m_partyInfo.avgDefense));
        float inflictedAttackPower2 = encounter.totalAttackPower * (1f - mitigationPercent2);
        
        // The encounter acts time/recovery times: 10 units at recovery 5 gives 2 hits of 15
        // mitigated attack, or 30 HP, which is 20% of a 150 HP party.
        float encounterHPLoss = encounter.resultTimeUnits / encounter.avgRecoveryTime * inflictedAttackPower2;
        encounter.resultHPLossPercentage = encounterHPLoss / m_partyInfo.totalHP * 100f;
    }
    
    private void OutputResults()
    {
        string result = string.Empty;
        for (int i = 0; i < m_encounterPrefabs.Count; ++i)
        {
            // m_results is in the same order as m_encounterPrefabs, since one result is added per
            // spawn params in list order. Adding .5 before the int cast rounds the value, so 19.6
            // becomes 20.
            result += m_encounterPrefabs[i].name + ": "
                + ((int)(m_results[i].resultHPLossPercentage + .5f)).ToString() + " points.\n";
        }
        
        Debug.Log(result);
    }
    
    //---
}
}

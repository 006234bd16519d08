/*
 * Data record describing a tutorial. It holds a trigger type with a priority, up to three
 * condition type and value pairs (None being one of the condition types), and an FSM prefab
 * reference. GetReferencedResources reports that prefab as the record's only referenced resource.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialRecord : BaseRecord<TutorialRecord>
{
	public enum TutorialTriggerType
	{
		PartyChanged,
		EnterCombat,
		EnterWorldMap,
		EnterDungeon,
		GenerateOvercharge,
		BurstAvailable,
		EnterFishing,
		FishOnLine,
		ReceivedBuff
	}
	public enum TutorialConditionType
	{
		None,
		HasHero,
		HasItem,
		FlagSet,
		InCombat
	}
	
	public int triggerPriority;
	public TutorialTriggerType triggerType;

	public TutorialConditionType conditionType1;
	public string conditionValue1;

	public TutorialConditionType conditionType2;
	public string conditionValue2;

	public TutorialConditionType conditionType3;
	public string conditionValue3;

	public BC.ResourceRef<GameObject> fsmPrefab;

	public override IEnumerable<BC.ResourceRefBase> GetReferencedResources()
	{
		yield return fsmPrefab;
	}
}

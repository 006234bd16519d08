/*
 * Defines initiative buffs and picks one at random, weighted by each entry's weight, from a
 * singleton list registered in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class InitiativeBuffInfo
{
	public enum Type
	{
		None,
		Heal,
		AttackDamage,
	}
	public Type type;
	public float param;
	public Sprite icon;
	public float weight = 1f;

	public InitiativeBuffInfo(){}
}

public class InitiativeBuffInfoList: BehaviourSingleton<InitiativeBuffInfoList>
{
	public List<InitiativeBuffInfo> initiativeBuffs = new List<InitiativeBuffInfo>();

	private float mTotalWeight= 0f;

	void Awake()
	{
		BehaviourSingleton<InitiativeBuffInfoList>.RegisterSingletonInstance(this);
	}

	void OnDestroy ()
	{
		BehaviourSingleton<InitiativeBuffInfoList>.DeregisterSingletonInstance(this);
	}

	public InitiativeBuffInfo GetRandom()
	{
		// Rolls in [0, total] and subtracts weights in list order until the roll drops to zero or
		// below; e.g. weights 1, 2, 1 with a roll of 2.5 go to 1.5, then -0.5, returning the
		// second entry. An empty list returns null.
		float then = Random.Range(0f, GetTotalWeight());
		foreach ( InitiativeBuffInfo info in initiativeBuffs )
		{
			then -= info.weight;
			if ( then <= 0f )
			{
				return info;
			}
		}
		return null;
	}

	float GetTotalWeight()
	{
		// The total is summed only while it is still zero, so it is computed on the first call and
		// reused afterwards.
		if ( mTotalWeight == 0f )
		{
			foreach ( InitiativeBuffInfo info in initiativeBuffs )
			{
				mTotalWeight += info.weight;
			}
		}
		return mTotalWeight;	
	}
}

public class InitiativeBuffInstance
{
	public InitiativeBuffInfo info;
	public int slot;
	
	public InitiativeBuffInstance () {}

	public override string ToString()
	{
		return string.Format("buff({0})", info.type.ToString());
	}
}

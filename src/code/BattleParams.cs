using System.Collections.Generic;

//==================================
/// <summary>
/// Data given to the Battle Scene for it to use when starting.
/// </summary>
public class BattleParams : Singleton<BattleParams>
{
	//---------------------------
	public enum Result
	{
		None,
		Victory,
		Defeat,
		Flee,
		BattleArena,
		/// <summary>
		/// These are aliases of None with the same value, so no comparison can tell them apart.
		/// </summary>
		INCOMPLETE = None,
		Unfinished = None,
	}

    /// <summary>
    /// BattleRewards is a struct held in a field, so rewards.Reset() changes it in place. A copy
    /// gets its own numbers but shares the items list.
    /// </summary>
    public struct BattleRewards
    {
        public int xp { get; set; }
        public int gold { get; set; }
        public int shadowCoin { get; set; }
        public List<ItemInstance> items { get; set; }

        public void Reset()
        {
            xp = 0;
            gold = 0;
            shadowCoin = 0;
            items = new List<ItemInstance>();
        }
    }

	//---------------------------
	private List<FightParams> m_fights;

    public List<FightParams> fights
	{
		get
		{
			return m_fights;
		}

		set
		{
			m_fights = value;

			// update our encounterType with the heighest priority one
			encounterType = BCDungeon.EEncounterType.Normal;
			foreach( FightParams fightParams in m_fights)
			{
				if (fightParams.encounterType > encounterType)
					encounterType = fightParams.encounterType;
			}
		}
	}

	public BCDungeon.EEncounterType encounterType { get; private set; }
	public FighterStats activePlayerFighter { get; set; }

    public bool needsLoading = false;
    public string combatSceneOverride = string.Empty;
    public string returnToSceneName = string.Empty;
    public string launchedFromMapNodePath = string.Empty;

	public Result result = Result.None;

	//adding a default constructor to BattleParams since it has no null checks and breaks because fights is null.
	public BattleParams()
	{
		// Set through the property before Reset, because Reset calls fights.Clear().
		fights = new List<FightParams>(); 
		Reset();
	}

	public BattleRewards rewards = new BattleRewards();
	
	public void Reset()
	{
		encounterType = BCDungeon.EEncounterType.Normal;
		activePlayerFighter = null;
		returnToSceneName = string.Empty;
        combatSceneOverride = string.Empty;
        launchedFromMapNodePath = string.Empty;
        result = Result.None;
        rewards.Reset();
        // The list is emptied in place, so anyone holding the same list sees it empty.
        fights.Clear();
    }
}

/*
 * Scene singleton that keeps one DungeonFighter per party hero, starts and ends dungeon combat,
 * and settles the enemy AIs involved once a fight is over. Start spawns the fighters and waits
 * until every room of the current dungeon has loaded. Only then does it announce the dungeon,
 * optionally show the help menu, and subscribe to party changes. LaunchEncounter hands
 * BattleTransition a callbacks object carrying the AIs to handle. Update watches the shared
 * BattleParams and resets them when a battle reports a result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BC;

public class DungeonManager : BehaviourSingleton<DungeonManager> {

	#region Fighter data

	/// <summary>
	/// One entry per spawned fighter, each a child of this object; OnPartyChanged keeps it matched
	/// to the party's FighterStats by reference.
	/// </summary>
	private List<DungeonFighter> mFighters = new List<DungeonFighter>();
	public List<DungeonFighter> fighters { get { return mFighters; } }

	public List<string> fighterIDs;
	public GameObject fighterPrefab;

	#endregion

	#region Monobehaviour functions

	void Awake(){
		RegisterSingletonInstance(this);
	}

	IEnumerator Start() {
		List<FighterStats> heroesInParty = Singleton<GameState>.Instance.GetPartyHeroes();
		foreach (FighterStats _fighterStats in heroesInParty) {
			SpawnFighter(_fighterStats);
		}

        // Polled once per frame, so the startDungeon event and the help menu wait until
        // allRoomsLoaded is true.
        while (!BCDungeon.DungeonMaster.Instance.currentDungeon.allRoomsLoaded)
        {
            yield return null;
        }

		Singleton<SimpleEventSystem>.Instance.NotifyEvent("startDungeon");
		if( Singleton<GlobalVars>.Instance.showHelpScreenOnDungeonStart ) {
			yield return new WaitForSeconds(Singleton<GlobalVars>.Instance.showDungeonMenuDelayTimeSeconds);
			UIBehaviourSingleton<DungeonPauseMenu>.Instance.ShowMenu(true, true);
		}

		// The listener is registered only at the end of Start, so party changes made before this
		// point are not applied to mFighters.
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("partyChanged", OnPartyChanged);
    }

	void OnDestroy(){
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("partyChanged", OnPartyChanged);
		DeregisterSingletonInstance(this);
	}

	public void LaunchEncounter(bool isComboFight, List<DungeonAI> deleteTheseAIs = null){
		Debug.Log("LaunchEncounter");

        AkSoundEngine.PostEvent("dungeon_pause_audio",gameObject);
        AkSoundEngine.PostEvent("pause_props", gameObject);

        var k = new DungeonBattleTransitionCallbacks();
		k.deleteTheseAIs = deleteTheseAIs;

		// Stores the current scene name in BattleParams so the battle knows which scene to return
		// to.
		Singleton<BattleParams>.Instance.returnToSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

		// The number of queued fights in BattleParams is passed along with the callbacks that
		// drive the dungeon side of the transition.
		BehaviourSingleton<BattleTransition>.Instance.Go(Singleton<BattleParams>.Instance.fights.Count, k);
		Singleton<SimpleEventSystem>.Instance.NotifyEvent("startCombat");
	}

	void Update(){
		// Checked every frame; the shared params are reset as soon as a result appears, and
		// endCombat is then sent.
		if(Singleton<BattleParams>.Instance.result != BattleParams.Result.Unfinished) {
			Singleton<BattleParams>.Instance.Reset();
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("endCombat");
		}
	}

	#endregion

	#region Upkeep

	/// <summary>
	/// Draws random records until one has no faction or the given faction, with no limit on tries.
	/// It only returns if at least one such record exists. Random.Range with ints excludes the
	/// upper bound, so the index stays inside All.
	/// </summary>
	private FighterRecord RandomFighterInfo(Team.Faction faction) {
		while(true) {
			FighterRecord _f = BaseRecord<FighterRecord>.All[Random.Range(0, BaseRecord<FighterRecord>.Count)];
			if(_f.faction == Team.Faction.None || _f.faction == faction) {
				return _f;
			}
		}
	}

	private void OnPartyChanged(GenericContainer data) {
		List<FighterStats> _stats = Singleton<GameState>.Instance.GetPartyHeroes();

		//Remove records of fighters that are no longer.
		for(int i = mFighters.Count - 1; i >= 0; i--) {
			if(!_stats.Contains(mFighters[i].stats)) {
				mFighters.RemoveAt(i);
			}
		}

		//Add fighter records for stats that don't already have fighters.
		for(int i = 0; i < _stats.Count; i++) {
			bool _is_present = false;
			foreach(DungeonFighter _f in mFighters) {
				if(_f.stats == _stats[i]) {
					_is_present = true;
					break;
				}
			}
			if(!_is_present) {
				SpawnFighter(_stats[i]);
			}
		}
	}

	private DungeonFighter SpawnFighter(FighterStats fighterStats){
		GameObject _obj = new GameObject("DungeonFighter");
		_obj.transform.parent = transform;
		var _fighter = _obj.AddComponent<DungeonFighter>();

		// SetInfo runs before Reset, so the reset works on the new stats.
		_fighter.SetInfo(fighterStats);
		_fighter.Reset();
		mFighters.Add(_fighter);
		return _fighter;
	}

	#endregion

	/// <summary>
	/// Callbacks that BattleTransition invokes around a dungeon battle; deleteTheseAIs holds the
	/// enemy AIs of this encounter and may be null.
	/// </summary>
	private class DungeonBattleTransitionCallbacks : BattleTransition.Callbacks {
		public List<DungeonAI> deleteTheseAIs { get; set; }

		public override void EarlyCallback ()
		{
			// Turns off aggro on the encounter's AIs so they do not start another fight during the
			// transition.
			if(deleteTheseAIs != null) {
				foreach(var ai in deleteTheseAIs) {
					ai.DisableAggro();
				}
			}
		}

		public override void LoadBattleCallback ()
		{
			BCDungeon.DungeonMaster.Instance.EnterCombatScene();
		}

		public override bool IsLoadComplete ()
		{
			// Reports whether DungeonMaster has finished loading the combat scene.
			return BCDungeon.DungeonMaster.Instance.IsCombatSceneLoaded();
		}

		public override void FinalCallback ()
		{
			BCDungeon.DungeonMaster.Instance.DisableCurrentDungeon();
		}

		public override void PostCombatCallback ()
		{
			if(deleteTheseAIs != null) {
				//disable ai if we fled, so that they don't immediately pick up the follow-up combat
				//re-enable them, and probably let the player get away
				if(Singleton<BattleParams>.Instance.result == BattleParams.Result.Flee) {
					foreach(var ai_opp in deleteTheseAIs) {
						bool can_respawn = false;
						foreach(var fstats_opp in ai_opp.GetAllFighters()) {
							if(Singleton<GlobalVars>.Instance.debugRespawnAIAfterCombat) {
								//heal and reset ai
								fstats_opp.health = fstats_opp.maxHealth;
								fstats_opp.blueMana = fstats_opp.maxBlueMana;
								can_respawn = true;
							} else if(fstats_opp.IsAlive()) {
								//we still have somebody living ... ok to just respawn
								can_respawn = true;
							} else {
								//in this case, the ai has been completely defeated (since they fled mid coup de grace). destroy!
								ai_opp.SetAIDead(true);
							}
						}

						//if boss is dead, don't return him to the world
						if(can_respawn) {
							// Aggro stays off and the AI stays stunned for the same configured
							// time, so the party has a window to walk away.
							ai_opp.DisableAggro(Singleton<GlobalVars>.Instance.fleeDisableCombatDurationSeconds);
							ai_opp.Stun(Singleton<GlobalVars>.Instance.fleeDisableCombatDurationSeconds);
							ai_opp.SetAIDead(false);
							ai_opp.AssignDungeonVisual();
							ai_opp.inCombat = false;
							ai_opp.cachedTransform.parent.gameObject.SetActive(true);
						}
					}
				}
                else if(Singleton<BattleParams>.Instance.result == BattleParams.Result.Victory && deleteTheseAIs != null)
                {
					//otherwise, let the AI die
					foreach(var ai_opp in deleteTheseAIs) {
						//except for a few mods we make to debug easily
						if(Singleton<GlobalVars>.Instance.debugRespawnAIAfterCombat) {
							foreach(var fstats_opp in ai_opp.GetAllFighters()) {
								fstats_opp.health = fstats_opp.maxHealth;
								fstats_opp.blueMana = fstats_opp.maxBlueMana;
							}
							// In debug respawn mode the healed AI gets only a 0.4 second aggro
							// pause before it can engage again.
							ai_opp.DisableAggro(0.4f);
							ai_opp.SetAIDead(false);
							ai_opp.AssignDungeonVisual();
							ai_opp.inCombat = false;
							ai_opp.cachedTransform.parent.gameObject.SetActive(true);
						} else {
							ai_opp.SetAIDead(true);
						}
					}
				}
			}
		}
	}
}

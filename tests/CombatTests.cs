using System.Collections.Generic;
using System.Linq;
using BC;
using UnityEngine;
using Xunit;

// Combat after the player's boot: BattleManager.Init with the shipped heroes against the shipped monsters (bandit,
// wolf, bandit_chief), ability and buff scripts, the battle's end through CombatUI and CombatRewardsScreen.
// The combat scene (spawn groups, approach nodes, BattleManager's fighter prefab) and the fighters' visual prefabs
// (an Animator, whose animation events fire the ability triggers) are engine content: they are made here.
[Collection("engine")]
public class CombatTests : System.IDisposable
{
	// the scene objects a test makes, removed after it (the boot is shared by the tests of the process)
	static GameObject s_scene;

	static GameObject SceneRoot(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(s_scene.transform, false);
		return go;
	}

	public void Dispose()
	{
		if (s_scene != null)
			Object.Destroy(s_scene);
		s_scene = null;
		RunFrames(2);
		GlobalVars.Instance.Set("enableTutorials", s_tutorials.ToString().ToLower());
	}

	static bool s_tutorials;

	static void Boot(string[] heroes, params string[] setup)
	{
		SessionTests.Boot();
		s_scene = new GameObject("CombatTestScene");
		// no tutorial: their FSM prefabs are engine content
		s_tutorials = GlobalVars.Instance.enableTutorials;
		GlobalVars.Instance.Set("enableTutorials", "false");
		Tilde.Console.instance.RunCommand("reset");
		foreach (string hero in heroes)
			Tilde.Console.instance.RunCommand("add_hero " + hero);
		foreach (string line in setup)
			Tilde.Console.instance.RunCommand(line);
	}

	static GameObject Asset(string path)
	{
		return Resources.Load<GameObject>(path);
	}

	// the combat scene's objects that BattleManager.Init looks up, and the fighter prefab
	static BattleManager MakeCombatScene(int heroes, params FighterRecord.BodyType[] enemySpawns)
	{
		GameObject spawns = SceneRoot("Spawns");
		AddSpawnGroup(spawns, Team.Faction.LEFT, Enumerable.Repeat(FighterRecord.BodyType.Normal, heroes).ToArray());
		AddSpawnGroup(spawns, Team.Faction.RIGHT, enemySpawns);
		SceneRoot("Node_Loc_Right_Center");
		SceneRoot("Node_Loc_Left_Center");
		SceneRoot("Node_Loc_World_Center");
		GameObject camera = new GameObject("CombatCamera");
		camera.SetActive(false);
		camera.transform.SetParent(SceneRoot("CombatScene").transform);
		WithChildren(camera, ("Background", typeof(MaterialColor)), ("Background Effect", null));
		camera.AddComponent<Animator>();
		camera.AddComponent<Camera>();
		camera.AddComponent<CombatCamera>();
		camera.SetActive(true);

		GameObject fighter = Asset("Prefabs/Combat/CombatFighter");
		if (fighter.GetComponent<CombatFighter>() == null)
			MakeFighterPrefab(fighter);

		// the initiative bar's buffs (none that changes the action)
		SceneRoot("InitiativeBuffs").AddComponent<InitiativeBuffInfoList>().initiativeBuffs.Add(new InitiativeBuffInfo());

		BattleManager battleManager = SceneRoot("BattleManager").AddComponent<BattleManager>();
		battleManager.fighterPrefab = fighter;
		return battleManager;
	}

	static void MakeFighterPrefab(GameObject fighter)
	{
		WithChildren(fighter, ("SelectionCircle", typeof(SelectionCircle)), ("TargetCircle", typeof(TargetCircle)));
		fighter.transform.Find("SelectionCircle").gameObject.AddComponent<Animator>();
		fighter.transform.Find("TargetCircle").gameObject.AddComponent<Animator>();
		fighter.AddComponent<CombatFighter>().m_impactSounds = new List<AudioClip>();
		FlyingTextManager flyingText = fighter.AddComponent<FlyingTextManager>();
		flyingText.flyingTextPrefab = Asset("Prefabs/Combat/FlyingText");
		WithChildren(flyingText.flyingTextPrefab, ("text", typeof(TMPro.TextMeshProUGUI)), ("anim", typeof(Animator)));
		flyingText.flyingTextPrefab.AddComponent<Canvas>();
		flyingText.flyingTextPrefab.AddComponent<FlyingText>();
	}

	static void AddSpawnGroup(GameObject spawns, Team.Faction faction, FighterRecord.BodyType[] bodyTypes)
	{
		GameObject group = new GameObject(faction.ToString());
		group.SetActive(false);
		group.transform.SetParent(spawns.transform);
		for (int i = 0; i < bodyTypes.Length; i++)
		{
			GameObject spawn = new GameObject("Spawn" + i);
			spawn.transform.SetParent(group.transform);
			spawn.AddComponent<CombatSpawn>().bodyType = bodyTypes[i];
		}
		CombatSpawnGroup spawnGroup = group.AddComponent<CombatSpawnGroup>();
		spawnGroup.faction = faction;
		spawnGroup.spawns = new List<CombatSpawn>();
		group.SetActive(true);
	}

	// a prefab's serialized private field
	static void SetSerialized(object component, string field, object value)
	{
		for (System.Type t = component.GetType(); t != null; t = t.BaseType)
		{
			System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			if (f != null)
			{
				f.SetValue(component, value);
				return;
			}
		}
	}

	// the fighters' visual prefabs hold their Animator
	static void AddAnimator(FighterRecord record)
	{
		GameObject visual = (GameObject)AssetBundles.AssetBundleManager.LoadAssetSync(record.defaultPrefab.assetBundle, record.defaultPrefab.assetPath, typeof(GameObject));
		if (visual.GetComponent<Animator>() == null)
			visual.AddComponent<Animator>();
	}

	static void Fight(int level, params string[] enemyIds)
	{
		foreach (FighterStats hero in GameState.Instance.GetPartyHeroes())
			AddAnimator(hero.record);
		FightParams fight = new FightParams();
		foreach (string id in enemyIds)
		{
			AddAnimator(FighterRecord.Find(id));
			fight.AddFighter(new FighterStats(FighterRecord.Find(id), level));
		}
		Singleton<BattleParams>.Instance.fights = new List<FightParams> { fight };
	}

	internal static void RunFrames(int count, System.Func<bool> until = null)
	{
		for (int i = 0; i < count && (until == null || !until()); i++)
			EngineLoop.Frame();
	}

	// a scene or prefab object with the named children its scripts look up: inactive until its component is added
	static GameObject WithChildren(GameObject go, params (string name, System.Type component)[] children)
	{
		foreach (var (name, component) in children)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(go.transform, false);
			if (component != null)
				child.AddComponent(component);
		}
		return go;
	}

	static T SceneObject<T>(string name, params (string, System.Type)[] children) where T : Component
	{
		GameObject go = SceneRoot(name);
		go.SetActive(false);
		WithChildren(go, children);
		T component = go.AddComponent<T>();
		return component;
	}

	// the global scene's loading screen and the combat scene's rewards screen, with the children they look up
	static void MakeScreens()
	{
		System.Type text = typeof(TMPro.TextMeshProUGUI);
		GameObject progress = new GameObject("Progress");
		WithChildren(progress, ("Bar", typeof(UnityEngine.UI.Image)));
		progress.transform.Find("Bar").gameObject.AddComponent<ProgressBar>();
		LoadingScreen loading = SceneObject<LoadingScreen>("LoadingScreen", ("LoadingText", text), ("TimerText", text), ("Spinner", typeof(Animator)));
		progress.transform.SetParent(loading.transform, false);
		loading.gameObject.SetActive(true);

		GameObject fade = SceneRoot("ScreenFade");
		fade.SetActive(false);
		fade.AddComponent<UnityEngine.UI.Image>();
		fade.AddComponent<ScreenFade>();
		fade.SetActive(true);

		// the combat HUD with a panel per fighter slot
		(string, System.Type)[] panel = { ("ClickableArea", typeof(Clickable)), ("NameText", text), ("HealthText", text),
			("Com_Selected_Character", typeof(Animator)), ("PortraitFrame", typeof(UnityEngine.UI.Image)) };
		CombatUI combatUI = SceneObject<CombatUI>("CombatUI", ("Heroes", null), ("Enemies", null));
		foreach (string group in new[] { "Heroes", "Enemies" })
			for (int i = 0; i < 3; i++)
			{
				GameObject fighterUI = WithChildren(new GameObject("FighterUI" + i), panel);
				fighterUI.transform.SetParent(combatUI.transform.Find(group), false);
				fighterUI.AddComponent<FighterUI>();
			}
		combatUI.gameObject.SetActive(true);

		CombatRewardsScreen rewards = SceneObject<CombatRewardsScreen>("CombatRewardsScreen", ("CombatScoreChartUI", typeof(CombatScoreChartUI)),
			("Text_Victory", text), ("Text_Defeat", text), ("ContinueLegends", null));
		rewards.gameObject.AddComponent<Animator>();
		WithChildren(rewards.transform.Find("m_goldEarnedObj").gameObject, ("GoldLabel", text));
		WithChildren(rewards.transform.Find("m_shadowCoinEarnedObj").gameObject, ("ShadowCoinLabel", text));
		rewards.gameObject.SetActive(true);
	}

	// BattleManager.Init as CombatCommonManager.ActivateCombatCommon starts it, up to the battle's start
	static BattleManager StartBattle(string[] heroes, int enemyLevel, string[] enemies, FighterRecord.BodyType[] enemySpawns, params string[] setup)
	{
		Boot(heroes, setup);
		MakeScreens();
		BattleManager battleManager = MakeCombatScene(heroes.Length, enemySpawns);
		Fight(enemyLevel, enemies);
		Singleton<BattleParams>.Instance.returnToSceneName = "MainMenu";
		UIBehaviourSingleton<CombatUI>.Instance.Init();
		battleManager.Init();
		RunFrames(300, () => battleManager.state == BattleManager.State.Active);
		Assert.Equal(BattleManager.State.Active, battleManager.state);
		return battleManager;
	}

	// the fighter's Animator reaches a state with the given tag (its controller is prefab content)
	static void AnimatorReaches(CombatFighter fighter, string tag)
	{
		Animator animator = fighter.visual.GetComponent<Animator>();
		System.Collections.IList layers = (System.Collections.IList)typeof(Animator)
			.GetField("m_layers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(animator);
		layers[0].GetType().GetField("tag").SetValue(layers[0], Animator.StringToHash(tag));
		layers[0].GetType().GetField("has").SetValue(layers[0], true);
	}

	// the fighters' intros end at their idle state
	static void EndIntros(BattleManager battleManager)
	{
		foreach (CombatFighter fighter in battleManager.GetFighters())
			AnimatorReaches(fighter, "idle");
		RunFrames(2);
	}

	// runs the battle until the given fighter's turn; other heroes whose turn comes pass (the enemies' AI is off)
	static void WaitForTurn(BattleManager battleManager, CombatFighter fighter)
	{
		for (int turn = 0; turn < 10 && !fighter.IsReady(); turn++)
		{
			RunFrames(1000, () => battleManager.GetReadyFighter() != null);
			CombatFighter ready = battleManager.GetReadyFighter();
			if (ready != fighter)
				ready.Pass(0);
		}
		RunFrames(1);
		Assert.True(fighter.IsReady());
	}

	// casts and performs an ability as the fighter's prefab animation does: the hit event, then the end of the perform
	static void Perform(CombatFighter fighter, AbilityInstance ability, CombatFighter target)
	{
		Assert.True(fighter.Cast(ability, target));
		fighter.visual.GetComponent<FighterVisual>().OnAbilityTrigger01();
		fighter.OnPerformEnded();
	}

	static CombatFighter Fighter(BattleManager battleManager, string id)
	{
		return battleManager.GetFighterById(id);
	}

	static AbilityInstance Ability(CombatFighter fighter, string id)
	{
		return fighter.abilityInstances.Single(a => a.record.id == id);
	}

	[Fact]
	public void BattleFromInitEndsWithXpGoldAndLootAndReturns()
	{
		BattleManager battleManager = StartBattle(new[] { "gully", "knolan" }, 1, new[] { "bandit", "wolf" },
			new[] { FighterRecord.BodyType.Normal, FighterRecord.BodyType.Large });
		Assert.Equal(4, battleManager.GetFighters().Count);
		Assert.All(battleManager.GetFighters(), f => Assert.Same(f, f.ui.fighter));

		// the encounter's reward: its gold and its loot prefab (an ItemLoot naming a flask)
		Singleton<BattleParams>.Instance.fights[0].goldReward = 25;
		ItemLoot loot = SceneRoot("EncounterLoot").AddComponent<ItemLoot>();
		SetSerialized(loot, "m_lootIDs", new List<string> { "flask-mana" });
		SetSerialized(loot, "m_gold", new GoldEntry());
		Singleton<BattleParams>.Instance.fights[0].victoryLoot.Add(loot);

		FighterStats gully = GameState.Instance.GetPartyHeroes()[0];
		int xpBefore = gully.xp;
		int goldBefore = GameState.Instance.inventory.gold;

		// slot 1 is the first spawn point: the wolf (Large sorts first)
		Tilde.Console.instance.RunCommand("combat_kill_fighter 0 1");
		List<CombatFighter> enemies = battleManager.GetTeam(Team.Faction.RIGHT).fighters.ToList();
		Assert.False(enemies.Single(f => f.spawnPointIndex == 0).IsAlive());
		Assert.True(enemies.Single(f => f.spawnPointIndex == 1).IsAlive());

		GlobalVars.Instance.Set("debugAutoWinCombat", "true");
		try
		{
			RunFrames(600, () => Singleton<BattleParams>.Instance.result != BattleParams.Result.None);
		}
		finally
		{
			GlobalVars.Instance.Set("debugAutoWinCombat", "false");
		}
		Assert.Equal(BattleParams.Result.Victory, Singleton<BattleParams>.Instance.result);
		Assert.Equal(xpBefore + battleManager.awardXpCalculator.GetAllAwardXP(gully), gully.xp);
		Assert.True(gully.xp > xpBefore);
		// 25 and the 10% of the flawless bonus (no hero was hurt)
		Assert.Equal(goldBefore + 27, GameState.Instance.inventory.gold);
		Assert.Equal(1, GameState.Instance.inventory.GetQuantityContained(ItemRecord.Find("flask-mana")));
	}

	[Fact]
	public void AbilityScriptsDamageAndHealWithMitigationAndTheLevelTable()
	{
		BattleManager battleManager = StartBattle(new[] { "gully", "calibretto" }, 3, new[] { "bandit" }, new[] { FighterRecord.BodyType.Normal },
			"set_hero_level calibretto 3");
		GlobalVars.Instance.Set("combatDisableAI", "true");
		try
		{
			CombatFighter gully = Fighter(battleManager, "gully"), calibretto = Fighter(battleManager, "calibretto"), bandit = Fighter(battleManager, "bandit");
			EndIntros(battleManager);

			// the hero whose turn it is is selected
			WaitForTurn(battleManager, gully);
			Assert.Same(gully, UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter());
			Assert.True(gully.selected);

			// AP * 1.2, 80% for a target two levels up, less the bandit's armor
			float health = bandit.stats.health;
			float hit = gully.stats.attackPower * 1.2f * 0.8f;
			UnityEngine.Random.InitState(7);
			Perform(gully, Ability(gully, "gully_bash"), bandit);
			RunFrames(1);
			Assert.False(gully.selected);
			float dealt = health - bandit.stats.health;
			Assert.Equal(bandit.stats.MitigateDamage(1, hit, false, CombatFighter.DamageType.Physical), dealt, 0.5f);
			Assert.True(dealt < hit);

			// slot 1 of the heroes is gully: 15% of its health
			Tilde.Console.instance.RunCommand("combat_hurt_fighter 1 1");
			Assert.True(gully.stats.health < gully.stats.maxHealth);
			Assert.Equal(calibretto.stats.maxHealth, calibretto.stats.health);

			WaitForTurn(battleManager, calibretto);
			health = gully.stats.health;
			UnityEngine.Random.InitState(7);
			Perform(calibretto, Ability(calibretto, "calibretto_mend"), gully);
			float heal = FighterStats.RoundHealth(calibretto.stats.magicPower * 1.6f * gully.stats.healingReceivedPercent / 100f * calibretto.stats.healingPercent / 100f);
			Assert.Equal(Mathf.Min(gully.stats.maxHealth, health + heal), gully.stats.health, 0.5f);
		}
		finally
		{
			GlobalVars.Instance.Set("combatDisableAI", "false");
		}
	}

	[Fact]
	public void WolfBiteAppliesBleedThatTicksOnTheHerosTurnsAndExpires()
	{
		BattleManager battleManager = StartBattle(new[] { "gully" }, 1, new[] { "wolf" }, new[] { FighterRecord.BodyType.Large });
		CombatFighter gully = Fighter(battleManager, "gully"), wolf = Fighter(battleManager, "wolf");
		EndIntros(battleManager);

		// the wolf's AI bites the only hero (who passes until then); the bite's hit event chains to the bleed
		for (int turn = 0; turn < 10 && !wolf.IsPerformingAction(); turn++)
		{
			RunFrames(1000, () => wolf.IsPerformingAction() || gully.IsReady());
			if (gully.IsReady())
				gully.Pass(0);
		}
		Assert.Same(gully, wolf.target);
		GlobalVars.Instance.Set("combatDisableAI", "true");
		try
		{
			// hurt: the health below the maximum (a recalculation that raises the maximum raises the health as much)
			System.Func<float> hurt = () => gully.stats.maxHealth - gully.stats.health;
			float before = hurt();
			UnityEngine.Random.InitState(3);
			wolf.visual.GetComponent<FighterVisual>().OnAbilityTrigger01();
			wolf.OnPerformEnded();
			Assert.True(hurt() > before);
			CombatBuffInstance bleed = gully.stats.attachedBuffs.Single(b => b.record.id == "bleed");
			Assert.Equal(3, bleed.durationLeft);
			Assert.Equal(wolf.stats.attackPower * 0.3f, bleed.param1, 0.01f);

			// each of gully's turns hurts and ticks; after the third the buff is gone
			for (int turn = 1; turn <= 3; turn++)
			{
				before = hurt();
				WaitForTurn(battleManager, gully);
				Assert.True(hurt() > before);
				Assert.Equal(3 - turn, bleed.durationLeft);
				gully.Pass(0);
			}
			RunFrames(2);
			Assert.DoesNotContain(gully.stats.attachedBuffs, b => b.record.id == "bleed");
		}
		finally
		{
			GlobalVars.Instance.Set("combatDisableAI", "false");
		}
	}

	[Fact]
	public void FlaskCardFromTheInventoryHealsAndIsUsedUp()
	{
		BattleManager battleManager = StartBattle(new[] { "gully" }, 1, new[] { "bandit" }, new[] { FighterRecord.BodyType.Normal },
			"add_item flask-heal 2", "add_item flask-res 1");
		GlobalVars.Instance.Set("combatDisableAI", "true");
		try
		{
			CombatFighter gully = Fighter(battleManager, "gully");
			EndIntros(battleManager);
			Tilde.Console.instance.RunCommand("combat_hurt_fighter 1 1");
			WaitForTurn(battleManager, gully);

			// the flasks in the inventory that can be used in combat become the hero's item cards
			List<AbilityInstance> items = new List<AbilityInstance>();
			GameState.Instance.SpawnAbilityInstancesForItems(items, gully);
			Assert.Equal(new[] { "item-heal", "item-res" }, items.Select(a => a.record.id).OrderBy(id => id));
			AbilityInstance flask = items.Single(a => a.record.id == "item-heal");
			Assert.False(gully.CanCast(items.Single(a => a.record.id == "item-res"), gully));

			float health = gully.stats.health;
			Perform(gully, flask, gully);
			Assert.Equal(Mathf.Min(gully.stats.maxHealth, health + 100 * gully.stats.healingReceivedPercent / 100f), gully.stats.health, 0.5f);
			Assert.Equal(1, GameState.Instance.inventory.GetQuantityContained(ItemRecord.Find("flask-heal")));
		}
		finally
		{
			GlobalVars.Instance.Set("combatDisableAI", "false");
		}
	}

	[Fact]
	public void FleeCardEndsTheBattleAsFled()
	{
		BattleManager battleManager = StartBattle(new[] { "gully" }, 1, new[] { "bandit" }, new[] { FighterRecord.BodyType.Normal });
		GlobalVars.Instance.Set("combatDisableAI", "true");
		GlobalVars.Instance.Set("fleePercentChance", "100");
		try
		{
			CombatFighter gully = Fighter(battleManager, "gully");
			EndIntros(battleManager);
			WaitForTurn(battleManager, gully);
			Assert.True(gully.Cast(Ability(gully, "flee"), gully));
			AnimatorReaches(gully, "flee_complete");
			RunFrames(600, () => Singleton<BattleParams>.Instance.result != BattleParams.Result.None);
			Assert.True(battleManager.endedInFlee);
			Assert.Equal(BattleParams.Result.Flee, Singleton<BattleParams>.Instance.result);
		}
		finally
		{
			GlobalVars.Instance.Set("combatDisableAI", "false");
			GlobalVars.Instance.Set("fleePercentChance", "50");
		}
	}

	[Fact]
	public void ChiefPhasesAndWrongPhaseOrTriggerIdsAreReported()
	{
		BattleManager battleManager = StartBattle(new[] { "gully" }, 1, new[] { "bandit_chief" }, new[] { FighterRecord.BodyType.Large });
		CombatFighter chief = Fighter(battleManager, "bandit_chief");
		Assert.Equal("chief-calm", chief.phase.id);
		Assert.False(battleManager.canHeroesFlee);

		// below half health the chief is enraged, where his frenzy is allowed
		for (int hurt = 0; hurt < 4; hurt++)
			Tilde.Console.instance.RunCommand("combat_hurt_fighter 0 1");
		Assert.Equal("chief-enraged", chief.phase.id);
		Assert.True(chief.DoesCurrentPhaseAllowCast(AbilityRecord.Find("bandit_chief_frenzy")));

		List<string> errors = new List<string>();
		Application.LogCallback log = (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
		Application.logMessageReceived += log;
		try
		{
			AbilityInstance slam = Ability(chief, "bandit_chief_slam");
			slam.ExecuteAbilityTrigger(new CodeSnippet("setPhase(phase=chief-rage, target=Source)"));
			Assert.Equal("chief-enraged", chief.phase.id);
			Assert.Contains(errors, e => e.Contains("Ability 'bandit_chief_slam': Invalid phase 'chief-rage'"));

			slam.ExecuteAbilityTrigger(new CodeSnippet("setPhase(phase=chief-calm, target=Source, chain=abilityTrigger99)"));
			Assert.Equal("chief-calm", chief.phase.id);
			Assert.Contains(errors, e => e.Contains("Invalid snippet chain name 'abilityTrigger99'"));

			// no phase named: back to the default, no phase
			slam.ExecuteAbilityTrigger(new CodeSnippet("setPhase(target=Source)"));
			Assert.Null(chief.phase);
		}
		finally
		{
			Application.logMessageReceived -= log;
		}
	}
}

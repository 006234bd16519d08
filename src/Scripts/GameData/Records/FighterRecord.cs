using System;
using System.Collections.Generic;
using UnityEngine;
using BC;
using BCDungeon;

public class FighterRecord : BaseRecord<FighterRecord>
{
    public enum EFighterDifficulty { fodder, soldier, brute, elite, general, miniboss, boss, mimic };

	public BC.LocString name;
	public BC.LocString description;
	public BC.LocString location;
	public BC.LocString dungeonAbilities;
	public BC.LocString passive;

    public ResourceRef<Sprite> defaultPortrait;
    public ResourceRef<Sprite> altPortrait;
    public ResourceRef<Sprite> banner;
    public ResourceRef<Sprite> xpRewardPortrait;
    public ResourceRef<Sprite> levelUpPortrait;
    public ResourceRef<Sprite> dungeonInfoSprite;
    public int heroPartySortOrder;
    public ItemRecord testWeapon;
    public ItemRecord testArmor;
    public ResourceRef<GameObject> defaultPrefab;
    public ResourceRef<GameObject> altPrefab1;
    public ResourceRef<GameObject> altPrefab2;
    public ResourceRef<GameObject> defaultDungeonPrefab;
    public ResourceRef<GameObject> altDungeonPrefab1;
    public ResourceRef<GameObject> altDungeonPrefab2;
    public ResourceRef<GameObject> behavioralTendenciesPrefab;
    public ResourceRef<GameObject> lootPrefab;
    public string alertSoundName;
    public bool hasEmerge;
    public string spawnPointOverride;
    public int forceSpawnPointIndex;
    public bool modelledOnRight;

    public List<FighterRecord> dependsOnFighters = new List<FighterRecord>();
    public List<CombatPhaseRecord> phases = new List<CombatPhaseRecord>();

	public const int MAX_SKINS_NUM = 3;

    public BC.CombatDialogueLines combatDialogue
    {
        get
        {
            // Returns null when no dialogue asset is set or the asset is not a
            // CombatDialogueLines.
            return combatDialoguePrefab != null ? combatDialoguePrefab.asset as BC.CombatDialogueLines : null;
        }
    }

    /// <summary>
    /// The alternate portrait is used only while the global altPortraits switch is on and
    /// altPortrait is set.
    /// </summary>
    public ResourceRef<Sprite> portrait {
        get {
            if (Singleton<BC.GlobalVars>.Instance.altPortraits && altPortrait != null)
            {
                return altPortrait;
            }
            else
            {
                return defaultPortrait;
            }
        }
    }

    public ResourceRef<GameObject> prefab {
        get {
            // Alternate skins are considered only when altPrefab1 is set and GameState exists;
            // otherwise the default is used. Skin indexes other than 1 and 2, including 0, fall
            // through to defaultPrefab.
            if (altPrefab1 != null && Singleton<GameState>.Exists) {
                switch (GetSkin()) {
                    case 1:
                        return altPrefab1;
                    case 2:
                        return altPrefab2;
                }
            }
            return defaultPrefab;
        }
    }

    public ResourceRef<GameObject> dungeonPrefab {
        get {
            // Follows the same skin rules as prefab, keyed by altDungeonPrefab1.
            if (altDungeonPrefab1 != null && Singleton<GameState>.Exists) {
                switch (GetSkin()) {
                    case 1:
                        return altDungeonPrefab1;
                    case 2:
                        return altDungeonPrefab2;
                }
            }
            return defaultDungeonPrefab;
        }
    }

    public string approachNode;					///< Name of the approach node on the fighter prefab
    public string weaponNode;					///< Name of the primary weapon node on the fighter prefab
    public string secondaryWeaponNode;          ///< Name of the secondary weapon node on the fighter prefab
    public ItemRecord defaultWeaponVisual;		///< Default weapon to use the first time this fighter equips a weapon
    public List<string> allItemWeaponNodes = new List<string>();///< All weapon nodes for builder to determine which object to place it in to hide when needed

    public Team.Faction faction;
    public string impactEffectName;				///< The ImpactEffectRecord.id of the fighter's default hit reaction
	public int deathAnimVariant;				///< The 1-indexed (starts from 1) variant of death animation to play. Corresponds to `_dV{#}` suffix of on-disk
	public float combatColliderYOverride;       ///< lets me put the collider at the centroid of the mesh between fighters that may have meshes at different phases


    //Combat Properties
    //(IE how does the fighter perform in combat?)
    public float crit;							///< Critical chance out of 100
    public float critRate;						///< Bonus crit chance gained per level
    public float haste;							///< Haste (action speed) out of 100
    public float hasteRate;						///< Bonus haste gained per level
    public float evade;							///< Evasion chance out of 100
    public float evadeRate;						///< Bonus evade chance gained per level
    public float staminaBase;					///< Base or starting stamina
    public float staminaRate;					///< Bonus stamina gained per level
    public float willBase;						///< Base or Starting will
    public float willRate;						///< Bonus will gained per level
    public float attackPowerBase;				///< Base or starting attack power
    public float attackPowerRate;				///< Bonus attack power gained per level
    public float magicPowerBase;				///< Base or starting magic power
    public float magicPowerRate;				///< Bonus magic power gained per level
    public float physicalDefenseBase;			///< Base or starting physical defense
    public float physicalDefenseRate;			///< Bonus physical defense gained per level
    public float magicDefenseBase;				///< Base or starting magic defense
    public float magicDefenseRate;				///< Bonus magic defense gained per level
    public float critDamagePercent = 175.0f;	///< Damage dealt on critical in percent
    public float baseRecoveryTime = 5f;			///< Sleep time in seconds after superficial hp is applied before stamina regeneration starts
    public float startingHealthPercentModifier;	///< Percentage of max HP that the fighter spawns into combat with higher or lower
    public float startingManaPercentModifier;	///< Percentage of max blue mana that the fighter spawns into combat with higher or lower
    public float maxRedManaPercentOfBlueMana;	///< The maximum amount of red (sustained) mana that the fighter can have AS A FRACTION OF BLUE MANA; use this to manually set red mana per fighter
    public float energyGainedOnReady;	        ///< The amount of energy (mana) immediately gained when a fighter's turn starts; do not change, or rename, without consulting the game design

    public enum BodyType { Normal, Large, Huge, MidBack, SlimeBoss, Destra }; //for determining idle state animation variations, determines which idle state animation to play and any alternate blocking animations

    public BodyType bodyType;
    public int xpValue;                         ///< Experience value awarded to the party in total for this fighter
    public bool unlockKnowledgeViaWitnessing;

    public int bestiarySortValue;               ///< lower sorts first, in bestiary list
    public string commonBestiaryId;             ///< if this beast appears on two maps, e.g. Lurker in the Lair, and also in Scriptorium... 
                                                // we may want the bestiary to roll up their stats, hp, xp etc so that they look the same
                                                // general rule: Instead of looking up/displaying these from the fighter rec in a given dungeon
                                                // look them up in the beastiary
    public FighterRecord commonBestiaryFighterRec;
    public Vector3 bestiaryOffset = Vector3.zero;  // for tweaking bestary camera position
    public float bestiaryScale = 1f;            // for bestiary camera position
    public bool excludeFromBestiary;

    public bool suppressWaveIcons;				///< Whether or not wave icons appear on the fighter itself in combat
    public bool canHeroesFlee = true;           ///< whether or not the fighter blocks fleeing
    public bool useGenericCombatDialogue;       ///< Whether or not the specific monsters with their own combat dialogue lines get to use them, or have to use generic ones instead
    public ResourceRef<ScriptableObject> combatDialoguePrefab;
    public int numToKillForMaxCombatKnowledge = -1;   ///< A special case where a fighter (Ex: Runcible) needs a smaller kill count for all loot unlocks to be felt where a fighter is present multiple times
    public Vector3 combatSpeechOffset = new Vector3(0, 30);///< Adjust this value to make speech bubbles appear at the mouth or where needed.
    public List<AbilityRecord> cards = new List<AbilityRecord>();               ///< List of cards the fighter has

    public List<SkillRecord> skills = new List<SkillRecord>();                         ///< List of skills the fighter has
    public List<CombatBuffRecord> passiveBuffs = new List<CombatBuffRecord>();                     ///< List of buffs the fighter should be buffed with to start combat (example: fencer gets "Understood Motions" by default [30% more damage])
    public List<BC.PerkRecord> perks = new List<PerkRecord>();	///< Perks the fighter can learn at character swell. Capped to GlobalVars.maxPerksSel from above.
    public List<PerkRecord.PerkCategory> perkCategories = new List<PerkRecord.PerkCategory>(); ///< All the distinct perk categories from the current set of perks. Used when buying perks. These are the "tabs" in the Perks panel.
    public List<string> mapRegionTags = new List<string>();	///< A list of regions in which this beast should appear (CR-3153)

    public override void OnCreationComplete()
    {
        name = CreateLocString("name");
        description = CreateLocString("description");
        location = CreateLocString("location");
        dungeonAbilities = CreateLocString("dungeonAbilities");
        passive = CreateLocString("passive");

        // Replaces a zero or negative bestiary scale with 1.
        if (bestiaryScale <= 0)
        {
            bestiaryScale = 1;
        }

        // A value of zero or below, including the -1 default, means the global kill count is used
        // instead.
        if(numToKillForMaxCombatKnowledge <= 0)
        {
            numToKillForMaxCombatKnowledge = Singleton<GlobalVars>.Instance.combatKnowledgeDefaultKillsToUnlockAll;
        }

        if (prefab.isBlank)
        {
            FatalError.Halt(string.Format("FighterRecord {0} has no prefab set", id));
        }

        if (dungeonPrefab.isBlank)
        {
            FatalError.Halt(string.Format("FighterRecord {0} has no dungeonPrefab set", id));
        }

        // Loads all the distinct perk categories
        perkCategories.Clear();
        // Keeps the first-seen order of categories while skipping duplicates.
        foreach (PerkRecord perk in perks)
        {
            if (!perkCategories.Contains(perk.category))
            {
                perkCategories.Add(perk.category);
            }
        }

        // A fighter with no common id is its own group. GetBestiaryList lists only records whose
        // id equals commonBestiaryId, and GetRelevantBeasts groups records by this id.
        commonBestiaryId = string.IsNullOrEmpty(commonBestiaryId) ? id : commonBestiaryId;

        AddRefUIResources();
    }

    public bool HasRegionTag(string tag)
    {
        return mapRegionTags.Contains(tag);
    }

    public IEnumerable<ResourceRefBase> GetUIReferencedResources()
    {
        yield return defaultPortrait;

        if (altPortrait != null)
            yield return altPortrait;

        yield return banner;
        yield return xpRewardPortrait;
        yield return levelUpPortrait;
        yield return lootPrefab;
    }

    /// <summary>
    /// ReleaseUIResources must mirror this call. altPortrait is included only when it is non-null,
    /// in both methods.
    /// </summary>
    public void AddRefUIResources()
    {
        foreach (ResourceRefBase rr in GetUIReferencedResources())
        {
            if (rr != null)
                rr.AddRef();
        }
    }

    public void ReleaseUIResources()
    {
        foreach (ResourceRefBase rr in GetUIReferencedResources())
        {
            if (rr != null)
                rr.Release();
        }
    }

    /// <summary>
    /// prefab and dungeonPrefab resolve to the skin selected at the time of enumeration; SetSkin
    /// moves the counts when the skin changes.
    /// </summary>
    public override IEnumerable<ResourceRefBase> GetReferencedResources()
    {
        yield return defaultPortrait;

        if (altPortrait != null)
            yield return altPortrait;

        yield return xpRewardPortrait;
        yield return levelUpPortrait;
        yield return prefab;
        yield return dungeonPrefab;
        yield return behavioralTendenciesPrefab;

        yield return lootPrefab;
        yield return combatDialoguePrefab;
        yield return dungeonInfoSprite;

        // contains a heavy list of effects, might not be directly on fighter combat resource load. Kept here for legacy purposes
        if(Singleton<GlobalVars>.Instance.loadFighterCombatResourcesEarly)
        {
            foreach (ResourceRefBase rr in GetReferencedCombatResources())
            {
                yield return rr;
            }
        }
    }

    public override IEnumerable<BaseRecordType> GetReferencedRecords()
    {
        foreach (AbilityRecord rec in cards)
        {
            yield return rec;
        }

        foreach (SkillRecord rec in skills)
        {
            yield return rec;
        }

        foreach (FighterRecord rec in dependsOnFighters)
        {
            yield return rec;
        }

        foreach (ItemRecord rec in ItemRecord.GetItemRecordsWithVisualsUsableByFighter(id))
        {
            yield return rec;
        }
    }

    /// <summary>
    /// fighterEffectDependencies is null until LoadFighterEffectDependencies has run. Effect ids
    /// that find no record are logged and skipped rather than yielded.
    /// </summary>
    IEnumerable<CombatEffectRecord> GetAnimEventCombatEffectRecordDependencies()
    {
        if (fighterEffectDependencies.ContainsKey(id))
        {
            var cers = fighterEffectDependencies[id];
            foreach (var effectID in cers)
			{
                CombatEffectRecord cer = CombatEffectRecord.Find(effectID);
                if (cer != null)
                {
                    yield return cer;
                }
                else
                {
                    Debug.LogErrorFormat("FighterCombatEffectDependencies: fighter id '{0}' references effect '{1}'; not found", id, effectID);
                }
            }
        }
    }

    /// <summary>
    /// dependsOnFighters is followed recursively, so each dependent fighter's own cards, buffs and
    /// effects are included as well.
    /// </summary>
    public IEnumerable<ResourceRefBase> GetReferencedCombatResources()
    {
        foreach (AbilityRecord ar in cards)
        {
            foreach (ResourceRefBase rr in ar.GetReferencedCombatResources())
            {
                yield return rr;
            }
        }

        foreach (CombatBuffRecord cbr in passiveBuffs)
        {
            foreach (ResourceRefBase rr in cbr.GetReferencedCombatResources())
            {
                yield return rr;
            }
        }

        foreach (CombatEffectRecord cer in GetAnimEventCombatEffectRecordDependencies())
        {
            foreach (ResourceRefBase rr in cer.GetReferencedCombatResources())
            {
                yield return rr;
            }
        }

        foreach (FighterRecord fr in dependsOnFighters)
        {
            foreach (ResourceRefBase rr in fr.GetReferencedCombatResources())
            {
                yield return rr;
            }
        }
    }

    /// <summary>
    /// AddRefCombatResources and ReleaseCombatResources re-enumerate the lists, so cards,
    /// passiveBuffs, dependsOnFighters and the effect map must not change between the pair, or the
    /// counts will not balance.
    /// </summary>
    public void AddRefCombatResources()
    {
        foreach (ResourceRefBase rr in GetReferencedCombatResources())
        {
            if (rr != null)
                rr.AddRef();
        }
    }

    public void ReleaseCombatResources()
    {
        foreach (ResourceRefBase rr in GetReferencedCombatResources())
        {
            if (rr != null)
                rr.Release();
        }
    }

    // Not all dependencies are declared in the fighter pre-load resource payload.
    // Some effects, for example, are only called by animation events. If the effect is in the pool object list
    // the effect will dynamically instantiate, but DOES NOT dynamically load the resource. This function is called
    // and uses all the fighters that have a static dependency on the combat effect being pre-loaded during combat
    // resource load.
    public static Dictionary<string, string[]> fighterEffectDependencies { get; private set; }

	/// <summary>
	/// Each line is expected as "fighterId:effect,effect". Lines without exactly one colon, or with
	/// a blank effect list, are skipped. A repeated fighter id overwrites the earlier entry, and
	/// effect names are not trimmed. A missing file leaves the dictionary empty.
	/// </summary>
	public static void LoadFighterEffectDependencies()
	{
        if (fighterEffectDependencies == null)
            fighterEffectDependencies = new Dictionary<string, string[]>();

		fighterEffectDependencies.Clear();
		object txt = Resources.Load("Config/BuildSettings/FighterCombatEffectDependencies", typeof(TextAsset));
        if (txt != null)
		{
			TextAsset fighterEffectDeps = txt as TextAsset;
			string [] lines = txt.ToString().Split('\n');
			foreach (string line in lines)
			{
				// Strips the CR that CRLF line endings leave after splitting on '\n'; without it
				// the last effect id would carry a trailing '\r'.
				string cleanLine = line.TrimEnd('\r'); // eeek... need a tool that saves in LF, not CRLF... sigh
				string [] pieces = cleanLine.Split(':');
				if(pieces.Length==2 && (!pieces[1].Blank()))
				{
					string fighterId = pieces[0];
					string listOfEffects = pieces[1];
					string [] effectsArray = listOfEffects.Split(',');
					fighterEffectDependencies[fighterId] = effectsArray;
				}
			}
		}
	}

    /// <summary>
    /// Index 0 is the default skin, and 1 and 2 select the alternates. The value is stored in the
    /// GameState flag "&lt;id&gt;:skin".
    /// </summary>
    public int GetSkin()
    {
        return Singleton<GameState>.Instance.GetFlag(id + ":skin");
    }

    /// <summary>
    /// Moves the current prefab reference counts from the old skin's prefabs to the new skin's
    /// prefabs. Example: if the old prefab held 3 refs, it is released down to 0 and the new prefab
    /// is raised to 3. The same happens when the index is unchanged, because old and new are then
    /// the same reference.
    /// </summary>
    public void SetSkin(int index)
    {
        // Here we handle properly ref-counting the prefabs
        ResourceRef<GameObject> oldPrefab = prefab;
        ResourceRef<GameObject> oldDungeonPrefab = dungeonPrefab;
        int oldPrefabRefCount = oldPrefab.refCount;
        int oldDungeonPrefabRefCount = oldDungeonPrefab.refCount;
        
        // The floor is 1 when editorForceLoadAllResources is set, so releasing never drops below
        // that one reference.
        int refCountAfterDecrement = Singleton<GlobalVars>.Instance.editorForceLoadAllResources ? 1 : 0;
        while (oldPrefab.refCount > refCountAfterDecrement)
            oldPrefab.Release();
        while (oldDungeonPrefab.refCount > refCountAfterDecrement)
            oldDungeonPrefab.Release();

        // Both old references must be read before this flag changes, because prefab and
        // dungeonPrefab resolve through GetSkin.
        Singleton<GameState>.Instance.SetFlag(id + ":skin", index);

        ResourceRef<GameObject> newPrefab = prefab;
        ResourceRef<GameObject> newDungeonPrefab = dungeonPrefab;
        // The new prefab is only raised to the old count, never lowered, so refs it already holds
        // above that count stay.
        while (newPrefab.refCount < oldPrefabRefCount)
            newPrefab.AddRef();
        while (newDungeonPrefab.refCount < oldDungeonPrefabRefCount)
            newDungeonPrefab.AddRef();
    }

    public bool HasAnyUnlockedSkins()
    {
        // Starts at 1 because the default skin 0 is always unlocked.
        for (int i = 1; i < MAX_SKINS_NUM; i++)
            if (IsSkinUnlocked(i))
                return true;
        return false;
    }

    /// <summary>
    /// An alternate counts as unlocked only if its prefab is set and its flag is non-zero; indexes
    /// above 2 are always locked.
    /// </summary>
    public bool IsSkinUnlocked(int index)
    {
        if (index == 0)
            return true;
        else if (index == 1)
            return altPrefab1 != null && Singleton<GameState>.Instance.GetFlag(id + ":skinUnlocked" + index) != 0;
        else if (index == 2)
            return altPrefab2 != null && Singleton<GameState>.Instance.GetFlag(id + ":skinUnlocked" + index) != 0;
        return false;
    }

    /// <summary>
    /// Writes the flag for any index; IsSkinUnlocked still requires the matching alternate prefab.
    /// </summary>
    public void UnlockSkin(int index)
    {
        Singleton<GameState>.Instance.SetFlag(id + ":skinUnlocked" + index, 1);
    }

    /// <summary>
    /// Each stat compounds its rate per level above 1 and rounds up. Example: base 100 with rate
    /// 0.5 at level 3 gives ceil(100 * 1.5^2) = 225. At level 1 the result is ceil(base).
    /// </summary>
    public int Stamina(int level) { return Mathf.CeilToInt(staminaBase * Mathf.Pow(1.0f + staminaRate, level - 1)); }
    public int Will(int level) { return Mathf.CeilToInt(willBase * Mathf.Pow(1.0f + willRate, level - 1)); }
    public int AttackPower(int level) { return Mathf.CeilToInt(attackPowerBase * Mathf.Pow(1.0f + attackPowerRate, level - 1)); }
    public int MagicPower(int level) { return Mathf.CeilToInt(magicPowerBase * Mathf.Pow(1.0f + magicPowerRate, level - 1)); }
    public int PhysicalDefense(int level) { return Mathf.CeilToInt(physicalDefenseBase * Mathf.Pow(1.0f + physicalDefenseRate, level - 1)); }
    public int MagicDefense(int level){ return Mathf.CeilToInt(magicDefenseBase * Mathf.Pow(1.0f + magicDefenseRate, level - 1)); }

    public bool IsHero()
    {
        return faction == Team.Faction.LEFT;
    }

    public bool IsMonster()
    {
        return faction == Team.Faction.RIGHT;
    }

    /// <summary>
    /// Tags are checked in enum declaration order, so a fighter tagged both "elite" and "boss"
    /// reports "elite". A fighter with no difficulty tag reports "fodder".
    /// </summary>
    public string GetFighterDifficultyName()
    {
        string[] difficultyTags = System.Enum.GetNames(typeof(EFighterDifficulty));
        foreach (string tag in difficultyTags)
        {
            if (HasTag(tag))
            {
                return tag;
            }
        }

        return FighterRecord.EFighterDifficulty.fodder.ToString();
    }

    /// <summary>
    /// Returns null until the loot prefab is loaded, so callers such as DebugUnlockAll skip the
    /// loot step in that case.
    /// </summary>
    public BC.ItemLoot GetLootTable()
    {
        if (lootPrefab != null && lootPrefab.isLoaded)
        {
			return lootPrefab.asset.GetComponent<BC.ItemLoot>();
        }
        
        return null;
    }

    /// <summary>
    /// Returns the ordinal difference, positive when this fighter ranks higher. Example: elite (3)
    /// against soldier (1) gives 2. A null rhs counts as lower.
    /// </summary>
    public int CompareFighterDifficulty(FighterRecord rhs)
    {
        if (rhs == null)
        {
            return 1;
        }

        System.Type enumType = typeof(EFighterDifficulty);
        EFighterDifficulty leftType = (EFighterDifficulty)System.Enum.Parse(enumType, GetFighterDifficultyName(), true);
        EFighterDifficulty rightType = (EFighterDifficulty)System.Enum.Parse(enumType, rhs.GetFighterDifficultyName(), true);
        return (int)leftType - (int)rightType;
    }

    #region Bestiary Management

    static List<FighterRecord> m_beastListCache = null;
    static Dictionary<string, List<FighterRecord>> m_beastsByCommonBestiary = null;

    public enum CombatKnowledge
    {
        None,               // Base enemy information known
        Description,        // Enemy description & name unlocked
        HP,                 // HP unlocked
        Attack,             // Attack power unlocked
        Defense,            // Defense unlocked
        MagDefense,         // Magic defense unlocked
        XP,                 // XP reward unlocked
        Gold,               // Gold unlocked
        CombatAbilityNames, // Ability names unlocked
        CombatAbilityDescs, // Ability effect unlocked
        DungeonAbilities,   // Dungeon abilities unlocked (Z1 Lady)
    }

    // how many sightings a beast needs before it is known to a part of the game (HasBeastBeenSeen's times)
    public enum BeastBeenSeenFlags
    {
        BESTIARY = 1,
    }

    public bool HasBeastBeenSeen(int times = 1)
    {
        if (Singleton<GlobalVars>.Instance.enableHiddenBestiaryEntries)
            return true;

        List<FighterRecord> recs = GetRelevantBeasts(this);
        foreach (FighterRecord rec in recs)
        {
            if (Singleton<GameState>.Instance.GetGameplayStat("monsterSeen", rec.id) > 0)
                return true;
        }
        return false;
    }

    public bool HasBeastBeenSeenInDungeon(string dungeonId, int times = 1)
    {
        if (Singleton<GlobalVars>.Instance.enableHiddenBestiaryEntries)
            return true;

        List<FighterRecord> recs = GetRelevantBeasts(this);
        foreach (FighterRecord rec in recs)
        {
            if (Singleton<GameState>.Instance.GetGameplayStat("monsterSeen", dungeonId, rec.id) > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Sums kills across all records sharing commonBestiaryId, so variants in other dungeons count
    /// toward the same knowledge.
    /// </summary>
    public int GetBeastNumberKilled()
    {
        int totalCount = 0;
        List<FighterRecord> recs = GetRelevantBeasts(this);
        foreach (FighterRecord rec in recs)
        {
            totalCount += Singleton<GameState>.Instance.GetGameplayStat("monsterKilled", rec.id);
        }
        return totalCount;
    }

    public bool HasBeastBeenKilled(int times = 1)
    {
        return Singleton<GlobalVars>.Instance.enableAllBestiaryKnowledge || (this.GetBeastNumberKilled() >= times);
    }

    public float GetCombatKnowledgeProportionValue(FighterRecord.CombatKnowledge item)
    {
        switch (item)
        {
            case CombatKnowledge.Description: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultDescriptionKillPercent;
            case CombatKnowledge.HP: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultHPKillPercent;
            case CombatKnowledge.Attack: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultAttackKillPercent;
            case CombatKnowledge.Defense: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultDefenseKillPercent;
            case CombatKnowledge.MagDefense: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultMagDefenseKillPercent;
            case CombatKnowledge.XP: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultXPKillPercent;
            case CombatKnowledge.Gold: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultGoldKillPercent;
            case CombatKnowledge.CombatAbilityNames: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultCombatAbilitiesNameKillPercent;
            case CombatKnowledge.CombatAbilityDescs: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultCombatAbilitiesDescKillPercent;
            case CombatKnowledge.DungeonAbilities: return Singleton<GlobalVars>.Instance.combatKnowledgeDefaultDungeonAbilitiesKillPercent;
            // Items without a case, including None, use 1 and so need the full kill count.
            default: return 1f;
        }
    }

    /// <summary>
    /// In witnessing mode, a single kill reveals every drop. Otherwise each item needs its own
    /// recorded drop.
    /// </summary>
    public bool HasDroppedItem(string itemId)
    {
        if (Singleton<GlobalVars>.Instance.enableAllBestiaryKnowledge)
        {
            return true;
        }
        else if (unlockKnowledgeViaWitnessing)
        {
            return HasBeastBeenKilled(1);
        }
        else
        {
            return Singleton<GameState>.Instance.GetGameplayStat("monsterDroppedLoot", this.id, itemId) > 0;
        }
    }

    public bool IsUnlocked(CombatKnowledge item, string metadata = null)
    {
        // Heroes always show full knowledge.
        if (IsHero() || Singleton<GlobalVars>.Instance.enableAllBestiaryKnowledge)
        {
            return true;
        }

        if (unlockKnowledgeViaWitnessing)
        {
            // In witnessing mode, only ability names and descriptions stay locked. They open after
            // one kill, or once the ability named by metadata has been witnessed on any fighter
            // sharing this commonBestiaryId.
            switch (item)
            {
				case CombatKnowledge.CombatAbilityNames:
				case CombatKnowledge.CombatAbilityDescs:
					{
						if (HasBeastBeenKilled(1))
							return true;

						int totalCount = 0;
						List<FighterRecord> recs = GetRelevantBeasts(this);
						foreach (FighterRecord rec in recs)
						{
							totalCount += Singleton<GameState>.Instance.GetGameplayStat("abilityWitnessed", metadata, rec.id);
						}
						return totalCount > 0;
					}
                default: return true;
            }
        }
        else
        {
            // The kill threshold is ceil(numToKillForMaxCombatKnowledge * proportion). Example: 10
            // kills with proportion 0.25 needs ceil(2.5) = 3 kills, summed across every record in
            // the same bestiary group.
            float proportion = GetCombatKnowledgeProportionValue(item);
            return HasBeastBeenKilled(Mathf.CeilToInt(numToKillForMaxCombatKnowledge * proportion));
        }
    }

    /// <summary>
    /// Reports the items whose threshold lies in (beforeKillCount, afterKillCount], in enum
    /// declaration order. Example: with a threshold of 3, going from 2 to 3 reports the item, but
    /// going from 3 to 4 does not.
    /// </summary>
    public List<CombatKnowledge> GetChangedKnowledgeOnKill(int beforeKillCount, int afterKillCount)
    {
        System.Array allKnowledgeItems = System.Enum.GetValues(typeof(CombatKnowledge));
        List<CombatKnowledge> changedKnowledgeItems = new List<CombatKnowledge>();

        foreach (CombatKnowledge knowledgeItem in allKnowledgeItems)
        {
            if (unlockKnowledgeViaWitnessing)
            {
                // In witnessing mode every item, None included, is reported only on the first
                // kill, going from 0 to above 0.
                if (beforeKillCount == 0 && afterKillCount > 0)
                {
                    changedKnowledgeItems.Add(knowledgeItem); // All knowledge is unlocked as soon as you see an ability that monster will use
                }
            }
            else
            {
                float knowledgeValue = GetCombatKnowledgeProportionValue(knowledgeItem);
                int threshold = Mathf.CeilToInt(numToKillForMaxCombatKnowledge * knowledgeValue);

                if (beforeKillCount < threshold && threshold <= afterKillCount)
                {
                    changedKnowledgeItems.Add(knowledgeItem);
                }
            }
        }
        return changedKnowledgeItems;
    }

    /// <summary>
    /// SetMaxGameplayStat leaves higher counts alone, while the IncreaseGameplayStat calls below
    /// add numKill on every call. Quest stats are written only inside a major dungeon, where
    /// questId is non-empty.
    /// </summary>
    public void DebugUnlockAll()
    {
        int numKill = numToKillForMaxCombatKnowledge;
        if (unlockKnowledgeViaWitnessing)
        {
            numKill = 1;
        }

        string questId = DungeonMaster.Instance.isInMajorDungeon ? DungeonMaster.Instance.currentDungeon.dungeonId : string.Empty;

        Singleton<GameState>.Instance.SetMaxGameplayStat("monsterSeen", this.id, numKill);

        {
            Singleton<GameState>.Instance.SetMaxGameplayStat("monsterKilled", this.id, numKill);

            if (!questId.Blank())
            {
                Singleton<GameState>.Instance.IncreaseGameplayStat("monsterKilled", questId, numKill);
                Singleton<GameState>.Instance.IncreaseGameplayStat("monsterKilled", questId, this.id, numKill);
            }
        }

        foreach (string tag in this.tags)
        {
            Singleton<GameState>.Instance.IncreaseGameplayStat("monsterKilled", "tag:" + tag , numKill);
            if (tag == "boss")
            {
                Singleton<GameState>.Instance.IncreaseGameplayStat("bossKilled", numKill);
                Singleton<GameState>.Instance.IncreaseGameplayStat("bossKilled", this.id, numKill);

                if (!questId.Blank())
                {
                    Singleton<GameState>.Instance.IncreaseGameplayStat("bossKilled", questId, numKill);
                    Singleton<GameState>.Instance.IncreaseGameplayStat("bossKilled", questId, this.id, numKill);
                }
            }
        }
        if (!unlockKnowledgeViaWitnessing)
        {
            BC.ItemLoot lootTable = this.GetLootTable();

            if (lootTable != null)
            {
                List<ItemRecord> itemRecords = new List<ItemRecord>();
                System.Object itemRecordsCast = itemRecords;
                lootTable.CollectAllUniqueSelections(ref itemRecordsCast);

                foreach (ItemRecord itemRecord in itemRecords)
                {
                    // Raises each drop stat to 1 only when it is not already positive, so existing
                    // counts are kept.
                    if (Singleton<GameState>.Instance.GetGameplayStat("monsterDroppedLoot", this.id, itemRecord.id) <= 0)
                        Singleton<GameState>.Instance.IncreaseGameplayStat("monsterDroppedLoot", this.id, itemRecord.id, 1);
                }
            }
        }
    }

    /// <summary>
    /// The list is built once and cached. Records added later are not picked up, and
    /// commonBestiaryFighterRec is filled only during this first build. Only monster records that
    /// represent their group are listed.
    /// </summary>
    public static List<FighterRecord> GetBestiaryList()
	{
		if (m_beastListCache == null)
		{
			m_beastListCache = new List<FighterRecord>();
			foreach (FighterRecord rec in BaseRecord<FighterRecord>.m_cache["id"].Values)
			{
                if (!rec.commonBestiaryId.Blank())
                {
                    rec.commonBestiaryFighterRec = FighterRecord.Find(rec.commonBestiaryId);
                }

                if (!rec.excludeFromBestiary && rec.IsMonster() && !m_beastListCache.Contains(rec) && rec.id == rec.commonBestiaryId)
				{
					m_beastListCache.Add(rec);
				}
			}
			// Sorts ascending by bestiarySortValue. List.Sort is not stable, so entries with equal
			// values have no fixed order.
			m_beastListCache.Sort(SortByBestiaryValue);
		}
		return m_beastListCache;
	}

    /// <summary>
    /// Groups are cached per commonBestiaryId on first request and never rebuilt. The group is
    /// keyed by rec, not by this.
    /// </summary>
    public List<FighterRecord> GetRelevantBeasts(FighterRecord rec)
    {
        if (m_beastsByCommonBestiary == null)
        {
            m_beastsByCommonBestiary = new Dictionary<string, List<FighterRecord>>();
        }

        if (!m_beastsByCommonBestiary.ContainsKey(rec.commonBestiaryId))
        {
            m_beastsByCommonBestiary.Add(rec.commonBestiaryId, FighterRecord.FindAllByProperty("commonBestiaryId", rec.commonBestiaryId));
        }

        return m_beastsByCommonBestiary[rec.commonBestiaryId];
    }

    static int SortByXPValue(FighterRecord b1, FighterRecord b2)
    {
        if (b1.xpValue > b2.xpValue)
        {
            return 1;
        }
        else if (b1.xpValue < b2.xpValue)
        {
            return -1;
        }

        return 0;
    }

    static int SortByBestiaryValue(FighterRecord b1, FighterRecord b2)
    {
        if (b1.bestiarySortValue > b2.bestiarySortValue)
        {
            return 1;
        }
        else if (b1.bestiarySortValue < b2.bestiarySortValue)
        {
            return -1;
        }

        return 0;
    }

    #endregion
}

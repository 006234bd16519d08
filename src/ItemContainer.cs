/*
 * Defines loot spawn settings, a rarity roller built from comma-separated percentage weights, and
 * a Unity component for containers the player can loot. When the player interacts, the container
 * either starts a timed harvest on the shared LootingProgressBar and loots once Update sees it
 * finish, or loots at once. Looting moves listed items, generated loot and gold into the game
 * inventory, plays a sound and starts fading the main meshes. The static isHarvesting flag is
 * shared by every container and blocks new interactions while a harvest runs. Start extends the
 * mesh list that Awake seeds, so Unity's Awake-before-Start order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BC;
using Rewired;

public class ItemLootSpawnParams
{
	public ItemRarityChances rarityChances;
	public float enchantChance;
	public int enchantLevelMin;
	public int enchantLevelMax;
}

public class ItemRarityChances
{
	/// <summary>
	/// Holds running totals, not the raw weights: "10,20,30" parses to [10,30,60].
	/// </summary>
	public int[] chanceRanges { get; set; }

	private string chanceStr;

	public ItemRarityChances(string str = null)
	{
		if (str != null) {
			Parse(str);
		}
	}

	public ItemRarityChances Parse(string str)
	{
		// Re-parsing the last parsed string is skipped. int.Parse throws on any entry that is not
		// an integer.
		if (chanceStr != str) {
			chanceStr = str;
			string[] split = chanceStr.Split(new char[]{ ',' });
			int count = split.Length;
			chanceRanges = new int[count];
			int total = 0;
			for (int i = 0; i < count; ++i) {
				total += int.Parse(split[i]);
				chanceRanges[i] = total;
			}
		}
		return this;
	}

	public ItemRarity RollForRarity()
    {
        // Random.Range with int arguments excludes the upper bound, so val runs from 1 to 100
        // inclusive.
        int val = UnityEngine.Random.Range(0, 100) + 1;
        int i = 0;
        for (; i < chanceRanges.Length; ++i) {
			// With [10,30,60], a roll of 25 stops at index 1. A roll of 75 passes every total, so
			// i ends at 3, one past the last entry.
			if (val <= chanceRanges[i]) {
                break;
            }
        }
        return (ItemRarity)i;
    }
}

public class ItemContainer : DungeonBehavior, IInteractable
{
    [SerializeField]
    private GameObject m_visual;

    /// <summary>
    /// Falls back to this object when no visual was assigned in the inspector.
    /// </summary>
    public GameObject visual {
        get {
            if (m_visual == null) {
                m_visual = gameObject;
            }
            return m_visual;
        }
    }

    private Player playerInput { get; set; }

    /// <summary>
    /// Fixed items granted by TakeAll, looked up by record id.
    /// </summary>
    public List<ContainsItem> m_contains;

    [SerializeField]
    protected ItemLoot m_loot;

    public ItemLoot loot {
        get {
            return m_loot;
        }
    }

    public int gold { get; set; }
    private int playerLOSRayCastMask { get; set; }

    [SerializeField]
    private float m_timeToHarvest = 2.0f;
    private float timeToHarvest {
        get {
            return m_timeToHarvest;
        }
    }

    [SerializeField]
    private float m_fadeTimeSeconds = 6.0f;
    private float fadePerSecond { get; set; }
    private float alpha { get; set; }

    public GameObject loreSparkleObj { get; protected set; }

    protected List<MeshRenderer> m_mainMeshes = new List<MeshRenderer>();
    protected List<Material[]> m_mainMeshMaterials = new List<Material[]>();
    protected MeshRenderer emptyMesh { get; set; }

    protected bool m_opened;
    private bool m_updateAnimOpenState = true;

    /// <summary>
    /// The setter flags the animator for a resync only when the value really changes. Update then
    /// pushes it once.
    /// </summary>
    public bool opened {
        get {
            return m_opened;
        }
        set {
            if (m_opened != value) {
                m_updateAnimOpenState = true;
            }
            m_opened = value;
        }
    }

    public bool empty {
        get {
            return opened || loot == null;
        }
    }

    private UnityEngine.Animator m_animator;
    private bool m_fadeMainMesh = false;

	private bool m_directorAssignedLoot = false;
	public bool directorAssignedLoot {
		get {
			return m_directorAssignedLoot;
		}
		set {
			m_directorAssignedLoot = value;
		}
	}

    protected bool m_useDungeonData = true;

    public static bool isHarvesting { get; set; }

	public bool disableMainMeshOnStart { get; set; }
	public bool useDungeonData { get { return m_useDungeonData; } set { m_useDungeonData = value; } }

    protected override void Awake()
    {
        m_animator = gameObject.GetComponent<UnityEngine.Animator>();

        // Passing true includes inactive children. The first descendant whose name contains
        // "LoreSparkles" wins.
        UnityEngine.Transform[] allChildren = this.gameObject.GetComponentsInChildren<UnityEngine.Transform>(true);
        foreach(UnityEngine.Transform child in allChildren)
        {
            if(child.name.Contains("LoreSparkles")) {
                this.loreSparkleObj = child.gameObject;
                break;
            }
        }

        // The object's own renderer is always the first entry. Start appends the "FadeOnUse" child
        // renderers after it.
        m_mainMeshes.Add(gameObject.GetComponent<MeshRenderer>());

        // Converts the fade duration into an alpha step per second. The default of 6 seconds gives
        // about 0.167.
        fadePerSecond = 1.0f / m_fadeTimeSeconds;
        alpha = 1.0f;

        // Layers that block line of sight in CanAttemptInteract.
        string[] rayCastMasks = { "VisualObstacles", "Obstacles", "Ground", "Blocking" };
        playerLOSRayCastMask = LayerMask.GetMask(rayCastMasks);
    }

    protected override void Start()
    {
        var mainMeshObj = MyExtensionMethods.FindChildByName(this.gameObject, "FadeOnUse", true);
        if(mainMeshObj != null) {
            MeshRenderer[] renderer = mainMeshObj.GetComponentsInChildren<MeshRenderer>();
            m_mainMeshes.AddRange(renderer);
        }

        // Materials are captured only when an "Empty" child exists. Every fade path also checks
        // emptyMesh, so m_mainMeshMaterials stays index-aligned with m_mainMeshes.
        var emptyMeshObj = MyExtensionMethods.FindChildByName(this.gameObject, "Empty", true);
        if(emptyMeshObj != null) {
            emptyMesh = emptyMeshObj.GetComponent<MeshRenderer>();

            foreach (MeshRenderer mm in m_mainMeshes) {
                // Renderer.materials returns per-renderer instances, so fading them leaves shared
                // materials untouched.
                m_mainMeshMaterials.Add(mm.materials);
            }
        }

        playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);

        if(useDungeonData) {
            opened = m_opened;
        }

		// Sparkles are told they were consumed if they have an animator; otherwise they are simply
		// deactivated. The meshes then vanish without fading.
		if (disableMainMeshOnStart) {
			if (loreSparkleObj != null) {
				var loreAnimator = loreSparkleObj.GetComponent<UnityEngine.Animator> ();
				if (loreAnimator != null) {
					loreAnimator.SetBool ("Consumed", true);
				} else {
					loreSparkleObj.SetActive (false);
				}
			}

			DisableMainMesh();
		}
    }

    protected override void Update()
    {
        base.Update();

        // Resync happens once per change. OnEnable sets the flag again so a re-enabled animator
        // gets the current state.
        if (MyExtensionMethods.IsValid(m_animator) && m_updateAnimOpenState) {
            m_updateAnimOpenState = false;
            m_animator.SetBool("Opened", opened);
        }

        if (this.m_fadeMainMesh && emptyMesh != null && m_mainMeshes.Count > 0) {
            for (int i = 0; i < m_mainMeshes.Count; ++i) {

                 for (int ii = 0; ii < m_mainMeshMaterials[i].Length; ++ii) {
                    Color c = m_mainMeshMaterials[i][ii].color;

                    // alpha is a single value shared by all meshes and materials. It is clamped so
                    // it never goes below zero.
                    alpha -= fadePerSecond * Time.deltaTime;
                    alpha = Mathf.Max(0.0f, alpha);

                    c.a = alpha;
                    m_mainMeshMaterials[i][ii].color = c;
                }
                if (alpha <= float.Epsilon) {
                    this.m_fadeMainMesh = false;
                }

                // Assigning the array back is what makes the renderer use the changed colors.
                m_mainMeshes[i].materials = m_mainMeshMaterials[i];
            }
        }

        // Harvest completion is polled every frame. When the bar reports this object as harvested,
        // the container loots and the bar is released.
        if (LootingProgressBar.Instance != null) {
            var harvestBar = LootingProgressBar.Instance;
            if (harvestBar.IsHarvestingObject(this.gameObject)) {
                if (harvestBar.isHarvested) {
                    this.lootContainer();
                    harvestBar.StopHarvesting();
                }
            }
        }
    }

	public void OnEnable()
    {
        m_updateAnimOpenState = true;
    }


    /// <summary>
    /// Switches each material to the Fade blend mode so alpha is honored, then sets alpha to zero
    /// at once instead of animating it.
    /// </summary>
    public void DisableMainMesh()
    {
        if (emptyMesh != null && m_mainMeshes.Count > 0) {
            for (int i = 0; i < m_mainMeshMaterials.Count; ++i) {
                for (int ii = 0; ii < m_mainMeshMaterials[i].Length; ++ii) {
                    RenderUtil.SetupMaterialWithBlendMode(ref m_mainMeshMaterials[i][ii], ERenderModes.Fade);
                }
            }

            for (int i = 0; i < m_mainMeshes.Count; ++i) {
                for (int ii = 0; ii < m_mainMeshMaterials[i].Length; ++ii) {
                    Color c = m_mainMeshMaterials[i][ii].color;
                    c.a = 0.0f;
                    m_mainMeshMaterials[i][ii].color = c;
                }

                m_mainMeshes[i].materials = m_mainMeshMaterials[i];
            }
        }
    }

    /// <summary>
    /// A null loot also clears gold. Sparkles and meshes are then shown or hidden to match.
    /// </summary>
    public void SetLoot(ItemLoot _loot)
    {
        m_loot = _loot;
        if (loot == null) {
            gold = 0;
        }
        updateLoreSparkles();
    }

    /// <summary>
    /// Compares squared distances to avoid a square root: with interactDistance 3, any squared
    /// distance below 9 counts. Returns false when no player exists.
    /// </summary>
    public bool InRangeOfPlayer()
    {
        float sqrDist = Mathf.Infinity;
        if (BehaviourSingleton<DungeonPlayer>.InstanceNoCreate != null) {
            sqrDist = (BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position - cachedTransform.position).sqrMagnitude;
            return sqrDist < BehaviourSingleton<DungeonPlayer>.Instance.interactDistance * BehaviourSingleton<DungeonPlayer>.Instance.interactDistance;
        }
        return false;
    }

    /// <summary>
    /// Order matters. Fixed items come first, then loot is generated, and gold is merged into that
    /// loot if it exists, otherwise paid straight to the inventory. Loot is transferred last. The
    /// sound plays when anything was granted, when the container skips dungeon data, or when it is
    /// forced.
    /// </summary>
    public virtual void TakeAll(bool forceTakeEffects = false)
    {
		bool playNolooteEffect = !useDungeonData;

        foreach (var containedItem in this.m_contains) {
            // Blank ids are skipped, and unknown ids are logged and skipped, so one bad entry does
            // not stop the rest.
            if (!MyExtensionMethods.Blank(containedItem.id)) {
                var record = BaseRecord<ItemRecord>.Find(containedItem.id);
                if (record == null) {
                    Debug.LogWarningFormat(this, "ItemContainer contains invalid item id {0}", containedItem.id);
                    continue;
                }
                var item = new ItemInstance(record, containedItem.quantity);
                playNolooteEffect = true;
                Singleton<GameState>.Instance.inventory.AddItem(item, true);
            }
        }

        if (loot != null) {
            loot.GenerateLoot();
        }

        if (gold > 0) {
            if (loot != null) {
                loot.AddGold(gold);
            } else {
				playNolooteEffect = true;
                Singleton<GameState>.Instance.inventory.AddGold(gold, true);
            }
        }

        if (loot != null) {
			playNolooteEffect = true;
            loot.TakeAll(Singleton<GameState>.Instance.inventory);
        }

        // Gold and loot are cleared after transfer so they cannot be granted a second time.
        gold = 0;
        m_loot = null;

		if (playNolooteEffect || forceTakeEffects) {
            AkSoundEngine.PostEvent("take_all", gameObject);
        }

        if (loreSparkleObj != null) {
            var animator = loreSparkleObj.GetComponent<UnityEngine.Animator>();
            if (animator != null) {
                animator.SetBool("Consumed", true);
            } else {
                loreSparkleObj.SetActive(false);
            }
        }

        // Fading needs materials in Fade mode first. Update then lowers alpha from 1 to 0.
        if (m_mainMeshes.Count > 0 && emptyMesh != null) {
            for (int i = 0; i < m_mainMeshMaterials.Count; ++i) {
                for (int ii = 0; ii < m_mainMeshMaterials[i].Length; ++ii) {
                    RenderUtil.SetupMaterialWithBlendMode(ref m_mainMeshMaterials[i][ii], ERenderModes.Fade);
                }
            }

            m_fadeMainMesh = true;
            alpha = 1.0f;
        }
    }

    /// <summary>
    /// Called from Update once a harvest finishes or from Interact when there is no timed harvest.
    /// It releases the global harvest flag before granting items and marks the container opened.
    /// The looted-container stat is counted globally, and once more per dungeon inside a major
    /// dungeon.
    /// </summary>
    private void lootContainer()
    {
        ItemContainer.isHarvesting = false;
        TakeAll();
        opened = true;
        Singleton<GameState>.Instance.IncreaseGameplayStat("containersLooted", 1);
        if (BCDungeon.DungeonMaster.Instance.isInMajorDungeon) {
            string dungeonId = BCDungeon.DungeonMaster.Instance.currentDungeon.dungeonId;
            Singleton<GameState>.Instance.IncreaseGameplayStat("containersLooted", dungeonId, 1);
        }
    }

    private void updateLoreSparkles()
    {
        // An empty or opened container hides its sparkles. Its main meshes are hidden only when an
        // "Empty" child exists to show in their place.
        if (loot == null || opened) {
            if (loreSparkleObj != null) {
                loreSparkleObj.SetActive(false);
            }

            if (m_mainMeshes.Count > 0 && emptyMesh != null) {
                foreach (var mm in m_mainMeshes) {
                    mm.enabled = false;
                }
            }

            return;
        }
        if (loreSparkleObj != null) {
            loreSparkleObj.SetActive(true);
        }

        if(m_mainMeshes.Count > 0 && emptyMesh != null) {
            foreach(var mm in m_mainMeshes) {
                mm.enabled = true;
            }
        }
    }

    public virtual bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
    {
        // Any container being harvested blocks interaction with all of them.
        if (isHarvesting) {
            return false;
        }

        //determine if player has line of sight
        var sourceRayPos = this.cachedTransform.position;
        // Both ray ends are raised one unit above the pivots. Any hit on an object other than this
        // container counts as blocked sight.
        sourceRayPos.y += 1;

        var destRayPos = BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position;
        destRayPos.y += 1;

        var dir = destRayPos - sourceRayPos;
        var rayHits = Physics.RaycastAll(sourceRayPos, dir.normalized, dir.magnitude, playerLOSRayCastMask);

        if (rayHits != null && rayHits.Length > 0) {
            foreach (var rayHit in rayHits) {
                if (rayHit.collider.gameObject != this.gameObject) {
                    return false;
                }
            }
        }

        if (!opened && InRangeOfPlayer()) {
            return true;
        }
        else {
            // When interaction is no longer possible, an ongoing harvest of this container is
            // cancelled.
            if (LootingProgressBar.Instance != null && LootingProgressBar.Instance.IsHarvestingObject(this.gameObject)) {
                LootingProgressBar.Instance.StopHarvesting();
            }
        }
        return false;
    }

    public virtual bool Interact(DungeonFighter f, SkillInstance si)
    {
        // An opened container with no gold reports the interaction as handled without doing
        // anything.
        if (opened && gold <=0) {
            return true;
        }

        // A positive harvest time with a progress bar present starts a timed harvest. A zero time
        // or no bar loots immediately.
        if (LootingProgressBar.Instance != null && timeToHarvest > 0) { //quick hack for other folks who use this component for other things
            var harvestBar = LootingProgressBar.Instance;
            if (!harvestBar.IsHarvestingObject(this.gameObject)) {
                harvestBar.StartHarvesting(this.gameObject, timeToHarvest);
            }
            ItemContainer.isHarvesting = true;
        }
        else
        {
            lootContainer();
        }

        return true;
    }

    public bool StopInteract()
    {
        // Returns false while any harvest is flagged, so the harvest is not stopped from here.
        if (ItemContainer.isHarvesting) {
            return false;
        }

        if (LootingProgressBar.Instance != null) {
            var harvestBar = LootingProgressBar.Instance;
            if (harvestBar.IsHarvestingObject(this.gameObject)) {
                harvestBar.StopHarvesting();
            }
        }
        return true;
    }

    public virtual void CancelInteract()
    {
        ItemContainer.isHarvesting = false;
        // Resetting opened lets the player interact with the container again.
        opened = false;

        if (LootingProgressBar.Instance != null) {
            var harvestBar = LootingProgressBar.Instance;
            if (harvestBar.IsHarvestingObject(this.gameObject)) {
                harvestBar.StopHarvesting();
            }
        }

    }


    /// <summary>
    /// Serializable so the inspector can edit m_contains. Quantity defaults to one.
    /// </summary>
    [System.Serializable]
    public class ContainsItem
    {
        public string id;
        public int quantity = 1;
    }
}

/*
 * Builds and drives a lore browser. The singleton LoreUI turns the unlocked lore chains into a
 * collapsible tree of location headers, chain headers and lore entries, and LoreChainUI shows each
 * chain header's progress and reward. Enabling the object rebuilds the tree from LoreManager, and
 * disabling it destroys every button. Focusing a chain or entry button stores the chain and piece
 * it refers to and raises dirty flags, and the next Update redraws the completion reward panel and
 * the entry text from that state.
 */
namespace BC
{
    using UnityEngine;
    using UnityEngine.Events;
    using System;
    using System.Collections.Generic;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Per-chain-header widget that shows the completed/total piece count and the reward icon or
    /// item for one lore chain, tinted by whether the chain is still active. Data arrives through
    /// SetChain and is drawn once on the following LateUpdate.
    /// </summary>
    public class LoreChainUI : UIBehaviour
    {
        /// <summary>
        /// Child widgets found by name in Awake; a missing child leaves its property null.
        /// </summary>
        private TMPro.TextMeshProUGUI amountLabel
        {
            get;
            set;
        }

        private Image rewardIcon
        {
            get;
            set;
        }

        private ItemIconUI rewardItemUI
        {
            get;
            set;
        }

        /// <summary>
        /// Values from the last SetChain call, read only by LateUpdate.
        /// </summary>
        private LoreData m_chain;
        private Sprite m_sprite;
        private ItemRecord m_itemRecord;

        /// <summary>
        /// Set by SetChain and cleared by LateUpdate, so the labels are rebuilt once per new chain
        /// rather than every frame.
        /// </summary>
        private bool m_isDirty = false;

        protected override void Awake()
        {
            base.Awake();

            GameObject obj;

            /* Amount */
            obj = gameObject.FindChildByName("CompletedCount");

            if (obj != null)
            {
                amountLabel = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            /* Icon */
            obj = gameObject.FindChildByName("RewardIcon");

            if (obj != null)
            {
                rewardIcon = obj.GetComponent<Image>();
            }

            /* Item */
            obj = gameObject.FindChildByName("RewardItemUI");

            if (obj != null)
            {
                rewardItemUI = obj.GetComponent<ItemIconUI>();
            }
        }

        /// <summary>
        /// Only stores the inputs; nothing is drawn until LateUpdate sees the dirty flag, so
        /// several calls in one frame draw just the last values.
        /// </summary>
        public void SetChain(LoreData chain, Sprite sprite, ItemRecord record)
        {
            m_chain = chain;
            m_sprite = sprite;
            m_itemRecord = record;
            m_isDirty = true;
        }

        private void LateUpdate()
        {
            if (m_isDirty)
            {
                if (m_chain != null)
                {
                    // The total comes from the chain record's piece list and the completed count
                    // from the instance dictionary, so pieces with a null instance count towards
                    // the total but never towards completed. Example: a record listing 5 pieces
                    // with 2 instances in Complete shows 2/5.
                    int totalCount = m_chain.loreChain.record.lorePieces.Count;
                    int completedCount = 0;

                    foreach (string id in m_chain.lorePieces.Keys)
                    {
                        if (m_chain.lorePieces[id] != null)
                        {
                            if (m_chain.lorePieces[id].state == ELoreState.Complete)
                            {
                                completedCount++;
                            }
                        }
                    }

                    amountLabel.text = string.Format("{0}/{1}", completedCount, totalCount);
                    // Any chain state other than Active, not just Complete, uses the completed
                    // colours.
                    amountLabel.color = (m_chain.loreChain.state == ELoreState.Active) ? LoreUI.IncompleteColor : LoreUI.CompletedColor;

                    // Without a sprite the icon object is hidden rather than left showing an
                    // earlier image.
                    if (m_sprite != null)
                    {
                        rewardIcon.gameObject.SetActive(true);
                        rewardIcon.sprite = m_sprite;
                        rewardIcon.color = (m_chain.loreChain.state == ELoreState.Active) ? LoreUI.IncompleteIconColor : LoreUI.CompletedIconColor;
                    }
                    else
                    {
                        rewardIcon.gameObject.SetActive(false);
                    }

                    // The item widget shows the reward record at its default rarity, tinted like
                    // the icon.
                    if (m_itemRecord != null)
                    {
                        rewardItemUI.gameObject.SetActive(true);
                        rewardItemUI.data = m_itemRecord;
                        rewardItemUI.rarity = m_itemRecord.defaultRarity;
                        rewardItemUI.iconImage.color = (m_chain.loreChain.state == ELoreState.Active) ? LoreUI.IncompleteIconColor : LoreUI.CompletedIconColor;
                    }
                    else
                    {
                        rewardItemUI.gameObject.SetActive(false);
                    }
                }

                // Cleared even when no chain is set, so a null chain leaves the previous labels as
                // they were until SetChain is called again.
                m_isDirty = false;
            }
        }
    }

    /// <summary>
    /// Singleton lore page; its public static colours are also read by LoreChainUI.
    /// </summary>
    public class LoreUI : UIBehaviourSingleton<LoreUI>
    {
        /// <summary>
        /// Payload stored in each tree button's data. Location headers fill only dungeonId, chain
        /// headers add chainData, and lore entries also fill lorePiece, which may be null.
        /// </summary>
        private struct LoreRef
        {
            public string dungeonId;
            public LoreData chainData;
            public LoreInstance lorePiece;
        }

        [SerializeField]
        private Sprite m_perkSprite;
        [SerializeField]
        private Sprite m_goldSprite;

        // UI
        [SerializeField]
        private AirshipButtonGroup m_loreTreeGroup;
        [SerializeField]
        private CollapsibleHeaderButton m_locationHeaderTemplate;
        [SerializeField]
        private CollapsibleHeaderButton m_chainHeaderTemplate;
        [SerializeField]
        private CollapsibleHeaderButton m_loreEntryTemplate;
        [SerializeField]
        private AirshipUIScrollableBox m_loreScrollingBox;

        private AirshipUIComponent uiContainer
        {
            get;
            set;
        }

        private Scrollbar scrollbar
        {
            get;
            set;
        }

        private List<CollapsibleHeaderButton> locationHeaders
        {
            get;
            set;
        }

        private List<CollapsibleHeaderButton> allButtons
        {
            get;
            set;
        }

        private GameObject completionRewardObj
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI loreEntryTitle
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI loreEntryBody
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI completionRewardTitle
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI completionRewardProgressLabel
        {
            get;
            set;
        }

        private Image completionRewardIcon
        {
            get;
            set;
        }

        private ItemIconUI completionRewardItemUI
        {
            get;
            set;
        }

        private GameObject completionRewardNonItemContainer
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI completionRewardNonItemName
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI completionRewardNonItemDescription
        {
            get;
            set;
        }

        private GameObject goldRewardContainer
        {
            get;
            set;
        }

        private TMPro.TextMeshProUGUI goldRewardLabel
        {
            get;
            set;
        }

        private ItemDetailsUI completionRewardItemDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Localised strings shared by every instance; Awake creates all five once, keyed off
        /// HiddenValueString being null.
        /// </summary>
        private static LocString HiddenValueString
        {
            get;
            set;
        }

        private static LocString GoldNameLocString
        {
            get;
            set;
        }

        private static LocString PerkNameLocString
        {
            get;
            set;
        }

        private static LocString GoldDescLocString
        {
            get;
            set;
        }

        private static LocString PerkDescLocString
        {
            get;
            set;
        }

        /// <summary>
        /// Number of further Update calls that force the scrollbar back to 0; Repopulate sets it to
        /// 3.
        /// </summary>
        private int m_dirtyFrames;

        /// <summary>
        /// Raised when the focused chain changes; Update then rebuilds the completion reward panel.
        /// </summary>
        private bool m_chainDirty;
        /// <summary>
        /// Raised when the focused piece changes; Update then rewrites the entry title and body.
        /// </summary>
        private bool m_entryDirty;
        private string m_currentDungeonId;
        /// <summary>
        /// Chain and piece behind the focused button. Clear nulls both, so the panels show the
        /// hidden state until something is focused.
        /// </summary>
        private LoreData m_currentChain;
        private LoreInstance m_currentPiece;

        /// <summary>
        /// Maps to the object's own active flag. Turning it on runs OnEnable, which rebuilds the
        /// tree, and turning it off runs OnDisable, which destroys it.
        /// </summary>
        public bool visible
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// The Incomplete pair is used while a chain is Active and the Completed pair for any other
        /// state.
        /// </summary>
        public static Color CompletedColor = Color.yellow;
        public static Color IncompleteColor = Color.white;
        public static Color CompletedIconColor = Color.white;
        public static Color IncompleteIconColor = "837C66FF".ToColor();

        /// <summary>
        /// With at least one location, this expands the first header's first child chain on down
        /// and focuses the deepest first child, which is the first lore entry of the first sorted
        /// chain. With an empty tree the container itself takes focus.
        /// </summary>
        public void TakeFocus()
        {
            if (locationHeaders.Count > 0)
            {
                locationHeaders[0].UncollapseFirstChildRecursive();
                locationHeaders[0].GetFirstLowestChildRecursive().button.TakeFocus();
            }
            else
            {
                uiContainer.TakeFocus();
            }
        }

        /// <summary>
        /// Replaces every label on the shared BigBookUI with a single close-book label bound to the
        /// given callback.
        /// </summary>
        public void PopulateBookLabels(UnityAction backCallback)
        {
            UIBehaviourSingleton<BigBookUI>.Instance.ClearBookLabels();

            UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(3, "BookUI/CloseBook", backCallback, false);
        }

        /// <summary>
        /// Registers as the singleton before the early-out check, so the instance is reachable even
        /// when the rest of setup is skipped.
        /// </summary>
        protected override void Awake()
        {
            RegisterSingletonInstance(this);

            if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
            {
                return;
            }

            base.Awake();

            // The static strings outlive this instance, so only the first instance to reach this
            // point creates them.
            if (HiddenValueString == null)
            {
                HiddenValueString = new LocString("Global/hiddenValue");
                GoldNameLocString = new LocString("BookUI/LoreUI/LoreRewardGoldName");
                GoldDescLocString = new LocString("BookUI/LoreUI/LoreRewardGoldDesc");
                PerkNameLocString = new LocString("BookUI/LoreUI/LoreRewardPerkName");
                PerkDescLocString = new LocString("BookUI/LoreUI/LoreRewardPerkDesc");
            }

            locationHeaders = new List<CollapsibleHeaderButton>();
            allButtons = new List<CollapsibleHeaderButton>();

            // The templates are hidden and kept under this object; the Add methods pass them to
            // the tree group and activate the button object it returns.
            m_locationHeaderTemplate.gameObject.SetActive(false);
            m_locationHeaderTemplate.transform.SetParent(transform, false);

            m_chainHeaderTemplate.gameObject.SetActive(false);
            m_chainHeaderTemplate.transform.SetParent(transform, false);

            m_loreEntryTemplate.gameObject.SetActive(false);
            m_loreEntryTemplate.transform.SetParent(transform, false);

            uiContainer = GetComponent<AirshipUIComponent>();

            // Input 90 in the positive or negative axis direction scrolls the entry text box up or
            // down.
            uiContainer.AddInputCallback(90, UIKeyState.Pressed, UIAxisDirection.Positive, OnScrollUp);
            uiContainer.AddInputCallback(90, UIKeyState.Pressed, UIAxisDirection.Negative, OnScrollDown);

            GameObject obj;

            obj = gameObject.FindChildByName("LoreScrollbar");

            if (obj != null)
            {
                scrollbar = obj.GetComponent<Scrollbar>();
            }

            completionRewardObj = gameObject.FindChildByName("CompletionReward");

            obj = gameObject.FindChildByName("TextMeshPro_EntryTitle");

            if (obj != null)
            {
                loreEntryTitle = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            obj = gameObject.FindChildByName("TextMeshPro_bodyText");

            if (obj != null)
            {
                loreEntryBody = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            // Completion Reward
            obj = gameObject.FindChildByName("TextMeshPro_quantity");

            if (obj != null)
            {
                completionRewardProgressLabel = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            obj = gameObject.FindChildByName("TextMeshPro_RewardTitle");

            if (obj != null)
            {
                completionRewardTitle = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            obj = gameObject.FindChildByName("TextMeshPro_RewardName");

            if (obj != null)
            {
                completionRewardNonItemName = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            obj = gameObject.FindChildByName("TextMeshPro_RewardDescription");

            if (obj != null)
            {
                completionRewardNonItemDescription = obj.GetComponent<TMPro.TextMeshProUGUI>();
            }

            completionRewardNonItemContainer = gameObject.FindChildByName("DescriptionFitter");

            obj = gameObject.FindChildByName("ItemDetailsUI");

            if (obj != null)
            {
                completionRewardItemDetails = obj.GetComponent<ItemDetailsUI>();
            }

            /* Icon */
            obj = gameObject.FindChildByName("RewardIcon");

            if (obj != null)
            {
                completionRewardIcon = obj.GetComponent<Image>();
            }

            /* Item */
            obj = gameObject.FindChildByName("RewardItemUI");

            if (obj != null)
            {
                completionRewardItemUI = obj.GetComponent<ItemIconUI>();
            }

            // The gold label is looked up inside the gold container, and only when the container
            // exists.
            goldRewardContainer = gameObject.FindChildByName("GoldRewardContainer");

            if (goldRewardContainer != null)
            {
                goldRewardLabel = goldRewardContainer.FindChildByName("TextMeshPro_Gold").GetComponent<TMPro.TextMeshProUGUI>();
            }

            // Entry text starts blank and the reward panel hidden until Update draws a focused
            // piece or chain.
            loreEntryTitle.text = string.Empty;
            loreEntryBody.text = string.Empty;

            completionRewardObj.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Rebuilds the tree each time the page is shown. Repopulate clears the current chain and
        /// piece, so the raised flags make the next Update hide the reward panel and show the
        /// hidden text.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            Repopulate();

            m_entryDirty = true;
            m_chainDirty = true;
        }

        /// <summary>
        /// Destroys all tree buttons when hidden, so nothing built here survives between showings.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            Clear();
        }

        protected override void OnDestroy()
        {
            DeregisterSingletonInstance(this);

            base.OnDestroy();
        }

        /// <summary>
        /// Applies dirty state once per change, in this order: the reward panel, then the entry
        /// text, then any pending scrollbar resets.
        /// </summary>
        private void Update()
        {
            if (m_chainDirty)
            {
                if (m_currentChain != null)
                {
                    completionRewardObj.SetActive(true);

                    // Same count as LoreChainUI: the total comes from the record, and completed
                    // counts non-null instances in Complete. Example: 3 of 4 complete reads 3/4.
                    int totalCount = m_currentChain.loreChain.record.lorePieces.Count;
                    int completedCount = 0;

                    foreach (string id in m_currentChain.lorePieces.Keys)
                    {
                        if (m_currentChain.lorePieces[id] != null)
                        {
                            if (m_currentChain.lorePieces[id].state == ELoreState.Complete)
                            {
                                completedCount++;
                            }
                        }
                    }

                    completionRewardTitle.color = (m_currentChain.loreChain.state == ELoreState.Active) ? IncompleteColor : CompletedColor;
                    completionRewardProgressLabel.text = string.Format("{0}/{1}", completedCount, totalCount);
                    completionRewardProgressLabel.color = (m_currentChain.loreChain.state == ELoreState.Active) ? IncompleteColor : CompletedColor;

                    // The plain icon and the non-item description are hidden for every chain; only
                    // the item and gold sections vary.
                    completionRewardIcon.gameObject.SetActive(false);

                    completionRewardNonItemContainer.gameObject.SetActive(false);

                    // Only the first item reward is shown, both as an icon and in the details
                    // view, at its default rarity.
                    if (m_currentChain.loreChain.record.itemRewards.Count > 0)
                    {
                        completionRewardItemDetails.gameObject.SetActive(true);

                        completionRewardItemUI.gameObject.SetActive(true);
                        completionRewardItemUI.data = m_currentChain.loreChain.record.itemRewards[0];
                        completionRewardItemUI.rarity = m_currentChain.loreChain.record.itemRewards[0].defaultRarity;
                        completionRewardItemUI.iconImage.color = (m_currentChain.loreChain.state == ELoreState.Active) ? IncompleteIconColor : CompletedIconColor;
                        completionRewardItemDetails.itemRarityPreview = m_currentChain.loreChain.record.itemRewards[0].defaultRarity;
                        completionRewardItemDetails.data = m_currentChain.loreChain.record.itemRewards[0];
                    }
                    else
                    {
                        completionRewardItemDetails.gameObject.SetActive(false);
                        completionRewardItemUI.gameObject.SetActive(false);
                    }

                    // A gold reward of zero or less hides the gold line. Otherwise the amount
                    // follows the TextMeshPro inline sprite at index 0, so 250 gold renders as
                    // that sprite followed by 250.
                    if (m_currentChain.loreChain.record.goldReward > 0)
                    {
                        goldRewardContainer.SetActive(true);
                        goldRewardLabel.text = string.Format("<sprite=0> {0}", m_currentChain.loreChain.record.goldReward);
                        goldRewardLabel.color = BehaviourSingleton<ColorManager>.Instance.GetColor("gold");
                    }
                    else
                    {
                        goldRewardContainer.SetActive(false);
                    }
                }
                else
                {
                    completionRewardObj.SetActive(false);
                }

                m_chainDirty = false;
            }

            if (m_entryDirty)
            {
                // Title and body are revealed only for a piece in Complete; a null or unfinished
                // piece shows the hidden-value string in both.
                if (m_currentPiece != null && m_currentPiece.state == ELoreState.Complete)
                {
                    loreEntryTitle.text = m_currentPiece.record.name;
                    loreEntryBody.text = m_currentPiece.record.desc;
                }
                else
                {
                    loreEntryTitle.text = HiddenValueString;
                    loreEntryBody.text = HiddenValueString;
                }

                // Each newly drawn entry starts from the top of the text box.
                m_loreScrollingBox.ResetScroll();

                m_entryDirty = false;
            }

            // After Repopulate, this pins the scrollbar to 0 on each of the next three Update
            // calls and then stops.
            if (m_dirtyFrames > 0)
            {
                scrollbar.value = 0.0f;
                m_dirtyFrames--;
            }
        }

        /// <summary>
        /// Creates a location header carrying only the dungeon id and records it both as a
        /// top-level header and in the full button list. Returns null if the group yields no
        /// object.
        /// </summary>
        private CollapsibleHeaderButton AddLocation(string dungeonId, string locationName)
        {
            GameObject obj = m_loreTreeGroup.AddButtonReturnGameObject(m_locationHeaderTemplate.gameObject);

            if (obj != null)
            {
                CollapsibleHeaderButton btn = obj.GetComponent<CollapsibleHeaderButton>();
                btn.gameObject.SetActive(true);
                btn.data = new LoreRef()
                {
                    dungeonId = dungeonId
                };
                btn.text = locationName;
                locationHeaders.Add(btn);
                allButtons.Add(btn);
                return btn;
            }

            return null;
        }

        /// <summary>
        /// Creates a chain header under the given location and gives its LoreChainUI the chain and
        /// its first item reward. It then adds one entry per piece, in the record's order.
        /// </summary>
        private CollapsibleHeaderButton AddLoreChain(CollapsibleHeaderButton parent, LoreData chainData)
        {
            GameObject obj = m_loreTreeGroup.AddButtonReturnGameObject(m_chainHeaderTemplate.gameObject);

            if (obj != null)
            {
                CollapsibleHeaderButton btn = obj.GetComponent<CollapsibleHeaderButton>();
                btn.gameObject.SetActive(true);
                btn.data = new LoreRef()
                {
                    dungeonId = chainData.loreChain.record.dungeonId,
                    chainData = chainData
                };
                btn.text = chainData.loreChain.record.title;
                // The handler reads btn.data back when focus arrives, so it uses whatever LoreRef
                // the button holds at that moment.
                btn.button.onFocused.AddListener(() =>
                {
                    LoreChainFocused((LoreRef)btn.data);
                });

                ItemRecord itemRecord = null;
                Sprite sprite = null;

                /* Handle Item Reward */
                if (chainData.loreChain.record.itemRewards.Count > 0)
                {
                    itemRecord = chainData.loreChain.record.itemRewards[0];
                }

                LoreChainUI ui = btn.GetComponent<LoreChainUI>();
                ui.SetChain(chainData, sprite, itemRecord);

                parent.AddChild(btn);
                allButtons.Add(btn);

                // Every piece id in the record must be a key in chainData.lorePieces, because the
                // dictionary indexer throws otherwise; a key holding null still yields a hidden
                // entry.
                foreach (LoreRecord piece in chainData.loreChain.record.lorePieces)
                {
                    AddLorePieceEntry(btn, chainData, chainData.lorePieces[piece.id]);
                }

                return btn;
            }

            return null;
        }

        /// <summary>
        /// Creates a leaf entry under a chain header; the piece instance may be null.
        /// </summary>
        private CollapsibleHeaderButton AddLorePieceEntry(CollapsibleHeaderButton parent, LoreData chainData, LoreInstance pieceInstance)
        {
            GameObject obj = m_loreTreeGroup.AddButtonReturnGameObject(m_loreEntryTemplate.gameObject);

            if (obj != null)
            {
                CollapsibleHeaderButton btn = obj.GetComponent<CollapsibleHeaderButton>();
                btn.gameObject.SetActive(true);
                btn.data = new LoreRef()
                {
                    dungeonId = chainData.loreChain.record.dungeonId,
                    chainData = chainData,
                    lorePiece = pieceInstance
                };
                // A null or unfinished piece gets the hidden-value text and is drawn disabled, but
                // it still takes focus and still fires LorePieceFocused.
                bool didComplete = pieceInstance != null && pieceInstance.state == ELoreState.Complete;
                btn.text = didComplete ? pieceInstance.record.name : HiddenValueString;
                btn.button.drawAsDisabled = !didComplete;
                btn.button.onFocused.AddListener(() =>
                {
                    LorePieceFocused((LoreRef)btn.data);
                });

                parent.AddChild(btn);
                allButtons.Add(btn);
                return btn;
            }
            return null;
        }

        private void OnScrollUp()
        {
            m_loreScrollingBox.ScrollUp();
        }

        private void OnScrollDown()
        {
            m_loreScrollingBox.ScrollDown();
        }

        /// <summary>
        /// Linear search of DungeonRecord.All. Returns -1 for an id not listed, which sorts that
        /// dungeon ahead of all listed ones.
        /// </summary>
        private int GetDungeonIdIndex(string dungeonId)
        {
            for (int i = 0; i < DungeonRecord.All.Count; i++)
            {
                if (DungeonRecord.All[i].id == dungeonId)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Orders chains by their dungeon's position in DungeonRecord.All and, within one dungeon,
        /// by ascending sortingWeight. Example: a dungeon at index 2 against one at index 0 returns
        /// 1, so the latter comes first, and in the same dungeon weights 5 and 10 return -1. Two
        /// unlisted dungeons both map to -1 and compare equal.
        /// </summary>
        private int SortLoreChainsByDungeonAndWeight(LoreData a, LoreData b)
        {
            int a0 = 0, a1 = 0;

            if (a.loreChain.record.dungeonId != b.loreChain.record.dungeonId)
            {
                a0 = GetDungeonIdIndex(a.loreChain.record.dungeonId);
                a1 = GetDungeonIdIndex(b.loreChain.record.dungeonId);
            }
            else
            {
                a0 = a.loreChain.record.sortingWeight;
                a1 = b.loreChain.record.sortingWeight;
            }

            if (a0 < a1)
            {
                return -1;
            }
            else if (a1 < a0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Resets the focus state, destroys every button built by the Add methods and empties both
        /// lists. The templates are not in the lists and survive.
        /// </summary>
        private void Clear()
        {
            m_currentPiece = null;
            m_currentChain = null;
            m_currentDungeonId = string.Empty;

            foreach (CollapsibleHeaderButton btn in allButtons)
            {
                m_loreTreeGroup.RemoveChild(btn.button);

                // Destroy takes effect only at the end of the frame, so the button is detached
                // first to drop it from the hierarchy at once.
                btn.transform.SetParent(null);

                Destroy(btn.gameObject);
            }

            locationHeaders.Clear();
            allButtons.Clear();
        }

        /// <summary>
        /// Rebuilds the tree from the unlocked chains. After sorting, a new location header opens
        /// whenever a chain's dungeon id differs from the previous chain's, so this relies on the
        /// sort keeping each dungeon's chains together. Example: sorted chains A1, A2, B1 give
        /// headers A and B, with two chains under A.
        /// </summary>
        private void Repopulate()
        {
            Clear();

            CollapsibleHeaderButton locButton = null;
            CollapsibleHeaderButton chainButton = null;

            List<LoreData> rawChainData = LoreManager.Instance.GetUnlockedLoreChains();

            if (rawChainData.Count > 0)
            {
                // Sorting
                rawChainData.Sort(SortLoreChainsByDungeonAndWeight);

                // Starts null so the first chain always opens a header.
                string dungeonId = null;

                // Add Data to UI
                foreach (LoreData chainData in rawChainData)
                {
                    if (dungeonId != chainData.loreChain.record.dungeonId)
                    {
                        dungeonId = chainData.loreChain.record.dungeonId;

                        locButton = AddLocation(chainData.loreChain.record.dungeonId, chainData.loreChain.record.dungeonName);
                    }

                    // Add Chain Data
                    chainButton = AddLoreChain(locButton, chainData);
                }
            }

            // Every location starts collapsed; TakeFocus expands the first one.
            foreach (CollapsibleHeaderButton btn in locationHeaders)
            {
                btn.Collapse();
            }

            m_dirtyFrames = 3;
        }

        /// <summary>
        /// Compares by reference, so focusing another button of the same chain causes no redraw.
        /// </summary>
        private void LoreChainFocused(LoreRef reference)
        {
            if (reference.chainData != m_currentChain)
            {
                m_currentChain = reference.chainData;
                m_chainDirty = true;
            }
        }

        /// <summary>
        /// Updates the chain first, so moving focus to an entry in another chain refreshes the
        /// reward panel as well as the text.
        /// </summary>
        private void LorePieceFocused(LoreRef reference)
        {
            LoreChainFocused(reference);

            if (reference.lorePiece != m_currentPiece)
            {
                m_currentPiece = reference.lorePiece;
                m_entryDirty = true;
            }
        }
    }
}

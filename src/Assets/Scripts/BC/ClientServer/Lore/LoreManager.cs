/*
 * Tracks the Locked/Active/Complete state of every lore chain and its pieces, built from the
 * LoreChainRecord and LoreRecord tables. Reset and Read do not build that state directly: they
 * queue a request on a DataLoader component, which runs the requests one at a time as coroutines.
 * Each coroutine waits for both record tables to load, rebuilds default state, then applies any
 * saved states. Until a queued request has run, the dictionaries still hold the previous state.
 * AddObtainedLore advances piece and chain states, raises events, shows toasts and hands out chain
 * rewards, and Write stores the states in the order that Read expects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BC
{

    public class LoreManager : Singleton<LoreManager>, ISaveState
    {
        /// <summary>
        /// Handles load requests in the order they were queued, one at a time. m_isLoading stays
        /// true from dequeue until the coroutine finishes, so a later request cannot start over one
        /// that is still waiting for records.
        /// </summary>
        public class DataLoader : MonoBehaviour
        {
            private bool m_isLoading = false;
            private Queue<List<SerializedLoreChainData>> m_loadRequests = 
                new Queue<List<SerializedLoreChainData>>();

            /// <summary>
            /// Only queues the request; the work starts from Update on a later frame.
            /// </summary>
            public void LoadData(List<SerializedLoreChainData> data)
            {
                // push to queue
                m_loadRequests.Enqueue(data);
            }

            /// <summary>
            /// Yields once per frame until both record tables report loaded. InitData then replaces
            /// both dictionaries, so anything set by an earlier request is discarded before saved
            /// states are applied.
            /// </summary>
            private IEnumerator populateLoadData(List<SerializedLoreChainData> data)
            {
                // wait until all resources are loaded
                while (!LoreChainRecord.isLoaded || !LoreRecord.isLoaded)
                    yield return null;

                // initialize default lore data
                InitData();

                if (data != null)
                {
                    foreach (var info in data)
                    {
                        var loreChainInfo = info.loreChainInfo;
                        LoreData loreChainData;
                        // Saved chains whose id is not in the current records are skipped, and
                        // chains missing from the save keep the state they were constructed with.
                        if (Singleton<LoreManager>.Instance.m_loreData.TryGetValue(loreChainInfo.id, out loreChainData))
                        {
                            // restore by overwriting the current data

                            // start with the chain data
                            loreChainData.loreChain.state = loreChainInfo.state;

                            foreach (var serializedLorePiece in info.lorePiecesInfo)
                            {
                                LoreInstance lorePieceData;
                                // Saved piece ids that no longer belong to this chain are ignored.
                                if (loreChainData.lorePieces.TryGetValue(serializedLorePiece.id, out lorePieceData))
                                {
                                    lorePieceData.state = serializedLorePiece.state;
                                }
                            }
                        } 
                    }
                } 

                // Clearing the flag lets Update start the next queued request.
                m_isLoading = false;
            }

            /// <summary>
            /// Builds one LoreData per chain and a piece-to-chain lookup. Dictionary.Add throws if
            /// a chain id repeats, or if the same piece id appears twice across all chains.
            /// </summary>
            private void InitData()
            {
                Singleton<LoreManager>.Instance.m_loreData = new Dictionary<string, LoreData>();
                Singleton<LoreManager>.Instance.m_lorePieceToChainLookup = new Dictionary<string, string>();

                // iterate through all lore chains
                foreach (var chain in LoreChainRecord.All)
                {
                    // create instance for lore chain
                    LoreData chainInstance = new LoreData();
                    chainInstance.loreChain = new LoreChainInstance(chain);
                    Singleton<LoreManager>.Instance.m_loreData.Add(chain.id, chainInstance);

                    // iterate through all lore pieces in chain
                    foreach (LoreRecord lorePiece in chain.lorePieces)
                    {
                        // create instance for lore pieces
                        chainInstance.lorePieces.Add(lorePiece.id, new LoreInstance(lorePiece));
                        Singleton<LoreManager>.Instance.m_lorePieceToChainLookup.Add(lorePiece.id, chain.id);
                    }
                }
            }

            /// <summary>
            /// Starts at most one coroutine per frame, and only while none is running.
            /// </summary>
            void Update()
            {
                // process on queue
                if (!m_isLoading)
                {
                    if (m_loadRequests.Count > 0)
                    {
                        m_isLoading = true;

                        var data = m_loadRequests.Dequeue();
                        StartCoroutine(populateLoadData(data));
                    }
                }
            }
        }

        // serialized data
        public class SerializedLoreData
        {
            /// <summary>
            /// Plain holder used between parsing a save in Read and applying it in the loader
            /// coroutine.
            /// </summary>
            public string id;
            public ELoreState state;

            public SerializedLoreData(string _id, ELoreState _state)
            {
                id = _id;
                state = _state;
            }
        }
        public class SerializedLoreChainData
        {
            public SerializedLoreData loreChainInfo;
            public List<SerializedLoreData> lorePiecesInfo = new List<SerializedLoreData>();
        }


        /// <summary>
        /// Chain id to that chain's runtime state; replaced wholesale by InitData.
        /// </summary>
        private Dictionary<string, LoreData> m_loreData = new Dictionary<string, LoreData>();
        /// <summary>
        /// Piece id to the id of the chain that contains it, used to find a piece's LoreData.
        /// </summary>
        private Dictionary<string, string> m_lorePieceToChainLookup = new Dictionary<string, string>();

        /// <summary>
        /// Queues a default-data load at once. The localized strings are static, so they are
        /// created by the first instance and shared by any later one.
        /// </summary>
        public LoreManager()
        {
            Reset();

            if (lorePieceObtainedLocStr == null)
            {
                lorePieceObtainedLocStr = new LocString("Lore/LorePieceObtained");
            }

            if (loreChainCompleteLocStr == null)
            {
                loreChainCompleteLocStr = new LocString("Lore/LoreChainCompleted");
            }
        }

        private static LocString lorePieceObtainedLocStr { get; set; }
        private static LocString loreChainCompleteLocStr { get; set; }

        /// <summary>
        /// Created lazily by LoadData on first use.
        /// </summary>
        private DataLoader dataLoader { get; set; }


        #region Lore 
        /// <summary>
        /// Book-page unlock and the loreRead stats run before any lookup, so they also count pieces
        /// that belong to no chain and pieces already complete. Trace for a chain of pieces A, B, C
        /// that are all Locked: obtaining A makes A Complete, B and C Active, and the chain Active
        /// with loreChainActivated. Obtaining B gives a count of 2 and no event, because the chain
        /// is no longer Locked. Obtaining C gives a count of 3 that equals the piece count, so the
        /// chain becomes Complete, loreChainComplete fires, and the rewards and stat follow.
        /// </summary>
        public void AddObtainedLore(LoreRecord loreRecord, bool showToast = true)
        {
            if (loreRecord == null)
                return;

            // unlock lore page in book
            ProgressionRecord.UnlockBookPage(BigBookUI.Page.Lore);

            // stat: all lore pick ups
            Singleton<GameState>.Instance.IncreaseGameplayStat("loreRead", 1);

            // stat: lore pick ups per dungeon
            if (BCDungeon.DungeonMaster.Instance.currentDungeon != null)
            {
                Singleton<GameState>.Instance.IncreaseGameplayStat("loreRead", BCDungeon.DungeonMaster.Instance.currentDungeon.dungeonId, 1);
            }

            string lorePieceId = loreRecord.id;

            // look up parent chain
            string loreChainId = m_lorePieceToChainLookup.ContainsKey(lorePieceId) ?
                                    m_lorePieceToChainLookup[lorePieceId] : null;
            if (loreChainId == null)
                return;

            // fetch lore data
            LoreData loreData = m_loreData.ContainsKey(loreChainId) ? m_loreData[loreChainId] : null;
            if (loreData == null)
                return;

            // already obtained/complete. Do not mark as found and do not display found message 
            if (loreData.lorePieces[lorePieceId].state == ELoreState.Complete)
            {
                return;
            }
            // else could be locked
            // or could be found already (a still not complete)

            // mark lore piece (now) as complete
            loreData.lorePieces[lorePieceId].state = ELoreState.Complete;

            // go through and count up pieces found
            int numFound = 0;
            // Counts the just-completed piece too. Locked siblings are promoted to Active, while
            // pieces that are already Active stay as they are.
            foreach (KeyValuePair<string, LoreInstance> pair in loreData.lorePieces)
            {
                if (pair.Value.state == ELoreState.Complete)
                {
                    numFound++;
                }
                // there are other items in the chain still to be obtained
                else if (pair.Value.state == ELoreState.Locked)
                {
                    pair.Value.state = ELoreState.Active;
                }
            }

            // now check if all pieces of the lore chain have been found
            LoreChainInstance chainInstance = loreData.loreChain;
            // Reached only when every piece in the chain is Complete after this update.
            if (numFound == loreData.lorePieces.Count)
            {
                // mark lore chain as complete
                chainInstance.state = ELoreState.Complete;

                // event
                GenericContainer genericContainer = new GenericContainer();
                genericContainer.Set("loreChainInstance", chainInstance);
                SimpleEventSystem.Instance.NotifyEvent("loreChainComplete", genericContainer);
            }
            // not all lore pieces for this chain have been found
            // mark it as found/active since we just touched it
            else if (chainInstance.state == ELoreState.Locked)
            {
                loreData.loreChain.state = ELoreState.Active;

                // event
                GenericContainer genericContainer = new GenericContainer();
                genericContainer.Set("loreChainInstance", chainInstance);
                SimpleEventSystem.Instance.NotifyEvent("loreChainActivated", genericContainer);
            }

            // lore chain which the current lore piece belongs to is complete
            bool isLoreChainUnlocked = (chainInstance.state == ELoreState.Complete);

            // notify player
            // display 'lore obtained' message
            if (showToast && ToastManager.Exists)
            {
                string msg = lorePieceObtainedLocStr.Format(loreRecord.name);
                ToastManager.Instance.AddEntry(
                    ToastManager.Instance.GetInfoSprite(),
                    msg);

                // display 'lore chain unlocked' message
                if (isLoreChainUnlocked)
                {
                    msg = loreChainCompleteLocStr.Format(chainInstance.record.title);
                    ToastManager.Instance.AddEntry(
                        ToastManager.Instance.GetInfoSprite(),
                        msg);
                }
            }

            // give lore chain reward
            if (isLoreChainUnlocked)
            {
                GiveLoreChainRewards(chainInstance);
            }

            // Uses the same condition as isLoreChainUnlocked.
            if (chainInstance.state == ELoreState.Complete)
            {
                // stat: completed lore chains
                Singleton<GameState>.Instance.IncreaseGameplayStat("loreChainsCompleted", 1);
            }
        }

        /// <summary>
        /// Returns null when the piece belongs to no chain; otherwise it re-finds the chain record
        /// by id.
        /// </summary>
        public LoreChainRecord LookUpChainByRecord(LoreRecord loreRecord)
        {
            string lorePieceId = loreRecord.id;
            
            if (!m_lorePieceToChainLookup.ContainsKey(lorePieceId))
                return null;

            string loreChainId = m_lorePieceToChainLookup[lorePieceId];
            return LoreChainRecord.Find(loreChainId);
        }

        /// <summary>
        /// Uses the indexers directly, so the record must belong to a chain in the current data; an
        /// unknown id throws KeyNotFoundException instead of returning false. Active pieces count
        /// as not unlocked.
        /// </summary>
        public bool IsLoreUnlocked(LoreRecord loreRecord)
        {
            string lorePieceId = loreRecord.id;
            // look up parent chain
            string loreChainId = m_lorePieceToChainLookup[lorePieceId];

            // grab lore data
            LoreData loreData = m_loreData[loreChainId];

            // check lore piece state
            // must be complete to show up in books
            if (loreData.lorePieces[lorePieceId].state != ELoreState.Complete)
                return false;

            return true;
        }

        /// <summary>
        /// Returns a new list on each call, in dictionary enumeration order.
        /// </summary>
        public List<LoreData> GetLoreChainsWithState(ELoreState state)
        {
            List<LoreData> loreChains = new List<LoreData>();
            foreach(var kvp in m_loreData)
            {
                LoreData loreData = kvp.Value;
                if(loreData.loreChain.state == state)
                {
                    loreChains.Add(loreData);
                }
            }

            return loreChains;
        }
        /// <summary>
        /// Includes both Active and Complete chains.
        /// </summary>
        public List<LoreData> GetUnlockedLoreChains()
        {
            List<LoreData> loreChains = new List<LoreData>();
            foreach (var kvp in m_loreData)
            {
                LoreData loreData = kvp.Value;
                if (loreData.loreChain.state != ELoreState.Locked)
                {
                    loreChains.Add(loreData);
                }
            }

            return loreChains;
        }

        /// <summary>
        /// XP is split with integer division before each hero's rate is applied. For example, with
        /// 100 XP and 3 heroes each gets 33, and a hero with rate 1.5 receives floor(49.5) = 49.
        /// The perk-point call runs even when the reward is zero.
        /// </summary>
        public void GiveLoreChainRewards(LoreChainInstance loreChainInstance)
        {
            LoreChainRecord loreChainRecord = loreChainInstance.record;

            // give items
            foreach (ItemRecord itemRecord in loreChainRecord.itemRewards)
            {
                Singleton<GameState>.Instance.inventory.AddItem(new ItemInstance(itemRecord, 1, -1), true, true);
            }

            // give gold
            if (loreChainRecord.goldReward > 0)
            {
                Singleton<GameState>.Instance.inventory.AddGold(loreChainRecord.goldReward);
            }

            // give xp
            if (loreChainRecord.xpReward > 0)
            {
                List < FighterStats > partyHeroes = Singleton<GameState>.Instance.GetPartyHeroes();

                int xpPerHero = loreChainRecord.xpReward / partyHeroes.Count;
                foreach(FighterStats fs in partyHeroes)
                {
                    // apply xp rates
                    fs.AddXP(Mathf.FloorToInt(xpPerHero * fs.xpRate));
                }
            }

            // give perk points
            Singleton<PerkPointsManager>.Instance.UnlockPerkPoint(loreChainRecord.perkPointsReward);
        }

        #endregion


        #region ISaveState

        /// <summary>
        /// Layout: chain count, then for each chain its id, its state, its piece count, and then
        /// each piece's id and state. Read must consume the values in exactly this order.
        /// </summary>
        public void Write(SaveFileWriter sfw)
        {
            sfw.WriteInt(m_loreData.Count);
            foreach(var kvp in m_loreData)
            {
                LoreData loreData = kvp.Value;

                sfw.WriteString(kvp.Key);
                
                sfw.WriteEnum(loreData.loreChain.state);
                sfw.WriteInt(loreData.lorePieces.Count);

                foreach (var lorePiecePair in loreData.lorePieces)
                {
                    sfw.WriteString(lorePiecePair.Key);
                    sfw.WriteEnum(lorePiecePair.Value.state);
                }
            }
        }

        /// <summary>
        /// Reset queues a default rebuild, then the parsed data is queued after it. Both run later,
        /// and the second request rebuilds defaults again before applying the saved states.
        /// </summary>
        public void Read(SaveFileReader sfr)
        {
            Reset();

            List<SerializedLoreChainData> allInstanceData = new List<SerializedLoreChainData>();

            int numLoreChains = sfr.ReadInt();
            for (int i = 0; i < numLoreChains; i++)
            {
                SerializedLoreChainData loreChainData = new SerializedLoreChainData();
                // lore chain data
                string chainId = sfr.ReadString();
                ELoreState chainState = sfr.ReadEnum<ELoreState>();
                loreChainData.loreChainInfo = new SerializedLoreData(chainId, chainState);

                // lore pieces
                int numLorePieces = sfr.ReadInt();
                for (int j = 0; j < numLorePieces; j++)
                {
                    string lorePieceId = sfr.ReadString();
                    ELoreState lorePieceState = sfr.ReadEnum<ELoreState>();
                    loreChainData.lorePiecesInfo.Add(new SerializedLoreData(lorePieceId, lorePieceState));
                }

                allInstanceData.Add(loreChainData);
            }

            LoadData(allInstanceData);
        }

        /// <summary>
        /// A null request makes the coroutine only rebuild the default state.
        /// </summary>
        public void Reset()
        {
            // reset the lore manager to a default state
            LoadData(null);
        }

        #endregion


        /// <summary>
        /// Creates the loader GameObject once per manager. DontDestroyOnLoad keeps it, and its
        /// Update loop, alive across scene loads.
        /// </summary>
        private void LoadData(List<SerializedLoreChainData> data)
        {
            // lazy load the loader instance
            if (dataLoader == null)
            {
                GameObject go = new GameObject("LoreSystemDataLoader");
                UnityEngine.Object.DontDestroyOnLoad(go);
                dataLoader = go.AddComponent<DataLoader>();
            }

            dataLoader.LoadData(data);
        }
    }
}

/*
 * An interactable dungeon object that grants a randomly chosen combat buff. Of the three select
 * methods, only the one matching m_option calls ApplyCombatEffect. That method rolls a weighted
 * BuffEntry, applies the matching CombatBuffRecord to targets chosen relative to the player, and
 * spawns the entry's prefab on the player. The use count is stored as a DungeonMaster flag keyed
 * by the object's hierarchy path, and the object stops working once the count reaches m_maxUsage.
 */
using UnityEngine;

namespace BC
{
    /// <summary>
    /// One weighted choice; its selectionWeight relative to the array's total sets how likely it is
    /// to be rolled.
    /// </summary>
    [System.Serializable]
    public class BuffEntry
    {
        public GameObject effectPrefab;
        [HideInInspector]
        public string buffId;
        public string paramOne;
        public string paramTwo;
        public float durationSeconds;
        public int selectionWeight = 1;
        public ECombatEffectTargetType targetType;
    }

    public class CombatEffectDisburser : MonoBehaviour, IFSMInteract
    {
        #region inspector set
        [HideInInspector][SerializeField]
        private BuffEntry[] m_buffEntries; // @note: Ideally this could be hidden by the MultiscriptEditor naming conventions.
        [SerializeField]
        private EInteractOption m_option;
        [SerializeField]
        private int m_maxUsage = 1;
        #endregion

        public Transform cachedTransform { get; private set; }

        /// <summary>
        /// Objects with the same hierarchy path read and write the same flag and so share one
        /// count.
        /// </summary>
        private int usageCount
        {
            get
            {
                return BCDungeon.DungeonMaster.Instance.GetFlag(gameObject.GetPath());
            }
            set
            {
                BCDungeon.DungeonMaster.Instance.SetFlag(gameObject.GetPath(), value);
            }
        }



        public EInteractOption option
        {
            get { return m_option; }
        }

        public bool isUsable
        {
            get
            {
                return usageCount < m_maxUsage;
            }
        }



        void Awake()
        {
            cachedTransform = transform;
        }

        /// <summary>
        /// An entry with a blank buffId returns before usageCount++, so it uses no charge; an id
        /// with no matching record still uses a charge and returns the entry.
        /// </summary>
        private BuffEntry GetCombatEffect()
        {
            if (!isUsable)
            {
                return null;
            }

            BuffEntry entry = RollSelection();
            if (entry == null)
            {
                return null;
            }
                
            CombatBuffRecord buffRecord = BaseRecord<CombatBuffRecord>.Find(entry.buffId);
            if (buffRecord != null)
            {
                BuffInfo info = new BuffInfo();
                info.buffRecord = buffRecord;
                info.paramOne = entry.paramOne;
                info.paramTwo = entry.paramTwo;
                info.source = null;

                DungeonPlayer player = BehaviourSingleton<DungeonPlayer>.InstanceNoCreate;
                info.AssignTargets(entry.targetType, player);

                info.ApplyBuff();
            }

            usageCount++;

            return entry;
        }

        /// <summary>
        /// Walks down from the total. With weights 1 and 3 the total is 4 and the roll is 0 to 3:
        /// runningTotal becomes 3, so a roll of 3 picks the first entry (1 in 4), and any other
        /// roll picks the second once the total reaches 0. An empty array or a total of 0 returns
        /// null.
        /// </summary>
        private BuffEntry RollSelection()
        {
            int weightTotal = 0;
            foreach (BuffEntry entry in m_buffEntries)
            {
                weightTotal += entry.selectionWeight;
            }

            if (weightTotal > 0)
            {
                BuffEntry selectedEntry = null;
                int roll = UnityEngine.Random.Range(0, weightTotal);
                int runningTotal = weightTotal;
                for (int i = 0; i < m_buffEntries.Length; ++i)
                {
                    BuffEntry entry = m_buffEntries[i];
                    runningTotal -= entry.selectionWeight;
                    if (roll >= runningTotal)
                    {
                        selectedEntry = entry;
                        break;
                    }
                }

                if (!selectedEntry.buffId.Blank())
                {
                    return selectedEntry;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares squared distances to avoid a square root, and returns false when there is no
        /// player.
        /// </summary>
        private bool InRangeOfPlayer()
        {
            float playerDist = float.PositiveInfinity;
            if (BehaviourSingleton<DungeonPlayer>.InstanceNoCreate != null)
            {
                playerDist = (BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position - cachedTransform.position).sqrMagnitude;
                return playerDist < (BehaviourSingleton<DungeonPlayer>.Instance.interactDistance * BehaviourSingleton<DungeonPlayer>.Instance.interactDistance);
            }

            return false;
        }

        public void ApplyCombatEffect()
        {
            if (!isUsable)
            {
                return;
            }

            BuffEntry entry = GetCombatEffect();
            GameObject toSpawn = entry != null ? entry.effectPrefab : null;
            if (toSpawn != null)
            {
                Transform playerTransform = BehaviourSingleton<DungeonPlayer>.InstanceNoCreate.cachedTransform;
                GameObject effectObj = GameObject.Instantiate(toSpawn, playerTransform.position, playerTransform.rotation) as GameObject;
                // Parenting makes the effect follow the player.
                effectObj.transform.SetParent(playerTransform);
            }
        }

        /// <summary>
        /// Each select method acts only when it matches the configured option, so one object
        /// answers a single choice.
        /// </summary>
        public void SelectA()
        {
            if (option == EInteractOption.A)
            {
                ApplyCombatEffect();
            }
        }

        public void SelectB()
        {
            if (option == EInteractOption.B)
            {
                ApplyCombatEffect();
            }
        }

        public void SelectC()
        {
            if (option == EInteractOption.C)
            {
                ApplyCombatEffect();
            }
        }

        public bool CanInteract()
        {
            return isUsable;
        }
    }
}

/*
 * Applies a combat buff, looked up by id, either once to the caster or repeatedly to fighters
 * inside a trigger area. In Target mode, Start makes sure a trigger collider exists.
 * OnTriggerEnter filters entrants by the player and monster flags, tracks the buffable ones and
 * can buff them immediately. Update reapplies the buff each interval and drops entries that have
 * left, been destroyed or lost the trigger. Each application builds a fresh BuffInfo from the
 * record, parameters, caster's lead fighter and sourceLevel, and can spawn a visual effect
 * parented to the target.
 */
namespace BC
{
    using System.Collections.Generic;
    using UnityEngine;

    public class SkillShotCombatEffect : MonoBehaviour, ISkillShot
    {

        #region Skill Shot
        public GameObject caster { get; set; }
        public int sourceLevel { get; set; }
        #endregion

        [SerializeField] private ECombatEffectRecipient m_effectRecipient;
        [SerializeField] private ECombatEffectTargetType m_targetType;
        [SerializeField] private GameObject m_effectPrefab;
        [Tooltip("Auto creates a sphere collider of specified radius if no collider explicitly added.")]
        [SerializeField] private float m_radius;
        /// <summary>
        /// Hidden in the inspector; it must name an existing buff record, or GetBuffInfo returns
        /// null.
        /// </summary>
        [HideInInspector]
        [SerializeField] private string m_buffEffectId;
        [SerializeField] private string m_param1;
        [SerializeField] private string m_param2;
        /// <summary>
        /// Filled only in Target mode, which is also the only mode that sets triggerArea, so Update
        /// reads the collider only when it exists.
        /// </summary>
        private List<BuffableObjectInTrigger> m_objectsInTrigger = new List<BuffableObjectInTrigger>();
        [SerializeField] private EValidTriggerObjects m_validObjectTypes = EValidTriggerObjects.BOTH;
        [Tooltip("How frequently we apply the buff to targets in the trigger area.")]
        [SerializeField] private float m_applyEffectIntervalSeconds = 5.0f;
        [Tooltip("If checked, applies immediately when target enters trigger, not just every interval after that.")]
        [SerializeField] private bool m_applyEffectOnTriggerEnter = true;

        public Transform cachedTransform { get; private set; }
        private Collider triggerArea { get; set; }

        void Awake()
        {
            cachedTransform = transform;
        }

        private void Start()
        {
            if (m_effectRecipient == ECombatEffectRecipient.Target)
            {
                // A collider already on the object is used as the area even if it is not marked as
                // a trigger.
                triggerArea = gameObject.GetComponent<Collider>();
                // Create a sphere trigger collider if no trigger exists.
                if (triggerArea == null)
                {
                    SphereCollider sphere = gameObject.AddComponent<SphereCollider>();
                    sphere.radius = m_radius;
                    sphere.isTrigger = true;
                    triggerArea = sphere;
                }
            }
            // If we are affecting the caster, and the caster exists, then apply the effect on start.
            else if (m_effectRecipient == ECombatEffectRecipient.Caster && caster != null)
            {
                // The buff is applied once here, and the caster is never added to the tracked
                // list.
                ICombatBuffObject buffable = caster.GetComponent<ICombatBuffObject>();
                if (buffable != null)
                {
                    BuffInfo buff = GetBuffInfo();
                    buff.AssignTargets(m_targetType, buffable);
                    buff.ApplyBuff();
                    if (m_effectPrefab != null)
                    {
                        Transform casterTrans = caster.transform;
                        GameObject effect = Instantiate(m_effectPrefab, casterTrans.position, Quaternion.identity) as GameObject;
                        effect.transform.SetParent(casterTrans);
                    }
                }
            }
        }

        #region Triggers
        private void OnTriggerEnter(Collider other)
        {
            // Trigger colliders are ignored, and so is the caster itself unless the recipient is
            // the caster.
            if (other.isTrigger
                || (m_effectRecipient != ECombatEffectRecipient.Caster && other.gameObject == caster)) return;

            DungeonPlayer player = other.gameObject.GetComponent<DungeonPlayer>();
            DungeonAI ai = other.gameObject.GetComponent<DungeonAI>();
            // Only objects with DungeonPlayer or DungeonAI pass, and each kind passes only when
            // its flag bit is set in m_validObjectTypes.
            if ((player == null && ai == null)
                || (player != null && (m_validObjectTypes & EValidTriggerObjects.PLAYER) == 0)
                || (ai != null && (m_validObjectTypes & EValidTriggerObjects.MONSTERS) == 0))
            {
                return;
            }

            if (m_effectRecipient == ECombatEffectRecipient.Target)
            {
                ICombatBuffObject buffable = other.gameObject.GetComponent<ICombatBuffObject>();
                if (buffable != null)
                {
                    // Each qualifying collider adds an entry, so an object that enters with two
                    // non-trigger colliders is tracked twice; OnTriggerExit removes one entry per
                    // exiting collider.
                    m_objectsInTrigger.Add(new BuffableObjectInTrigger(buffable));

                    // Apply the effect immediately once in the trigger if that flag is set to true.
                    if (m_applyEffectOnTriggerEnter)
                    {
                        ApplyEffectToObj(buffable);
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first matching entry; Update also prunes entries independently of this.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            ICombatBuffObject buffable = other.gameObject.GetComponent<ICombatBuffObject>();
            if (buffable != null)
            {
                for (int i = 0; i < m_objectsInTrigger.Count; ++i)
                {
                    if (m_objectsInTrigger[i].buffableObj == buffable)
                    {
                        m_objectsInTrigger.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        #endregion

        void Update()
        {
            // Update our list and apply buffs to all objects in trigger at the correct interval.
            for (int i = 0; i < m_objectsInTrigger.Count; ++i)
            {
                BuffableObjectInTrigger buffableInTrigger = m_objectsInTrigger[i];

                // Remove those that are no longer in the trigger area.
                if (buffableInTrigger.buffableObj == null || (buffableInTrigger.buffableObj as MonoBehaviour) == null || !triggerArea.enabled || !triggerArea.bounds.Contains((buffableInTrigger.buffableObj as MonoBehaviour).transform.position))
                {
                    // We need to do a swap and pop rather than remove to keep these in order.
                    int lastIndex = m_objectsInTrigger.Count - 1;
                    // The last entry moves into this slot and i steps back, so the moved entry is
                    // checked in this same pass.
                    m_objectsInTrigger[i] = m_objectsInTrigger[lastIndex];
                    m_objectsInTrigger.RemoveAt(lastIndex);
                    --i;
                    continue;
                }

                buffableInTrigger.timeInTrigger += Time.deltaTime;
                // The timer resets to zero instead of subtracting the interval, so any overshoot
                // is dropped: with a 5 s interval and 0.02 s frames, the buff applies after about
                // 250 frames and the count starts over. An entrant buffed on entry still waits a
                // full interval for the next application.
                if (buffableInTrigger.timeInTrigger >= m_applyEffectIntervalSeconds)
                {
                    buffableInTrigger.timeInTrigger = 0.0f;
                    ApplyEffectToObj(buffableInTrigger.buffableObj);
                }
            }
        }

        /// <summary>
        /// Debuffs are skipped for an invulnerable player; buffs still apply.
        /// </summary>
        private void ApplyEffectToObj(ICombatBuffObject buffableObj)
        {
            if (buffableObj != null)
            {
                BuffInfo buff = GetBuffInfo();

                // Check if this buff is castable based on the target.
                DungeonPlayer player = buffableObj as DungeonPlayer;
                if (player != null && player.isInvulnerable && buff.buffRecord.buffOrDebuff == CombatBuffRecord.BuffOrDebuff.Debuff)
                {
                    return;
                }

                buff.AssignTargets(m_targetType, buffableObj);
                buff.ApplyBuff();
                if (m_effectPrefab != null)
                {
                    // The effect is parented to the target so it follows it.
                    Transform objTrans = (buffableObj as MonoBehaviour).gameObject.transform;
                    GameObject effect = Instantiate(m_effectPrefab, objTrans.position, Quaternion.identity) as GameObject;
                    effect.transform.SetParent(objTrans);
                }
            }
        }

        /// <summary>
        /// Builds a new BuffInfo for each application and returns null when no record matches
        /// m_buffEffectId. The source is the lead fighter of the first buffable component under the
        /// caster; it stays unset when there is no caster.
        /// </summary>
        private BuffInfo GetBuffInfo()
        {
            CombatBuffRecord record = CombatBuffRecord.Find(m_buffEffectId);
            if (record == null) return null;

            BuffInfo buff = new BuffInfo();

            ICombatBuffObject buffable = caster != null ? caster.GetComponentInChildren<ICombatBuffObject>() : null;
            if (buffable != null)
            {
                buff.source = buffable.GetLeadFighter();
            }

            buff.sourceLevel = sourceLevel;
            buff.buffRecord = record;
            buff.paramOne = m_param1;
            buff.paramTwo = m_param2;

            return buff;
        }
    }
}

/*
 * Trap-style damage volume. On every physics step that a collider stays inside the trigger, the
 * region damages a DungeonAI and/or DungeonPlayer on that collider. A global setting picks either
 * a percentage range or a flat amount. If a SkillShotDrainLife parent exists, each successful hit
 * heals its caster by the same amount or percentage.
 */
using UnityEngine;
using BC;

public class DamageRegion : MonoBehaviour
{
    /// <summary>
    /// Flags enum: Both is 3, the bitwise OR of Player (1) and AI (2), so one value can enable both
    /// target kinds.
    /// </summary>
    public enum EValidTargetType
    {
        Player = 1,
        AI = 2,
        Both = Player | AI
    }

    /// <summary>
    /// ActiveFighter damages only the player's current fighter; Party damages every party member.
    /// </summary>
    public enum ETargetScope
    {
        ActiveFighter,
        Party
    }

    [SerializeField]
    EValidTargetType m_targetType = EValidTargetType.Both;
    [SerializeField]
    ETargetScope m_targetingScope;
    /// <summary>
    /// Used only when GlobalVars.trapsPercentileDamage is on; the flat damage field is used
    /// otherwise.
    /// </summary>
    [SerializeField]
    float m_minPercentageDamage = 5.0f;
    [SerializeField]
    float m_maxPercentageDamage = 5.0f;

    public float damage;
    public float interval;
    public bool playImpact;

    /// <summary>
    /// Mirrors OnEnable and OnDisable, so a disabled component deals no damage.
    /// </summary>
    bool isEnabled = false;

    SkillShotDrainLife drainLife { get; set; }

    void OnEnable()
    {
        isEnabled = true;
    }

    void OnDisable()
    {
        isEnabled = false;
    }

    void Start()
    {
        // Resolved once in Start from this object or its parents; null means hits heal no one.
        drainLife = GetComponentInParent<SkillShotDrainLife>();
    }

    void OnTriggerStay(Collider other)
    {
        if (isEnabled)
        {
            // Apply damage to AI character?
            if ((m_targetType & EValidTargetType.AI) >= EValidTargetType.AI)
            {
                // Bit test: with the target type set to Player (1), 1 & 2 is 0, which is below AI
                // (2), so AI targets are skipped. With Both (3), 3 & 2 is 2, which passes.
                var ai = other.GetComponent<DungeonAI>();
                if (ai != null)
                {
                    if (Singleton <GlobalVars>.Instance.trapsPercentileDamage)
                    {
                        // For AI, percentage damage also receives the global minimum health
                        // percentage that traps must leave on enemies. The caster is healed only
                        // when the apply call reports success.
                        if (ai.ApplyPercentageDamage(m_minPercentageDamage, m_maxPercentageDamage, interval, playImpact, Singleton<GlobalVars>.Instance.minEnemyHealthPctRemainingFromTraps) && drainLife != null)
                        {
                            drainLife.AddPercentageHitPointsToCaster(m_minPercentageDamage, m_maxPercentageDamage);
                        }
                    }
                    else
                    {
                        // The flat amount is passed as both the minimum and the maximum, so the
                        // hit is a fixed value.
                        if (ai.ApplyDamage(damage, damage, interval, playImpact) && drainLife != null)
                        {
                            drainLife.AddHitPointsToCaster(damage);
                        }
                    }
                }
            }
            // Apply damage to players?
            if ((m_targetType & EValidTargetType.Player) >= EValidTargetType.Player)
            {
                var player = other.GetComponent<DungeonPlayer>();
                if (player != null)
                {
                    // Result of the apply call; only a true result triggers the drain-life heal
                    // below.
                    bool result = false;
                    if (m_targetingScope == ETargetScope.ActiveFighter)
                    {
                        if (Singleton<GlobalVars>.Instance.trapsPercentileDamage)
                        {
                            result = player.AttemptApplyPercentageDamageCurrentFighter(m_minPercentageDamage, m_maxPercentageDamage, interval, playImpact);
                        }
                        else
                        {
                            result = player.AttemptApplyDamageCurrentFighter(damage, damage, interval, playImpact);
                        }
                    }
                    else
                    {
                        if (Singleton<GlobalVars>.Instance.trapsPercentileDamage)
                        {
                            result = player.AttemptApplyPercentageDamageAll(m_minPercentageDamage, m_maxPercentageDamage, interval, playImpact);
                        }
                        else
                        {
                            result = player.AttemptApplyDamageAll(damage, damage, interval, playImpact);
                        }
                    }

                    // The heal uses the same mode and values as the damage just applied.
                    if (result && drainLife != null)
                    {
                        if (Singleton<GlobalVars>.Instance.trapsPercentileDamage)
                        {
                            drainLife.AddPercentageHitPointsToCaster(m_minPercentageDamage, m_maxPercentageDamage);
                        }
                        else
                        {
                            drainLife.AddHitPointsToCaster(damage);
                        }
                    }
                }
            }
        }
    }
}

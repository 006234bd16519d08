using System.Collections.Generic;
using BC;
using UnityEngine;

/// <summary>
/// A visual/audio effect played on a fighter in combat (card effects, impacts, projectiles, looping buff effects).
/// Loaded from records|CombatEffectRecords.
/// </summary>
public class CombatEffectRecord : BaseRecord<CombatEffectRecord>
{
    public ResourceRef<GameObject> prefab;      ///< The effect prefab spawned on the fighter (may be blank for a sound-only effect)
    public string node;                         ///< Name of the node on the fighter to spawn at; blank = the fighter itself
    public bool attachToNode;                   ///< Parent the spawned effect to the node so it follows the fighter
    public float lifetime;                      ///< Seconds before a non-persistent instance is destroyed; 0 = the prefab ends itself
    public string wwiseEvent;                   ///< Wwise event posted on the fighter when the effect plays

    /// <summary>
    /// Plays the effect whose id is given on the fighter. A blank id plays nothing.
    /// </summary>
    public static void PlayCombatEffect(CombatFighter fighter, string combatEffectId)
    {
        if (combatEffectId.Blank())
            return;

        CombatEffectRecord record = Find(combatEffectId);
        if (record == null)
        {
            Debug.LogErrorFormat("PlayCombatEffect: no CombatEffectRecord with id '{0}'", combatEffectId);
            return;
        }

        PlayCombatEffect(fighter, record);
    }

    /// <summary>
    /// Plays the effect on the fighter: posts its sound and spawns its prefab at its node.
    /// The spawned objects are put into instances (cleared first) when given. A persistent effect stays until
    /// its owner destroys it; otherwise it is destroyed after its lifetime, when it has one.
    /// </summary>
    public static void PlayCombatEffect(CombatFighter fighter, CombatEffectRecord record, List<GameObject> instances = null, bool persistent = false)
    {
        if (instances != null)
            instances.Clear();

        if (fighter == null || record == null)
            return;

        if (!record.wwiseEvent.Blank())
            AkSoundEngine.PostEvent(record.wwiseEvent, fighter.gameObject);

        GameObject effectPrefab = record.GetLoadedPrefab();
        if (effectPrefab == null)
            return;

        GameObject nodeObj = fighter.gameObject;
        if (!record.node.Blank())
        {
            GameObject found = fighter.gameObject.FindChildByName(record.node, true);
            if (found != null)
                nodeObj = found;
            else
                Debug.LogWarningFormat("CombatEffectRecord '{0}': fighter '{1}' has no node '{2}'", record.id, fighter.name, record.node);
        }

        GameObject instance;
        if (record.attachToNode)
        {
            instance = Effects.SpawnEffect(effectPrefab, nodeObj);
        }
        else
        {
            instance = UnityEngine.Object.Instantiate(effectPrefab, nodeObj.transform.position, nodeObj.transform.rotation);
        }

        if (!persistent && record.lifetime > 0f)
            UnityEngine.Object.Destroy(instance, record.lifetime);

        if (instances != null)
            instances.Add(instance);
    }

    /// The prefab, loading it now if nothing asked for it yet; null when blank or not to be had.
    GameObject GetLoadedPrefab()
    {
        if (prefab == null || prefab.isBlank)
            return null;

        if (!prefab.isLoaded)
        {
            if (prefab.refCount == 0)
                prefab.AddRef();
            if (!prefab.LoadSync() || !prefab.isLoaded)
            {
                Debug.LogWarningFormat("CombatEffectRecord '{0}': prefab '{1}' is not loaded", id, prefab.debugName);
                return null;
            }
        }
        else if (prefab.refCount == 0)
        {
            prefab.AddRef();
        }

        return prefab.asset;
    }

    public IEnumerable<ResourceRefBase> GetReferencedCombatResources()
    {
        if (prefab != null)
            yield return prefab;
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace BC
{
	/// <summary>
	/// The effect a dungeon skill puts into the dungeon when the player uses it (a skill shot, an area effect...).
	/// SkillRecord.dungeonEffect / dungeonEffect02 reference it; DungeonPlayer spawns it when the skill plays.
	/// Loaded from records|DungeonEffectRecords.
	/// </summary>
	public class DungeonEffectRecord : BaseRecord<DungeonEffectRecord>
	{
		public ResourceRef<GameObject> effectPrefab;	///< The prefab spawned at the caster; its ISkillShot components get the caster

		public DungeonEffectRecord()
		{}

		/// <summary>
		/// Spawns the effect prefab at the caster's position, facing the caster's way, and returns the new object.
		/// Null when the record has no prefab or it can't be loaded.
		/// </summary>
		public GameObject SpawnDungeonEffect(GameObject caster)
		{
			GameObject prefab = GetLoadedPrefab();
			if (prefab == null)
			{
				return null;
			}

			Transform casterTransform = caster.transform;
			return UnityEngine.Object.Instantiate(prefab, casterTransform.position, casterTransform.rotation);
		}

		/// The prefab, loading it now if nothing asked for it yet; null when blank or not to be had.
		private GameObject GetLoadedPrefab()
		{
			if (effectPrefab == null || effectPrefab.isBlank)
			{
				return null;
			}

			if (effectPrefab.refCount == 0)
			{
				effectPrefab.AddRef();
			}

			if (!effectPrefab.isLoaded && (!effectPrefab.LoadSync() || !effectPrefab.isLoaded))
			{
				Debug.LogErrorFormat("DungeonEffectRecord '{0}': can't load effect prefab '{1}'", id, effectPrefab.debugName);
				return null;
			}

			return effectPrefab.asset;
		}

		public override IEnumerable<ResourceRefBase> GetReferencedResources()
		{
			yield return effectPrefab;
		}
	}
}

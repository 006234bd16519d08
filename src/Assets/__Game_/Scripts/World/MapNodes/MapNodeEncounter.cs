/*
 * Holds one pending encounter on a map node, along with its save data. Init loads the spawn-params
 * asset at encounterPrefabPath, clones it, rolls fighters for encounterLevel and regionTags, and
 * takes a UI-resource reference on the lead fighter's record. Read restores the saved fields and
 * then calls Init, so a loaded encounter rolls its fighters again. Reset and the finalizer both
 * give that reference back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
	public class MapNodeEncounter : ISaveState
    {
		public string   tag                  = null;
		public string   encounterPrefabPath  = null;
        public int      encounterLevel       = 1;
		public int      turnsLeft            = 0;
		public List<string> regionTags       = null;
		public EncounterSpawnParams spawnParams = null;
        public FighterRecord leadFighterRecord = null;

        public MapNodeEncounter()
        {
        }

        /// <summary>
        /// Runs on garbage collection. It releases the lead fighter's UI resources and resets the
        /// cloned spawn params if Init ever ran.
        /// </summary>
        ~MapNodeEncounter()
        {
            if(leadFighterRecord != null)
            {
                leadFighterRecord.ReleaseUIResources();
            }
            if(spawnParams != null)
            {
                spawnParams.Reset();
                spawnParams = null;
            }
        }

        public void Init()
        {
            // Throws when the asset is missing or is not an EncounterSpawnParams, so a valid path
            // must be set before calling.
            var prefab = Resources.Load<ScriptableObject>(encounterPrefabPath);
            if(prefab == null)
            {
                throw new Exception(string.Format("Can't find prefab {0}", encounterPrefabPath));
            }
            var sppTemplate = prefab as EncounterSpawnParams;
            if(sppTemplate == null)
            {
                throw new Exception(string.Format("Can't turn {0} into a SpawnParamsPrefab", encounterPrefabPath));
            }
            // Works on a clone, so generating fighters leaves the loaded asset itself unchanged.
            spawnParams = GameObject.Instantiate(sppTemplate);
            spawnParams.GenerateSelectedFighters(encounterLevel, regionTags);
            spawnParams.Validate();

            int leadFighterIndex = spawnParams.GetLeadFighterIndex();
            string leadFighterID = spawnParams.selectedFighterIDs[leadFighterIndex];
            // The index from GetLeadFighterIndex picks an ID from selectedFighterIDs. That record
            // gains one UI reference, which Reset or the finalizer releases.
            leadFighterRecord = BaseRecord<FighterRecord>.Find(leadFighterID);
            leadFighterRecord.AddRefUIResources();
        }

        #region ISaveState methods

        /// <summary>
        /// Writes four fields in this order, and Read must read them in the same order. regionTags,
        /// spawnParams and the lead record are not saved, so Init after Read uses whatever
        /// regionTags holds at that moment.
        /// </summary>
        public void Write(SaveFileWriter sfw)
        {
			sfw.WriteString(this.tag);
			sfw.WriteString(this.encounterPrefabPath);
            sfw.WriteInt(this.encounterLevel);
            sfw.WriteInt(this.turnsLeft);
        }

        public void Read(SaveFileReader sfr)
        {
			this.tag = sfr.ReadString();
			this.encounterPrefabPath = sfr.ReadString();
			this.encounterLevel = sfr.ReadInt();
            this.turnsLeft = sfr.ReadInt();

            Init();
        }

        public void Reset()
        {
            if(leadFighterRecord != null)
            {
                leadFighterRecord.ReleaseUIResources();
            }
            leadFighterRecord = null;
			tag = string.Empty;
			encounterPrefabPath = string.Empty;
			encounterLevel = 0;
            turnsLeft = 0;
		}

        #endregion

        /// <summary>
        /// Reads spawnParams, so Init must have run first. Every selected fighter gets the same
        /// combat-resource priority.
        /// </summary>
        public void SetFighterAssetPriorities(int priority)
        {
            foreach(var fighterID in spawnParams.selectedFighterIDs)
            {
                Singleton<FighterCombatResourceManager>.Instance.SetFighterPriority(fighterID, priority);
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BC {
	/// <summary>
	/// Tracks the resources referenced by prioritized fighters, loads them in the background in
	/// priority order, and holds at most one reference per resource, as flagged by
	/// holdingReference.
	/// </summary>
	public class FighterCombatResourceManager: Singleton<FighterCombatResourceManager> {
		////////////////
		// Public API //
		////////////////
		public bool isLoading {
			get; set;
		}

		/// <summary>
		/// Takes our single reference on needed resources that were loaded elsewhere, so the
		/// Release in EndSettingPriorities stays balanced. The holdingReference check prevents a
		/// second AddRef.
		/// </summary>
		public void NotifyFighterResourcesJustGotLoaded() {
			int cnt = 0;
			foreach (var eri in EnumerateFighterResourceInfos()) {
				if (eri.useCount > 0 && !eri.holdingReference && eri.resourceRef.isLoaded) {
					eri.resourceRef.AddRef();
					eri.holdingReference = true;
					cnt++;
				}
			}
			if (cnt > 0) {
				Debug.LogFormat("FighterCombatResourceManager: grabbed {0} resources that someone else loaded", cnt);
			}
		}


		////////////////////////////
		// Priority Determination //
		////////////////////////////
		public void BeginSettingPriorities(bool addHeroesAutomatically = true) {
			// This method must be called before anything is inserted into the structure

			m_loadingLoopReset = true;

			m_fighterPriorities.Clear();

			// Add the heroes with automatically set priority
			if (addHeroesAutomatically) {
				var partyHeroes = Singleton<GameState>.Instance.GetPartyHeroes();
				foreach (var f in partyHeroes) {
					// Heroes get -1 so they sort ahead of non-negative priorities. Because
					// SetFighterPriority keeps the minimum, later calls never push a hero back.
					SetFighterPriority(f.record.id, priority: -1);
				}
			}
		}

		public void SetFighterPriority(string fighterID, int priority) {
			// If the fighter priority is already set, modify the priority to be higher (ie numerically lower)
			foreach (var fpi in m_fighterPriorities) {
				if (fpi.record.id == fighterID) {
					fpi.priority = Mathf.Min(priority, fpi.priority);
					return;
				}
			}

			// Add a new priority
			var fp = new FighterPriorityInfo() { record = BaseRecord<FighterRecord>.Find(fighterID), priority = priority };
			m_fighterPriorities.Add(fp);
		}

		private void RegisterNeededResource(FighterRecord fighterRecord, ResourceRefBase rref, int priority) {
			if (rref == null) { return; }

			// Get the thing
			FighterResourceInfo fri;
			// Infos are keyed by debugName, so refs sharing a debugName share one info and the
			// first ref is kept.
			if (!m_fighterResourceInfosDict.TryGetValue(rref.debugName, out fri)) {
				fri = Singleton<Pool<FighterResourceInfo>>.Instance.Grab();
				fri.resourceRef = rref;
				m_fighterResourceInfosDict[rref.debugName] = fri;
				// Put it in the proper bucket
				AddItemToProperBucket(fri);
			}

			// Assign info to the FRI
			fri.usedByHero = fri.usedByHero || fighterRecord.IsHero();
			fri.useCount++;
			fri.priority = Mathf.Min(fri.priority, priority);
		}

		public void EndSettingPriorities() {
			m_loadingLoopReset = true;

			// Sort fighter priorities
			m_fighterPriorities.Sort(
				(x, y) => {
					if (x.priority != y.priority) { return x.priority - y.priority; }
					// The id tie-break makes the order deterministic for equal priorities.
					return string.Compare(x.record.id, y.record.id);
				}
			);

			// Count usages of all resources
			foreach (var v in m_fighterResourceInfosDict.Values) {
				// Counts are rebuilt from scratch each time. Anything still at zero afterwards is
				// released and dropped.
				v.priority = int.MaxValue;
				v.useCount = 0;
				v.usedByHero = false;
			}
			foreach (var fp in m_fighterPriorities) {
				foreach (var rref in fp.record.GetReferencedResources()) {
					// A resource shared by several fighters gets one use per reference and the
					// lowest priority among them.
					RegisterNeededResource(fp.record, rref, fp.priority);
				}
				foreach (var rref in fp.record.GetReferencedCombatResources()) {
					RegisterNeededResource(fp.record, rref, fp.priority);
				}
			}

			// Clear out the stuff not needed
			var idsToClear = new List<string>();
			// Keys are collected first because the dictionary cannot be modified while its keys
			// are enumerated.
			foreach (var idsToClearKey in m_fighterResourceInfosDict.Keys) {
				var fri = m_fighterResourceInfosDict[idsToClearKey];
				if (fri.useCount == 0) {
					idsToClear.Add(idsToClearKey);
					if (fri.holdingReference) {
						// Release must happen before ProcessBuckets frees the info, since freeing
						// resets resourceRef and holdingReference.
						fri.resourceRef.Release();
						fri.holdingReference = false;
					}
				}
			}
			foreach (var id in idsToClear) {
				m_fighterResourceInfosDict.Remove(id);
			}

			// Rebucket the sections
			ProcessBuckets();

			if (Singleton<GlobalVars>.Instance.loadEnemyEffectsInBackground && m_loadingCoroutine == null) {
				// The coroutine never exits, so it starts only once. Later calls just raise
				// m_loadingLoopReset.
				m_loadingCoroutine = BattleChasersApplication.Instance.StartCoroutine(LoadCombatResources());
			}
		}

		private IEnumerator LoadCombatResources() {
			while (true) {
				{
					if (Singleton<GlobalVars>.Instance.showLoadDetails) {
						BehaviourSingleton<DebugInfoDisplay>.Instance.SetBackgroundLoadingStatusText(string.Empty);
					}
				}

				// This yields once per pass, so an empty set of buckets cannot spin the loop
				// without ever yielding.
				yield return null; // Let others manage their stuff

				int count = 0;
				foreach (var fri in this.EnumerateFighterResourceInfos()) {
					count++;

					// Reset thingies
					var rref = fri.resourceRef;

					while (BehaviourSingleton<LoadingScreen>.Instance.IsShown() || Singleton<ResourceSystem>.Instance.isLoading || BattleChasersApplication.isUnloadingUnusedAssets) {
						yield return null;
					}

					// We need to restart this loop - scan from the top
					if (m_loadingLoopReset) {
						m_loadingLoopReset = false;
						break;
					}

					// Resources already loaded by someone else are skipped here.
					// NotifyFighterResourcesJustGotLoaded picks up their reference.
					if (!(rref.isLoaded || rref.isLoading)) {
						isLoading = true;

						// IsLoading/IsLoaded is only set after the ref count is increased, so let's do the same
						rref.AddRef();
						if (!rref.LoadIfWanted()) {
							// Could not start loading it, maybe asset bundle does not exist, etc.
							rref.Release();
							isLoading = false;
							continue;
						}
						// Marks the reference as ours so EndSettingPriorities releases it once no
						// fighter needs the resource.
						fri.holdingReference = true;
						UpdateDebugDisplay(rref, count);

						while (!rref.CheckLoadComplete()) {
							yield return null;
						}
						isLoading = false;
						// The priorities may have changed during the load, so this is checked
						// again before moving on.
						if (m_loadingLoopReset) {
							m_loadingLoopReset = false;
							break; // Break restart
						}
					}
				}
			}
		}

		void UpdateDebugDisplay(ResourceRefBase rref, int count) {
			if (Singleton<GlobalVars>.Instance.showLoadDetails) {
				string ab = rref.assetBundle;
				string loadingAsset = Singleton<ResourceSystem>.Instance.loadingAsset;
				string abpath = rref.assetBundle.Blank() ? rref.assetPath : rref.assetBundle + " " + rref.assetPath;
				var s = string.Format("BGLoad: {0}/{1}   {2}", count, m_fighterResourceInfosDict.Count, abpath);
				BehaviourSingleton<DebugInfoDisplay>.Instance.SetBackgroundLoadingStatusText(s);
			}
		}

		// Releases the resources that were loaded for the heroes used
		public void ReleaseEverything(bool evenReleaseHeroesInParty) {
			// Only heroes, or nothing, are registered, so every other info ends with useCount 0
			// and is released and freed.
			this.BeginSettingPriorities(addHeroesAutomatically: !evenReleaseHeroesInParty);
			this.EndSettingPriorities();
			m_loadingLoopReset = true;
		}



		////////////////////
		// Internal Stuff //
		////////////////////
		private class FighterPriorityInfo {  // Not pooled due to simplicity
			public FighterPriorityInfo() {
				Reset();
			}

			public FighterRecord record { get; set; }
			public int priority { get; set; }

			void Reset() {
				this.record = null;
				this.priority = int.MaxValue;
			}
		}

		private class FighterResourceInfo: Poolable { // Pooled because we use a lot of these
			public FighterResourceInfo() {
				Reset();
			}

			void Reset() {
				useCount = 0;
				holdingReference = false;
				priority = int.MaxValue;
				usedByHero = false;
				resourceRef = null;
			}

			public void OnEnterPool() {
				Reset();
			}

			public int useCount { get; set; }
			public bool usedByHero { get; set; }
			public bool holdingReference { get; set; }
			public ResourceRefBase resourceRef { get; set; }
			public int priority { get; set; }
		}

		private class Bucket {
			public int priority;
			public List<FighterResourceInfo> fris;
			public bool sortNeeded;

			public Bucket(int _priority) {
				priority = _priority;
				fris = new List<FighterResourceInfo>();
				this.sortNeeded = true;
			}

			public bool SortIfNeeded() {
				if (sortNeeded) {
					fris.Sort(
						(x, y) => {
							// We don't use pointer/reference compare since pooling may muck with things
							if (x.priority != y.priority) { return x.priority - y.priority; }
							return string.Compare(x.resourceRef.debugName, y.resourceRef.debugName);
						}
					);
					sortNeeded = false;
					return true;
				}
				return false;
			}
		}

		Coroutine m_loadingCoroutine = null;
		bool m_loadingLoopReset = false;
		List<Bucket> m_buckets = new List<Bucket>();
		HashSet<int> m_bucketPriorities = new HashSet<int>();
		List<FighterPriorityInfo> m_fighterPriorities = new List<FighterPriorityInfo>();
		Dictionary<string, FighterResourceInfo> m_fighterResourceInfosDict = new Dictionary<string, FighterResourceInfo>();
		List<ResourceRefBase> m_loadedResources = new List<ResourceRefBase>();

		public FighterCombatResourceManager() {
			// Reserves 512 infos up front.
			Singleton<Pool<FighterResourceInfo>>.Instance.Preallocate(512);
		}

		#region STRUCTURE_UTIL

		// Finds the bucket for a priorit yas of now, ordered by priority number
		Bucket GetBucket(int priority) {
			for (int i = 0; i < m_buckets.Count; i++) {
				if (m_buckets[i].priority == priority) { return m_buckets[i]; }
				if (m_buckets[i].priority > priority) {
					Bucket b = new Bucket(priority);
					m_buckets.Insert(i, b);
					return b;
				}
			}
			// Not found, against end or empty
			Bucket newBucket = new Bucket(priority);
			m_buckets.Add(newBucket);
			return newBucket;
		}

		//	At this point during the INITIAL PROCESSING/SETUP phase, all we are doing is putting things into buckets based on their .priority
		//	Something might be in a bucket above it's priority number, but it will be move down the rather than upward in the next step
		void AddItemToProperBucket(FighterResourceInfo item) {
			Bucket b = GetBucket(item.priority);
			b.fris.Add(item);
			b.sortNeeded = true;
		}

		// Go through each bucket, and:
		//	Remove anything that's not needed
		//	Move it to the proper bucket if it's not in it
		//	Sort anything that needs sorting
		void ProcessBuckets() {
			// Make sure we've createed all the buckets
			m_bucketPriorities.Clear();
			// All needed buckets are created before the loop below. Otherwise
			// AddItemToProperBucket could insert into m_buckets during its foreach, which throws.
			foreach (var fri in this.EnumerateFighterResourceInfos()) {
				if (fri.useCount > 0) {
					m_bucketPriorities.Add(fri.priority);
				}
			}
			foreach (var i in m_bucketPriorities) {
				GetBucket(i);
			}

			// Go through the buckets and put the items in the proper places if they need to be elsewhere, or remove
			foreach (var bucket in m_buckets) {
				// The index advances only when the item stays, because RemoveAt shifts the next
				// item into slot i.
				for (int i = 0; i < bucket.fris.Count;) {
					var fri = bucket.fris[i];

					// If the item isn't used, we remove the item
					if (fri.useCount == 0) {
						// Free resets the info. Its dictionary entry was already removed in
						// EndSettingPriorities.
						Singleton<Pool<FighterResourceInfo>>.Instance.Free(fri);
						bucket.fris.RemoveAt(i);
						continue;
					}

					// If the item belongs in another bucket, put it in the other bucket
					if (fri.priority != bucket.priority) {
						// If the target bucket comes later, it is visited afterwards and the item
						// then matches and stays.
						AddItemToProperBucket(fri);
						bucket.fris.RemoveAt(i);
						continue;
					}

					// Item is in the proper bucket - keep the item here, but do not skip its sorting
					i++;
				}
			}

			// Resort each list if it needs to be resorted
			int sortedAmt = 0;
			foreach (var bucket in m_buckets) {
				if (bucket.SortIfNeeded()) {
					sortedAmt++;
				}
			}
		}

		// This enumerates through all the fighter resource info's in the proper order: by priority, then alphabetically by id
		IEnumerable<FighterResourceInfo> EnumerateFighterResourceInfos() {
			// This iterates by index so that the coroutine, resuming mid-enumeration, does not
			// throw when the lists change.
			for (int i = 0; i < m_buckets.Count; i++) {
				var bucket = m_buckets[i];
				for (int j = 0; j < bucket.fris.Count; j++) {
					var fri = bucket.fris[j];
					yield return fri;
				}
			}
			yield break;
		}
		#endregion
	}
}
